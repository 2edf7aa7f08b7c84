// Stand-in for the game's CardSceneController (the card collection screen).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each recorded handler appends its call to clicks in call order, with the index or the fast flag
/// in the text. clickCloseButton, hideDemonCanvas, clickTheSack, clickedContinue and the
/// multipurchase plus, minus and cancel handlers record nothing. Handlers otherwise only show or
/// hide a canvas through Show, which skips null objects, or set screenstate and zoomedcard.
/// multipurchase_count never drops below 1 and is written to multipurchase_text when that exists.
/// </summary>
public class CardSceneController : MonoBehaviour
{
    // 1 grid, 2 card detail, 4 the opened cards, 5 the sack.
    public int screenstate = 1;
    public GameObject demonbutton, confirmcanvasobj, purchasemultiplecanvasobj, btn_fast_multipurchase, sackcanvas;
    public GameObject opencard1, opencard2, opencard3, opencard4, secretbutton, btn_engoldenate, opencardscontinue, demoncanvas;
    public Text tootcounter, turdcounter, clicksacktext, popupbtncounter;
    public Text num_sacks_afford, confirmwarningtext, multipurchase_hero_text, multipurchase_text;
    public Text[] confirmationbuttons;
    public StringLocalizer cardStringLocalizer;
    private StringLocalizer stringLocalizer;
    public CardContentSetter[] flippy_card_content_scripts;
    public int[] boughtcards = new int[4];
    public int zoomedcard;
    public int[] demonask = new int[3];
    public ChestOpening unlockwindowscript;
    public DemonDialogue ddiag;
    public int multipurchase_count = 1;

    // The game methods called, in order, e.g. "clickBack", "clickCard(3)", "clickMultiPurchaseOK(True)".
    public readonly List<string> clicks = new List<string>();

    // Escape goes back.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) clickBack();
    }

    public void clickBack() { clicks.Add("clickBack"); }
    public void buyPack() { clicks.Add("buyPack"); Show(confirmcanvasobj, true); }
    public void clickSummonDemon() { clicks.Add("clickSummonDemon"); Show(demoncanvas, true); }
    public void hideDemonCanvas() { Show(demoncanvas, false); }
    public void clickCard(int i) { clicks.Add("clickCard(" + i + ")"); zoomedcard = i; screenstate = 2; }
    public void clickCloseButton() { screenstate = 1; }
    public void clickTurdButton() { clicks.Add("clickTurdButton"); }
    public void clickBuyCard() { clicks.Add("clickBuyCard"); }
    public void clickSecretButton() { clicks.Add("clickSecretButton"); }
    public void clickGoldCard() { clicks.Add("clickGoldCard"); }

    public void clickConfirmationOK() { clicks.Add("clickConfirmationOK"); Show(confirmcanvasobj, false); }
    public void clickConfirmationOkSecond() { clicks.Add("clickConfirmationOkSecond"); Show(confirmcanvasobj, false); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void clickConfirmationCancel() { clicks.Add("clickConfirmationCancel"); Show(confirmcanvasobj, false); }

    public void clickMultiPurchasePlus() { multipurchase_count++; ShowCount(); }
    public void clickMultiPurchaseMinus() { if (multipurchase_count > 1) multipurchase_count--; ShowCount(); }
    public void clickMultiPurchaseOK(bool fast) { clicks.Add("clickMultiPurchaseOK(" + fast + ")"); Show(purchasemultiplecanvasobj, false); }
    public void clickMultiPurchaseCancel() { Show(purchasemultiplecanvasobj, false); }

    // Opening the sack shows the four cards; continuing returns to the grid.
    public void clickTheSack() { Show(sackcanvas, false); screenstate = 4; }
    public void clickedContinue() { Show(opencardscontinue, false); screenstate = 1; }

    private static void Show(GameObject go, bool on) { if (go != null) go.SetActive(on); }
    private void ShowCount() { if (multipurchase_text != null) multipurchase_text.text = multipurchase_count.ToString(); }
}
