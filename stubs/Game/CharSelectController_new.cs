// Stand-in for the game's CharSelectController_new (the single-player character select screen).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public partial class CharSelectController_new : MonoBehaviour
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

    public void clickVibeButton(int i)
    {
        for (int j = 0; all_vibe_buttons != null && j < all_vibe_buttons.Length; j++)
            if (all_vibe_buttons[j] != null) all_vibe_buttons[j].is_selected = j == i;
    }

    public void clickExtraButton(int i)
    {
        if (all_extras_buttons != null && i >= 0 && i < all_extras_buttons.Length && all_extras_buttons[i] != null)
            all_extras_buttons[i].is_selected = !all_extras_buttons[i].is_selected;
    }

    private static bool Locked(CharSelectButtonController[] buttons, int i)
    {
        return buttons != null && i >= 0 && i < buttons.Length && buttons[i] != null && buttons[i].locked;
    }
}
