/*
 * Drives the accessibility mod through gameplay scenes built by hand and checks what it says and
 * plays. Song and SwitchSong load the gameplay scene, create a GameController or
 * GameControllerSwitch with a 60-second music clip and chart rows, and the Switch version also
 * gets one player and a hidden pause canvas. Each test steps frames and presses keys while the
 * track's time advances, then reads Spoken, pointer or dot heights, toot flags and the note
 * reader's last audio blocks. Beats follow the track time at two beats per second, so Beat and
 * RunTo are the clock every timing assertion rests on. Static settings and flags a test changes
 * are put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TromboneChampAccessibility;
using TromboneChampAccessibility.Handlers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Playing a song (both controllers), the note reader, AutoPlay, the pause menu and the results screen.</summary>
    public class GameplayTests : ModTest
    {
        // ---------- layout ----------

        /// <summary>Chart row: [start beat, length, start y, pitch shift, end y]. Tempo 120 throughout.</summary>
        static float[] Note(float beat, float length, float y, float shift = 0f) => new[] { beat, length, y, shift, y + shift };

        /// <summary>
        /// Creates a mono clip of 48000 × 60 samples at 48000 Hz, which is 60 seconds. That is long
        /// enough for every chart here: the latest note, at beat 30 for 4 beats, ends at beat 34,
        /// which is 17 seconds in.
        /// </summary>
        static AudioSource Music(GameObject go)
        {
            var music = go.AddComponent<AudioSource>();
            music.clip = AudioClip.Create("song", 48000 * 60, 1, 48000, false);
            return music;
        }

        /// <summary>
        /// Loads the gameplay scene, then creates a controller holding only what these tests need:
        /// the music track whose time is the song clock, a note holder, the pointer whose local y
        /// is read as the played pitch, and the chart rows. Lyrics, toot keys and a pause menu are
        /// not set here; each test adds the ones it uses before its first frame.
        /// </summary>
        static GameController Song(params float[][] notes)
        {
            SceneManager.LoadScene("gameplay");
            var gc = new GameObject("GameController").AddComponent<GameController>();
            gc.musictrack = Music(gc.gameObject);
            gc.noteholderr = (RectTransform)new GameObject("noteholder", typeof(RectTransform)).transform;
            gc.pointer = new GameObject("pointer", typeof(RectTransform));
            gc.leveldata.AddRange(notes);
            return gc;
        }

        /// <summary>
        /// Builds the same setup for the Switch controller, which plays through its
        /// player_controllers. The one player points back to the controller and gets a dot, whose y
        /// is the played pitch, and its own trombone AudioSource. A pause canvas with a finished
        /// PauseCanvasController and a Resume default button is built and then hidden, so Escape
        /// has a menu to open.
        /// </summary>
        static GameControllerSwitch SwitchSong(params float[][] notes)
        {
            SceneManager.LoadScene("gameplay");
            var gc = new GameObject("GameControllerSwitch").AddComponent<GameControllerSwitch>();
            gc.musictrack = Music(gc.gameObject);
            gc.noteholderr = (RectTransform)new GameObject("noteholder", typeof(RectTransform)).transform;
            gc.leveldata.AddRange(notes);
            var player = new GameObject("player").AddComponent<PlayerController>();
            player.scenevariables = gc;
            player.my_playerdot = new GameObject("dot");
            player.trombone_audiosource = Music(player.gameObject);
            gc.player_controllers = new[] { player };
            gc.pausecanvas = new GameObject("pausecanvas");
            var pause = gc.pausecanvas.AddComponent<PauseCanvasController>();
            pause.done_animating = true;
            pause.defaultbutton = Labeled<Button>("resume", "Resume", gc.pausecanvas);
            gc.pausecanvas.SetActive(false);
            return gc;
        }

        /// <summary>A control with a child label text.</summary>
        static T Labeled<T>(string name, string label, GameObject parent) where T : Component
        {
            var go = new GameObject(name);
            T c = go.AddComponent<T>();
            go.transform.SetParent(parent.transform, false);
            Txt(label, go);
            return c;
        }

        /// <summary>
        /// Song position in beats at the fixed tempo of 120, which is two beats per second: 2.5 s
        /// of music is beat 5.
        /// </summary>
        static float Beat(AudioSource music) => music.time * 2f;

        /// <summary>
        /// Steps frames until the track reaches the beat. If the clock never gets there, the
        /// 2000-frame cap ends the loop, and the caller's assertions then fail instead of the test
        /// hanging.
        /// </summary>
        static void RunTo(AudioSource music, float beat)
        {
            for (int i = 0; i < 2000 && Beat(music) < beat; i++) Engine.Frame();
        }

        /// <summary>
        /// Runs one more frame after the release so the mod has handled the key-up before the next
        /// assertion.
        /// </summary>
        static void Hold(KeyCode key, int frames)
        {
            Engine.Press(key);
            Frames(frames);
            Engine.Release(key);
            Frames(1);
        }

        /// <summary>
        /// Local height of a pointer or player dot. In these charts 0 is C4 and 13.75 units is one
        /// semitone, so 165 is C5.
        /// </summary>
        static float Y(GameObject go) => go.transform.localPosition.y;

        /// <summary>
        /// True only when none of the three mode flags is set, which these tests count as the
        /// original mode.
        /// </summary>
        static bool Original => !GameplayHandler.IsAutoCorrectActive && !GameplayHandler.IsFreePlayActive && !GameplayHandler.IsAutoPlayActive;

        /// <summary>Taps the mode key (the mode is kept from song to song) until the mode is on.</summary>
        static void Mode(Func<bool> on)
        {
            // Three taps cover the whole cycle of three modes. Whatever mode carried over from an
            // earlier song, the wanted one is reached, or the assertion fails.
            for (int i = 0; i < 3 && !on(); i++) Tap(KeyCode.Tab);
            Assert.True(on());
        }

        /// <summary>Pitch of a block (left channel) from its first and last rising zero crossings.</summary>
        static double Pitch(float[] block)
        {
            // Steps through the interleaved stereo block two samples at a time and reads only the
            // left channel. Each step from negative to non-negative records a crossing at a
            // fractional frame position, found by linear interpolation between a and b.
            var ups = new List<double>();
            for (int i = 1; i < block.Length / 2; i++)
            {
                float a = block[2 * i - 2], b = block[2 * i];
                // Worked example: a = -0.5 and b = 0.5 at i = 10 give a crossing at 9 + (-0.5 /
                // -1) = 9.5.
                if (a < 0 && b >= 0) ups.Add(i - 1 + a / (a - b));
            }
            // Divides the number of full cycles between the first and last crossing by the time
            // between them. Crossings at 0, 100 and 200 at an output rate of 48000 Hz give 2 ×
            // 48000 / 200 = 480 Hz. With fewer than two crossings there is no full cycle, so the
            // result is 0.
            return ups.Count < 2 ? 0 : (ups.Count - 1) * AudioSettings.outputSampleRate / (ups[ups.Count - 1] - ups[0]);
        }

        static void Near(double expected, double actual, double tolerance) => Assert.InRange(actual, expected - tolerance, expected + tolerance);

        // ---------- song start ----------

        [Fact]
        public void SongSpeaksStartModeCycleImprovLyricsAndScore()
        {
            // Two notes ending at beat 4 and one lyric at beat 2 make a song short enough to
            // finish well inside RunTo's cap.
            var gc = Song(Note(1, 1, 0), Note(3, 1, 0));
            gc.lyricdata_pos.Add(new[] { 2f });
            gc.lyricdata_txt.Add("la la");
            Frames(1);
            string[] names = new[] { "mode_original", "mode_autocorrect", "mode_freeplay" }.Select(k => Loc.Get(k)).ToArray();
            // The mode carries over between songs, so the start message may name any of the three
            // modes; any one of the three is accepted.
            Assert.Contains(names.Select(m => Loc.Get("gameplay_started") + ". " + m), Spoken.Contains);

            Tap(KeyCode.Tab); Tap(KeyCode.Tab); Tap(KeyCode.Tab);
            string[] cycle = names.Select(m => Loc.Get("mode_switched", m)).ToArray();
            var modes = Spoken.Where(cycle.Contains).ToList();
            int first = Array.IndexOf(cycle, modes[0]);
            // Whichever mode came first, the three switches must follow the fixed cycle original,
            // auto-correct, free play, wrapping by modulo 3.
            Assert.Equal(new[] { cycle[first], cycle[(first + 1) % 3], cycle[(first + 2) % 3] }, modes);

            // The improv flag is set for one frame and then cleared, and the mod must announce
            // both the start and the end.
            gc.improv_zone_active = true; Frames(1);
            gc.improv_zone_active = false; Frames(1);
            Assert.True(Said(Loc.Get("gameplay_improv_start")) && Said(Loc.Get("gameplay_improv_end")));

            Assert.False(Said("la la"));
            // The lyric at beat 2 must not be spoken early, and must be spoken within 0.2 beats of
            // its beat.
            RunTo(gc.musictrack, 2.2f);
            Assert.True(Said("la la"));

            // The score is set before the end so the finish message carries it. The last note ends
            // at beat 4, so by beat 5 the scene has moved to points.
            gc.totalscore = 4321;
            RunTo(gc.musictrack, 5f);
            Assert.Contains(Loc.Get("gameplay_finished") + ". " + Loc.Get("points_score", 4321), Spoken);
            Assert.Equal("points", SceneManager.GetActiveScene().name);
        }

        // ---------- keyboard play ----------

        [Fact]
        public void KeyboardPlaysInOriginalAutoCorrectAndFreePlay()
        {
            // The first note slides from C4 (0) up 55 units, four semitones, between beats 5 and
            // 7. The second note, at beat 30, keeps the song running through the other checks.
            var gc = Song(Note(5, 2, 0, 55), Note(30, 4, 0));
            gc.toot_keys.Add(KeyCode.Space);
            Frames(1);

            Mode(() => Original);
            // In the original mode Up moves the pointer only while it is held: 30 frames bring it
            // to about 15 units, and it stays there after the release.
            Hold(KeyCode.UpArrow, 30);
            float y = Y(gc.pointer);
            Near(15, y, 1);
            Frames(5);
            Assert.Equal(y, Y(gc.pointer));

            // Auto-correct: a held piano key, then the toot key, put the pointer on the slide as it eases up.
            Mode(() => GameplayHandler.IsAutoCorrectActive);
            RunTo(gc.musictrack, 5.5f);
            Engine.Press(KeyCode.Z);
            RunTo(gc.musictrack, 6f);
            // At beat 6 the slide is halfway up, so the held piano key is corrected onto the slide
            // near 27.5. The 4-unit margin allows for the easing.
            Near(27.5, Y(gc.pointer), 4);
            Assert.True(gc.notebuttonpressed);
            Engine.Release(KeyCode.Z);
            // Moving from the piano key to the toot key keeps the note going, and by beat 6.6 the
            // pointer is near the top of the slide at 55.
            Engine.Press(KeyCode.Space);
            RunTo(gc.musictrack, 6.6f);
            Assert.InRange(Y(gc.pointer), 46f, 55f);
            Assert.True(gc.notebuttonpressed);
            Engine.Release(KeyCode.Space);
            // Two frames after the toot key is released, the note must have stopped.
            Frames(2);
            Assert.False(gc.notebuttonpressed);

            // Free play: key A (index 9) is B2, 13 semitones under C4.
            Mode(() => GameplayHandler.IsFreePlayActive);
            Engine.Press(KeyCode.A);
            Frames(3);
            // -13 × 13.75 = -178.75 is B2. It is reached exactly within three frames and its name
            // is announced.
            Assert.Equal(-13 * 13.75f, Y(gc.pointer));
            Assert.True(gc.notebuttonpressed);
            Assert.Contains(NoteNames.FromPianoIndex(9), Spoken);
            Engine.Release(KeyCode.A);
            Frames(2);
            Assert.False(gc.notebuttonpressed);

            // Holding R (a piano key) past the game's one-second restart does not restart.
            Hold(KeyCode.R, 90);
            // gc != null uses Unity's destroyed-object check, so this fails if holding R restarted
            // the scene and destroyed the controller.
            Assert.True(gc != null);
            Assert.Equal("gameplay", SceneManager.GetActiveScene().name);
        }

        // ---------- note reader ----------

        [Fact]
        public void NoteReaderSpeaksPhrasesAndSoundsGuideToneAndCountIn()
        {
            // Chart: three eighth notes C4, C#4 and D4 from beat 5, then C5 for one beat at beat
            // 8, then at beat 9 a two-beat slide down 165 units from C5 to C4. F4 reads the next
            // phrase, which is the first three notes.
            var gc = Song(Note(5, .5f, 0), Note(5.5f, .5f, 13.75f), Note(6, .5f, 27.5f), Note(8, 1, 165), Note(9, 2, 165, -165));
            Frames(2);
            Tap(KeyCode.F4);
            Assert.Contains(Loc.Get("notereader_phrase", "C4，C#4，D4") + "，" + Loc.Get("notereader_eighth") + "，"
                + Loc.Get("notereader_note_count", 3), Spoken);

            // The count-in tick plays from a child object and the guide tone from the reader
            // itself; each is checked through the last audio block it produced.
            var tick = NoteReader.Instance.transform.Find("TromboneChampAccessibility.Beat").GetComponent<AudioSource>();
            var guide = NoteReader.Instance.GetComponent<AudioSource>();
            int ticks = 0;
            float[] last = tick.LastBlock;
            bool wasNew = false;
            double c4 = 0;
            while (Beat(gc.musictrack) < 6.4f)
            {
                Frames(1);
                // One tick gives new blocks over several frames, so only a frame that starts a run
                // of new blocks counts as a tick.
                bool isNew = tick.LastBlock != last;
                if (isNew && !wasNew) ticks++;
                wasNew = isNew;
                last = tick.LastBlock;
                // The guide tone is measured once, just after beat 3.3. It plays two beats ahead,
                // so it should be on the note at beat 5.3, which is C4.
                if (c4 == 0 && Beat(gc.musictrack) > 3.3f) c4 = Pitch(guide.LastBlock);
            }
            Assert.Equal(4, ticks);                       // beats 1, 2, 3, 4 before the first note at 5
            Near(261.63, c4, 2);                          // two beats ahead: C4
            Near(523.25, Pitch(guide.LastBlock), 4);      // at 6.4 the tone is on C5 (beat 8.4)

            // At beat 6.8 the eighth-note phrase is over, so F4 now reads from the note at beat 8:
            // its beat count, then the slide's start, end and length.
            Spoken.Clear();
            RunTo(gc.musictrack, 6.8f);
            Tap(KeyCode.F4);
            Assert.Contains(Loc.Get("notereader_phrase", "C5 " + Loc.BeatCount(1) + "，"
                + Loc.Get("notereader_slide", "C5", "C4") + " " + Loc.BeatCount(2)), Spoken);
        }

        // ---------- Switch controller ----------

        [Fact]
        public void SwitchSongPlaysModesNoteReaderAndSilencesPlayersWhilePaused()
        {
            // Chart: D4, D#4 and E4 as eighths from beat 5 (27.5, 41.25 and 55 units), plus one
            // note at beat 12 so the song ends at beat 13.
            var gc = SwitchSong(Note(5, .5f, 27.5f), Note(5.5f, .5f, 41.25f), Note(6, .5f, 55), Note(12, 1, 0));
            gc.lyricdata_pos.Add(new[] { 3f });
            gc.lyricdata_txt.Add("la la");
            var player = gc.player_controllers[0];
            GameObject dot = player.my_playerdot;
            Frames(2);
            Assert.True(Said(Loc.Get("gameplay_started")));

            Tap(KeyCode.Tab); Tap(KeyCode.Tab); Tap(KeyCode.Tab);
            // The Switch song starts in auto-correct. Three taps give free play, original, then
            // auto-correct, so it ends back in auto-correct. Only the switch messages are
            // compared, picked out by the message's prefix.
            Assert.Equal(new[] { "mode_freeplay", "mode_original", "mode_autocorrect" }.Select(k => Loc.Get("mode_switched", Loc.Get(k))),
                Spoken.Where(s => s.StartsWith(Loc.Get("mode_switched", ""))));
            Tap(KeyCode.F4);
            Assert.Contains(Loc.Get("notereader_phrase", "D4，D#4，E4") + "，" + Loc.Get("notereader_eighth") + "，"
                + Loc.Get("notereader_note_count", 3), Spoken);

            RunTo(gc.musictrack, 3.3f);
            // At beat 3.3 the guide tone is two beats ahead at 5.3, which is D4 at 293.66 Hz. The
            // lyric at beat 3 has been spoken by then.
            Near(293.66, Pitch(SwitchNoteReader.Instance.GetComponent<AudioSource>().LastBlock), 2.5);
            Assert.True(Said("la la"));

            // Auto-correct: a held piano key puts the dot on the note.
            RunTo(gc.musictrack, 5.1f);
            Hold(KeyCode.Z, 3);
            // The held Z key puts the dot exactly on the first note's height, with no easing.
            Assert.Equal(27.5f, Y(dot));

            // Free play: the dot eases to key A's pitch and toots; Escape pauses and silences the player.
            Tap(KeyCode.Tab);
            // The single Tab moved auto-correct to free play. Key A then eases the dot over 30
            // frames to B2 at -178.75.
            Engine.Press(KeyCode.A);
            Frames(30);
            Near(-13 * 13.75f, Y(dot), 1);
            Assert.True(player.toot_button_pressed);
            Assert.Contains(NoteNames.FromPianoIndex(9), Spoken);
            // The trombone source is started here so that pausing has a playing sound to stop.
            // Escape must clear the toot flag, the playing flag and the source's playback
            // together.
            player.trombone_audiosource.Play();
            Tap(KeyCode.Escape);
            Assert.False(player.toot_button_pressed || player.playing_note || player.trombone_audiosource.isPlaying);
            Engine.Release(KeyCode.A);
            Frames(1);
            // A second Escape resumes the song and hides the pause canvas.
            Tap(KeyCode.Escape);
            Assert.False(gc.pausecanvas.activeSelf);

            // Original: Up moves the dot while held.
            Tap(KeyCode.Tab);
            // One more Tab reaches the original mode, where 30 frames of Up add about 15 units to
            // wherever the dot was.
            float y = Y(dot);
            Hold(KeyCode.UpArrow, 30);
            Near(y + 15, Y(dot), 1);

            RunTo(gc.musictrack, 13.2f);
            Frames(1);
            Assert.True(Said(Loc.Get("gameplay_finished")));
        }

        // ---------- pause menu ----------

        static PauseCanvasController PauseMenu(GameController gc)
        {
            // Builds a pause canvas in the shape the mod reads. Resume, Restart and Quit sit under
            // a buttons object, with an Audio button beside them. The audio box holds four
            // labelled slider rows at 0.5 and a Back button. The box and the canvas both start
            // hidden, so showing the canvas is what pauses.
            var canvas = new GameObject("PauseCanvas");
            var pc = canvas.AddComponent<PauseCanvasController>();
            pc.gamecontroller = gc;
            pc.done_animating = true;
            var buttons = new GameObject("buttons");
            buttons.transform.SetParent(canvas.transform, false);
            pc.defaultbutton = Labeled<Button>("resume", "Resume", buttons);
            Labeled<Button>("button1", "Restart", buttons);
            Labeled<Button>("button2", "Quit", buttons);
            pc.btn_audio_settings = Labeled<Button>("audio", "Audio", canvas).gameObject;
            pc.box_audio_settings = new GameObject("audiobox");
            pc.box_audio_settings.transform.SetParent(canvas.transform, false);
            var sliders = new Slider[4];
            string[] names = { "Master", "Trombone", "Music", "Airhorn" };
            for (int i = 0; i < 4; i++)
            {
                var row = new GameObject("row" + i);
                row.transform.SetParent(pc.box_audio_settings.transform, false);
                Txt(names[i], row);
                sliders[i] = new GameObject("slider").AddComponent<Slider>();
                sliders[i].transform.SetParent(row.transform, false);
                sliders[i].value = 0.5f;
            }
            pc.slider_vol_master = sliders[0]; pc.slider_vol_tromb = sliders[1];
            pc.slider_vol_music = sliders[2]; pc.slider_vol_airhorn = sliders[3];
            pc.btn_close_audio_settings = Labeled<Button>("back", "Back", pc.box_audio_settings).gameObject;
            pc.box_audio_settings.SetActive(false);
            canvas.SetActive(false);
            return pc;
        }

        /// <summary>
        /// Pauses from outside the way the game does: it sets paused, pauses the track and shows
        /// the canvas. The one frame after that lets the mod announce the menu.
        /// </summary>
        static void Pause(GameController gc, PauseCanvasController pc)
        {
            gc.paused = true;
            gc.musictrack.Pause();
            pc.gameObject.SetActive(true);
            Frames(1);
        }

        [Fact]
        public void PauseMenuNavigatesRunsButtonsAudioSettingsAndResumes()
        {
            var gc = Song(Note(30, 1, 0));
            var pc = PauseMenu(gc);
            Frames(2);
            Pause(gc, pc);
            // Opening the menu speaks the pause message, then the default Resume button.
            Assert.Equal(new[] { Loc.Get("pause_opened"), "Resume" }, Spoken.Skip(Spoken.Count - 2));

            // Down walks Restart, Quit and Audio, then wraps to Resume, and highlightedbutton
            // follows as 1, 2, 3, 0.
            foreach (var (said, index) in new[] { ("Restart", 1), ("Quit", 2), ("Audio", 3), ("Resume", 0) })
            {
                Tap(KeyCode.DownArrow);
                Assert.Equal(said, Spoken.Last());
                Assert.Equal(index, pc.highlightedbutton);
            }
            // Up from Resume wraps to Audio. Return opens the audio box, which reads its first
            // row, Master at 50%.
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.Return);
            Assert.True(pc.box_audio_settings.activeSelf);
            Assert.Equal("Master: 50%", Spoken.Last());
            // Right adds 5 percent, so vol_master goes from 0.5 to 0.55 and is spoken as 55%.
            Tap(KeyCode.RightArrow);
            Assert.Equal(0.55f, pc.vol_master, 3);
            Assert.Equal("Master: 55%", Spoken.Last());
            Tap(KeyCode.DownArrow);
            Assert.Equal("Trombone: 50%", Spoken.Last());
            Tap(KeyCode.Escape);
            Assert.False(pc.box_audio_settings.activeSelf);

            // After the box closes, the highlight is still on Audio, so Up reaches Quit (2) and
            // then Restart (1). Escape resumes as button 0 and unpauses.
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.Return);
            Assert.Equal(2, pc.clickedbutton);
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.Return);
            Assert.Equal(1, pc.clickedbutton);
            Tap(KeyCode.Escape);
            Assert.Equal(0, pc.clickedbutton);
            Assert.False(gc.paused);
            Assert.False(pc.gameObject.activeSelf);
        }

        // ---------- results screen ----------

        static PointSceneController Results()
        {
            // Sets up a one-player points scene. It has a score total, five note-judgement counts,
            // two per-note rows, the four buttons, a hidden score-graph popup and a hidden
            // leaderboard with three tabs and two score rows. The leaderboard's scores and
            // readytoclick fields are set through Set by name.
            SceneManager.LoadScene("points");
            GlobalVariables.numplayers = 1;
            GlobalVariables.gameplay_scoretotal = 98765;
            GlobalVariables.gameplay_notescores = new[] { 1, 2, 3, 4, 5 };
            // Each row is percent, multiplier and seconds: 5 s is read as 0:05, and 65.5 s as
            // 1:05.
            GlobalVariables.gameplay_allnotescores = new List<float[]> { new[] { 80f, 2f, 5f }, new[] { 95f, 3f, 65.5f } };
            var ps = new GameObject("PointSceneController").AddComponent<PointSceneController>();
            GameObject root = ps.gameObject;
            ps.txt_trackname = Txt("Song Title", root);
            ps.letterscore = "S";
            ps.prevhigh = 50000;
            ps.tootstext = Txt("12 toots", root);
            ps.btn_cont_obj = Labeled<Button>("cont", "Continue", root).gameObject;
            ps.btn_retry_obj = Labeled<Button>("retry", "Retry", root).gameObject;
            ps.btn_graph_obj = Labeled<Button>("graph", "Graph", root).gameObject;
            ps.btn_leaderboard = Labeled<Button>("board", "Leaderboard", root).gameObject;
            ps.scorepopupcamera = new GameObject("popupcamera");
            ps.scorepopupcamera.SetActive(false);
            ps.scorepopup = Txt("Score graph", root).gameObject;
            ps.scorepopup.SetActive(false);

            var board = new GameObject("leaderboard").AddComponent<LeaderboardManager>();
            board.fullwindow = new GameObject("fullwindow");
            board.fullwindow.transform.SetParent(board.transform, false);
            board.txt_trackname = Txt("Board of Song Title", board.fullwindow);
            board.tabs = new[] { "Today", "Week", "All" }.Select(t => Labeled<Button>(t, t, board.fullwindow).gameObject).ToArray();
            board.helppanel = Txt("How the board works", board.fullwindow).gameObject;
            board.helppanel.SetActive(false);
            Set(board, "scores", new[] { Txt("1. Ann 1000", board.fullwindow).gameObject, Txt("2. Bo 900", board.fullwindow).gameObject });
            Set(board, "readytoclick", true);
            board.gameObject.SetActive(false);
            ps.leaderboardmanager = board;
            ps.allow_navigatewithkeys = true;
            return ps;
        }

        [Fact]
        public void ResultsSummaryButtonsGraphAndLeaderboard()
        {
            var ps = Results();
            Frames(125);
            // Numbers are formatted with the current culture's n0 grouping, so the expected text
            // matches whatever separator the test machine uses.
            string n0(int v) => v.ToString("n0");
            // The summary reads gameplay_notescores from its last entry to its first, 5, 4, 3, 2,
            // 1, and then the toots text.
            Assert.Contains(string.Join(". ", Loc.Get("points_results"), "Song Title", Loc.Get("points_grade", "S"),
                Loc.Get("points_score", n0(98765)), Loc.Get("points_prev_high", n0(50000)), "5", "4", "3", "2", "1", "12 toots"), Spoken);

            // Focus starts on Continue, and two Downs go past Retry to Graph.
            Tap(KeyCode.DownArrow); Tap(KeyCode.DownArrow);
            Assert.Equal("Graph", Spoken.Last());
            Tap(KeyCode.Return);
            Assert.True(ps.scorepopupcamera.activeSelf);
            // Opening the graph reads its title and then the first row as index/total, percent,
            // multiplier and m:ss time.
            Assert.Equal(new[] { "Score graph", "1/2. 80% . 2x. 0:05" }, Spoken.Skip(Spoken.Count - 2));
            Tap(KeyCode.DownArrow);
            Assert.Equal("2/2. 95% . 3x. 1:05", Spoken.Last());
            Frames(15);
            Tap(KeyCode.Escape);
            Assert.False(ps.scorepopupcamera.activeSelf);

            Tap(KeyCode.DownArrow);
            Assert.Equal("Leaderboard", Spoken.Last());
            Tap(KeyCode.Return);
            // The board reads its title, the active tab and its first score row.
            Assert.Equal(new[] { "Board of Song Title", "Today", "1. Ann 1000" }, Spoken.Skip(Spoken.Count - 3));
            Tap(KeyCode.DownArrow);
            Assert.Equal("2. Bo 900", Spoken.Last());
            // Right moves to the next tab and Return activates it, so activetab becomes 1 and Week
            // is spoken.
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.Return);
            Assert.Equal(1, (int)Get(ps.leaderboardmanager, "activetab"));
            Assert.Equal("Week", Spoken.Last());
            Tap(KeyCode.L);
            Assert.Equal("How the board works", Spoken.Last());
            Tap(KeyCode.Escape);
            Assert.False(ps.leaderboardmanager.helppanel.activeSelf);
            Tap(KeyCode.Escape);
            Assert.False(ps.leaderboardmanager.gameObject.activeSelf);

            // Leaderboard is still highlighted after the board closes, so two Ups pass Graph to
            // reach Retry.
            Tap(KeyCode.UpArrow); Tap(KeyCode.UpArrow);
            Assert.Equal("Retry", Spoken.Last());
            Tap(KeyCode.Return);
            Assert.Equal("retry", ps.clicked);
        }

        // ---------- AutoPlay ----------

        [Fact]
        public void AutoPlayPlaysEachNoteAndReturnsToLevelSelect()
        {
            SelectTests.LevelSelect();
            Frames(1);
            Tap(KeyCode.L);        // level select's action sub-menu: Play, Turbo, AutoPlay
            Tap(KeyCode.UpArrow);  // wraps to AutoPlay
            Tap(KeyCode.Return);
            Tap(KeyCode.Escape);
            Assert.True(GameplayHandler.AutoPlayEnabled);
            // AutoPlayEnabled is switched off in finally whatever happens, so it does not leave
            // AutoPlay on for the tests after this one.
            try
            {
                // Chart: a one-beat note at 55 from beat 1, a rest, then from beat 3 a one-beat
                // slide from 0 up to 55.
                var gc = Song(Note(1, 1, 55), Note(3, 1, 0, 55));
                AudioSource music = gc.musictrack;
                var seen = new List<(float beat, float y, bool toot)>();
                // Frames are recorded until AutoPlay leaves the scene and destroys the controller,
                // or 400 frames pass. gc != null is Unity's destroyed-object check.
                for (int i = 0; i < 400 && gc != null; i++)
                {
                    Frames(1);
                    if (gc != null) seen.Add((Beat(music), Y(gc.pointer), gc.notebuttonpressed));
                }
                // Returns the frames strictly inside a beat window. An empty window fails, so each
                // rule below is checked on at least one frame.
                List<(float beat, float y, bool toot)> In(float from, float to)
                {
                    var frames = seen.Where(f => f.beat > from && f.beat < to).ToList();
                    Assert.NotEmpty(frames);
                    return frames;
                }
                Assert.All(In(1.2f, 1.8f), f => Assert.True(f.toot && f.y == 55f));
                Assert.All(In(2.2f, 2.8f), f => Assert.False(f.toot));
                var slide = In(3.2f, 3.8f);
                // On the slide every frame toots strictly between the two ends, and the last
                // height is above the first, so the pointer rises with the slide.
                Assert.All(slide, f => Assert.True(f.toot && f.y > 0f && f.y < 55f));
                Assert.True(slide.Last().y > slide.First().y);
                Assert.True(Said(Loc.Get("autoplay_returning")));
                Assert.Equal("levelselect", SceneManager.GetActiveScene().name);
            }
            finally
            {
                GameplayHandler.AutoPlayEnabled = false;
            }
        }
    
        // ---------- shared rules ----------

        [Fact]
        public void AutoCorrectFollowsConnectedNotesOnlyAndBreaksOnKeyChange()
        {
            // Chart: C4 at beat 4, then 55 at beat 5, touching the first note, then a one-beat gap
            // before -55 at beat 7.
            var gc = Song(Note(4, 1, 0), Note(5, 1, 55), Note(7, 1, -55));
            Frames(1);
            Mode(() => GameplayHandler.IsAutoCorrectActive);
            RunTo(gc.musictrack, 4.3f);
            Engine.Press(KeyCode.Z);
            RunTo(gc.musictrack, 5.5f);
            Assert.Equal(55f, Y(gc.pointer));             // the next note touches: still corrected
            RunTo(gc.musictrack, 7.5f);
            Assert.Equal(55f, Y(gc.pointer));             // after a gap the held key is no longer corrected
            Assert.True(gc.notebuttonpressed);

            Engine.Press(KeyCode.X);                      // another key: the note is broken for one frame
            Frames(1);
            Assert.False(gc.notebuttonpressed);
            Frames(1);
            Assert.True(gc.notebuttonpressed);
            Assert.Equal(-55f, Y(gc.pointer));            // a fresh press corrects again
            Engine.Release(KeyCode.Z, KeyCode.X);
            Frames(1);
        }

        [Fact]
        public void SwitchKeysSilenceLyricsGuideAndNoteNamesAndAccessibilityOffHandsBackTheGame()
        {
            // Lyrics fall at beats 1 and 2; the note at beat 20 keeps the song running through the
            // checks.
            var gc = Song(Note(3, 1, 0), Note(20, 1, 0));
            gc.lyricdata_pos.AddRange(new[] { new[] { 1f }, new[] { 2f } });
            gc.lyricdata_txt.AddRange(new[] { "la la", "da da" });
            Frames(2);
            try
            {
                // F11, F12 and F5 turn off lyrics, the note reader and piano note names, each
                // confirmed in that order.
                Tap(KeyCode.F11); Tap(KeyCode.F12); Tap(KeyCode.F5);
                Assert.Equal(new[] { Loc.Get("lyrics_off"), Loc.Get("notereader_off"), Loc.Get("piano_announce_off") }, Spoken.Skip(Spoken.Count - 3));
                Mode(() => GameplayHandler.IsFreePlayActive);
                RunTo(gc.musictrack, 1.5f);
                Assert.False(Said("la la"));
                Tap(KeyCode.F11); // back on: the line missed stays unspoken, the next one comes on time
                RunTo(gc.musictrack, 2.2f);
                Assert.True(Said("da da") && !Said("la la"));
                // With the reader off, every sample of the guide tone's last block is zero.
                Assert.All(NoteReader.Instance.GetComponent<AudioSource>().LastBlock, v => Assert.Equal(0f, v));
                Hold(KeyCode.A, 3);
                Assert.Equal(-13 * 13.75f, Y(gc.pointer));
                // In free play the key still moves the pointer to B2, but its name is no longer
                // spoken.
                Assert.DoesNotContain(NoteNames.FromPianoIndex(9), Spoken);

                // F10 turns accessibility off. The S piano key then neither toots nor puts the
                // controller into controllermode.
                Tap(KeyCode.F10);
                Assert.Equal(Loc.Get("accessibility_off"), Spoken.Last());
                Engine.Press(KeyCode.S);
                Frames(2);
                Assert.False(gc.notebuttonpressed || gc.controllermode);
                Engine.Release(KeyCode.S);
            }
            finally
            {
                // These settings are static, so all four are switched back on whatever point the
                // test reached.
                ModSettings.AccessibilityEnabled = ModSettings.LyricsEnabled = true;
                ModSettings.NoteReaderEnabled = ModSettings.PianoNoteAnnounceEnabled = true;
            }
        }

        [Fact]
        public void SwitchLyricsComeOnTheirChartBeatAndNotInABurstAfterF11()
        {
            var gc = SwitchSong(Note(12, 1, 0));
            gc.latency_offset = 0.25f; // half a beat
            gc.lyricdata_pos.AddRange(new[] { new[] { 1f }, new[] { 2f } });
            gc.lyricdata_txt.AddRange(new[] { "la la", "da da" });
            Frames(2);
            try
            {
                // Lyrics go off before beat 1 and come back at 1.7, after the first line's beat
                // has passed.
                Tap(KeyCode.F11);
                RunTo(gc.musictrack, 1.7f);
                Tap(KeyCode.F11);
                RunTo(gc.musictrack, 2.3f);
                // With the quarter-second offset, the line at beat 2 is due at 2.5, so nothing is
                // spoken at 2.3. The missed line does not come out late, and the next one waits
                // for its shifted beat.
                Assert.False(Said("la la") || Said("da da"));
                RunTo(gc.musictrack, 2.6f);
                Assert.True(Said("da da"));
            }
            finally { ModSettings.LyricsEnabled = true; }
        }

        [Fact]
        public void PauseWithoutResumeStartsOnButton1AndSkipsDisabledAndHiddenButtons()
        {
            var gc = Song(Note(30, 1, 0));
            var pc = PauseMenu(gc);
            // Resume is disabled and Audio is hidden, which leaves Restart and Quit as the only
            // buttons on offer.
            pc.defaultbutton.interactable = false;
            pc.btn_audio_settings.SetActive(false);
            Frames(2);
            Pause(gc, pc);
            Assert.Equal("Restart", Spoken.Last());
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.DownArrow);
            // Down from Restart reaches Quit, then wraps back to Restart, skipping both
            // unavailable buttons.
            Assert.Equal(new[] { "Quit", "Restart" }, Spoken.Skip(Spoken.Count - 2));
            // Escape does not resume, since Resume is disabled: the game stays paused and no
            // button counts as clicked (-1).
            Tap(KeyCode.Escape);
            Assert.True(gc.paused);
            Assert.Equal(-1, pc.clickedbutton);
        }

        [Fact]
        public void ResultsReadEachPlayerAndSkipHiddenButtons()
        {
            var ps = Results();
            try
            {
                // Two players. The second score text is empty, so that score must come from
                // gameplay_scoretotals_multiplayer, formatted with n0.
                GlobalVariables.numplayers = 2;
                GlobalVariables.gameplay_scoretotals_multiplayer = new[] { 1000, 2500 };
                ps.txt_scorelabels_mp = new[] { Txt("P1", ps.gameObject), Txt("P2", ps.gameObject) };
                ps.txt_scores_mp = new[] { Txt("1,000", ps.gameObject), Txt("", ps.gameObject) };
                // With Retry scaled up, Down from Continue goes straight to Graph.
                ps.btn_retry_obj.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
                Frames(125);
                Assert.Contains(string.Join(". ", Loc.Get("points_results"), "Song Title", "P1 1,000", "P2 " + 2500.ToString("n0")), Spoken.Last());
                Tap(KeyCode.DownArrow);
                Assert.Equal("Graph", Spoken.Last());
            }
            finally
            {
                // numplayers is static, so it is set back to one player for the tests that follow.
                GlobalVariables.numplayers = 1;
            }
        }
    }
}
