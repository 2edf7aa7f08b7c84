// Stand-in for the game's LatchController (the vessel's latch puzzle).
using UnityEngine;

public class LatchController : MonoBehaviour
{
    public GameObject[] latchbuttons;
    private int num_s;
    private int latchcount;
    private bool[] latchstates = new bool[5];

    // Clicking a closed latch opens it.
    public void clickLatch(int latch)
    {
        if (latchstates[latch]) return;
        latchstates[latch] = true;
        latchcount++;
    }

    public void hideLatchCanvas()
    {
        gameObject.SetActive(false);
    }
}
