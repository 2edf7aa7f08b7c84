using UnityEngine;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// The mod's menu inputs as "pressed this frame" edges of the keyboard and of GamepadInput.
    /// Each property is a pure read, so the same one can be read several times in a frame and
    /// gives the same answer; GamepadInput.Refresh() must already have run this frame.
    ///
    ///   NavUp/Down/Left/Right — arrows, left stick, d-pad
    ///   Confirm               — Enter or keypad Enter, pad A
    ///   Cancel                — Escape, pad B
    ///   Secondary/SecondaryUp — L, pad X (press and release)
    ///   SwitchMode            — Tab (gameplay mode cycle)
    /// </summary>
    public static class InputHelper
    {
        /// <summary>
        /// Used by no handler for anything else, and not one of the gameplay piano keys.
        /// </summary>
        const KeyCode SecondaryKey = KeyCode.L;

        /// <summary>
        /// Not an arrow (pitch), R (retry), F4 (note reader) nor a gameplay piano key.
        /// </summary>
        const KeyCode SwitchModeKey = KeyCode.Tab;

        public static bool NavUp =>
            Input.GetKeyDown(KeyCode.UpArrow) || GamepadInput.StickUp || GamepadInput.DPadUpDown;

        public static bool NavDown =>
            Input.GetKeyDown(KeyCode.DownArrow) || GamepadInput.StickDown || GamepadInput.DPadDownDown;

        public static bool NavLeft =>
            Input.GetKeyDown(KeyCode.LeftArrow) || GamepadInput.StickLeft || GamepadInput.DPadLeftDown;

        public static bool NavRight =>
            Input.GetKeyDown(KeyCode.RightArrow) || GamepadInput.StickRight || GamepadInput.DPadRightDown;

        public static bool Confirm =>
            Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || GamepadInput.A;

        public static bool Cancel => Input.GetKeyDown(KeyCode.Escape) || GamepadInput.B;

        public static bool Secondary => Input.GetKeyDown(SecondaryKey) || GamepadInput.X;

        /// <summary>True in the frame Secondary is released (e.g. to end a held toot).</summary>
        public static bool SecondaryUp => Input.GetKeyUp(SecondaryKey) || GamepadInput.XUp;

        public static bool SwitchMode => Input.GetKeyDown(SwitchModeKey);
    }
}
