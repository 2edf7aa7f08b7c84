/*
 * Gives keyboard and screen-reader access to a Unity results scene run by PointSceneController,
 * reading the controller's private fields and calling its methods through reflection. Update runs
 * each frame. It finds the controller, waits until the controller allows key navigation plus two
 * more seconds, then queues one spoken results summary and builds the list of visible buttons.
 * After that, each frame's input goes to one layer, tested in this order: leaderboard help,
 * leaderboard, score graph, then the button list. Per-layer announced and closing flags stop
 * popups from being announced twice and hold input until a popup's object is really gone. Reset
 * clears all state, including cached reflection fields, so the next scene is found afresh.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers
{
    public class PointsHandler
    {
        /// <summary>
        /// Matches public and non-public instance members, because most fields read here are
        /// controller internals. Static members are not found with this mask.
        /// </summary>
        private static readonly BindingFlags Flags =
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        // Full button set; only currently visible buttons are announced.
        struct ButtonDef
        {
            /// <summary>
            /// Localization key for the fallback label, used when no text can be read from the
            /// button object.
            /// </summary>
            public string LocalizerKey;
            /// <summary>
            /// Controller method invoked by reflection on Confirm. It is also compared by name to
            /// apply the retry-only scale rule in BuildVisibleButtons.
            /// </summary>
            public string MethodName;
            /// <summary>
            /// Controller GameObject field whose state decides whether the button is listed and
            /// whose child text gives its spoken label. A null value makes the button always
            /// listed.
            /// </summary>
            public string VisibilityField;
        }
        /// <summary>
        /// _visibleButtons stores indices into this array, and ActivateButton treats index 2 (the
        /// graph entry) specially. Reordering entries therefore changes which button that check
        /// guards.
        /// </summary>
        static readonly ButtonDef[] AllButtons = new ButtonDef[]
        {
            new ButtonDef { LocalizerKey = "points_continue", MethodName = "clickCont", VisibilityField = "btn_cont_obj" },
            new ButtonDef { LocalizerKey = "points_retry", MethodName = "clickRetry", VisibilityField = "btn_retry_obj" },
            new ButtonDef { LocalizerKey = "points_graph", MethodName = "openGraphPopup", VisibilityField = "btn_graph_obj" },
            new ButtonDef { LocalizerKey = "points_cards", MethodName = "clickedCards", VisibilityField = "btn_nav_cards" },
            new ButtonDef { LocalizerKey = "points_baboon", MethodName = "clickedBaboon", VisibilityField = "btn_nav_baboon" },
            new ButtonDef { LocalizerKey = "points_leaderboard", MethodName = "clickLeaderboard", VisibilityField = "btn_leaderboard" },
        };

        /// <summary>
        /// Positions in AllButtons of the buttons judged visible when the list was built.
        /// _currentIndex is a position in this list, not in AllButtons. For example, if only
        /// continue and leaderboard are visible, this holds {0, 5}, and _currentIndex 1 selects the
        /// leaderboard button.
        /// </summary>
        private List<int> _visibleButtons = new List<int>();

        /// <summary>
        /// Set once the results summary has been queued, and stays true until Reset.
        /// </summary>
        private bool _announced;
        private bool _buttonsReady;
        private int _currentIndex;
        /// <summary>
        /// Found lazily in Update. While it is null, Update returns before doing anything else.
        /// Reset nulls it so a new scene's controller is looked up.
        /// </summary>
        private PointSceneController _controller;
        /// <summary>
        /// Resolved once, when the controller is first found. A field that is not found leaves
        /// null, and the surrounding try blocks then treat reads as failed.
        /// </summary>
        private FieldInfo _allowKeysField;
        private FieldInfo _clickedLeaveField;
        private FieldInfo _letterscoreField;
        private FieldInfo _clickTimerField;
        private float _waitTimer;
        /// <summary>
        /// Cached transform two levels above the txt_perfectos text. Score and left-hand labels are
        /// searched under it by child name.
        /// </summary>
        private Transform _leftLabels;
        /// <summary>
        /// Becomes true on the first frame the controller allows key navigation. _postKeysTimer
        /// then counts seconds from that frame toward the two-second delay before the summary.
        /// </summary>
        private bool _allowKeysReady;
        private float _postKeysTimer;
        private bool _graphAnnounced;
        private bool _leaderboardAnnounced;
        private bool _leaderboardHelpAnnounced;
        /// <summary>
        /// Position among the leaderboard rows that are currently active. The row list is rebuilt
        /// on every read, so this is clamped back to 0 when it falls past the end.
        /// </summary>
        private int _leaderboardIndex;
        /// <summary>
        /// Tab highlighted by left/right navigation. It can differ from the board's active tab
        /// until Confirm calls clickTab.
        /// </summary>
        private int _leaderboardTabIndex;
        /// <summary>
        /// Leaderboard reflection fields are resolved on first use and cleared in Reset.
        /// </summary>
        private FieldInfo _leaderboardScoresField;
        private FieldInfo _leaderboardReadyField;
        private FieldInfo _leaderboardTabsLockedField;
        private FieldInfo _leaderboardActiveTabField;
        private int _graphIndex;
        /// <summary>
        /// Closing flags are set right after asking a popup to close. They keep input on that layer
        /// until its object reports inactive, so the same key is not also handled by the layer
        /// underneath during the closing frames.
        /// </summary>
        private bool _graphClosing;
        private bool _leaderboardClosing;
        private bool _leaderboardHelpClosing;

        public void Update()
        {
            // Lookup is retried every frame until a controller exists. The reflected fields are
            // then resolved against its type.
            if (_controller == null)
            {
                _controller = UnityEngine.Object.FindObjectOfType<PointSceneController>();
                if (_controller == null) return;
                var t = typeof(PointSceneController);
                _allowKeysField = t.GetField("allow_navigatewithkeys", Flags);
                _clickedLeaveField = t.GetField("clickedleave", Flags);
                _letterscoreField = t.GetField("letterscore", Flags);
                _clickTimerField = t.GetField("clicktimer", Flags);
                _waitTimer = 0f;
            }

            // The summary waits until the controller sets allow_navigatewithkeys, then two more
            // seconds of frames. While waiting, every other path is skipped because of the returns
            // below.
            if (!_announced)
            {
                _waitTimer += Time.deltaTime;

                bool allowKeys = false;
                // Any read failure, such as a missing field or a failed cast, leaves allowKeys
                // false, so the handler simply keeps waiting.
                try { allowKeys = (bool)_allowKeysField.GetValue(_controller); } catch { }

                // Buttons are built at the moment keys are first allowed, so the list reflects the
                // scene at that moment. Because _buttonsReady is set here, the block further down
                // does not announce a button after the summary.
                if (!_allowKeysReady && allowKeys)
                {
                    _allowKeysReady = true;
                    _postKeysTimer = 0f;
                    BuildVisibleButtons();
                    _currentIndex = 0;
                    _buttonsReady = true;
                }

                if (_allowKeysReady)
                {
                    _postKeysTimer += Time.deltaTime;
                    // The handler returns until two seconds have passed since keys were allowed.
                    // At 60 fps that is about 120 frames.
                    if (_postKeysTimer < 2.0f) return;
                }
                else
                {
                    return;
                }

                _announced = true;
                AnnounceResults();
            }

            if (!_buttonsReady)
            {
                bool allowKeys = false;
                try { allowKeys = (bool)_allowKeysField.GetValue(_controller); } catch { }
                if (!allowKeys) return;

                BuildVisibleButtons();
                _currentIndex = 0;
                _buttonsReady = true;
                // A button is only announced when at least one exists, since AnnounceButton
                // indexes into the list.
                if (_visibleButtons.Count > 0) AnnounceButton();
            }

            // The help panel sits over the leaderboard, so it is tested first. The leaderboard is
            // tested before the graph, and the button list only gets input when no popup owns it.
            if (LeaderboardHelpOwnsInput())
            {
                HandleLeaderboardHelp();
            }
            else if (LeaderboardOwnsInput())
            {
                HandleLeaderboard();
            }
            else if (GraphOwnsInput())
            {
                HandleGraph();
            }
            else
            {
                if (!_buttonsReady) return;

                bool clickedLeave = false;
                try { clickedLeave = (bool)_clickedLeaveField.GetValue(_controller); } catch { }
                // Once the controller's clickedleave flag is set, the scene is being left, so
                // navigation and activation are ignored.
                if (clickedLeave) return;

                if (InputHelper.NavDown || InputHelper.NavRight)
                {
                    if (_visibleButtons.Count > 0)
                    {
                        // Wraps forward. With 3 buttons, moving from index 2 gives (2+1)%3 = 0.
                        _currentIndex = (_currentIndex + 1) % _visibleButtons.Count;
                        AnnounceButton();
                    }
                }
                else if (InputHelper.NavUp || InputHelper.NavLeft)
                {
                    if (_visibleButtons.Count > 0)
                    {
                        // Adding Count before subtracting keeps the value non-negative for %. From
                        // 0 with 3 buttons, (0+3-1)%3 = 2.
                        _currentIndex = (_currentIndex + _visibleButtons.Count - 1) % _visibleButtons.Count;
                        AnnounceButton();
                    }
                }
                else if (InputHelper.Confirm)
                {
                    ActivateButton();
                }
                else if (InputHelper.Cancel)
                {
                    // Cancel on the button list activates no button. It is only passed to
                    // EscapeGuard.Consume, and the result is not used.
                    EscapeGuard.Consume();
                }
            }
        }

        /// <summary>
        /// The graph counts as open while the controller's scorepopupcamera object is active in the
        /// hierarchy. Any exception counts as closed.
        /// </summary>
        private bool GraphOpen()
        {
            try
            {
                return _controller != null
                    && _controller.scorepopupcamera != null
                    && _controller.scorepopupcamera.activeInHierarchy;
            }
            catch { return false; }
        }

        private bool GraphOwnsInput()
        {
            return GraphOpen() || _graphClosing;
        }

        /// <summary>
        /// True when the controller's clicktimer has counted down to zero or below, or when that
        /// field was not found. A read error counts as not ready. This gates closing the graph and
        /// pressing the graph button.
        /// </summary>
        private bool ResultClickReady()
        {
            try
            {
                return _clickTimerField == null || (float)_clickTimerField.GetValue(_controller) <= 0f;
            }
            catch { return false; }
        }

        private void HandleGraph()
        {
            // While the graph is closing, keys are swallowed until the camera object goes
            // inactive. The flags then reset so the next opening is announced again.
            if (_graphClosing)
            {
                if (!GraphOpen())
                {
                    _graphClosing = false;
                    _graphAnnounced = false;
                }
                return;
            }

            // The point count comes from GlobalVariables.gameplay_allnotescores. A null list means
            // zero points.
            int pointCount = GlobalVariables.gameplay_allnotescores != null
                ? GlobalVariables.gameplay_allnotescores.Count
                : 0;

            // On the first frame the graph is open, the handler returns to the first point, queues
            // the popup's visible text, then queues that point.
            if (!_graphAnnounced)
            {
                _graphAnnounced = true;
                _graphIndex = 0;

                string popupText = ReadVisibleNonButtonText(_controller.scorepopup);
                if (!string.IsNullOrEmpty(popupText)) ScreenReader.SayQueued(popupText);
                AnnounceGraphPoint(pointCount);
            }

            if (InputHelper.NavUp || InputHelper.NavLeft)
            {
                // Steps backward with wrap-around. Zero points leave the index alone, and
                // AnnounceGraphPoint then rereads the popup text.
                if (pointCount > 0) _graphIndex = (_graphIndex + pointCount - 1) % pointCount;
                AnnounceGraphPoint(pointCount);
            }
            else if (InputHelper.NavDown || InputHelper.NavRight)
            {
                if (pointCount > 0) _graphIndex = (_graphIndex + 1) % pointCount;
                AnnounceGraphPoint(pointCount);
            }
            else if ((InputHelper.Cancel || InputHelper.Confirm)
                && ResultClickReady() && EscapeGuard.Consume())
            {
                // Cancel and Confirm both close the graph, but only after the click timer has run
                // out and EscapeGuard.Consume returns true.
                _controller.closeGraphPopup();
                _graphClosing = true;
            }
        }

        /// <summary>
        /// Speaks one graph point as position, percent, multiplier and elapsed time. With no
        /// points, it repeats the popup text instead.
        /// </summary>
        private void AnnounceGraphPoint(int count)
        {
            if (count <= 0)
            {
                string text = ReadVisibleNonButtonText(_controller.scorepopup);
                if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
                return;
            }
            // The index is reset to 0 when it falls outside the list, for example if the point
            // count shrank since the last step.
            if (_graphIndex < 0 || _graphIndex >= count) _graphIndex = 0;

            try
            {
                // Each entry is read as percent, multiplier and seconds. A null entry or one with
                // fewer than three values is skipped, and nothing is said.
                float[] point = GlobalVariables.gameplay_allnotescores[_graphIndex];
                if (point == null || point.Length < 3) return;
                float percent = point[0];
                float multiplier = point[1];
                float seconds = point[2];
                // Worked example: 125.7 seconds gives minutes 2 and remaining floor(5.7) = 5,
                // shown as "2:05". With percent 87.6 and multiplier 1.5 at the first of 40 points,
                // the text is "1/40. 88% . 1.5x. 2:05".
                int minutes = Mathf.FloorToInt(seconds / 60f);
                int remaining = Mathf.FloorToInt(seconds - minutes * 60f);
                ScreenReader.SayQueued($"{_graphIndex + 1}/{count}. {percent:0}% . {multiplier:0.##}x. {minutes}:{remaining:00}");
            }
            catch { }
        }

        /// <summary>
        /// Reports the manager's window_open flag. It is used to tell a fully open window from one
        /// that is still visible while closing.
        /// </summary>
        private bool LeaderboardOpen()
        {
            try
            {
                return _controller != null
                    && _controller.leaderboardmanager != null
                    && _controller.leaderboardmanager.window_open;
            }
            catch { return false; }
        }

        /// <summary>
        /// Looser than LeaderboardOpen. It is true while either fullwindow or the manager's own
        /// object is active, so it can stay true after window_open turns false.
        /// </summary>
        private bool LeaderboardNativeLayerVisible(LeaderboardManager board)
        {
            try
            {
                return board != null
                    && ((board.fullwindow != null && board.fullwindow.activeInHierarchy)
                    || board.gameObject.activeInHierarchy);
            }
            catch { return false; }
        }

        private bool LeaderboardOwnsInput()
        {
            var board = _controller != null ? _controller.leaderboardmanager : null;
            return _leaderboardClosing || LeaderboardNativeLayerVisible(board);
        }

        private bool LeaderboardHelpOpen()
        {
            try
            {
                var board = _controller != null ? _controller.leaderboardmanager : null;
                return board != null && board.helppanel != null && board.helppanel.activeInHierarchy;
            }
            catch { return false; }
        }

        private bool LeaderboardHelpOwnsInput()
        {
            return _leaderboardHelpClosing || LeaderboardHelpOpen();
        }

        /// <summary>
        /// A readytoclick field that is not found counts as ready. A read error counts as not
        /// ready.
        /// </summary>
        private bool LeaderboardReady(LeaderboardManager board)
        {
            try
            {
                if (_leaderboardReadyField == null)
                    _leaderboardReadyField = typeof(LeaderboardManager).GetField("readytoclick", Flags);
                return _leaderboardReadyField == null || (bool)_leaderboardReadyField.GetValue(board);
            }
            catch { return false; }
        }

        /// <summary>
        /// A tabs_locked field that is not found counts as unlocked. A read error counts as locked,
        /// so failures block tab switching.
        /// </summary>
        private bool LeaderboardTabsLocked(LeaderboardManager board)
        {
            try
            {
                if (_leaderboardTabsLockedField == null)
                    _leaderboardTabsLockedField = typeof(LeaderboardManager).GetField("tabs_locked", Flags);
                return _leaderboardTabsLockedField != null && (bool)_leaderboardTabsLockedField.GetValue(board);
            }
            catch { return true; }
        }

        /// <summary>
        /// The value is kept within 0 to 2. Anything out of that range, a missing field or an error
        /// gives 0.
        /// </summary>
        private int GetActiveLeaderboardTab(LeaderboardManager board)
        {
            try
            {
                if (_leaderboardActiveTabField == null)
                    _leaderboardActiveTabField = typeof(LeaderboardManager).GetField("activetab", Flags);
                int value = _leaderboardActiveTabField != null ? (int)_leaderboardActiveTabField.GetValue(board) : 0;
                return value >= 0 && value < 3 ? value : 0;
            }
            catch { return 0; }
        }

        private void HandleLeaderboardHelp()
        {
            var board = _controller != null ? _controller.leaderboardmanager : null;
            if (board == null) return;

            if (_leaderboardHelpClosing)
            {
                if (!LeaderboardHelpOpen())
                {
                    _leaderboardHelpClosing = false;
                    _leaderboardHelpAnnounced = false;
                }
                return;
            }

            if (!_leaderboardHelpAnnounced)
            {
                _leaderboardHelpAnnounced = true;
                string help = ReadVisibleNonButtonText(board.helppanel);
                if (!string.IsNullOrEmpty(help)) ScreenReader.SayQueued(help);
            }

            // Any arrow key rereads the whole help text, since the panel has no items to move
            // between.
            if (InputHelper.NavUp || InputHelper.NavDown
                || InputHelper.NavLeft || InputHelper.NavRight)
            {
                string help = ReadVisibleNonButtonText(board.helppanel);
                if (!string.IsNullOrEmpty(help)) ScreenReader.SayQueued(help);
            }
            else if ((InputHelper.Cancel || InputHelper.Confirm) && EscapeGuard.Consume())
            {
                board.closeHelp();
                _leaderboardHelpClosing = true;
            }
        }

        private void HandleLeaderboard()
        {
            var board = _controller != null ? _controller.leaderboardmanager : null;
            if (board == null) return;
            // When the window is closing or not flagged open: once the visible layer is gone, all
            // leaderboard flags are cleared so the next opening is announced again. Until then,
            // the closing flag keeps input here.
            if (_leaderboardClosing || !LeaderboardOpen())
            {
                if (!LeaderboardNativeLayerVisible(board))
                {
                    _leaderboardClosing = false;
                    _leaderboardAnnounced = false;
                    _leaderboardHelpAnnounced = false;
                }
                else
                {
                    _leaderboardClosing = true;
                }
                return;
            }

            // On the first frame the window is open, the handler starts at the top row and adopts
            // the board's active tab. It then queues the track name, the tab label, and the first
            // row or a status message.
            if (!_leaderboardAnnounced)
            {
                _leaderboardAnnounced = true;
                _leaderboardIndex = 0;
                _leaderboardTabIndex = GetActiveLeaderboardTab(board);
                string title = board.txt_trackname != null ? GameTextReader.GetText(board.txt_trackname.gameObject) : null;
                if (!string.IsNullOrEmpty(title)) ScreenReader.SayQueued(title);
                AnnounceLeaderboardTab();
                AnnounceLeaderboardSelection();
            }

            if (InputHelper.NavLeft || InputHelper.NavRight)
            {
                int tabCount = board.tabs != null ? board.tabs.Length : 0;
                if (tabCount > 0)
                {
                    // Tabs wrap in both directions. With 3 tabs at index 0, NavLeft gives (0+2)%3
                    // = 2 and NavRight gives 1.
                    _leaderboardTabIndex = (_leaderboardTabIndex + (InputHelper.NavRight ? 1 : tabCount - 1)) % tabCount;
                    AnnounceLeaderboardTab();
                }
            }
            else if (InputHelper.NavUp || InputHelper.NavDown)
            {
                // Rows are fetched fresh on each press because the set of active rows can change.
                // With no rows, the loading or error status is read instead.
                var rows = GetLeaderboardRows(board);
                if (rows.Count > 0)
                {
                    // The index is clamped before stepping, in case fewer rows are active than at
                    // the last press.
                    if (_leaderboardIndex >= rows.Count) _leaderboardIndex = 0;
                    _leaderboardIndex = (_leaderboardIndex + (InputHelper.NavDown ? 1 : rows.Count - 1)) % rows.Count;
                    AnnounceLeaderboardSelection();
                }
                else
                {
                    AnnounceLeaderboardStatus(board);
                }
            }
            else if (InputHelper.Confirm)
            {
                // Confirm only switches tabs when the board is ready, tabs are not locked, and the
                // highlighted tab differs from the active one. Otherwise it does nothing.
                if (LeaderboardReady(board) && !LeaderboardTabsLocked(board)
                    && _leaderboardTabIndex != GetActiveLeaderboardTab(board))
                {
                    board.clickTab(_leaderboardTabIndex);
                    AnnounceLeaderboardTab();
                }
            }
            else if (InputHelper.Secondary)
            {
                // Secondary asks the board to open help. The help flags are cleared only if the
                // panel is active right after the call, so the help layer announces it on the next
                // frame.
                board.clickHelp();
                if (LeaderboardHelpOpen())
                {
                    _leaderboardHelpAnnounced = false;
                    _leaderboardHelpClosing = false;
                }
            }
            else if (InputHelper.Cancel && LeaderboardReady(board) && EscapeGuard.Consume())
            {
                board.closeWindow();
                _leaderboardClosing = true;
            }
        }

        /// <summary>
        /// Reads the label from the children of the tab at the highlighted index. Nothing is said
        /// when the index is out of range or the text is empty.
        /// </summary>
        private void AnnounceLeaderboardTab()
        {
            var board = _controller.leaderboardmanager;
            string label = null;
            try
            {
                if (board.tabs != null && _leaderboardTabIndex < board.tabs.Length)
                    label = GameTextReader.GetTextInChildren(board.tabs[_leaderboardTabIndex]);
            }
            catch { }
            if (!string.IsNullOrEmpty(label)) ScreenReader.SayQueued(label);
        }

        /// <summary>
        /// Speaks the visible text of the selected row, or the board status when no rows are
        /// active.
        /// </summary>
        private void AnnounceLeaderboardSelection()
        {
            var board = _controller.leaderboardmanager;
            var rows = GetLeaderboardRows(board);
            if (rows.Count == 0)
            {
                AnnounceLeaderboardStatus(board);
                return;
            }
            if (_leaderboardIndex >= rows.Count) _leaderboardIndex = 0;
            string row = ReadVisibleNonButtonText(rows[_leaderboardIndex]);
            if (!string.IsNullOrEmpty(row)) ScreenReader.SayQueued(row);
        }

        /// <summary>
        /// The loading spinner takes precedence. Otherwise the first active error object is read.
        /// When neither applies, nothing is spoken.
        /// </summary>
        private void AnnounceLeaderboardStatus(LeaderboardManager board)
        {
            if (board == null) return;
            if (board.loadingspinner != null && board.loadingspinner.activeInHierarchy)
            {
                ScreenReader.SayQueued(Loc.Get("leaderboard_loading"));
                return;
            }
            if (board.errors != null)
            {
                for (int i = 0; i < board.errors.Length; i++)
                {
                    if (board.errors[i] != null && board.errors[i].activeInHierarchy)
                    {
                        string error = ReadVisibleNonButtonText(board.errors[i]);
                        if (!string.IsNullOrEmpty(error)) ScreenReader.SayQueued(error);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the manager's private scores array and keeps only active objects, in array order.
        /// A missing field, a wrong type or an error gives an empty list.
        /// </summary>
        private List<GameObject> GetLeaderboardRows(LeaderboardManager board)
        {
            var rows = new List<GameObject>();
            try
            {
                if (_leaderboardScoresField == null)
                    _leaderboardScoresField = typeof(LeaderboardManager).GetField("scores", Flags);
                var scores = _leaderboardScoresField?.GetValue(board) as GameObject[];
                if (scores == null) return rows;
                for (int i = 0; i < scores.Length; i++)
                    if (scores[i] != null && scores[i].activeInHierarchy) rows.Add(scores[i]);
            }
            catch { }
            return rows;
        }

        private static string ReadVisibleNonButtonText(GameObject root)
        {
            return GameTextReader.GetVisibleNonButtonText(root);
        }

        /// <summary>
        /// Collects sentence parts and joins them with ". " into one queued message. The order is:
        /// heading, track name, single- or multiplayer scores, five judgement counts, toots text,
        /// then the mode flag.
        /// </summary>
        private void AnnounceResults()
        {
            var type = typeof(PointSceneController);
            var parts = new List<string>();

            parts.Add(Loc.Get("points_results"));

            // Must run before ReadLeftLabel and ReadScoreLabel, which search under _leftLabels and
            // return null while it is unset.
            CacheLeftLabels(type);

            string trackText = ReadTextField(type, "txt_trackname");
            if (!string.IsNullOrEmpty(trackText))
                parts.Add(trackText);

            if (GlobalVariables.numplayers > 1)
            {
                AddMultiplayerResults(parts);
            }
            else
            {
                string letterScore = ReadStringField(type, "letterscore");
                if (!string.IsNullOrEmpty(letterScore))
                    parts.Add(Loc.Get("points_grade", letterScore));

                // The left label is found by the GameObject name "POINTS". When it is missing, the
                // localized template wraps the score instead.
                string scoreLabel = ReadLeftLabel("POINTS");
                string scoreVal = GlobalVariables.gameplay_scoretotal.ToString("n0");
                if (!string.IsNullOrEmpty(scoreLabel))
                    parts.Add($"{scoreLabel} {scoreVal}");
                else
                    parts.Add(Loc.Get("points_score", scoreVal));

                string highText = ReadHighScoreText(type);
                if (!string.IsNullOrEmpty(highText)) parts.Add(highText);

                string prevLabel = ReadLeftLabel("PREV. HI SCORE");
                string prevHigh = ReadPrevHighScore(type);
                if (!string.IsNullOrEmpty(prevHigh))
                {
                    if (!string.IsNullOrEmpty(prevLabel))
                        parts.Add($"{prevLabel} {prevHigh}");
                    else
                        parts.Add(Loc.Get("points_prev_high", prevHigh));
                }
            }

            // The spoken order is the reverse of the array order: the first label,
            // "Perfecto-shad", pairs with element 4, and the last pairs with element 0. The loop
            // assumes gameplay_notescores has at least five entries.
            int[] scores = GlobalVariables.gameplay_notescores;
            string[] shadNames = { "Perfecto-shad", "Nice-shad", "OKAY-shad", "MEH-shad", "NASTY-shad" };
            int[] displayIndices = { 4, 3, 2, 1, 0 };
            for (int i = 0; i < 5; i++)
            {
                string scoreLbl = ReadScoreLabel(shadNames[i]);
                string val = scores[displayIndices[i]].ToString();
                if (!string.IsNullOrEmpty(scoreLbl))
                    parts.Add($"{scoreLbl} {val}");
                else
                    parts.Add(val);
            }

            string tootsText = ReadTextField(type, "tootstext");
            if (!string.IsNullOrEmpty(tootsText))
                parts.Add(tootsText);

            string modeFlag = ReadModeFlag(type);
            if (!string.IsNullOrEmpty(modeFlag))
                parts.Add(modeFlag);

            ScreenReader.SayQueued(string.Join(". ", parts.ToArray()));
        }

        /// <summary>
        /// Speaks min(numplayers, number of score texts) players. For example, 4 players with 2
        /// score texts gives 2 entries. Each score comes from the rendered text, falling back to
        /// gameplay_scoretotals_multiplayer. An exception stops adding further players.
        /// </summary>
        private void AddMultiplayerResults(List<string> parts)
        {
            try
            {
                var scoreTexts = _controller.txt_scores_mp;
                var labelTexts = _controller.txt_scorelabels_mp;
                int count = Mathf.Min(GlobalVariables.numplayers, scoreTexts != null ? scoreTexts.Length : 0);
                for (int i = 0; i < count; i++)
                {
                    string label = labelTexts != null && i < labelTexts.Length
                        ? GameTextReader.GetText(labelTexts[i].gameObject) : null;
                    string score = scoreTexts[i] != null
                        ? GameTextReader.GetRenderedText(scoreTexts[i].gameObject) : null;
                    if (string.IsNullOrEmpty(score)
                        && GlobalVariables.gameplay_scoretotals_multiplayer != null
                        && i < GlobalVariables.gameplay_scoretotals_multiplayer.Length)
                        score = GlobalVariables.gameplay_scoretotals_multiplayer[i].ToString("n0");

                    // When a label exists it prefixes the score. Otherwise the localized template
                    // adds the 1-based player number. A player with no score is left out.
                    if (!string.IsNullOrEmpty(label) && !string.IsNullOrEmpty(score))
                        parts.Add($"{label} {score}");
                    else if (!string.IsNullOrEmpty(score))
                        parts.Add(Loc.Get("points_player_score", i + 1, score));
                }
            }
            catch { }
        }

        /// <summary>
        /// Caches the grandparent of the txt_perfectos text's transform. It is kept until Reset and
        /// not searched again.
        /// </summary>
        private void CacheLeftLabels(Type type)
        {
            if (_leftLabels != null) return;
            try
            {
                var field = type.GetField("txt_perfectos", Flags);
                if (field == null) return;
                var txt = field.GetValue(_controller) as Text;
                if (txt == null) return;
                _leftLabels = txt.transform.parent?.parent;
            }
            catch { }
        }

        /// <summary>
        /// Looks for the "score-labels" child under _leftLabels, then the named child inside it.
        /// The result is null when any step is missing or the Text is empty.
        /// </summary>
        private string ReadScoreLabel(string labelName)
        {
            try
            {
                if (_leftLabels == null) return null;
                var scoreLabels = _leftLabels.Find("score-labels");
                if (scoreLabels == null) return null;
                var labelT = scoreLabels.Find(labelName);
                if (labelT == null) return null;
                var txt = labelT.GetComponent<Text>();
                if (txt == null || string.IsNullOrEmpty(txt.text)) return null;
                return GameTextReader.GetText(labelT.gameObject);
            }
            catch { return null; }
        }

        private string ReadLeftLabel(string gameObjectName)
        {
            try
            {
                if (_leftLabels == null) return null;
                var t = _leftLabels.Find(gameObjectName);
                if (t == null) return null;
                var txt = t.GetComponent<Text>();
                if (txt == null || string.IsNullOrEmpty(txt.text)) return null;
                return GameTextReader.GetText(t.gameObject);
            }
            catch { return null; }
        }

        /// <summary>
        /// The high-score text is only read while its object is activeSelf, so a hidden notice adds
        /// nothing to the summary.
        /// </summary>
        private string ReadHighScoreText(Type type)
        {
            try
            {
                var field = type.GetField("txt_highscore", Flags);
                var go = field?.GetValue(_controller) as GameObject;
                if (go == null || !go.activeSelf) return null;
                var txt = go.GetComponent<Text>();
                if (txt == null || string.IsNullOrEmpty(txt.text)) return null;
                return GameTextReader.GetText(go);
            }
            catch { return null; }
        }

        /// <summary>
        /// Formats the int prevhigh field with "n0", which adds group separators under the current
        /// culture. For example, 12345 becomes "12,345" in a culture that groups with commas.
        /// </summary>
        private string ReadPrevHighScore(Type type)
        {
            try
            {
                var field = type.GetField("prevhigh", Flags);
                if (field == null) return null;
                int val = (int)field.GetValue(_controller);
                return val.ToString("n0");
            }
            catch { return null; }
        }

        /// <summary>
        /// Read only while the flag object is activeSelf. The result is mode and multiplier, or
        /// mode alone; a multiplier without a mode gives null.
        /// </summary>
        private string ReadModeFlag(Type type)
        {
            try
            {
                var field = type.GetField("toot_mult_flag_obj", Flags);
                var go = field?.GetValue(_controller) as GameObject;
                if (go == null || !go.activeSelf) return null;
                string mode = ReadTextField(type, "txt_toot_mult_flag_mode");
                string mult = ReadTextField(type, "txt_toot_mult_flag_mult");
                if (!string.IsNullOrEmpty(mode) && !string.IsNullOrEmpty(mult))
                    return $"{mode} {mult}";
                else if (!string.IsNullOrEmpty(mode))
                    return mode;
                return null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Rebuilds the list from scratch on each call, in AllButtons order.
        /// </summary>
        private void BuildVisibleButtons()
        {
            _visibleButtons.Clear();
            var type = typeof(PointSceneController);
            for (int i = 0; i < AllButtons.Length; i++)
            {
                if (AllButtons[i].VisibilityField == null)
                {
                    _visibleButtons.Add(i);
                    continue;
                }
                try
                {
                    var field = type.GetField(AllButtons[i].VisibilityField, Flags);
                    var go = field?.GetValue(_controller) as GameObject;
                    // A button is listed when its object is activeSelf and its x scale is above
                    // 0.01. Retry additionally needs a scale of at most 1.1, so at scale 1.2 retry
                    // is left out while other buttons would be kept.
                    if (go != null
                        && go.activeSelf
                        && go.transform.localScale.x > 0.01f
                        && (AllButtons[i].MethodName != "clickRetry" || go.transform.localScale.x <= 1.1f))
                        _visibleButtons.Add(i);
                }
                catch { }
            }
        }

        /// <summary>
        /// Prefers the text found in the button's children and falls back to the localized key.
        /// </summary>
        private void AnnounceButton()
        {
            if (_visibleButtons.Count == 0) return;
            int idx = _visibleButtons[_currentIndex];
            string label = null;
            try
            {
                var type = typeof(PointSceneController);
                var field = type.GetField(AllButtons[idx].VisibilityField, Flags);
                var go = field?.GetValue(_controller) as GameObject;
                if (go != null)
                {
                    label = GameTextReader.GetTextInChildren(go);
                }
            }
            catch { }
            if (string.IsNullOrEmpty(label))
                label = Loc.Get(AllButtons[idx].LocalizerKey);
            if (!string.IsNullOrEmpty(label))
                ScreenReader.SayQueued(label);
        }

        private void ActivateButton()
        {
            if (_visibleButtons.Count == 0 || _controller == null) return;
            int idx = _visibleButtons[_currentIndex];
            // Index 2 is the graph entry. It waits until the controller's click timer has run out
            // before opening the graph.
            if (idx == 2 && !ResultClickReady()) return;
            InvokeMethod(AllButtons[idx].MethodName);
        }

        /// <summary>
        /// Invokes a parameterless controller method by name. A method that is not found, or an
        /// exception it throws, is ignored.
        /// </summary>
        private void InvokeMethod(string methodName)
        {
            try
            {
                var method = typeof(PointSceneController).GetMethod(methodName, Flags);
                method?.Invoke(_controller, null);
            }
            catch { }
        }

        /// <summary>
        /// Expects a UI Text field. It returns null when the field is missing, is not Text, or has
        /// empty text; otherwise it returns GameTextReader's reading of the object.
        /// </summary>
        private string ReadTextField(Type type, string fieldName)
        {
            try
            {
                var field = type.GetField(fieldName, Flags);
                if (field == null) return null;
                var txt = field.GetValue(_controller) as Text;
                if (txt == null || string.IsNullOrEmpty(txt.text)) return null;
                return GameTextReader.GetText(txt.gameObject);
            }
            catch { return null; }
        }

        /// <summary>
        /// Returns null when the field is missing or does not hold a string.
        /// </summary>
        private string ReadStringField(Type type, string fieldName)
        {
            try
            {
                var field = type.GetField(fieldName, Flags);
                if (field == null) return null;
                return field.GetValue(_controller) as string;
            }
            catch { return null; }
        }

        /// <summary>
        /// True when every character is a digit, comma, period or space. An empty string also gives
        /// true.
        /// </summary>
        private static bool IsNumeric(string s)
        {
            foreach (char c in s)
            {
                if ((c < '0' || c > '9') && c != ',' && c != '.' && c != ' ')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Clears all per-scene state, including the cached reflection fields, so the next Update
        /// searches for a new controller and repeats the wait-and-announce sequence.
        /// </summary>
        public void Reset()
        {
            _announced = false;
            _buttonsReady = false;
            _currentIndex = 0;
            _controller = null;
            _leftLabels = null;
            _waitTimer = 0f;
            _allowKeysReady = false;
            _postKeysTimer = 0f;
            _visibleButtons.Clear();
            _graphAnnounced = false;
            _graphIndex = 0;
            _graphClosing = false;
            _leaderboardAnnounced = false;
            _leaderboardHelpAnnounced = false;
            _leaderboardIndex = 0;
            _leaderboardTabIndex = 0;
            _leaderboardScoresField = null;
            _leaderboardReadyField = null;
            _leaderboardTabsLockedField = null;
            _leaderboardActiveTabField = null;
            _leaderboardClosing = false;
            _leaderboardHelpClosing = false;
            _clickTimerField = null;
        }
    }
}
