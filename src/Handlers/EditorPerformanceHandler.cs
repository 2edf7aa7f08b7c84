/*
 * Lets the player steer the level editor's pitch pointer with the Up and Down keys while a chart
 * is playing with autotoot off, and play the trombone with P. ProcessNativeInput is the per-frame
 * entry point and records the handler and controller in static fields that
 * ShouldSuppressMouseInput reads to decide whether mouse pointer handling should be skipped. The
 * pitch is kept in _targetPitch, seeded from the pointer when keyboard control starts and released
 * when the keys are let go.
 */
using System.Reflection;
using UnityEngine;

namespace TromboneChampAccessibility.Handlers
{
    internal sealed class EditorPerformanceHandler
    {
        /// <summary>
        /// Shared across instances: the handler and controller last passed to ProcessNativeInput.
        /// </summary>
        private static EditorPerformanceHandler _active;
        private static FieldInfo _autotootField;
        private static FieldInfo _leftBoundsField;
        private float _targetPitch;
        private bool _manualInput;
        private static LevelEditorController _activeController;

        internal bool IsManualInputActive { get { return _manualInput; } }

        /// <summary>
        /// Clears the static state only when this instance is the active one, so resetting another
        /// handler leaves the current one in control.
        /// </summary>
        internal void Reset()
        {
            bool wasActive = ReferenceEquals(_active, this);
            if (wasActive) _active = null;
            _targetPitch = 0;
            _manualInput = false;
            if (wasActive) _activeController = null;
        }

        internal bool HandleInput(LevelEditorController controller)
        {
            if (controller == null) { Reset(); return false; }
            // Leaving play mode or turning autotoot on ends manual control and silences the
            // trombone.
            if (controller.current_editor_state != LevelEditorController.editorstates.playing || IsAutoTootEnabled(controller)) { Stop(controller); return false; }

            bool manual = Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow);
            if (manual)
            {
                // Seeding from the current pointer on the first held frame keeps the pointer from
                // jumping.
                if (!_manualInput)
                {
                    _manualInput = true;
                    _targetPitch = controller.pointer_rect != null ? controller.pointer_rect.anchoredPosition.y : 0;
                }
                ApplyFineAdjustment(controller);
                ApplyPointer(controller);
                controller.trombaudio_recttransform_controller = controller.pointer_rect;
                controller.trombaudio_additional_tone_offset = 0;
                if (Input.GetKey(KeyCode.P)) controller.activateTromboneAudio(true, false);
                return true;
            }

            // Keys released: manual control ends, but the trombone audio is not stopped here.
            ReleasePitchOverride();
            return false;
        }

        /// <summary>
        /// Any mouse button held or pressed gives control back to the mouse; otherwise suppression
        /// applies only to the controller that registered manual input.
        /// </summary>
        internal static bool ShouldSuppressMouseInput(LevelEditorController controller)
        {
            bool mouseInput = Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1);
            return !mouseInput && _active != null && _active._manualInput && controller != null && ReferenceEquals(_activeController, controller);
        }

        internal static bool ProcessNativeInput(LevelEditorController controller, EditorPerformanceHandler handler)
        {
            if (handler == null) return false;
            // The frame Space is pressed is passed through without updating the active handler.
            if (Input.GetKeyDown(KeyCode.Space)) return false;
            _active = handler;
            _activeController = controller;
            return handler.HandleInput(controller);
        }

        private void Stop(LevelEditorController controller)
        {
            if (_manualInput && controller != null) { controller.activateTromboneAudio(false, false); controller.trombaudio_recttransform_controller = controller.pointer_rect; controller.trombaudio_additional_tone_offset = 0; }
            ReleasePitchOverride();
        }

        private void ReleasePitchOverride()
        {
            _manualInput = false;
        }

        private void ApplyFineAdjustment(LevelEditorController controller)
        {
            float direction = 0;
            if (Input.GetKey(KeyCode.UpArrow)) direction = 1;
            else if (Input.GetKey(KeyCode.DownArrow)) direction = -1;
            if (direction == 0) return;
            float halfStep = controller != null && controller.one_half_step > 0 ? controller.one_half_step : 13.75f;
            // Moves 30 units per second of unscaled time, so the speed does not change with time
            // scale. With the default half step of 13.75 the clamp range is -302.5 to 178.75.
            _targetPitch += direction * 30 * Time.unscaledDeltaTime;
            _targetPitch = Mathf.Clamp(_targetPitch, -22 * halfStep, 13 * halfStep);
        }

        private void ApplyPointer(LevelEditorController controller)
        {
            if (controller == null || controller.pointer_rect == null) return;
            // Falls back to 60 when the private left-bounds field is missing or unreadable.
            float x = 60f;
            try
            {
                if (_leftBoundsField == null) _leftBoundsField = typeof(LevelEditorController).GetField("left_bounds_xpos", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_leftBoundsField != null) x = (float)_leftBoundsField.GetValue(controller);
            }
            catch { }
            controller.pointer_rect.anchoredPosition3D = new Vector3(x, _targetPitch, 0);
        }

        private static bool IsAutoTootEnabled(LevelEditorController controller)
        {
            try
            {
                if (_autotootField == null)
                {
                    _autotootField = typeof(LevelEditorController).GetField("autotoot_active", BindingFlags.Instance | BindingFlags.NonPublic);
                }
                // A missing field or a failed read counts as autotoot off.
                return _autotootField != null && (bool)_autotootField.GetValue(controller);
            }
            catch { return false; }
        }
    }
}
