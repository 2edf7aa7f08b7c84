// Stand-in for the game's CustomTrackErrorDisplay (one entry of the custom track loading errors list).
using UnityEngine;

public class CustomTrackErrorDisplay : MonoBehaviour
{
}
