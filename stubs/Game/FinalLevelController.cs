// Stand-in for the game's FinalLevelController (final level slide animation).
using UnityEngine;

public class FinalLevelController : MonoBehaviour
{
    public GameObject allslides;
}
