// Stand-in for the game's TromboneCustomizer (the trombone workshop panel).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TromboneCustomizer : MonoBehaviour
{
    public Slider[] color_sliders;
    public Text[] slider_values;
    public Texture2D[] tromb_texes;
    public InputField tromb_name_field;
    public GameObject[] texture_buttons;
    public int selected_texture_index;

    // The game methods called, in order, e.g. "updateColor1(2)", "adjustMetallic1", "saveAndExit".
    public readonly List<string> clicks = new List<string>();

    public void setTexture(int i) { selected_texture_index = i; clicks.Add("setTexture(" + i + ")"); }
    public void updateColor1(int i) { clicks.Add("updateColor1(" + i + ")"); }
    public void updateColor2(int i) { clicks.Add("updateColor2(" + i + ")"); }
    public void updateColor3(int i) { clicks.Add("updateColor3(" + i + ")"); }
    public void adjustMetallic1() { clicks.Add("adjustMetallic1"); }
    public void adjustMetallic2() { clicks.Add("adjustMetallic2"); }
    public void adjustMetallic3() { clicks.Add("adjustMetallic3"); }
    public void adjustSmoothness1() { clicks.Add("adjustSmoothness1"); }
    public void adjustSmoothness2() { clicks.Add("adjustSmoothness2"); }
    public void adjustSmoothness3() { clicks.Add("adjustSmoothness3"); }
    public void updateTextureTiling() { clicks.Add("updateTextureTiling"); }

    // Both close the workshop panel (the object this script sits on).
    public void saveAndExit() { clicks.Add("saveAndExit"); gameObject.SetActive(false); }
    public void cancelAndExit() { clicks.Add("cancelAndExit"); gameObject.SetActive(false); }
}
