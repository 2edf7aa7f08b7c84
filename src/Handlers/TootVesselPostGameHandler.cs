/*
 * Gives screen-reader and keyboard access to the post-game scene run by TootVesselPostGameScript,
 * polled once per frame through Update. Update finds the controller lazily, caches the grid-panel
 * fields, announces once and runs PollDiag every frame, so dialogue is spoken after a short
 * settling delay. Input then goes to one layer in priority order: popup, dialogue continue button,
 * dialogue blocker, floor cards while the grid is hidden, grid cards, and the orb room. When none
 * applies, the layer flags are cleared and only leaving is possible. Card and orb clicks wait for
 * the private clicktimer, and Reset clears everything for rediscovery.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MelonLoader;
using TromboneChampAccessibility;

namespace TromboneChampAccessibility.Handlers
{
    public class TootVesselPostGameHandler
    {
        private bool _announced;
        private bool _popupAnnounced;
        private bool _popupClosing;
        private int _popupIndex;
        private bool _orbAnnounced;
        private bool _gridAnnounced;
        private int _gridIndex;
        private bool _floorCardAnnounced;
        private int _floorCardIndex;
        private TootVesselPostGameScript _controller;
        /// <summary>
        /// Seconds left before _pendingDiag is spoken; set to 0.6 when a new line appears.
        /// </summary>
        private float _diagTimer;
        private bool _diagPending;
        private string _pendingDiag;
        /// <summary>
        /// Last dialogue text seen, spoken or not, used to detect a change.
        /// </summary>
        private string _lastDiag = "";
        private System.Reflection.FieldInfo _gridPanelField;
        private System.Reflection.FieldInfo _gridCanvasGroupField;
        private System.Reflection.FieldInfo _userCanLeaveField;
        private System.Reflection.FieldInfo _clickTimerField;
        private System.Reflection.FieldInfo _scenePhaseField;

        public void Update()
        {
            if (_controller == null)
            {
                _controller = UnityEngine.Object.FindObjectOfType<TootVesselPostGameScript>();
                if (_controller == null) return;
                // The grid fields are fetched only when the controller is found, unlike the other
                // handles, which load on first use; Reset clears them so they are fetched again.
                _gridPanelField = typeof(TootVesselPostGameScript).GetField("gridcard_panel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                _gridCanvasGroupField = typeof(TootVesselPostGameScript).GetField("gridcard_canvasgroup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            }
            if (!_controller.isActiveAndEnabled) return;

            if (!_announced)
            {
                _announced = true;
                ScreenReader.SayQueued(Loc.Get("tootvessel_postgame_opened"));
            }
            // Runs before input routing, so dialogue is still spoken while a popup or card panel
            // is open.
            PollDiag();

            if (PopupOpen()) { _popupClosing = false; HandlePopup(); }
            else
            {
                // After a popup answer, no input is handled until the dialogue blocker appears or
                // the popup reopens.
                if (_popupClosing)
                {
                    if (!DialogueLayerOpen()) return;
                    _popupClosing = false;
                }
                // Up or Down reads diagsub fresh rather than replaying a stored line, while Cancel
                // is swallowed so it cannot leave the scene.
                if (_controller.btn_cont_dialogue != null && _controller.btn_cont_dialogue.activeSelf)
                {
                    if (InputHelper.NavUp || InputHelper.NavDown)
                    {
                        string t = ReadDialogue();
                        if (!string.IsNullOrEmpty(t)) ScreenReader.SayQueued(t);
                    }
                    else if (InputHelper.Confirm || InputHelper.Secondary) { try { _controller.click_btn_cont_diag(); } catch { } }
                    else if (InputHelper.Cancel) EscapeGuard.Consume();
                }
                else if (DialogueLayerOpen())
                {
                    if (InputHelper.Cancel) EscapeGuard.Consume();
                }
                else if (FloorCardOpen() && !GridPanelOpen())
                {
                    HandleFloorCard();
                }
                else if (GridPanelOpen())
                {
                    HandleGrid();
                }
                else if (InOrbRoom())
                {
                    // The orb hint and orb clicks both wait until clicktimer reaches zero; a press
                    // while the timer runs is dropped, not queued.
                    if (!_orbAnnounced && NativeReadyForClick()) { _orbAnnounced = true; ScreenReader.SayQueued(Loc.Get("tootvessel_orb_hint")); }
                    if ((InputHelper.Confirm || InputHelper.Secondary) && NativeReadyForClick()) { try { _controller.clickOrb(); } catch { } }
                    else if (InputHelper.Cancel && EscapeGuard.Consume()) { if (CanLeaveScene()) { try { _controller.returnToHome(); } catch { } } }
                }
                else
                {
                    // Outside every sub-screen the orb, grid and floor-card flags are cleared, so
                    // re-entering any of them announces it again.
                    _orbAnnounced = false;
                    _gridAnnounced = false;
                    _gridIndex = 0;
                    _floorCardAnnounced = false;
                    _floorCardIndex = 0;
                    if (InputHelper.Cancel && EscapeGuard.Consume()) { if (CanLeaveScene()) { try { _controller.returnToHome(); } catch { } } }
                }
            }
        }

        private string ReadDialogue()
        {
            try { return _controller.diagsub != null ? GameTextReader.GetText(_controller.diagsub.gameObject) : null; }
            catch { return null; }
        }

        private bool CanLeaveScene()
        {
            try { if (_userCanLeaveField == null) _userCanLeaveField = typeof(TootVesselPostGameScript).GetField("user_can_leave", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance); return _userCanLeaveField != null && (bool)_userCanLeaveField.GetValue(_controller); }
            catch { return false; }
        }

        /// <summary>
        /// While the continue button is inactive, all pending state is dropped. Otherwise, each new
        /// non-empty line restarts a 0.6 second countdown and becomes the pending text. If a second
        /// line arrives before the countdown ends, the timer restarts and only the newer line is
        /// spoken. At 60 frames per second, a line is spoken about 36 frames after it appears.
        /// </summary>
        private void PollDiag()
        {
            bool diagOpen = _controller.btn_cont_dialogue != null && _controller.btn_cont_dialogue.activeInHierarchy;
            if (!diagOpen) { _diagPending = false; _pendingDiag = null; _lastDiag = ""; }
            else
            {
                string d = _controller.diagsub != null ? GameTextReader.GetText(_controller.diagsub.gameObject) : "";
                if (d != _lastDiag)
                {
                    _lastDiag = d;
                    if (!string.IsNullOrEmpty(d)) { _diagPending = true; _diagTimer = 0.6f; _pendingDiag = d; }
                }
                if (_diagPending)
                {
                    _diagTimer -= UnityEngine.Time.deltaTime;
                    if (_diagTimer <= 0f)
                    {
                        _diagPending = false;
                        if (!string.IsNullOrEmpty(_pendingDiag)) ScreenReader.SayQueued(_pendingDiag);
                    }
                }
            }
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
        /// Same flow as the scene popup: focus resets to yes, Up or Down toggles, Confirm picks by
        /// focus, and Cancel answers no.
        /// </summary>
        private void HandlePopup()
        {
            if (!_popupAnnounced)
            {
                _popupAnnounced = true;
                _popupIndex = 0;
                string t = _controller.popuptxt != null ? GameTextReader.GetText(_controller.popuptxt.gameObject) : "";
                if (!string.IsNullOrEmpty(t)) ScreenReader.SayQueued(t);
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

        private void AnnouncePopupButton()
        {
            Text l = _popupIndex == 0 ? _controller.btn1txt : _controller.btn2txt;
            string t = l != null ? GameTextReader.GetText(l.gameObject) : null;
            if (!string.IsNullOrEmpty(t)) ScreenReader.SayQueued(t);
        }

        /// <summary>
        /// True only when the private scene_phase string is exactly "orb_room", compared ordinally.
        /// </summary>
        private bool InOrbRoom()
        {
            try { if (_scenePhaseField == null) _scenePhaseField = typeof(TootVesselPostGameScript).GetField("scene_phase", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance); return _scenePhaseField != null && string.Equals(_scenePhaseField.GetValue(_controller) as string, "orb_room", StringComparison.Ordinal); }
            catch { return false; }
        }

        /// <summary>
        /// Ready when clicktimer is zero or less, or when the field does not exist; a failed read
        /// means not ready. For example, a value of 0.3 blocks the click.
        /// </summary>
        private bool NativeReadyForClick()
        {
            try { if (_clickTimerField == null) _clickTimerField = typeof(TootVesselPostGameScript).GetField("clicktimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance); return _clickTimerField == null || (float)_clickTimerField.GetValue(_controller) <= 0f; }
            catch { return false; }
        }

        /// <summary>
        /// Open means the panel is active in the hierarchy and its anchored y is above -600. A y of
        /// -200 counts as open and -800 as closed.
        /// </summary>
        private bool GridPanelOpen()
        {
            try
            {
                if (_gridPanelField != null && _controller != null)
                {
                    GameObject panel = _gridPanelField.GetValue(_controller) as GameObject;
                    if (panel != null)
                    {
                        float alpha = 0f;
                        if (_gridCanvasGroupField != null)
                        {
                            CanvasGroup group = _gridCanvasGroupField.GetValue(_controller) as CanvasGroup;
                            if (group != null) alpha = group.alpha;
                        }
                        RectTransform rect = panel.GetComponent<RectTransform>();
                        return panel.activeInHierarchy && rect != null && rect.anchoredPosition3D.y > -600f;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// There are two grid cards, and Up or Down flips between index 0 and 1. Confirm on a
        /// locked card speaks the unavailable message. On an unlocked card it waits for the click
        /// timer, clicks, and clears grid and floor-card state so the next screen announces fresh.
        /// Cancel hides the grid.
        /// </summary>
        private void HandleGrid()
        {
            if (!_gridAnnounced) { _gridAnnounced = true; _gridIndex = FirstAvailableGridCard(); AnnounceGridCard(); }
            if (InputHelper.NavUp || InputHelper.NavDown)
            {
                _gridIndex = 1 - _gridIndex; AnnounceGridCard();
            }
            else if (InputHelper.Confirm || InputHelper.Secondary)
            {
                if (!GridCardUnlocked(_gridIndex)) { ScreenReader.SayQueued(Loc.Get("tootvessel_card_unavailable")); }
                else { if (!NativeReadyForClick()) return; try { _controller.clickGridCard(_gridIndex); } catch { } _gridAnnounced = false; _gridIndex = 0; _floorCardAnnounced = false; _floorCardIndex = 0; }
            }
            else if (InputHelper.Cancel && EscapeGuard.Consume()) { try { _controller.showGridPanel(false); } catch { } _gridAnnounced = false; }
        }

        private bool FloorCardOpen()
        {
            try { return _controller.card_grid_panel != null && _controller.card_grid_panel.activeInHierarchy; }
            catch { return false; }
        }

        /// <summary>
        /// Same two-card toggle as the grid. A successful click only clears the announced flag, so
        /// the next floor-card screen re-picks its first available card.
        /// </summary>
        private void HandleFloorCard()
        {
            if (!_floorCardAnnounced) { _floorCardAnnounced = true; _floorCardIndex = FirstAvailableFloorCard(); AnnounceFloorCard(); }
            if (InputHelper.NavUp || InputHelper.NavDown) { _floorCardIndex = 1 - _floorCardIndex; AnnounceFloorCard(); }
            else if (InputHelper.Confirm || InputHelper.Secondary)
            {
                if (!FloorCardAvailable(_floorCardIndex)) ScreenReader.SayQueued(Loc.Get("tootvessel_card_unavailable"));
                else { if (!NativeReadyForClick()) return; try { _controller.clickFloorCardButton(_floorCardIndex); } catch { } _floorCardAnnounced = false; }
            }
            else if (InputHelper.Cancel) EscapeGuard.Consume();
        }

        /// <summary>
        /// Falls back to card 1 even when card 1 is also unavailable.
        /// </summary>
        private int FirstAvailableFloorCard()
        {
            return FloorCardAvailable(0) ? 0 : 1;
        }

        /// <summary>
        /// Floor card 0 maps to bgelements_initial[4] and card 1 to bgelements_initial[5]; a card
        /// is available when that element is active in the hierarchy.
        /// </summary>
        private bool FloorCardAvailable(int index)
        {
            try
            {
                int objectIndex = index == 0 ? 4 : 5;
                return _controller.bgelements_initial != null && _controller.bgelements_initial.Length > objectIndex && _controller.bgelements_initial[objectIndex] != null && _controller.bgelements_initial[objectIndex].activeInHierarchy;
            }
            catch { return false; }
        }

        private void AnnounceFloorCard()
        {
            ScreenReader.SayQueued(Loc.Get("tootvessel_floor_card", _floorCardIndex + 1, FloorCardAvailable(_floorCardIndex) ? Loc.Get("tootvessel_card_available") : Loc.Get("tootvessel_card_unavailable")));
        }

        private int FirstAvailableGridCard()
        {
            return GridCardUnlocked(0) ? 0 : 1;
        }

        /// <summary>
        /// Unlocked when the local save's cardcollectionstatus_gold entry at that index is above
        /// zero; a missing save or an out-of-range index reads as locked.
        /// </summary>
        private bool GridCardUnlocked(int index)
        {
            try { return GlobalVariables.localsave != null && GlobalVariables.localsave.cardcollectionstatus_gold != null && index >= 0 && index < GlobalVariables.localsave.cardcollectionstatus_gold.Length && GlobalVariables.localsave.cardcollectionstatus_gold[index] > 0; }
            catch { return false; }
        }

        /// <summary>
        /// Speaks the 1-based card number with its availability, such as card 2 for index 1.
        /// </summary>
        private void AnnounceGridCard()
        {
            ScreenReader.SayQueued(Loc.Get("tootvessel_grid_card", _gridIndex + 1, GridCardUnlocked(_gridIndex) ? Loc.Get("tootvessel_card_available") : Loc.Get("tootvessel_card_unavailable")));
        }

        /// <summary>
        /// Clears flags, the controller, every reflection handle and dialogue timing, so the next
        /// Update starts from discovery.
        /// </summary>
        public void Reset()
        {
            _announced = false;
            _popupAnnounced = false;
            _popupClosing = false;
            _popupIndex = 0;
            _orbAnnounced = false;
            _gridAnnounced = false;
            _gridIndex = 0;
            _floorCardAnnounced = false;
            _floorCardIndex = 0;
            _controller = null;
            _gridPanelField = null;
            _gridCanvasGroupField = null;
            _userCanLeaveField = null;
            _clickTimerField = null;
            _scenePhaseField = null;
            _lastDiag = "";
            _diagTimer = 0f;
            _diagPending = false;
            _pendingDiag = "";
        }
    }
}
