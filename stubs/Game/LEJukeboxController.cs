// Stand-in for the game's LEJukeboxController (the level editor's backing-track player).
using UnityEngine;
using UnityEngine.UI;

public class LEJukeboxController : MonoBehaviour
{
    public bool audio_loaded;
    public bool playing;
    public bool doing_load_animation;
    public float audio_pitch = 1f;
    public bool muted;
    public bool load_audio_clicked;
    public float audio_time_beat;
    public float volume;

    private Text txt_filename;
    private Text txt_loaded;
    private Text lbl_speed;
    private Text text_volume_level;
    private Slider jukebox_sld_volume;

    // 0 = play/pause, 1 = rewind, 2 = to the end. Playing puts the editor in its playing state.
    public void clickJukeboxControl(int control)
    {
        LevelEditorController editor = FindObjectOfType<LevelEditorController>();
        if (control == 0)
        {
            playing = !playing;
            if (editor != null)
                editor.current_editor_state = playing ? LevelEditorController.editorstates.playing : LevelEditorController.editorstates.main;
        }
        else if (editor != null)
        {
            editor.current_beat = control == 1 ? 0f : editor.lvl_endpoint;
        }
    }

    public void setAudioSourceTime(float beat) { audio_time_beat = beat; }

    public void clickLoadAudio() { load_audio_clicked = true; }

    // Toggles between full and half speed.
    public void clickSpeedBtn()
    {
        audio_pitch = audio_pitch >= 1f ? 0.5f : 1f;
        if (lbl_speed != null) lbl_speed.text = audio_pitch.ToString("0.0") + "x";
    }

    public void clickMuteBtn() { muted = !muted; }

    public void adjustBackingTrackVolume()
    {
        if (jukebox_sld_volume == null) return;
        volume = jukebox_sld_volume.value;
        if (text_volume_level != null) text_volume_level.text = Mathf.Round(volume * 100f) + "%";
    }
}
