// Stand-in for the game's PlaytestAnims (playtest notice with an OK button).
using UnityEngine;

public class PlaytestAnims : MonoBehaviour
{
    public GameObject factpanel;
    public int okclicks;

    public void clickedOK() { okclicks++; }
}
