// Stand-in for the game's ButtonToggle (an on/off button in the level editor's panels).
using UnityEngine;

public class ButtonToggle : MonoBehaviour
{
    public bool is_checked;
}
