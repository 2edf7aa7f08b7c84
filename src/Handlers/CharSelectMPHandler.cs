/*
 * Speaks the multiplayer character select state through the screen reader, polling once per frame
 * from Update. The first frame after the controller object is found announces the screen. It then
 * snapshots up to four players' chosen values into the _last arrays and speaks each player's
 * values and the controlling player. Later frames compare the game's chosen_*_mp arrays with those
 * snapshots and speak only the entries that changed. Each number is turned into a name through the
 * controller's slot-name lists, which are read by reflection. Reset must be called when the screen
 * is left so the next visit finds the controller again and announces again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// Handles the multiplayer character select screen. Announces the controlling
    /// player index and each slot's current value whenever it changes.
    /// Slot indices: 0=character, 1=vibe, 2=trombone, 3=soundset, 4=controls.
    /// </summary>
    public class CharSelectMPHandler
    {
        /// <summary>
        /// Outer indices into the controller's slot-name lists; GetSlotName uses a chosen value as
        /// the inner index.
        /// </summary>
        private const int SlotChar = 0;
        private const int SlotVibe = 1;
        private const int SlotTromb = 2;
        private const int SlotSfx = 3;
        private const int SlotCtrl = 4;

        private bool _announced;
        private CharSelectControllerMP _controller;

        /// <summary>
        /// Starts at -1 so the first real controlling index that is read counts as a change.
        /// </summary>
        private int _lastControlling = -1;
        /// <summary>
        /// Snapshots of each player's chosen values, sized for at most four players; every loop
        /// over players also stops at four.
        /// </summary>
        private int[] _lastChar = new int[4];
        private int[] _lastVibe = new int[4];
        private int[] _lastTromb = new int[4];
        private int[] _lastSfx = new int[4];
        private int[] _lastCtrl = new int[4];
        /// <summary>
        /// False until SnapState has filled the snapshots for the current controller.
        /// </summary>
        private bool _tracked;

        private FieldInfo _controllingField;
        private FieldInfo _navigatingAwayField;
        private FieldInfo _slotNamesField;
        /// <summary>
        /// Read once when the controller is found; null if the field is missing or holds another
        /// type, and then no value announcement is ever spoken.
        /// </summary>
        private List<string>[] _slotNames;

        public void Update()
        {
            // Runs each frame until the controller exists; the reflected fields are fetched once
            // for each controller that is found.
            if (_controller == null)
            {
                _controller = UnityEngine.Object.FindObjectOfType<CharSelectControllerMP>();
                if (_controller == null) return;

                _controllingField = typeof(CharSelectControllerMP).GetField(
                    "which_player_controlling",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                _navigatingAwayField = typeof(CharSelectControllerMP).GetField(
                    "navigating_away_from_scene",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                _slotNamesField = typeof(CharSelectControllerMP).GetField(
                    "all_slot_names",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                _slotNames = _slotNamesField?.GetValue(_controller)
                             as List<string>[];
                // A newly found controller makes the old snapshots stale, so they are taken again.
                _tracked = false;
            }

            if (!_announced)
            {
                // The snapshot is taken before the values are spoken, so the next poll starts from
                // what was just announced and repeats nothing.
                _announced = true;
                ScreenReader.SayQueued(Loc.Get("charselectmp_opened", GlobalVariables.numplayers));
                SnapState();
                AnnounceAll();
            }
            else
            {
                // Nothing is polled or spoken while the scene is being left, and the snapshots
                // stay as they are.
                if (NativeNavigatingAway()) return;
                PollChanges();
            }
        }

        private bool NativeNavigatingAway()
        {
            // While the game is navigating away from the scene, changes are not polled.
            try
            {
                // A missing field, or a value that cannot be read as a bool, counts as not
                // leaving.
                return _navigatingAwayField != null &&
                       (bool)_navigatingAwayField.GetValue(_controller);
            }
            catch
            {
                return false;
            }
        }

        private void SnapState()
        {
            _lastControlling = ReadControllingPlayer();
            for (int i = 0; i < 4 && i < GlobalVariables.numplayers; i++)
            {
                _lastChar[i] = Safe(GlobalVariables.chosen_characters_mp, i);
                _lastVibe[i] = Safe(GlobalVariables.chosen_vibe_mp, i);
                _lastTromb[i] = Safe(GlobalVariables.chosen_trombone_mp, i);
                _lastSfx[i] = Safe(GlobalVariables.chosen_soundset_mp, i);
                _lastCtrl[i] = Safe(GlobalVariables.chosen_controls_mp, i);
            }
            _tracked = true;
        }

        private void PollChanges()
        {
            // Takes the baseline instead of comparing when no snapshot exists yet for this
            // controller.
            if (!_tracked)
            {
                SnapState();
                return;
            }

            int currentControlling = ReadControllingPlayer();
            // Only a nonnegative index that differs is spoken, shown 1-based; for example, index 1
            // is spoken as player 2.
            if (currentControlling != _lastControlling && currentControlling >= 0)
            {
                ScreenReader.SayQueued(Loc.Get("charselectmp_player", currentControlling + 1));
                _lastControlling = currentControlling;
            }

            for (int i = 0; i < 4 && i < GlobalVariables.numplayers; i++)
            {
                Check(i, _lastChar, GlobalVariables.chosen_characters_mp, "charselect_char", SlotChar);
                Check(i, _lastVibe, GlobalVariables.chosen_vibe_mp, "charselectmp_vibe", SlotVibe);
                Check(i, _lastTromb, GlobalVariables.chosen_trombone_mp, "charselect_tromb", SlotTromb);
                Check(i, _lastSfx, GlobalVariables.chosen_soundset_mp, "charselect_sfx", SlotSfx);
                Check(i, _lastCtrl, GlobalVariables.chosen_controls_mp, "charselectmp_control", SlotCtrl);
            }
        }

        private void Check(int player, int[] last, int[] current, string labelKey, int slotIndex)
        {
            // Missing arrays, and players past the end of either array, are skipped.
            if (current == null || player >= current.Length || player >= last.Length) return;
            if (current[player] == last[player]) return;
            // The new value is stored before its name is looked up, so a value with no name is
            // still recorded and is not retried every frame.
            last[player] = current[player];
            int newVal = current[player];
            string slotName = GetSlotName(slotIndex, newVal);
            if (!string.IsNullOrEmpty(slotName))
                ScreenReader.SayQueued(Loc.Get("charselectmp_value", player + 1, Loc.Get(labelKey, slotName)));
        }

        private string GetSlotName(int slotIndex, int value)
        {
            try
            {
                // Example: slotIndex 2 and value 3 return entry 3 of the trombone list; negative
                // values such as Safe's -1, or values past the end of the list, return null, which
                // callers treat as nothing to speak.
                if (_slotNames != null && slotIndex >= 0 &&
                    slotIndex < _slotNames.Length &&
                    _slotNames[slotIndex] != null &&
                    value >= 0 && value < _slotNames[slotIndex].Count)
                    return _slotNames[slotIndex][value];
            }
            catch { }
            return null;
        }

        private void AnnounceAll()
        {
            // Speaks all five values for each player, one player at a time, and then the
            // controlling player.
            for (int i = 0; i < GlobalVariables.numplayers && i < 4; i++)
            {
                AnnounceInitialValue(i, "charselect_char", SlotChar, Safe(GlobalVariables.chosen_characters_mp, i));
                AnnounceInitialValue(i, "charselectmp_vibe", SlotVibe, Safe(GlobalVariables.chosen_vibe_mp, i));
                AnnounceInitialValue(i, "charselect_tromb", SlotTromb, Safe(GlobalVariables.chosen_trombone_mp, i));
                AnnounceInitialValue(i, "charselect_sfx", SlotSfx, Safe(GlobalVariables.chosen_soundset_mp, i));
                AnnounceInitialValue(i, "charselectmp_control", SlotCtrl, Safe(GlobalVariables.chosen_controls_mp, i));
            }

            int ctrl = ReadControllingPlayer();
            // The controlling player is spoken only when it falls inside the current player count.
            if (ctrl >= 0 && ctrl < GlobalVariables.numplayers)
                ScreenReader.SayQueued(Loc.Get("charselectmp_player", ctrl + 1));
        }

        private void AnnounceInitialValue(int player, string labelKey, int slotIndex, int value)
        {
            string slotName = GetSlotName(slotIndex, value);
            if (!string.IsNullOrEmpty(slotName))
                ScreenReader.SayQueued(Loc.Get("charselectmp_value", player + 1, Loc.Get(labelKey, slotName)));
        }

        private int ReadControllingPlayer()
        {
            // Falls back to 0, meaning player 1, when the field is missing or cannot be read as an
            // int.
            try { if (_controllingField != null) return (int)_controllingField.GetValue(_controller); }
            catch { }
            return 0;
        }

        private static int Safe(int[] arr, int index)
        {
            // -1 marks a missing entry; GetSlotName rejects it, so nothing is spoken for that
            // entry.
            if (arr == null || index >= arr.Length) return -1;
            return arr[index];
        }

        public void Reset()
        {
            // The snapshot arrays are not cleared; SnapState overwrites them for each active
            // player on the next visit.
            _announced = false;
            _controller = null;
            _controllingField = null;
            _navigatingAwayField = null;
            _slotNamesField = null;
            _slotNames = null;
            _tracked = false;
            _lastControlling = -1;
        }
    }
}
