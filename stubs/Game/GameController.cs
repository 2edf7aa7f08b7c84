// Stand-in for the game's GameController (single-player gameplay: the song, the scrolling chart, the pointer).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour
{
    public class GameplaySettings
    {
        public bool disable_mouse_tooting;
    }

    public AudioSource musictrack;
    public bool paused;
    public bool quitting;
    public StringLocalizer localizer;
    public GameplaySettings gameplay_settings = new GameplaySettings();

    // The chart: rows [start beat, length in beats, start y, pitch shift, end y]; lyrics [beat] and text.
    public List<float[]> leveldata = new List<float[]>();
    public List<float[]> lyricdata_pos = new List<float[]>();
    public List<string> lyricdata_txt = new List<string>();
    public float tempo = 120f;
    public float noteoffset;
    public float latency_offset;
    public int defaultnotelength = 240;
    public float zeroxpos = 60f;
    public float vbounds = 165f;
    public double trackmovemult;
    public List<KeyCode> toot_keys = new List<KeyCode>();

    public GameObject pointer;
    public RectTransform noteholderr;

    // State the song keeps as it plays.
    private bool musicstarted;
    public int currentnoteindex;
    public float currentnotestart;
    public float currentnoteend;
    public float currentnotestarty;
    public float currentnotepshift;
    public bool noteactive;
    public bool notebuttonpressed;
    public bool controllermode;
    public bool improv_zone_active;
    public bool level_finished;
    public int totalscore;
    public float restarttimer;

    // One frame of the song: the music clock, the chart under the pointer, the pointer, the toot.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (paused || quitting) return;
        if (level_finished)
        {
            SceneManager.LoadScene("points");
            return;
        }

        // Holding R for a second restarts the song.
        if (Input.GetKey(KeyCode.R))
        {
            restarttimer += Time.deltaTime;
            if (restarttimer >= 1f)
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
                return;
            }
        }
        else restarttimer = 0f;

        if (musictrack == null) return;
        // The music plays on its own; the chart follows its clock.
        if (!musicstarted)
        {
            musicstarted = true;
            musictrack.Play();
        }
        float beat = (musictrack.time - noteoffset - latency_offset) * tempo / 60f;

        trackmovemult = defaultnotelength * tempo / 60f;
        if (noteholderr != null)
        {
            Vector3 holder = noteholderr.anchoredPosition3D;
            holder.x = zeroxpos - beat * defaultnotelength;
            noteholderr.anchoredPosition3D = holder;
        }

        if (leveldata.Count > 0)
        {
            while (currentnoteindex < leveldata.Count - 1
                   && beat >= leveldata[currentnoteindex][0] + leveldata[currentnoteindex][1])
                currentnoteindex++;
            float[] note = leveldata[currentnoteindex];
            currentnotestart = note[0] * defaultnotelength;
            currentnoteend = (note[0] + note[1]) * defaultnotelength;
            currentnotestarty = note[2];
            currentnotepshift = note[3];
            noteactive = beat >= note[0] && beat < note[0] + note[1];
            float[] last = leveldata[leveldata.Count - 1];
            if (beat >= last[0] + last[1]) level_finished = true;
        }

        // Mouse movement moves the pointer unless the controller mode has it.
        float mouse = Input.GetAxis("Mouse Y");
        if (!controllermode && pointer != null && mouse != 0f)
        {
            RectTransform rt = pointer.transform as RectTransform;
            Vector3 pos = rt.anchoredPosition3D;
            pos.y = Mathf.Clamp(pos.y + mouse, -vbounds, vbounds);
            rt.anchoredPosition3D = pos;
        }

        notebuttonpressed = isNoteButtonPressed();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool isNoteButtonPressed()
    {
        if (!gameplay_settings.disable_mouse_tooting && Input.GetMouseButton(0)) return true;
        foreach (KeyCode key in toot_keys)
            if (Input.GetKey(key)) return true;
        return false;
    }
}
