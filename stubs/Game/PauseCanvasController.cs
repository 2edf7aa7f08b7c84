// Stand-in for the game's PauseCanvasController (the pause menu and its audio settings dialog).
using UnityEngine;
using UnityEngine.UI;

public class PauseCanvasController : MonoBehaviour
{
    public GameController gamecontroller;
    public bool done_animating;

    // The buttons: defaultbutton (resume) and its siblings button1, button2 under one parent; the audio settings button.
    public Button defaultbutton;
    public GameObject btn_audio_settings;
    public GameObject box_audio_settings;
    public GameObject btn_close_audio_settings;
    public Slider slider_vol_master;
    public Slider slider_vol_tromb;
    public Slider slider_vol_music;
    public Slider slider_vol_airhorn;

    public int highlightedbutton = -1;
    public int clickedbutton = -1;
    public float vol_master, vol_tromb, vol_music, vol_airhorn;

    public void mouseOverButton(int index) { highlightedbutton = index; }

    // Resume: unpause the song and close the menu.
    public void clickResume()
    {
        clickedbutton = 0;
        if (gamecontroller != null)
        {
            gamecontroller.paused = false;
            if (gamecontroller.musictrack != null) gamecontroller.musictrack.UnPause();
        }
        gameObject.SetActive(false);
    }

    public void clickButton1() { clickedbutton = 1; }
    public void clickButton2() { clickedbutton = 2; }

    public void clickAudioSettingsBtn()
    {
        clickedbutton = 3;
        if (box_audio_settings != null) box_audio_settings.SetActive(true);
    }

    public void closeAudioSettings(bool animate)
    {
        if (box_audio_settings != null) box_audio_settings.SetActive(false);
    }

    public void applyVolumeSettings()
    {
        if (slider_vol_master != null) vol_master = slider_vol_master.value;
        if (slider_vol_tromb != null) vol_tromb = slider_vol_tromb.value;
        if (slider_vol_music != null) vol_music = slider_vol_music.value;
        if (slider_vol_airhorn != null) vol_airhorn = slider_vol_airhorn.value;
    }
}
