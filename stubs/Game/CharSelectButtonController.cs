// Stand-in for the game's CharSelectButtonController (one character/trombone/sound button).
using UnityEngine;

public class CharSelectButtonController : MonoBehaviour
{
    public GameObject img_text;
    public bool locked;
}
