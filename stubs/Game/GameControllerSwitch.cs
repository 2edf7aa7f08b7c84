// Stand-in for the game's GameControllerSwitch (the console port's gameplay: the song, the chart, one dot per player).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameControllerSwitch : MonoBehaviour
{
    public AudioSource musictrack;
    public int numplayers = 1;
    public PlayerController[] player_controllers;
    public GameObject pausecanvas;

    // The chart: rows [start beat, length in beats, start y, pitch shift, end y]; lyrics [beat] and text.
    public List<float[]> leveldata = new List<float[]>();
    public List<float[]> lyricdata_pos = new List<float[]>();
    public List<string> lyricdata_txt = new List<string>();
    private float tempo = 120f;
    public float noteoffset;
    public float latency_offset;
    public int defaultnotelength = 240;
    public float zeroxpos = 60f;
    public float vbounds = 165f;
    public float outerbuffer = 15f;
    public float trackmovemult;
    public RectTransform noteholderr;

    // State the song keeps as it plays.
    private bool paused;
    private bool quitting;
    public bool level_finished;
    private bool musicstarted;
    public int currentnoteindex;
    public float currentnotestart;
    public float currentnoteend;
    public float currentnotestarty;
    public float currentnotepshift;

    // One frame of the song: Escape opens the pause menu; the music clock, the chart, each player's dot and toot.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (paused || quitting || level_finished) return;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            paused = true;
            if (musictrack != null) musictrack.Pause();
            if (pausecanvas != null) pausecanvas.SetActive(true);
            return;
        }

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
            float[] last = leveldata[leveldata.Count - 1];
            if (beat >= last[0] + last[1]) level_finished = true;
        }

        if (player_controllers == null) return;
        foreach (PlayerController player in player_controllers)
        {
            if (player == null) continue;
            player.doMovementControl();
            bool toot = isNoteButtonPressed();
            player.toot_button_pressed = toot;
            player.playing_note = toot;
            player.trombone_volume_current = toot ? 1f : 0f;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool isNoteButtonPressed()
    {
        return Input.GetMouseButton(0);
    }
}
