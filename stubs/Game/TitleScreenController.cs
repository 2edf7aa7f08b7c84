// Stand-in for the game's TitleScreenController (title screen: Play, Quit, version info).
using UnityEngine;
using UnityEngine.UI;

public class TitleScreenController : MonoBehaviour
{
    public Text versiontxt;
    public GameObject[] buttons;
    public GameObject guiobj;
    public GameObject version_popup;
    public bool clickedbtn;
    public bool quitclicked;

    public void clickPlay()
    {
        clickedbtn = true;
    }

    public void clickQuit()
    {
        clickedbtn = true;
        quitclicked = true;
    }

    public void showVersionInfo()
    {
        if (version_popup != null) version_popup.SetActive(!version_popup.activeSelf);
    }
}
