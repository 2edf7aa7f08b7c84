// Stand-in for the game's PointSceneController (the results screen after a song).
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class PointSceneController : MonoBehaviour
{
    public bool allow_navigatewithkeys;
    public bool clickedleave;
    public float clicktimer;
    public string clicked;

    // The results: track, grade, labels column (txt_perfectos' grandparent), high scores, toots, mode flag.
    public Text txt_trackname;
    public string letterscore;
    public Text txt_perfectos;
    public GameObject txt_highscore;
    public int prevhigh;
    public Text tootstext;
    public GameObject toot_mult_flag_obj;
    public Text txt_toot_mult_flag_mode;
    public Text txt_toot_mult_flag_mult;
    public Text[] txt_scores_mp;
    public Text[] txt_scorelabels_mp;

    // The buttons, the score graph popup and the leaderboard.
    public GameObject btn_cont_obj;
    public GameObject btn_retry_obj;
    public GameObject btn_graph_obj;
    public GameObject btn_nav_cards;
    public GameObject btn_nav_baboon;
    public GameObject btn_leaderboard;
    public GameObject scorepopupcamera;
    public GameObject scorepopup;
    public LeaderboardManager leaderboardmanager;

    // The game's own keys: Enter continues; the click timer runs down.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (clicktimer > 0f) clicktimer -= Time.deltaTime;
        if (allow_navigatewithkeys && !clickedleave
            && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
            clickCont();
    }

    private void Leave(string button)
    {
        clickedleave = true;
        clicked = button;
    }

    public void clickCont() { Leave("cont"); }
    public void clickRetry() { Leave("retry"); }
    public void clickedCards() { Leave("cards"); }
    public void clickedBaboon() { Leave("baboon"); }

    public void openGraphPopup()
    {
        clicked = "graph";
        clicktimer = 0.25f;
        if (scorepopupcamera != null) scorepopupcamera.SetActive(true);
        if (scorepopup != null) scorepopup.SetActive(true);
    }

    public void closeGraphPopup()
    {
        clicktimer = 0.25f;
        if (scorepopupcamera != null) scorepopupcamera.SetActive(false);
        if (scorepopup != null) scorepopup.SetActive(false);
    }

    public void clickLeaderboard()
    {
        clicked = "leaderboard";
        if (leaderboardmanager == null) return;
        leaderboardmanager.gameObject.SetActive(true);
        if (leaderboardmanager.fullwindow != null) leaderboardmanager.fullwindow.SetActive(true);
        leaderboardmanager.window_open = true;
    }
}
