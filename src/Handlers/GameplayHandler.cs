/*
 * Gives screen-reader feedback and alternative pointer control while a song plays. The instance
 * Update runs each frame: it finds the GameController, caches reflected handles to its private
 * fields and creates a NoteReader, then announces the song start, mode switches, the finish,
 * improv zones and lyrics. The static ApplyAutoCorrectPrefix steers the pitch pointer by mode:
 * arrow keys in Original, nothing in AutoPlay, piano keys in FreePlay and note tracking in
 * AutoCorrect. The mode, the reflection handles and the correction state are static and shared by
 * both paths, so the prefix does nothing past Original mode until Update has run CacheReflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using TromboneChampAccessibility.AutoToot;

namespace TromboneChampAccessibility.Handlers
{
    public class GameplayHandler
    {
        /// <summary>
        /// SwitchMode cycles Original to AutoCorrect to FreePlay and back to Original; AutoPlay is
        /// reached only through AutoPlayEnabled when a GameController is found.
        /// </summary>
        public enum PlayMode { Original, AutoCorrect, AutoPlay, FreePlay }

        /// <summary>
        /// Static and left alone by Reset, so the chosen mode carries over into the next song.
        /// </summary>
        private static PlayMode _mode = PlayMode.AutoCorrect;

        /// <summary>
        /// Read only when Update finds a new GameController, so a change takes effect the next time
        /// a controller is looked up.
        /// </summary>
        public static bool AutoPlayEnabled
        {
            get => _autoPlayEnabled;
            set => _autoPlayEnabled = value;
        }
        private static bool _autoPlayEnabled;

        public static AutoTootController ActiveAutoTootController { get; private set; }
        /// <summary>
        /// Set when an AutoPlay song finishes; nothing in this class clears it.
        /// </summary>
        public static bool SkipPointsScene { get; set; }

        private GameController _gc;
        private bool _songStartAnnounced;
        private bool _songEndAnnounced;
        private bool _wasImprov;
        public void Update()
        {
            if (_gc == null)
            {
                _gc = UnityEngine.Object.FindObjectOfType<GameController>();
                if (_gc == null) return;
                CacheReflection();

                if (_autoPlayEnabled)
                {
                    _mode = PlayMode.AutoPlay;
                    InitAutoTootController();
                }
                else if (_mode == PlayMode.AutoPlay)
                {
                    _mode = PlayMode.AutoCorrect;
                }
            }

            // A new NoteReader object, bound to this controller, is built whenever
            // NoteReader.Instance is null.
            if (NoteReader.Instance == null)
            {
                var go = new GameObject("TromboneChampAccessibility.NoteReader");
                go.AddComponent<NoteReader>().Init(_gc);
            }

            // While the game is paused, none of the announcements, mode switching or arrow
            // handling below run.
            bool paused = GetBool(_gc, _pausedField);
            if (paused) return;

            // 切换模式 (AutoPlay 模式禁用)
            if (_mode != PlayMode.AutoPlay && InputHelper.SwitchMode)
            {
                // Example: Original becomes AutoCorrect, AutoCorrect becomes FreePlay, and
                // FreePlay becomes Original.
                _mode = _mode == PlayMode.Original ? PlayMode.AutoCorrect :
                        _mode == PlayMode.AutoCorrect ? PlayMode.FreePlay : PlayMode.Original;
                // On entering Original, controllermode is cleared at once; the arrow-key code then
                // sets it again only while an arrow is held.
                if (_mode == PlayMode.Original && _controllermodeField != null)
                    _controllermodeField.SetValue(_gc, false);
                string modeName = GetModeName();
                ScreenReader.SayQueued(Loc.Get("mode_switched", modeName));
            }

            if (!_songStartAnnounced)
            {
                _songStartAnnounced = true;
                string modeName = GetModeName();
                ScreenReader.SayQueued(Loc.Get("gameplay_started") + ". " + modeName);
            }

            // _songEndAnnounced limits the finish line to one per song; it stays set until Reset.
            bool finished = GetBool(_gc, _levelFinishedField);
            if (finished && !_songEndAnnounced)
            {
                _songEndAnnounced = true;
                if (_mode == PlayMode.AutoPlay)
                {
                    SkipPointsScene = true;
                    ScreenReader.SayQueued(Loc.Get("autoplay_returning"));
                }
                else
                {
                    int score = GetInt(_gc, _totalscoreField);
                    ScreenReader.SayQueued(Loc.Get("gameplay_finished") + ". " +
                                             Loc.Get("points_score", score));
                }
            }

            // Only the edges are spoken: entering or leaving an improv zone gives one line each,
            // compared against the previous frame's value.
            bool improv = GetBool(_gc, _improvActiveField);
            if (improv && !_wasImprov)
                ScreenReader.SayQueued(Loc.Get("gameplay_improv_start"));
            else if (!improv && _wasImprov)
                ScreenReader.SayQueued(Loc.Get("gameplay_improv_end"));
            _wasImprov = improv;

            AnnounceLyrics();

            if (_mode == PlayMode.Original)
                HandleKeyboardPitch();
        }

        // 在 GameController.Update 原版逻辑之前执行
        public static void ApplyAutoCorrectPrefix(GameController gc)
        {
            // With accessibility off, controllermode is forced false and nothing else here runs.
            if (!ModSettings.AccessibilityEnabled)
            {
                _controllermodeField?.SetValue(gc, false);
                return;
            }

            // Runs before any mode check, so R handling applies in every mode while accessibility
            // is on.
            SuppressRRestart(gc);

            if (_mode == PlayMode.Original)
            {
                // Matches HandleKeyboardPitch, which also sets controllermode only while an arrow
                // is held.
                bool arrowHeld = Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow);
                _controllermodeField?.SetValue(gc, arrowHeld);
                return;
            }

            // Before CacheReflection, the handles used below are null, so no mode past Original
            // does anything yet.
            if (!_reflectionCached) return;

            // 所有修改模式下都启用手动控制，阻止游戏每帧自动移动指针
            _controllermodeField?.SetValue(gc, true);

            bool paused = GetBool(gc, _pausedField);
            if (paused) return;

            bool finished = GetBool(gc, _levelFinishedField);
            if (finished) return;

            if (_mode == PlayMode.AutoPlay)
            {
                // AutoPlay 由 AutoTootController 控制指针，这里不移动
                return;
            }

            if (_mode == PlayMode.FreePlay)
            {
                HandlePianoKeys(gc);
                return;
            }

            // The AutoCorrect state machine. Correction starts on a frame where the player is
            // pressing but the game's notebuttonpressed is still false, and it records the current
            // note index. It stays on while the note index moves forward to connected notes, and
            // it stops on release or at a gap. After that it restarts only on a fresh press.
            bool noteButtonPressed = GetBool(gc, _notebuttonpressedField);
            bool playerPressing = IsPlayerPressing(gc);
            int currentNoteIndex = GetInt(gc, _currentnoteindexField);

            if (!playerPressing)
            {
                _shouldCorrect = false;
            }
            else if (playerPressing && !noteButtonPressed)
            {
                _shouldCorrect = true;
                _lastCorrectedNoteIndex = currentNoteIndex;
            }
            else if (_shouldCorrect && currentNoteIndex != _lastCorrectedNoteIndex)
            {
                // Break correction when skipping a gap (non-contiguous notes)
                if (AreNotesConnected(gc, _lastCorrectedNoteIndex, currentNoteIndex))
                {
                    _lastCorrectedNoteIndex = currentNoteIndex;
                }
                else
                {
                    _shouldCorrect = false;
                }
            }

            if (!_shouldCorrect) return;

            GameObject pointer = _pointerField?.GetValue(gc) as GameObject;
            if (pointer == null) return;

            // While correcting, the pointer is moved each frame to the height the game's current
            // note has at this moment.
            SetPointerToTarget(gc, pointer);
        }

        /// <summary>
        /// Attaches an AutoTootController to the pointer object. If the pointer cannot be read, it
        /// logs and returns, leaving ActiveAutoTootController as it was.
        /// </summary>
        private void InitAutoTootController()
        {
            GameObject pointerGO = _pointerField?.GetValue(_gc) as GameObject;
            if (pointerGO == null)
            {
                DebugLogger.LogState("AutoPlay: pointer not found, cannot init AutoTootController");
                return;
            }
            var autoToot = pointerGO.AddComponent<AutoTootController>();
            autoToot.Init(_gc);
            autoToot.Enable();
            ActiveAutoTootController = autoToot;
            DebugLogger.LogState("AutoPlay: AutoTootController initialized on pointer");
        }

        public static bool IsAutoPlayActive => _mode == PlayMode.AutoPlay;

        // 自定义 easing
        internal static float EaseInOutVal(float t, float b, float c, float d)
        {
            t = t / (d / 2);
            if (t < 1) return c / 2 * t * t + b;
            t -= 1;
            return -c / 2 * (t * (t - 2) - 1) + b;
        }

        private static bool IsPlayerPressing(GameController gc)
        {
            // Input.anyKey also covers mouse buttons, so this early exit does not skip the mouse
            // check below.
            if (!Input.anyKey) return false;

            // 优先通过自定义钢琴键检测按键状态
            if (IsAutoCorrectPianoPlaying()) return true;

            // 鼠标，处理游戏可能禁用鼠标吹奏的情况
            try
            {
                // If the settings object or its flag cannot be read, the catch still counts either
                // mouse button as pressing.
                object gameplaySettings = _gameplaySettingsField?.GetValue(gc);
                bool mouseDisabled = false;
                if (gameplaySettings != null)
                {
                    var field = gameplaySettings.GetType().GetField("disable_mouse_tooting",
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (field != null)
                        mouseDisabled = (bool)field.GetValue(gameplaySettings);
                }
                if (!mouseDisabled)
                {
                    if (Input.GetMouseButton(0) || Input.GetMouseButton(1)) return true;
                }
            }
            catch
            {
                if (Input.GetMouseButton(0) || Input.GetMouseButton(1)) return true;
            }

            // 兼容游戏内置 toot_keys 中的键盘按键
            try
            {
                // If toot_keys is not a List<KeyCode>, the cast gives null and no keys are
                // checked.
                var tootKeys = _tootKeysField?.GetValue(gc) as List<KeyCode>;
                if (tootKeys != null)
                {
                    foreach (var key in tootKeys)
                    {
                        if (Input.GetKey(key)) return true;
                    }
                }
            }
            catch { }

            return false;
        }

        private static bool AreNotesConnected(GameController gc, int prevIndex, int nextIndex)
        {
            // Only a forward step can count as connected; an index of -1 (nothing corrected yet)
            // or a backward or equal index returns false.
            if (prevIndex < 0 || nextIndex <= prevIndex) return false;
            try
            {
                var allNotes = _leveldataField?.GetValue(gc) as List<float[]>;
                if (allNotes == null || prevIndex >= allNotes.Count || nextIndex >= allNotes.Count)
                    return false;
                // Element 0 of a leveldata entry is used as the start, and element 0 plus element
                // 1 as the end.
                float prevEnd = allNotes[prevIndex][0] + allNotes[prevIndex][1];
                float nextStart = allNotes[nextIndex][0];

                float gap = nextStart - prevEnd;
                return gap < MinimumNoteGapSize;
            }
            catch { return false; }
        }

        private void HandleKeyboardPitch()
        {
            // Up wins when both arrows are held.
            float dir = 0f;
            if (Input.GetKey(KeyCode.UpArrow)) dir = 1f;
            else if (Input.GetKey(KeyCode.DownArrow)) dir = -1f;

            if (_controllermodeField != null)
                _controllermodeField.SetValue(_gc, dir != 0f);

            if (dir == 0f) return;
            GameObject pointer = _pointerField?.GetValue(_gc) as GameObject;
            if (pointer == null) return;

            float vbounds = GetFloat(_gc, _vboundsField);
            // A missing or non-positive vbounds falls back to 165, giving a ceiling of 180 once
            // the 15-unit buffer is added.
            if (vbounds <= 0f) vbounds = 165f;
            float ceiling = vbounds + OuterBuffer;

            float speed = KeyboardPitchSpeedFine;

            var rt = pointer.transform as RectTransform;
            Vector3 pos = rt.anchoredPosition3D;
            // The pointer moves 30 units per second, so about 0.5 units per frame at 60 fps.
            pos.y += dir * speed * Time.deltaTime;
            pos.y = Mathf.Clamp(pos.y, -ceiling, ceiling);
            rt.anchoredPosition3D = pos;
        }

        // 自由演奏模式的钢琴键
        private static readonly KeyCode[] PianoKeys = {
            KeyCode.Z, KeyCode.X, KeyCode.C,
            KeyCode.V, KeyCode.B, KeyCode.N, KeyCode.M, KeyCode.Comma, KeyCode.Period,
            KeyCode.A, KeyCode.S, KeyCode.Q, KeyCode.D, KeyCode.W, KeyCode.F, KeyCode.G, KeyCode.E, KeyCode.H, KeyCode.R, KeyCode.J, KeyCode.T, KeyCode.K, KeyCode.Alpha1,
            KeyCode.Y, KeyCode.Alpha2, KeyCode.U, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.I,
            KeyCode.Alpha5, KeyCode.O, KeyCode.Alpha6, KeyCode.P, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9
        };
        /// <summary>
        /// -1 means no piano key is being tracked.
        /// </summary>
        private static int _currentPianoIndex = -1;

        /// <summary>
        /// A key pressed this frame always takes over, and among keys pressed in the same frame the
        /// one with the lowest array index wins. If the tracked key is released, tracking moves to
        /// the lowest-index key still held, or ends. The pointer jumps straight to the pitch only
        /// when playing starts from nothing; a change between held keys glides through
        /// SmoothToTarget.
        /// </summary>
        private static void HandlePianoKeys(GameController gc)
        {
            bool wasHolding = _currentPianoIndex >= 0;
            int keyDownFound = -1;

            // 按键按下时更新目标音高
            for (int i = 0; i < PianoKeys.Length; i++)
            {
                if (Input.GetKeyDown(PianoKeys[i]))
                {
                    keyDownFound = i;
                    break;
                }
            }

            if (keyDownFound >= 0)
            {
                _currentPianoIndex = keyDownFound;
                _targetPitchY = GetPitchY(gc, keyDownFound);
                // 新开始吹奏时直接定位，不使用缓慢平滑
                if (!wasHolding)
                    SnapPointerY(gc, _targetPitchY);
                // Spoken only for a fresh key-down, not when tracking falls back to another held
                // key.
                AnnouncePianoNote(keyDownFound);
            }
            else if (_currentPianoIndex >= 0 && !Input.GetKey(PianoKeys[_currentPianoIndex]))
            {
                int anyPressed = GetPressedPianoIndex();
                if (anyPressed >= 0)
                {
                    _currentPianoIndex = anyPressed;
                    _targetPitchY = GetPitchY(gc, anyPressed);
                }
                else
                {
                    _currentPianoIndex = -1;
                    _targetPitchY = 0f;
                }
            }
            else if (_currentPianoIndex < 0)
            {
                int anyPressed = GetPressedPianoIndex();
                if (anyPressed >= 0)
                {
                    _currentPianoIndex = anyPressed;
                    _targetPitchY = GetPitchY(gc, anyPressed);
                    SnapPointerY(gc, _targetPitchY);
                }
            }

            float arrowDir = 0f;
            if (Input.GetKey(KeyCode.UpArrow)) arrowDir = 1f;
            else if (Input.GetKey(KeyCode.DownArrow)) arrowDir = -1f;

            // controllermode stays on while any piano key or arrow is held, and goes off
            // otherwise.
            if (_currentPianoIndex >= 0 || arrowDir != 0f)
                _controllermodeField?.SetValue(gc, true);
            else
                _controllermodeField?.SetValue(gc, false);

            if (_currentPianoIndex < 0)
            {
                // With no piano key held, the arrows move the pointer itself.
                if (arrowDir != 0f)
                    MovePointerBy(gc, arrowDir);
                return;
            }

            // With a piano key held, the arrows shift the target instead, so the pitch can bend
            // away from the key's note.
            SmoothToTarget(gc, arrowDir);
        }

        private static void SnapPointerY(GameController gc, float y)
        {
            GameObject pointer = _pointerField?.GetValue(gc) as GameObject;
            if (pointer == null) return;
            var rt = pointer.transform as RectTransform;
            Vector3 pos = rt.anchoredPosition3D;
            pos.y = y;
            rt.anchoredPosition3D = pos;
            DebugLogger.LogState($"FreePlay snap targetY={y} anchoredY={rt.anchoredPosition3D.y} localY={rt.localPosition.y}");
        }

        private static void SmoothToTarget(GameController gc, float direction)
        {
            GameObject pointer = _pointerField?.GetValue(gc) as GameObject;
            if (pointer == null) return;

            if (direction != 0f)
            {
                float vbounds = GetFloat(gc, _vboundsField);
                if (vbounds <= 0f) vbounds = 165f;
                float pitchStep = vbounds / 12f;
                _targetPitchY += direction * KeyboardPitchSpeedFine * Time.deltaTime;
                // Example: vbounds 165 gives a step of 13.75, so the target is kept between -302.5
                // and 178.75.
                _targetPitchY = Mathf.Clamp(_targetPitchY, -22f * pitchStep, 13f * pitchStep);
            }

            RectTransform rt = pointer.transform as RectTransform;
            Vector3 pos = rt.anchoredPosition3D;
            // A factor of deltaTime times 20 closes about a third of the remaining distance each
            // frame at 60 fps; Mathf.Lerp caps the factor at 1 on slow frames.
            pos.y = Mathf.Lerp(pos.y, _targetPitchY, Time.deltaTime * 20f);
            rt.anchoredPosition3D = pos;
        }

        private static void MovePointerBy(GameController gc, float direction)
        {
            GameObject pointer = _pointerField?.GetValue(gc) as GameObject;
            if (pointer == null) return;
            float vbounds = GetFloat(gc, _vboundsField);
            if (vbounds <= 0f) vbounds = 165f;
            float pitchStep = vbounds / 12f;
            RectTransform rt = pointer.transform as RectTransform;
            Vector3 pos = rt.anchoredPosition3D;
            pos.y += direction * KeyboardPitchSpeedFine * Time.deltaTime;
            pos.y = Mathf.Clamp(pos.y, -22f * pitchStep, 13f * pitchStep);
            rt.anchoredPosition3D = pos;
        }

        private static float _targetPitchY;
        private static bool _shouldCorrect;
        private static int _lastCorrectedNoteIndex = -1;
        /// <summary>
        /// Holds the piano key that was held on the frame before, as recorded by
        /// AutoCorrectAdvanceFrame.
        /// </summary>
        private static int _autoCorrectPrevIndex = -1;
        private const float MinimumNoteGapSize = 0.025f;
        private const float KeyboardPitchSpeedFine = 30f;
        private const float OuterBuffer = 15f;

        /// <summary>
        /// Starts far in the past so the first note is never throttled.
        /// </summary>
        private static float _lastPianoAnnounceTime = -100f;
        private static int GetPressedPianoIndex()
        {
            for (int i = 0; i < PianoKeys.Length; i++)
            {
                if (Input.GetKey(PianoKeys[i])) return i;
            }
            return -1;
        }

        private static void AnnouncePianoNote(int index)
        {
            if (!ModSettings.PianoNoteAnnounceEnabled) return;
            // Limits announcements to one per 0.2 s of unscaled time, so the game's time scale
            // does not change the limit.
            if (Time.unscaledTime - _lastPianoAnnounceTime < 0.2f) return;
            _lastPianoAnnounceTime = Time.unscaledTime;
            ScreenReader.SayQueued(NoteNames.FromPianoIndex(index));
        }

        private static float GetPitchY(GameController gc, int index)
        {
            return ComputePitchY(gc, index);
        }

        // 基于 vbounds 的垂直范围把钢琴键序号映射到音高位置，并限制在可操作范围内
        private static float ComputePitchY(GameController gc, int index)
        {
            // The 36 piano keys map to steps -22 through +13, so the clamp below never cuts off a
            // key.
            float vbounds = GetFloat(gc, _vboundsField);
            if (vbounds <= 0f) vbounds = 165f;
            float pitchStep = vbounds / 12f;
            float minY = -22f * pitchStep;
            float maxY = 13f * pitchStep;
            // Example: with vbounds 165, index 0 gives -302.5, index 22 gives 0 and index 35 gives
            // 178.75.
            float y = minY + index * pitchStep;
            return Mathf.Clamp(y, minY, maxY);
        }

        public static bool IsFreePlayActive => _mode == PlayMode.FreePlay;
        public static bool IsAutoCorrectActive => _mode == PlayMode.AutoCorrect;
        public static bool IsKeyboardPlaying
        {
            get
            {
                for (int i = 0; i < PianoKeys.Length; i++)
                {
                    if (Input.GetKey(PianoKeys[i])) return true;
                }
                return false;
            }
        }

        public static bool IsAutoCorrectPianoPlaying()
        {
            GetAutoCorrectPianoState(out var held, out var releaseForKeyChange);
            return held && !releaseForKeyChange;
        }

        /// <summary>
        /// pianoHeld is true if any piano key is down or held. releaseForKeyChange is true only on
        /// the frame a different key goes down than the one recorded by the last
        /// AutoCorrectAdvanceFrame call, so IsAutoCorrectPianoPlaying reports false for that single
        /// frame.
        /// </summary>
        public static void GetAutoCorrectPianoState(out bool pianoHeld, out bool releaseForKeyChange)
        {
            int newlyDown = -1;
            for (int i = 0; i < PianoKeys.Length; i++)
            {
                if (Input.GetKeyDown(PianoKeys[i]))
                {
                    newlyDown = i;
                    break;
                }
            }
            pianoHeld = newlyDown >= 0 || GetPressedPianoIndex() >= 0;
            releaseForKeyChange = newlyDown >= 0
                && _autoCorrectPrevIndex >= 0
                && newlyDown != _autoCorrectPrevIndex;
        }

        public static void AutoCorrectAdvanceFrame()
        {
            _autoCorrectPrevIndex = GetPressedPianoIndex();
        }

        // 只要 R 键按下就把 restarttimer 保持为极小值，让游戏始终接受 R
        private static void SuppressRRestart(GameController gc)
        {
            try
            {
                if (!Input.GetKey(KeyCode.R)) return;
                // Looked up here as well, because this can run before CacheReflection has filled
                // the handle.
                if (_restarttimerField == null)
                    _restarttimerField = typeof(GameController).GetField(
                        "restarttimer",
                        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (_restarttimerField == null) return;
                _restarttimerField.SetValue(gc, 0.001f);
            }
            catch { }
        }

        private string GetModeName()
        {
            switch (_mode)
            {
                case PlayMode.AutoPlay: return Loc.Get("mode_autoplay");
                case PlayMode.AutoCorrect: return Loc.Get("mode_autocorrect");
                // The FreePlay name is taken through Loc.GameOrLocal with this controller and both
                // keys, while the other modes use Loc.Get.
                case PlayMode.FreePlay: return Loc.GameOrLocal(_gc, "gameplay_freeplay_name", "mode_freeplay");
                default: return Loc.Get("mode_original");
            }
        }

        private static void SetPointerToTarget(GameController gc, GameObject pointer)
        {
            // The X position is pinned to zeroxpos; only Y follows the note.
            float zeroX = GetFloat(gc, _zeroxposField);
            float startY = GetFloat(gc, _currentnotestartYField);
            float pitchShift = GetFloat(gc, _currentnotepshiftField);

            float targetY;
            // A pitch shift of 0.001 or less counts as a flat note, and the pointer sits at the
            // start height.
            if (Mathf.Abs(pitchShift) > 0.001f)
            {
                RectTransform noteHolder = _noteholderrField?.GetValue(gc) as RectTransform;
                if (noteHolder == null) return;

                float currentNotePosition = noteHolder.anchoredPosition3D.x - zeroX;
                // A holder still to the right of zeroX (a positive offset) gives -1; otherwise the
                // offset is how far the track has scrolled.
                currentNotePosition = currentNotePosition > 0f ? -1f : Mathf.Abs(currentNotePosition);

                double moveMult = GetDouble(gc, _trackmovemultField);
                // Adds this frame's expected track movement, so the target leads rather than
                // trails the scroll.
                if (moveMult > 0d)
                    currentNotePosition += (float)(moveMult * Time.deltaTime);

                float noteStart = GetFloat(gc, _currentnotestartField);
                float noteEnd = GetFloat(gc, _currentnoteendField);
                float noteLength = noteEnd - noteStart;
                float percentThrough = 0f;
                if (noteLength > 0f)
                {
                    percentThrough = (noteEnd - currentNotePosition) / noteLength;
                    // This equals (position - start) / length. Example: start 100, end 200 and
                    // position 150 give |1 - 0.5| = 0.5, so the pointer sits at the start height
                    // plus half the shift.
                    percentThrough = Mathf.Abs(1f - percentThrough);
                }
                targetY = startY + EaseInOutVal(percentThrough, 0f, pitchShift, 1f);
            }
            else
            {
                targetY = startY;
            }

            pointer.transform.GetComponent<RectTransform>().anchoredPosition3D =
                new Vector3(zeroX, targetY, 0);
        }

        #region Reflection Caching

        private static FieldInfo _currentnoteindexField;
        private static FieldInfo _currentnotestartField;
        private static FieldInfo _currentnoteendField;
        private static FieldInfo _currentnotestartYField;
        private static FieldInfo _currentnotepshiftField;
        private static FieldInfo _pointerField;
        private static FieldInfo _notebuttonpressedField;
        private static FieldInfo _noteactiveField;
        private static FieldInfo _improvActiveField;
        private static FieldInfo _levelFinishedField;
        private static FieldInfo _pausedField;
        private static FieldInfo _totalscoreField;
        private static FieldInfo _noteholderrField;
        private static FieldInfo _zeroxposField;
        private static FieldInfo _controllermodeField;
        private static FieldInfo _leveldataField;
        private static FieldInfo _tootKeysField;
        private static FieldInfo _allnoteValsField;
        private static FieldInfo _defaultnotelengthField;
        private static FieldInfo _gameplaySettingsField;
        private static FieldInfo _vboundsField;
        private static FieldInfo _notelineposField;
        private static FieldInfo _lyricdataPosField;
        private static FieldInfo _lyricdataTxtField;
        private static FieldInfo _trackmovemultField;
        private static FieldInfo _restarttimerField;

        /// <summary>
        /// Static and cleared by any handler's Reset, so the next found GameController has its
        /// fields looked up again.
        /// </summary>
        private static bool _reflectionCached;

        private static void CacheReflection()
        {
            if (_reflectionCached) return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var type = typeof(GameController);
            _currentnoteindexField = type.GetField("currentnoteindex", flags);
            _currentnotestartField = type.GetField("currentnotestart", flags);
            _currentnoteendField = type.GetField("currentnoteend", flags);
            _currentnotestartYField = type.GetField("currentnotestarty", flags);
            _currentnotepshiftField = type.GetField("currentnotepshift", flags);
            _pointerField = type.GetField("pointer", flags);
            _notebuttonpressedField = type.GetField("notebuttonpressed", flags);
            _noteactiveField = type.GetField("noteactive", flags);
            _improvActiveField = type.GetField("improv_zone_active", flags);
            _levelFinishedField = type.GetField("level_finished", flags);
            _pausedField = type.GetField("paused", flags);
            _totalscoreField = type.GetField("totalscore", flags);
            _noteholderrField = type.GetField("noteholderr", flags);
            _zeroxposField = type.GetField("zeroxpos", flags);
            _controllermodeField = type.GetField("controllermode", flags);
            _leveldataField = type.GetField("leveldata", flags);
            _tootKeysField = type.GetField("toot_keys", flags);
            _allnoteValsField = type.GetField("allnotevals", flags);
            _defaultnotelengthField = type.GetField("defaultnotelength", flags);
            _gameplaySettingsField = type.GetField("gameplay_settings", flags);
            _vboundsField = type.GetField("vbounds", flags);
            _notelineposField = type.GetField("notelinepos", flags);
            _lyricdataPosField = type.GetField("lyricdata_pos", flags);
            _lyricdataTxtField = type.GetField("lyricdata_txt", flags);
            _trackmovemultField = type.GetField("trackmovemult", flags);
            _restarttimerField = type.GetField("restarttimer", flags);
            _reflectionCached = true;
        }

        /// <summary>
        /// These readers return false or 0 when the handle or controller is null or the boxed value
        /// has another type, because an unboxing cast to a different type throws and is caught.
        /// </summary>
        private static bool GetBool(GameController gc, FieldInfo field)
        {
            if (field == null || gc == null) return false;
            try { return (bool)field.GetValue(gc); }
            catch { return false; }
        }

        private static int GetInt(GameController gc, FieldInfo field)
        {
            if (field == null || gc == null) return 0;
            try { return (int)field.GetValue(gc); }
            catch { return 0; }
        }

        private static float GetFloat(GameController gc, FieldInfo field)
        {
            if (field == null || gc == null) return 0f;
            try { return (float)field.GetValue(gc); }
            catch { return 0f; }
        }

        private static double GetDouble(GameController gc, FieldInfo field)
        {
            if (field == null || gc == null) return 0;
            try { return (double)field.GetValue(gc); }
            catch { return 0; }
        }

        #endregion

        #region Lyrics Announcement

        private int _lastLyricIndex = -1;

        private void AnnounceLyrics()
        {
            try
            {
                if (_lyricdataPosField == null || _lyricdataTxtField == null) return;

                var lyricPos = _lyricdataPosField.GetValue(_gc) as List<float[]>;
                var lyricTxt = _lyricdataTxtField.GetValue(_gc) as List<string>;
                // The lists must match in length; a mismatch or an empty list skips lyrics for the
                // frame.
                if (lyricPos == null || lyricTxt == null || lyricPos.Count == 0 || lyricPos.Count != lyricTxt.Count)
                    return;

                float beatPos = GetCurrentBeat(_gc);

                // Every lyric whose beat has passed is spoken, in order, so several lyrics can be
                // read in a single frame after a skip; while lyrics are off they pass unspoken.
                while (_lastLyricIndex + 1 < lyricPos.Count &&
                       lyricPos[_lastLyricIndex + 1][0] <= beatPos)
                {
                    _lastLyricIndex++;
                    string txt = lyricTxt[_lastLyricIndex];
                    if (ModSettings.LyricsEnabled && !string.IsNullOrWhiteSpace(txt))
                        ScreenReader.SayQueued(txt);
                }
            }
            catch { }
        }

        /// <summary>
        /// Example: zeroX 60, a holder x of -900 and a note length of 240 give (60 + 900) / 240 =
        /// beat 4. Defaults of 60 and 240 replace non-positive or unreadable values.
        /// </summary>
        internal static float GetCurrentBeat(GameController gc)
        {
            RectTransform nh = _noteholderrField?.GetValue(gc) as RectTransform;
            if (nh == null) return 0f;

            float zeroX = GetFloat(gc, _zeroxposField);
            if (zeroX <= 0f) zeroX = 60f;

            int noteLen = GetInt(gc, _defaultnotelengthField);
            if (noteLen <= 0) noteLen = 240;

            return (zeroX - nh.anchoredPosition3D.x) / noteLen;
        }

        #endregion

        /// <summary>
        /// Clears per-song state, including the shared correction state and the AutoToot reference.
        /// It leaves _mode, AutoPlayEnabled, SkipPointsScene and the FreePlay piano fields
        /// unchanged.
        /// </summary>
        public void Reset()
        {
            _gc = null;
            _songStartAnnounced = false;
            _songEndAnnounced = false;
            _wasImprov = false;
            _lastLyricIndex = -1;
            _reflectionCached = false;
            _shouldCorrect = false;
            _lastCorrectedNoteIndex = -1;
            _autoCorrectPrevIndex = -1;
            ActiveAutoTootController = null;
        }
    }
}
