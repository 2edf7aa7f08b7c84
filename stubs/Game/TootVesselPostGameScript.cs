// Stand-in for the game's TootVesselPostGameScript (the vessel after the game: dialogue, popup, floor cards, gold grid, orb room).
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class TootVesselPostGameScript : MonoBehaviour
{
    public GameObject btn_cont_dialogue;
    public Text diagsub;
    public GameObject popupobj;
    public Text popuptxt;
    public Text btn1txt;
    public Text btn2txt;
    public GameObject dialogueBGBlocker;
    public GameObject card_grid_panel;
    public GameObject[] bgelements_initial;
    private GameObject gridcard_panel;
    private CanvasGroup gridcard_canvasgroup;
    private bool user_can_leave;
    private string scene_phase;
    private float clicktimer;

    public int diagclicks;
    public bool orbclicked;
    public bool returnedhome;
    public string popupanswer;
    public int clickedgridcard = -1;
    public int clickedfloorcard = -1;

    // The game's own frame: the click timer runs down, and Escape leaves when allowed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (clicktimer > 0f) clicktimer -= Time.deltaTime;
        if (Input.GetKeyDown(KeyCode.Escape) && user_can_leave) returnToHome();
    }

    public void click_btn_cont_diag()
    {
        diagclicks++;
        if (btn_cont_dialogue != null) btn_cont_dialogue.SetActive(false);
    }

    public void clickOrb() { orbclicked = true; }
    public void returnToHome() { returnedhome = true; }
    public void clickGridCard(int card) { clickedgridcard = card; }
    public void clickFloorCardButton(int card) { clickedfloorcard = card; }

    public void showGridPanel(bool show)
    {
        if (gridcard_panel != null) gridcard_panel.SetActive(show);
    }

    public void clickPopUpYes() { answerPopUp("yes"); }
    public void clickPopUpNo() { answerPopUp("no"); }

    private void answerPopUp(string answer)
    {
        popupanswer = answer;
        if (popupobj != null && popupobj.transform.childCount > 0)
            popupobj.transform.GetChild(0).gameObject.SetActive(false);
    }
}
