/*
 * Drives the scene's LockController by keyboard and speech. Each Update rebuilds a small list of
 * item codes from what is currently shown: 0 and 1 for the two keys, 2 for the close button. It
 * announces the text canvas and the selected item once, then handles Cancel, wrapping navigation
 * and Confirm. The private haskeys, opened and readytoanimate members are read through FieldInfo
 * handles fetched when the controller is first found. Reset drops those handles along with the
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace TromboneChampAccessibility.Handlers
{
    public class LockHandler
    {
        private bool _announced;
        private LockController _controller;
        /// <summary>
        /// Position in _items, not an item code.
        /// </summary>
        private int _index;
        private readonly List<int> _items = new List<int>();
        private FieldInfo _haskeysField, _openedField, _readyField;

        public void Update()
        {
            if (_controller == null)
            {
                _controller = UnityEngine.Object.FindObjectOfType<LockController>();
                if (_controller == null) return;
                // A missing member yields a null handle, which Ready and ReadBool both treat as
                // false.
                var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
                _haskeysField = typeof(LockController).GetField("haskeys", flags);
                _openedField = typeof(LockController).GetField("opened", flags);
                _readyField = typeof(LockController).GetField("readytoanimate", flags);
            }

            // Rebuilding every frame keeps the list in step with buttons appearing or hiding,
            // before anything reads _index.
            RebuildItems();

            if (!_announced)
            {
                _announced = true;
                AnnounceSceneState();
                AnnounceCurrent();
            }

            // Cancel closes the panel whenever the close button is visible, even while the keys
            // are not ready. The return skips navigation for that frame.
            if (InputHelper.Cancel && HasClose() && EscapeGuard.Consume())
            {
                _controller.closePanel();
                return;
            }
            // Navigation and Confirm wait until the readytoanimate flag is true.
            if (!Ready()) return;
            if (InputHelper.NavDown || InputHelper.NavRight) { Move(1); AnnounceCurrent(); }
            else if (InputHelper.NavUp || InputHelper.NavLeft) { Move(-1); AnnounceCurrent(); }
            else if (InputHelper.Confirm) Activate();
        }

        private void AnnounceSceneState()
        {
            // Visible non-button canvas text takes precedence. The lock_opened message is used
            // only when there is no such text and nothing is selectable.
            var text = GameTextReader.GetVisibleNonButtonText(_controller.textcanvas);
            if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
            else if (_items.Count == 0) ScreenReader.SayQueued(Loc.Get("lock_opened"));
        }

        private void RebuildItems()
        {
            // Remembers the selected item code rather than its position, so the same item stays
            // selected across a rebuild. For example, with items [0,1,2] and index 2, old is 2. If
            // the keys disappear and leave [2], IndexOf gives 0 and the close button stays
            // selected. A vanished code falls back to the first item.
            int old = _items.Count > 0 && _index >= 0 && _index < _items.Count ? _items[_index] : -1;
            _items.Clear();
            if (_controller.buttonspanel != null && _controller.buttonspanel.activeInHierarchy)
            {
                // A key is listed only if its keys slot is non-null and the buttonspanel child at
                // the same position is active. This treats key number and child order as matching.
                if (Ready()) { if (ControlVisible(0)) _items.Add(0); if (ControlVisible(1)) _items.Add(1); }
                if (HasClose()) _items.Add(2);
            }
            int next = _items.IndexOf(old);
            _index = next >= 0 ? next : 0;
        }

        private bool ControlVisible(int key)
        {
            try
            {
                return _controller.keys != null && key < _controller.keys.Length &&
                       _controller.keys[key] != null && _controller.buttonspanel.transform.childCount > key &&
                       _controller.buttonspanel.transform.GetChild(key).gameObject.activeInHierarchy;
            }
            catch { return false; }
        }

        private bool HasClose()
        {
            try { return _controller.closebutton != null && _controller.closebutton.activeInHierarchy; } catch { return false; }
        }

        private bool Ready()
        {
            try { return _readyField != null && (bool)_readyField.GetValue(_controller); } catch { return false; }
        }

        private void Move(int direction)
        {
            if (_items.Count == 0) return;
            // Adding Count before the modulo keeps the result non-negative. With 3 items, moving
            // -1 from index 0 gives (0-1+3)%3 = 2.
            _index = (_index + direction + _items.Count) % _items.Count;
        }

        private void Activate()
        {
            if (_items.Count == 0) return;
            switch (_items[_index])
            {
                case 0: _controller.clickKeyLeft(); break;
                case 1: _controller.clickKeyRight(); break;
                case 2: _controller.closePanel(); break;
            }
        }

        private void AnnounceCurrent()
        {
            if (_items.Count == 0) return;
            int item = _items[_index];
            // Falls back to the localized lock_close text when the close button has no readable
            // text.
            if (item == 2) { var t = GameTextReader.GetTextInChildren(_controller.closebutton); ScreenReader.SayQueued(!string.IsNullOrEmpty(t) ? t : Loc.Get("lock_close")); }
            else AnnounceKey(item);
        }

        private void AnnounceKey(int key)
        {
            // Opened wins over holding a key, which wins over locked. Failed or out-of-range reads
            // count as false, so an unreadable key is announced as locked.
            bool haskey = ReadBool(_haskeysField, key);
            bool opened = ReadBool(_openedField, key);
            // The label receives a 1-based number, so key code 0 is spoken as key 1.
            var label = Loc.Get("lock_key", key + 1);
            if (opened) ScreenReader.SayQueued(label + ". " + Loc.Get("lock_key_open"));
            else if (haskey) ScreenReader.SayQueued(label + ". " + Loc.Get("lock_key_has"));
            else ScreenReader.SayQueued(label + ". " + Loc.Get("lock_key_locked"));
        }

        private bool ReadBool(FieldInfo field, int index)
        {
            try { var values = field?.GetValue(_controller) as bool[]; return values != null && index >= 0 && index < values.Length && values[index]; }
            catch { return false; }
        }

        /// <summary>
        /// Clearing the FieldInfo handles makes them be looked up again once the next controller is
        /// found.
        /// </summary>
        public void Reset()
        {
            _announced = false;
            _controller = null;
            _index = 0;
            _items.Clear();
            _haskeysField = null;
            _openedField = null;
            _readyField = null;
        }
    }
}
