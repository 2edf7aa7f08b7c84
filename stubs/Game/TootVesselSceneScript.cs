// Stand-in for the game's TootVesselSceneScript (the hidden vessel room: dialogue, popup, hatch, toot button).
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class TootVesselSceneScript : MonoBehaviour
{
    public GameObject btn_cont_dialogue;
    public Text diagsub;
    public GameObject popupobj;
    public Text popuptxt;
    public Text btn1txt;
    public Text btn2txt;
    public GameObject dialogueBGBlocker;
    public ChestOpening chestscript;
    private bool user_can_leave;

    public int diagclicks;
    public bool hatchclicked;
    public bool tooting;
    public bool returnedhome;
    public string popupanswer;

    // The game's own Escape: leave the room when allowed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && user_can_leave) returnToHome();
    }

    public void click_btn_cont_diag()
    {
        diagclicks++;
        if (btn_cont_dialogue != null) btn_cont_dialogue.SetActive(false);
    }

    public void clickHatch() { hatchclicked = true; }
    public void tootBtnDown() { tooting = true; }
    public void tootBtnUp() { tooting = false; }
    public void returnToHome() { returnedhome = true; }

    public void clickPopUpYes() { answerPopUp("yes"); }
    public void clickPopUpNo() { answerPopUp("no"); }

    private void answerPopUp(string answer)
    {
        popupanswer = answer;
        if (popupobj != null && popupobj.transform.childCount > 0)
            popupobj.transform.GetChild(0).gameObject.SetActive(false);
    }
}
