/*
 * Gives screen-reader and keyboard access to the card collection scene. Each Update finds the
 * CardSceneController and picks whichever overlay is active. It sends navigation keys to that
 * overlay's handler, which speaks the overlay's focusable parts and calls the controller's own
 * click methods. Overlays are checked in a fixed priority: confirm dialog, multi-purchase, sack,
 * pack opening, flippy cards, card detail, chest, then demon. The first match takes the frame.
 * Only when none is open are the per-overlay flags cleared and the main list of Back, Buy Pack, an
 * optional Demon entry and 50 cards navigated. Text comes from the scene's UI Text components,
 * from the controller's localizers (partly reached through reflection), or from Loc fallbacks.
 * Reset drops the cached state so the next Update finds the controller again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// Every field below persists across Update calls. The various announced flags make each entry
    /// announcement fire once per overlay visit. They are cleared either by the handler that closes
    /// its overlay or by Update when no overlay is open.
    /// </summary>
    public class CardSceneHandler
    {
        /// <summary>
        /// Kinds of entries in the main list. Activate and AnnounceCurrent switch on this to choose
        /// the controller call and the spoken text.
        /// </summary>
        private enum ItemKind { Back, BuyPack, Demon, Card }
        /// <summary>
        /// One main-list entry. CardIndex is used only for Card entries; it is the zero-based index
        /// passed to clickCard and to the card localizer lookups.
        /// </summary>
        private struct Item
        {
            public ItemKind Kind;
            public int CardIndex;
        }
        /// <summary>
        /// Set once the collection title, counters and first focus have been queued. Only Reset
        /// clears it, so this opening announcement happens once per scene visit.
        /// </summary>
        private bool _announced;
        private bool _confirmAnnounced;
        /// <summary>
        /// Position within the list of visible confirmation buttons, not within the controller's
        /// confirmationbuttons array.
        /// </summary>
        private int _confirmIndex;
        private bool _multiAnnounced;
        /// <summary>
        /// Last spoken purchase quantity. Plus and minus speak the count only when the displayed
        /// text differs from this value.
        /// </summary>
        private string _lastMultiPurchaseCount = "";
        private bool _flippyAnnounced;
        private bool _openingAnnounced;
        private bool _sackAnnounced;
        private bool _demonAnnounced;
        private bool _demonButtonsAnnounced;
        /// <summary>
        /// Either 0 or 1: which of the two demon dialog buttons has focus when both are shown.
        /// </summary>
        private int _demonButtonIndex;
        private bool _chestAnnounced;
        private bool _chestPrizeAnnounced;
        private bool _cardDetailAnnounced;
        /// <summary>
        /// Index into _cardDetailActions. That list is rebuilt every frame, so this index is
        /// checked against its length after each rebuild.
        /// </summary>
        private int _cardDetailActionIndex;
        /// <summary>
        /// Actions offered while a card is zoomed. Knock and Engoldenate are present only while
        /// their buttons are showing.
        /// </summary>
        private enum CardDetailAction
        {
            Close,
            Turd,
            Buy,
            Knock,
            Engoldenate
        }

        private readonly List<CardDetailAction> _cardDetailActions = new List<CardDetailAction>();

        /// <summary>
        /// Focused slot in the multi-purchase dialog. It runs 0 to 4, or 0 to 5 when the
        /// fast-purchase button is shown; GetMultiActionLabel defines what each slot means.
        /// </summary>
        private int _multiIndex;
        /// <summary>
        /// _lastDemonText is the last demon line actually spoken. _lastRawDemonText is the last
        /// text seen and _lastDemonChangeTime is when it last changed; together they delay speech
        /// until the text settles.
        /// </summary>
        private string _lastDemonText = "";
        private string _lastRawDemonText = "";
        private float _lastDemonChangeTime;
        /// <summary>
        /// Focus among the four opened cards (0 to 3). In the opening view the value 4 stands for
        /// the Continue button.
        /// </summary>
        private int _flippyIndex;
        /// <summary>
        /// One flag per opened card. _flippedCards records that the card's front is showing, and
        /// _flipAnnounced that its face was spoken this round. ResetFlippyRound clears both.
        /// </summary>
        private readonly bool[] _flippedCards = new bool[4];
        private readonly bool[] _flipAnnounced = new bool[4];
        /// <summary>
        /// Set to -1 so the first DemonAskChanged check differs from any requested card index in
        /// the range 0 to 49.
        /// </summary>
        private int _lastDemonAsk0 = -1, _lastDemonAsk1 = -1, _lastDemonAsk2 = -1;
        private CardSceneController _controller;
        /// <summary>
        /// Main list: Back, Buy Pack, Demon while its button is active, then 50 cards. It therefore
        /// always holds at least 52 entries once built, so the modulo navigation in Update never
        /// divides by zero.
        /// </summary>
        private readonly List<Item> _items = new List<Item>();
        private int _index;
        /// <summary>
        /// Reflection handles for the nonpublic canclick and clickcount fields of ChestOpening.
        /// They are looked up on first use and cleared by Reset.
        /// </summary>
        private FieldInfo _chestCanclickField;
        private FieldInfo _chestCountField;
        /// <summary>
        /// Together with _lastDemonButtonVisible this decides when BuildItems runs: on the first
        /// Update, then whenever the demon button appears or disappears.
        /// </summary>
        private bool _itemsBuilt;
        private bool _lastDemonButtonVisible;
        /// <summary>
        /// Cached Text object named txt_buysack, found by scanning the active scene. Once found it
        /// is not searched for again until Reset.
        /// </summary>
        private UnityEngine.UI.Text _buyPackCaption;
        /// <summary>
        /// Screen state from the previous Update. It starts at -1, so entering state 4 is detected
        /// even on the very first frame.
        /// </summary>
        private int _lastScreenState = -1;

        /// <summary>
        /// Meant to be called every frame. For example, while the confirm canvas is active,
        /// HandleConfirm runs and the method returns before any other overlay or the main list sees
        /// input, even if the multi-purchase canvas is also active.
        /// </summary>
        public void Update()
        {
            if (_controller == null)
            {
                // FindObjectOfType searches the whole scene, so its result is cached. Until a
                // controller exists, every call returns here and does nothing.
                _controller = UnityEngine.Object.FindObjectOfType<CardSceneController>();
                if (_controller == null) return;
            }

            // Entering screenstate 4 means a new set of four cards. Flip tracking from any earlier
            // pack is dropped before the sync below runs.
            if (_controller.screenstate == 4 && _lastScreenState != 4)
                ResetFlippyRound();
            _lastScreenState = _controller.screenstate;

            // Rebuilding when the demon button's visibility changes inserts or removes the Demon
            // entry, which shifts every card entry by one. _index is only reset to 0 if it now
            // falls past the end.
            bool demonVisible = _controller.demonbutton != null && _controller.demonbutton.activeSelf;
            if (!_itemsBuilt || demonVisible != _lastDemonButtonVisible)
            {
                _itemsBuilt = true;
                _lastDemonButtonVisible = demonVisible;
                BuildItems();
                if (_index >= _items.Count) _index = 0;
            }

            // Entry announcement, queued in this order: title, the toot and turd counters joined
            // into one utterance, the affordable pack count, then the focused item without
            // interrupting.
            if (!_announced)
            {
                _announced = true;
                ScreenReader.SayQueued(GetCollectionTitle());
                string toot = SafeText(_controller.tootcounter);
                string turd = SafeText(_controller.turdcounter);
                List<string> counters = new List<string>();
                if (!string.IsNullOrEmpty(toot)) counters.Add(toot);
                if (!string.IsNullOrEmpty(turd)) counters.Add(turd);
                if (counters.Count > 0) ScreenReader.SayQueued(string.Join(". ", counters.ToArray()));
                string affordablePacks = GetAffordablePackCountText();
                if (!string.IsNullOrEmpty(affordablePacks)) ScreenReader.SayQueued(affordablePacks);
                AnnounceCurrent(false);
            }

            if (ConfirmOpen())
            {
                HandleConfirm();
                return;
            }

            if (MultiPurchaseOpen())
            {
                HandleMultiPurchase();
                return;
            }

            if (SackOpen())
            {
                HandleSack();
                return;
            }

            // Covers a second pack opened while already in state 4. Once all four cards were
            // flipped and the game shows all four backs again, tracking restarts even though the
            // state never changed.
            if (FlippyCardsOpen() && AllFlippyCardsFlipped() && NativeCardsAreReset())
                ResetFlippyRound();
            // Runs before the opening and flippy handlers, and even when neither is open. Any card
            // whose front appears, whether flipped by mouse or by the game, is marked and its face
            // spoken once.
            SyncNativeFlippedCardsAndAnnounce();

            if (OpeningCards())
            {
                HandleOpening();
                return;
            }

            if (FlippyCardsOpen())
            {
                HandleFlippyCards();
                return;
            }

            if (CardDetailOpen())
            {
                HandleCardDetail();
                return;
            }

            if (ChestOpen())
            {
                HandleChest();
                return;
            }

            if (DemonOpen())
            {
                HandleDemon();
                return;
            }

            // Reached only when no overlay is open. Clearing these flags makes each overlay
            // announce itself afresh on its next visit, and card focus returns to the first card.
            _confirmAnnounced = false;
            _multiAnnounced = false;
            _flippyAnnounced = false;
            _flippyIndex = 0;
            _cardDetailAnnounced = false;
            _openingAnnounced = false;
            _sackAnnounced = false;
            _demonAnnounced = false;
            _demonButtonsAnnounced = false;
            _chestAnnounced = false;
            _chestPrizeAnnounced = false;
            _lastDemonText = "";
            // Main list input is taken only in screenstate 1. In any other state the frame ends
            // once the flags are cleared.
            if (_controller.screenstate != 1) return;

            if (InputHelper.NavDown || InputHelper.NavRight)
            {
                // Wraps around: from the last card at Count-1, focus moves back to Back at index
                // 0.
                _index = (_index + 1) % _items.Count;
                AnnounceCurrent();
            }
            else if (InputHelper.NavUp || InputHelper.NavLeft)
            {
                // Adding Count before subtracting keeps the result non-negative. With 52 items,
                // index 0 moves to 51.
                _index = (_index + _items.Count - 1) % _items.Count;
                AnnounceCurrent();
            }
            else if (InputHelper.Confirm)
            {
                Activate(_items[_index]);
            }
            else if (InputHelper.Cancel && EscapeGuard.Consume())
            {
                // Cancel acts only when EscapeGuard.Consume() returns true, and then leaves
                // through the game's own back handler.
                _controller.clickBack();
            }
        }

        /// <summary>
        /// Order matters for navigation and for AnnounceCurrent. Back is always 0 and Buy Pack 1;
        /// Demon takes index 2 only when demonbutton is active. Cards 0 to 49 follow, so card
        /// entries start at index 2 or 3.
        /// </summary>
        private void BuildItems()
        {
            _items.Clear();
            _items.Add(new Item { Kind = ItemKind.Back });
            _items.Add(new Item { Kind = ItemKind.BuyPack });
            if (_controller.demonbutton != null && _controller.demonbutton.activeSelf)
                _items.Add(new Item { Kind = ItemKind.Demon });
            for (int i = 0; i < 50; i++)
                _items.Add(new Item { Kind = ItemKind.Card, CardIndex = i });
        }

        /// <summary>
        /// Each kind maps to one controller click method. The controller then changes the scene
        /// state, which Update picks up on later frames.
        /// </summary>
        private void Activate(Item item)
        {
            switch (item.Kind)
            {
                case ItemKind.Back: _controller.clickBack(); break;
                case ItemKind.BuyPack: _controller.buyPack(); break;
                case ItemKind.Demon: _controller.clickSummonDemon(); break;
                case ItemKind.Card: _controller.clickCard(item.CardIndex); break;
            }
        }

        /// <summary>
        /// Cards are spoken with a one-based number, their name and their ownership text, so
        /// CardIndex 4 is announced as number 5. The entry announcement in Update passes false for
        /// interrupt; navigation uses the default.
        /// </summary>
        private void AnnounceCurrent(bool interrupt = true)
        {
            Item item = _items[_index];
            switch (item.Kind)
            {
                case ItemKind.Back: SayOrQueue(interrupt, Loc.Get("cards_back")); break;
                case ItemKind.BuyPack:
                    SayOrQueue(interrupt, GetBuyPackText());
                    break;
                case ItemKind.Demon: SayOrQueue(interrupt, Loc.Get("cards_demon")); break;
                case ItemKind.Card:
                    string name = GetCardName(item.CardIndex);
                    SayOrQueue(interrupt, Loc.Get("cards_card_named", item.CardIndex + 1, name, GetOwnershipText(item.CardIndex)));
                    break;
            }
        }

        private void SayOrQueue(bool interrupt, string text)
        {
            ScreenReader.SayQueued(text);
        }

        /// <summary>
        /// Prefers the live caption of the buy button. Falls back to the localized cards_buypack
        /// text when that caption is missing, inactive or empty.
        /// </summary>
        private string GetBuyPackText()
        {
            string current = ReadBuyPackCaption();
            if (!string.IsNullOrEmpty(current)) return current;
            return Loc.Get("cards_buypack");
        }

        /// <summary>
        /// Uses the game's own localized heading when the controller's localizer yields a usable
        /// string; otherwise uses the cards_opened text from Loc.
        /// </summary>
        private string GetCollectionTitle()
        {
            return GetControllerText("cardcollection_cardcollection") ?? Loc.Get("cards_opened");
        }

        /// <summary>
        /// Searches the children of every root object, inactive ones included, for a Text named
        /// txt_buysack. It stops at the first root that contains one. The caption is read only
        /// while active in the hierarchy, trying GetText first and GetRenderedText only if that
        /// returns null. Any exception gives null, which sends GetBuyPackText to its fallback.
        /// </summary>
        private string ReadBuyPackCaption()
        {
            try
            {
                if (_buyPackCaption == null)
                {
                    UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
                    if (scene.IsValid() && scene.isLoaded)
                    {
                        GameObject[] roots = scene.GetRootGameObjects();
                        for (int r = 0; r < roots.Length && _buyPackCaption == null; r++)
                        {
                            Text[] texts = roots[r].GetComponentsInChildren<Text>(true);
                            for (int i = 0; i < texts.Length; i++)
                            {
                                Text t = texts[i];
                                if (t != null && t.gameObject.name == "txt_buysack")
                                {
                                    _buyPackCaption = t;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (_buyPackCaption != null && _buyPackCaption.gameObject.activeInHierarchy)
                    return GameTextReader.GetText(_buyPackCaption.gameObject) ?? GameTextReader.GetRenderedText(_buyPackCaption.gameObject);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Reads the controller's nonpublic stringLocalizer by reflection on every call. A result
        /// counts only if it is non-empty, differs from the key, does not start with Oops and does
        /// not contain missing. Anything else returns null so callers can fall back with ??.
        /// </summary>
        private string GetControllerText(string key)
        {
            try
            {
                FieldInfo field = typeof(CardSceneController).GetField("stringLocalizer", BindingFlags.Instance | BindingFlags.NonPublic);
                StringLocalizer localizer = field != null ? field.GetValue(_controller) as StringLocalizer : null;
                if (localizer == null) return null;
                string text = localizer.getLocalizedText(key);
                if (!string.IsNullOrEmpty(text) && text != key && !text.StartsWith("Oops") && !text.Contains("missing"))
                    return GameTextReader.StripRichText(text);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns the text of the num_sacks_afford label. Gives null when the label is absent or
        /// reading it throws, and Update then skips this announcement.
        /// </summary>
        private string GetAffordablePackCountText()
        {
            try
            {
                if (_controller != null && _controller.num_sacks_afford != null)
                    return GameTextReader.GetText(_controller.num_sacks_afford.gameObject);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// True only when the saved status for the index is positive. A missing save, an index
        /// outside the saved array or an exception all give false.
        /// </summary>
        private bool IsOwned(int cardIndex)
        {
            try
            {
                if (GlobalVariables.localsave != null && GlobalVariables.localsave.cardcollectionstatus != null
                    && cardIndex >= 0 && cardIndex < GlobalVariables.localsave.cardcollectionstatus.Length)
                    return GlobalVariables.localsave.cardcollectionstatus[cardIndex] > 0;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Raw saved status for a card, or 0 when the save or its array is missing or the index is
        /// out of range. GetOwnershipText and CanNativeSecretKnock give the value its meaning.
        /// </summary>
        private int GetCardStatus(int cardIndex)
        {
            try
            {
                if (GlobalVariables.localsave != null && GlobalVariables.localsave.cardcollectionstatus != null
                    && cardIndex >= 0 && cardIndex < GlobalVariables.localsave.cardcollectionstatus.Length)
                    return GlobalVariables.localsave.cardcollectionstatus[cardIndex];
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// A positive status is spoken as an owned count, so status 3 gives a count of 3. A status
        /// of -1 is spoken as previously owned, and 0 or any other negative value as locked.
        /// </summary>
        private string GetOwnershipText(int cardIndex)
        {
            int status = GetCardStatus(cardIndex);
            if (status > 0)
                return Loc.Get("cards_owned_count", status);
            if (status == -1)
                return Loc.Get("cards_previously_owned");
            return Loc.Get("cards_locked");
        }

        private string GetCardName(int cardIndex)
        {
            return GetCardLocalized(cardIndex, "name_");
        }

        private string GetCardDesc(int cardIndex)
        {
            return GetCardLocalized(cardIndex, "description_");
        }

        private string GetCardDate(int cardIndex)
        {
            return GetCardLocalized(cardIndex, "date_");
        }

        /// <summary>
        /// Builds a one-based key from the prefix, so card index 0 with prefix name_ looks up
        /// name_1. An unusable or failed lookup gives an empty string, never null.
        /// </summary>
        private string GetCardLocalized(int cardIndex, string prefix)
        {
            try
            {
                if (_controller.cardStringLocalizer != null)
                {
                    string text = _controller.cardStringLocalizer.getLocalizedText(prefix + (cardIndex + 1));
                    if (GameTextReader.IsUsableGameText(text))
                        return GameTextReader.StripRichText(text);
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Any exception counts as closed. Every overlay check in this class follows the same
        /// pattern.
        /// </summary>
        private bool ConfirmOpen()
        {
            try { return _controller.confirmcanvasobj != null && _controller.confirmcanvasobj.activeSelf; }
            catch { return false; }
        }

        /// <summary>
        /// The visible button list is rebuilt each frame, so _confirmIndex is brought back into
        /// range first. On entry the handler speaks the warning text, then the first visible
        /// button. For example, if only buttons 0 and 2 are visible the list is [0, 2]; moving
        /// right from the first reaches position 1, whose array index 2 calls
        /// clickConfirmationCancel.
        /// </summary>
        private void HandleConfirm()
        {
            List<int> buttons = GetVisibleConfirmationButtons();
            // With no visible buttons nothing is spoken and input is ignored. _confirmAnnounced
            // stays false, so the entry announcement happens once buttons appear.
            if (buttons.Count == 0) return;
            if (_confirmIndex < 0 || _confirmIndex >= buttons.Count) _confirmIndex = 0;

            if (!_confirmAnnounced)
            {
                _confirmAnnounced = true;
                _confirmIndex = 0;
                string warning = "";
                try
                {
                    if (_controller.confirmwarningtext != null)
                        warning = GameTextReader.GetText(_controller.confirmwarningtext.gameObject);
                }
                catch { }
                if (!string.IsNullOrEmpty(warning)) ScreenReader.SayQueued(warning);
                AnnounceConfirmButton(buttons[_confirmIndex]);
            }

            if (InputHelper.NavDown || InputHelper.NavRight)
            {
                _confirmIndex = (_confirmIndex + 1) % buttons.Count;
                AnnounceConfirmButton(buttons[_confirmIndex]);
            }
            else if (InputHelper.NavUp || InputHelper.NavLeft)
            {
                _confirmIndex = (_confirmIndex + buttons.Count - 1) % buttons.Count;
                AnnounceConfirmButton(buttons[_confirmIndex]);
            }
            else if (InputHelper.Confirm)
            {
                ActivateConfirmButton(buttons[_confirmIndex]);
                // Clearing the flag means the warning and first button are spoken again if the
                // dialog is still open or opens again.
                _confirmAnnounced = false;
            }
            else if (InputHelper.Cancel && EscapeGuard.Consume())
            {
                // With a single visible button, Cancel activates that button.
                if (buttons.Count == 1) ActivateConfirmButton(buttons[0]);
                else _controller.clickConfirmationCancel();
                _confirmAnnounced = false;
            }
        }

        /// <summary>
        /// Returns, in array order, the indices into confirmationbuttons whose parent object is
        /// active in the hierarchy. Visibility is taken from each Text's parent rather than from
        /// the Text itself.
        /// </summary>
        private List<int> GetVisibleConfirmationButtons()
        {
            List<int> result = new List<int>();
            try
            {
                if (_controller.confirmationbuttons == null) return result;
                for (int i = 0; i < _controller.confirmationbuttons.Length; i++)
                {
                    Text t = _controller.confirmationbuttons[i];
                    if (t != null && t.transform.parent != null && t.transform.parent.gameObject.activeInHierarchy)
                        result.Add(i);
                }
            }
            catch { }
            return result;
        }

        private void AnnounceConfirmButton(int arrayIndex)
        {
            ScreenReader.SayQueued(GetConfirmButtonLabel(arrayIndex));
        }

        /// <summary>
        /// The array index, not the list position, picks the click method: 0 is OK, 1 the second OK
        /// and 2 cancel. Any other index does nothing.
        /// </summary>
        private void ActivateConfirmButton(int arrayIndex)
        {
            switch (arrayIndex)
            {
                case 0: _controller.clickConfirmationOK(); break;
                case 1: _controller.clickConfirmationOkSecond(); break;
                case 2: _controller.clickConfirmationCancel(); break;
            }
        }

        /// <summary>
        /// Reads the label straight from the button's Text. Returns an empty string for a bad index
        /// or on an exception.
        /// </summary>
        private string GetConfirmButtonLabel(int arrayIndex)
        {
            try
            {
                if (_controller.confirmationbuttons != null && arrayIndex >= 0 && arrayIndex < _controller.confirmationbuttons.Length
                    && _controller.confirmationbuttons[arrayIndex] != null)
                    return GameTextReader.GetText(_controller.confirmationbuttons[arrayIndex].gameObject);
            }
            catch { }
            return "";
        }

        private bool MultiPurchaseOpen()
        {
            try { return _controller.purchasemultiplecanvasobj != null && _controller.purchasemultiplecanvasobj.activeSelf; }
            catch { return false; }
        }

        /// <summary>
        /// On entry it speaks the hero text, records the current quantity as the baseline for
        /// change detection, and announces slot 0. The slots are: 0 increase, 1 quantity readout, 2
        /// decrease, 3 OK. With fast purchase shown, fast purchase and cancel follow as 4 and 5
        /// (six slots); otherwise cancel is slot 4 (five slots).
        /// </summary>
        private void HandleMultiPurchase()
        {
            if (!_multiAnnounced)
            {
                _multiAnnounced = true;
                _multiIndex = 0;
                string hero = _controller.multipurchase_hero_text != null ? GameTextReader.GetText(_controller.multipurchase_hero_text.gameObject) : "";
                if (!string.IsNullOrEmpty(hero)) ScreenReader.SayQueued(hero);
                _lastMultiPurchaseCount = ReadMultiPurchaseCount();
                AnnounceMultiAction();
            }

            int count = GetMultiActionCount();
            // The fast-purchase button can vanish while focus is on the last slot. For example,
            // index 5 with only five slots goes back to 0 before the modulo steps below.
            if (_multiIndex >= count) _multiIndex = 0;

            if (InputHelper.NavRight || InputHelper.NavDown)
            {
                _multiIndex = (_multiIndex + 1) % count;
                AnnounceMultiAction();
            }
            else if (InputHelper.NavLeft || InputHelper.NavUp)
            {
                _multiIndex = (_multiIndex + count - 1) % count;
                AnnounceMultiAction();
            }
            else if (InputHelper.Confirm)
            {
                ActivateMultiAction();
            }
            else if (InputHelper.Cancel && EscapeGuard.Consume())
            {
                // Closing through the controller and also clearing local state means a later
                // opening starts at slot 0 with a fresh baseline.
                _controller.clickMultiPurchaseCancel();
                ResetMultiPurchaseState();
            }
        }

        private int GetMultiActionCount()
        {
            return FastPurchaseVisible() ? 6 : 5;
        }

        private bool FastPurchaseVisible()
        {
            try { return _controller.btn_fast_multipurchase != null && _controller.btn_fast_multipurchase.activeSelf; }
            catch { return false; }
        }

        private void AnnounceMultiAction()
        {
            string text = GetMultiActionLabel(_multiIndex);
            if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
        }

        /// <summary>
        /// Slot 4 has two meanings: with fast purchase visible it reads that button's text,
        /// otherwise it is Cancel. Slot 1 speaks the current quantity text itself rather than a
        /// label.
        /// </summary>
        private string GetMultiActionLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return Loc.Get("cards_quantity_increase");
                case 1:
                    return ReadMultiPurchaseCount();
                case 2:
                    return Loc.Get("cards_quantity_decrease");
                case 3:
                    return GetControllerText("cardcollection_btn_ok") ?? Loc.Get("ui_confirm");
                case 4:
                    if (FastPurchaseVisible()) return GameTextReader.GetTextInChildren(_controller.btn_fast_multipurchase);
                    return GetControllerText("cardcollection_btn_cancel") ?? Loc.Get("ui_cancel");
                case 5:
                    return GetControllerText("cardcollection_btn_cancel") ?? Loc.Get("ui_cancel");
                default:
                    return "";
            }
        }

        /// <summary>
        /// Matches GetMultiActionLabel slot for slot. Slot 1 is only a readout, so Confirm there
        /// does nothing. OK, fast purchase and cancel clear local state so a later opening starts
        /// fresh.
        /// </summary>
        private void ActivateMultiAction()
        {
            switch (_multiIndex)
            {
                case 0:
                    _controller.clickMultiPurchasePlus();
                    // Speaks the quantity only if the rendered text differs from the last spoken
                    // one, so a press that leaves the number unchanged stays silent.
                    AnnounceMultiPurchaseCountIfChanged();
                    break;
                case 1:
                    return;
                case 2:
                    _controller.clickMultiPurchaseMinus();
                    AnnounceMultiPurchaseCountIfChanged();
                    break;
                case 3:
                    _controller.clickMultiPurchaseOK(false);
                    ResetMultiPurchaseState();
                    break;
                case 4:
                    if (FastPurchaseVisible()) _controller.clickMultiPurchaseOK(true);
                    else _controller.clickMultiPurchaseCancel();
                    ResetMultiPurchaseState();
                    break;
                case 5:
                    _controller.clickMultiPurchaseCancel();
                    ResetMultiPurchaseState();
                    break;
            }
        }

        /// <summary>
        /// Returns null when the controller has no quantity text. GetMultiActionLabel passes that
        /// on, and AnnounceMultiAction skips empty labels.
        /// </summary>
        private string ReadMultiPurchaseCount()
        {
            return _controller.multipurchase_text != null ? GameTextReader.GetRenderedText(_controller.multipurchase_text.gameObject) : null;
        }

        private void ResetMultiPurchaseState()
        {
            _multiAnnounced = false;
            _multiIndex = 0;
            _lastMultiPurchaseCount = "";
        }

        private void AnnounceMultiPurchaseCountIfChanged()
        {
            string current = ReadMultiPurchaseCount();
            if (string.IsNullOrEmpty(current) || current == _lastMultiPurchaseCount) return;
            _lastMultiPurchaseCount = current;
            ScreenReader.SayQueued(current);
        }

        private bool SackOpen()
        {
            try { return _controller.sackcanvas != null && _controller.sackcanvas.activeSelf; }
            catch { return false; }
        }

        /// <summary>
        /// Acts only in screenstate 5, even if the canvas becomes active earlier; until then the
        /// frame is used up but nothing is spoken. Falls back to the cards_sack text when the
        /// prompt is empty. Confirm or Secondary calls clickTheSack on every press.
        /// </summary>
        private void HandleSack()
        {
            if (_controller.screenstate != 5) return;
            if (!_sackAnnounced)
            {
                _sackAnnounced = true;
                string t = SafeText(_controller.clicksacktext);
                ScreenReader.SayQueued(string.IsNullOrEmpty(t) ? Loc.Get("cards_sack") : t);
            }

            if (InputHelper.Confirm || InputHelper.Secondary)
            {
                _controller.clickTheSack();
            }
        }

        /// <summary>
        /// Update checks OpeningCards first, so the flippy handler runs only while
        /// opencardscontinue is inactive.
        /// </summary>
        private bool FlippyCardsOpen()
        {
            try { return _controller.screenstate == 4; }
            catch { return false; }
        }

        /// <summary>
        /// Once all four cards are marked flipped this handler ignores input, yet Update still
        /// returns after it, so the main list stays inactive. Confirm on a flipped card repeats its
        /// face; on a face-down card it tries FlipCard. The new face is spoken later by
        /// SyncNativeFlippedCardsAndAnnounce, once the front shows.
        /// </summary>
        private void HandleFlippyCards()
        {
            if (AllFlippyCardsFlipped()) return;

            if (!_flippyAnnounced)
            {
                _flippyAnnounced = true;
                _flippyIndex = 0;
                AnnounceFlippyCard(_flippyIndex);
            }

            if (InputHelper.NavLeft || InputHelper.NavUp)
            {
                // Adding 3 modulo 4 steps back with wraparound, so position 0 goes to 3.
                _flippyIndex = (_flippyIndex + 3) % 4;
                AnnounceFlippyCard(_flippyIndex);
            }
            else if (InputHelper.NavRight || InputHelper.NavDown)
            {
                _flippyIndex = (_flippyIndex + 1) % 4;
                AnnounceFlippyCard(_flippyIndex);
            }
            else if (InputHelper.Confirm || InputHelper.Secondary)
            {
                if (_flippedCards[_flippyIndex])
                {
                    AnnounceFlippyCard(_flippyIndex);
                }
                else
                {
                    FlipCard(_flippyIndex);
                }
            }
        }

        private void AnnounceFlippyCard()
        {
            AnnounceFlippyCard(_flippyIndex);
        }

        /// <summary>
        /// A face-down card is spoken with the cards_flippy_back text; a face-up card uses
        /// ReadFlippyCardText. Positions outside 0 to 3 are ignored.
        /// </summary>
        private void AnnounceFlippyCard(int position)
        {
            if (position < 0 || position >= _flippedCards.Length) return;
            if (!_flippedCards[position])
            {
                ScreenReader.SayQueued(Loc.Get("cards_flippy_back"));
                return;
            }

            string text = ReadFlippyCardText(position);
            if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
        }

        /// <summary>
        /// Tries three sources in turn: the card's CardContentSetter texts, then any active Text
        /// under the card front, then the localized name, description and date of the bought card
        /// index. Gives an empty string if none of them yields usable text.
        /// </summary>
        private string ReadFlippyCardText(int position)
        {
            try
            {
                string contentText = ReadFlippyCardContentSetterText(position);
                if (!string.IsNullOrEmpty(contentText)) return contentText;

                GameObject root = GetFlippyCardObject(position);
                CardOpeningScript script = root != null ? root.GetComponent<CardOpeningScript>() : null;
                string visibleText = ReadVisibleText(script != null ? script.my_card_front : null);
                if (!string.IsNullOrEmpty(visibleText)) return visibleText;

                int bought = GetBoughtCardIndex(position);
                return JoinNonEmpty(GetCardName(bought), GetCardDesc(bought), GetCardDate(bought));
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Reads the setter's nonpublic title, description and years Text fields by reflection and
        /// joins whatever is usable. Returns null when the setter array or the entry for this
        /// position is missing.
        /// </summary>
        private string ReadFlippyCardContentSetterText(int position)
        {
            try
            {
                if (_controller.flippy_card_content_scripts == null || position < 0 || position >= _controller.flippy_card_content_scripts.Length)
                    return null;
                CardContentSetter setter = _controller.flippy_card_content_scripts[position];
                if (setter == null) return null;

                string title = ReadPrivateTextField(setter, "text_title");
                string desc = ReadPrivateTextField(setter, "text_desc");
                string years = ReadPrivateTextField(setter, "text_years");
                return JoinNonEmpty(title, desc, years);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Looks up the FieldInfo on every call. A missing field, a value that is not a Text, or an
        /// exception gives null.
        /// </summary>
        private static string ReadPrivateTextField(CardContentSetter setter, string fieldName)
        {
            try
            {
                FieldInfo field = typeof(CardContentSetter).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
                Text text = field != null ? field.GetValue(setter) as Text : null;
                return text != null ? GameTextReader.GetRenderedText(text.gameObject) : null;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Drops unusable and repeated values and joins the rest with a period and space. For
        /// example, ("Horn", "Horn", "Loud") gives "Horn. Loud". Returns an empty string, not null,
        /// when nothing is left.
        /// </summary>
        private static string JoinNonEmpty(params string[] values)
        {
            List<string> parts = new List<string>();
            foreach (string value in values)
            {
                if (GameTextReader.IsUsableGameText(value) && !parts.Contains(value)) parts.Add(value);
            }
            return parts.Count > 0 ? string.Join(". ", parts.ToArray()) : "";
        }

        /// <summary>
        /// Maps positions 0 to 3 onto the controller's opencard1 to opencard4 objects; any other
        /// position gives null.
        /// </summary>
        private GameObject GetFlippyCardObject(int position)
        {
            switch (position)
            {
                case 0: return _controller.opencard1;
                case 1: return _controller.opencard2;
                case 2: return _controller.opencard3;
                case 3: return _controller.opencard4;
                default: return null;
            }
        }

        /// <summary>
        /// Collects the rendered text of every active Text under the root, in hierarchy order,
        /// skipping unusable and duplicate strings. Returns null when nothing qualifies.
        /// </summary>
        private string ReadVisibleText(GameObject root)
        {
            if (root == null) return null;
            List<string> parts = new List<string>();
            Text[] texts = root.GetComponentsInChildren<Text>(true);
            foreach (Text t in texts)
            {
                if (t == null || !t.gameObject.activeInHierarchy)
                    continue;
                string text = GameTextReader.GetRenderedText(t.gameObject);
                if (GameTextReader.IsUsableGameText(text) && !parts.Contains(text)) parts.Add(text);
            }
            return parts.Count > 0 ? string.Join(". ", parts.ToArray()) : null;
        }

        /// <summary>
        /// Card index the game drew for this position. If boughtcards is missing or too short, the
        /// position itself is used as the card index.
        /// </summary>
        private int GetBoughtCardIndex(int position)
        {
            try
            {
                if (_controller.boughtcards != null && position >= 0 && position < _controller.boughtcards.Length)
                    return _controller.boughtcards[position];
            }
            catch { }
            return position;
        }

        private bool AllFlippyCardsFlipped()
        {
            for (int i = 0; i < _flippedCards.Length; i++)
                if (!_flippedCards[i]) return false;
            return true;
        }

        /// <summary>
        /// Flips only when the card's script reports ready_for_interaction and its back is showing,
        /// so presses made while a card is not ready do nothing. Returns whether flipCard was
        /// called.
        /// </summary>
        private bool FlipCard(int index)
        {
            try
            {
                GameObject cardObj = GetFlippyCardObject(index);
                CardOpeningScript script = cardObj != null ? cardObj.GetComponent<CardOpeningScript>() : null;
                if (script != null && script.ready_for_interaction && script.my_card_back != null && script.my_card_back.activeSelf)
                {
                    script.flipCard();
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// For each card whose front object is active, marks it flipped and, the first time in this
        /// round, speaks its face. Cards are never unmarked here; only ResetFlippyRound clears the
        /// flags.
        /// </summary>
        private void SyncNativeFlippedCardsAndAnnounce()
        {
            try
            {
                for (int i = 0; i < _flippedCards.Length; i++)
                {
                    GameObject cardObj = GetFlippyCardObject(i);
                    CardOpeningScript script = cardObj != null ? cardObj.GetComponent<CardOpeningScript>() : null;
                    if (script == null || script.my_card_front == null || !script.my_card_front.activeSelf) continue;
                    _flippedCards[i] = true;
                    if (_flipAnnounced[i]) continue;
                    _flipAnnounced[i] = true;
                    AnnounceFlippyCard(i);
                }
            }
            catch { }
        }

        private bool CardDetailOpen()
        {
            try { return _controller.screenstate == 2; }
            catch { return false; }
        }

        /// <summary>
        /// On entry it speaks the zoomed card's name, description and date, then the popup counter,
        /// then a hint when the secret knock applies, then the first action (Close). Actions are
        /// rebuilt every frame, so buttons that appear later join the list.
        /// </summary>
        private void HandleCardDetail()
        {
            if (!_cardDetailAnnounced)
            {
                _cardDetailAnnounced = true;
                BuildCardDetailActions();
                _cardDetailActionIndex = 0;
                int idx = _controller.zoomedcard;
                string name = GetCardName(idx);
                string desc = GetCardDesc(idx);
                string date = GetCardDate(idx);
                ScreenReader.SayQueued(Loc.Get("cards_detail", name, desc, date));
                string counter = SafeText(_controller.popupbtncounter);
                if (!string.IsNullOrEmpty(counter)) ScreenReader.SayQueued(counter);
                if (IsSecretCard())
                {
                    ScreenReader.SayQueued(Loc.Get("cards_secret_hint"));
                }
                AnnounceCardDetailAction();
            }

            BuildCardDetailActions();
            int count = _cardDetailActions.Count;
            if (count == 0) return;
            // If Knock or Engoldenate disappears while it has focus at the end of the list, focus
            // returns to Close.
            if (_cardDetailActionIndex >= count) _cardDetailActionIndex = 0;

            if (InputHelper.NavDown || InputHelper.NavRight)
            {
                _cardDetailActionIndex = (_cardDetailActionIndex + 1) % count;
                AnnounceCardDetailAction();
            }
            else if (InputHelper.NavUp || InputHelper.NavLeft)
            {
                _cardDetailActionIndex = (_cardDetailActionIndex + count - 1) % count;
                AnnounceCardDetailAction();
            }
            else if (InputHelper.Confirm)
            {
                ActivateCardDetailAction();
            }
            else if (InputHelper.Cancel && EscapeGuard.Consume())
            {
                // Clearing the flag makes the next zoomed card be announced in full.
                _controller.clickCloseButton();
                _cardDetailAnnounced = false;
            }
        }

        /// <summary>
        /// Fixed order: Close, Turd, Buy, then Knock and Engoldenate when visible. With both extras
        /// the list has five entries, otherwise three or four.
        /// </summary>
        private void BuildCardDetailActions()
        {
            _cardDetailActions.Clear();
            _cardDetailActions.Add(CardDetailAction.Close);
            _cardDetailActions.Add(CardDetailAction.Turd);
            _cardDetailActions.Add(CardDetailAction.Buy);
            if (IsSecretButtonVisible()) _cardDetailActions.Add(CardDetailAction.Knock);
            if (IsEngoldenateVisible()) _cardDetailActions.Add(CardDetailAction.Engoldenate);
        }

        /// <summary>
        /// True only outside classroom_mode, only for zoomed card indices 22 or 45, and only when
        /// that card's saved status is positive.
        /// </summary>
        private bool CanNativeSecretKnock()
        {
            try
            {
                int idx = _controller.zoomedcard;
                return !GlobalVariables.classroom_mode && (idx == 22 || idx == 45) && GetCardStatus(idx) > 0;
            }
            catch { return false; }
        }

        /// <summary>
        /// Both conditions must hold: the rule in CanNativeSecretKnock, and the secretbutton
        /// actually being active in the hierarchy.
        /// </summary>
        private bool IsSecretButtonVisible()
        {
            try
            {
                return CanNativeSecretKnock()
                    && _controller.secretbutton != null
                    && _controller.secretbutton.activeInHierarchy;
            }
            catch { return false; }
        }

        private bool IsEngoldenateVisible()
        {
            try { return _controller.btn_engoldenate != null && _controller.btn_engoldenate.activeSelf; }
            catch { return false; }
        }

        private void AnnounceCardDetailAction()
        {
            if (_cardDetailActionIndex < 0 || _cardDetailActionIndex >= _cardDetailActions.Count) return;
            switch (_cardDetailActions[_cardDetailActionIndex])
            {
                case CardDetailAction.Close: ScreenReader.SayQueued(Loc.Get("cards_detail_close")); break;
                case CardDetailAction.Turd: ScreenReader.SayQueued(Loc.Get("cards_detail_turd")); break;
                case CardDetailAction.Buy: ScreenReader.SayQueued(Loc.Get("cards_detail_buy")); break;
                case CardDetailAction.Knock: ScreenReader.SayQueued(Loc.Get("cards_detail_knock")); break;
                case CardDetailAction.Engoldenate: ScreenReader.SayQueued(Loc.Get("cards_detail_engoldenate")); break;
            }
        }

        /// <summary>
        /// Only Close clears _cardDetailAnnounced. The other actions call the controller and leave
        /// the announcement state as it is.
        /// </summary>
        private void ActivateCardDetailAction()
        {
            if (_cardDetailActionIndex < 0 || _cardDetailActionIndex >= _cardDetailActions.Count) return;
            switch (_cardDetailActions[_cardDetailActionIndex])
            {
                case CardDetailAction.Close:
                    _controller.clickCloseButton();
                    _cardDetailAnnounced = false;
                    break;
                case CardDetailAction.Turd: _controller.clickTurdButton(); break;
                case CardDetailAction.Buy: _controller.clickBuyCard(); break;
                case CardDetailAction.Knock: _controller.clickSecretButton(); break;
                case CardDetailAction.Engoldenate: _controller.clickGoldCard(); break;
            }
        }

        /// <summary>
        /// Used only for the entry hint. It applies the same rule as CanNativeSecretKnock without
        /// checking whether the button is shown.
        /// </summary>
        private bool IsSecretCard()
        {
            return CanNativeSecretKnock();
        }

        /// <summary>
        /// An active Continue button marks the view shown after the cards are opened. Update checks
        /// this before the flippy view.
        /// </summary>
        private bool OpeningCards()
        {
            try { return _controller.opencardscontinue != null && _controller.opencardscontinue.activeSelf; }
            catch { return false; }
        }

        /// <summary>
        /// Focus starts on Continue (index 4), and positions 0 to 3 re-read the opened cards.
        /// Confirm on Continue calls clickedContinue and clears the entry flag; on a card it
        /// repeats that card's text.
        /// </summary>
        private void HandleOpening()
        {
            if (!_openingAnnounced)
            {
                _openingAnnounced = true;
                _flippyIndex = 4;
                AnnounceOpeningFocus();
            }

            if (InputHelper.NavLeft || InputHelper.NavUp)
            {
                // Five positions wrap. (4 + 4) % 5 moves from Continue to card 3, and from card 0
                // the same step reaches Continue.
                _flippyIndex = (_flippyIndex + 4) % 5;
                AnnounceOpeningFocus();
            }
            else if (InputHelper.NavRight || InputHelper.NavDown)
            {
                _flippyIndex = (_flippyIndex + 1) % 5;
                AnnounceOpeningFocus();
            }
            else if (InputHelper.Confirm || InputHelper.Secondary)
            {
                if (_flippyIndex == 4)
                {
                    _controller.clickedContinue();
                    _openingAnnounced = false;
                }
                else
                {
                    AnnounceFlippyCard();
                }
            }
        }

        /// <summary>
        /// Continue's label comes from the text inside the opencardscontinue object and is skipped
        /// if empty.
        /// </summary>
        private void AnnounceOpeningFocus()
        {
            if (_flippyIndex >= 0 && _flippyIndex < 4)
            {
                AnnounceFlippyCard();
            }
            else
            {
                string t = GameTextReader.GetTextInChildren(_controller.opencardscontinue);
                if (!string.IsNullOrEmpty(t)) ScreenReader.SayQueued(t);
            }
        }

        /// <summary>
        /// Marks cards as flipped from their active fronts, without speaking them.
        /// </summary>
        private void SyncNativeFlippedCards()
        {
            try
            {
                GameObject[] roots = new GameObject[] { _controller.opencard1, _controller.opencard2, _controller.opencard3, _controller.opencard4 };
                for (int i = 0; i < roots.Length; i++)
                {
                    CardOpeningScript script = roots[i] != null ? roots[i].GetComponent<CardOpeningScript>() : null;
                    if (script != null && script.my_card_front != null && script.my_card_front.activeSelf) _flippedCards[i] = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Clears flip tracking for all four positions and returns focus to the first card, so the
        /// next round is announced from the start.
        /// </summary>
        private void ResetFlippyRound()
        {
            _flippyAnnounced = false;
            _flippyIndex = 0;
            for (int i = 0; i < _flippedCards.Length; i++)
            {
                _flippedCards[i] = false;
                _flipAnnounced[i] = false;
            }
        }

        /// <summary>
        /// True only when all four cards exist with the back showing and the front hidden. Any
        /// missing script or object, or an exception, gives false, so tracking is never reset on
        /// partial information.
        /// </summary>
        private bool NativeCardsAreReset()
        {
            try
            {
                GameObject[] roots = new GameObject[] { _controller.opencard1, _controller.opencard2, _controller.opencard3, _controller.opencard4 };
                for (int i = 0; i < roots.Length; i++)
                {
                    CardOpeningScript script = roots[i] != null ? roots[i].GetComponent<CardOpeningScript>() : null;
                    if (script == null || script.my_card_back == null || script.my_card_front == null ||
                        !script.my_card_back.activeSelf || script.my_card_front.activeSelf)
                        return false;
                }
                return true;
            }
            catch { return false; }
        }

        // ---- Chest unlock window ---------------------------------------
        private bool ChestOpen()
        {
            try { return _controller.unlockwindowscript != null && _controller.unlockwindowscript.screenopen; }
            catch { return false; }
        }

        /// <summary>
        /// Says the chest text once per visit, then hands off to the prize handler while its panel
        /// is open. Otherwise Confirm or Secondary clicks the chest only when ChestOpening's
        /// private canclick is true, and then speaks the private click count. When canclick is
        /// false or unreadable it says cards_chest_wait instead.
        /// </summary>
        private void HandleChest()
        {
            if (!_chestAnnounced)
            {
                _chestAnnounced = true;
                ScreenReader.SayQueued(Loc.Get("chest"));
            }

            if (PrizePanelOpen())
            {
                HandleChestPrize();
                return;
            }

            if (InputHelper.Confirm || InputHelper.Secondary)
            {
                if (!ReadChestCanclick())
                {
                    ScreenReader.SayQueued(Loc.Get("cards_chest_wait"));
                    return;
                }
                _controller.unlockwindowscript.clickChest();
                // The count is read right after clickChest, so it reflects whatever that call left
                // in clickcount. 0 is spoken if the field cannot be read.
                ScreenReader.SayQueued(ReadChestCount().ToString());
            }
        }

        private bool PrizePanelOpen()
        {
            try { return _controller.unlockwindowscript != null && _controller.unlockwindowscript.prizepanel != null && _controller.unlockwindowscript.prizepanel.activeSelf; }
            catch { return false; }
        }

        /// <summary>
        /// Speaks the prize text once. Confirm closes through clickOK only while okbtn is active,
        /// then clears both chest flags so the next chest visit is announced again. Cancel calls
        /// EscapeGuard.Consume and does nothing else.
        /// </summary>
        private void HandleChestPrize()
        {
            if (!_chestPrizeAnnounced)
            {
                _chestPrizeAnnounced = true;
                string txt = ReadPrizeText();
                if (!string.IsNullOrEmpty(txt)) ScreenReader.SayQueued(txt);
            }

            if (InputHelper.Confirm || InputHelper.Secondary)
            {
                if (_controller.unlockwindowscript.okbtn != null && _controller.unlockwindowscript.okbtn.activeSelf)
                {
                    _controller.unlockwindowscript.clickOK();
                    _chestAnnounced = false;
                    _chestPrizeAnnounced = false;
                }
            }
            else if (InputHelper.Cancel)
            {
                EscapeGuard.Consume();
            }
        }

        /// <summary>
        /// Gathers text from active Text components in the prize panel that are not inside a
        /// Button. It removes every apostrophe, drops empty and repeated strings, and joins the
        /// rest with a period and space. Two texts both reading Gold give just Gold.
        /// </summary>
        private string ReadPrizeText()
        {
            try
            {
                ChestOpening chest = _controller.unlockwindowscript;
                if (chest == null || chest.prizepanel == null) return "";
                List<string> parts = new List<string>();
                Text[] texts = chest.prizepanel.GetComponentsInChildren<Text>(true);
                foreach (Text t in texts)
                {
                    if (!t.gameObject.activeInHierarchy) continue;
                    if (t.GetComponentInParent<Button>() != null) continue;
                    string s = GameTextReader.GetText(t.gameObject);
                    if (string.IsNullOrEmpty(s)) continue;
                    s = s.Replace("''", "").Replace("'", "");
                    if (string.IsNullOrEmpty(s)) continue;
                    if (!parts.Contains(s)) parts.Add(s);
                }
                return string.Join(". ", parts.ToArray());
            }
            catch { }
            return "";
        }

        /// <summary>
        /// The FieldInfo is cached after the first lookup. A missing field, a missing window or an
        /// exception reads as false, which HandleChest treats as not ready.
        /// </summary>
        private bool ReadChestCanclick()
        {
            try
            {
                if (_chestCanclickField == null) _chestCanclickField = typeof(ChestOpening).GetField("canclick", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_chestCanclickField != null && _controller.unlockwindowscript != null)
                    return (bool)_chestCanclickField.GetValue(_controller.unlockwindowscript);
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Uses the same caching as ReadChestCanclick; returns 0 if clickcount cannot be read.
        /// </summary>
        private int ReadChestCount()
        {
            try
            {
                if (_chestCountField == null) _chestCountField = typeof(ChestOpening).GetField("clickcount", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_chestCountField != null && _controller.unlockwindowscript != null)
                    return (int)_chestCountField.GetValue(_controller.unlockwindowscript);
            }
            catch { }
            return 0;
        }

        // ---- Demon ask-diag dialog ------------------------------------
        private bool DemonOpen()
        {
            try { return _controller.demoncanvas != null && _controller.demoncanvas.activeSelf; }
            catch { return false; }
        }

        /// <summary>
        /// Three steps run each frame. The requested cards are spoken again whenever demonask
        /// changes. The dialog text is spoken once it has stayed the same for more than 0.3
        /// seconds. Then the one or two dialog buttons handle input. For example, text that changes
        /// at 1.0 s and then holds is spoken on the first frame after 1.3 s, and not again until it
        /// changes.
        /// </summary>
        private void HandleDemon()
        {
            if (!_demonAnnounced)
            {
                _demonAnnounced = true;
                // Speaking before taking the snapshot makes the first entry always name the
                // requested cards. The snapshot then stops DemonAskChanged from repeating them.
                AnnounceDemonCards();
                SnapshotDemonAsk();
            }

            if (DemonAskChanged())
            {
                SnapshotDemonAsk();
                AnnounceDemonCards();
            }

            string txt = ReadDemonDiagText();
            if (!string.IsNullOrEmpty(txt))
            {
                // Any change restarts the timer. Only text that has been unchanged for more than
                // 0.3 seconds, and differs from the last spoken line, is queued.
                if (txt != _lastRawDemonText)
                {
                    _lastRawDemonText = txt;
                    _lastDemonChangeTime = Time.time;
                }
                else if (txt != _lastDemonText && Time.time - _lastDemonChangeTime > 0.3f)
                {
                    _lastDemonText = txt;
                    ScreenReader.SayQueued(txt);
                }
            }

            bool btn1 = IsBtn1Shown();
            bool btn2 = IsBtn2Shown();

            if (btn1 || btn2)
            {
                if (!_demonButtonsAnnounced)
                {
                    _demonButtonsAnnounced = true;
                    _demonButtonIndex = 0;
                    AnnounceDemonButton(btn1, btn2);
                }

                if (btn1 && btn2)
                {
                    if (InputHelper.NavUp || InputHelper.NavDown)
                    {
                        // With two buttons, up or down toggles focus between 0 and 1; left and
                        // right are not used here.
                        _demonButtonIndex = 1 - _demonButtonIndex;
                        AnnounceDemonButton(btn1, btn2);
                    }
                    else if (InputHelper.Confirm)
                    {
                        ActivateDemonButton(btn1, btn2);
                        _demonButtonsAnnounced = false;
                    }
                    else if (InputHelper.Cancel && EscapeGuard.Consume())
                    {
                        // Cancel presses the second button, the same as in the single-button case.
                        _controller.ddiag.clickbtn2();
                        _demonButtonsAnnounced = false;
                    }
                }
                else
                {
                    if (InputHelper.NavUp || InputHelper.NavDown)
                    {
                        // With one button, up or down repeats the last spoken dialog line instead
                        // of moving focus.
                        if (!string.IsNullOrEmpty(_lastDemonText)) ScreenReader.SayQueued(_lastDemonText);
                    }
                    else if (InputHelper.Confirm)
                    {
                        // Confirm presses whichever single button is shown.
                        if (btn1) _controller.ddiag.clickbtn1();
                        else _controller.ddiag.clickbtn2();
                        _demonButtonsAnnounced = false;
                    }
                    else if (InputHelper.Cancel && EscapeGuard.Consume())
                    {
                        _controller.ddiag.clickbtn2();
                        _demonButtonsAnnounced = false;
                    }
                }
            }
            else
            {
                // With no buttons visible, up or down repeats the last line. Cancel hides the
                // demon canvas through the controller and clears the flags, so the next visit
                // starts over.
                _demonButtonsAnnounced = false;
                if (InputHelper.NavUp || InputHelper.NavDown)
                {
                    if (!string.IsNullOrEmpty(_lastDemonText)) ScreenReader.SayQueued(_lastDemonText);
                }
                else if (InputHelper.Cancel && EscapeGuard.Consume())
                {
                    _controller.hideDemonCanvas();
                    _demonAnnounced = false;
                    _lastDemonText = "";
                }
            }
        }

        private string ReadDemonDiagText()
        {
            try
            {
                if (_controller.ddiag != null && _controller.ddiag.txtbox != null)
                    return GameTextReader.GetText(_controller.ddiag.txtbox.gameObject);
            }
            catch { }
            return "";
        }

        private bool IsBtn1Shown()
        {
            try { return _controller.ddiag != null && _controller.ddiag.btn1obj != null && _controller.ddiag.btn1obj.activeSelf; }
            catch { return false; }
        }

        private bool IsBtn2Shown()
        {
            try { return _controller.ddiag != null && _controller.ddiag.btn2obj != null && _controller.ddiag.btn2obj.activeSelf; }
            catch { return false; }
        }

        private void AnnounceDemonButton(bool btn1, bool btn2)
        {
            string label = GetDemonButtonLabel(_demonButtonIndex, btn1, btn2);
            ScreenReader.SayQueued(label);
        }

        /// <summary>
        /// Focus 0 presses button 1 only if it is shown; every other case presses button 2.
        /// </summary>
        private void ActivateDemonButton(bool btn1, bool btn2)
        {
            if (_demonButtonIndex == 0 && btn1)
                _controller.ddiag.clickbtn1();
            else
                _controller.ddiag.clickbtn2();
        }

        /// <summary>
        /// With both buttons shown, the focus index picks the label. With one, button 2's label is
        /// used if it is shown, otherwise button 1's. Returns an empty string if the label object
        /// is missing or reading fails.
        /// </summary>
        private string GetDemonButtonLabel(int index, bool btn1, bool btn2)
        {
            try
            {
                if (btn1 && btn2)
                {
                    if (index == 0 && _controller.ddiag.btntext1 != null)
                        return GameTextReader.GetText(_controller.ddiag.btntext1.gameObject);
                    if (index == 1 && _controller.ddiag.btntext2 != null)
                        return GameTextReader.GetText(_controller.ddiag.btntext2.gameObject);
                }
                else
                {
                    if (btn2 && _controller.ddiag.btntext2 != null)
                        return GameTextReader.GetText(_controller.ddiag.btntext2.gameObject);
                    if (btn1 && _controller.ddiag.btntext1 != null)
                        return GameTextReader.GetText(_controller.ddiag.btntext1.gameObject);
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Needs at least three demonask entries and names the first three card indices through
        /// GetCardName. With fewer entries nothing is spoken.
        /// </summary>
        private void AnnounceDemonCards()
        {
            try
            {
                if (_controller.demonask != null && _controller.demonask.Length >= 3)
                {
                    string a = GetCardName(_controller.demonask[0]);
                    string b = GetCardName(_controller.demonask[1]);
                    string c = GetCardName(_controller.demonask[2]);
                    ScreenReader.SayQueued(Loc.Get("cards_demon_wants", a, b, c));
                }
            }
            catch { }
        }

        /// <summary>
        /// Stores the first three requested indices for DemonAskChanged. Leaves the previous
        /// snapshot as it was if demonask is missing or too short.
        /// </summary>
        private void SnapshotDemonAsk()
        {
            try
            {
                if (_controller.demonask != null && _controller.demonask.Length >= 3)
                {
                    _lastDemonAsk0 = _controller.demonask[0];
                    _lastDemonAsk1 = _controller.demonask[1];
                    _lastDemonAsk2 = _controller.demonask[2];
                }
            }
            catch { }
        }

        /// <summary>
        /// True if any of the three requested indices differs from the snapshot. False when
        /// demonask is missing, too short or unreadable.
        /// </summary>
        private bool DemonAskChanged()
        {
            try
            {
                if (_controller.demonask != null && _controller.demonask.Length >= 3)
                    return _controller.demonask[0] != _lastDemonAsk0
                        || _controller.demonask[1] != _lastDemonAsk1
                        || _controller.demonask[2] != _lastDemonAsk2;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// A null Text gives an empty string, so callers can test the result with IsNullOrEmpty.
        /// </summary>
        private string SafeText(Text t)
        {
            if (t == null) return "";
            return GameTextReader.GetText(t.gameObject);
        }

        /// <summary>
        /// Clears the announcement flags, text history, cached controller, caption and reflection
        /// fields, and both item lists. The next Update therefore searches the scene again,
        /// rebuilds the main list and repeats the entry announcement.
        /// </summary>
        public void Reset()
        {
            _announced = false;
            _confirmAnnounced = false;
            _multiAnnounced = false;
            _lastMultiPurchaseCount = "";
            _flippyAnnounced = false;
            _flippyIndex = 0;
            _cardDetailAnnounced = false;
            _openingAnnounced = false;
            _sackAnnounced = false;
            _demonAnnounced = false;
            _demonButtonsAnnounced = false;
            _chestAnnounced = false;
            _chestPrizeAnnounced = false;
            _lastDemonText = "";
            _lastRawDemonText = "";
            _lastDemonChangeTime = 0f;
            _chestCanclickField = null;
            _chestCountField = null;
            _itemsBuilt = false;
            _lastDemonButtonVisible = false;
            _controller = null;
            _items.Clear();
            _index = 0;
            _lastScreenState = -1;
            _buyPackCaption = null;
            _cardDetailActions.Clear();
        }
    }
}
