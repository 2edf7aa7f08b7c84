/*
 * Gives screen-reader access to the track selection screen. Each frame, Update finds the
 * LevelSelectController and caches its reflected fields and methods once. It then hands input to
 * one layer in priority order: the first-time popup, the collections chooser, leaderboard help,
 * the leaderboard window, and finally song-change announcements with either normal input or a
 * sub-menu of buttons. Sub-menu actions call the controller's own public methods through
 * reflection, and spoken labels are read from the game's Text objects so they follow the game's
 * language. Static flags let other code see the sub-menu state, a consumed Escape and a short
 * input suppression window. Reset clears the state so the next Update searches for the controller
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// Accessibility handler for LevelSelect scene (track selection).
    /// Announces current song info on entry and song changes.
    /// NATIVE: sub-mode toggles/buttons against the game's own GameObjects and
    /// methods, so the toggled state is identical to a mouse click.
    /// </summary>
    public class LevelSelectHandler
    {
        /// <summary>
        /// Guards the one-time "opened" announcement for each scene entry. Reset clears it.
        /// </summary>
        private bool _announced = false;
        /// <summary>
        /// Found lazily in Update. While it is null, Update searches the scene every frame and does
        /// nothing else.
        /// </summary>
        private LevelSelectController _controller;
        /// <summary>
        /// Starts at -1 so the first real index (0 or more) differs from it and triggers
        /// AnnounceSong. GetSongIndex also returns -1 when the index can't be read, so that case
        /// produces no announcement.
        /// </summary>
        private int _lastSongIndex = -1;

        // Level-select-specific state
        private static bool _subModeActive = false;
        /// <summary>
        /// These three arrays are indexed together, and their order must match _sortMethods. An
        /// index found in SortModes picks the game localization key, the local key and the native
        /// sort method for the same mode.
        /// </summary>
        private static readonly string[] SortModes = { "default", "difficulty", "alpha", "length", "tag" };
        /// <summary>
        /// Local fallback keys, at the same positions as SortModes.
        /// </summary>
        private static readonly string[] SortLocKeys = { "sort_default", "sort_difficulty", "sort_alpha", "sort_length", "sort_tag" };
        /// <summary>
        /// Game localization keys, at the same positions as SortModes.
        /// </summary>
        private static readonly string[] SortGameKeys = { "trackselect_sort_default", "trackselect_sort_difficulty", "trackselect_sort_alpha", "trackselect_sort_length", "trackselect_sort_tracktag" };
        /// <summary>
        /// Static, so other handlers can check whether the sub-menu owns Up/Down/Confirm without
        /// holding this instance.
        /// </summary>
        public static bool IsSubModeActive => _subModeActive;
        /// <summary>Set when Escape only closed the sub-menu, so the same key press
        /// does not also back out of level select.</summary>
        public static bool ConsumeEscapeForThisFrame { get; set; }
        /// <summary>Frame until which level-select input stays suppressed after the
        /// collections chooser was opened from the sub-menu.</summary>
        public static int SuppressLevelSelectInputUntilFrame { get; set; }
        /// <summary>
        /// True up to and including the stored frame. For example, opening the chooser at frame 100
        /// stores 102, so frames 100, 101 and 102 are guarded. Reset stores 0, which makes the
        /// guard false after the first frame.
        /// </summary>
        public static bool IsCollectionOpenInputGuardActive => Time.frameCount <= SuppressLevelSelectInputUntilFrame;

        // Sub-mode buttons
        private const int BtnPlay = 0;
        /// <summary>
        /// Button ids double as the case labels in ExecuteCurrentButton and GetButtonAnnouncement.
        /// GetVisibleButtonIds adds them in ascending order, so navigation follows this numbering.
        /// </summary>
        private const int BtnRandom = 1;
        private const int BtnTurbo = 2;
        private const int BtnPractice = 3;
        private const int BtnFavorite = 4;
        private const int BtnSort = 5;
        private const int BtnLeaderboard = 6;
        private const int BtnCollections = 7;
        private const int BtnAutoPlay = 8;
        private const int BtnDelete = 9;
        /// <summary>
        /// Holds a button id, not a position in the visible list. ShiftVisibleButton translates
        /// between the two.
        /// </summary>
        private int _subModeIndex = BtnPlay;

        // Cached reflection
        private FieldInfo _songindexField;
        private FieldInfo _alltrackslistField;
        private FieldInfo _backClickedField;
        private FieldInfo _randomizingField;
        /// <summary>
        /// Lets CacheReflection run only once per controller. Reset clears it so the lookups repeat
        /// for a new scene.
        /// </summary>
        private bool _reflectionCached = false;

        // Confirmation modal state
        private bool _confirmModalAnnounced;
        /// <summary>
        /// Compared with the freshly read modal text every frame. A change means a different
        /// dialog, so the text is spoken again and the cursor returns to OK.
        /// </summary>
        private string _lastModalText;
        /// <summary>
        /// 0 means OK and 1 means Cancel. HandleConfirmModal flips it with 1 minus its value.
        /// </summary>
        private int _confirmModalIndex;
        private FieldInfo _modalConfirmContainerField;
        private FieldInfo _modalConfirmHeadField;
        private FieldInfo _modalConfirmDescField;
        private FieldInfo _modalConfirmFilePathField;
        private FieldInfo _currentModalActionField;

        // The native YES/NO labels, read from the Text children of the modal's buttons.
        private string _confirmOkLabel;
        /// <summary>
        /// Both labels stay null unless at least two distinct button texts were found, and
        /// AnnounceConfirmButton then says nothing.
        /// </summary>
        private string _confirmCancelLabel;

        // LevelSelect's native leaderboard is one UI object containing
        // wrapper text, tabs, rows, error fields, and the spinner.
        private bool _leaderboardAnnounced;
        /// <summary>
        /// Set once the window is closing. It keeps LeaderboardOwnsInput true until the native
        /// object is no longer visible, so keys pressed during the close don't fall through to
        /// level select.
        /// </summary>
        private bool _leaderboardClosing;
        /// <summary>
        /// Same role as _leaderboardClosing, for the help panel. It is cleared once the panel is
        /// inactive.
        /// </summary>
        private bool _leaderboardHelpClosing;
        private bool _leaderboardHelpAnnounced;
        private int _leaderboardRowIndex;
        /// <summary>
        /// A tab chosen with Left/Right but not yet applied. Confirm applies it through the board's
        /// clickTab.
        /// </summary>
        private int _leaderboardTabIndex;
        /// <summary>
        /// These four leaderboard fields are looked up lazily on first use rather than in
        /// CacheReflection. Reset does not clear them, and the lookups depend only on the type.
        /// </summary>
        private FieldInfo _leaderboardScoresField;
        private FieldInfo _leaderboardReadyField;
        private FieldInfo _leaderboardTabsLockedField;
        private FieldInfo _leaderboardActiveTabField;

        /// <summary>
        /// Button GameObjects serve twice: as the source of spoken labels and for the visibility
        /// checks that decide which sub-menu entries exist.
        /// </summary>
        private FieldInfo _playbtnField;
        private FieldInfo _btnrandomField;
        private FieldInfo _btnturboField;
        private FieldInfo _btnpracticeField;
        private FieldInfo _btnFavFullField;
        private FieldInfo _btnLeaderboardField;
        private FieldInfo _sortlabelField;
        private FieldInfo _btnDelFullField;
        private FieldInfo _btnCollectionsFullField;
        private FieldInfo _sortButtonField;

        // First-time popup, closed through the game's own public hide method.
        private FieldInfo _firstTimePopupField;
        /// <summary>
        /// Looked up as a public instance method only and run through InvokeMethod when the popup
        /// is dismissed.
        /// </summary>
        private MethodInfo _hideFirstTimePopup;
        private bool _firstTimePopupAnnounced;

        // Collections chooser UI, read from the native CollectionChooser's fields.
        private FieldInfo _collectionChosenIndexField;
        private FieldInfo _collectionListField;
        private FieldInfo _collectionNameField;
        private FieldInfo _collectionDescField;
        private FieldInfo _collectionMetaField;
        /// <summary>
        /// The last composed chooser text that was spoken. Update sets it to null whenever the
        /// chooser is closed, so reopening speaks the current collection even if it hasn't changed.
        /// </summary>
        private string _lastCollectionAnnouncement;

        // Song metadata fields (read from UI)
        private FieldInfo _longsongtitleField;
        private FieldInfo _songcomposerField;
        private FieldInfo _songgenreField;
        private FieldInfo _songyearField;
        private FieldInfo _songtempoField;
        private FieldInfo _songdurationField;
        private FieldInfo _songdesctextField;

        // Native methods run when a sub-mode button is confirmed — the game's
        // own toggle/click methods rather than duplicated logic.
        private MethodInfo _clickPlay;
        private MethodInfo _clickRandomTrack;
        private MethodInfo _toggleTurboMode;
        private MethodInfo _togglePracticeMode;
        private MethodInfo _clickFavoriteButton;
        private MethodInfo _clickLeaderboardsButton;
        private MethodInfo _clickDeleteTrack;
        private MethodInfo _clickConfirmOK;
        private MethodInfo _clickConfirmCancel;
        /// <summary>
        /// An entry is null when its method isn't found. InvokeMethod then logs and does nothing.
        /// </summary>
        private MethodInfo[] _sortMethods; // clickSortDefault, Diff, Alpha, Length, Tag — in SortModes order

        /// <summary>
        /// Resolves every member by its name string. A missing member leaves its FieldInfo or
        /// MethodInfo null, and readers such as ReadTextField, ReadButtonLabel and InvokeMethod
        /// treat null as absent instead of throwing.
        /// </summary>
        private void CacheReflection()
        {
            if (_reflectionCached) return;
            // The flag is set before the lookups, so the lookups run at most once until Reset.
            _reflectionCached = true;

            // Including NonPublic finds fields whatever their access level. Methods further down
            // use public-only flags.
            var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

            _songindexField = typeof(LevelSelectController).GetField("songindex", flags);
            _alltrackslistField = typeof(LevelSelectController).GetField("alltrackslist", flags);
            _backClickedField = typeof(LevelSelectController).GetField("back_clicked", flags);
            _randomizingField = typeof(LevelSelectController).GetField("randomizing", flags);

            _playbtnField              = typeof(LevelSelectController).GetField("playbtnobj",              flags);
            _btnrandomField            = typeof(LevelSelectController).GetField("btnrandom",               flags);
            _btnturboField             = typeof(LevelSelectController).GetField("btnturbo",                flags);
            _btnpracticeField          = typeof(LevelSelectController).GetField("btnpractice",             flags);
            _btnFavFullField           = typeof(LevelSelectController).GetField("btn_fav_full",            flags);
            _btnLeaderboardField       = typeof(LevelSelectController).GetField("btn_steamleaderboard",   flags);
            _sortlabelField            = typeof(LevelSelectController).GetField("sortlabel",               flags);
            _btnDelFullField           = typeof(LevelSelectController).GetField("btn_del_full",            flags);
            _btnCollectionsFullField   = typeof(LevelSelectController).GetField("btn_collections_full",   flags);
            _sortButtonField           = typeof(LevelSelectController).GetField("sortbutton",              flags);
            _firstTimePopupField       = typeof(LevelSelectController).GetField("first_time_popupcanvas",  flags);
            _hideFirstTimePopup = typeof(LevelSelectController).GetMethod("hideFirstTimePop", BindingFlags.Instance | BindingFlags.Public);

            _modalConfirmContainerField    = typeof(LevelSelectController).GetField("modal_confirm_container", flags);
            _modalConfirmHeadField         = typeof(LevelSelectController).GetField("modal_confirm_txthead",   flags);
            _modalConfirmDescField         = typeof(LevelSelectController).GetField("modal_confirm_txtdesc",   flags);
            _modalConfirmFilePathField     = typeof(LevelSelectController).GetField("modal_confirm_filepath",  flags);
            _currentModalActionField       = typeof(LevelSelectController).GetField("current_modal_action",    flags);

            // These fields are read from the controller's collection_chooser instance, not from
            // the controller itself.
            var chooserType = typeof(CollectionChooser);
            _collectionChosenIndexField = chooserType.GetField("chosen_index", flags);
            _collectionListField = chooserType.GetField("all_collections", flags);
            _collectionNameField = chooserType.GetField("txt_collection_name", flags);
            _collectionDescField = chooserType.GetField("txt_collection_desc", flags);
            _collectionMetaField = chooserType.GetField("txt_collection_meta", flags);

            _longsongtitleField    = typeof(LevelSelectController).GetField("longsongtitle",    flags);
            _songcomposerField     = typeof(LevelSelectController).GetField("songcomposer",     flags);
            _songgenreField        = typeof(LevelSelectController).GetField("songgenre",        flags);
            _songyearField         = typeof(LevelSelectController).GetField("songyear",         flags);
            _songtempoField        = typeof(LevelSelectController).GetField("songtempo",        flags);
            _songdurationField     = typeof(LevelSelectController).GetField("songduration",     flags);
            _songdesctextField     = typeof(LevelSelectController).GetField("songdesctext",     flags);

            var pub = BindingFlags.Instance | BindingFlags.Public;
            _clickPlay             = typeof(LevelSelectController).GetMethod("clickPlay",               pub);
            _clickRandomTrack      = typeof(LevelSelectController).GetMethod("clickRandomTrack",        pub);
            _toggleTurboMode       = typeof(LevelSelectController).GetMethod("toggleTurboMode",         pub);
            _togglePracticeMode    = typeof(LevelSelectController).GetMethod("togglePracticeMode",      pub);
            _clickFavoriteButton   = typeof(LevelSelectController).GetMethod("clickFavoriteButton",     pub);
            _clickLeaderboardsButton = typeof(LevelSelectController).GetMethod("clickLeaderboardsButton",pub);
            _clickDeleteTrack      = typeof(LevelSelectController).GetMethod("clickDeleteTrackButton",  pub);
            _clickConfirmOK        = typeof(LevelSelectController).GetMethod("clickConfirmationOK",     pub);
            _clickConfirmCancel    = typeof(LevelSelectController).GetMethod("clickConfirmationCancel", pub);
            // Must stay in SortModes order, because CycleSort indexes this array with a position
            // taken from SortModes.
            _sortMethods = new[]
            {
                typeof(LevelSelectController).GetMethod("clickSortDefault", pub),
                typeof(LevelSelectController).GetMethod("clickSortDiff",    pub),
                typeof(LevelSelectController).GetMethod("clickSortAlpha",   pub),
                typeof(LevelSelectController).GetMethod("clickSortLength",  pub),
                typeof(LevelSelectController).GetMethod("clickSortTag",     pub)
            };
        }

        /// <summary>
        /// Per-frame entry point. The early returns make each overlay (popup, chooser, help,
        /// leaderboard) take all input for that frame, in this order. The song-change check and the
        /// sub-menu or normal input run only when none of them is open.
        /// </summary>
        public void Update()
        {
            if (_controller == null)
            {
                // Returns until a controller exists. The reflection cache is filled only after a
                // successful find, because several readers take _controller as their target.
                _controller = UnityEngine.Object.FindObjectOfType<LevelSelectController>();
                if (_controller == null) return;
                CacheReflection();
            }

            if (!_announced)
            {
                _announced = true;
                // Queued rather than interrupting, so it can be followed by the song announcement
                // in the same frame.
                ScreenReader.SayQueued(Loc.Get("levelselect_opened"));
            }

            // The first-time popup is checked first, so its keys are never seen by any layer
            // below.
            if (FirstTimePopupOpen())
            {
                HandleFirstTimePopup();
                return;
            }
            // Cleared whenever the popup is closed, so a later showing is read again.
            _firstTimePopupAnnounced = false;

            // Leave normal level-select input untouched while the native chooser
            // is open; otherwise the same key can back out of LevelSelect.
            if (CollectionChooserOpen())
            {
                HandleCollectionChooser();
                return;
            }
            // Cleared while the chooser is closed, so HandleCollectionChooser speaks on the next
            // opening even if the text matches.
            _lastCollectionAnnouncement = null;

            // Help is tested before the leaderboard because the help panel belongs to the board,
            // which is still visible. Otherwise HandleLeaderboard would take the help panel's
            // keys.
            if (LeaderboardHelpOwnsInput())
            {
                HandleLeaderboardHelp();
                return;
            }

            if (LeaderboardOwnsInput())
            {
                HandleLeaderboard();
                return;
            }

            // Checked in both normal input and the sub-menu, so a track change caused by Random or
            // by the mouse is still announced.
            int songIndex = GetSongIndex();
            if (songIndex != _lastSongIndex)
            {
                _lastSongIndex = songIndex;
                AnnounceSong();
            }

            if (_subModeActive)
                HandleSubModeInput();
            else
                HandleNormalInput();
        }

        // ===== NORMAL INPUT =====

        private void HandleNormalInput()
        {
            // Secondary is the only key handled here. It opens the sub-menu.
            if (InputHelper.Secondary)
            {
                // Don't enter submode while the game is transitioning
                // (backClicked, or randomizing — both active when leaving scene)
                if (IsGameBusy()) return;
                // Skipped while back_clicked or randomizing is true, so the sub-menu can't open on
                // a screen that is changing.
                EnterSubMode();
            }
        }

        // ===== SUBMODE INPUT =====

        private void HandleSubModeInput()
        {
            // A confirmation dialog, for example the one opened by Delete, takes over sub-menu
            // input until its container is inactive.
            if (IsConfirmModalOpen())
            {
                // Game is showing a YES/NO confirmation dialog — delegate fully
                HandleConfirmModal();
                return;
            }
            // Reset once the dialog is gone, so the next dialog is announced.
            _confirmModalAnnounced = false;

            // Rebuilt every frame, so buttons the game has hidden or shown since the last frame
            // are taken into account.
            var visible = GetVisibleButtonIds();
            if (visible.Count == 0) return;
            // If the current button has disappeared, for example Delete after moving to a track
            // that can't be deleted, the cursor falls back to the first visible button.
            if (!visible.Contains(_subModeIndex)) _subModeIndex = visible[0];

            if (InputHelper.NavUp)
            {
                // Moves to the previous visible id and wraps at the ends (see ShiftVisibleButton).
                _subModeIndex = ShiftVisibleButton(visible, -1);
                AnnounceCurrentButton();
            }
            else if (InputHelper.NavDown)
            {
                _subModeIndex = ShiftVisibleButton(visible, 1);
                AnnounceCurrentButton();
            }
            else if (InputHelper.Confirm)
            {
                // What the button does and whether the sub-menu stays open depends on the button
                // (see ExecuteCurrentButton).
                ExecuteCurrentButton();
            }
            else if (InputHelper.Secondary || InputHelper.Cancel)
            {
                // Both Secondary and Cancel close the sub-menu. Only Cancel sets the Escape flag
                // that is read elsewhere.
                ExitSubMode();
                // Escape exits sub-mode only — it must NOT also back out
                // of the level select scene in the same frame.
                if (InputHelper.Cancel) ConsumeEscapeForThisFrame = true;
            }
        }

        /// <summary>
        /// Starts on the first visible button and falls back to Play if none is visible. The
        /// announcement joins the "opened" text with that button's label and state.
        /// </summary>
        private void EnterSubMode()
        {
            _subModeActive = true;
            var visible = GetVisibleButtonIds();
            _subModeIndex = visible.Count > 0 ? visible[0] : BtnPlay;
            DebugLogger.LogState("LevelSelect sub-mode entered");
            ScreenReader.SayQueued(Loc.Get("levelselect_submenu_opened") + ", " + GetButtonAnnouncement(_subModeIndex));
        }

        private void ExitSubMode()
        {
            _subModeActive = false;
            DebugLogger.LogState("LevelSelect sub-mode exited");
            ScreenReader.SayQueued(Loc.Get("levelselect_submenu_closed"));
        }

        /// <summary>
        /// Tests activeSelf, the container's own flag, rather than activeInHierarchy.
        /// </summary>
        private bool IsConfirmModalOpen()
        {
            if (_modalConfirmContainerField == null || _controller == null) return false;
            var container = _modalConfirmContainerField.GetValue(_controller) as GameObject;
            return container != null && container.activeSelf;
        }

        /// <summary>
        /// Runs every frame while the dialog is open. It speaks the dialog text and first button
        /// when the dialog is new or its text has changed. Up/Down toggle between two positions,
        /// and Confirm or Cancel call the controller's own OK or Cancel methods.
        /// </summary>
        private void HandleConfirmModal()
        {
            string text = ReadConfirmModalText();
            if (!_confirmModalAnnounced || text != _lastModalText)
            {
                _confirmModalAnnounced = true;
                // The cursor starts on OK at index 0 because the OK label is the first distinct
                // button text found.
                _confirmModalIndex = 0;  // cursor is on OK/YES by default
                CacheConfirmButtonLabels();
                _lastModalText = text;
                if (!string.IsNullOrEmpty(text))
                    ScreenReader.SayQueued(text);
                AnnounceConfirmButton();
            }

            if (InputHelper.NavUp || InputHelper.NavDown)
            {
                // Flips the cursor: 0 becomes 1 and 1 becomes 0. Both Up and Down do the same
                // because there are only two buttons.
                _confirmModalIndex = 1 - _confirmModalIndex;
                AnnounceConfirmButton();
            }
            else if (InputHelper.Confirm)
            {
                // Native OK is index 0.
                if (_confirmModalIndex == 0)
                    InvokeMethod(_clickConfirmOK);
                else
                    InvokeMethod(_clickConfirmCancel);
                // Left true so this press doesn't replay the announcement. HandleSubModeInput
                // clears it once the container is inactive.
                _confirmModalAnnounced = true;
            }
            else if (InputHelper.Cancel)
            {
                // Cancel always maps to the native cancel, whichever button the cursor is on.
                InvokeMethod(_clickConfirmCancel);
                _confirmModalAnnounced = true;
            }
        }

        private void AnnounceConfirmButton()
        {
            string label = _confirmModalIndex == 0 ? _confirmOkLabel : _confirmCancelLabel;
            if (!string.IsNullOrEmpty(label))
                ScreenReader.SayQueued(label);
        }

        /// <summary>
        /// Takes labels from every Button under the container, including inactive ones. Empty and
        /// repeated texts are skipped. For example, texts "YES", "YES", "NO" give OK = "YES" and
        /// Cancel = "NO". Any exception leaves both labels null.
        /// </summary>
        private void CacheConfirmButtonLabels()
        {
            _confirmOkLabel = null;
            _confirmCancelLabel = null;
            try
            {
                var container = _modalConfirmContainerField?.GetValue(_controller) as GameObject;
                if (container == null) return;
                var buttons = container.GetComponentsInChildren<Button>(true);
                // Read the Text under each Button in order: the first distinct
                // label is OK, the second is Cancel.
                var labels = new List<string>();
                foreach (var btn in buttons)
                {
                    string label = GameTextReader.GetTextInChildren(btn.gameObject);
                    if (!string.IsNullOrEmpty(label) && !labels.Contains(label))
                        labels.Add(label);
                }
                if (labels.Count >= 2)
                {
                    _confirmOkLabel = labels[0];
                    _confirmCancelLabel = labels[1];
                }
            }
            catch { }
        }

        /// <summary>
        /// Read the visible confirmation modal content. Native translates the
        /// action key directly; do not translate the modal's body wording locally.
        /// </summary>
        private string ReadConfirmModalText()
        {
            var parts = new List<string>();
            // The controller's current modal action is read as text and picks the localization key
            // pair. Any value other than the two named cases uses the delete-track keys.
            string action = _currentModalActionField?.GetValue(_controller).ToString();
            string headKey;
            string bodyKey;
            switch (action)
            {
                case "delete_scores":
                    headKey = "popup_conf_delscores_head";
                    bodyKey = "popup_conf_delscores_body";
                    break;
                case "delete_last_track":
                    headKey = "popup_conf_lasttrack_head";
                    bodyKey = "popup_conf_lasttrack_body";
                    break;
                default:
                    headKey = "popup_conf_deltrack_head";
                    bodyKey = "popup_conf_deltrack_body";
                    break;
            }

            // Each part prefers the game's own translation of the key and falls back to the text
            // visible in the dialog.
            string head = ReadModalLocalizedText(headKey, _modalConfirmHeadField);
            string body = ReadModalLocalizedText(bodyKey, _modalConfirmDescField);
            if (!string.IsNullOrEmpty(head)) parts.Add(head);
            if (!string.IsNullOrEmpty(body)) parts.Add(body);

            // The file path appears only while its input field is active in the hierarchy.
            // Rich-text tags are stripped before it is spoken.
            var filePathInput = _modalConfirmFilePathField?.GetValue(_controller) as UnityEngine.UI.InputField;
            if (filePathInput != null && filePathInput.gameObject.activeInHierarchy)
            {
                string filePath = GameTextReader.StripRichText(filePathInput.text ?? string.Empty);
                if (!string.IsNullOrEmpty(filePath)) parts.Add(filePath);
            }

            // Returns an empty string when nothing was found. HandleConfirmModal then speaks only
            // the button label.
            return parts.Count > 0 ? string.Join("。", parts.ToArray()) : "";
        }

        /// <summary>
        /// Uses GameLoc with the controller to translate the key. If that yields nothing, it reads
        /// the given Text field on the controller.
        /// </summary>
        private string ReadModalLocalizedText(string gameKey, FieldInfo visibleTextField)
        {
            string localizedByGame = GameLoc.Get(_controller, gameKey);
            if (!string.IsNullOrEmpty(localizedByGame))
                return localizedByGame;
            return ReadTextField(visibleTextField);
        }

        /// <summary>
        /// Play, Random and Leaderboard close the sub-menu after calling the native method. The
        /// toggles and Sort stay open and re-announce the button, which reads the new state back
        /// from the game. Delete leaves the sub-menu open so the confirmation dialog takes over in
        /// HandleSubModeInput.
        /// </summary>
        private void ExecuteCurrentButton()
        {
            DebugLogger.LogInput("Enter", $"Sub-mode button {_subModeIndex}");
            switch (_subModeIndex)
            {
                case BtnPlay:
                    InvokeMethod(_clickPlay);
                    ExitSubMode();
                    break;
                case BtnRandom:
                    InvokeMethod(_clickRandomTrack);
                    ExitSubMode();
                    break;
                case BtnTurbo:
                    InvokeMethod(_toggleTurboMode);
                    AnnounceCurrentButton();
                    break;
                case BtnPractice:
                    InvokeMethod(_togglePracticeMode);
                    AnnounceCurrentButton();
                    break;
                case BtnFavorite:
                    InvokeMethod(_clickFavoriteButton);
                    AnnounceCurrentButton();
                    break;
                case BtnSort:
                    CycleSort();
                    AnnounceCurrentButton();
                    break;
                case BtnLeaderboard:
                    InvokeMethod(_clickLeaderboardsButton);
                    ExitSubMode();
                    break;
                case BtnCollections:
                    try
                    {
                        // Suppression is set before the window opens, giving Time.frameCount plus
                        // two frames during which IsCollectionOpenInputGuardActive is true. The
                        // sub-mode flag is cleared directly rather than through ExitSubMode, so no
                        // "closed" text is spoken. Exceptions are swallowed and leave the sub-menu
                        // as it was.
                        if (_controller.collection_chooser != null)
                        {
                            // Hold level-select input off for a couple of frames so the
                            // key that opened the chooser is not handled again here.
                            SuppressLevelSelectInputUntilFrame = Time.frameCount + 2;
                            _controller.collection_chooser.openCollectionsWindow();
                            _subModeActive = false;
                        }
                    }
                    catch { }
                    break;
                case BtnAutoPlay:
                    // Auto-play is a flag on GameplayHandler with no native button, so it is
                    // flipped here rather than through the controller.
                    GameplayHandler.AutoPlayEnabled = !GameplayHandler.AutoPlayEnabled;
                    AnnounceCurrentButton();
                    break;
                case BtnDelete:
                    InvokeMethod(_clickDeleteTrack);
                    // Cleared so that the dialog opened by the delete call is read in full on the
                    // next frame.
                    _confirmModalAnnounced = false;
                    break;
            }
        }

        /// <summary>
        /// Advances to the next mode in SortModes order and wraps. For example, "alpha" (index 2)
        /// calls clickSortLength, and "tag" (index 4) wraps to clickSortDefault. A null or unknown
        /// mode counts as index 0, so it moves to difficulty. GlobalVariables.sortmode is not
        /// written here; the label announced afterwards shows whatever the invoked method changed.
        /// </summary>
        private void CycleSort()
        {
            string current = GlobalVariables.sortmode ?? "default";
            int idx = Array.IndexOf(SortModes, current);
            if (idx < 0) idx = 0;
            int next = (idx + 1) % SortModes.Length;
            InvokeMethod(_sortMethods[next]);
        }

        /// <summary>
        /// Calls a parameterless method on the controller. A null method or controller is logged
        /// and skipped, and an exception from the call is logged with the method's name instead of
        /// being thrown.
        /// </summary>
        private void InvokeMethod(MethodInfo method)
        {
            if (method == null || _controller == null) { DebugLogger.Log(LogCategory.Handler, "LevelSelect", "InvokeMethod: null method or controller"); return; }
            try { method.Invoke(_controller, null); }
            catch (Exception e) { DebugLogger.Log(LogCategory.Handler, "LevelSelect", $"Failed to invoke {method.Name}: {e.Message}"); }
        }

        private void AnnounceCurrentButton()
        {
            ScreenReader.SayQueued(GetButtonAnnouncement(_subModeIndex));
        }

        // ===== BUTTON ANNOUNCEMENTS =====

        private string GetButtonAnnouncement(int index)
        {
            // Each label prefers the text shown on the game's button and falls back to a local
            // string. Toggle buttons append ": " and an on/off or percentage state. Unknown ids
            // give an empty string.
            switch (index)
            {
                case BtnPlay:       return ReadButtonLabel(_playbtnField) ?? Loc.Get("levelselect_play");
                case BtnRandom:     return ReadButtonLabel(_btnrandomField) ?? Loc.Get("levelselect_random");
                case BtnTurbo:
                {
                    string name = ReadButtonLabel(_btnturboField) ?? Loc.Get("levelselect_turbo");
                    string state = ToggleText(GlobalVariables.turbomode);
                    return name + ": " + state;
                }
                case BtnPractice:
                {
                    // Native game is 1.0 = PRACTICE (off), <1.0 = PRACTICE (xx%)
                    string name = ReadButtonLabel(_btnpracticeField) ?? Loc.Get("levelselect_practice");
                    // A value of 1 or more is spoken as off. Anything lower is spoken as a rounded
                    // percentage, for example 0.75 becomes "75%".
                    string state = GlobalVariables.practicemode >= 1f
                        ? ToggleText(false)
                        : Mathf.Round(GlobalVariables.practicemode * 100f).ToString() + "%";
                    return name + ": " + state;
                }
                case BtnFavorite:
                {
                    string name = ReadButtonLabel(_btnFavFullField) ?? Loc.Get("levelselect_favorite");
                    string state = ToggleText(IsFavorite());
                    return name + ": " + state;
                }
                case BtnSort:
                    // Prefers the game's sort label. Otherwise it formats the local sort text with
                    // the current mode's name.
                    return ReadSortLabel() ?? Loc.Get("levelselect_sort", GetSortName());
                case BtnLeaderboard: return ReadButtonLabel(_btnLeaderboardField) ?? Loc.Get("levelselect_leaderboard");
                case BtnCollections: return Loc.Get("levelselect_collections");
                case BtnAutoPlay:
                {
                    string s = ToggleText(GameplayHandler.AutoPlayEnabled);
                    return Loc.Get("levelselect_autoplay", s);
                }
                case BtnDelete:     return ReadButtonLabel(_btnDelFullField) ?? Loc.Get("levelselect_delete");
                default: return "";
            }
        }

        /// <summary>
        /// Read a button's displayed label from its GameObject's Text children.
        /// These labels localize at runtime, so reading keeps them in sync with
        /// the game's language rather than keeping a parallel hardcoded table.
        /// </summary>
        private string ReadButtonLabel(FieldInfo field)
        {
            // Returns null rather than an empty string, so the ?? fallbacks in
            // GetButtonAnnouncement apply when a button has no text.
            if (field == null || _controller == null) return null;
            var go = field.GetValue(_controller) as GameObject;
            if (go == null) return null;
            var label = GameTextReader.GetTextInChildren(go);
            return string.IsNullOrEmpty(label) ? null : label;
        }

        private string ReadSortLabel()
        {
            if (_sortlabelField == null || _controller == null) return null;
            // The sort label field holds a Text component, and its own GameObject is read rather
            // than its children.
            var text = _sortlabelField.GetValue(_controller) as Text;
            if (text == null) return null;
            var label = GameTextReader.GetText(text.gameObject);
            return string.IsNullOrEmpty(label) ? null : label;
        }

        private bool IsFavorite()
        {
            // Reads the favorite flag of the track at the current index. A missing list or an
            // index out of range gives false.
            var alltracks = _alltrackslistField?.GetValue(_controller) as List<SingleTrackData>;
            int songIndex = GetSongIndex();
            if (alltracks == null || songIndex < 0 || songIndex >= alltracks.Count) return false;
            return alltracks[songIndex].is_favorite;
        }

        private string GetSortName()
        {
            // Uses the same position lookup as CycleSort, with unknown modes treated as default.
            // Both the game key and the local key go to Loc.GameOrLocal.
            string mode = GlobalVariables.sortmode ?? "default";
            int idx = Array.IndexOf(SortModes, mode);
            if (idx < 0) idx = 0;
            return Loc.GameOrLocal(_controller, SortGameKeys[idx], SortLocKeys[idx]);
        }

        private string ToggleText(bool on)
        {
            // On/off wording comes from the same pair of lookups, one game key and one local key
            // for each state.
            return on ? Loc.GameOrLocal(_controller, "settings_toggle_on", "toggle_on")
                      : Loc.GameOrLocal(_controller, "settings_toggle_off", "toggle_off");
        }

        // ===== STATE HELPERS =====

        private bool IsGameBusy()
        {
            // Unboxes each flag as bool. Either one being true keeps the sub-menu from opening. A
            // missing field counts as not busy.
            if (_backClickedField != null && (bool)_backClickedField.GetValue(_controller)) return true;
            if (_randomizingField != null && (bool)_randomizingField.GetValue(_controller)) return true;
            return false;
        }

        private int GetSongIndex()
        {
            // Returns -1 when the field or controller is missing. Every caller checks the index
            // against the track list bounds before using it.
            if (_songindexField == null || _controller == null) return -1;
            return (int)_songindexField.GetValue(_controller);
        }

        /// <summary>Delete button shows only when the selected track is json_format (custom track).</summary>
        private bool DeleteVisible()
        {
            // Requires a valid index and the track's json_format flag. GetVisibleButtonIds also
            // requires the delete button itself to be visible.
            var alltracks = _alltrackslistField?.GetValue(_controller) as List<SingleTrackData>;
            int songIndex = GetSongIndex();
            if (alltracks == null || songIndex < 0 || songIndex >= alltracks.Count) return false;
            return alltracks[songIndex].json_format;
        }

        /// <summary>
        /// Build the current sub-mode button order, omitting buttons the game has
        /// hidden (leaderboards when inactive, delete when not deletable).
        /// NavUp/NavDown only ever land on a button the game actually shows.
        /// Mouse clicks reach the same native GameObjects, so the two stay in sync.
        /// </summary>
        private List<int> GetVisibleButtonIds()
        {
            // Ids are added in ascending order, so navigation follows the numbering. Leaderboard
            // uses the active-only test, and AutoPlay, which has no game object, is always listed.
            // Delete needs both the track check and the button check.
            var result = new List<int>();
            AddIfVisible(result, BtnPlay, _playbtnField);
            AddIfVisible(result, BtnRandom, _btnrandomField);
            AddIfVisible(result, BtnTurbo, _btnturboField);
            AddIfVisible(result, BtnPractice, _btnpracticeField);
            AddIfVisible(result, BtnFavorite, _btnFavFullField);
            AddIfVisible(result, BtnSort, _sortButtonField);
            if (IsFieldActive(_btnLeaderboardField)) result.Add(BtnLeaderboard); // native gates this with SetActive, not scale
            AddIfVisible(result, BtnCollections, _btnCollectionsFullField);
            result.Add(BtnAutoPlay);
            if (DeleteVisible() && IsFieldVisible(_btnDelFullField)) result.Add(BtnDelete);
            return result;
        }

        private void AddIfVisible(List<int> result, int id, FieldInfo field)
        {
            if (IsFieldVisible(field)) result.Add(id);
        }

        /// <summary>
        /// Check whether a controller field points to a visible game element.
        /// Checks both activeInHierarchy AND localScale — the game uses both methods
        /// to hide elements (SetActive for scene transitions, scale 0 for sub-menus).
        /// </summary>
        private bool IsFieldVisible(FieldInfo field)
        {
            try
            {
                var go = field?.GetValue(_controller) as GameObject;
                if (go == null || !go.activeInHierarchy) return false;
                // Treats an x scale of 0.01 or less as hidden, because the game can shrink
                // elements instead of deactivating them. Only x is checked. Any exception counts
                // as hidden.
                return go.transform.localScale.x > 0.01f;
            }
            catch { return false; }
        }

        /// <summary>
        /// Check only whether a controller field points to an active game element,
        /// for elements the game hides with SetActive rather than scale.
        /// </summary>
        private bool IsFieldActive(FieldInfo field)
        {
            try
            {
                // Unlike IsFieldVisible, scale is ignored. A missing field, missing object or
                // exception gives false.
                var go = field != null ? field.GetValue(_controller) as GameObject : null;
                return go != null && go.activeInHierarchy;
            }
            catch { return false; }
        }

        /// <summary>
        /// Static form of LeaderboardNativeVisible that takes any controller, so code without this
        /// instance can test whether the leaderboard is on screen. It is true when either the full
        /// window or the manager's own GameObject is active.
        /// </summary>
        public static bool IsLeaderboardInputGuardActive(LevelSelectController controller)
        {
            try
            {
                var board = controller != null ? controller.leaderboardmanager : null;
                return board != null &&
                    ((board.fullwindow != null && board.fullwindow.activeInHierarchy) || board.gameObject.activeInHierarchy);
            }
            catch { return false; }
        }

        /// <summary>
        /// Re-read on every access rather than cached. An exception while reading gives null, and
        /// the callers then return early.
        /// </summary>
        private LeaderboardManager Board
        {
            get
            {
                try { return _controller != null ? _controller.leaderboardmanager : null; }
                catch { return null; }
            }
        }

        private bool LeaderboardNativeVisible(LeaderboardManager board)
        {
            try
            {
                return board != null && ((board.fullwindow != null && board.fullwindow.activeInHierarchy) || board.gameObject.activeInHierarchy);
            }
            catch { return false; }
        }

        private bool LeaderboardOwnsInput()
        {
            // Stays true while closing, so Cancel and other keys pressed during the close remain
            // with HandleLeaderboard.
            return _leaderboardClosing || LeaderboardNativeVisible(Board);
        }

        private bool LeaderboardHelpOpen()
        {
            try { return Board != null && Board.helppanel != null && Board.helppanel.activeInHierarchy; }
            catch { return false; }
        }

        private bool LeaderboardHelpOwnsInput()
        {
            return _leaderboardHelpClosing || LeaderboardHelpOpen();
        }

        /// <summary>
        /// Looks up the ready flag lazily. If the field doesn't exist, the board counts as ready,
        /// so Confirm and Cancel still work. An exception while reading counts as not ready.
        /// </summary>
        private bool LeaderboardReady(LeaderboardManager board)
        {
            try
            {
                if (_leaderboardReadyField == null)
                    _leaderboardReadyField = typeof(LeaderboardManager).GetField("readytoclick", BindingFlags.Instance | BindingFlags.NonPublic);
                return _leaderboardReadyField == null || (bool)_leaderboardReadyField.GetValue(board);
            }
            catch { return false; }
        }

        /// <summary>
        /// A missing field means unlocked. An exception means locked, which blocks tab changes on
        /// Confirm.
        /// </summary>
        private bool LeaderboardTabsLocked(LeaderboardManager board)
        {
            try
            {
                if (_leaderboardTabsLockedField == null)
                    _leaderboardTabsLockedField = typeof(LeaderboardManager).GetField("tabs_locked", BindingFlags.Instance | BindingFlags.NonPublic);
                return _leaderboardTabsLockedField != null && (bool)_leaderboardTabsLockedField.GetValue(board);
            }
            catch { return true; }
        }

        /// <summary>
        /// Values outside 0–2 are treated as tab 0. For example, an activetab of 5 returns 0, as do
        /// a missing field and an exception.
        /// </summary>
        private int ActiveLeaderboardTab(LeaderboardManager board)
        {
            try
            {
                if (_leaderboardActiveTabField == null)
                    _leaderboardActiveTabField = typeof(LeaderboardManager).GetField("activetab", BindingFlags.Instance | BindingFlags.NonPublic);
                int value = _leaderboardActiveTabField != null ? (int)_leaderboardActiveTabField.GetValue(board) : 0;
                return value >= 0 && value < 3 ? value : 0;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Reads the help panel's non-button text once, and again on any arrow key. Confirm or
        /// Cancel close it only when EscapeGuard.Consume returns true. After closing, input stays
        /// here until the panel is inactive, and then both help flags reset.
        /// </summary>
        private void HandleLeaderboardHelp()
        {
            var board = Board;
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
                string text = GameTextReader.GetVisibleNonButtonText(board.helppanel);
                if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
            }
            if (InputHelper.NavUp || InputHelper.NavDown || InputHelper.NavLeft || InputHelper.NavRight)
            {
                string text = GameTextReader.GetVisibleNonButtonText(board.helppanel);
                if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
                return;
            }
            // Consume is evaluated only after Confirm or Cancel is seen, because of the &&
            // short-circuit.
            if ((InputHelper.Confirm || InputHelper.Cancel) && EscapeGuard.Consume())
            {
                board.closeHelp();
                _leaderboardHelpClosing = true;
            }
        }

        private void HandleLeaderboard()
        {
            var board = Board;
            if (board == null) return;
            // A window that reports window_open false while still visible is treated as closing.
            // Once nothing is visible, all leaderboard and help flags reset, so the next opening
            // announces again.
            if (_leaderboardClosing || !board.window_open)
            {
                if (!LeaderboardNativeVisible(board))
                {
                    _leaderboardClosing = false;
                    _leaderboardAnnounced = false;
                    _leaderboardHelpAnnounced = false;
                }
                else _leaderboardClosing = true;
                return;
            }
            // On first sight the board's track title, the active tab and the first row are queued,
            // in that order.
            if (!_leaderboardAnnounced)
            {
                _leaderboardAnnounced = true;
                _leaderboardRowIndex = 0;
                _leaderboardTabIndex = ActiveLeaderboardTab(board);
                string title = board.txt_trackname != null ? GameTextReader.GetText(board.txt_trackname.gameObject) : null;
                if (!string.IsNullOrEmpty(title)) ScreenReader.SayQueued(title);
                AnnounceLeaderboardTab(board);
                AnnounceLeaderboardRow(board);
            }
            if (InputHelper.NavLeft || InputHelper.NavRight)
            {
                int count = board.tabs != null ? board.tabs.Length : 0;
                if (count > 0)
                {
                    // Adding count minus 1 steps back without going negative. For example, with 3
                    // tabs and index 0, Left gives (0 + 2) % 3 = 2, and Right from 2 gives 0.
                    _leaderboardTabIndex = (_leaderboardTabIndex + (InputHelper.NavRight ? 1 : count - 1)) % count;
                    AnnounceLeaderboardTab(board);
                }
            }
            else if (InputHelper.NavUp || InputHelper.NavDown)
            {
                var rows = GetLeaderboardRows(board);
                if (rows.Count > 0)
                {
                    // Rows wrap the same way as tabs. If no rows are active, the loading or error
                    // status is spoken instead.
                    _leaderboardRowIndex = (_leaderboardRowIndex + (InputHelper.NavDown ? 1 : rows.Count - 1)) % rows.Count;
                    AnnounceLeaderboardRow(board);
                }
                else AnnounceLeaderboardStatus(board);
            }
            else if (InputHelper.Confirm)
            {
                // Only switch tabs when the board is ready, tabs are not locked,
                // and the chosen tab is not already active.
                if (LeaderboardReady(board) && !LeaderboardTabsLocked(board) &&
                    _leaderboardTabIndex != ActiveLeaderboardTab(board))
                    board.clickTab(_leaderboardTabIndex);
            }
            else if (InputHelper.Secondary) board.clickHelp();
            else if (InputHelper.Cancel && LeaderboardReady(board) && EscapeGuard.Consume())
            {
                // The closing flag keeps this handler in charge until the window is gone, so the
                // same Cancel isn't seen by level select.
                board.closeWindow();
                _leaderboardClosing = true;
            }
        }

        private void AnnounceLeaderboardTab(LeaderboardManager board)
        {
            try
            {
                // Only the upper bound is checked. The tab's label comes from the texts of its
                // children, and any exception is swallowed.
                string tab = board.tabs != null && _leaderboardTabIndex < board.tabs.Length ? GameTextReader.GetTextInChildren(board.tabs[_leaderboardTabIndex]) : null;
                if (!string.IsNullOrEmpty(tab)) ScreenReader.SayQueued(tab);
            }
            catch { }
        }

        private void AnnounceLeaderboardRow(LeaderboardManager board)
        {
            var rows = GetLeaderboardRows(board);
            if (rows.Count == 0) { AnnounceLeaderboardStatus(board); return; }
            // Clamped because the row count can shrink, for example after a tab switch, leaving
            // the stored index past the end.
            _leaderboardRowIndex = Mathf.Clamp(_leaderboardRowIndex, 0, rows.Count - 1);
            string text = GameTextReader.GetVisibleNonButtonText(rows[_leaderboardRowIndex]);
            if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
        }

        private void AnnounceLeaderboardStatus(LeaderboardManager board)
        {
            // The spinner takes priority over errors. Otherwise the first active error object is
            // read and the loop stops there. If neither is shown, nothing is spoken.
            if (board.loadingspinner != null && board.loadingspinner.activeInHierarchy)
            {
                ScreenReader.SayQueued(Loc.Get("leaderboard_loading"));
                return;
            }
            if (board.errors == null) return;
            foreach (var err in board.errors)
            {
                if (err == null || !err.activeInHierarchy) continue;
                string text = GameTextReader.GetVisibleNonButtonText(err);
                if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
                break;
            }
        }

        /// <summary>
        /// Returns only the active entries of the board's scores array, in array order. A missing
        /// field or an exception gives an empty list.
        /// </summary>
        private List<GameObject> GetLeaderboardRows(LeaderboardManager board)
        {
            var rows = new List<GameObject>();
            try
            {
                if (_leaderboardScoresField == null)
                    _leaderboardScoresField = typeof(LeaderboardManager).GetField("scores", BindingFlags.Instance | BindingFlags.NonPublic);
                var values = _leaderboardScoresField != null ? _leaderboardScoresField.GetValue(board) as GameObject[] : null;
                if (values != null) foreach (var value in values) if (value != null && value.activeInHierarchy) rows.Add(value);
            }
            catch { }
            return rows;
        }

        private int ShiftVisibleButton(List<int> visible, int direction)
        {
            int idx = visible.IndexOf(_subModeIndex);
            if (idx < 0) return visible[0];
            // Adding the count keeps the index non-negative. For example, with visible ids
            // [0,1,2,3,4,5,7,8] and the cursor on 0, Up gives (0 − 1 + 8) % 8 = 7, which is id 8.
            int next = (idx + direction + visible.Count) % visible.Count;
            return visible[next];
        }

        /// <summary>Native first-run popup, closed through the game's own hide method.
        /// Read the native text so localization changes with the game.</summary>
        private bool FirstTimePopupOpen()
        {
            try
            {
                // A missing field, a null object or an exception all count as closed.
                var popup = _firstTimePopupField != null ? _firstTimePopupField.GetValue(_controller) as GameObject : null;
                return popup != null && popup.activeInHierarchy;
            }
            catch { return false; }
        }

        /// <summary>
        /// The popup's non-button text is spoken on first sight and again on Up/Down. Confirm or
        /// Cancel hide the popup through the controller's method only when EscapeGuard.Consume
        /// agrees.
        /// </summary>
        private void HandleFirstTimePopup()
        {
            if (!_firstTimePopupAnnounced)
            {
                _firstTimePopupAnnounced = true;
                string text = GameTextReader.GetVisibleNonButtonText(_firstTimePopupField.GetValue(_controller) as GameObject);
                if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
            }
            if ((InputHelper.Confirm || InputHelper.Cancel) && EscapeGuard.Consume())
                InvokeMethod(_hideFirstTimePopup);
            else if (InputHelper.NavUp || InputHelper.NavDown)
            {
                string text = GameTextReader.GetVisibleNonButtonText(_firstTimePopupField.GetValue(_controller) as GameObject);
                if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
            }
        }

        /// <summary>Native collections chooser with collection name, description,
        /// and meta labels.</summary>
        private bool CollectionChooserOpen()
        {
            try
            {
                // Only the open window state counts. Every other state of the chooser, and any
                // exception, returns false.
                return _controller.collection_chooser != null && _controller.collection_chooser.window_state == CollectionChooser.window_states.open;
            }
            catch { return false; }
        }

        /// <summary>
        /// Reads no keys itself. It speaks only when the composed name, description and meta text
        /// differs from what was spoken last, such as when the shown collection changes.
        /// </summary>
        private void HandleCollectionChooser()
        {
            string text = ReadCurrentCollectionText();
            if (!string.IsNullOrEmpty(text) && text != _lastCollectionAnnouncement)
            {
                _lastCollectionAnnouncement = text;
                ScreenReader.SayQueued(text);
            }
        }

        private string ReadCurrentCollectionText()
        {
            try
            {
                string name = ReadTextFromCollectionField(_collectionNameField);
                string desc = ReadTextFromCollectionField(_collectionDescField);
                string meta = ReadTextFromCollectionField(_collectionMetaField);
                var parts = new List<string>();
                if (!string.IsNullOrEmpty(name)) parts.Add(name);
                if (!string.IsNullOrEmpty(desc)) parts.Add(desc);
                if (!string.IsNullOrEmpty(meta)) parts.Add(meta);
                // Joins the name, description and meta parts with ". ". The result is null when
                // none of them has text, so nothing is spoken.
                return parts.Count > 0 ? string.Join(". ", parts.ToArray()) : null;
            }
            catch { return null; }
        }

        private string ReadTextFromCollectionField(FieldInfo field)
        {
            try
            {
                // Reads the Text from the chooser instance and only while its GameObject is active
                // in the hierarchy. Hidden parts are left out.
                var text = field != null && _controller.collection_chooser != null ? field.GetValue(_controller.collection_chooser) as Text : null;
                return text != null && text.gameObject.activeInHierarchy ? GameTextReader.GetText(text.gameObject) : null;
            }
            catch { return null; }
        }

        // ===== SONG ANNOUNCEMENT =====

        private void AnnounceSong()
        {
            // Requires a valid track index. The title, composer, genre, year, tempo, duration and
            // description come from the visible Text fields, and empty ones are skipped.
            // Difficulty, grade and best score come from the track data. Everything is joined with
            // ", ".
            var alltracks = _alltrackslistField?.GetValue(_controller) as List<SingleTrackData>;
            int songIndex = GetSongIndex();
            if (alltracks == null || songIndex < 0 || songIndex >= alltracks.Count) return;

            string title = ReadTextField(_longsongtitleField);
            string composer = ReadTextField(_songcomposerField);
            string genre = ReadTextField(_songgenreField);
            string year = ReadTextField(_songyearField);
            string tempo = ReadTextField(_songtempoField);
            string duration = ReadTextField(_songdurationField);
            string desc = ReadTextField(_songdesctextField);

            var parts = new List<string>();
            if (!string.IsNullOrEmpty(title)) parts.Add(title);
            if (!string.IsNullOrEmpty(composer)) parts.Add(composer);
            if (!string.IsNullOrEmpty(genre)) parts.Add(genre);
            if (!string.IsNullOrEmpty(year)) parts.Add(year);
            if (!string.IsNullOrEmpty(tempo)) parts.Add(tempo);
            if (!string.IsNullOrEmpty(duration)) parts.Add(duration);
            if (!string.IsNullOrEmpty(desc)) parts.Add(desc);

            var track = alltracks[songIndex];
            // Difficulty is always included once the index is valid, even when every Text field is
            // empty.
            parts.Add(Loc.Get("levelselect_difficulty", track.difficulty));

            string grade = GetLetterGrade(track);
            if (!string.IsNullOrEmpty(grade)) parts.Add(grade);

            string score = GetBestScore(track);
            if (score != null) parts.Add(score);

            ScreenReader.SayQueued(string.Join(", ", parts.ToArray()));
        }

        private string ReadTextField(FieldInfo field)
        {
            if (field == null || _controller == null) return null;
            // The field must hold a Text component. Anything else yields null, as does empty text.
            var text = field.GetValue(_controller) as Text;
            if (text == null) return null;
            var s = GameTextReader.GetText(text.gameObject);
            return string.IsNullOrEmpty(s) ? null : s;
        }

        private string GetLetterGrade(SingleTrackData track)
        {
            if (track.user_scores == null) return null;
            string grade = track.user_scores.letter_grade;
            // A grade of "-" is skipped in the same way as an empty one, so only a real grade is
            // spoken.
            if (string.IsNullOrEmpty(grade) || grade == "-") return null;
            return grade;
        }

        private string GetBestScore(SingleTrackData track)
        {
            if (track.user_scores == null)
                return Loc.Get("levelselect_noscore");
            var scores = track.user_scores.scores;
            if (scores == null || scores.Length == 0)
                return Loc.Get("levelselect_noscore");
            // Takes the largest entry. A best of 0 or less is spoken as no score, and "n0" groups
            // thousands using the current culture, for example 123456 becomes "123,456" under
            // en-US formatting.
            int best = 0;
            for (int i = 0; i < scores.Length; i++)
            {
                if (scores[i] > best) best = scores[i];
            }
            return best > 0 ? best.ToString("n0") : Loc.Get("levelselect_noscore");
        }

        /// <summary>
        /// Clears per-scene state, including the static sub-mode flag and the suppression frame.
        /// Because _controller is null and _reflectionCached is false, the next Update searches for
        /// the controller again and redoes the lookups.
        /// </summary>
        public void Reset()
        {
            _announced = false;
            _lastSongIndex = -1;
            _controller = null;
            _subModeActive = false;
            SuppressLevelSelectInputUntilFrame = 0;
            _subModeIndex = BtnPlay;
            _reflectionCached = false;
            _confirmModalAnnounced = false;
            _lastModalText = null;
            _confirmModalIndex = 0;
            _firstTimePopupAnnounced = false;
            _lastCollectionAnnouncement = null;
            _leaderboardAnnounced = false;
            _leaderboardClosing = false;
            _leaderboardHelpClosing = false;
            _leaderboardHelpAnnounced = false;
            _leaderboardRowIndex = _leaderboardTabIndex = 0;
        }
    }
}
