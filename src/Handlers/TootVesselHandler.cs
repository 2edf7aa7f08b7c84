/*
 * Gives screen-reader and keyboard access to the scene run by TootVesselSceneScript, polled once
 * per frame through Update. Update finds the controller lazily and stays silent while the
 * post-game script is active. It then hands input to one layer per frame, in this priority: latch
 * panel, chest, yes/no popup, and finally the base scene. The base scene covers dialogue, hatch
 * click, holding and releasing the toot with Secondary, and leaving. Each layer keeps its own
 * announced flag so its intro is spoken once. Private game fields are read by reflection through
 * cached FieldInfo objects, and Reset clears every cache and flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelonLoader;
using TromboneChampAccessibility;

namespace TromboneChampAccessibility.Handlers
{
    public class TootVesselHandler
    {
        /// <summary>
        /// Set on the first active frame after a Reset, so the scene-opened message is spoken once.
        /// </summary>
        private bool _announced;
        private bool _popupAnnounced;
        /// <summary>
        /// Set after a popup answer; until the dialogue blocker appears, Update returns before any
        /// base-scene input is handled.
        /// </summary>
        private bool _popupClosing;
        /// <summary>
        /// 0 selects the first popup button (yes) and 1 the second (no).
        /// </summary>
        private int _popupIndex;
        private bool _latchAnnounced;
        private bool _chestAnnounced;
        /// <summary>
        /// Focused latch, 0 to 4, over the five latch buttons.
        /// </summary>
        private int _latchIndex;
        private int _latchNumS;
        private TootVesselSceneScript _controller;
        private TootVesselPostGameScript _postGameController;
        private LatchController _latch;
        private ChestOpening _chest;
        private bool _chestPrizeAnnounced;
        /// <summary>
        /// Reflection handles looked up on first use and kept until Reset.
        /// </summary>
        private System.Reflection.FieldInfo _chestCanclickField;
        private System.Reflection.FieldInfo _chestCountField;
        private System.Reflection.FieldInfo _latchCountField;
        private System.Reflection.FieldInfo _latchStatesField;
        private System.Reflection.FieldInfo _userCanLeaveField;
        private string _lastTootText = "";
        /// <summary>
        /// Last dialogue line spoken, so a line is only spoken again when it changes or on a
        /// navigation press.
        /// </summary>
        private string _lastStableDiag = "";
        private bool _chestOkAnnounced;

        public void Update()
        {
            if (_controller == null)
            {
                _controller = UnityEngine.Object.FindObjectOfType<TootVesselSceneScript>();
                if (_controller == null) return;
            }
            // Hands control to the post-game script whenever it is active, so this handler reacts
            // to no keys then.
            if (!_controller.isActiveAndEnabled || PostGameOwnsInput()) return;

            if (!_announced)
            {
                _announced = true;
                ScreenReader.SayQueued(Loc.Get("tootvessel_opened"));
            }

            // Only the first open layer in this chain gets input in a given frame.
            if (LatchOpen()) HandleLatch();
            else if (ChestOpen()) HandleChest();
            else if (PopupOpen()) { _popupClosing = false; HandlePopup(); }
            else
            {
                if (_popupClosing)
                {
                    if (!DialogueLayerOpen()) return;
                    _popupClosing = false;
                }
                // While the continue button shows, Confirm or Secondary advances the dialogue and
                // Cancel is swallowed, so Escape cannot fall through to leaving the scene.
                if (_controller.btn_cont_dialogue != null && _controller.btn_cont_dialogue.activeSelf)
                {
                    string text = ReadStableDialogue();
                    if (!string.IsNullOrEmpty(text) && text != _lastStableDiag)
                    {
                        _lastStableDiag = text;
                        ScreenReader.SayQueued(text);
                    }
                    if (InputHelper.NavUp || InputHelper.NavDown)
                    {
                        if (!string.IsNullOrEmpty(_lastStableDiag)) ScreenReader.SayQueued(_lastStableDiag);
                    }
                    else if (InputHelper.Confirm || InputHelper.Secondary) { try { _controller.click_btn_cont_diag(); } catch { } }
                    else if (InputHelper.Cancel) EscapeGuard.Consume();
                }
                else if (DialogueLayerOpen())
                {
                    // A dialogue layer without a continue button only swallows Cancel, so no hatch
                    // or toot action runs behind it.
                    if (InputHelper.Cancel) EscapeGuard.Consume();
                }
                else if (InputHelper.Confirm) { try { _controller.clickHatch(); } catch { } }
                else if (InputHelper.Secondary) { try { _controller.tootBtnDown(); } catch { } }
                else if (InputHelper.SecondaryUp) { try { _controller.tootBtnUp(); } catch { } }
                else if (InputHelper.Cancel && EscapeGuard.Consume())
                {
                    // Leaving needs both a consumed Cancel and the private user_can_leave flag; if
                    // the flag is false, the press is consumed with no effect.
                    if (CanLeaveScene()) { try { _controller.returnToHome(); } catch { } }
                }
            }
        }

        /// <summary>
        /// Looked up once and kept; any exception counts as the post-game script not owning input.
        /// </summary>
        private bool PostGameOwnsInput()
        {
            try
            {
                if (_postGameController == null) _postGameController = UnityEngine.Object.FindObjectOfType<TootVesselPostGameScript>();
                return _postGameController != null && _postGameController.isActiveAndEnabled && _postGameController.gameObject.activeInHierarchy;
            }
            catch { return false; }
        }

        private bool LatchOpen()
        {
            try
            {
                if (_latch == null) _latch = UnityEngine.Object.FindObjectOfType<LatchController>();
                return _latch != null && _latch.gameObject.activeSelf;
            }
            catch { return false; }
        }

        /// <summary>
        /// Cancel hides the latch canvas and clears the announced flag and focus, so reopening the
        /// latch re-reads the score and the first latch.
        /// </summary>
        private void HandleLatch()
        {
            // On the first latch frame, focus moves to the first visible latch, num_s is read for
            // the score message, and then that latch is announced.
            if (!_latchAnnounced)
            {
                _latchAnnounced = true;
                _latchIndex = FirstVisibleLatch();
                _latchNumS = ReadLatchNumS();
                ScreenReader.SayQueued(Loc.Get("tootvessel_latch_score", _latchNumS));
                AnnounceLatch();
            }
            if (InputHelper.NavUp || InputHelper.NavDown)
            {
                _latchIndex = NextVisibleLatch(InputHelper.NavDown ? 1 : -1);
                AnnounceLatch();
            }
            else if (InputHelper.Confirm || InputHelper.Secondary)
            {
                // Success is judged by latchcount rising across clickLatch. For example, 2 before
                // and 3 after speaks progress for the clicked latch and refocuses the first
                // visible one. An unchanged count speaks the failure message.
                int before = ReadLatchCount();
                _latch.clickLatch(_latchIndex);
                if (ReadLatchCount() > before)
                {
                    ScreenReader.SayQueued(Loc.Get("tootvessel_latch_progress", _latchIndex + 1));
                    _latchIndex = FirstVisibleLatch();
                }
                else ScreenReader.SayQueued(Loc.Get("tootvessel_latch_failed"));
            }
            else if (InputHelper.Cancel && EscapeGuard.Consume()) { _latch.hideLatchCanvas(); _latchAnnounced = false; _latchIndex = 0; }
        }

        /// <summary>
        /// Reads num_s without caching the FieldInfo; returns 0 when the latch, the field or the
        /// read is missing.
        /// </summary>
        private int ReadLatchNumS()
        {
            try
            {
                if (_latch != null)
                {
                    System.Reflection.FieldInfo f = typeof(LatchController).GetField("num_s", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (f != null) return (int)f.GetValue(_latch);
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Returns 0 on any failure, so if reads fail both before and after a click, the count
        /// never rises and the click is reported as failed.
        /// </summary>
        private int ReadLatchCount()
        {
            try
            {
                if (_latch != null)
                {
                    if (_latchCountField == null) _latchCountField = typeof(LatchController).GetField("latchcount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (_latchCountField != null) return (int)_latchCountField.GetValue(_latch);
                }
            }
            catch { }
            return 0;
        }

        private bool ChestOpen()
        {
            try
            {
                if (_chest == null) _chest = UnityEngine.Object.FindObjectOfType<ChestOpening>();
                return _chest != null && _chest.screenopen;
            }
            catch { return false; }
        }

        /// <summary>
        /// Announces the chest once, then gives way to the prize panel if it is showing. Otherwise
        /// Confirm or Secondary clicks only while canclick is true and speaks clickcount
        /// afterwards; when canclick is false, the press is dropped silently.
        /// </summary>
        private void HandleChest()
        {
            if (!_chestAnnounced)
            {
                _chestAnnounced = true;
                ScreenReader.SayQueued(Loc.Get("chest"));
            }
            if (PrizePanelOpen()) HandleChestPrize();
            else if (InputHelper.Confirm || InputHelper.Secondary)
            {
                if (ReadChestCanclick())
                {
                    _chest.clickChest();
                    ScreenReader.SayQueued(ReadChestCount().ToString());
                }
            }
        }

        private bool PrizePanelOpen()
        {
            try { return _chest != null && _chest.prizepanel != null && _chest.prizepanel.activeSelf; }
            catch { return false; }
        }

        /// <summary>
        /// Speaks the prize text once, then the OK label once it becomes active. Confirm only works
        /// while OK is visible, and it clears all three chest flags so the next chest is announced
        /// again.
        /// </summary>
        private void HandleChestPrize()
        {
            if (!_chestPrizeAnnounced)
            {
                _chestPrizeAnnounced = true;
                _chestOkAnnounced = false;
                string t = ReadPrizeText();
                if (!string.IsNullOrEmpty(t)) ScreenReader.SayQueued(t);
            }
            if (!_chestOkAnnounced && _chest.okbtn != null && _chest.okbtn.activeSelf)
            {
                _chestOkAnnounced = true;
                string label = GameTextReader.GetTextInChildren(_chest.okbtn);
                if (!string.IsNullOrEmpty(label)) ScreenReader.SayQueued(label);
            }
            if (InputHelper.NavUp || InputHelper.NavDown)
            {
                string t = ReadPrizeText();
                if (!string.IsNullOrEmpty(t)) ScreenReader.SayQueued(t);
            }
            else if (InputHelper.Confirm || InputHelper.Secondary)
            {
                if (_chest.okbtn != null && _chest.okbtn.activeSelf)
                {
                    _chest.clickOK(); _chestAnnounced = false; _chestPrizeAnnounced = false; _chestOkAnnounced = false;
                }
            }
            else if (InputHelper.Cancel) EscapeGuard.Consume();
        }

        /// <summary>
        /// Joins the distinct, non-empty texts of active Text components under the prize panel,
        /// skipping any under a Button. All apostrophes are removed, so "it's" becomes "its", and
        /// two texts "A" and "B" give "A. B". Returns an empty string on failure.
        /// </summary>
        private string ReadPrizeText()
        {
            try
            {
                if (_chest == null || _chest.prizepanel == null) return "";
                List<string> parts = new List<string>();
                foreach (Text t in _chest.prizepanel.GetComponentsInChildren<Text>(true))
                {
                    if (!t.gameObject.activeInHierarchy) continue;
                    if (t.GetComponentInParent<Button>() != null) continue;
                    string content = GameTextReader.GetText(t.gameObject);
                    if (string.IsNullOrEmpty(content)) continue;
                    content = content.Replace("''", "").Replace("'", "");
                    if (string.IsNullOrEmpty(content)) continue;
                    if (!parts.Contains(content)) parts.Add(content);
                }
                return string.Join(". ", parts.ToArray());
            }
            catch { return ""; }
        }

        /// <summary>
        /// Returns false when the field, the chest or the read is missing, which blocks chest
        /// clicks.
        /// </summary>
        private bool ReadChestCanclick()
        {
            try { if (_chestCanclickField == null) _chestCanclickField = typeof(ChestOpening).GetField("canclick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance); if (_chestCanclickField != null && _chest != null) return (bool)_chestCanclickField.GetValue(_chest); } catch { }
            return false;
        }

        private int ReadChestCount()
        {
            try { if (_chestCountField == null) _chestCountField = typeof(ChestOpening).GetField("clickcount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance); if (_chestCountField != null && _chest != null) return (int)_chestCountField.GetValue(_chest); } catch { }
            return 0;
        }

        private string ReadStableDialogue()
        {
            try { return _controller.diagsub != null ? GameTextReader.GetText(_controller.diagsub.gameObject) : ""; }
            catch { return ""; }
        }

        /// <summary>
        /// Leaving is refused unless user_can_leave is found and reads true.
        /// </summary>
        private bool CanLeaveScene()
        {
            try { if (_userCanLeaveField == null) _userCanLeaveField = typeof(TootVesselSceneScript).GetField("user_can_leave", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance); return _userCanLeaveField != null && (bool)_userCanLeaveField.GetValue(_controller); }
            catch { return false; }
        }

        /// <summary>
        /// Returns the first active latch button from 0 upward; if none is active, it returns 4.
        /// </summary>
        private int FirstVisibleLatch() { for (int i = 0; i < 5; i++) if (LatchVisible(i)) return i; return 4; }
        /// <summary>
        /// Steps in the given direction with wraparound. Adding 5 keeps the index non-negative:
        /// going up from 0 gives (0 - 1 + 5) % 5 = 4. If no other latch is visible, focus stays
        /// where it is.
        /// </summary>
        private int NextVisibleLatch(int direction) { for (int step = 1; step <= 5; step++) { int i = (_latchIndex + direction * step + 5) % 5; if (LatchVisible(i)) return i; } return _latchIndex; }
        /// <summary>
        /// Out-of-range indexes, a missing array or any exception count as hidden.
        /// </summary>
        private bool LatchVisible(int index) { try { return _latch != null && _latch.latchbuttons != null && index >= 0 && index < _latch.latchbuttons.Length && _latch.latchbuttons[index].activeInHierarchy; } catch { return false; } }
        /// <summary>
        /// Speaks the 1-based latch position. On the fifth latch it adds the failure hint unless
        /// latchstates shows the first four all true; if latchstates cannot be read, the hint is
        /// added as well.
        /// </summary>
        private void AnnounceLatch()
        {
            bool[] states = null;
            try
            {
                if (_latchStatesField == null) _latchStatesField = typeof(LatchController).GetField("latchstates", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                states = _latchStatesField?.GetValue(_latch) as bool[];
            }
            catch { }
            string hint = _latchIndex == 4 && (states == null || !states[0] || !states[1] || !states[2] || !states[3]) ? Loc.Get("tootvessel_latch_failed") : "";
            ScreenReader.SayQueued(Loc.Get("tootvessel_latch_progress", _latchIndex + 1) + (string.IsNullOrEmpty(hint) ? "" : ". " + hint));
        }

        /// <summary>
        /// The popup counts as open when the first child of popupobj is active.
        /// </summary>
        private bool PopupOpen()
        {
            try { if (_controller.popupobj != null && _controller.popupobj.transform.childCount > 0) return _controller.popupobj.transform.GetChild(0).gameObject.activeSelf; } catch { }
            return false;
        }

        /// <summary>
        /// Each new popup resets focus to the first button and speaks the question and then that
        /// button. Up or Down toggles between the two buttons. Confirm picks by focus, while Cancel
        /// always answers no; both re-arm the popup and start the closing wait.
        /// </summary>
        private void HandlePopup()
        {
            if (!_popupAnnounced)
            {
                _popupAnnounced = true;
                _popupIndex = 0;
                string question = _controller.popuptxt != null ? GameTextReader.GetText(_controller.popuptxt.gameObject) : "";
                if (!string.IsNullOrEmpty(question))
                {
                    ScreenReader.SayQueued(question);
                }
                AnnouncePopupButton();
            }
            if (InputHelper.NavUp || InputHelper.NavDown) { _popupIndex = 1 - _popupIndex; AnnouncePopupButton(); }
            else if (InputHelper.Confirm) { if (_popupIndex == 0) _controller.clickPopUpYes(); else _controller.clickPopUpNo(); _popupAnnounced = false; _popupClosing = true; }
            else if (InputHelper.Cancel && EscapeGuard.Consume()) { _controller.clickPopUpNo(); _popupAnnounced = false; _popupClosing = true; }
        }

        private bool DialogueLayerOpen()
        {
            try { return _controller != null && _controller.dialogueBGBlocker != null && _controller.dialogueBGBlocker.activeInHierarchy; }
            catch { return false; }
        }

        /// <summary>
        /// Focus 0 reads btn1txt and focus 1 reads btn2txt; nothing is spoken when the label is
        /// empty.
        /// </summary>
        private void AnnouncePopupButton()
        {
            Text l = _popupIndex == 0 ? _controller.btn1txt : _controller.btn2txt;
            string t = l != null ? GameTextReader.GetText(l.gameObject) : null;
            if (!string.IsNullOrEmpty(t)) ScreenReader.SayQueued(t);
        }

        /// <summary>
        /// Clears all flags, cached scene objects and reflection handles, so the next Update
        /// searches for everything again.
        /// </summary>
        public void Reset()
        {
            _announced = false;
            _popupAnnounced = false;
            _popupClosing = false;
            _popupIndex = 0;
            _latchAnnounced = false;
            _chestAnnounced = false;
            _latchIndex = 0;
            _latchNumS = 0;
            _controller = null;
            _postGameController = null;
            _latch = null;
            _chest = null;
            _lastTootText = "";
            _chestPrizeAnnounced = false;
            _chestCanclickField = null;
            _chestCountField = null;
            _latchCountField = null;
            _latchStatesField = null;
            _userCanLeaveField = null;
            _lastStableDiag = "";
            _chestOkAnnounced = false;
        }
    }
}
