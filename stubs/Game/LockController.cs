// Stand-in for the game's LockController (the two-key lock screen).
using UnityEngine;

public class LockController : MonoBehaviour
{
    public GameObject textcanvas;
    public GameObject buttonspanel;
    public GameObject closebutton;
    public GameObject[] keys;
    public bool[] haskeys = new bool[2];
    public bool[] opened = new bool[2];
    public bool readytoanimate;
    public bool panelclosed;

    // Clicking a key turns it in the lock: that key is opened.
    public void clickKeyLeft() { opened[0] = true; }
    public void clickKeyRight() { opened[1] = true; }

    public void closePanel()
    {
        panelclosed = true;
        if (buttonspanel != null) buttonspanel.SetActive(false);
    }
}
