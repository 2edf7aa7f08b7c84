// Stand-in for the game's LeaderboardManager (the online leaderboard window).
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardManager : MonoBehaviour
{
    public GameObject fullwindow;
    public GameObject helppanel;
    public bool window_open;
    public Text txt_trackname;
    public GameObject[] tabs;
    public GameObject loadingspinner;
    public GameObject[] errors;

    private bool readytoclick;
    private bool tabs_locked;
    private int activetab;
    private GameObject[] scores;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void clickTab(int tab) { activetab = tab; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void clickHelp() { if (helppanel != null) helppanel.SetActive(true); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void closeHelp() { if (helppanel != null) helppanel.SetActive(false); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void closeWindow()
    {
        window_open = false;
        if (fullwindow != null) fullwindow.SetActive(false);
        gameObject.SetActive(false);
    }
}
