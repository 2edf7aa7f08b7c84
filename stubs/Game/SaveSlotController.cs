// Stand-in for the game's SaveSlotController (save slot selection screen).
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization.Components;

public class SaveSlotController : MonoBehaviour
{
    public StringLocalizer string_localizer;
    public GameObject titletext;
    public SavedCardCollection[] allsaves = new SavedCardCollection[3];
    public GameObject[] saveboxes;
    public GameObject[] allTextLabels;
    public GameObject[] allTextData;
    public GameObject[] allempties;
    public GameObject[] allDeleteButtons;
    public GameObject fullyesnoobj;
    public Text popup_prompt_text;
    public string popup_mode;
    public int save_popup_interacting;
    public bool clickedasave;
    public LocalizeStringEvent[] button_localizers;

    public int hoveredbtn = -1;
    public int clickedslot = -1;
    public bool popupconfirmed;

    public void hoverBtn(int slot)
    {
        hoveredbtn = slot;
    }

    public void clickBtn(int slot)
    {
        clickedslot = slot;
        clickedasave = true;
    }

    public void clickDeleteSave(int slot)
    {
        popup_mode = "deletesave";
        save_popup_interacting = slot;
        if (fullyesnoobj != null) fullyesnoobj.SetActive(true);
    }

    public void clickConfirmInPopUp()
    {
        popupconfirmed = true;
        if (fullyesnoobj != null) fullyesnoobj.SetActive(false);
    }

    public void clickCancelPopUp()
    {
        if (fullyesnoobj != null) fullyesnoobj.SetActive(false);
    }
}
