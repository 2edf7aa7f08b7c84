// Stand-in for the game's BrandingController (boot screen: warnings, first-time setup, load errors).
using UnityEngine;

public class BrandingController : MonoBehaviour
{
    public SaveAnimController saveanim;
    public CanvasGroup epwarningcg;
    public GameObject epwarningtxt1;
    public GameObject epwarningtxt2;
    public GameObject first_time_mac_popup;
    public GameObject[] first_time_setup_objects;
    public GameObject failed_to_load_error;
    public StringLocalizer string_localizer;
    public bool macsettingsapplied;

    // Clicking an option toggles its selected marker (the option's third child).
    public void clickFirstTimeSetupOption(int option)
    {
        var marker = first_time_setup_objects[option].transform.GetChild(2).gameObject;
        marker.SetActive(!marker.activeSelf);
    }

    public void applyMacSettings()
    {
        macsettingsapplied = true;
        if (first_time_mac_popup != null) first_time_mac_popup.SetActive(false);
    }
}
