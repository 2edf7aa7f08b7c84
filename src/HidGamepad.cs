using System;
using System.Linq;
using System.Threading;
using HidSharp;
using HidSharp.Reports;
using HidSharp.Reports.Input;
using MelonLoader;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// A HID gamepad or joystick read straight through HidSharp, for pads that neither Rewired nor
    /// Unity reports. GamepadInput calls Init() every frame while it has no other source, and
    /// Refresh() once a frame while Available.
    ///
    ///   Hat            — 0 up, clockwise to 7 (up-left); -1 centred
    ///   HatUp/Down/... — the hat points that way, diagonals counting for both neighbours
    ///   StickX/StickY  — -1..1, +Y up
    ///   Button*(n)     — HID button usage n (1-4 = A/B/X/Y), edges per Refresh
    ///
    /// Nothing here throws: a failure is logged and leaves the pad unavailable.
    /// </summary>
    public static class HidGamepad
    {
        const uint UsageJoystick = 0x00010004;
        const uint UsageGamepad  = 0x00010005;
        const uint UsageX        = 0x00010030;
        const uint UsageY        = 0x00010031;
        const uint UsageHat      = 0x00010039;
        const uint UsagePageButton = 0x0009;
        const int MaxButtons = 32;

        /// <summary>Looking for a device means enumerating them all, so it is done at most this often.</summary>
        const int RetryMilliseconds = 3000;

        static bool _tried;
        static int _lastTryTick;

        static HidStream _stream;
        static HidDeviceInputReceiver _receiver;
        static DeviceItemInputParser _parser;
        static byte[] _buffer;

        // Indexed by button usage (1..MaxButtons); index 0 unused.
        static readonly bool[] _held = new bool[MaxButtons + 1];
        static readonly bool[] _down = new bool[MaxButtons + 1];
        static readonly bool[] _up   = new bool[MaxButtons + 1];

        public static bool Available { get; private set; }

        public static int Hat { get; private set; } = -1;
        public static bool HatUp    => Hat == 7 || Hat == 0 || Hat == 1;
        public static bool HatRight => Hat >= 1 && Hat <= 3;
        public static bool HatDown  => Hat >= 3 && Hat <= 5;
        public static bool HatLeft  => Hat >= 5 && Hat <= 7;

        public static float StickX { get; private set; }
        public static float StickY { get; private set; }

        public static bool ButtonDown(int usage) => InRange(usage) && _down[usage];
        public static bool ButtonHeld(int usage) => InRange(usage) && _held[usage];
        public static bool ButtonUp(int usage)   => InRange(usage) && _up[usage];

        static bool InRange(int usage) => usage >= 1 && usage <= MaxButtons;

        /// <summary>
        /// Finds and opens the first device whose report descriptor has a Generic Desktop gamepad
        /// or joystick. Returns at once while a pad is open, and between tries that found none.
        /// </summary>
        public static void Init()
        {
            if (Available) return;
            int now = Environment.TickCount;
            if (_tried && unchecked(now - _lastTryTick) < RetryMilliseconds) return;
            _tried = true;
            _lastTryTick = now;

            try
            {
                foreach (HidDevice device in DeviceList.Local.GetHidDevices())
                {
                    if (TryOpen(device)) return;
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Msg($"[HidGamepad] Enumeration failed: {ex.Message}");
            }
        }

        static bool TryOpen(HidDevice device)
        {
            try
            {
                ReportDescriptor descriptor = device.GetReportDescriptor();
                DeviceItem item = descriptor.DeviceItems.FirstOrDefault(d =>
                    d.Usages.ContainsValue(UsageGamepad) || d.Usages.ContainsValue(UsageJoystick));
                if (item == null) return false;

                HidStream stream;
                if (!device.TryOpen(out stream)) return false;
                // The receiver reads on its own thread and Refresh only takes what has arrived,
                // so the frame never waits on the device.
                stream.ReadTimeout = Timeout.Infinite;

                _stream = stream;
                _buffer = new byte[Math.Max(1, descriptor.MaxInputReportLength)];
                _parser = item.CreateDeviceItemInputParser();
                _receiver = descriptor.CreateHidDeviceInputReceiver();
                _receiver.Start(stream);
                ClearState();
                Available = true;
                MelonLogger.Msg($"[HidGamepad] Opened {device.GetFriendlyName()}");
                return true;
            }
            catch (Exception ex)
            {
                MelonLogger.Msg($"[HidGamepad] Could not open a device: {ex.Message}");
                Close();
                return false;
            }
        }

        /// <summary>
        /// Takes every report that arrived since the last call. Held state is the latest report's;
        /// a button counts as down (or up) this frame if any report changed it that way, so a tap
        /// shorter than a frame is still seen.
        /// </summary>
        public static void Refresh()
        {
            Array.Clear(_down, 0, _down.Length);
            Array.Clear(_up, 0, _up.Length);
            if (!Available) return;

            try
            {
                if (!_receiver.IsRunning)
                {
                    // The device went away (the read thread stops on a read error).
                    MelonLogger.Msg("[HidGamepad] Device lost");
                    Close();
                    return;
                }

                Report report;
                while (_receiver.TryRead(_buffer, 0, out report))
                {
                    if (_parser.TryParseReport(_buffer, 0, report)) ReadValues();
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Msg($"[HidGamepad] Refresh failed: {ex.Message}");
                Close();
            }
        }

        static void ReadValues()
        {
            for (int i = 0; i < _parser.ValueCount; i++)
            {
                DataValue value = _parser.GetValue(i);
                uint usage = value.Usages.FirstOrDefault();
                if (usage == UsageX) StickX = Axis(value);
                // HID Y grows downward; the mod's +Y is up.
                else if (usage == UsageY) StickY = -Axis(value);
                else if (usage == UsageHat) Hat = HatPosition(value);
                else if ((usage >> 16) == UsagePageButton) SetButton((int)(usage & 0xFFFF), !value.IsNull && value.GetLogicalValue() != 0);
            }
        }

        static float Axis(DataValue value)
        {
            if (value.IsNull) return 0f;
            double scaled = value.GetScaledValue(-1.0, 1.0);
            return (float)Math.Max(-1.0, Math.Min(1.0, scaled));
        }

        /// <summary>
        /// Positions count from the logical minimum. A 4-position hat (90 degree steps) is spread
        /// onto the 8 positions; the null state or any value past 7 is centred.
        /// </summary>
        static int HatPosition(DataValue value)
        {
            if (value.IsNull) return -1;
            DataItem item = value.DataItem;
            int position = value.GetLogicalValue() - item.LogicalMinimum;
            if (item.LogicalMaximum - item.LogicalMinimum == 3) position *= 2;
            return position >= 0 && position <= 7 ? position : -1;
        }

        static void SetButton(int usage, bool pressed)
        {
            if (!InRange(usage)) return;
            if (pressed && !_held[usage]) _down[usage] = true;
            if (!pressed && _held[usage]) _up[usage] = true;
            _held[usage] = pressed;
        }

        static void ClearState()
        {
            Array.Clear(_held, 0, _held.Length);
            Array.Clear(_down, 0, _down.Length);
            Array.Clear(_up, 0, _up.Length);
            Hat = -1;
            StickX = 0f;
            StickY = 0f;
        }

        /// <summary>Drops the device; Init looks again after its retry interval.</summary>
        static void Close()
        {
            Available = false;
            try { _stream?.Dispose(); } catch { }
            _stream = null;
            _receiver = null;
            _parser = null;
            ClearState();
        }
    }
}
