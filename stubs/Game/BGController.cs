// Stand-in for the game's BGController (the background behind the play area).
using System.Runtime.CompilerServices;
using UnityEngine;

public class BGController : MonoBehaviour
{
    public GameObject fullbgobject;
    public bool freeplay_bg_shown;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void toggleFreeplayBG() { freeplay_bg_shown = !freeplay_bg_shown; }
}
