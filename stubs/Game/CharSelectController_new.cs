// Stand-in for the game's CharSelectController_new (the single-player character select screen).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Enter and Escape only append clickOk or clickBack to clicks. A button click stores its index
/// unless that button exists and is locked, so an out-of-range index is stored too. A vibe or
/// extras click leaves only that box selected, and none at all for an out-of-range index.
/// </summary>
public class CharSelectController_new : MonoBehaviour
{
    public Text[] text_labels;
    public List<string> char_names = new List<string>();
    public List<string> tromb_names = new List<string>();
    public int chosen_puppet, chosen_color, chosen_soundpack;
    public float clicktimer;
    public CharSelectButtonController[] all_char_button_controllers;
    public CharSelectButtonController[] all_tromb_button_controllers;
    public CharSelectButtonController[] all_sfx_buttons;
    public CharSelectCheckboxController[] all_vibe_buttons;
    public CharSelectCheckboxController[] all_extras_buttons;
    public GameObject[] workshopbuttons;
    public GameObject tromb_workshop;
    public TromboneCustomizer tromb_workshop_script;

    // Names of the game methods called, in order (clickOk, clickBack).
    public readonly List<string> clicks = new List<string>();

    // Enter confirms the choice, Escape goes back.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (clicktimer > 0f) clicktimer -= Time.deltaTime;
        if (Input.GetKeyDown(KeyCode.Return)) clickOk();
        else if (Input.GetKeyDown(KeyCode.Escape)) clickBack();
    }

    public void clickOk() { clicks.Add("clickOk"); }
    public void clickBack() { clicks.Add("clickBack"); }
    public void showTrombWorkshop() { if (tromb_workshop != null) tromb_workshop.SetActive(true); }

    // A locked button selects nothing.
    public void clickCharButton(int i) { if (!Locked(all_char_button_controllers, i)) chosen_puppet = i; }
    public void clickTrombButton(int i) { if (!Locked(all_tromb_button_controllers, i)) chosen_color = i; }
    public void clickSfxButton(int i) { if (!Locked(all_sfx_buttons, i)) chosen_soundpack = i; }

    // The clicked box becomes the selected one of its group.
    public void clickVibeButton(int i) { SelectOnly(all_vibe_buttons, i); }
    public void clickExtraButton(int i) { SelectOnly(all_extras_buttons, i); }

    private static void SelectOnly(CharSelectCheckboxController[] boxes, int i)
    {
        for (int j = 0; boxes != null && j < boxes.Length; j++)
            if (boxes[j] != null) boxes[j].is_selected = j == i;
    }

    private static bool Locked(CharSelectButtonController[] buttons, int i)
    {
        return buttons != null && i >= 0 && i < buttons.Length && buttons[i] != null && buttons[i].locked;
    }
}
