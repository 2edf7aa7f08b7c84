using System;
using MelonLoader;
using Rewired;
using UnityEngine;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// Gamepad input with four sources, tried in order:
    ///
    /// 1. Rewired — a joystick on player 0, else any joystick Rewired knows.
    /// 2. Unity Input — when Rewired has no joystick but Unity sees one. Axes use the
    ///    "Horizontal"/"Vertical" mapping; buttons use Input.GetKeyDown(KeyCode.JoystickButtonN).
    /// 3. HidGamepad — when neither Rewired nor Unity report a pad.
    /// 4. None.
    ///
    /// Exposed state is refreshed in Refresh():
    ///   StickUp/Down/Left/Right — edge-detected → menu navigation
    ///   A/B/X/Y           — face buttons
    ///   XHeld/XUp         — X as menu scroll modifier
    ///   DPadUpDown/...    — D-pad edge-detected
    /// </summary>
    public static class GamepadInput
    {
        // Rewired button/axis IDs
        const int RLeftStickX = 0;
        const int RLeftStickY = 1;
        const int RA = 4;
        const int RB = 5;
        const int RX = 7;
        const int RY = 8;
        const int RDPadUp    = 19;
        const int RDPadRight = 20;
        const int RDPadDown  = 21;
        const int RDPadLeft  = 22;

        /// <summary>
        /// Half deflection. A step fires only when a sample crosses this from the centre side.
        /// </summary>
        const float StickThreshold = 0.5f;

        static ControllerWithAxes _rwController;  // non-null only when Rewired governs input
        static bool _unityFallback;               // true only when Unity governs input

        public static bool StickUp    { get; private set; } = false;
        public static bool StickDown  { get; private set; } = false;
        public static bool StickLeft  { get; private set; } = false;
        public static bool StickRight { get; private set; } = false;

        public static bool DPadUpDown    { get; private set; } = false;
        public static bool DPadDownDown  { get; private set; } = false;
        public static bool DPadLeftDown  { get; private set; } = false;
        public static bool DPadRightDown { get; private set; } = false;

        // Previous raw stick samples for from-center threshold crossings.
        static float _prevStickX;
        static float _prevStickY;

        static bool _loggedSource;
        static bool _wasRewiredReady;

        public static void Refresh()
        {
            // Reset all edge flags at the top of every frame.
            StickRight = StickLeft = StickDown = StickUp = false;
            DPadRightDown = DPadLeftDown = DPadDownDown = DPadUpDown = false;

            // Must run before any read: it picks the source that ReadStick*, BtnDown and the D-pad
            // helpers use this frame.
            Ensure();

            // HID state is refreshed before the stick and hat are sampled, so both see the same
            // report.
            if (HidGamepad.Available) HidGamepad.Refresh();

            float x = ReadStickX();
            float y = ReadStickY();

            // From-center threshold crossings, so a held stick steps only once.
            StickUp    = (y >  StickThreshold && _prevStickY <= StickThreshold);
            StickDown  = (y < -StickThreshold && _prevStickY >= -StickThreshold);
            StickLeft  = (x < -StickThreshold && _prevStickX >= -StickThreshold);
            StickRight = (x >  StickThreshold && _prevStickX <=  StickThreshold);

            // Saved after the comparison, so a sample that jumps straight from -0.8 to 0.8 still
            // fires once.
            _prevStickX = x;
            _prevStickY = y;

            // HID hat presses count only when the previous hat position wasn't already
            // pointing that way.
            int hatNow = -1; // -1 = centered
            bool hatIsUp = false, hatIsDn = false, hatIsLt = false, hatIsRt = false;
            if (HidGamepad.Available) {
                hatNow   = HidGamepad.Hat;
                hatIsUp = HidGamepad.HatUp;
                hatIsDn = HidGamepad.HatDown;
                hatIsLt = HidGamepad.HatLeft;
                hatIsRt = HidGamepad.HatRight;
            }
            // Hat values run clockwise from 0 = up (1 up-right, 2 right … 7 up-left). Diagonals
            // count for both neighbours, so rolling from up to up-right fires Right but not Up
            // again.
            bool hatWasUp = _prevHat == 0 || _prevHat == 1 || _prevHat == 7;
            bool hatWasDn = _prevHat >= 3 && _prevHat <= 5;
            bool hatWasLt = _prevHat >= 5 && _prevHat <= 7;
            bool hatWasRt = _prevHat >= 1 && _prevHat <= 3;
            // Unity fallback reads the D-pad as joystick buttons 4–7. Any source reporting a press
            // sets the flag.
            DPadUpDown    = RewiredDpad(RDPadUp)    || UnityDpad(KeyCode.JoystickButton4) || (hatIsUp && !hatWasUp);
            DPadDownDown  = RewiredDpad(RDPadDown)  || UnityDpad(KeyCode.JoystickButton5) || (hatIsDn && !hatWasDn);
            DPadLeftDown  = RewiredDpad(RDPadLeft)  || UnityDpad(KeyCode.JoystickButton6) || (hatIsLt && !hatWasLt);
            DPadRightDown = RewiredDpad(RDPadRight) || UnityDpad(KeyCode.JoystickButton7) || (hatIsRt && !hatWasRt);
            // Stays -1 while HID is unavailable, so the first hat press after it appears counts as
            // new.
            _prevHat = hatNow;
        }
        static int _prevHat = -1;

        static bool RewiredDpad(int id) => _rwController != null && _rwController.GetButtonDownById(id);
        static bool UnityDpad(KeyCode k) => _unityFallback && Input.GetKeyDown(k);

        /// <summary>
        /// Re-detects every frame so plugging or unplugging a pad switches source. Both fields are
        /// cleared first so last frame's controller is never reused. An exception is logged and
        /// keeps whatever was set before it.
        /// </summary>
        static void Ensure()
        {
            // Re-detect the input source every frame.
            _rwController = null;
            _unityFallback = false;

            try
            {
                bool rewiredReady = ReInput.isReady;

                // Logs the joystick list only on the not-ready to ready transition, not every
                // frame.
                if (rewiredReady && !_wasRewiredReady)
                {
                    MelonLogger.Msg($"[GamepadInput] Rewired became ready. player0Joysticks={(ReInput.players.GetPlayer(0) != null ? ReInput.players.GetPlayer(0).controllers.Joysticks.Count : -1)} allJoysticks={ReInput.controllers.joystickCount}");
                    var allJoys = ReInput.controllers.Joysticks;
                    for (int i = 0; i < allJoys.Count; i++)
                        MelonLogger.Msg($"[GamepadInput]   rewired joystick[{i}]={allJoys[i].name}");
                }
                _wasRewiredReady = rewiredReady;

                if (rewiredReady)
                {
                    // Prefer a joystick on the game player (player 0); widen to any joystick when
                    // player 0 has none.
                    Player player = ReInput.players.GetPlayer(0);
                    var playerJoys = player != null ? player.controllers.Joysticks : null;
                    if (playerJoys != null && playerJoys.Count > 0)
                        _rwController = playerJoys[0];
                    else
                    {
                        var allJoys = ReInput.controllers.Joysticks;
                        if (allJoys != null && allJoys.Count > 0) _rwController = allJoys[0];
                    }
                }

                // Unity is used only when Rewired has no joystick at all. An unplugged pad stays in
                // Unity's list with an empty name, so only a named entry counts.
                if (_rwController == null)
                    _unityFallback = Array.Exists(Input.GetJoystickNames(), name => !string.IsNullOrEmpty(name));

                // HID is initialised only when neither Rewired nor Unity reports a pad.
                if (_rwController == null && !_unityFallback)
                    HidGamepad.Init();

                // Logged once, on the first call. Later source changes are not logged.
                if (!_loggedSource)
                {
                    _loggedSource = true;
                    string src = _rwController != null ? "Rewired"
                               : _unityFallback        ? "Unity"
                               : HidGamepad.Available  ? "HID"
                                                       : "none";
                    MelonLogger.Msg($"[GamepadInput] source={src} rewiredReady={rewiredReady} " +
                        $"unityJoy={Input.GetJoystickNames().Length} hid={HidGamepad.Available}");
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Msg($"[GamepadInput] Ensure exception: {ex.Message}");
            }
        }

        static float ReadStickX()
        {
            if (_rwController != null) return _rwController.GetAxisById(RLeftStickX);
            if (_unityFallback) return Input.GetAxis("Horizontal");
            if (HidGamepad.Available) return HidGamepad.StickX;
            return 0f;
        }

        static float ReadStickY()
        {
            if (_rwController != null) return _rwController.GetAxisById(RLeftStickY);
            if (_unityFallback) return Input.GetAxis("Vertical");
            if (HidGamepad.Available) return HidGamepad.StickY;
            return 0f;
        }

        /// <summary>
        /// The source order matches Ensure. The last argument is the HID button usage: 1–4 for
        /// A/B/X/Y.
        /// </summary>
        static bool BtnDown(int rwId, KeyCode key, int hidUsage)
        {
            if (_rwController != null) return _rwController.GetButtonDownById(rwId);
            if (_unityFallback) return Input.GetKeyDown(key);
            if (HidGamepad.Available) return HidGamepad.ButtonDown(hidUsage);
            return false;
        }

        static bool BtnHeld(int rwId, KeyCode key, int hidUsage)
        {
            if (_rwController != null) return _rwController.GetButtonById(rwId);
            if (_unityFallback) return Input.GetKey(key);
            if (HidGamepad.Available) return HidGamepad.ButtonHeld(hidUsage);
            return false;
        }

        static bool BtnUp(int rwId, KeyCode key, int hidUsage)
        {
            if (_rwController != null) return _rwController.GetButtonUpById(rwId);
            if (_unityFallback) return Input.GetKeyUp(key);
            if (HidGamepad.Available) return HidGamepad.ButtonUp(hidUsage);
            return false;
        }

        /// <summary>
        /// Evaluated on each read rather than latched in Refresh. Unity fallback maps A/B/X/Y to
        /// joystick buttons 0–3.
        /// </summary>
        public static bool A => BtnDown(RA, KeyCode.JoystickButton0, 1);
        public static bool B => BtnDown(RB, KeyCode.JoystickButton1, 2);
        public static bool X => BtnDown(RX, KeyCode.JoystickButton2, 3);
        public static bool Y => BtnDown(RY, KeyCode.JoystickButton3, 4);

        // X held-state: modifier during menu navigation so X+Up/Down scroll overlays.
        public static bool XHeld => BtnHeld(RX, KeyCode.JoystickButton2, 3);
        /// <summary>
        /// True on the frame X is released, so a caller can end the scroll-modifier mode.
        /// </summary>
        public static bool XUp => BtnUp(RX, KeyCode.JoystickButton2, 3);
    }
}
