// Stand-in for the game's LevelSelectController (the track selection screen).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectController : MonoBehaviour
{
    public CollectionChooser collection_chooser;
    public LeaderboardManager leaderboardmanager;
    public StringLocalizer string_localizer;

    public int songindex;
    public List<SingleTrackData> alltrackslist = new List<SingleTrackData>();
    public bool back_clicked;
    public bool randomizing;
    public float btntimer;

    public GameObject playbtnobj, btnrandom, btnturbo, btnpractice, btn_fav_full, btn_del_full, btn_collections_full, sortbutton;
    public GameObject btn_steamleaderboard;
    public Text sortlabel;
    public GameObject first_time_popupcanvas;

    public GameObject modal_confirm_container;
    public Text modal_confirm_txthead, modal_confirm_txtdesc;
    public InputField modal_confirm_filepath;
    public string current_modal_action = "";

    public Text longsongtitle, songcomposer, songgenre, songyear, songtempo, songduration, songdesctext;

    // Names of the game methods called, in order (clickPlay, clickConfirmationOK ...).
    public readonly List<string> clicks = new List<string>();

    // Up/Down (or Left/Right) move through the tracks, Enter plays, Escape goes back.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (btntimer > 0f) btntimer -= Time.deltaTime;
        int n = alltrackslist != null ? alltrackslist.Count : 0;
        if (n > 0 && (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.RightArrow))) songindex = (songindex + 1) % n;
        else if (n > 0 && (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.LeftArrow))) songindex = (songindex + n - 1) % n;
        else if (Input.GetKeyDown(KeyCode.Return)) clickPlay();
        else if (Input.GetKeyDown(KeyCode.Escape)) clickBack();
    }

    public void clickBack() { back_clicked = true; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void clickPlay() { clicks.Add("clickPlay"); }

    public void clickRandomTrack() { randomizing = true; }
    public void toggleTurboMode() { GlobalVariables.turbomode = !GlobalVariables.turbomode; }
    public void togglePracticeMode() { GlobalVariables.practicemode = GlobalVariables.practicemode >= 1f ? 0.75f : 1f; }

    public void clickFavoriteButton()
    {
        if (songindex >= 0 && songindex < alltrackslist.Count) alltrackslist[songindex].is_favorite = !alltrackslist[songindex].is_favorite;
    }

    public void clickLeaderboardsButton()
    {
        if (leaderboardmanager == null) return;
        leaderboardmanager.gameObject.SetActive(true);
        if (leaderboardmanager.fullwindow != null) leaderboardmanager.fullwindow.SetActive(true);
        leaderboardmanager.window_open = true;
    }

    public void hideFirstTimePop() { if (first_time_popupcanvas != null) first_time_popupcanvas.SetActive(false); }

    public void clickDeleteTrackButton()
    {
        current_modal_action = "delete_track";
        if (modal_confirm_container != null) modal_confirm_container.SetActive(true);
    }

    public void clickConfirmationOK()
    {
        clicks.Add("clickConfirmationOK " + current_modal_action);
        if (modal_confirm_container != null) modal_confirm_container.SetActive(false);
    }

    public void clickConfirmationCancel() { if (modal_confirm_container != null) modal_confirm_container.SetActive(false); }

    public void clickSortDefault() { GlobalVariables.sortmode = "default"; }
    public void clickSortDiff() { GlobalVariables.sortmode = "difficulty"; }
    public void clickSortAlpha() { GlobalVariables.sortmode = "alpha"; }
    public void clickSortLength() { GlobalVariables.sortmode = "length"; }
    public void clickSortTag() { GlobalVariables.sortmode = "tag"; }
}
