// Stand-in for the game's ChestOpening (the vessel's chest and its prize panel).
using UnityEngine;

public class ChestOpening : MonoBehaviour
{
    public bool screenopen;
    public GameObject prizepanel;
    public GameObject okbtn;
    private bool canclick = true;
    private int clickcount;

    public void clickChest()
    {
        clickcount++;
    }

    public void clickOK()
    {
        if (prizepanel != null) prizepanel.SetActive(false);
        screenopen = false;
    }
}
