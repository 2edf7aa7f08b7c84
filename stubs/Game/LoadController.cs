// Stand-in for the game's LoadController (loading screen with a fact text).
using UnityEngine;
using UnityEngine.UI;

public class LoadController : MonoBehaviour
{
    public Text facttext;
}
