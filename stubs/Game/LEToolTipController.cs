// Stand-in for the game's LEToolTipController (the level editor's note details tooltip).
using UnityEngine;

public class LEToolTipController : MonoBehaviour
{
    public bool visible;
}
