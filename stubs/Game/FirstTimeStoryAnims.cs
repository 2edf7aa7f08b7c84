// Stand-in for the game's FirstTimeStoryAnims (first-time story intro).
using UnityEngine;

public class FirstTimeStoryAnims : MonoBehaviour
{
    public TextSlidesController tsc;
    private bool clicked_skip;

    public void skipIntro() { clicked_skip = true; }
}
