/*
 * Resolves the text this accessibility layer speaks or displays, by string key and in the language
 * the game currently has selected. Ten in-memory tables, one per supported language, are filled
 * once by InitializeStrings. The Add helper writes English, German and Simplified Chinese
 * together, and PopulateAdditionalLanguages writes the other seven languages. Get searches the
 * current language's table, then English, then returns the key itself, and its params overload
 * passes the result to string.Format. The language code is read from Unity's localization
 * settings, cached by RefreshLanguage, and shared by the table lookup and the beat-count phrasing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// Localization manager supporting multiple languages.
    /// Language follows the game's setting automatically.
    /// Usage: Loc.Get("key") or Loc.Get("key", arg0, arg1, ...)
    /// </summary>
    public static class Loc
    {
        /// <summary>
        /// Becomes true only at the end of Initialize, after the tables are filled and the language
        /// is read. Get checks it, so the first lookup fills everything lazily. Nothing resets it,
        /// so once it is set Get never re-reads the game language on its own. Language changes
        /// reach lookups only through an explicit RefreshLanguage call.
        /// </summary>
        private static bool _initialized = false;
        /// <summary>
        /// Holds one of the internal codes en, ja, es, de, fr, it, zh, pt, zh-Hant or ko, as
        /// returned by GetGameLanguage. It starts as en. BeatCount reads it without triggering
        /// initialization, so beat counts are phrased in English until Initialize or
        /// RefreshLanguage has run. GetGameLanguage, GetCurrentDictionary and BeatCount all switch
        /// on these same literal codes, so supporting another language means adding a case to each
        /// of the three switches.
        /// </summary>
        private static string _currentLang = "en";

        /// <summary>
        /// The English table is filled only through Add, and every lookup falls back to it. A key
        /// registered here is therefore never spoken as its raw key name, whatever language is
        /// active. Readonly fixes which dictionary instance the field refers to; the entries
        /// themselves are still overwritten in place by indexer writes.
        /// </summary>
        private static readonly Dictionary<string, string> _english = new Dictionary<string, string>();
        /// <summary>
        /// Selected for the internal code ja and filled only by PopulateAdditionalLanguages. Any
        /// key it lacks resolves to the English text in Get. For example, none of the collections,
        /// file-browser navigation or event-chain keys are written here, so Japanese players get
        /// English for those.
        /// </summary>
        private static readonly Dictionary<string, string> _japanese = new Dictionary<string, string>();
        /// <summary>
        /// Selected for the internal code es, which GetGameLanguage returns for both the es and
        /// es-419 locale identifiers. It is filled only by PopulateAdditionalLanguages.
        /// </summary>
        private static readonly Dictionary<string, string> _spanish = new Dictionary<string, string>();
        /// <summary>
        /// Selected for the internal code de and written only by Add, from its third argument. It
        /// therefore has exactly the same key set as the English and Simplified Chinese tables.
        /// </summary>
        private static readonly Dictionary<string, string> _german = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> _french = new Dictionary<string, string>();
        /// <summary>
        /// Selected for the internal code it. It is filled only by PopulateAdditionalLanguages,
        /// with the same keys as the other directly written tables.
        /// </summary>
        private static readonly Dictionary<string, string> _italian = new Dictionary<string, string>();
        /// <summary>
        /// Simplified Chinese table, selected for the internal code zh. GetGameLanguage produces
        /// that code from the zh-Hans locale identifier. It is written only by Add, from its last
        /// argument.
        /// </summary>
        private static readonly Dictionary<string, string> _chinese = new Dictionary<string, string>();
        /// <summary>
        /// Selected for the internal code pt, which covers both the pt and pt-BR locale
        /// identifiers. It is filled only by PopulateAdditionalLanguages.
        /// </summary>
        private static readonly Dictionary<string, string> _portuguese = new Dictionary<string, string>();
        /// <summary>
        /// Selected for the internal code zh-Hant, which is kept separate from zh. Traditional and
        /// Simplified Chinese therefore resolve text independently, although BeatCount phrases
        /// counts the same way for both.
        /// </summary>
        private static readonly Dictionary<string, string> _traditionalChinese = new Dictionary<string, string>();
        /// <summary>
        /// Selected for the internal code ko. It is filled only by PopulateAdditionalLanguages.
        /// </summary>
        private static readonly Dictionary<string, string> _korean = new Dictionary<string, string>();

        /// <summary>
        /// Fills every table and reads the current game language; callers may also skip it, because
        /// Get calls it on first use. A second call rewrites each entry with the same text and
        /// re-reads the language, so no duplicate-key errors occur.
        /// </summary>
        public static void Initialize()
        {
            // The two steps are independent: table filling does not depend on the language, and
            // the language read does not touch the tables. Both must finish before the flag below
            // is set, because once it is true Get never initializes again.
            InitializeStrings();
            RefreshLanguage();
            _initialized = true;
        }

        /// <summary>Update language based on game's current setting.</summary>
        public static void RefreshLanguage()
        {
            // Besides Initialize, this is the only place _currentLang changes. GetGameLanguage
            // catches every exception and falls back to en, so after this call the field always
            // holds one of the ten internal codes. Text fetched earlier is not updated; only later
            // Get and BeatCount calls see the new language.
            _currentLang = GetGameLanguage();
        }

        /// <summary>
        /// Resolves in three steps: the current language's table, then English, then the key string
        /// unchanged. Example: with _currentLang at ko, Get("collections_close") misses _korean,
        /// finds "Close" in _english and returns it. Get("no_such_key") misses both tables and
        /// returns "no_such_key". A null key reaches Dictionary.TryGetValue, which throws
        /// ArgumentNullException, so callers must pass a non-null key.
        /// </summary>
        public static string Get(string key)
        {
            // Lazy initialization means the very first lookup, from any caller, builds all ten
            // tables before continuing.
            if (!_initialized) Initialize();

            // The table is chosen on every call, so a RefreshLanguage between two lookups switches
            // languages immediately without any other reset.
            Dictionary<string, string> dict = GetCurrentDictionary();

            // The current language wins whenever it has an entry, even if the English text
            // differs.
            if (dict.TryGetValue(key, out string value))
                return value;

            // English fallback covers keys the seven directly written languages never set, such as
            // every collections_ and workshop_slider_ key. For German and Simplified Chinese this
            // branch cannot change the result, because Add writes the same keys to English, German
            // and Simplified Chinese.
            if (_english.TryGetValue(key, out string fallback))
                return fallback;

            // Returning the key keeps the result non-null for any non-null key. A key typo
            // therefore surfaces as its raw identifier, for example "levelselect_plya", rather
            // than as an exception.
            return key;
        }

        /// <summary>
        /// Fills the resolved template with composite formatting, which replaces {0}, {1} and so on
        /// by index, not by their order in the text. A translation may reorder them, as the
        /// Japanese editor_note_info template does by putting {1} first. Arguments beyond the
        /// highest index used are ignored. A call with only a key binds to the single-parameter
        /// overload instead, so no formatting happens there.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            // Fallback happens before formatting, so the template may come from English or be the
            // bare key. A bare key has no braces and formats to itself.
            string format = Get(key);

            try
            {
                // The templates contain only plain {n} items with no format specifiers. How each
                // number looks therefore depends on the object passed and the current culture; for
                // example, a float may print with a comma decimal separator under some cultures.
                // Callers that need fixed formatting should pass preformatted strings.
                return string.Format(format, args);
            }
            catch
            {
                // Any exception from string.Format lands here, including the FormatException for a
                // template index with no matching argument. Example: Get("cards_demon_wants", "A",
                // "B") resolves "Demon wants: {0}, {1}, {2}", formatting fails on {2}, and the
                // caller receives the template with its braces intact instead of an exception.
                return format;
            }
        }

        /// <summary>
        /// The form without an owner object resolves only localKey through Get. Its result is
        /// always the mod's own translation, with Get's English and raw-key fallbacks.
        /// </summary>
        public static string GameOrLocal(string gameKey, string localKey)
        {
            return Get(localKey);
        }

        /// <summary>
        /// Takes text from GameLoc.Get for the owner object and game key first. A null or empty
        /// string from it counts as no text, and the mod's localKey translation is used instead,
        /// with Get's English and raw-key fallbacks still in effect.
        /// </summary>
        public static string GameOrLocal(object gameOwner, string gameKey, string localKey)
        {
            // Whatever GameLoc.Get returns is used as-is when non-empty; this method does not pass
            // it through this class's tables or formatting.
            string gameValue = GameLoc.Get(gameOwner, gameKey);
            // An empty string is treated like null, so a game value of "" can never suppress the
            // local translation.
            if (!string.IsNullOrEmpty(gameValue))
                return gameValue;

            // Reached only when the game supplied nothing usable. From here, resolution matches a
            // plain Get(localKey).
            return Get(localKey);
        }

        /// <summary>
        /// Formatted counterpart of the ownerless form. It behaves exactly like Get(localKey,
        /// args), including returning the raw template when the argument count does not fit.
        /// </summary>
        public static string GameOrLocal(string gameKey, string localKey, params object[] args)
        {
            return Get(localKey, args);
        }

        /// <summary>
        /// Language-aware beat count. Handles half beats properly.
        /// e.g. 1 beat, 1.5 beats, 11.5 beats, 0.5 beats
        /// </summary>
        public static string BeatCount(float beats)
        {
            // Round to nearest "beat" or "half beat"
            float rounded = (float)System.Math.Round(beats * 2.0) / 2.0f;
            // The rounding above uses Math.Round's default round-half-to-even rule on the doubled
            // value. So 1.25 doubles to 2.5, rounds to 2, and becomes 1 beat; 1.75 doubles to 3.5,
            // rounds to 4, and becomes 2 beats; 0.2 becomes 0 and is spoken as "0 beats". The
            // format string "0.#" with the invariant culture prints at most one decimal with a
            // dot, so 11.5 gives "11.5" and 2 gives "2" under any regional setting. NaN stays NaN
            // and prints as "NaN".
            string num = rounded.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);

            // Switches on the cached code directly; nothing here triggers initialization. Rounded
            // values are exact multiples of 0.5, which float represents exactly for ordinary beat
            // counts, so the == comparisons against 0.5f and 1f hold when expected.
            switch (_currentLang)
            {
                // Simplified and Traditional Chinese share one helper and one measure word, so
                // both produce identical beat phrases even though their tables differ.
                case "zh": return ChineseBeatCount(rounded, "拍");
                case "zh-Hant": return ChineseBeatCount(rounded, "拍");
                // Only the half beat has its own wording. Every other value, 0 and 1 included, is
                // the number joined to the suffix with no space, so 2.5 gives "2.5拍".
                case "ja": return rounded == 0.5f ? "半拍" : num + "拍";
                // Three shapes: a phrase for 0.5, a singular for exactly 1, and a plural with a
                // space for everything else. Since num uses the invariant culture, 1.5 gives "1.5
                // Schläge" with a dot rather than a comma.
                case "de": return rounded == 0.5f ? "halber Schlag" : rounded == 1f ? "1 Schlag" : num + " Schläge";
                // Follows the same three-way split as German. So 0.5 gets the half phrase, 1 the
                // singular, and 0 the plural, as "0 pulsos".
                case "es": return rounded == 0.5f ? "medio pulso" : rounded == 1f ? "1 pulso" : num + " pulsos";
                // The singular and plural nouns are spelled alike here, so 1 and 3 differ only in
                // the number. A half beat is the only value with a phrase of its own.
                case "fr": return rounded == 0.5f ? "un demi-temps" : rounded == 1f ? "1 temps" : num + " temps";
                // Same three-way split: 0.5, exactly 1, and the plural for the rest, so 2.5 gives
                // "2.5 battiti".
                case "it": return rounded == 0.5f ? "mezzo battito" : rounded == 1f ? "1 battito" : num + " battiti";
                // Same three-way split, so 11.5 gives "11.5 batidas".
                case "pt": return rounded == 0.5f ? "meia batida" : rounded == 1f ? "1 batida" : num + " batidas";
                // No separate singular case. The number is joined to the suffix without a space,
                // so 1 gives "1박"; only the half beat gets its own phrase.
                case "ko": return rounded == 0.5f ? "반 박" : num + "박";
                // Used for en and for any code without a case above. Example outputs: 0.5 gives
                // "half beat", 1 gives "1 beat", 3 gives "3 beats", and 0 gives "0 beats".
                default: return rounded == 0.5f ? "half beat" : rounded == 1f ? "1 beat" : num + " beats";
            }
        }

        /// <summary>
        /// Spells out counts from 0.5 through 4.5, and the caller supplies the measure word. For
        /// 1.5 through 4.5 the half comes after the measure word, while for 0.5 alone it comes
        /// before. Any other value falls through to digits plus the suffix, including 0, negatives
        /// and anything from 5 upward; for example, 5.5 becomes "5.5" followed by the suffix. The
        /// exact float checks rely on BeatCount having already rounded to a multiple of 0.5.
        /// </summary>
        private static string ChineseBeatCount(float b, string suffix)
        {
            // Chinese number system: 0.5, 1, 1.5, 2, 2.5, 3, ...
            if (b == 0.5f) return "半" + suffix;
            // Exactly one beat uses the Chinese numeral rather than the digit, unlike the default
            // path's "1".
            if (b == 1f) return "一" + suffix;
            if (b == 1.5f) return "一" + suffix + "半";
            // Two beats use a different character from the counting form of two, so the digit
            // fallback below would not produce this text.
            if (b == 2f) return "两" + suffix;
            if (b == 2.5f) return "两" + suffix + "半";
            if (b == 3f) return "三" + suffix;
            if (b == 3.5f) return "三" + suffix + "半";
            if (b == 4f) return "四" + suffix;
            // This is the last spelled-out value; 5 and above take the digit path below.
            if (b == 4.5f) return "四" + suffix + "半";
            // For larger values, just use number
            return b.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + suffix;
        }

        /// <summary>Get the game's current language code.</summary>
        private static string GetGameLanguage()
        {
            // Unity's localization system can be unavailable or not yet set up when this runs. Any
            // exception while reading it is caught below, so callers always receive one of the ten
            // internal codes.
            try
            {
                // SelectedLocale may be null, for example before a locale has been chosen. The
                // next line handles that case.
                UnityEngine.Localization.Locale locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale;
                // A null locale gives a null code. The switch then sends it to the default branch,
                // which yields en.
                string code = locale != null ? locale.Identifier.Code : null;

                // Maps Unity locale identifiers to the internal codes that GetCurrentDictionary
                // and BeatCount expect. Regional variants fold onto a base language: es-419
                // becomes es, fr-CA becomes fr, and pt-BR becomes pt. zh-Hans is shortened to zh,
                // while zh-Hant keeps its own code. Matching is exact and case-sensitive, so an
                // identifier not listed, such as bare zh or ES, becomes en.
                switch (code)
                {
                    // Identifiers mapping to themselves are still listed, so only these exact
                    // strings are accepted.
                    case "ja": return "ja";
                    case "es":
                    case "es-419": return "es";
                    case "de": return "de";
                    case "fr":
                    case "fr-CA": return "fr";
                    case "it": return "it";
                    // This is where the two Chinese variants part. Simplified maps to zh, the code
                    // for _chinese and the Add-built table, while Traditional keeps zh-Hant below.
                    case "zh-Hans": return "zh";
                    case "pt":
                    case "pt-BR": return "pt";
                    case "zh-Hant": return "zh-Hant";
                    case "ko": return "ko";
                    // en and en-GB are listed for clarity only; they share the default branch,
                    // which returns en.
                    case "en":
                    case "en-GB":
                    default: return "en";
                }
            }
            catch
            {
                // Same result as an unrecognized identifier, so a failure to read the locale is
                // indistinguishable from an English locale.
                return "en";
            }
        }

        /// <summary>
        /// Turns the cached code into one of the ten tables. Every code GetGameLanguage can produce
        /// has a case, and anything else gets English, so Get always has a non-null table to
        /// search.
        /// </summary>
        private static Dictionary<string, string> GetCurrentDictionary()
        {
            switch (_currentLang)
            {
                // Each case must use the same literal as GetGameLanguage; a mismatch would
                // silently route that language to English.
                case "ja": return _japanese;
                case "es": return _spanish;
                case "de": return _german;
                case "fr": return _french;
                case "it": return _italian;
                case "zh": return _chinese;
                case "pt": return _portuguese;
                // zh-Hant is checked as a full string. It is distinct from zh, so the two Chinese
                // tables never mix.
                case "zh-Hant": return _traditionalChinese;
                case "ko": return _korean;
                default: return _english;
            }
        }

        // English, German and Simplified Chinese, one call per string
        private static void Add(string key, string en, string de, string zh)
        {
            // Indexer assignment rather than Dictionary.Add means a key registered twice keeps the
            // last text instead of throwing ArgumentException. Each call writes all three tables,
            // and these three tables have no other writer. So English, German and Simplified
            // Chinese always hold exactly the same key set.
            _english[key] = en;
            _german[key] = de;
            _chinese[key] = zh;
        }

        /// <summary>
        /// Writes the seven languages that Add does not cover, straight into their tables. It never
        /// touches _english, _german or _chinese, so running it before or after the Add calls gives
        /// the same result. A key written here that Add never registers would work only in these
        /// seven languages. A key Add registers but this method omits falls back to English for
        /// them.
        /// </summary>
        private static void PopulateAdditionalLanguages()
        {
            // The ten editor group headings come first. Each has a matching Add call, so these ten
            // keys are present in all ten tables and never fall back.
            _japanese["editor_ui_group_playback"] = "再生操作";
            _japanese["editor_ui_group_project"] = "ファイルとプロジェクト";
            _japanese["editor_ui_group_panels"] = "パネルと設定";
            _japanese["editor_ui_group_timeline"] = "タイムラインと再生ヘッド";
            _japanese["editor_ui_group_create"] = "オブジェクトを作成";
            _japanese["editor_ui_group_selected"] = "選択中のオブジェクト";
            _japanese["editor_ui_group_selection"] = "選択範囲とイベントチェーン";
            _japanese["editor_ui_group_information"] = "情報とツール";
            _japanese["editor_ui_group_piano"] = "ピアノ録音";
            // The last group heading for this language. The track-settings group heading exists
            // only through Add, so it reads in English here.
            _japanese["editor_ui_group_exit"] = "ヘルプと終了";

            // The same ten heading keys for Spanish. Reassigning a key later in this method would
            // replace these values without error.
            _spanish["editor_ui_group_playback"] = "Reproducción";
            _spanish["editor_ui_group_project"] = "Archivo y proyecto";
            _spanish["editor_ui_group_panels"] = "Paneles y ajustes";
            _spanish["editor_ui_group_timeline"] = "Línea de tiempo y cabezal";
            _spanish["editor_ui_group_create"] = "Crear objetos";
            _spanish["editor_ui_group_selected"] = "Objeto seleccionado";
            _spanish["editor_ui_group_selection"] = "Selección y cadenas de eventos";
            _spanish["editor_ui_group_information"] = "Información y herramientas";
            _spanish["editor_ui_group_piano"] = "Grabador de piano";
            _spanish["editor_ui_group_exit"] = "Ayuda y salir";

            // The typographic apostrophe in the French headings is an ordinary character inside
            // the literal. It needs no escaping and does not affect formatting.
            _french["editor_ui_group_playback"] = "Lecture";
            _french["editor_ui_group_project"] = "Fichier et projet";
            _french["editor_ui_group_panels"] = "Panneaux et paramètres";
            _french["editor_ui_group_timeline"] = "Chronologie et tête de lecture";
            _french["editor_ui_group_create"] = "Créer des objets";
            _french["editor_ui_group_selected"] = "Objet sélectionné";
            _french["editor_ui_group_selection"] = "Sélection et chaînes d’événements";
            _french["editor_ui_group_information"] = "Informations et outils";
            _french["editor_ui_group_piano"] = "Enregistreur piano";
            _french["editor_ui_group_exit"] = "Aide et quitter";

            _italian["editor_ui_group_playback"] = "Riproduzione";
            _italian["editor_ui_group_project"] = "File e progetto";
            _italian["editor_ui_group_panels"] = "Pannelli e impostazioni";
            _italian["editor_ui_group_timeline"] = "Timeline e testina di riproduzione";
            _italian["editor_ui_group_create"] = "Crea oggetti";
            _italian["editor_ui_group_selected"] = "Oggetto selezionato";
            _italian["editor_ui_group_selection"] = "Selezione e catene di eventi";
            _italian["editor_ui_group_information"] = "Informazioni e strumenti";
            _italian["editor_ui_group_piano"] = "Registratore piano";
            _italian["editor_ui_group_exit"] = "Aiuto e uscita";

            _portuguese["editor_ui_group_playback"] = "Reprodução";
            _portuguese["editor_ui_group_project"] = "Arquivo e projeto";
            _portuguese["editor_ui_group_panels"] = "Painéis e configurações";
            _portuguese["editor_ui_group_timeline"] = "Linha do tempo e cursor";
            _portuguese["editor_ui_group_create"] = "Criar objetos";
            _portuguese["editor_ui_group_selected"] = "Objeto selecionado";
            _portuguese["editor_ui_group_selection"] = "Seleção e cadeias de eventos";
            _portuguese["editor_ui_group_information"] = "Informações e ferramentas";
            _portuguese["editor_ui_group_piano"] = "Gravador de piano";
            _portuguese["editor_ui_group_exit"] = "Ajuda e sair";

            // Traditional Chinese headings live in their own table. They do not affect the
            // Simplified Chinese headings that Add writes.
            _traditionalChinese["editor_ui_group_playback"] = "播放控制";
            _traditionalChinese["editor_ui_group_project"] = "檔案與專案";
            _traditionalChinese["editor_ui_group_panels"] = "面板與設定";
            _traditionalChinese["editor_ui_group_timeline"] = "時間軸與播放頭";
            _traditionalChinese["editor_ui_group_create"] = "新增物件";
            _traditionalChinese["editor_ui_group_selected"] = "目前物件";
            _traditionalChinese["editor_ui_group_selection"] = "選取範圍與事件鏈";
            _traditionalChinese["editor_ui_group_information"] = "資訊與工具";
            _traditionalChinese["editor_ui_group_piano"] = "鋼琴錄譜";
            _traditionalChinese["editor_ui_group_exit"] = "說明與退出";

            // Korean headings complete the set of ten keys for all seven directly written
            // languages.
            _korean["editor_ui_group_playback"] = "재생";
            _korean["editor_ui_group_project"] = "파일 및 프로젝트";
            _korean["editor_ui_group_panels"] = "패널 및 설정";
            _korean["editor_ui_group_timeline"] = "타임라인 및 재생 헤드";
            _korean["editor_ui_group_create"] = "개체 만들기";
            _korean["editor_ui_group_selected"] = "선택한 개체";
            _korean["editor_ui_group_selection"] = "선택 영역 및 이벤트 체인";
            _korean["editor_ui_group_information"] = "정보 및 도구";
            _korean["editor_ui_group_piano"] = "피아노 녹음";
            _korean["editor_ui_group_exit"] = "도움말 및 종료";

            // Five text-field boundary and empty-field messages. Each of the seven languages here
            // sets all five, and Add sets them for the other three, so none of these keys falls
            // back. This key is separate from editor_empty, so changing one does not change the
            // other.
            _japanese["input_start_of_line"] = "行頭";
            _japanese["input_end_of_line"] = "行末";
            _japanese["input_start_of_document"] = "文書の先頭";
            _japanese["input_end_of_document"] = "文書の末尾";
            _japanese["input_empty"] = "空";
            // The Spanish values for the same five keys follow the same layout. A missing line
            // here would make just that message English.
            _spanish["input_start_of_line"] = "Inicio de línea";
            _spanish["input_end_of_line"] = "Fin de línea";
            _spanish["input_start_of_document"] = "Inicio del documento";
            _spanish["input_end_of_document"] = "Final del documento";
            _spanish["input_empty"] = "Vacío";
            _french["input_start_of_line"] = "Début de ligne";
            _french["input_end_of_line"] = "Fin de ligne";
            _french["input_start_of_document"] = "Début du document";
            _french["input_end_of_document"] = "Fin du document";
            _french["input_empty"] = "Vide";
            _italian["input_start_of_line"] = "Inizio riga";
            _italian["input_end_of_line"] = "Fine della riga";
            _italian["input_start_of_document"] = "Inizio documento";
            _italian["input_end_of_document"] = "Fine documento";
            _italian["input_empty"] = "Vuoto";
            _portuguese["input_start_of_line"] = "Início da linha";
            _portuguese["input_end_of_line"] = "Fim da linha";
            _portuguese["input_start_of_document"] = "Início do documento";
            _portuguese["input_end_of_document"] = "Fim do documento";
            _portuguese["input_empty"] = "Vazio";
            // Traditional Chinese uses its own terms here. The Simplified Chinese values come from
            // Add.
            _traditionalChinese["input_start_of_line"] = "行首";
            _traditionalChinese["input_end_of_line"] = "行尾";
            _traditionalChinese["input_start_of_document"] = "文件開頭";
            _traditionalChinese["input_end_of_document"] = "文件結尾";
            _traditionalChinese["input_empty"] = "空白";
            _korean["input_start_of_line"] = "줄 시작";
            _korean["input_end_of_line"] = "줄 끝";
            _korean["input_start_of_document"] = "문서 시작";
            _korean["input_end_of_document"] = "문서 끝";
            _korean["input_empty"] = "비어 있음";

            // Only these four file-browser actions are translated for the seven languages. Back,
            // forward, up, path, search, file name, folder and select exist only through Add, so
            // in these languages a file browser mixes translated and English labels.
            _japanese["filebrowser_select_all"] = "すべて選択";
            _japanese["filebrowser_deselect_all"] = "すべて選択解除";
            _japanese["filebrowser_new_folder"] = "新しいフォルダー";
            _japanese["filebrowser_rename"] = "名前の変更";
            _spanish["filebrowser_select_all"] = "Seleccionar todo";
            _spanish["filebrowser_deselect_all"] = "Deseleccionar todo";
            _spanish["filebrowser_new_folder"] = "Nueva carpeta";
            _spanish["filebrowser_rename"] = "Cambiar nombre";
            _french["filebrowser_select_all"] = "Tout sélectionner";
            _french["filebrowser_deselect_all"] = "Tout désélectionner";
            _french["filebrowser_new_folder"] = "Nouveau dossier";
            _french["filebrowser_rename"] = "Renommer";
            _italian["filebrowser_select_all"] = "Seleziona tutto";
            _italian["filebrowser_deselect_all"] = "Deseleziona tutto";
            _italian["filebrowser_new_folder"] = "Nuova cartella";
            _italian["filebrowser_rename"] = "Rinomina";
            _portuguese["filebrowser_select_all"] = "Selecionar tudo";
            _portuguese["filebrowser_deselect_all"] = "Desmarcar tudo";
            _portuguese["filebrowser_new_folder"] = "Nova pasta";
            _portuguese["filebrowser_rename"] = "Renomear";
            _traditionalChinese["filebrowser_select_all"] = "全選";
            _traditionalChinese["filebrowser_deselect_all"] = "取消全選";
            _traditionalChinese["filebrowser_new_folder"] = "新增資料夾";
            _traditionalChinese["filebrowser_rename"] = "重新命名";
            // Korean completes the four translated file-browser keys. Lookups for any other
            // filebrowser_ key in Korean return the English text.
            _korean["filebrowser_select_all"] = "모두 선택";
            _korean["filebrowser_deselect_all"] = "모두 선택 해제";
            _korean["filebrowser_new_folder"] = "새 폴더";
            _korean["filebrowser_rename"] = "이름 바꾸기";

            // The main Japanese block starts here and covers the screens, modes and editor
            // messages. Values are plain literals; only the {n} placeholders are interpreted, and
            // only when the text is fetched through Get with arguments.
            _japanese["accessibility_off"] = "アクセシビリティ：オフ";
            _japanese["accessibility_on"] = "アクセシビリティ：オン";
            _japanese["autoplay_returning"] = "トラック選択に戻る";
            // A long help sentence with no placeholders. Get with extra arguments would return it
            // unchanged, because unused arguments are ignored.
            _japanese["calibration_help"] = "上、下: ナビゲートします。左、右: スライダーを調整します。スペース：タップビート。 「アクティブ化」と入力します。エスケープ: キャンセルします。";
            _japanese["calibration_scroll_mode"] = "スクロールモード";
            _japanese["cards_back"] = "戻る";
            _japanese["cards_buypack"] = "パックを購入する";
            // Three placeholders, so formatting needs at least three arguments. With two, Get with
            // arguments returns this template with its braces.
            _japanese["cards_card_named"] = "カード {0}: {1}。 {2}";
            // One placeholder, for the remaining count. The number's text comes from the
            // argument's own formatting.
            _japanese["cards_chest_progress"] = "残り {0} 回クリック";
            _japanese["cards_chest_wait"] = "まだ準備ができていません。ちょっと待ってください。";
            _japanese["cards_demon"] = "悪魔を召喚する";
            // Three placeholders, filled in the same argument order as the English template.
            _japanese["cards_demon_wants"] = "悪魔が望んでいる: {0}、{1}、{2}";
            // Three placeholders, in the same positions as in the other languages.
            _japanese["cards_detail"] = "カード: {0}。説明: {1}。日付: {2}";
            _japanese["cards_detail_buy"] = "買う";
            _japanese["cards_detail_close"] = "近い";
            _japanese["cards_detail_knock"] = "ノック";
            _japanese["cards_detail_turd"] = "糞にリサイクルする";
            // This value equals the English one in every table, so the result does not change with
            // the language.
            _japanese["cards_flippy_back"] = "Trombone Champ";
            _japanese["cards_flippy_browse"] = "カードが 4 枚あります。矢印を使用して参照し、Enter を使用して反転します。";
            _japanese["cards_locked"] = "所有していない";
            _japanese["cards_opened"] = "カードコレクション";
            _japanese["cards_opening"] = "Enter キーを押して続行します。";
            // One placeholder, so a single argument fully formats it.
            _japanese["cards_owned_count"] = "所有: {0}";
            _japanese["cards_previously_owned"] = "以前所有していた";
            _japanese["cards_sack"] = "開いた袋";
            _japanese["cards_secret_hint"] = "シークレットカード。ノックアクションを選択し、Enter キーを繰り返し押します。";
            _japanese["charselect_char"] = "キャラクター: {0}";
            _japanese["charselect_opened"] = "キャラクターセレクト";
            _japanese["charselect_sfx"] = "サウンド: {0}";
            _japanese["charselect_tromb"] = "トロンボーン: {0}";
            _japanese["charselectmp_control"] = "コントロール: {0}";
            _japanese["charselectmp_hint"] = "Pを押してプレーヤーを切り替えます。変化する矢印。確定するには Enter キーを押し、戻るには Esc キーを押します。";
            // One placeholder, for the player count.
            _japanese["charselectmp_opened"] = "マルチプレイヤーキャラクター選択。 {0} 人のプレイヤー。";
            _japanese["charselectmp_player"] = "プレーヤー {0}";
            // Two placeholders: the player number, then the value.
            _japanese["charselectmp_value"] = "プレーヤー {0}: {1}";
            _japanese["charselectmp_vibe"] = "雰囲気: {0}";
            _japanese["chest"] = "胸";
            _japanese["credits_opened"] = "エンディングクレジット。 Enter または Escape を押してスキップします。";
            _japanese["credits_panel_opened"] = "クレジット";
            _japanese["credits_skip"] = "クレジットのスキップ";
            // One placeholder; callers pass the state text, and formatting inserts it as-is.
            _japanese["editor_autotoot"] = "自動トゥート: {0}";
            // Two placeholders, indexed like the English template: {0} then {1}.
            _japanese["editor_beat"] = "{0} を打ちます、{1} 秒";
            _japanese["editor_bgevent_count"] = "{0} バックグラウンド イベント";
            _japanese["editor_bgevent_popup"] = "バックグラウンドイベント。 1 ～ 8 のキーでタイプを選択します。";
            // Browse-mode on and off messages are separate keys, so each state can be announced
            // independently.
            _japanese["editor_ui_mode_on"] = "エディター画面の閲覧モード";
            _japanese["workshop_upload_view_item"] = "ワークショップ項目を表示";
            _japanese["workshop_upload_open_agreement"] = "ワークショップ法的契約を開く";
            _japanese["ui_close"] = "閉じる";
            _japanese["editor_ui_mode_off"] = "エディター画面の閲覧モードを終了しました";
            _japanese["editor_ui_new_track"] = "新しいトラック";
            _japanese["editor_ui_load_track"] = "トラックを読み込む";
            _japanese["editor_ui_save_track"] = "保存";
            _japanese["editor_ui_save_as"] = "名前を付けて保存";
            _japanese["editor_ui_package"] = "レベルをパッケージ化";
            _japanese["editor_ui_play_test"] = "テスト再生";
            _japanese["editor_ui_workshop"] = "Steam ワークショップ";
            _japanese["editor_package_path"] = "パッケージフォルダー";
            _japanese["editor_package_change_path"] = "パッケージフォルダーを選択";
            _japanese["editor_package_revert_path"] = "既定のパッケージフォルダーに戻す";
            _japanese["editor_package_confirm"] = "パッケージ化";
            _japanese["editor_bgevent_category"] = "背景イベントのカテゴリー";
            _japanese["editor_bgevent_option"] = "背景イベントの項目";
            _japanese["editor_ui_quit"] = "エディターを終了";
            _japanese["editor_ui_help"] = "ヘルプ";
            // One placeholder, for the panel name.
            _japanese["editor_ui_panel"] = "パネル: {0}";
            _japanese["editor_ui_track_information"] = "トラック情報";
            _japanese["editor_ui_delete_selection"] = "選択マーカー間のオブジェクトを削除";
            _japanese["editor_stat_notes"] = "ノート数";
            _japanese["editor_stat_lyrics"] = "歌詞数";
            _japanese["editor_stat_bgevents"] = "背景イベント数";
            _japanese["editor_stat_improvzones"] = "即興ゾーン数";
            _japanese["editor_stat_length"] = "長さ";
            _japanese["editor_stat_srank"] = "Sランク最大スコア";
            _japanese["editor_stat_absmax"] = "絶対最大スコア";
            _japanese["editor_ui_load_audio"] = "音声を読み込む";
            _japanese["editor_ui_play_audio"] = "音声を再生";
            _japanese["editor_ui_pause_audio"] = "音声を一時停止";
            _japanese["editor_ui_rewind"] = "先頭に戻る";
            _japanese["editor_ui_fast_forward"] = "末尾に移動";
            // One placeholder. This key is distinct from editor_audio_speed, so both must be kept
            // in step if their wording should match.
            _japanese["editor_ui_speed"] = "再生速度: {0}";
            _japanese["editor_ui_mute"] = "音声をミュートまたは復元";
            _japanese["editor_grid"] = "グリッド: {0}";
            _japanese["editor_hint"] = "スペース: 再生/停止。左/右: 再生ヘッドを移動します。 N: 新しいノート。削除：削除します。 Ctrl+Z: 元に戻します。 Ctrl+C/V: コピー/ペースト。 Ctrl+プラス/マイナス: ズーム。";
            _japanese["editor_improvzone_count"] = "{0} 個の即興ゾーン";
            _japanese["editor_lyric_count"] = "{0}の歌詞";
            _japanese["editor_lyric_popup"] = "歌詞入力。テキストを入力し、Enter を押して確認します。";
            _japanese["editor_modal_hint"] = "確定するには Enter キーを押し、キャンセルするには Esc キーを押します。";
            _japanese["editor_note_count"] = "{0} 個のメモ";
            _japanese["editor_note_deselected"] = "選択が解除されたメモ";
            // The placeholders appear in the order {1}, {0}, {2}, {3}, {4}. Composite formatting
            // substitutes by index, so callers pass arguments in the same order for every
            // language, and the text still reads naturally here.
            _japanese["editor_note_info"] = "{1} の注記 {0}: 開始 {2} 秒、長さ {3} 秒、ピッチ変更 {4}";
            _japanese["editor_note_length"] = "長さ {0} 秒";
            _japanese["editor_note_pitch"] = "ピッチ変更 {0}";
            _japanese["editor_note_time"] = "時間: {0} 秒";
            _japanese["editor_opened"] = "トゥートメーカー編集者";
            _japanese["editor_playing"] = "遊ぶ";
            _japanese["editor_stopped"] = "停止しました";
            // Three placeholders: note count, length in beats, and length in seconds.
            _japanese["editor_track_info"] = "音符: {0}、長さ: {1} 拍 ({2} 秒)";
            _japanese["editor_zoom"] = "ズーム: {0}";
            _japanese["editor_empty"] = "空";
            // Five placeholders; {2} is the lyric text itself. Braces typed by a user into that
            // lyric are not interpreted, because only the template is parsed.
            _japanese["editor_lyric_info"] = "歌詞 {0}/{1}: {2}。拍 {3}、{4} 秒";
            _japanese["editor_bgevent_info"] = "背景イベント {0}/{1}: {2}。拍 {3}、{4} 秒";
            // Six placeholders, {0} through {5}. A caller supplying five arguments gets this raw
            // template back from the catch path.
            _japanese["editor_improvzone_info"] = "即興ゾーン {0}/{1}: 拍 {2} から長さ {3} 拍。{4} 秒から {5} 秒";
            _japanese["finallevel_opened"] = "最後のシーン。 Enter または Escape を押してスキップします。";
            _japanese["gameplay_finished"] = "曲が完成しました";
            _japanese["gameplay_improv_end"] = "インプロゾーン終了";
            _japanese["gameplay_improv_start"] = "インプロゾーン";
            _japanese["gameplay_started"] = "曲が始まりました";
            _japanese["home_opened"] = "メインメニュー";
            _japanese["howtoplay_opened"] = "遊び方";
            // Two placeholders: current page and page count.
            _japanese["howtoplay_page"] = "ページ {0}/{1}";
            _japanese["language_changing"] = "言語が変更されました";
            _japanese["levelselect_autoplay"] = "自動再生: {0}";
            _japanese["levelselect_confirm_ok"] = "確認する";
            _japanese["levelselect_delete"] = "消去";
            // One placeholder, for the difficulty value.
            _japanese["levelselect_difficulty"] = "難易度{0}";
            _japanese["levelselect_favorite"] = "お気に入り";
            _japanese["levelselect_leaderboard"] = "リーダーボード";
            _japanese["levelselect_noscore"] = "スコアなし";
            _japanese["levelselect_opened"] = "トラック選択";
            _japanese["levelselect_play"] = "遊ぶ";
            _japanese["levelselect_practice"] = "練習する";
            _japanese["levelselect_random"] = "ランダム";
            _japanese["levelselect_sort"] = "並べ替え: {0}";
            _japanese["levelselect_submenu_closed"] = "トラック選択に戻る";
            _japanese["levelselect_submenu_opened"] = "オプション";
            _japanese["levelselect_turbo"] = "ターボ";
            _japanese["loading_screen"] = "読み込み中";
            _japanese["lock_close"] = "近い";
            _japanese["lock_closed"] = "ロックパネルを閉じた状態";
            _japanese["lock_key"] = "キー {0}";
            _japanese["lock_key_has"] = "キーが利用可能";
            _japanese["lock_key_locked"] = "ロックされています";
            _japanese["lock_key_open"] = "開いた";
            _japanese["lock_opened"] = "ロック。 2 つのキーと閉じるボタン。";
            _japanese["lyrics_off"] = "歌詞の読み上げ：オフ";
            _japanese["lyrics_on"] = "歌詞の読み上げ：オン";
            _japanese["mod_loaded"] = "トロンボーン チャンプ アクセシビリティがロードされました。";
            _japanese["mode_autocorrect"] = "自動修正モード";
            _japanese["mode_autoplay"] = "自動再生モード";
            _japanese["mode_freeplay"] = "フリープレイモード";
            _japanese["mode_original"] = "オリジナルモード";
            // One placeholder, typically filled with the text of one of the mode keys above.
            _japanese["mode_switched"] = "モード: {0}";
            _japanese["notereader_eighth"] = "八分音符";
            _japanese["notereader_half"] = "二分音符";
            _japanese["notereader_note_count"] = "{0} 音";
            _japanese["notereader_off"] = "譜読み：オフ";
            _japanese["notereader_on"] = "譜読み：オン";
            // One placeholder, for the phrase description.
            _japanese["notereader_phrase"] = "次のフレーズ：{0}";
            _japanese["notereader_quarter"] = "四分音符";
            _japanese["notereader_sixteenth"] = "十六分音符";
            // Two placeholders, for the start and end of a slide.
            _japanese["notereader_slide"] = "{0} から {1}";
            _japanese["pause_opened"] = "一時停止中";
            _japanese["piano_announce_off"] = "ピアノ音名の読み上げ：オフ";
            _japanese["piano_announce_on"] = "ピアノ音名の読み上げ：オン";
            _japanese["playtest_opened"] = "プレイテスト";
            _japanese["points_grade"] = "グレード: {0}";
            _japanese["points_prev_high"] = "過去のベスト: {0}";
            _japanese["points_results"] = "結果";
            _japanese["points_score"] = "スコア: {0}";
            _japanese["quit_dialog"] = "ゲームを終了する";
            _japanese["radio_selected"] = "選択済み";
            _japanese["radio_unselected"] = "未選択";
            _japanese["saveslot_empty"] = "空の";
            _japanese["saveslot_screen"] = "スロットを保存する";
            // One placeholder, for the slot identifier.
            _japanese["saveslot_select"] = "{0} を保存";
            _japanese["settings_language"] = "言語";
            _japanese["settings_latency"] = "レイテンシのキャリブレーション";
            _japanese["settings_mouse_direction"] = "マウスの方向";
            _japanese["settings_not_found"] = "設定が見つかりません";
            _japanese["settings_opened"] = "設定";
            _japanese["settings_saved"] = "設定が保存されました";
            _japanese["sort_alpha"] = "アルファベット順";
            _japanese["sort_default"] = "デフォルト";
            _japanese["sort_difficulty"] = "困難";
            _japanese["sort_length"] = "長さ";
            _japanese["sort_tag"] = "タグ";
            _japanese["story_intro"] = "イントロの話。 Esc キーまたは Enter キーを押してスキップします。";
            _japanese["toggle_off"] = "オフ";
            _japanese["toggle_on"] = "の上";
            _japanese["tootvessel_gridcard_hint"] = "カードグリッド。 Enter キーを押してカードを選択します。";
            _japanese["tootvessel_latch_failed"] = "ロックされています";
            // Only {0} is substituted. The total of five latches is fixed text in this and every
            // other language.
            _japanese["tootvessel_latch_progress"] = "ラッチ {0}/5";
            // One placeholder, for the number of S scores. The latch count of five is fixed text.
            _japanese["tootvessel_latch_score"] = "あなたは {0} 個の S スコアを持っています。ラッチ5個。";
            _japanese["tootvessel_opened"] = "トゥート血管";
            _japanese["tootvessel_orb_hint"] = "オーブ。 Enter を押して対話します。";
            _japanese["tootvessel_postgame_opened"] = "ゲーム後の部屋";
            _japanese["tutorial_intro"] = "チュートリアル。左、右で移動します。を入力して開始します。";
            _japanese["tutorial_play_ready"] = "Enter を押してゲームを開始します。";
            _japanese["ui_cancel"] = "キャンセル";
            _japanese["ui_confirm"] = "確認する";
            _japanese["ui_delete"] = "消去";
            _japanese["ui_options"] = "その他のオプション";
            _japanese["ui_no"] = "いいえ";
            _japanese["ui_yes"] = "はい";

            // The Spanish block follows, with the same keys as the Japanese one. Any key omitted
            // here would fall back to English for Spanish players only.
            _spanish["accessibility_off"] = "Accesibilidad: desactivada";
            _spanish["accessibility_on"] = "Accesibilidad: activada";
            _spanish["autoplay_returning"] = "Volviendo a la selección de pistas";
            _spanish["calibration_help"] = "Arriba, Abajo: navegar. Izquierda, Derecha: ajusta el control deslizante. Espacio: toque el ritmo. Ingresar: activar. Escapar: cancelar.";
            _spanish["calibration_scroll_mode"] = "Modo de desplazamiento";
            _spanish["cards_back"] = "Atrás";
            _spanish["cards_buypack"] = "Comprar paquete";
            // Three placeholders in the same order as English, so the same argument list formats
            // every language.
            _spanish["cards_card_named"] = "Tarjeta {0}: {1}. {2}";
            _spanish["cards_chest_progress"] = "Quedan {0} clics";
            _spanish["cards_chest_wait"] = "Aún no estoy listo. Espera un momento.";
            _spanish["cards_demon"] = "Invocar demonio";
            // Three placeholders; passing fewer returns the unformatted template.
            _spanish["cards_demon_wants"] = "El demonio quiere: {0}, {1}, {2}";
            _spanish["cards_detail"] = "Tarjeta: {0}. Descripción: {1}. Fecha: {2}";
            _spanish["cards_detail_buy"] = "Comprar";
            _spanish["cards_detail_close"] = "Cerca";
            _spanish["cards_detail_knock"] = "Golpear";
            _spanish["cards_detail_turd"] = "Reciclar a mierda";
            _spanish["cards_flippy_back"] = "Trombone Champ";
            _spanish["cards_flippy_browse"] = "Tienes 4 cartas. Utilice las flechas para navegar, Intro para voltear.";
            _spanish["cards_locked"] = "No propiedad";
            _spanish["cards_opened"] = "Colección de tarjetas";
            _spanish["cards_opening"] = "Presione Entrar para continuar.";
            _spanish["cards_owned_count"] = "Propiedad: {0}";
            _spanish["cards_previously_owned"] = "Propiedad anterior";
            _spanish["cards_sack"] = "saco abierto";
            _spanish["cards_secret_hint"] = "Tarjeta secreta. Seleccione la acción de golpe y presione Enter repetidamente.";
            _spanish["charselect_char"] = "Personaje: {0}";
            _spanish["charselect_opened"] = "Seleccionar personaje";
            _spanish["charselect_sfx"] = "Sonido: {0}";
            _spanish["charselect_tromb"] = "Trombón: {0}";
            _spanish["charselectmp_control"] = "Controlar: {0}";
            _spanish["charselectmp_hint"] = "Pulsa P para cambiar de jugador. Flechas para cambiar. Ingrese para confirmar, Escape para regresar.";
            _spanish["charselectmp_opened"] = "Selección de personaje multijugador. {0} jugadores.";
            _spanish["charselectmp_player"] = "Jugador {0}";
            _spanish["charselectmp_value"] = "Jugador {0}: {1}";
            _spanish["charselectmp_vibe"] = "Ambiente: {0}";
            _spanish["chest"] = "Pecho";
            _spanish["credits_opened"] = "Créditos de cierre. Presione Enter o Escape para omitir.";
            _spanish["credits_panel_opened"] = "Créditos";
            _spanish["credits_skip"] = "Saltarse créditos";
            _spanish["editor_autotoot"] = "Toque automático: {0}";
            _spanish["editor_beat"] = "Batir {0}, {1} segundos";
            _spanish["editor_bgevent_count"] = "{0} eventos en segundo plano";
            _spanish["editor_bgevent_popup"] = "Evento de fondo. Teclas 1 a 8 para elegir tipo.";
            // Browse-mode keys are set explicitly for this language. They are returned verbatim
            // and never reach the English fallback.
            _spanish["editor_ui_mode_on"] = "Editor interface browse mode";
            _spanish["workshop_upload_view_item"] = "Ver elemento de Workshop";
            _spanish["workshop_upload_open_agreement"] = "Abrir acuerdo legal de Workshop";
            _spanish["ui_close"] = "Cerrar";
            _spanish["editor_ui_track_information"] = "Información de la pista";
            _spanish["editor_ui_delete_selection"] = "Eliminar objetos entre marcadores de selección";
            _spanish["editor_stat_notes"] = "Notas";
            _spanish["editor_stat_lyrics"] = "Letras";
            _spanish["editor_stat_bgevents"] = "Eventos de fondo";
            _spanish["editor_stat_improvzones"] = "Zonas de improvisación";
            _spanish["editor_stat_length"] = "Duración";
            _spanish["editor_stat_srank"] = "Máximo de rango S";
            _spanish["editor_stat_absmax"] = "Máximo absoluto";
            _spanish["editor_ui_mode_off"] = "Editor interface browse mode off";
            _spanish["editor_ui_new_track"] = "New track";
            _spanish["editor_ui_load_track"] = "Load track";
            _spanish["editor_ui_save_track"] = "Save";
            _spanish["editor_ui_save_as"] = "Save as";
            _spanish["editor_ui_package"] = "Package level";
            _spanish["editor_ui_play_test"] = "Test play";
            _spanish["editor_ui_workshop"] = "Steam Workshop";
            _spanish["editor_package_path"] = "Carpeta del paquete";
            _spanish["editor_package_change_path"] = "Elegir carpeta del paquete";
            _spanish["editor_package_revert_path"] = "Restaurar carpeta predeterminada";
            _spanish["editor_package_confirm"] = "Empaquetar";
            _spanish["editor_bgevent_category"] = "Categoría de evento de fondo";
            _spanish["editor_bgevent_option"] = "Opción de evento de fondo";
            _spanish["editor_ui_quit"] = "Quit editor";
            _spanish["editor_ui_help"] = "Help";
            // One placeholder, for the panel name.
            _spanish["editor_ui_panel"] = "Panel: {0}";
            _spanish["editor_ui_load_audio"] = "Load audio";
            _spanish["editor_ui_play_audio"] = "Play audio";
            _spanish["editor_ui_pause_audio"] = "Pause audio";
            _spanish["editor_ui_rewind"] = "Rewind";
            _spanish["editor_ui_fast_forward"] = "Jump to end";
            _spanish["editor_ui_speed"] = "Playback speed: {0}";
            _spanish["editor_ui_mute"] = "Mute or restore audio";
            _spanish["editor_grid"] = "Cuadrícula: {0}";
            _spanish["editor_hint"] = "Espacio: reproducir/detener. Izquierda/Derecha: mueve el cursor de reproducción. N: nueva nota. Eliminar: eliminar. Ctrl+Z: deshacer. Ctrl+C/V: copiar/pegar. Ctrl+Más/Menos: zoom.";
            _spanish["editor_improvzone_count"] = "{0} zonas de improvisación";
            _spanish["editor_lyric_count"] = "{0} letras";
            _spanish["editor_lyric_popup"] = "Entrada lírica. Escriba el texto, Ingrese para confirmar.";
            _spanish["editor_modal_hint"] = "Ingrese para confirmar, Escape para cancelar.";
            _spanish["editor_note_count"] = "{0} notas";
            _spanish["editor_note_deselected"] = "Nota deseleccionada";
            // The placeholders run in natural order here, while the Japanese template reorders
            // them. Both work with the same arguments because substitution is by index.
            _spanish["editor_note_info"] = "Nota {0} de {1}: inicio {2} segundos, duración {3} segundos, cambio de tono {4}";
            _spanish["editor_note_length"] = "Duración {0} segundos";
            _spanish["editor_note_pitch"] = "Cambio de tono {0}";
            _spanish["editor_note_time"] = "Tiempo {0} segundos";
            _spanish["editor_opened"] = "editor fabricante de juguetes";
            _spanish["editor_playing"] = "Jugando";
            _spanish["editor_stopped"] = "Interrumpido";
            // Three placeholders: note count, beats, and seconds.
            _spanish["editor_track_info"] = "Notas: {0}, duración: {1} tiempos ({2} segundos)";
            _spanish["editor_zoom"] = "Zoom: {0}";
            _spanish["editor_empty"] = "vacío";
            _spanish["editor_lyric_info"] = "Letra {0} de {1}: {2}. Compás {3}, {4} segundos";
            _spanish["editor_bgevent_info"] = "Evento de fondo {0} de {1}: {2}. Compás {3}, {4} segundos";
            // Six placeholders, {0} through {5}; callers must supply all six for formatted output.
            _spanish["editor_improvzone_info"] = "Zona de improvisación {0} de {1}: comienza en el compás {2}, duración {3} compases. De {4} a {5} segundos";
            _spanish["finallevel_opened"] = "Escena final. Presione Enter o Escape para omitir.";
            _spanish["gameplay_finished"] = "Canción terminada";
            _spanish["gameplay_improv_end"] = "Zona de improvisación finalizada";
            _spanish["gameplay_improv_start"] = "Zona de improvisación";
            _spanish["gameplay_started"] = "La cancion comenzo";
            _spanish["home_opened"] = "Menú principal";
            _spanish["howtoplay_opened"] = "como jugar";
            // Two placeholders: page and page total.
            _spanish["howtoplay_page"] = "Página {0} de {1}";
            _spanish["language_changing"] = "Idioma cambiado";
            _spanish["levelselect_autoplay"] = "Reproducción automática: {0}";
            _spanish["levelselect_confirm_ok"] = "Confirmar";
            _spanish["levelselect_delete"] = "Borrar";
            // One placeholder, for the difficulty.
            _spanish["levelselect_difficulty"] = "Dificultad {0}";
            _spanish["levelselect_favorite"] = "Favorito";
            _spanish["levelselect_leaderboard"] = "Tabla de clasificación";
            _spanish["levelselect_noscore"] = "Sin puntuación";
            _spanish["levelselect_opened"] = "Seleccionar pista";
            _spanish["levelselect_play"] = "Jugar";
            _spanish["levelselect_practice"] = "Práctica";
            _spanish["levelselect_random"] = "Aleatorio";
            _spanish["levelselect_sort"] = "Ordenar: {0}";
            _spanish["levelselect_submenu_closed"] = "Volver a la pista seleccionar";
            _spanish["levelselect_submenu_opened"] = "Opciones";
            _spanish["levelselect_turbo"] = "Turbo";
            _spanish["loading_screen"] = "Cargando";
            _spanish["lock_close"] = "Cerca";
            _spanish["lock_closed"] = "Panel de bloqueo cerrado";
            _spanish["lock_key"] = "Clave {0}";
            _spanish["lock_key_has"] = "Clave disponible";
            _spanish["lock_key_locked"] = "bloqueado";
            _spanish["lock_key_open"] = "Abierto";
            _spanish["lock_opened"] = "Cerrar con llave. Dos llaves y un botón de cierre.";
            _spanish["lyrics_off"] = "Lectura de letras: desactivada";
            _spanish["lyrics_on"] = "Lectura de letras: activada";
            _spanish["mod_loaded"] = "Accesibilidad del campeón de trombón cargado.";
            _spanish["mode_autocorrect"] = "Modo de autocorrección";
            _spanish["mode_autoplay"] = "Modo de reproducción automática";
            _spanish["mode_freeplay"] = "Modo de juego libre";
            _spanish["mode_original"] = "Modo original";
            _spanish["mode_switched"] = "Modo: {0}";
            _spanish["notereader_eighth"] = "corcheas";
            _spanish["notereader_half"] = "blancas";
            _spanish["notereader_note_count"] = "{0} notas";
            _spanish["notereader_off"] = "Lectura de notas: desactivada";
            _spanish["notereader_on"] = "Lectura de notas: activada";
            _spanish["notereader_phrase"] = "Siguiente frase: {0}";
            _spanish["notereader_quarter"] = "negras";
            _spanish["notereader_sixteenth"] = "semicorcheas";
            // Two placeholders joined by a preposition, for a slide's start and end.
            _spanish["notereader_slide"] = "{0} a {1}";
            _spanish["pause_opened"] = "En pausa";
            _spanish["piano_announce_off"] = "Anuncio de notas de piano: desactivado";
            _spanish["piano_announce_on"] = "Anuncio de notas de piano: activado";
            _spanish["playtest_opened"] = "Prueba de juego";
            _spanish["points_grade"] = "Calificación: {0}";
            _spanish["points_prev_high"] = "Mejor anterior: {0}";
            _spanish["points_results"] = "Resultados";
            _spanish["points_score"] = "Puntuación: {0}";
            _spanish["quit_dialog"] = "Salir del juego";
            _spanish["radio_selected"] = "Seleccionado";
            _spanish["radio_unselected"] = "No seleccionado";
            _spanish["saveslot_empty"] = "Vacío";
            _spanish["saveslot_screen"] = "Guardar espacios";
            _spanish["saveslot_select"] = "Guardar {0}";
            _spanish["settings_language"] = "Idioma";
            _spanish["settings_latency"] = "Calibración de latencia";
            _spanish["settings_mouse_direction"] = "Dirección del ratón";
            _spanish["settings_not_found"] = "No se encontraron configuraciones";
            _spanish["settings_opened"] = "Ajustes";
            _spanish["settings_saved"] = "Configuración guardada";
            _spanish["sort_alpha"] = "Alfabético";
            _spanish["sort_default"] = "Por defecto";
            _spanish["sort_difficulty"] = "Dificultad";
            _spanish["sort_length"] = "Longitud";
            _spanish["sort_tag"] = "Etiqueta";
            _spanish["story_intro"] = "Historia de introducción. Presione Escape o Enter para omitir.";
            _spanish["toggle_off"] = "Apagado";
            _spanish["toggle_on"] = "En";
            _spanish["tootvessel_gridcard_hint"] = "Cuadrícula de tarjetas. Presione Enter para elegir una tarjeta.";
            _spanish["tootvessel_latch_failed"] = "bloqueado";
            // Only {0} is filled; the "5" is literal.
            _spanish["tootvessel_latch_progress"] = "Pestillo {0} de 5";
            _spanish["tootvessel_latch_score"] = "Tienes {0} puntuaciones S. 5 pestillos.";
            _spanish["tootvessel_opened"] = "Vaso de sonido";
            _spanish["tootvessel_orb_hint"] = "Orbe. Presione Enter para interactuar.";
            _spanish["tootvessel_postgame_opened"] = "Sala de juegos";
            _spanish["tutorial_intro"] = "Tutorial. Izquierda, Derecha para navegar. Entra para empezar.";
            _spanish["tutorial_play_ready"] = "Presiona Enter para iniciar el juego.";
            _spanish["ui_cancel"] = "Cancelar";
            _spanish["ui_confirm"] = "Confirmar";
            _spanish["ui_delete"] = "Borrar";
            _spanish["ui_options"] = "Más opciones";
            _spanish["ui_no"] = "No";
            _spanish["ui_yes"] = "Sí";

            _french["accessibility_off"] = "Accessibilité\u00A0: désactivée";
            _french["accessibility_on"] = "Accessibilité\u00A0: activée";
            _french["autoplay_returning"] = "Revenir à la sélection de piste";
            _french["calibration_help"] = "Haut, Bas\u00A0: naviguer. Gauche, Droite\u00A0: ajuster le curseur. Espace\u00A0: appuyez sur le rythme. Entrez : activer. Échapper\u00A0: annuler.";
            _french["calibration_scroll_mode"] = "Mode défilement";
            _french["cards_back"] = "Dos";
            _french["cards_buypack"] = "Acheter le pack";
            // Escapes sit beside placeholders, but each escape becomes a plain character in the
            // literal. So string.Format sees an ordinary character next to {1} and fills it
            // normally.
            _french["cards_card_named"] = "Carte {0}\u00A0:\u00A0{1}. {2}";
            _french["cards_chest_progress"] = "{0}\u00A0clics restants";
            _french["cards_chest_wait"] = "Pas encore prêt. Attendez un instant.";
            _french["cards_demon"] = "Invoquer un démon";
            // Three placeholders after a no-break-spaced colon. The argument order is the same as
            // English.
            _french["cards_demon_wants"] = "Le démon veut\u00A0:\u00A0{0}, {1}, {2}";
            _french["cards_detail"] = "Carte\u00A0:\u00A0{0}. Description\u00A0:\u00A0{1}. Date\u00A0:\u00A0{2}";
            _french["cards_detail_buy"] = "Acheter";
            _french["cards_detail_close"] = "Fermer";
            _french["cards_detail_knock"] = "Frappe";
            _french["cards_detail_turd"] = "Recycler en crotte";
            _french["cards_flippy_back"] = "Trombone Champ";
            _french["cards_flippy_browse"] = "Vous avez 4 cartes. Utilisez les flèches pour parcourir, Entrée pour retourner.";
            _french["cards_locked"] = "N'appartient pas";
            _french["cards_opened"] = "Collection de cartes";
            _french["cards_opening"] = "Appuyez sur Entrée pour continuer.";
            _french["cards_owned_count"] = "Possédé\u00A0: {0}";
            _french["cards_previously_owned"] = "Possédé précédemment";
            _french["cards_sack"] = "Sac ouvert";
            _french["cards_secret_hint"] = "Carte secrète. Sélectionnez l’action de frappe et appuyez plusieurs fois sur Entrée.";
            _french["charselect_char"] = "Personnage\u00A0:\u00A0{0}";
            _french["charselect_opened"] = "Sélection de personnage";
            _french["charselect_sfx"] = "Son\u00A0:\u00A0{0}";
            _french["charselect_tromb"] = "Trombone\u00A0: {0}";
            _french["charselectmp_control"] = "Contrôle\u00A0:\u00A0{0}";
            _french["charselectmp_hint"] = "Appuyez sur P pour changer de joueur. Flèches à changer. Entrez pour confirmer, Échapper pour revenir en arrière.";
            // One placeholder, followed by a no-break space before the noun.
            _french["charselectmp_opened"] = "Sélection de personnage multijoueur. {0}\u00A0joueurs.";
            _french["charselectmp_player"] = "Joueur {0}";
            // Two placeholders, separated by a no-break space and a colon.
            _french["charselectmp_value"] = "Joueur {0}\u00A0: {1}";
            _french["charselectmp_vibe"] = "Ambiance\u00A0:\u00A0{0}";
            _french["chest"] = "Poitrine";
            _french["credits_opened"] = "Générique de clôture. Appuyez sur Entrée ou Échap pour sauter.";
            _french["credits_panel_opened"] = "Crédits";
            _french["credits_skip"] = "Sauter des crédits";
            _french["editor_autotoot"] = "Démarrage automatique\u00A0:\u00A0{0}";
            _french["editor_beat"] = "Battre {0}, {1}\u00A0secondes";
            _french["editor_bgevent_count"] = "{0} événements en arrière-plan";
            _french["editor_bgevent_popup"] = "Événement en arrière-plan. Touches 1 à 8 pour choisir le type.";
            _french["editor_ui_mode_on"] = "Editor interface browse mode";
            _french["workshop_upload_view_item"] = "Voir l’élément Workshop";
            _french["workshop_upload_open_agreement"] = "Ouvrir l’accord légal Workshop";
            _french["ui_close"] = "Fermer";
            _french["editor_ui_track_information"] = "Informations de la piste";
            _french["editor_ui_delete_selection"] = "Supprimer les objets entre les marqueurs de sélection";
            _french["editor_stat_notes"] = "Notes";
            _french["editor_stat_lyrics"] = "Paroles";
            _french["editor_stat_bgevents"] = "Événements d’arrière-plan";
            _french["editor_stat_improvzones"] = "Zones d’improvisation";
            _french["editor_stat_length"] = "Durée";
            _french["editor_stat_srank"] = "Maximum rang S";
            _french["editor_stat_absmax"] = "Maximum absolu";
            _french["editor_ui_mode_off"] = "Editor interface browse mode off";
            _french["editor_ui_new_track"] = "New track";
            _french["editor_ui_load_track"] = "Load track";
            _french["editor_ui_save_track"] = "Save";
            _french["editor_ui_save_as"] = "Save as";
            _french["editor_ui_package"] = "Package level";
            _french["editor_ui_play_test"] = "Test play";
            _french["editor_ui_workshop"] = "Steam Workshop";
            _french["editor_package_path"] = "Dossier du paquet";
            _french["editor_package_change_path"] = "Choisir le dossier du paquet";
            _french["editor_package_revert_path"] = "Rétablir le dossier par défaut";
            _french["editor_package_confirm"] = "Empaqueter";
            _french["editor_bgevent_category"] = "Catégorie d’événement d’arrière-plan";
            _french["editor_bgevent_option"] = "Option d’événement d’arrière-plan";
            _french["editor_ui_quit"] = "Quit editor";
            _french["editor_ui_help"] = "Help";
            _french["editor_ui_panel"] = "Panel: {0}";
            _french["editor_ui_load_audio"] = "Load audio";
            _french["editor_ui_play_audio"] = "Play audio";
            _french["editor_ui_pause_audio"] = "Pause audio";
            _french["editor_ui_rewind"] = "Rewind";
            _french["editor_ui_fast_forward"] = "Jump to end";
            _french["editor_ui_speed"] = "Playback speed: {0}";
            _french["editor_ui_mute"] = "Mute or restore audio";
            _french["editor_grid"] = "Grille\u00A0:\u00A0{0}";
            _french["editor_hint"] = "Espace : lecture/arrêt. Gauche/Droite\u00A0: déplacer la tête de lecture. N : nouvelle note. Supprimer\u00A0: supprimer. Ctrl+Z : annuler. Ctrl+C/V : copier/coller. Ctrl+Plus/Moins : zoom.";
            _french["editor_improvzone_count"] = "{0}\u00A0zones d'improvisation";
            _french["editor_lyric_count"] = "{0} paroles";
            _french["editor_lyric_popup"] = "Entrée des paroles. Tapez le texte, entrez pour confirmer.";
            _french["editor_modal_hint"] = "Entrez pour confirmer, Échap pour annuler.";
            _french["editor_note_count"] = "{0} remarques";
            _french["editor_note_deselected"] = "Remarque désélectionnée";
            // Five placeholders in natural order, each separated from neighbouring words by
            // no-break spaces. Argument order is the same as English.
            _french["editor_note_info"] = "Remarque\u00A0{0} sur\u00A0{1}\u00A0: début {2}\u00A0secondes, durée\u00A0{3}\u00A0secondes, changement de hauteur\u00A0{4}";
            _french["editor_note_length"] = "Durée {0}\u00A0secondes";
            _french["editor_note_pitch"] = "Changement de hauteur {0}";
            _french["editor_note_time"] = "Temps {0}\u00A0secondes";
            _french["editor_opened"] = "Éditeur de fabricants de dents";
            _french["editor_playing"] = "Jouant";
            _french["editor_stopped"] = "Arrêté";
            // Three placeholders with no-break spaces around the colons.
            _french["editor_track_info"] = "Notes\u00A0:\u00A0{0}, durée\u00A0:\u00A0{1} battements ({2}\u00A0secondes)";
            _french["editor_zoom"] = "Zoom\u00A0:\u00A0{0}";
            _french["editor_empty"] = "vide";
            _french["editor_lyric_info"] = "Parole {0} sur {1} : {2}. Temps {3}, {4} secondes";
            _french["editor_bgevent_info"] = "Événement d’arrière-plan {0} sur {1} : {2}. Temps {3}, {4} secondes";
            // Six placeholders. Regular spaces are used before the colon here, unlike most French
            // entries.
            _french["editor_improvzone_info"] = "Zone d’improvisation {0} sur {1} : commence au temps {2}, durée {3} temps. De {4} à {5} secondes";
            _french["finallevel_opened"] = "Scène finale. Appuyez sur Entrée ou Échap pour sauter.";
            _french["gameplay_finished"] = "Chanson terminée";
            _french["gameplay_improv_end"] = "Zone d'improvisation terminée";
            _french["gameplay_improv_start"] = "Zone d'improvisation";
            _french["gameplay_started"] = "La chanson a commencé";
            _french["home_opened"] = "Menu principal";
            _french["howtoplay_opened"] = "Comment jouer";
            // Two placeholders, each preceded by a no-break space.
            _french["howtoplay_page"] = "Page\u00A0{0} sur\u00A0{1}";
            _french["language_changing"] = "Langue modifiée";
            _french["levelselect_autoplay"] = "Lecture automatique\u00A0:\u00A0{0}";
            _french["levelselect_confirm_ok"] = "Confirmer";
            _french["levelselect_delete"] = "Supprimer";
            _french["levelselect_difficulty"] = "Difficulté\u00A0{0}";
            _french["levelselect_favorite"] = "Préféré";
            _french["levelselect_leaderboard"] = "Classement";
            _french["levelselect_noscore"] = "Pas de score";
            _french["levelselect_opened"] = "Sélection de piste";
            _french["levelselect_play"] = "Jouer";
            _french["levelselect_practice"] = "Pratique";
            _french["levelselect_random"] = "Aléatoire";
            _french["levelselect_sort"] = "Trier\u00A0:\u00A0{0}";
            _french["levelselect_submenu_closed"] = "Retour à la sélection de la piste";
            _french["levelselect_submenu_opened"] = "Possibilités";
            _french["levelselect_turbo"] = "Turbo";
            _french["loading_screen"] = "Chargement";
            _french["lock_close"] = "Fermer";
            _french["lock_closed"] = "Panneau de verrouillage fermé";
            _french["lock_key"] = "Clé\u00A0{0}";
            _french["lock_key_has"] = "Clé disponible";
            _french["lock_key_locked"] = "Fermé";
            _french["lock_key_open"] = "Ouvert";
            _french["lock_opened"] = "Verrouillage. Deux clés et un bouton de fermeture.";
            _french["lyrics_off"] = "Lecture des paroles\u00A0: désactivée";
            _french["lyrics_on"] = "Lecture des paroles\u00A0: activée";
            _french["mod_loaded"] = "Trombone Champ Accessibilité chargée.";
            _french["mode_autocorrect"] = "Mode de correction automatique";
            _french["mode_autoplay"] = "Mode de lecture automatique";
            _french["mode_freeplay"] = "Mode de jeu gratuit";
            _french["mode_original"] = "Mode original";
            _french["mode_switched"] = "Mode\u00A0:\u00A0{0}";
            _french["notereader_eighth"] = "croches";
            _french["notereader_half"] = "blanches";
            _french["notereader_note_count"] = "{0} notes";
            _french["notereader_off"] = "Lecture des notes\u00A0: désactivée";
            _french["notereader_on"] = "Lecture des notes\u00A0: activée";
            _french["notereader_phrase"] = "Phrase suivante\u00A0: {0}";
            _french["notereader_quarter"] = "noires";
            _french["notereader_sixteenth"] = "doubles croches";
            _french["notereader_slide"] = "{0} à {1}";
            _french["pause_opened"] = "En pause";
            _french["piano_announce_off"] = "Annonce des notes de piano\u00A0: désactivée";
            _french["piano_announce_on"] = "Annonce des notes de piano\u00A0: activée";
            _french["playtest_opened"] = "Test de jeu";
            _french["points_grade"] = "Note\u00A0:\u00A0{0}";
            _french["points_prev_high"] = "Meilleur précédent\u00A0:\u00A0{0}";
            _french["points_results"] = "Résultats";
            _french["points_score"] = "Note\u00A0:\u00A0{0}";
            _french["quit_dialog"] = "Quitter le jeu";
            _french["radio_selected"] = "Choisi";
            _french["radio_unselected"] = "Non sélectionné";
            _french["saveslot_empty"] = "Vide";
            _french["saveslot_screen"] = "Enregistrer des emplacements";
            _french["saveslot_select"] = "Enregistrer {0}";
            _french["settings_language"] = "Langue";
            _french["settings_latency"] = "Calibrage de la latence";
            _french["settings_mouse_direction"] = "Direction de la souris";
            _french["settings_not_found"] = "Aucun paramètre trouvé";
            _french["settings_opened"] = "Paramètres";
            _french["settings_saved"] = "Paramètres enregistrés";
            _french["sort_alpha"] = "Alphabétique";
            _french["sort_default"] = "Défaut";
            _french["sort_difficulty"] = "Difficulté";
            _french["sort_length"] = "Longueur";
            _french["sort_tag"] = "Étiqueter";
            _french["story_intro"] = "Histoire d'introduction. Appuyez sur Échap ou Entrée pour sauter.";
            _french["toggle_off"] = "Désactivé";
            _french["toggle_on"] = "Sur";
            _french["tootvessel_gridcard_hint"] = "Grille de cartes. Appuyez sur Entrée pour choisir une carte.";
            _french["tootvessel_latch_failed"] = "Fermé";
            _french["tootvessel_latch_progress"] = "Loquet {0} sur 5";
            // One placeholder for the count. The five latches are fixed text.
            _french["tootvessel_latch_score"] = "Vous avez {0}\u00A0scores. 5 loquets.";
            _french["tootvessel_opened"] = "Navire de démarrage";
            _french["tootvessel_orb_hint"] = "Orbe. Appuyez sur Entrée pour interagir.";
            _french["tootvessel_postgame_opened"] = "Salle de jeux après";
            _french["tutorial_intro"] = "Tutoriel. Gauche, Droite pour naviguer. Entrez pour commencer.";
            _french["tutorial_play_ready"] = "Appuyez sur Entrée pour démarrer le jeu.";
            _french["ui_cancel"] = "Annuler";
            _french["ui_confirm"] = "Confirmer";
            _french["ui_delete"] = "Supprimer";
            _french["ui_options"] = "Plus d'options";
            _french["ui_no"] = "Non";
            _french["ui_yes"] = "Oui";

            // The Italian block starts here, with the same keys and placeholder counts as the
            // other directly written languages.
            _italian["accessibility_off"] = "Accessibilità: disattivata";
            _italian["accessibility_on"] = "Accessibilità: attiva";
            _italian["autoplay_returning"] = "Ritorno alla selezione della traccia";
            _italian["calibration_help"] = "Su, Giù: naviga. Sinistra, Destra: regola il cursore. Spazio: tocca battito. Inserisci: attiva. Fuga: annulla.";
            _italian["calibration_scroll_mode"] = "Modalità di scorrimento";
            _italian["cards_back"] = "Indietro";
            _italian["cards_buypack"] = "Acquista il pacchetto";
            // Three placeholders, in English order.
            _italian["cards_card_named"] = "Carta {0}: {1}. {2}";
            _italian["cards_chest_progress"] = "{0} clic rimasti";
            _italian["cards_chest_wait"] = "Non ancora pronto. Aspetta un momento.";
            _italian["cards_demon"] = "Evoca il demone";
            _italian["cards_demon_wants"] = "Il demone vuole: {0}, {1}, {2}";
            _italian["cards_detail"] = "Carta: {0}. Descrizione: {1}. Data: {2}";
            _italian["cards_detail_buy"] = "Acquistare";
            _italian["cards_detail_close"] = "Vicino";
            _italian["cards_detail_knock"] = "Bussa";
            _italian["cards_detail_turd"] = "Riciclare lo sterco";
            _italian["cards_flippy_back"] = "Trombone Champ";
            _italian["cards_flippy_browse"] = "Hai 4 carte. Usa le frecce per navigare, Invio per capovolgere.";
            _italian["cards_locked"] = "Non di proprietà";
            _italian["cards_opened"] = "Raccolta carte";
            _italian["cards_opening"] = "Premere Invio per continuare.";
            _italian["cards_owned_count"] = "Di proprietà: {0}";
            _italian["cards_previously_owned"] = "Di proprietà precedente";
            _italian["cards_sack"] = "Sacco aperto";
            _italian["cards_secret_hint"] = "Carta segreta. Selezionare l'azione di percussione e premere Invio ripetutamente.";
            _italian["charselect_char"] = "Carattere: {0}";
            _italian["charselect_opened"] = "Selezione del personaggio";
            _italian["charselect_sfx"] = "Suono: {0}";
            _italian["charselect_tromb"] = "Trombone: {0}";
            _italian["charselectmp_control"] = "Controllo: {0}";
            _italian["charselectmp_hint"] = "Premi P per cambiare giocatore. Frecce per cambiare. Invio per confermare, Esci per tornare indietro.";
            _italian["charselectmp_opened"] = "Selezione del personaggio multigiocatore. {0} giocatori.";
            _italian["charselectmp_player"] = "Giocatore {0}";
            _italian["charselectmp_value"] = "Giocatore {0}: {1}";
            _italian["charselectmp_vibe"] = "Vibrazione: {0}";
            _italian["chest"] = "Petto";
            _italian["credits_opened"] = "Titoli di chiusura. Premi Invio o Esci per saltare.";
            _italian["credits_panel_opened"] = "Crediti";
            _italian["credits_skip"] = "Saltare i crediti";
            _italian["editor_autotoot"] = "Suono automatico: {0}";
            _italian["editor_beat"] = "Batti {0}, {1} secondi";
            _italian["editor_bgevent_count"] = "{0} eventi in background";
            _italian["editor_bgevent_popup"] = "Evento di fondo. Tasti da 1 a 8 per scegliere la tipologia.";
            _italian["editor_ui_mode_on"] = "Editor interface browse mode";
            _italian["workshop_upload_view_item"] = "Visualizza elemento Workshop";
            _italian["workshop_upload_open_agreement"] = "Apri contratto legale Workshop";
            _italian["ui_close"] = "Chiudi";
            _italian["editor_ui_track_information"] = "Informazioni della traccia";
            _italian["editor_ui_delete_selection"] = "Elimina gli oggetti tra i marcatori di selezione";
            _italian["editor_stat_notes"] = "Note";
            _italian["editor_stat_lyrics"] = "Testi";
            _italian["editor_stat_bgevents"] = "Eventi di sfondo";
            _italian["editor_stat_improvzones"] = "Zone di improvvisazione";
            _italian["editor_stat_length"] = "Durata";
            _italian["editor_stat_srank"] = "Massimo grado S";
            _italian["editor_stat_absmax"] = "Massimo assoluto";
            _italian["editor_ui_mode_off"] = "Editor interface browse mode off";
            _italian["editor_ui_new_track"] = "New track";
            _italian["editor_ui_load_track"] = "Load track";
            _italian["editor_ui_save_track"] = "Save";
            _italian["editor_ui_save_as"] = "Save as";
            _italian["editor_ui_package"] = "Package level";
            _italian["editor_ui_play_test"] = "Test play";
            _italian["editor_ui_workshop"] = "Steam Workshop";
            _italian["editor_package_path"] = "Cartella del pacchetto";
            _italian["editor_package_change_path"] = "Scegli cartella del pacchetto";
            _italian["editor_package_revert_path"] = "Ripristina cartella predefinita";
            _italian["editor_package_confirm"] = "Crea pacchetto";
            _italian["editor_bgevent_category"] = "Categoria evento di sfondo";
            _italian["editor_bgevent_option"] = "Opzione evento di sfondo";
            _italian["editor_ui_quit"] = "Quit editor";
            _italian["editor_ui_help"] = "Help";
            _italian["editor_ui_panel"] = "Panel: {0}";
            _italian["editor_ui_load_audio"] = "Load audio";
            _italian["editor_ui_play_audio"] = "Play audio";
            _italian["editor_ui_pause_audio"] = "Pause audio";
            _italian["editor_ui_rewind"] = "Rewind";
            _italian["editor_ui_fast_forward"] = "Jump to end";
            _italian["editor_ui_speed"] = "Playback speed: {0}";
            _italian["editor_ui_mute"] = "Mute or restore audio";
            _italian["editor_grid"] = "Griglia: {0}";
            _italian["editor_hint"] = "Spazio: riproduci/interrompi. Sinistra/Destra: sposta la testina di riproduzione. N: nuova nota. Cancella: cancella. Ctrl+Z: annulla. Ctrl+C/V: copia/incolla. Ctrl+Più/Meno: zoom.";
            _italian["editor_improvzone_count"] = "{0} zone di improvvisazione";
            _italian["editor_lyric_count"] = "{0} testi";
            _italian["editor_lyric_popup"] = "Ingresso lirico. Digita il testo, Invio per confermare.";
            _italian["editor_modal_hint"] = "Invio per confermare, Esci per annullare.";
            _italian["editor_note_count"] = "{0} note";
            _italian["editor_note_deselected"] = "Nota deselezionata";
            // Five placeholders in natural order.
            _italian["editor_note_info"] = "Nota {0} di {1}: inizio {2} secondi, durata {3} secondi, cambio di intonazione {4}";
            _italian["editor_note_length"] = "Durata {0} secondi";
            _italian["editor_note_pitch"] = "Cambio di tono {0}";
            _italian["editor_note_time"] = "Tempo {0} secondi";
            _italian["editor_opened"] = "Editore di Tootmaker";
            _italian["editor_playing"] = "Giocando";
            _italian["editor_stopped"] = "Fermato";
            _italian["editor_track_info"] = "Note: {0}, durata: {1} battute ({2} secondi)";
            _italian["editor_zoom"] = "Zoom: {0}";
            _italian["editor_empty"] = "vuoto";
            _italian["editor_lyric_info"] = "Testo {0} di {1}: {2}. Battuta {3}, {4} secondi";
            _italian["editor_bgevent_info"] = "Evento di sfondo {0} di {1}: {2}. Battuta {3}, {4} secondi";
            // Six placeholders, {0} through {5}.
            _italian["editor_improvzone_info"] = "Zona di improvvisazione {0} di {1}: inizia alla battuta {2}, durata {3} battute. Da {4} a {5} secondi";
            _italian["finallevel_opened"] = "Scena finale. Premi Invio o Esci per saltare.";
            _italian["gameplay_finished"] = "Canzone finita";
            _italian["gameplay_improv_end"] = "La zona di improvvisazione è terminata";
            _italian["gameplay_improv_start"] = "Zona di improvvisazione";
            _italian["gameplay_started"] = "La canzone è iniziata";
            _italian["home_opened"] = "Menù principale";
            _italian["howtoplay_opened"] = "Come giocare";
            // Two placeholders, page and total.
            _italian["howtoplay_page"] = "Pagina {0} di {1}";
            _italian["language_changing"] = "La lingua è cambiata";
            _italian["levelselect_autoplay"] = "Riproduzione automatica: {0}";
            _italian["levelselect_confirm_ok"] = "Confermare";
            _italian["levelselect_delete"] = "Eliminare";
            _italian["levelselect_difficulty"] = "Difficoltà {0}";
            _italian["levelselect_favorite"] = "Preferito";
            _italian["levelselect_leaderboard"] = "Classifica";
            _italian["levelselect_noscore"] = "Nessun punteggio";
            _italian["levelselect_opened"] = "Seleziona traccia";
            _italian["levelselect_play"] = "Giocare";
            _italian["levelselect_practice"] = "Pratica";
            _italian["levelselect_random"] = "Casuale";
            _italian["levelselect_sort"] = "Ordina: {0}";
            _italian["levelselect_submenu_closed"] = "Torna alla selezione della traccia";
            _italian["levelselect_submenu_opened"] = "Opzioni";
            _italian["levelselect_turbo"] = "Turbo";
            _italian["loading_screen"] = "Caricamento";
            _italian["lock_close"] = "Vicino";
            _italian["lock_closed"] = "Pannello di blocco chiuso";
            _italian["lock_key"] = "Chiave {0}";
            _italian["lock_key_has"] = "Chiave disponibile";
            _italian["lock_key_locked"] = "Bloccato";
            _italian["lock_key_open"] = "Aperto";
            _italian["lock_opened"] = "Serratura. Due chiavi e un pulsante di chiusura.";
            _italian["lyrics_off"] = "Lettura del testo: disattivata";
            _italian["lyrics_on"] = "Lettura del testo: attiva";
            _italian["mod_loaded"] = "Trombone Champ Accessibilità caricata.";
            _italian["mode_autocorrect"] = "Modalità di correzione automatica";
            _italian["mode_autoplay"] = "Modalità di riproduzione automatica";
            _italian["mode_freeplay"] = "Modalità di gioco libera";
            _italian["mode_original"] = "Modalità originale";
            _italian["mode_switched"] = "Modalità: {0}";
            _italian["notereader_eighth"] = "crome";
            _italian["notereader_half"] = "minime";
            _italian["notereader_note_count"] = "{0} note";
            _italian["notereader_off"] = "Lettura delle note: disattivata";
            _italian["notereader_on"] = "Lettura delle note: attiva";
            _italian["notereader_phrase"] = "Frase successiva: {0}";
            _italian["notereader_quarter"] = "semiminime";
            _italian["notereader_sixteenth"] = "semicrome";
            // A preposition precedes {0}, but the arguments are still start then end, as in every
            // language.
            _italian["notereader_slide"] = "da {0} a {1}";
            _italian["pause_opened"] = "In pausa";
            _italian["piano_announce_off"] = "Annuncio delle note del pianoforte: disattivo";
            _italian["piano_announce_on"] = "Annuncio delle note del pianoforte: attivo";
            _italian["playtest_opened"] = "Prova di gioco";
            _italian["points_grade"] = "Voto: {0}";
            _italian["points_prev_high"] = "Migliore precedente: {0}";
            _italian["points_results"] = "Risultati";
            _italian["points_score"] = "Punteggio: {0}";
            _italian["quit_dialog"] = "Esci dal gioco";
            _italian["radio_selected"] = "Selezionato";
            _italian["radio_unselected"] = "Non selezionato";
            _italian["saveslot_empty"] = "Vuoto";
            _italian["saveslot_screen"] = "Salva slot";
            _italian["saveslot_select"] = "Risparmia {0}";
            _italian["settings_language"] = "Lingua";
            _italian["settings_latency"] = "Calibrazione della latenza";
            _italian["settings_mouse_direction"] = "Direzione del mouse";
            _italian["settings_not_found"] = "Nessuna impostazione trovata";
            _italian["settings_opened"] = "Impostazioni";
            _italian["settings_saved"] = "Impostazioni salvate";
            _italian["sort_alpha"] = "Alfabetico";
            _italian["sort_default"] = "Predefinito";
            _italian["sort_difficulty"] = "Difficoltà";
            _italian["sort_length"] = "Lunghezza";
            _italian["sort_tag"] = "Etichetta";
            _italian["story_intro"] = "Storia introduttiva. Premi Esc o Invio per saltare.";
            _italian["toggle_off"] = "Spento";
            _italian["toggle_on"] = "SU";
            _italian["tootvessel_gridcard_hint"] = "Griglia di carte. Premi Invio per scegliere una carta.";
            _italian["tootvessel_latch_failed"] = "Bloccato";
            // Only {0} varies; the total is fixed at five.
            _italian["tootvessel_latch_progress"] = "Chiusura {0} di 5";
            _italian["tootvessel_latch_score"] = "Hai {0} punteggi S. 5 chiavistelli.";
            _italian["tootvessel_opened"] = "Vaso toot";
            _italian["tootvessel_orb_hint"] = "Sfera. Premi Invio per interagire.";
            _italian["tootvessel_postgame_opened"] = "Sala post-giochi";
            _italian["tutorial_intro"] = "Esercitazione. Sinistra, destra per navigare. Inserisci per iniziare.";
            _italian["tutorial_play_ready"] = "Premi Invio per avviare il gioco.";
            _italian["ui_cancel"] = "Cancellare";
            _italian["ui_confirm"] = "Confermare";
            _italian["ui_delete"] = "Eliminare";
            _italian["ui_options"] = "Altre opzioni";
            _italian["ui_no"] = "NO";
            _italian["ui_yes"] = "SÌ";

            // The Portuguese block starts here. The code pt covers both European and Brazilian
            // locale identifiers, so one table serves both.
            _portuguese["accessibility_off"] = "Acessibilidade: desativada";
            _portuguese["accessibility_on"] = "Acessibilidade: ativada";
            _portuguese["autoplay_returning"] = "Voltando à seleção de trilha";
            _portuguese["calibration_help"] = "Para cima, para baixo: navegue. Esquerda, Direita: ajuste o controle deslizante. Espaço: toque na batida. Digite: ativar. Escapar: cancelar.";
            _portuguese["calibration_scroll_mode"] = "Modo de rolagem";
            _portuguese["cards_back"] = "Voltar";
            _portuguese["cards_buypack"] = "Comprar pacote";
            // Three placeholders, same order.
            _portuguese["cards_card_named"] = "Cartão {0}: {1}. {2}";
            _portuguese["cards_chest_progress"] = "{0} cliques restantes";
            _portuguese["cards_chest_wait"] = "Ainda não está pronto. Espere um momento.";
            _portuguese["cards_demon"] = "Convocar demônio";
            _portuguese["cards_demon_wants"] = "O demônio quer: {0}, {1}, {2}";
            _portuguese["cards_detail"] = "Cartão: {0}. Descrição: {1}. Data: {2}";
            _portuguese["cards_detail_buy"] = "Comprar";
            _portuguese["cards_detail_close"] = "Fechar";
            _portuguese["cards_detail_knock"] = "Bater";
            _portuguese["cards_detail_turd"] = "Reciclar em cocô";
            _portuguese["cards_flippy_back"] = "Trombone Champ";
            _portuguese["cards_flippy_browse"] = "Você tem 4 cartas. Use as setas para navegar, Enter para virar.";
            _portuguese["cards_locked"] = "Não pertencente";
            _portuguese["cards_opened"] = "Coleção de cartões";
            _portuguese["cards_opening"] = "Pressione Enter para continuar.";
            _portuguese["cards_owned_count"] = "Propriedade: {0}";
            _portuguese["cards_previously_owned"] = "Propriedade anterior";
            _portuguese["cards_sack"] = "Saco aberto";
            _portuguese["cards_secret_hint"] = "Cartão secreto. Selecione a ação de bater e pressione Enter repetidamente.";
            _portuguese["charselect_char"] = "Personagem: {0}";
            _portuguese["charselect_opened"] = "Seleção de personagem";
            _portuguese["charselect_sfx"] = "Som: {0}";
            _portuguese["charselect_tromb"] = "Trombone: {0}";
            _portuguese["charselectmp_control"] = "Controle: {0}";
            _portuguese["charselectmp_hint"] = "Pressione P para mudar de jogador. Setas para alterar. Enter para confirmar, Escape para voltar.";
            _portuguese["charselectmp_opened"] = "Seleção de personagem multijogador. {0} jogadores.";
            _portuguese["charselectmp_player"] = "Jogador {0}";
            _portuguese["charselectmp_value"] = "Jogador {0}: {1}";
            _portuguese["charselectmp_vibe"] = "Vibração: {0}";
            _portuguese["chest"] = "Peito";
            _portuguese["credits_opened"] = "Fechando créditos. Pressione Enter ou Escape para pular.";
            _portuguese["credits_panel_opened"] = "Créditos";
            _portuguese["credits_skip"] = "Ignorando créditos";
            _portuguese["editor_autotoot"] = "Acionamento automático: {0}";
            _portuguese["editor_beat"] = "Vença {0}, {1} segundos";
            _portuguese["editor_bgevent_count"] = "{0} eventos em segundo plano";
            _portuguese["editor_bgevent_popup"] = "Evento em segundo plano. Teclas 1 a 8 para escolher o tipo.";
            _portuguese["editor_ui_mode_on"] = "Editor interface browse mode";
            _portuguese["workshop_upload_view_item"] = "Ver item da Oficina";
            _portuguese["workshop_upload_open_agreement"] = "Abrir acordo legal da Oficina";
            _portuguese["ui_close"] = "Fechar";
            _portuguese["editor_ui_track_information"] = "Informações da faixa";
            _portuguese["editor_ui_delete_selection"] = "Excluir objetos entre marcadores de seleção";
            _portuguese["editor_stat_notes"] = "Notas";
            _portuguese["editor_stat_lyrics"] = "Letras";
            _portuguese["editor_stat_bgevents"] = "Eventos de fundo";
            _portuguese["editor_stat_improvzones"] = "Zonas de improvisação";
            _portuguese["editor_stat_length"] = "Duração";
            _portuguese["editor_stat_srank"] = "Máximo de classificação S";
            _portuguese["editor_stat_absmax"] = "Máximo absoluto";
            _portuguese["editor_ui_mode_off"] = "Editor interface browse mode off";
            _portuguese["editor_ui_new_track"] = "New track";
            _portuguese["editor_ui_load_track"] = "Load track";
            _portuguese["editor_ui_save_track"] = "Save";
            _portuguese["editor_ui_save_as"] = "Save as";
            _portuguese["editor_ui_package"] = "Package level";
            _portuguese["editor_ui_play_test"] = "Test play";
            _portuguese["editor_ui_workshop"] = "Steam Workshop";
            _portuguese["editor_package_path"] = "Pasta do pacote";
            _portuguese["editor_package_change_path"] = "Escolher pasta do pacote";
            _portuguese["editor_package_revert_path"] = "Restaurar pasta padrão";
            _portuguese["editor_package_confirm"] = "Empacotar";
            _portuguese["editor_bgevent_category"] = "Categoria de evento de fundo";
            _portuguese["editor_bgevent_option"] = "Opção de evento de fundo";
            _portuguese["editor_ui_quit"] = "Quit editor";
            _portuguese["editor_ui_help"] = "Help";
            _portuguese["editor_ui_panel"] = "Panel: {0}";
            _portuguese["editor_ui_load_audio"] = "Load audio";
            _portuguese["editor_ui_play_audio"] = "Play audio";
            _portuguese["editor_ui_pause_audio"] = "Pause audio";
            _portuguese["editor_ui_rewind"] = "Rewind";
            _portuguese["editor_ui_fast_forward"] = "Jump to end";
            _portuguese["editor_ui_speed"] = "Playback speed: {0}";
            _portuguese["editor_ui_mute"] = "Mute or restore audio";
            _portuguese["editor_grid"] = "Grade: {0}";
            _portuguese["editor_hint"] = "Espaço: reproduzir/parar. Esquerda/Direita: move o cursor de reprodução. N: nova nota. Excluir: excluir. Ctrl+Z: desfazer. Ctrl+C/V: copiar/colar. Ctrl+Mais/Menos: zoom.";
            _portuguese["editor_improvzone_count"] = "{0} zonas de improvisação";
            _portuguese["editor_lyric_count"] = "{0} letras";
            _portuguese["editor_lyric_popup"] = "Entrada de letra. Digite o texto, Enter para confirmar.";
            _portuguese["editor_modal_hint"] = "Enter para confirmar, Escape para cancelar.";
            _portuguese["editor_note_count"] = "{0} notas";
            _portuguese["editor_note_deselected"] = "Nota desmarcada";
            // Five placeholders in natural order.
            _portuguese["editor_note_info"] = "Nota {0} de {1}: início {2} segundos, duração {3} segundos, mudança de tom {4}";
            _portuguese["editor_note_length"] = "Duração {0} segundos";
            _portuguese["editor_note_pitch"] = "Mudança de tom {0}";
            _portuguese["editor_note_time"] = "Tempo {0} segundos";
            _portuguese["editor_opened"] = "Editor do Tootmaker";
            _portuguese["editor_playing"] = "Jogando";
            _portuguese["editor_stopped"] = "Parou";
            _portuguese["editor_track_info"] = "Notas: {0}, duração: {1} batidas ({2} segundos)";
            _portuguese["editor_zoom"] = "Zoom: {0}";
            _portuguese["editor_empty"] = "vazio";
            _portuguese["editor_lyric_info"] = "Letra {0} de {1}: {2}. Batida {3}, {4} segundos";
            _portuguese["editor_bgevent_info"] = "Evento de fundo {0} de {1}: {2}. Batida {3}, {4} segundos";
            // Six placeholders, {0} through {5}.
            _portuguese["editor_improvzone_info"] = "Zona de improvisação {0} de {1}: começa na batida {2}, duração de {3} batidas. De {4} a {5} segundos";
            _portuguese["finallevel_opened"] = "Cena final. Pressione Enter ou Escape para pular.";
            _portuguese["gameplay_finished"] = "Música terminada";
            _portuguese["gameplay_improv_end"] = "Zona de improvisação encerrada";
            _portuguese["gameplay_improv_start"] = "Zona de improvisação";
            _portuguese["gameplay_started"] = "A música começou";
            _portuguese["home_opened"] = "Menu principal";
            _portuguese["howtoplay_opened"] = "Como jogar";
            // Two placeholders, page and total.
            _portuguese["howtoplay_page"] = "Página {0} de {1}";
            _portuguese["language_changing"] = "Idioma alterado";
            _portuguese["levelselect_autoplay"] = "Reprodução automática: {0}";
            _portuguese["levelselect_confirm_ok"] = "Confirmar";
            _portuguese["levelselect_delete"] = "Excluir";
            _portuguese["levelselect_difficulty"] = "Dificuldade {0}";
            _portuguese["levelselect_favorite"] = "Favorito";
            _portuguese["levelselect_leaderboard"] = "Tabela de classificação";
            _portuguese["levelselect_noscore"] = "Sem pontuação";
            _portuguese["levelselect_opened"] = "Seleção de trilha";
            _portuguese["levelselect_play"] = "Jogar";
            _portuguese["levelselect_practice"] = "Prática";
            _portuguese["levelselect_random"] = "Aleatório";
            _portuguese["levelselect_sort"] = "Classificar: {0}";
            _portuguese["levelselect_submenu_closed"] = "Voltar à seleção de trilha";
            _portuguese["levelselect_submenu_opened"] = "Opções";
            _portuguese["levelselect_turbo"] = "Turbo";
            _portuguese["loading_screen"] = "Carregando";
            _portuguese["lock_close"] = "Fechar";
            _portuguese["lock_closed"] = "Painel de bloqueio fechado";
            _portuguese["lock_key"] = "Chave {0}";
            _portuguese["lock_key_has"] = "Chave disponível";
            _portuguese["lock_key_locked"] = "Bloqueado";
            _portuguese["lock_key_open"] = "Aberto";
            _portuguese["lock_opened"] = "Trancar. Duas teclas e um botão fechar.";
            _portuguese["lyrics_off"] = "Leitura de letras: desativada";
            _portuguese["lyrics_on"] = "Leitura de letras: ativada";
            _portuguese["mod_loaded"] = "Trombone Champ Acessibilidade carregada.";
            _portuguese["mode_autocorrect"] = "Modo de correção automática";
            _portuguese["mode_autoplay"] = "Modo de reprodução automática";
            _portuguese["mode_freeplay"] = "Modo de jogo grátis";
            _portuguese["mode_original"] = "Modo original";
            _portuguese["mode_switched"] = "Modo: {0}";
            _portuguese["notereader_eighth"] = "colcheias";
            _portuguese["notereader_half"] = "mínimas";
            _portuguese["notereader_note_count"] = "{0} notas";
            _portuguese["notereader_off"] = "Leitura de notas: desativada";
            _portuguese["notereader_on"] = "Leitura de notas: ativada";
            _portuguese["notereader_phrase"] = "Próxima frase: {0}";
            _portuguese["notereader_quarter"] = "semínimas";
            _portuguese["notereader_sixteenth"] = "semicolcheias";
            _portuguese["notereader_slide"] = "{0} para {1}";
            _portuguese["pause_opened"] = "Pausado";
            _portuguese["piano_announce_off"] = "Anúncio de notas de piano: desativado";
            _portuguese["piano_announce_on"] = "Anúncio de notas de piano: ativado";
            _portuguese["playtest_opened"] = "Teste de jogo";
            _portuguese["points_grade"] = "Nota: {0}";
            _portuguese["points_prev_high"] = "Melhor anterior: {0}";
            _portuguese["points_results"] = "Resultados";
            _portuguese["points_score"] = "Pontuação: {0}";
            _portuguese["quit_dialog"] = "Sair do jogo";
            _portuguese["radio_selected"] = "Selecionado";
            _portuguese["radio_unselected"] = "Não selecionado";
            _portuguese["saveslot_empty"] = "Vazio";
            _portuguese["saveslot_screen"] = "Salvar slots";
            _portuguese["saveslot_select"] = "Salvar {0}";
            _portuguese["settings_language"] = "Linguagem";
            _portuguese["settings_latency"] = "Calibração de latência";
            _portuguese["settings_mouse_direction"] = "Direção do mouse";
            _portuguese["settings_not_found"] = "Nenhuma configuração encontrada";
            _portuguese["settings_opened"] = "Configurações";
            _portuguese["settings_saved"] = "Configurações salvas";
            _portuguese["sort_alpha"] = "Alfabético";
            _portuguese["sort_default"] = "Padrão";
            _portuguese["sort_difficulty"] = "Dificuldade";
            _portuguese["sort_length"] = "Comprimento";
            _portuguese["sort_tag"] = "Marcação";
            _portuguese["story_intro"] = "História de introdução. Pressione Escape ou Enter para pular.";
            _portuguese["toggle_off"] = "Desligado";
            _portuguese["toggle_on"] = "Sobre";
            _portuguese["tootvessel_gridcard_hint"] = "Grade de cartão. Pressione Enter para escolher um cartão.";
            _portuguese["tootvessel_latch_failed"] = "Bloqueado";
            // Only {0} is substituted; the total is fixed.
            _portuguese["tootvessel_latch_progress"] = "Trava {0} de 5";
            _portuguese["tootvessel_latch_score"] = "Você tem {0} pontuação S. 5 travas.";
            _portuguese["tootvessel_opened"] = "Navio Toot";
            _portuguese["tootvessel_orb_hint"] = "Esfera. Pressione Enter para interagir.";
            _portuguese["tootvessel_postgame_opened"] = "Sala pós-jogo";
            _portuguese["tutorial_intro"] = "Tutorial. Esquerda, Direita para navegar. Entre para começar.";
            _portuguese["tutorial_play_ready"] = "Pressione Enter para iniciar o jogo.";
            _portuguese["ui_cancel"] = "Cancelar";
            _portuguese["ui_confirm"] = "Confirmar";
            _portuguese["ui_delete"] = "Excluir";
            _portuguese["ui_options"] = "Mais opções";
            _portuguese["ui_no"] = "Não";
            _portuguese["ui_yes"] = "Sim";

            // The Traditional Chinese block starts here and is used only for the zh-Hant code.
            // Simplified Chinese text comes from Add and is stored in a different table.
            _traditionalChinese["accessibility_off"] = "無障礙：關";
            _traditionalChinese["accessibility_on"] = "無障礙：開";
            _traditionalChinese["autoplay_returning"] = "返回曲目選擇";
            _traditionalChinese["calibration_help"] = "向上、向下：導航。左、右：調整滑桿。空間：敲擊節拍。輸入：啟動。逃脫：取消。";
            _traditionalChinese["calibration_scroll_mode"] = "滾動模式";
            _traditionalChinese["cards_back"] = "後退";
            _traditionalChinese["cards_buypack"] = "購買包";
            // Three placeholders, mixed with full-width punctuation that formatting leaves
            // unchanged.
            _traditionalChinese["cards_card_named"] = "卡{0}：{1}。 {2}";
            _traditionalChinese["cards_chest_progress"] = "還剩 {0} 次點擊";
            _traditionalChinese["cards_chest_wait"] = "還沒準備好。稍等。";
            _traditionalChinese["cards_demon"] = "召喚惡魔";
            _traditionalChinese["cards_demon_wants"] = "惡魔想要：{0}、{1}、{2}";
            _traditionalChinese["cards_detail"] = "卡：{0}。描述：{1}。日期：{2}";
            _traditionalChinese["cards_detail_buy"] = "買";
            _traditionalChinese["cards_detail_close"] = "關閉";
            _traditionalChinese["cards_detail_knock"] = "敲";
            _traditionalChinese["cards_detail_turd"] = "回收成糞便";
            _traditionalChinese["cards_flippy_back"] = "Trombone Champ";
            _traditionalChinese["cards_flippy_browse"] = "你有 4 張牌。使用箭頭進行瀏覽，使用 Enter 進行翻轉。";
            _traditionalChinese["cards_locked"] = "不擁有";
            _traditionalChinese["cards_opened"] = "卡牌收藏";
            _traditionalChinese["cards_opening"] = "按 Enter 鍵繼續。";
            _traditionalChinese["cards_owned_count"] = "擁有：{0}";
            _traditionalChinese["cards_previously_owned"] = "以前擁有的";
            _traditionalChinese["cards_sack"] = "打開麻袋";
            _traditionalChinese["cards_secret_hint"] = "秘密卡。選擇敲擊動作並重複按 Enter 鍵。";
            _traditionalChinese["charselect_char"] = "角色：{0}";
            _traditionalChinese["charselect_opened"] = "角色選擇";
            _traditionalChinese["charselect_sfx"] = "聲音：{0}";
            _traditionalChinese["charselect_tromb"] = "長號：{0}";
            _traditionalChinese["charselectmp_control"] = "控制：{0}";
            _traditionalChinese["charselectmp_hint"] = "按 P 切換播放器。箭頭要改變。 Enter 確認，Escape 回傳。";
            _traditionalChinese["charselectmp_opened"] = "多人遊戲角色選擇。 {0} 名玩家。";
            _traditionalChinese["charselectmp_player"] = "玩家{0}";
            // Two placeholders around a full-width colon. Composite formatting treats only braces
            // specially, so any punctuation around the items is kept as typed.
            _traditionalChinese["charselectmp_value"] = "玩家{0}：{1}";
            _traditionalChinese["charselectmp_vibe"] = "氛圍：{0}";
            _traditionalChinese["chest"] = "胸部";
            _traditionalChinese["credits_opened"] = "結束學分。按 Enter 或 Escape 跳過。";
            _traditionalChinese["credits_panel_opened"] = "製作人員";
            _traditionalChinese["credits_skip"] = "跳過學分";
            _traditionalChinese["editor_autotoot"] = "自動嘟嘟聲：{0}";
            // Two placeholders, beat then seconds, with a full-width comma between them.
            _traditionalChinese["editor_beat"] = "拍 {0}，{1} 秒";
            _traditionalChinese["editor_bgevent_count"] = "{0} 個後台事件";
            _traditionalChinese["editor_bgevent_popup"] = "背景事件。鍵 1 至 8 選擇類型。";
            _traditionalChinese["editor_ui_mode_on"] = "Editor interface browse mode";
            _traditionalChinese["workshop_upload_view_item"] = "檢視創意工坊項目";
            _traditionalChinese["workshop_upload_open_agreement"] = "開啟創意工坊法律協議";
            _traditionalChinese["ui_close"] = "關閉";
            _traditionalChinese["editor_ui_track_information"] = "曲目資訊";
            _traditionalChinese["editor_ui_delete_selection"] = "刪除選取標記之間的物件";
            _traditionalChinese["editor_stat_notes"] = "音符數";
            _traditionalChinese["editor_stat_lyrics"] = "歌詞數";
            _traditionalChinese["editor_stat_bgevents"] = "背景事件數";
            _traditionalChinese["editor_stat_improvzones"] = "即興區數";
            _traditionalChinese["editor_stat_length"] = "長度";
            _traditionalChinese["editor_stat_srank"] = "S 評級最高分";
            _traditionalChinese["editor_stat_absmax"] = "絕對最高分";
            _traditionalChinese["editor_ui_mode_off"] = "Editor interface browse mode off";
            _traditionalChinese["editor_ui_new_track"] = "New track";
            _traditionalChinese["editor_ui_load_track"] = "Load track";
            _traditionalChinese["editor_ui_save_track"] = "Save";
            _traditionalChinese["editor_ui_save_as"] = "Save as";
            _traditionalChinese["editor_ui_package"] = "Package level";
            _traditionalChinese["editor_ui_play_test"] = "Test play";
            _traditionalChinese["editor_ui_workshop"] = "Steam Workshop";
            _traditionalChinese["editor_package_path"] = "打包資料夾";
            _traditionalChinese["editor_package_change_path"] = "選擇打包資料夾";
            _traditionalChinese["editor_package_revert_path"] = "還原預設打包資料夾";
            _traditionalChinese["editor_package_confirm"] = "打包";
            _traditionalChinese["editor_bgevent_category"] = "背景事件分類";
            _traditionalChinese["editor_bgevent_option"] = "背景事件選項";
            _traditionalChinese["editor_ui_quit"] = "Quit editor";
            _traditionalChinese["editor_ui_help"] = "Help";
            _traditionalChinese["editor_ui_panel"] = "Panel: {0}";
            _traditionalChinese["editor_ui_load_audio"] = "Load audio";
            _traditionalChinese["editor_ui_play_audio"] = "Play audio";
            _traditionalChinese["editor_ui_pause_audio"] = "Pause audio";
            _traditionalChinese["editor_ui_rewind"] = "Rewind";
            _traditionalChinese["editor_ui_fast_forward"] = "Jump to end";
            _traditionalChinese["editor_ui_speed"] = "Playback speed: {0}";
            _traditionalChinese["editor_ui_mute"] = "Mute or restore audio";
            _traditionalChinese["editor_grid"] = "網格：{0}";
            _traditionalChinese["editor_hint"] = "空格：播放/停止。左/右：移動播放頭。 N：新註。刪除：刪除。 Ctrl+Z：撤銷。 Ctrl+C/V：複製/貼上。 Ctrl+加號/減號：縮放。";
            _traditionalChinese["editor_improvzone_count"] = "{0} 個改進區";
            _traditionalChinese["editor_lyric_count"] = "{0} 歌詞";
            _traditionalChinese["editor_lyric_popup"] = "歌詞輸入。輸入文本，按 Enter 確認。";
            _traditionalChinese["editor_modal_hint"] = "輸入確認，退出取消。";
            _traditionalChinese["editor_note_count"] = "{0} 筆筆記";
            _traditionalChinese["editor_note_deselected"] = "註解已取消選擇";
            // Five placeholders in natural order, inside full-width parentheses.
            _traditionalChinese["editor_note_info"] = "注意第 {0} 個（共 {1} 個）：開始 {2} 秒，長度 {3} 秒，音高變化 {4}";
            _traditionalChinese["editor_note_length"] = "時長 {0} 秒";
            _traditionalChinese["editor_note_pitch"] = "音調變化{0}";
            _traditionalChinese["editor_note_time"] = "時間{0}秒";
            _traditionalChinese["editor_opened"] = "撅嘴製造者編輯";
            _traditionalChinese["editor_playing"] = "演奏";
            _traditionalChinese["editor_stopped"] = "已停止";
            _traditionalChinese["editor_track_info"] = "註：{0}，長度：{1} 拍（{2} 秒）";
            _traditionalChinese["editor_zoom"] = "縮放：{0}";
            _traditionalChinese["editor_empty"] = "空白";
            _traditionalChinese["editor_lyric_info"] = "歌詞 {0}/{1}：{2}。第 {3} 拍，{4} 秒";
            _traditionalChinese["editor_bgevent_info"] = "背景事件 {0}/{1}：{2}。第 {3} 拍，{4} 秒";
            // Six placeholders, {0} through {5}.
            _traditionalChinese["editor_improvzone_info"] = "即興區 {0}/{1}：從第 {2} 拍開始，時長 {3} 拍。{4} 到 {5} 秒";
            _traditionalChinese["finallevel_opened"] = "最後一幕。按 Enter 或 Escape 跳過。";
            _traditionalChinese["gameplay_finished"] = "歌曲完成";
            _traditionalChinese["gameplay_improv_end"] = "即興表演區結束";
            _traditionalChinese["gameplay_improv_start"] = "即興表演區";
            _traditionalChinese["gameplay_started"] = "歌曲開始了";
            _traditionalChinese["home_opened"] = "主選單";
            _traditionalChinese["howtoplay_opened"] = "怎麼玩";
            // Two placeholders, page and total.
            _traditionalChinese["howtoplay_page"] = "第 {0} 頁，共 {1} 頁";
            _traditionalChinese["language_changing"] = "語言已更改";
            _traditionalChinese["levelselect_autoplay"] = "自動播放：{0}";
            _traditionalChinese["levelselect_confirm_ok"] = "確認";
            _traditionalChinese["levelselect_delete"] = "刪除";
            _traditionalChinese["levelselect_difficulty"] = "難度{0}";
            _traditionalChinese["levelselect_favorite"] = "最喜歡的";
            _traditionalChinese["levelselect_leaderboard"] = "排行榜";
            _traditionalChinese["levelselect_noscore"] = "沒有分數";
            _traditionalChinese["levelselect_opened"] = "曲目選擇";
            _traditionalChinese["levelselect_play"] = "玩";
            _traditionalChinese["levelselect_practice"] = "實踐";
            _traditionalChinese["levelselect_random"] = "隨機的";
            _traditionalChinese["levelselect_sort"] = "排序：{0}";
            _traditionalChinese["levelselect_submenu_closed"] = "返回曲目選擇";
            _traditionalChinese["levelselect_submenu_opened"] = "選項";
            _traditionalChinese["levelselect_turbo"] = "渦輪";
            _traditionalChinese["loading_screen"] = "載入中";
            _traditionalChinese["lock_close"] = "關閉";
            _traditionalChinese["lock_closed"] = "鎖面板關閉";
            _traditionalChinese["lock_key"] = "鑰匙{0}";
            _traditionalChinese["lock_key_has"] = "鑰匙可用";
            _traditionalChinese["lock_key_locked"] = "鎖定";
            _traditionalChinese["lock_key_open"] = "已開通";
            _traditionalChinese["lock_opened"] = "鎖。兩個鑰匙和一個關閉按鈕。";
            _traditionalChinese["lyrics_off"] = "歌詞朗讀：關";
            _traditionalChinese["lyrics_on"] = "歌詞朗讀：開";
            _traditionalChinese["mod_loaded"] = "長號冠軍輔助功能已載入。";
            _traditionalChinese["mode_autocorrect"] = "自動更正模式";
            _traditionalChinese["mode_autoplay"] = "自動播放模式";
            _traditionalChinese["mode_freeplay"] = "自由遊玩模式";
            _traditionalChinese["mode_original"] = "原始模式";
            _traditionalChinese["mode_switched"] = "模式：{0}";
            _traditionalChinese["notereader_eighth"] = "八分音符";
            _traditionalChinese["notereader_half"] = "二分音符";
            _traditionalChinese["notereader_note_count"] = "{0} 個音";
            _traditionalChinese["notereader_off"] = "讀譜：關";
            _traditionalChinese["notereader_on"] = "讀譜：開";
            _traditionalChinese["notereader_phrase"] = "下一句：{0}";
            _traditionalChinese["notereader_quarter"] = "四分音符";
            _traditionalChinese["notereader_sixteenth"] = "十六分音符";
            _traditionalChinese["notereader_slide"] = "{0} 到 {1}";
            _traditionalChinese["pause_opened"] = "已暫停";
            _traditionalChinese["piano_announce_off"] = "鋼琴音名朗讀：關";
            _traditionalChinese["piano_announce_on"] = "鋼琴音名朗讀：開";
            _traditionalChinese["playtest_opened"] = "遊戲測試";
            _traditionalChinese["points_grade"] = "年級：{0}";
            _traditionalChinese["points_prev_high"] = "上一個最佳成績：{0}";
            _traditionalChinese["points_results"] = "結果";
            _traditionalChinese["points_score"] = "得分：{0}";
            _traditionalChinese["quit_dialog"] = "退出遊戲";
            _traditionalChinese["radio_selected"] = "已選擇";
            _traditionalChinese["radio_unselected"] = "未選擇";
            _traditionalChinese["saveslot_empty"] = "空的";
            _traditionalChinese["saveslot_screen"] = "保存插槽";
            _traditionalChinese["saveslot_select"] = "保存{0}";
            _traditionalChinese["settings_language"] = "語言";
            _traditionalChinese["settings_latency"] = "延遲校準";
            _traditionalChinese["settings_mouse_direction"] = "滑鼠方向";
            _traditionalChinese["settings_not_found"] = "沒有找到設定";
            _traditionalChinese["settings_opened"] = "設定";
            _traditionalChinese["settings_saved"] = "設定已儲存";
            _traditionalChinese["sort_alpha"] = "按字母順序";
            _traditionalChinese["sort_default"] = "預設";
            _traditionalChinese["sort_difficulty"] = "困難";
            _traditionalChinese["sort_length"] = "長度";
            _traditionalChinese["sort_tag"] = "標籤";
            _traditionalChinese["story_intro"] = "簡介故事。按 Escape 或 Enter 跳過。";
            _traditionalChinese["toggle_off"] = "離開";
            _traditionalChinese["toggle_on"] = "在";
            _traditionalChinese["tootvessel_gridcard_hint"] = "卡格。按 Enter 鍵選擇一張卡。";
            _traditionalChinese["tootvessel_latch_failed"] = "鎖定";
            // Only {0} varies; the count of five is literal.
            _traditionalChinese["tootvessel_latch_progress"] = "鎖存器第 {0} 個，共 5 個";
            _traditionalChinese["tootvessel_latch_score"] = "您的 S 分數為 {0}。 5 個閂鎖。";
            _traditionalChinese["tootvessel_opened"] = "嘟嘟血管";
            _traditionalChinese["tootvessel_orb_hint"] = "寶珠。按 Enter 進行互動。";
            _traditionalChinese["tootvessel_postgame_opened"] = "後遊戲室";
            _traditionalChinese["tutorial_intro"] = "教程。向左、向右導航。輸入開始。";
            _traditionalChinese["tutorial_play_ready"] = "按 Enter 開始遊戲。";
            _traditionalChinese["ui_cancel"] = "取消";
            _traditionalChinese["ui_confirm"] = "確認";
            _traditionalChinese["ui_delete"] = "刪除";
            _traditionalChinese["ui_options"] = "更多選項";
            _traditionalChinese["ui_no"] = "不";
            _traditionalChinese["ui_yes"] = "是的";

            // The Korean block starts here and completes the direct writes for the seven non-Add
            // languages.
            _korean["accessibility_off"] = "접근성: 꺼짐";
            _korean["accessibility_on"] = "접근성: 켜짐";
            _korean["autoplay_returning"] = "트랙 선택으로 돌아가기";
            _korean["calibration_help"] = "위, 아래: 탐색합니다. 왼쪽, 오른쪽: 슬라이더를 조정합니다. 스페이스: 비트를 탭하세요. 입력: 활성화합니다. 탈출: 취소하세요.";
            _korean["calibration_scroll_mode"] = "스크롤 모드";
            _korean["cards_back"] = "뒤쪽에";
            _korean["cards_buypack"] = "팩 구매";
            // Three placeholders, same order as English.
            _korean["cards_card_named"] = "카드 {0}: {1}. {2}";
            _korean["cards_chest_progress"] = "{0} 클릭 남음";
            _korean["cards_chest_wait"] = "아직 준비가 안 됐어요. 잠시만 기다려주세요.";
            _korean["cards_demon"] = "악마 소환";
            _korean["cards_demon_wants"] = "악마가 원하는 것: {0}, {1}, {2}";
            _korean["cards_detail"] = "카드: {0}. 설명: {1}. 날짜: {2}";
            _korean["cards_detail_buy"] = "구입하다";
            _korean["cards_detail_close"] = "닫다";
            _korean["cards_detail_knock"] = "노크";
            _korean["cards_detail_turd"] = "똥으로 재활용";
            _korean["cards_flippy_back"] = "Trombone Champ";
            _korean["cards_flippy_browse"] = "카드 4장을 얻었습니다. 찾아보려면 화살표를 사용하고, 뒤집으려면 Enter를 누르세요.";
            _korean["cards_locked"] = "소유하지 않음";
            _korean["cards_opened"] = "카드 수집";
            _korean["cards_opening"] = "계속하려면 Enter 키를 누르세요.";
            _korean["cards_owned_count"] = "소유: {0}";
            _korean["cards_previously_owned"] = "이전에 소유한";
            _korean["cards_sack"] = "오픈 자루";
            _korean["cards_secret_hint"] = "비밀카드. 노크 동작을 선택하고 Enter를 반복해서 누릅니다.";
            _korean["charselect_char"] = "문자: {0}";
            _korean["charselect_opened"] = "캐릭터 선택";
            _korean["charselect_sfx"] = "소리: {0}";
            _korean["charselect_tromb"] = "트롬본: {0}";
            _korean["charselectmp_control"] = "제어: {0}";
            _korean["charselectmp_hint"] = "플레이어를 전환하려면 P를 누르세요. 화살표를 변경합니다. 확인하려면 Enter를 누르고, 돌아가려면 Esc를 누르세요.";
            _korean["charselectmp_opened"] = "멀티플레이어 캐릭터 선택. {0} 플레이어.";
            _korean["charselectmp_player"] = "플레이어 {0}";
            _korean["charselectmp_value"] = "플레이어 {0}: {1}";
            _korean["charselectmp_vibe"] = "분위기: {0}";
            _korean["chest"] = "가슴";
            _korean["credits_opened"] = "마감 크레딧. 건너뛰려면 Enter 또는 Esc를 누르세요.";
            _korean["credits_panel_opened"] = "크레딧";
            _korean["credits_skip"] = "크레딧 건너뛰기";
            _korean["editor_autotoot"] = "자동 투팅: {0}";
            // Two placeholders, joined to Korean particles without spaces; {0} is followed
            // directly by particle characters.
            _korean["editor_beat"] = "{0}을(를) {1}초 동안 이겼습니다.";
            _korean["editor_bgevent_count"] = "{0} 백그라운드 이벤트";
            _korean["editor_bgevent_popup"] = "배경 이벤트. 유형을 선택하려면 1~8번 키를 누르세요.";
            _korean["editor_ui_mode_on"] = "Editor interface browse mode";
            _korean["workshop_upload_view_item"] = "창작마당 항목 보기";
            _korean["workshop_upload_open_agreement"] = "창작마당 법적 계약 열기";
            _korean["ui_close"] = "닫기";
            _korean["editor_ui_track_information"] = "트랙 정보";
            _korean["editor_ui_delete_selection"] = "선택 표시 사이의 개체 삭제";
            _korean["editor_stat_notes"] = "음표 수";
            _korean["editor_stat_lyrics"] = "가사 수";
            _korean["editor_stat_bgevents"] = "배경 이벤트 수";
            _korean["editor_stat_improvzones"] = "즉흥 구간 수";
            _korean["editor_stat_length"] = "길이";
            _korean["editor_stat_srank"] = "S 등급 최고 점수";
            _korean["editor_stat_absmax"] = "절대 최고 점수";
            _korean["editor_ui_mode_off"] = "Editor interface browse mode off";
            _korean["editor_ui_new_track"] = "New track";
            _korean["editor_ui_load_track"] = "Load track";
            _korean["editor_ui_save_track"] = "Save";
            _korean["editor_ui_save_as"] = "Save as";
            _korean["editor_ui_package"] = "Package level";
            _korean["editor_ui_play_test"] = "Test play";
            _korean["editor_ui_workshop"] = "Steam Workshop";
            _korean["editor_package_path"] = "패키지 폴더";
            _korean["editor_package_change_path"] = "패키지 폴더 선택";
            _korean["editor_package_revert_path"] = "기본 패키지 폴더 복원";
            _korean["editor_package_confirm"] = "패키지 만들기";
            _korean["editor_bgevent_category"] = "배경 이벤트 범주";
            _korean["editor_bgevent_option"] = "배경 이벤트 옵션";
            _korean["editor_ui_quit"] = "Quit editor";
            _korean["editor_ui_help"] = "Help";
            _korean["editor_ui_panel"] = "Panel: {0}";
            _korean["editor_ui_load_audio"] = "Load audio";
            _korean["editor_ui_play_audio"] = "Play audio";
            _korean["editor_ui_pause_audio"] = "Pause audio";
            _korean["editor_ui_rewind"] = "Rewind";
            _korean["editor_ui_fast_forward"] = "Jump to end";
            _korean["editor_ui_speed"] = "Playback speed: {0}";
            _korean["editor_ui_mute"] = "Mute or restore audio";
            _korean["editor_grid"] = "그리드: {0}";
            _korean["editor_hint"] = "스페이스: 재생/중지. 왼쪽/오른쪽: 플레이헤드를 이동합니다. N: 새 메모입니다. 삭제: 삭제합니다. Ctrl+Z: 실행 취소. Ctrl+C/V: 복사/붙여넣기. Ctrl+더하기/빼기: 확대/축소.";
            _korean["editor_improvzone_count"] = "{0} 개선 구역";
            _korean["editor_lyric_count"] = "{0} 가사";
            _korean["editor_lyric_popup"] = "가사 입력. 텍스트를 입력하고 Enter를 눌러 확인하세요.";
            _korean["editor_modal_hint"] = "확인하려면 Enter를, 취소하려면 Esc를 누르세요.";
            _korean["editor_note_count"] = "{0} 메모";
            _korean["editor_note_deselected"] = "메모가 선택 해제되었습니다.";
            // Like the Japanese template, this one places {1} before {0}. Index-based substitution
            // keeps one argument order valid for all languages.
            _korean["editor_note_info"] = "{1} 중 {0} 참고: 시작 {2}초, 길이 {3}초, 음높이 변경 {4}";
            _korean["editor_note_length"] = "길이 {0}초";
            _korean["editor_note_pitch"] = "피치 변경 {0}";
            _korean["editor_note_time"] = "시간 {0}초";
            _korean["editor_opened"] = "투트메이커 편집자";
            _korean["editor_playing"] = "재생";
            _korean["editor_stopped"] = "중지됨";
            _korean["editor_track_info"] = "메모: {0}, 길이: {1}박자({2}초)";
            _korean["editor_zoom"] = "확대/축소: {0}";
            _korean["editor_empty"] = "비어 있음";
            _korean["editor_lyric_info"] = "가사 {0}/{1}: {2}. 박자 {3}, {4}초";
            _korean["editor_bgevent_info"] = "배경 이벤트 {0}/{1}: {2}. 박자 {3}, {4}초";
            // Six placeholders, {0} through {5}.
            _korean["editor_improvzone_info"] = "즉흥 구간 {0}/{1}: {2}박에서 시작, 길이 {3}박. {4}초부터 {5}초";
            _korean["finallevel_opened"] = "마지막 장면. 건너뛰려면 Enter 또는 Esc를 누르세요.";
            _korean["gameplay_finished"] = "노래가 끝났습니다";
            _korean["gameplay_improv_end"] = "즉흥 연주 구역 종료됨";
            _korean["gameplay_improv_start"] = "즉흥 영역";
            _korean["gameplay_started"] = "노래가 시작되었습니다";
            _korean["home_opened"] = "메인 메뉴";
            _korean["howtoplay_opened"] = "플레이 방법";
            // Two placeholders: current page, then total.
            _korean["howtoplay_page"] = "페이지 {0}/{1}";
            _korean["language_changing"] = "언어가 변경됨";
            _korean["levelselect_autoplay"] = "자동재생: {0}";
            _korean["levelselect_confirm_ok"] = "확인하다";
            _korean["levelselect_delete"] = "삭제";
            _korean["levelselect_difficulty"] = "난이도 {0}";
            _korean["levelselect_favorite"] = "가장 좋아하는";
            _korean["levelselect_leaderboard"] = "리더보드";
            _korean["levelselect_noscore"] = "점수 없음";
            _korean["levelselect_opened"] = "트랙 선택";
            _korean["levelselect_play"] = "놀다";
            _korean["levelselect_practice"] = "관행";
            _korean["levelselect_random"] = "무작위의";
            _korean["levelselect_sort"] = "정렬: {0}";
            _korean["levelselect_submenu_closed"] = "트랙 선택으로 돌아가기";
            _korean["levelselect_submenu_opened"] = "옵션";
            _korean["levelselect_turbo"] = "터보";
            _korean["loading_screen"] = "로드 중";
            _korean["lock_close"] = "닫다";
            _korean["lock_closed"] = "잠금 패널이 닫혔습니다.";
            _korean["lock_key"] = "키 {0}";
            _korean["lock_key_has"] = "열쇠 사용 가능";
            _korean["lock_key_locked"] = "잠김";
            _korean["lock_key_open"] = "개설됨";
            _korean["lock_opened"] = "잠그다. 두 개의 키와 닫기 버튼.";
            _korean["lyrics_off"] = "가사 읽기: 꺼짐";
            _korean["lyrics_on"] = "가사 읽기: 켜짐";
            _korean["mod_loaded"] = "트롬본 챔피언 접근성이 로드되었습니다.";
            _korean["mode_autocorrect"] = "자동 수정 모드";
            _korean["mode_autoplay"] = "자동 재생 모드";
            _korean["mode_freeplay"] = "무료 플레이 모드";
            _korean["mode_original"] = "오리지널 모드";
            _korean["mode_switched"] = "모드: {0}";
            _korean["notereader_eighth"] = "8분음표";
            _korean["notereader_half"] = "2분음표";
            _korean["notereader_note_count"] = "{0}개 음";
            _korean["notereader_off"] = "악보 읽기: 꺼짐";
            _korean["notereader_on"] = "악보 읽기: 켜짐";
            _korean["notereader_phrase"] = "다음 구절: {0}";
            _korean["notereader_quarter"] = "4분음표";
            _korean["notereader_sixteenth"] = "16분음표";
            _korean["notereader_slide"] = "{0}에서 {1}까지";
            _korean["pause_opened"] = "일시중지됨";
            _korean["piano_announce_off"] = "피아노 음 이름 읽기: 꺼짐";
            _korean["piano_announce_on"] = "피아노 음 이름 읽기: 켜짐";
            _korean["playtest_opened"] = "플레이테스트";
            _korean["points_grade"] = "성적: {0}";
            _korean["points_prev_high"] = "이전 최고 기록: {0}";
            _korean["points_results"] = "결과";
            _korean["points_score"] = "점수: {0}";
            _korean["quit_dialog"] = "게임 종료";
            _korean["radio_selected"] = "선택된";
            _korean["radio_unselected"] = "선택되지 않음";
            _korean["saveslot_empty"] = "비어 있는";
            _korean["saveslot_screen"] = "슬롯 저장";
            _korean["saveslot_select"] = "{0} 저장";
            _korean["settings_language"] = "언어";
            _korean["settings_latency"] = "지연 시간 교정";
            _korean["settings_mouse_direction"] = "마우스 방향";
            _korean["settings_not_found"] = "설정을 찾을 수 없습니다.";
            _korean["settings_opened"] = "설정";
            _korean["settings_saved"] = "설정이 저장되었습니다.";
            _korean["sort_alpha"] = "알파벳순";
            _korean["sort_default"] = "기본";
            _korean["sort_difficulty"] = "어려움";
            _korean["sort_length"] = "길이";
            _korean["sort_tag"] = "꼬리표";
            _korean["story_intro"] = "소개 이야기. 건너뛰려면 Esc 또는 Enter를 누르세요.";
            _korean["toggle_off"] = "끄다";
            _korean["toggle_on"] = "~에";
            _korean["tootvessel_gridcard_hint"] = "카드 그리드. 카드를 선택하려면 Enter를 누르세요.";
            _korean["tootvessel_latch_failed"] = "잠김";
            // Only {0} is filled; the "/5" is literal.
            _korean["tootvessel_latch_progress"] = "래치 {0}/5";
            _korean["tootvessel_latch_score"] = "귀하는 S 점수가 {0}개 있습니다. 래치 5개.";
            _korean["tootvessel_opened"] = "투트 선박";
            _korean["tootvessel_orb_hint"] = "구. Enter를 눌러 상호작용하세요.";
            _korean["tootvessel_postgame_opened"] = "포스트 게임룸";
            _korean["tutorial_intro"] = "지도 시간. 왼쪽, 오른쪽으로 탐색합니다. 시작하려면 입력하세요.";
            _korean["tutorial_play_ready"] = "Enter를 눌러 게임을 시작하세요.";
            _korean["ui_cancel"] = "취소";
            _korean["ui_confirm"] = "확인하다";
            _korean["ui_delete"] = "삭제";
            _korean["ui_options"] = "추가 옵션";
            _korean["ui_no"] = "아니요";
            _korean["ui_yes"] = "예";

            // Eleven editor property keys for each of the seven languages. The matching Add calls
            // near the end of InitializeStrings cover the other three, so all eleven keys exist in
            // every table.
            _japanese["editor_secondary_position"] = "位置: {0}拍、{1}秒";
            _japanese["editor_lyric_text"] = "歌詞: {0}";
            _japanese["editor_bgevent_type"] = "背景イベント: {0}";
            _japanese["editor_improvzone_length"] = "長さ: {0}拍、{1}秒";
            _japanese["editor_background_image"] = "背景画像: {0}";
            _japanese["editor_background_video"] = "背景ビデオ: {0}";
            // The percent sign is literal text; composite formatting interprets only braces.
            // Callers pass the bare number, for example 40, to produce "40%" after the label.
            _japanese["editor_background_image_opacity"] = "背景画像の不透明度: {0}%";
            _japanese["editor_background_video_opacity"] = "背景ビデオの不透明度: {0}%";
            _japanese["editor_audio_file"] = "音声ファイル: {0}";
            // One placeholder. This is a different key from editor_ui_speed, although both have
            // similar wording.
            _japanese["editor_audio_speed"] = "再生速度: {0}";
            _japanese["editor_audio_volume"] = "伴奏の音量: {0}";
            // Two placeholders, beat then seconds, in the same order as the English Add entry.
            _spanish["editor_secondary_position"] = "Posición: pulso {0}, {1} segundos";
            _spanish["editor_lyric_text"] = "Letra: {0}";
            _spanish["editor_bgevent_type"] = "Evento de fondo: {0}";
            // Two placeholders: length in beats, then in seconds.
            _spanish["editor_improvzone_length"] = "Duración: {0} pulsos, {1} segundos";
            _spanish["editor_background_image"] = "Imagen de fondo: {0}";
            _spanish["editor_background_video"] = "Vídeo de fondo: {0}";
            _spanish["editor_background_image_opacity"] = "Opacidad de la imagen de fondo: {0}%";
            _spanish["editor_background_video_opacity"] = "Opacidad del vídeo de fondo: {0}%";
            _spanish["editor_audio_file"] = "Archivo de audio: {0}";
            _spanish["editor_audio_speed"] = "Velocidad de reproducción: {0}";
            _spanish["editor_audio_volume"] = "Volumen de la pista de acompañamiento: {0}";
            _french["editor_secondary_position"] = "Position : temps {0}, {1} secondes";
            _french["editor_lyric_text"] = "Paroles : {0}";
            _french["editor_bgevent_type"] = "Événement d'arrière-plan : {0}";
            _french["editor_improvzone_length"] = "Durée : {0} temps, {1} secondes";
            _french["editor_background_image"] = "Image d'arrière-plan : {0}";
            _french["editor_background_video"] = "Vidéo d'arrière-plan : {0}";
            _french["editor_background_image_opacity"] = "Opacité de l'image d'arrière-plan : {0}%";
            _french["editor_background_video_opacity"] = "Opacité de la vidéo d'arrière-plan : {0}%";
            _french["editor_audio_file"] = "Fichier audio : {0}";
            _french["editor_audio_speed"] = "Vitesse de lecture : {0}";
            _french["editor_audio_volume"] = "Volume de la piste d'accompagnement : {0}";
            // Italian editor property texts, eleven keys as in the other languages.
            _italian["editor_secondary_position"] = "Posizione: battuta {0}, {1} secondi";
            _italian["editor_lyric_text"] = "Testo: {0}";
            _italian["editor_bgevent_type"] = "Evento di sfondo: {0}";
            _italian["editor_improvzone_length"] = "Durata: {0} battute, {1} secondi";
            _italian["editor_background_image"] = "Immagine di sfondo: {0}";
            _italian["editor_background_video"] = "Video di sfondo: {0}";
            _italian["editor_background_image_opacity"] = "Opacità dell'immagine di sfondo: {0}%";
            _italian["editor_background_video_opacity"] = "Opacità del video di sfondo: {0}%";
            _italian["editor_audio_file"] = "File audio: {0}";
            _italian["editor_audio_speed"] = "Velocità di riproduzione: {0}";
            _italian["editor_audio_volume"] = "Volume della base musicale: {0}";
            // Portuguese editor property texts, eleven keys.
            _portuguese["editor_secondary_position"] = "Posição: batida {0}, {1} segundos";
            _portuguese["editor_lyric_text"] = "Letra: {0}";
            _portuguese["editor_bgevent_type"] = "Evento de fundo: {0}";
            _portuguese["editor_improvzone_length"] = "Duração: {0} batidas, {1} segundos";
            _portuguese["editor_background_image"] = "Imagem de fundo: {0}";
            _portuguese["editor_background_video"] = "Vídeo de fundo: {0}";
            _portuguese["editor_background_image_opacity"] = "Opacidade da imagem de fundo: {0}%";
            _portuguese["editor_background_video_opacity"] = "Opacidade do vídeo de fundo: {0}%";
            _portuguese["editor_audio_file"] = "Ficheiro de áudio: {0}";
            _portuguese["editor_audio_speed"] = "Velocidade de reprodução: {0}";
            _portuguese["editor_audio_volume"] = "Volume da faixa de acompanhamento: {0}";
            // Traditional Chinese editor property texts, with full-width colons around the
            // placeholders.
            _traditionalChinese["editor_secondary_position"] = "位置：第 {0} 拍，{1} 秒";
            _traditionalChinese["editor_lyric_text"] = "歌詞文字：{0}";
            _traditionalChinese["editor_bgevent_type"] = "背景事件：{0}";
            _traditionalChinese["editor_improvzone_length"] = "時長：{0} 拍，{1} 秒";
            _traditionalChinese["editor_background_image"] = "背景圖片：{0}";
            _traditionalChinese["editor_background_video"] = "背景影片：{0}";
            _traditionalChinese["editor_background_image_opacity"] = "背景圖片不透明度：{0}%";
            _traditionalChinese["editor_background_video_opacity"] = "背景影片不透明度：{0}%";
            _traditionalChinese["editor_audio_file"] = "音訊檔案：{0}";
            _traditionalChinese["editor_audio_speed"] = "播放速度：{0}";
            _traditionalChinese["editor_audio_volume"] = "伴奏音量：{0}";
            // Korean editor property texts. Placeholders attach directly to unit characters
            // without spaces.
            _korean["editor_secondary_position"] = "위치: {0}박, {1}초";
            _korean["editor_lyric_text"] = "가사: {0}";
            _korean["editor_bgevent_type"] = "배경 이벤트: {0}";
            _korean["editor_improvzone_length"] = "길이: {0}박, {1}초";
            _korean["editor_background_image"] = "배경 이미지: {0}";
            _korean["editor_background_video"] = "배경 비디오: {0}";
            _korean["editor_background_image_opacity"] = "배경 이미지 불투명도: {0}%";
            _korean["editor_background_video_opacity"] = "배경 비디오 불투명도: {0}%";
            _korean["editor_audio_file"] = "오디오 파일: {0}";
            _korean["editor_audio_speed"] = "재생 속도: {0}";
            // The final direct write. After this, each of the seven tables holds only the keys
            // written in this method, and every other key falls back to English.
            _korean["editor_audio_volume"] = "반주 트랙 볼륨: {0}";
        }

        /// <summary>
        /// Builds every table: first the seven directly written languages, then one Add call per
        /// key for English, German and Simplified Chinese. Initialize calls it, and Get calls it
        /// through Initialize on first use. The comment headings below group the keys by screen;
        /// their order has no effect at run time, because each call writes by key.
        /// </summary>
        private static void InitializeStrings()
        {
            // Placed first but order-independent: the two writers never fill the same table, so no
            // Add call overwrites a direct write and no direct write overwrites an Add call.
            PopulateAdditionalLanguages();

            // ---- Core ----
            Add("mod_loaded", "Trombone Champ Accessibility loaded.", "Trombone Champ Accessibility geladen.", "长号冠军无障碍已加载。");
            // ---- Home ----
            Add("home_opened", "Main menu", "Hauptmenue", "主菜单");
            // The text is identical in all three languages. The seven other languages have no
            // entry, so Get returns this English text for them too.
            Add("home_tootmaker", "Toot Maker", "Toot Maker", "Toot Maker");
            Add("mode_original", "Original mode", "Originalmodus", "原版模式");
            Add("mode_autocorrect", "Auto-correct mode", "Autokorrektur-Modus", "自动校正模式");
            Add("mode_autoplay", "Auto-play mode", "Automatischer Modus", "自动演奏模式");
            Add("mode_freeplay", "Free play mode", "Freies Spiel", "自由演奏模式");
            // One placeholder. German and Simplified Chinese fill it with the same argument as
            // English.
            Add("mode_switched", "Mode: {0}", "Modus: {0}", "模式：{0}");
            Add("accessibility_on", "Accessibility: on", "Barrierefreiheit: an", "无障碍：开");
            Add("accessibility_off", "Accessibility: off", "Barrierefreiheit: aus", "无障碍：关");
            // For the seven direct-write languages, the values set earlier take precedence over
            // this English text whenever that language is active.
            Add("lyrics_on", "Lyrics: on", "Text: an", "歌词朗读：开");
            Add("lyrics_off", "Lyrics: off", "Text: aus", "歌词朗读：关");
            Add("notereader_on", "Note reader: on", "Notenleser: an", "读谱：开");
            Add("notereader_off", "Note reader: off", "Notenleser: aus", "读谱：关");
            Add("settings_opened", "Settings", "Einstellungen", "设置");
            Add("settings_saved", "Settings saved", "Einstellungen gespeichert", "设置已保存");
            Add("settings_latency", "Latency calibration", "Latenz-Kalibrierung", "延迟校准");
            Add("settings_mouse_direction", "Mouse direction", "Mausrichtung", "鼠标方向");
            Add("settings_language", "Language", "Sprache", "语言");
            // The toggle words are short keys that other templates may embed as arguments. Their
            // language follows the current setting like any other lookup.
            Add("toggle_on", "On", "An", "开");
            Add("toggle_off", "Off", "Aus", "关");
            Add("ui_confirm", "Confirm", "Bestaetigen", "确认");
            Add("ui_yes", "Yes", "Ja", "是");
            Add("ui_no", "No", "Nein", "否");
            Add("ui_delete", "Delete", "Loeschen", "删除");
            Add("ui_options", "More options", "Weitere Optionen", "更多选项");
            Add("settings_not_found", "No settings found", "Keine Einstellungen gefunden", "没有可用设置");
            // These five input keys are also set in all seven other languages, so they never fall
            // back to English.
            Add("input_start_of_line", "Start of line", "Zeilenanfang", "行首");
            Add("input_end_of_line", "End of line", "Zeilenende", "行尾");
            Add("input_start_of_document", "Start of document", "Dokumentanfang", "文档开头");
            Add("input_end_of_document", "End of document", "Dokumentende", "文档结尾");
            Add("input_empty", "Empty", "Leer", "空");
            // The file-browser navigation keys up to filebrowser_select exist only here. With
            // _currentLang at fr, for example, Get("filebrowser_back") misses _french and returns
            // the English "Back".
            Add("filebrowser_back", "Back", "Zurueck", "后退");
            Add("filebrowser_forward", "Forward", "Vorwaerts", "前进");
            Add("filebrowser_up", "Up one folder", "Eine Ordnerebene hoch", "上一级文件夹");
            Add("filebrowser_path", "Path", "Pfad", "路径");
            Add("filebrowser_search", "Search", "Suchen", "搜索");
            Add("filebrowser_filename", "File name", "Dateiname", "文件名");
            Add("filebrowser_folder", "Folder", "Ordner", "文件夹");
            Add("filebrowser_select", "Select", "Auswaehlen", "选择");
            // Unlike the keys just above, these four file-browser keys also have direct entries in
            // the seven other languages.
            Add("filebrowser_select_all", "Select all", "Alle auswählen", "全选");
            Add("filebrowser_deselect_all", "Deselect all", "Auswahl aufheben", "取消全选");
            Add("filebrowser_new_folder", "New folder", "Neuer Ordner", "新建文件夹");
            Add("filebrowser_rename", "Rename", "Umbenennen", "重命名");
            // The collections keys appear only here. Players in Japanese, Spanish, French,
            // Italian, Portuguese, Traditional Chinese or Korean therefore hear the English text
            // for each of them.
            Add("collections_path_custom", "Custom songs folder", "Benutzerdefinierter Liedordner", "自定义曲目文件夹");
            Add("collections_path_tootmaker", "Toot Maker songs folder", "Toot-Maker-Liedordner", "编辑器曲目文件夹");
            Add("collections_path_additional", "Additional songs folder", "Zusaetzlicher Liedordner", "额外曲目文件夹");
            Add("collections_choose_folder", "Choose folder", "Ordner auswaehlen", "选择文件夹");
            Add("collections_reset_folder", "Reset folder", "Ordner zuruecksetzen", "重置文件夹");
            Add("collections_clear_folder", "Clear additional folder", "Zusaetzlichen Ordner leeren", "清除额外文件夹");
            Add("collections_show_tootmaker_folder", "Open editor songs folder", "Editor-Liederordner oeffnen", "打开编辑器曲目文件夹");
            Add("collections_show_additional_folder", "Open additional songs folder", "Zusaetzlichen Liedordner oeffnen", "打开额外曲目文件夹");
            Add("collections_show_folder", "Open folder", "Ordner oeffnen", "打开文件夹");
            Add("collections_save_close", "Save and close", "Speichern und schliessen", "保存并关闭");
            Add("collections_close", "Close", "Schliessen", "关闭");
            // Close and load-error labels are separate keys, so each dialog can be named without
            // reusing the generic close text.
            Add("collections_close_errors", "Close loading errors", "Ladefehler schliessen", "关闭加载错误");
            Add("collections_reload", "Reload custom songs", "Benutzerdefinierte Lieder neu laden", "重新加载自定义曲目");
            Add("collections_workshop", "Browse Workshop", "Workshop durchsuchen", "浏览创意工坊");
            Add("collections_workshop_help", "Workshop help", "Workshop-Hilfe", "创意工坊帮助");
            Add("collections_file_reference", "File reference", "Dateireferenz", "文件说明");
            Add("collections_load_errors", "Loading errors", "Ladefehler", "加载错误");
            // ---- Level Select ----
            Add("autoplay_returning", "Returning to track select", "Zurueck zur Stueckauswahl", "返回选曲");
            // One placeholder, for the auto-play state.
            Add("levelselect_autoplay", "Auto-play: {0}", "Automatisch: {0}", "自动演奏：{0}");
            Add("pause_opened", "Paused", "Pausiert", "已暂停");
            // The pause audio-settings keys exist only here, so seven of the ten languages fall
            // back to English for them.
            Add("pause_audio_settings", "Audio settings", "Audioeinstellungen", "音频设置");
            Add("pause_audio_master", "Master volume", "Gesamtlautstärke", "主音量");
            Add("pause_audio_tromb", "Trombone volume", "Posaunenlautstärke", "长号音量");
            Add("pause_audio_music", "Music volume", "Musiklautstärke", "音乐音量");
            Add("pause_audio_airhorn", "Airhorn volume", "Lufthornlautstärke", "气笛音量");
            // The same text as other "Back" keys, but under its own key. A change here affects
            // only the pause audio panel.
            Add("pause_audio_back", "Back", "Zurück", "返回");
            Add("charselect_vibe", "Vibe", "Vibe", "氛围");
            Add("charselect_extra", "Extra", "Extra", "额外选项");
            // The character-select extras and trombone-workshop keys are registered only here.
            // They fall back to English for the seven directly written languages.
            Add("charselect_workshop", "Trombone workshop", "Trombone-Werkstatt", "长号工作台");
            Add("workshop_name", "Trombone name", "Posaunenname", "长号名称");
            Add("workshop_save", "Save and exit", "Speichern und beenden", "保存并退出");
            // One placeholder, for the texture identifier. The plain label and "no texture"
            // entries follow as separate keys.
            Add("workshop_texture", "Texture {0}", "Textur {0}", "纹理 {0}");
            Add("workshop_texture_label", "Texture", "Textur", "纹理");
            Add("workshop_texture_none", "No texture", "Keine Textur", "无纹理");
            // The slider labels are keyed by index, workshop_slider_0 through workshop_slider_16.
            // A key built for any other number has no entry, and Get returns that key text
            // unchanged.
            Add("workshop_slider_0", "Primary red", "Primaerrot", "主颜色红色");
            Add("workshop_slider_1", "Primary green", "Primaergruen", "主颜色绿色");
            Add("workshop_slider_2", "Primary blue", "Primaerblau", "主颜色蓝色");
            Add("workshop_slider_3", "Primary metallic", "Primaermetallisch", "主材质金属度");
            Add("workshop_slider_4", "Primary smoothness", "Primaerglaette", "主材质光滑度");
            Add("workshop_slider_5", "Secondary red", "Sekundaerrot", "次颜色红色");
            Add("workshop_slider_6", "Secondary green", "Sekundaergruen", "次颜色绿色");
            Add("workshop_slider_7", "Secondary blue", "Sekundaerblau", "次颜色蓝色");
            Add("workshop_slider_8", "Secondary metallic", "Sekundaermetallisch", "次材质金属度");
            Add("workshop_slider_9", "Secondary smoothness", "Sekundaerglaette", "次材质光滑度");
            Add("workshop_slider_10", "Pattern red", "Musterrot", "图案红色");
            Add("workshop_slider_11", "Pattern green", "Mustergruen", "图案绿色");
            Add("workshop_slider_12", "Pattern blue", "Musterblau", "图案蓝色");
            Add("workshop_slider_13", "Pattern opacity", "Musterdeckkraft", "图案不透明度");
            Add("workshop_slider_14", "Pattern metallic", "Mustermetallisch", "图案金属度");
            Add("workshop_slider_15", "Pattern smoothness", "Musterglaette", "图案光滑度");
            // This is the highest slider index with a label; index 17 and above would read as raw
            // keys.
            Add("workshop_slider_16", "Pattern scale", "Mustergroesse", "图案缩放");
            // ---- Points ----
            Add("points_score", "Score: {0}", "Punkte: {0}", "分数：{0}");
            Add("points_grade", "Grade: {0}", "Note: {0}", "评级：{0}");
            Add("points_prev_high", "Previous best: {0}", "Bisheriger Rekord: {0}", "前最高分：{0}");
            Add("points_results", "Results", "Ergebnis", "结果");
            Add("points_continue", "Continue", "Weiter", "继续");
            Add("points_retry", "Retry", "Wiederholen", "重试");
            Add("points_graph", "Score graph", "Punktediagramm", "分数图表");
            Add("points_cards", "Card collection", "Kartensammlung", "卡片收藏");
            Add("points_baboon", "Toot vessel", "Toot-Kessel", "音符罐");
            Add("points_leaderboard", "Leaderboard", "Bestenliste", "排行榜");
            // Two placeholders: player number, then score.
            Add("points_player_score", "Player {0}: {1}", "Spieler {0}: {1}", "玩家 {0}：{1}");
            // ---- Save Slot ----
            Add("saveslot_screen", "Save slots", "Spielstaende", "存档选择");
            Add("saveslot_empty", "Empty", "Leer", "空");
            // One placeholder, the slot identifier. Empty slots use saveslot_empty instead.
            Add("saveslot_select", "Save {0}", "Spielstand {0}", "存档 {0}");
            Add("story_intro", "Intro story. Press Escape or Enter to skip.", "Intro-Geschichte. Escape oder Enter zum Ueberspringen.", "开场故事。按 Escape 或回车跳过。");
            Add("tutorial_intro", "Tutorial. Left, Right to navigate. Enter to start.", "Tutorial. Links, Rechts zum Navigieren. Enter zum Starten.", "教程。左右方向键翻页。回车开始游戏。");
            Add("tutorial_play_ready", "Press Enter to start the game.", "Enter druecken um das Spiel zu starten.", "按回车开始游戏。");
            // ---- Track Select ----
            Add("levelselect_opened", "Track select", "Stueckauswahl", "选曲");
            Add("levelselect_noscore", "No score", "Kein Ergebnis", "无成绩");
            // One placeholder, for the difficulty.
            Add("levelselect_difficulty", "Difficulty {0}", "Schwierigkeit {0}", "难度 {0}");
            Add("levelselect_submenu_opened", "Options", "Optionen", "选项");
            Add("levelselect_submenu_closed", "Back to track select", "Zurueck zur Stueckauswahl", "返回选曲");
            Add("levelselect_play", "Play", "Spielen", "开始");
            Add("levelselect_random", "Random", "Zufaellig", "随机");
            Add("levelselect_sort", "Sort: {0}", "Sortierung: {0}", "排序：{0}");
            Add("levelselect_leaderboard", "Leaderboard", "Bestenliste", "排行榜");
            Add("levelselect_delete", "Delete", "Loeschen", "删除");
            Add("levelselect_confirm_ok", "Confirm", "Bestaetigen", "确认");
            Add("levelselect_turbo", "Turbo", "Turbo", "加速");
            Add("levelselect_practice", "Practice", "Uebung", "练习");
            Add("levelselect_favorite", "Favorite", "Favorit", "收藏");
            // Registered only here, so it reads in English for seven of the ten languages.
            Add("levelselect_collections", "Collections", "Sammlungen", "合集");
            Add("sort_default", "Default", "Standard", "默认");
            Add("sort_difficulty", "Difficulty", "Schwierigkeit", "难度");
            Add("sort_alpha", "Alphabetical", "Alphabetisch", "字母");
            Add("sort_length", "Length", "Laenge", "时长");
            Add("sort_tag", "Tag", "Tag", "标签");
            // ---- Character Select ----
            Add("charselect_opened", "Character select", "Charakterauswahl", "角色选择");
            // One placeholder, for the character name.
            Add("charselect_char", "Character: {0}", "Charakter: {0}", "角色：{0}");
            Add("charselect_tromb", "Trombone: {0}", "Posaune: {0}", "长号：{0}");
            Add("charselect_sfx", "Sound: {0}", "Sound: {0}", "音效：{0}");
            // ---- Gameplay ----
            Add("loading_screen", "Loading", "Laden", "加载中");
            // ---- Calibration ----
            Add("calibration_help", "Up, Down: navigate. Left, Right: adjust slider. Space: tap beat. Enter: activate. Escape: cancel.",
                "Hoch, Runter: navigieren. Links, Rechts: Schieberegler. Leertaste: Takt tippen. Enter: aktivieren. Escape: abbrechen.",
                "上下：导航。左右：调整滑块。空格：打拍子。回车：确认。Escape：取消。");
            // Registered in all ten languages. The continuation lines above are still one Add call
            // with three text arguments.
            Add("calibration_scroll_mode", "Scroll mode", "Scrollmodus", "滚动模式");
            // ---- Radio ----
            Add("radio_selected", "Selected", "Ausgewaehlt", "已选中");
            Add("radio_unselected", "Not selected", "Nicht ausgewaehlt", "未选中");
            // ---- Gameplay Events ----
            Add("gameplay_started", "Song started", "Lied gestartet", "歌曲开始");
            Add("gameplay_finished", "Song finished", "Lied beendet", "歌曲结束");
            Add("gameplay_improv_start", "Improv zone", "Improvisationszone", "即兴区域");
            Add("gameplay_improv_end", "Improv zone ended", "Improvisationszone beendet", "即兴区域结束");
            // ---- Character Select Multiplayer ----
            Add("charselectmp_opened", "Multiplayer character select. {0} players.", "Mehrspieler-Charakterauswahl. {0} Spieler.", "多人角色选择。共 {0} 名玩家。");
            Add("charselectmp_player", "Player {0}", "Spieler {0}", "玩家 {0}");
            // Two placeholders: player number and the value being changed.
            Add("charselectmp_value", "Player {0}: {1}", "Spieler {0}: {1}", "玩家 {0}：{1}");
            Add("charselectmp_vibe", "Vibe: {0}", "Stimmung: {0}", "表情：{0}");
            Add("charselectmp_control", "Control: {0}", "Steuerung: {0}", "操作方式：{0}");
            // No placeholders. The key letter and arrow instructions are plain text in every
            // language.
            Add("charselectmp_hint", "Press P to switch player. Arrows to change. Enter to confirm, Escape to go back.", "P zum Spielerwechsel. Pfeile zum Aendern. Enter bestaetigen, Escape zurueck.", "按 P 切换玩家。方向键选择。回车确认，Escape 返回。");
            // ---- Lock ----
            Add("lock_opened", "Lock. Two keys and a close button.", "Schloss. Zwei Schluessel und ein Schliessen-Knopf.", "锁。两把钥匙和一个关闭按钮。");
            Add("lock_closed", "Lock panel closed", "Schloss geschlossen", "锁面板已关闭");
            Add("lock_close", "Close", "Schliessen", "关闭");
            // One placeholder, for the key number.
            Add("lock_key", "Key {0}", "Schluessel {0}", "钥匙 {0}");
            Add("lock_key_open", "Opened", "Geoeffnet", "已开启");
            Add("lock_key_has", "Key available", "Schluessel verfuegbar", "有钥匙");
            Add("lock_key_locked", "Locked", "Verschlossen", "未解锁");
            // ---- Credits ----
            Add("credits_opened", "Closing credits. Press Enter or Escape to skip.", "Abspann. Enter oder Escape zum Ueberspringen.", "片尾字幕。按回车或 Escape 跳过。");
            Add("credits_skip", "Skipping credits", "Abspann ueberspringen", "跳过字幕");
            // ---- Final Level ----
            Add("finallevel_opened", "Final scene. Press Enter or Escape to skip.", "Endsequenz. Enter oder Escape zum Ueberspringen.", "结局动画。按回车或 Escape 跳过。");
            // ---- Language ----
            Add("language_changing", "Language changed", "Sprache geaendert", "语言已切换");
            Add("playtest_opened", "Playtest", "Testszene", "测试场景");
            // ---- Cards ----
            Add("cards_opened", "Card collection", "Kartensammlung", "卡片收集");
            Add("cards_back", "Back", "Zurueck", "返回");
            Add("cards_buypack", "Buy pack", "Paket kaufen", "购买卡包");
            Add("cards_sack", "Open sack", "Sack oeffnen", "打开袋子");
            Add("cards_demon", "Summon demon", "Daemon beschwoeren", "召唤恶魔");
            Add("cards_locked", "Not owned", "Nicht besessen", "未拥有");
            Add("cards_owned_count", "Owned: {0}", "Besessen: {0}", "已拥有：{0}");
            Add("cards_previously_owned", "Previously owned", "Frueher besessen", "曾拥有");
            // Three placeholders, in the same order that every direct-write language uses.
            Add("cards_card_named", "Card {0}: {1}. {2}", "Karte {0}: {1}. {2}", "卡片 {0}：{1}。{2}");
            Add("cards_demon_wants", "Demon wants: {0}, {1}, {2}", "Daemon will: {0}, {1}, {2}", "恶魔想要：{0}，{1}，{2}");
            Add("chest", "Chest", "Truhe", "宝箱");
            Add("cards_chest_wait", "Not ready yet. Wait a moment.", "Noch nicht bereit. Einen Moment.", "宝箱还没准备好，请稍等。");
            // One placeholder, for the remaining count.
            Add("cards_chest_progress", "{0} clicks left", "Noch {0} Klicks", "还剩 {0} 次敲击");
            // Three placeholders: card name, description, date.
            Add("cards_detail", "Card: {0}. Description: {1}. Date: {2}", "Karte: {0}. Beschreibung: {1}. Datum: {2}", "卡片：{0}。简介：{1}。年份：{2}");
            Add("cards_secret_hint", "Secret card. Select the knock action and press Enter repeatedly.", "Geheimkarte. Klopf-Aktion waehlen und Enter mehrfach druecken.", "隐藏卡。选择敲击动作并连按回车。");
            Add("cards_detail_close", "Close", "Schliessen", "关闭");
            Add("cards_detail_turd", "Recycle to turd", "Zu Turd verwandeln", "分解成便便");
            Add("cards_detail_buy", "Buy", "Kaufen", "购买");
            Add("cards_detail_knock", "Knock", "Klopfen", "敲击");
            // This card action and the two quantity actions exist only here, so they read in
            // English for seven languages.
            Add("cards_detail_engoldenate", "Engoldenate", "Vergolden", "镀金");
            Add("cards_quantity_increase", "Increase quantity", "Menge erhöhen", "增加数量");
            Add("cards_quantity_decrease", "Decrease quantity", "Menge verringern", "减少数量");
            // ---- Toot Vessel ----
            Add("tootvessel_opened", "Toot vessel", "Toot-Kessel", "音符罐");
            Add("tootvessel_postgame_opened", "Post game room", "Postgame-Raum", "后期房间");
            Add("tootvessel_orb_hint", "Orb. Press Enter to interact.", "Kugel. Enter zum Interagieren.", "宝珠。按回车互动。");
            Add("tootvessel_gridcard_hint", "Card grid. Press Enter to choose a card.", "Kartengitter. Enter zum Waehlen.", "卡牌网格。按回车选择卡牌。");
            // Two placeholders: card identifier, then status text, for which the available and
            // unavailable keys below provide values.
            Add("tootvessel_floor_card", "Card {0}. {1}", "Karte {0}. {1}", "卡牌 {0}。{1}");
            // The same two placeholders as the floor-card template, with a different label word.
            Add("tootvessel_grid_card", "Gold card {0}. {1}", "Goldkarte {0}. {1}", "金卡 {0}。{1}");
            Add("tootvessel_card_available", "Available", "Verfuegbar", "可用");
            Add("tootvessel_card_unavailable", "Unavailable", "Nicht verfuegbar", "不可用");
            // The how-to-play and credits-panel openings exist in all ten languages. The credits
            // page buttons after them exist only here.
            Add("howtoplay_opened", "How to play", "Spielanleitung", "进阶信息");
            Add("credits_panel_opened", "Credits", "Abspann", "制作人员");
            Add("credits_previous", "Previous page", "Vorherige Seite", "上一页");
            Add("credits_next", "Next page", "Naechste Seite", "下一页");
            Add("credits_close", "Close", "Schliessen", "关闭");
            Add("cards_opening", "Press Enter to continue.", "Enter zum Fortfahren.", "按回车继续。");
            // Two placeholders: page and page total.
            Add("howtoplay_page", "Page {0} of {1}", "Seite {0} von {1}", "第 {0} 页，共 {1} 页");
            Add("cards_flippy_browse", "You got 4 cards. Use arrows to browse, Enter to flip.", "Du hast 4 Karten. Pfeile zum Durchsuchen, Enter zum Umdrehen.", "获得4张卡。用光标浏览，回车翻开。");
            // Identical in all ten tables, so this text never changes with the language.
            Add("cards_flippy_back", "Trombone Champ", "Trombone Champ", "Trombone Champ");
            // One placeholder, for the S-score count. The total of five latches is fixed text.
            Add("tootvessel_latch_score", "You have {0} S scores. 5 latches.", "Du hast {0} S-Wertungen. 5 Riegel.", "你有 {0} 个 S 评分。共 5 个锁扣。");
            // Only {0} is filled; "of 5" is literal.
            Add("tootvessel_latch_progress", "Latch {0} of 5", "Riegel {0} von 5", "锁扣 {0}/5");
            Add("tootvessel_latch_failed", "Locked", "Verschlossen", "未解锁");
            // Registered only here, so it falls back to English for seven languages.
            Add("leaderboard_loading", "Loading", "Wird geladen", "正在加载");
            // ---- Quit Dialog ----
            Add("quit_dialog", "Quit game", "Spiel beenden", "退出游戏");
            // Shared cancel label, present in all ten tables.
            Add("ui_cancel", "Cancel", "Abbrechen", "取消");
            // ---- Editor ----
            Add("editor_opened", "Tootmaker editor", "Tootmaker-Editor", "噗噗大师编辑器");
            // One Add call spanning three lines. The German argument covers fewer shortcuts than
            // the English one, so German players hear a shorter hint.
            Add("editor_hint", "Space: play/stop. Left/Right: move playhead. N: new note. Delete: delete. Ctrl+Z: undo. Ctrl+C/V: copy/paste. Ctrl+Plus/Minus: zoom.",
                "Leertaste: Abspielen. Links/Rechts: Playhead. N: neue Note. Entf: loeschen. Strg+Z: rueckgaengig. Strg+C/V: kopieren/einfuegen.",
                "空格：播放/停止。左右：移动播放头。N：新建音符。Delete：删除。Ctrl+Z：撤销。Ctrl+C/V：复制粘贴。Ctrl+加减号：缩放。");
            // Three placeholders: note count, length in beats, length in seconds.
            Add("editor_track_info", "Notes: {0}, length: {1} beats ({2} seconds)", "Noten: {0}, Laenge: {1} Takte ({2} Sekunden)", "音符数：{0}，长度 {1} 拍（{2} 秒）");
            Add("editor_note_count", "{0} notes", "{0} Noten", "{0} 个音符");
            // Five placeholders. Callers pass note index, note total, start, length and pitch
            // change in that order for every language.
            Add("editor_note_info", "Note {0} of {1}: start {2} seconds, length {3} seconds, pitch change {4}", "Note {0} von {1}: Start {2}s, Laenge {3}s, Tonwechsel {4}", "音符 {0}/{1}：位置 {2} 秒，时长 {3} 秒，音高变化 {4}");
            Add("editor_note_deselected", "Note deselected", "Note abgewaehlt", "已取消选择音符");
            // Two placeholders: beat, then seconds.
            Add("editor_beat", "Beat {0}, {1} seconds", "Takt {0}, {1} Sekunden", "第 {0} 拍，{1} 秒");
            Add("editor_modal_hint", "Enter to confirm, Escape to cancel.", "Enter bestaetigen, Escape abbrechen.", "回车确认，Escape 取消。");
            Add("editor_note_pitch", "Pitch change {0}", "Tonwechsel {0}", "音高变化 {0}");
            Add("editor_note_time", "Time {0} seconds", "Zeit {0} Sekunden", "位置 {0} 秒");
            Add("editor_note_length", "Length {0} seconds", "Laenge {0} Sekunden", "时长 {0} 秒");
            Add("editor_playing", "Playing", "Wiedergabe", "播放中");
            Add("editor_stopped", "Stopped", "Gestoppt", "已停止");
            // One placeholder, for the grid value.
            Add("editor_grid", "Grid: {0}", "Raster: {0}", "网格：{0}");
            // The count keys each take one number. Their wording does not change for a count of
            // one, because only a single form exists per language.
            Add("editor_lyric_count", "{0} lyrics", "{0} Texte", "{0} 个歌词");
            Add("editor_bgevent_count", "{0} background events", "{0} Hintergrundereignisse", "{0} 个背景事件");
            Add("editor_improvzone_count", "{0} improv zones", "{0} Improvisationszonen", "{0} 个即兴区");
            Add("editor_lyric_popup", "Lyric input. Type text, Enter to confirm.", "Texteingabe. Text eingeben, Enter bestaetigen.", "歌词输入框。输入文本后回车确认。");
            // No placeholders. The range 1 to 8 is literal text.
            Add("editor_bgevent_popup", "Background event. Keys 1 to 8 to choose type.", "Hintergrundereignis. Tasten 1-8 zum Waehlen.", "背景事件。按数字键 1-8 选择类型。");
            Add("editor_bgevent_category", "Background event category", "Hintergrundereignis-Kategorie", "背景事件分类");
            Add("editor_bgevent_option", "Background event option", "Hintergrundereignis-Option", "背景事件选项");
            // One placeholder, for the auto-toot state.
            Add("editor_autotoot", "Auto-toot: {0}", "Autotoot: {0}", "自动演奏：{0}");
            Add("editor_zoom", "Zoom: {0}", "Zoom: {0}", "缩放：{0}");
            // A separate key from input_empty and saveslot_empty, so each screen's "empty" wording
            // can differ.
            Add("editor_empty", "empty", "leer", "空");
            // Five placeholders: index, total, lyric text, beat, seconds.
            Add("editor_lyric_info", "Lyric {0} of {1}: {2}. Beat {3}, {4} seconds", "Text {0} von {1}: {2}. Takt {3}, {4} Sekunden", "歌词 {0}/{1}：{2}。第 {3} 拍，{4} 秒");
            // Five placeholders: index, total, event name, beat, seconds.
            Add("editor_bgevent_info", "Background event {0} of {1}: {2}. Beat {3}, {4} seconds", "Hintergrundereignis {0} von {1}: {2}. Takt {3}, {4} Sekunden", "背景事件 {0}/{1}：{2}。第 {3} 拍，{4} 秒");
            // Six placeholders: index, total, start beat, length in beats, start second, end
            // second.
            Add("editor_improvzone_info", "Improv zone {0} of {1}: starts at beat {2}, length {3} beats. {4} to {5} seconds", "Improvisationszone {0} von {1}: beginnt bei Takt {2}, Laenge {3} Takte. {4} bis {5} Sekunden", "即兴区 {0}/{1}：从第 {2} 拍开始，时长 {3} 拍。{4} 到 {5} 秒");
            // This and the next ten keys match the eleven direct writes near the end of
            // PopulateAdditionalLanguages, so they exist in all ten tables.
            Add("editor_secondary_position", "Position: beat {0}, {1} seconds", "Position: Takt {0}, {1} Sekunden", "位置：第 {0} 拍，{1} 秒");
            Add("editor_lyric_text", "Lyric text: {0}", "Text: {0}", "歌词文本：{0}");
            Add("editor_bgevent_type", "Background event: {0}", "Hintergrundereignis: {0}", "背景事件：{0}");
            Add("editor_improvzone_length", "Length: {0} beats, {1} seconds", "Laenge: {0} Takte, {1} Sekunden", "时长：{0} 拍，{1} 秒");
            Add("editor_background_image", "Background image: {0}", "Hintergrundbild: {0}", "背景图片：{0}");
            Add("editor_background_video", "Background video: {0}", "Hintergrundvideo: {0}", "背景视频：{0}");
            // A literal percent sign follows the placeholder. The caller passes only the number.
            Add("editor_background_image_opacity", "Background image opacity: {0}%", "Hintergrundbild-Deckkraft: {0}%", "背景图片不透明度：{0}%");
            Add("editor_background_video_opacity", "Background video opacity: {0}%", "Hintergrundvideo-Deckkraft: {0}%", "背景视频不透明度：{0}%");
            Add("editor_audio_file", "Audio file: {0}", "Audiodatei: {0}", "音频文件：{0}");
            Add("editor_audio_speed", "Playback speed: {0}", "Wiedergabegeschwindigkeit: {0}", "播放速度：{0}");
            // The last of the eleven editor property keys.
            Add("editor_audio_volume", "Backing track volume: {0}", "Begleitlautstaerke: {0}", "伴奏音量：{0}");
            // Browse-mode on and off texts. The seven direct-write languages set their own entries
            // for both.
            Add("editor_ui_mode_on", "Editor interface browse mode", "Editor-Oberfläche durchsuchen", "编辑器界面浏览模式");
            Add("editor_ui_mode_off", "Editor interface browse mode off", "Editor-Oberflächen-Browsen aus", "已退出编辑器界面浏览模式");
            // The ten group headings match the direct writes at the start of
            // PopulateAdditionalLanguages.
            Add("editor_ui_group_playback", "Playback", "Wiedergabe", "播放控制");
            Add("editor_ui_group_project", "File and project", "Datei und Projekt", "文件与项目");
            Add("editor_ui_group_panels", "Panels and settings", "Bereiche und Einstellungen", "面板与设置");
            Add("editor_ui_group_timeline", "Timeline and playhead", "Timeline und Abspielkopf", "时间轴与播放头");
            Add("editor_ui_group_create", "Create objects", "Objekte erstellen", "新建对象");
            Add("editor_ui_group_selected", "Selected object", "Ausgewähltes Objekt", "当前对象");
            Add("editor_ui_group_selection", "Selection and event chains", "Auswahl und Ereignisketten", "选区与事件链");
            Add("editor_ui_group_information", "Information and tools", "Informationen und Werkzeuge", "信息与工具");
            Add("editor_ui_group_piano", "Piano recorder", "Klavieraufnahme", "钢琴录谱");
            Add("editor_ui_group_exit", "Help and exit", "Hilfe und Beenden", "帮助与退出");
            // The only group heading without direct writes in the other seven languages, so there
            // it reads in English.
            Add("editor_ui_group_track_settings", "Track settings", "Titel-Einstellungen", "曲目设置");
            // These editor action labels also have direct entries in the seven other languages.
            Add("editor_ui_new_track", "New track", "Neuer Titel", "新建曲目");
            Add("editor_ui_load_track", "Load track", "Titel laden", "加载曲目");
            Add("editor_ui_save_track", "Save", "Speichern", "保存");
            Add("editor_ui_save_as", "Save as", "Speichern unter", "另存为");
            Add("editor_ui_package", "Package level", "Level paketieren", "打包关卡");
            // The package folder keys are set in all ten languages.
            Add("editor_package_path", "Package folder", "Paketordner", "打包文件夹");
            Add("editor_package_change_path", "Choose package folder", "Paketordner auswählen", "选择打包文件夹");
            Add("editor_package_revert_path", "Restore default package folder", "Standard-Paketordner wiederherstellen", "恢复默认打包文件夹");
            Add("editor_package_confirm", "Package", "Packen", "打包");
            Add("editor_ui_play_test", "Test play", "Test spielen", "测试演奏");
            Add("editor_ui_workshop", "Steam Workshop", "Steam Workshop", "创意工坊");
            // Most workshop upload fields exist only here and fall back to English for seven
            // languages. The view-item and open-agreement keys further down are the exceptions.
            Add("workshop_upload_content_folder", "Content folder", "Inhaltsordner", "内容文件夹");
            Add("workshop_upload_thumbnail", "Preview image", "Vorschaubild", "预览图片");
            Add("workshop_upload_title", "Title", "Titel", "标题");
            Add("workshop_upload_description", "Description", "Beschreibung", "描述");
            Add("workshop_upload_youtube", "YouTube video", "YouTube-Video", "YouTube 视频");
            Add("workshop_upload_visibility", "Visibility", "Sichtbarkeit", "可见性");
            Add("workshop_upload_mature", "Mature content", "Nicht jugendfreie Inhalte", "成人内容");
            Add("workshop_upload_submit", "Upload", "Hochladen", "上传");
            Add("workshop_upload_open_update", "Update existing item", "Bestehenden Eintrag aktualisieren", "更新已有项目");
            Add("workshop_upload_update_folder", "Content folder", "Inhaltsordner", "内容文件夹");
            Add("workshop_upload_item", "Workshop item", "Workshop-Eintrag", "创意工坊项目");
            Add("workshop_upload_changenote", "Change note", "Änderungsnotiz", "更新说明");
            Add("workshop_upload_update", "Update", "Aktualisieren", "更新");
            // This key and the next also have direct entries in the seven other languages.
            Add("workshop_upload_view_item", "View Workshop item", "Workshop-Eintrag anzeigen", "查看创意工坊项目");
            Add("workshop_upload_open_agreement", "Open Workshop legal agreement", "Workshop-Rechtsvereinbarung öffnen", "打开创意工坊法律协议");
            // The generic close label, present in all ten tables.
            Add("ui_close", "Close", "Schließen", "关闭");
            Add("editor_ui_quit", "Quit editor", "Editor verlassen", "退出编辑器");
            Add("editor_ui_help", "Help", "Hilfe", "帮助");
            // One placeholder, for the panel name.
            Add("editor_ui_panel", "Panel: {0}", "Bereich: {0}", "面板：{0}");
            Add("editor_ui_panel_controls", "Current panel controls", "Steuerelemente des aktuellen Bereichs", "当前面板控件");
            Add("editor_ui_timeline_objects", "Timeline objects", "Timeline-Objekte", "时间轴对象");
            // Two placeholders, beat then seconds. This key exists only in these three languages.
            Add("editor_ui_playhead_position", "Playhead: beat {0}, {1} seconds", "Abspielkopf: Takt {0}, {1} Sekunden", "播放头：第 {0} 拍，{1} 秒");
            Add("editor_jump_beat_prompt", "Jump to beat", "Zu Takt springen", "跳转到拍数");
            Add("editor_jump_invalid", "The beat is not valid", "Der Takt ist ungültig", "拍数无效");
            Add("editor_selection_none", "No selection markers", "Keine Auswahlmarkierungen", "没有选区标记");
            // Six placeholders: start beat, end beat, then counts of notes, lyrics, background
            // events and improv zones. Fewer arguments return the raw template.
            Add("editor_selection_info", "Selection: beat {0} to {1}. {2} notes, {3} lyrics, {4} background events, {5} improv zones", "Auswahl: Takt {0} bis {1}. {2} Noten, {3} Texte, {4} Hintergrundereignisse, {5} Improvisationszonen", "选区：第 {0} 到第 {1} 拍。{2} 个音符，{3} 个歌词，{4} 个背景事件，{5} 个即兴区");
            Add("editor_ui_event_chains", "Event chains", "Ereignisketten", "事件链");
            Add("editor_chain_none", "No saved event chains", "Keine gespeicherten Ereignisketten", "没有已保存的事件链");
            // One placeholder, for the chain name. The event-chain keys that follow exist only in
            // these three languages.
            Add("editor_chain_menu", "Event chain: {0}", "Ereigniskette: {0}", "事件链：{0}");
            // Two placeholders: chain name, then object count.
            Add("editor_chain_inserted", "Inserted event chain {0}: {1} objects", "Ereigniskette {0} eingefügt: {1} Objekte", "已插入事件链 {0}：{1} 个对象");
            // One placeholder, for the error detail text.
            Add("editor_chain_error", "Event chain error: {0}", "Ereigniskettenfehler: {0}", "事件链错误：{0}");
            Add("editor_chain_save", "Save selection as event chain", "Auswahl als Ereigniskette speichern", "将选区保存为事件链");
            Add("editor_chain_insert", "Insert", "Einfügen", "插入");
            Add("editor_chain_rename", "Rename", "Umbenennen", "重命名");
            Add("editor_chain_delete", "Delete", "Löschen", "删除");
            // Two placeholders, name and object count, like the inserted message.
            Add("editor_chain_saved", "Saved event chain {0}: {1} objects", "Ereigniskette {0} gespeichert: {1} Objekte", "已保存事件链 {0}：{1} 个对象");
            Add("editor_chain_renamed", "Renamed event chain to {0}", "Ereigniskette umbenannt in {0}", "已将事件链重命名为 {0}");
            Add("editor_chain_deleted", "Deleted event chain {0}", "Ereigniskette {0} gelöscht", "已删除事件链 {0}");
            // One placeholder, the chain name, inside a question that also states the keys to
            // press.
            Add("editor_chain_confirm_delete", "Delete event chain {0}? Enter to delete, Escape to cancel.", "Ereigniskette {0} löschen? Enter zum Löschen, Escape zum Abbrechen.", "删除事件链 {0}？回车删除，Escape 取消。");
            Add("editor_chain_name_prompt", "Event chain name", "Name der Ereigniskette", "事件链名称");
            Add("editor_chain_rename_prompt", "New event chain name", "Neuer Name der Ereigniskette", "事件链新名称");
            // A prompt label without placeholders. The matching error below states that the value
            // must be positive.
            Add("editor_chain_multiplier_prompt", "Insertion speed multiplier", "Einfüge-Geschwindigkeitsmultiplikator", "插入速度倍率");
            Add("editor_chain_unsaved_level", "Save the level before using event chains", "Level vor der Verwendung von Ereignisketten speichern", "使用事件链前请先保存关卡");
            Add("editor_chain_no_selection", "Set both selection markers first", "Zuerst beide Auswahlmarkierungen setzen", "请先设置两个选区标记");
            Add("editor_chain_empty_selection", "The selection contains no supported objects", "Die Auswahl enthält keine unterstützten Objekte", "选区内没有可支持的对象");
            Add("editor_chain_invalid_name", "The name is not valid", "Der Name ist ungültig", "名称无效");
            Add("editor_chain_invalid_multiplier", "The multiplier must be a positive number", "Der Multiplikator muss positiv sein", "倍率必须是正数");
            // The chain-operation error messages have no placeholders and are returned as fixed
            // sentences.
            Add("editor_chain_endpoint", "The insertion would exceed the track end", "Das Einfügen würde das Titelende überschreiten", "插入将超出曲目终点");
            Add("editor_chain_background_conflict", "A background event already exists at this beat", "An diesem Takt existiert bereits ein Hintergrundereignis", "该拍已有背景事件");
            Add("editor_chain_note_conflict", "A note with the same pitch already exists at this beat", "An diesem Takt existiert bereits eine Note mit derselben Tonhöhe", "该拍已有相同音高的音符");
            Add("editor_chain_operation_failed", "The event chain operation failed", "Die Ereigniskettenaktion ist fehlgeschlagen", "事件链操作失败");
            Add("editor_timeline_empty", "No timeline objects", "Keine Timeline-Objekte", "没有时间轴对象");
            // Track information and the statistic labels also have direct entries in all seven
            // other languages.
            Add("editor_ui_track_information", "Track information", "Titelinformationen", "曲目信息");
            Add("editor_ui_delete_selection", "Delete objects between selection markers", "Objekte zwischen Auswahlmarkierungen löschen", "删除选区标记之间的对象");
            Add("editor_stat_notes", "Notes", "Noten", "音符数");
            Add("editor_stat_lyrics", "Lyrics", "Texte", "歌词数");
            Add("editor_stat_bgevents", "Background events", "Hintergrundereignisse", "背景事件数");
            Add("editor_stat_improvzones", "Improv zones", "Improvisationszonen", "即兴区数");
            Add("editor_stat_length", "Length", "Länge", "长度");
            Add("editor_stat_srank", "S-rank maximum", "S-Rang-Maximum", "S 评级最高分");
            Add("editor_stat_absmax", "Absolute maximum", "Absolutes Maximum", "绝对最高分");
            // One placeholder, for the playhead beat. The three creation labels below share the
            // same pattern.
            Add("editor_ui_new_note_at_playhead", "New note at playhead: beat {0}", "Neue Note am Abspielkopf: Takt {0}", "在播放头新建音符：第 {0} 拍");
            Add("editor_ui_new_lyric_at_playhead", "New lyric at playhead: beat {0}", "Neuen Text am Abspielkopf: Takt {0}", "在播放头新建歌词：第 {0} 拍");
            Add("editor_ui_new_bgevent_at_playhead", "New background event at playhead: beat {0}", "Neues Hintergrundereignis am Abspielkopf: Takt {0}", "在播放头新建背景事件：第 {0} 拍");
            Add("editor_ui_new_improvzone_at_playhead", "New improv zone at playhead: beat {0}", "Neue Improvisationszone am Abspielkopf: Takt {0}", "在播放头新建即兴区：第 {0} 拍");
            Add("editor_ui_edit_selected_lyric", "Edit selected lyric", "Ausgewählten Text bearbeiten", "编辑已选择的歌词");
            Add("editor_ui_edit_selected_bgevent", "Edit selected background event", "Ausgewähltes Hintergrundereignis bearbeiten", "编辑已选择的背景事件");
            Add("editor_ui_undo", "Undo", "Rückgängig", "撤销");
            Add("editor_ui_move_note_earlier", "Move selected note earlier", "Ausgewählte Note früher verschieben", "将已选择音符向前移动");
            Add("editor_ui_move_note_later", "Move selected note later", "Ausgewählte Note später verschieben", "将已选择音符向后移动");
            Add("editor_ui_lower_note_pitch", "Lower selected note by one semitone", "Ausgewählte Note um einen Halbton absenken", "将已选择音符降低一个半音");
            Add("editor_ui_raise_note_pitch", "Raise selected note by one semitone", "Ausgewählte Note um einen Halbton erhöhen", "将已选择音符升高一个半音");
            Add("editor_ui_delete_selected_note", "Delete selected note", "Ausgewählte Note löschen", "删除已选择的音符");
            // One placeholder, for the length text.
            Add("editor_ui_note_length", "Selected note length: {0}", "Länge der ausgewählten Note: {0}", "已选择音符长度：{0}");
            Add("editor_ui_show_note_details", "Show selected note details", "Details der ausgewählten Note anzeigen", "显示已选择音符的详细信息");
            Add("editor_ui_hide_note_details", "Hide selected note details", "Details der ausgewählten Note ausblenden", "隐藏已选择音符的详细信息");
            Add("editor_ui_lower_note_end_pitch", "Lower selected note end by one semitone", "Endton der ausgewählten Note um einen Halbton absenken", "将已选择音符的终点降低一个半音");
            Add("editor_ui_raise_note_end_pitch", "Raise selected note end by one semitone", "Endton der ausgewählten Note um einen Halbton erhöhen", "将已选择音符的终点升高一个半音");
            // The grid-unit adjustment labels have no placeholders and exist only in these three
            // languages.
            Add("editor_ui_shorten_improvzone", "Shorten selected improv zone by one grid unit", "Ausgewählte Improvisationszone um eine Rastereinheit verkürzen", "将已选择的即兴区缩短一个网格单位");
            Add("editor_ui_lengthen_improvzone", "Lengthen selected improv zone by one grid unit", "Ausgewählte Improvisationszone um eine Rastereinheit verlängern", "将已选择的即兴区延长一个网格单位");
            Add("editor_ui_move_lyric_earlier", "Move selected lyric earlier by one grid unit", "Ausgewählten Text um eine Rastereinheit früher verschieben", "将已选择的歌词向前移动一个网格单位");
            Add("editor_ui_move_lyric_later", "Move selected lyric later by one grid unit", "Ausgewählten Text um eine Rastereinheit später verschieben", "将已选择的歌词向后移动一个网格单位");
            Add("editor_ui_move_bgevent_earlier", "Move selected background event earlier by one grid unit", "Ausgewähltes Hintergrundereignis um eine Rastereinheit früher verschieben", "将已选择的背景事件向前移动一个网格单位");
            Add("editor_ui_move_bgevent_later", "Move selected background event later by one grid unit", "Ausgewähltes Hintergrundereignis um eine Rastereinheit später verschieben", "将已选择的背景事件向后移动一个网格单位");
            Add("editor_ui_move_improvzone_earlier", "Move selected improv zone earlier by one grid unit", "Ausgewählte Improvisationszone um eine Rastereinheit früher verschieben", "将已选择的即兴区向前移动一个网格单位");
            Add("editor_ui_move_improvzone_later", "Move selected improv zone later by one grid unit", "Ausgewählte Improvisationszone um eine Rastereinheit später verschieben", "将已选择的即兴区向后移动一个网格单位");
            Add("editor_ui_delete_selected_lyric", "Delete selected lyric", "Ausgewählten Text löschen", "删除已选择的歌词");
            Add("editor_ui_delete_selected_bgevent", "Delete selected background event", "Ausgewähltes Hintergrundereignis löschen", "删除已选择的背景事件");
            Add("editor_ui_delete_selected_improvzone", "Delete selected improv zone", "Ausgewählte Improvisationszone löschen", "删除已选择的即兴区");
            Add("editor_ui_copy_menu", "Copy and selection menu", "Kopier- und Auswahlmenü", "复制和选区菜单");
            // One placeholder, for the playhead beat at which the marker is set.
            Add("editor_ui_selection_start", "Set selection start at playhead: beat {0}", "Auswahlbeginn am Abspielkopf setzen: Takt {0}", "在播放头设置选区起点：第 {0} 拍");
            Add("editor_ui_selection_end", "Set selection end at playhead: beat {0}", "Auswahlende am Abspielkopf setzen: Takt {0}", "在播放头设置选区终点：第 {0} 拍");
            Add("editor_ui_clear_selection", "Clear selection markers", "Auswahlmarkierungen löschen", "清除选区标记");
            // One placeholder, for the beat of the selected object.
            Add("editor_ui_move_playhead_to_selected", "Move playhead to selected object: beat {0}", "Abspielkopf zum ausgewählten Objekt bewegen: Takt {0}", "将播放头移动到已选择对象：第 {0} 拍");
            // The same five-placeholder layout as editor_note_info, but a separate key, so
            // timeline entries and note details can be worded independently.
            Add("editor_timeline_note", "Note {0} of {1}: start {2} seconds, length {3} seconds, pitch change {4}", "Note {0} von {1}: Start {2} Sekunden, Länge {3} Sekunden, Tonwechsel {4}", "音符 {0}/{1}：开始 {2} 秒，时长 {3} 秒，音高变化 {4}");
            // Four placeholders: index, total, lyric text, beat.
            Add("editor_timeline_lyric", "Lyric {0} of {1}: {2}, beat {3}", "Text {0} von {1}: {2}, Takt {3}", "歌词 {0}/{1}：{2}，第 {3} 拍");
            Add("editor_timeline_bgevent", "Background event {0} of {1}: {2}, beat {3}", "Hintergrundereignis {0} von {1}: {2}, Takt {3}", "背景事件 {0}/{1}：{2}，第 {3} 拍");
            // Four placeholders: index, total, start beat, length in beats.
            Add("editor_timeline_improvzone", "Improv zone {0} of {1}: start beat {2}, length {3} beats", "Improvisationszone {0} von {1}: Starttakt {2}, Länge {3} Takte", "即兴区 {0}/{1}：开始于第 {2} 拍，时长 {3} 拍");
            Add("editor_ui_back_to_toolbar", "Back to editor toolbar", "Zurück zur Editor-Werkzeugleiste", "返回编辑器工具栏");
            Add("editor_ui_control", "Control", "Steuerelement", "控件");
            // Three keys share the same label-and-value pattern. The Simplified Chinese templates
            // use a full-width colon, so formatted pairs follow the active language's punctuation.
            Add("editor_ui_input", "{0}: {1}", "{0}: {1}", "{0}：{1}");
            Add("editor_ui_value", "{0}: {1}", "{0}: {1}", "{0}：{1}");
            Add("editor_ui_toggle", "{0}: {1}", "{0}: {1}", "{0}：{1}");
            // Field labels for the editor's text inputs. They can serve as the first argument of
            // the label-and-value templates above.
            Add("editor_input_tempo", "Tempo", "Tempo", "速度");
            Add("editor_input_endpoint", "Track end", "Titelende", "曲目终点");
            Add("editor_input_fullname", "Track name", "Titelname", "曲目名称");
            Add("editor_input_shortname", "Short name", "Kurzname", "短名称");
            Add("editor_input_genre", "Genre", "Genre", "流派");
            Add("editor_input_artist", "Artist", "Künstler", "艺术家");
            Add("editor_input_year", "Year", "Jahr", "年份");
            Add("editor_input_charter", "Charter", "Charter", "制谱者");
            Add("editor_input_description", "Description", "Beschreibung", "说明");
            Add("editor_input_tracktag", "Track identifier", "Titelkennung", "曲目识别码");
            Add("editor_input_audio_offset", "Audio offset", "Audio-Versatz", "音频偏移");
            // Setting labels without placeholders. Only these three languages have them.
            Add("editor_setting_spacing", "Spacing", "Abstand", "间距");
            Add("editor_setting_zoom", "Zoom", "Zoom", "缩放");
            Add("editor_setting_timesig", "Time signature", "Taktart", "拍号");
            Add("editor_setting_difficulty", "Difficulty", "Schwierigkeit", "难度");
            // Six colour-channel labels, three for each end of the gradient, each with its own
            // key.
            Add("editor_setting_color1_red", "Start color red", "Startfarbe Rot", "起始颜色红色");
            Add("editor_setting_color1_green", "Start color green", "Startfarbe Grün", "起始颜色绿色");
            Add("editor_setting_color1_blue", "Start color blue", "Startfarbe Blau", "起始颜色蓝色");
            Add("editor_setting_color2_red", "End color red", "Endfarbe Rot", "结束颜色红色");
            Add("editor_setting_color2_green", "End color green", "Endfarbe Grün", "结束颜色绿色");
            Add("editor_setting_color2_blue", "End color blue", "Endfarbe Blau", "结束颜色蓝色");
            Add("editor_setting_autotoot", "Auto toot", "Automatisches Spielen", "自动演奏");
            Add("editor_setting_customcursor", "Custom cursor", "Benutzerdefinierter Cursor", "自定义光标");
            Add("editor_setting_displaytones", "Display tones", "Töne anzeigen", "显示音名");
            Add("editor_setting_playonclick", "Play sound on click", "Ton beim Klicken", "点击时播放声音");
            Add("editor_setting_semitonelock", "Lock to semitones", "Auf Halbtöne begrenzen", "锁定半音");
            Add("editor_setting_showbg", "Show background", "Hintergrund anzeigen", "显示背景");
            Add("editor_setting_showgrid", "Show grid", "Raster anzeigen", "显示网格");
            Add("editor_setting_trombvol", "Trombone volume", "Posaunenlautstärke", "长号音量");
            Add("editor_setting_background_image_opacity", "Background image opacity", "Deckkraft des Hintergrundbilds", "背景图片不透明度");
            Add("editor_setting_background_video_opacity", "Background video opacity", "Deckkraft des Hintergrundvideos", "背景视频不透明度");
            // Action labels for waveform, background media and identifier generation, all without
            // placeholders.
            Add("editor_action_show_waveform", "Show waveform", "Wellenform anzeigen", "显示波形");
            Add("editor_action_clear_waveform", "Clear waveform", "Wellenform löschen", "清除波形");
            Add("editor_action_load_background_image", "Load background image", "Hintergrundbild laden", "加载背景图片");
            Add("editor_action_clear_background_image", "Clear background image", "Hintergrundbild entfernen", "清除背景图片");
            Add("editor_action_load_background_video", "Load background video", "Hintergrundvideo laden", "加载背景视频");
            Add("editor_action_clear_background_video", "Clear background video", "Hintergrundvideo entfernen", "清除背景视频");
            Add("editor_action_generate_tracktag", "Generate track identifier", "Titelkennung erzeugen", "生成曲目识别码");
            // Audio transport labels. These keys also have direct entries in the seven other
            // languages.
            Add("editor_ui_load_audio", "Load audio", "Audio laden", "加载音频");
            Add("editor_ui_play_audio", "Play audio", "Audio abspielen", "播放音频");
            Add("editor_ui_pause_audio", "Pause audio", "Audio pausieren", "暂停音频");
            Add("editor_ui_rewind", "Rewind", "Zum Anfang", "回到开头");
            Add("editor_ui_fast_forward", "Jump to end", "Zum Ende", "跳到结尾");
            // One placeholder, for the speed value.
            Add("editor_ui_speed", "Playback speed: {0}", "Wiedergabegeschwindigkeit: {0}", "播放速度：{0}");
            Add("editor_ui_mute", "Mute or restore audio", "Audio stummschalten oder wiederherstellen", "静音或恢复音频");
            // These toggles and note-navigation labels exist only in these three languages.
            Add("editor_ui_toggle_trombone_mute", "Mute or restore trombone", "Posaune stummschalten oder wiederherstellen", "静音或恢复长号");
            Add("editor_ui_toggle_tooltip", "Toggle editor tooltips", "Editor-Tooltips umschalten", "切换编辑器提示");
            Add("editor_ui_previous_note", "Select previous note", "Vorherige Note auswählen", "选择上一个音符");
            Add("editor_ui_next_note", "Select next note", "Nächste Note auswählen", "选择下一个音符");
            Add("editor_ui_calculate_high_score", "Calculate maximum score", "Maximalpunktzahl berechnen", "计算最高分");
            // Two placeholders: the S-rank maximum, then the absolute maximum.
            Add("editor_maximum_score", "Maximum score. S rank: {0}. Absolute maximum: {1}", "Maximalpunktzahl. S-Rang: {0}. Absolutes Maximum: {1}", "最高分：S 评级 {0}，绝对最高分 {1}");
            // One placeholder; this key also has direct entries in all seven other languages.
            Add("notereader_phrase", "Next phrase: {0}", "Naechste Phrase: {0}", "下一句：{0}");
            // Two placeholders, for a slide's start and end.
            Add("notereader_slide", "{0} to {1}", "{0} zu {1}", "{0} 到 {1}");
            Add("notereader_note_count", "{0} notes", "{0} Noten", "{0} 个音");
            // The note-value words have no placeholders. They are in all ten tables, so they can
            // be combined with the note-count template in any language.
            Add("notereader_half", "half notes", "Halbe Noten", "二分音符");
            Add("notereader_quarter", "quarter notes", "Viertelnoten", "四分音符");
            Add("notereader_eighth", "eighth notes", "Achtelnoten", "八分音符");
            Add("notereader_sixteenth", "sixteenth notes", "Sechzehntelnoten", "十六分音符");
            // The piano announcement toggles are present in all ten tables.
            Add("piano_announce_on", "Piano note announcement: on", "Klaviertasten-Ansage: an", "琴键音名播报：开");
            Add("piano_announce_off", "Piano note announcement: off", "Klaviertasten-Ansage: aus", "琴键音名播报：关");
            // The piano workspace keys that follow exist only in these three languages.
            Add("editor_piano_mode_menu", "Piano recording workspace", "Klavier-Aufnahmewerkstatt", "钢琴录谱工作区");
            Add("editor_piano_mode_on", "Piano recording workspace enabled", "Klavier-Aufnahmewerkstatt aktiviert", "已进入钢琴录谱工作区");
            Add("editor_piano_mode_off", "Piano recording workspace closed", "Klavier-Aufnahmewerkstatt geschlossen", "已退出钢琴录谱工作区");
            // A long help sentence with no placeholders. The key names inside it are plain text.
            Add("editor_piano_mode_help", "Piano keys record notes. Left and right move the playhead. Space plays or pauses. F9 previews from the playhead. Up and down select notes. Delete removes the selected note. Control Z undoes.", "Klaviaturtasten nehmen Noten auf. Links und rechts bewegen den Abspielkopf. Leertaste spielt ab oder pausiert. F9 spielt ab dem Abspielkopf vor. Oben und unten wählen Noten. Entf löscht die ausgewählte Note. Strg Z macht rückgängig.", "钢琴键录入音符。左右移动播放头。空格播放或暂停。F9 从播放头开始预览。上下选择音符。Delete 删除选中的音符。Ctrl+Z 撤销。");
            Add("editor_piano_preview", "Previewing from the playhead", "Vorschau ab dem Abspielkopf", "正在从播放头开始预览");
            // Five placeholders: index, total, beat, length, and the note description.
            Add("editor_piano_note", "Note {0} of {1}: beat {2}, length {3}, {4}", "Note {0} von {1}: Takt {2}, Länge {3}, {4}", "音符 {0}/{1}：第 {2} 拍，时长 {3}，{4}");
            // Copy-menu labels without placeholders, registered only for English, German and
            // Simplified Chinese.
            Add("editor_copy_selection", "Copy selection", "Auswahl kopieren", "复制选区");
            Add("editor_copy_all", "Copy all objects in selection", "Alle Objekte in der Auswahl kopieren", "复制选区中的所有对象");
            Add("editor_copy_notes", "Copy notes in selection", "Noten in der Auswahl kopieren", "复制选区中的音符");
            Add("editor_copy_lyrics", "Copy lyrics in selection", "Texte in der Auswahl kopieren", "复制选区中的歌词");
            Add("editor_copy_background_events", "Copy background events in selection", "Hintergrundereignisse in der Auswahl kopieren", "复制选区中的背景事件");
            Add("editor_copy_paste_playhead", "Paste at playhead", "Am Abspielkopf einfügen", "在播放头粘贴");
            Add("editor_copy_paste_selection", "Paste at selection start", "Am Auswahlbeginn einfügen", "在选区起点粘贴");
            Add("editor_copy_set_selection_start", "Set selection start at playhead", "Auswahlbeginn am Abspielkopf setzen", "在播放头设置选区起点");
            // The last registration. After this call, every key added by InitializeStrings is in
            // place, and Initialize can read the language and set its flag.
            Add("editor_copy_set_selection_end", "Set selection end at playhead", "Auswahlende am Abspielkopf setzen", "在播放头设置选区终点");
        }
    }
}
