// Stand-in for the game's LEHorizontalDragHandler (drags lyrics, background events and improv zones in the level editor).
using UnityEngine;

public class LEHorizontalDragHandler : MonoBehaviour
{
    public enum draggableType { LYRIC, BGEVENT, IMPROVZONE }
}
