/*
 * Saves a selected stretch of a level-editor chart (notes, lyrics, background events and improv
 * zones) as a JSON file beside the level, and puts such a chain back into the chart at another
 * position. TryCapture reads the selection through TryGetSelection and stores each item's offset
 * from the selection start. Save, GetNames, TryLoad, Rename and Delete work on files in the folder
 * TryGetDirectory derives from the level's save path. CanInsert checks the target span and then
 * Insert rebuilds the items, rescaling every offset by a multiplier. Failures come back as short
 * error keys in out parameters rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using UnityEngine;

namespace TromboneChampAccessibility.Handlers {
    internal static class EditorEventChainStore {
        /// <summary>
        /// Reflection handles for non-public editor members are looked up on first use and cached
        /// for all later calls; a lookup that finds nothing leaves the field null and is retried
        /// next time.
        /// </summary>
        private static FieldInfo _savePath;
        private static MethodInfo _createBg;
        private static MethodInfo _createImprov;
        private static MethodInfo _syncBgVid;
        private static MethodInfo _convertBeatToXpos;

        /// <summary>
        /// Root object written to and read from a chain file; TryLoad accepts it only when version
        /// is 1 and it holds at least one item.
        /// </summary>
        [DataContract]
        internal sealed class ChainData {
            [DataMember] public int version = 1;
            [DataMember] public string name;
            /// <summary>
            /// Span of the chain measured from the selection start, at least end minus start, and
            /// widened when a captured note runs past the selection end.
            /// </summary>
            [DataMember] public float length;
            [DataMember] public List<ChainNote> notes = new List<ChainNote>();
            [DataMember] public List<ChainLyric> lyrics = new List<ChainLyric>();
            [DataMember] public List<ChainBackgroundEvent> backgroundEvents = new List<ChainBackgroundEvent>();
            [DataMember] public List<ChainImprovZone> improvZones = new List<ChainImprovZone>();
        }

        [DataContract]
        internal sealed class ChainNote {
            [DataMember] public float offset;
            [DataMember] public float length;
            /// <summary>
            /// Both values are anchored y positions of the note's rect transforms, copied unchanged
            /// into createNewNote on insert.
            /// </summary>
            [DataMember] public float pitch;
            [DataMember] public float change;
        }

        [DataContract]
        internal sealed class ChainLyric {
            [DataMember] public float offset;
            [DataMember] public string text;
        }

        [DataContract]
        internal sealed class ChainBackgroundEvent {
            [DataMember] public float offset;
            /// <summary>
            /// Stored as an int but handed to the editor's background-event method as a float on
            /// insert.
            /// </summary>
            [DataMember] public int eventType;
        }

        [DataContract]
        internal sealed class ChainImprovZone {
            [DataMember] public float offset;
            [DataMember] public float length;
        }

        /// <summary>
        /// Reads the private save path from the controller; an unsaved level has no path and yields
        /// false. For a level saved at Levels/Song/chart the result is
        /// Levels/Song/.TromboneChampAccessibility/EventChains. The folder is only named here, not
        /// created.
        /// </summary>
        internal static bool TryGetDirectory(LevelEditorController controller, out string directory) {
            directory = null;
            try {
                if (_savePath == null) _savePath = typeof(LevelEditorController).GetField("save_filepath", BindingFlags.Instance | BindingFlags.NonPublic);
                string path = _savePath != null ? _savePath.GetValue(controller) as string : null;
                if (string.IsNullOrEmpty(path)) return false;
                string levelDir = Path.GetDirectoryName(path);
                if (string.IsNullOrEmpty(levelDir)) return false;
                directory = Path.Combine(levelDir, ".TromboneChampAccessibility", "EventChains");
                return true;
            } catch { return false; }
        }

        /// <summary>
        /// Returns the chain file names without their .json extension, sorted case-insensitively; a
        /// missing folder gives an empty list, and an enumeration error returns whatever was
        /// collected before it.
        /// </summary>
        internal static List<string> GetNames(LevelEditorController controller) {
            List<string> names = new List<string>();
            string directory;
            if (!TryGetDirectory(controller, out directory) || !Directory.Exists(directory)) return names;
            try {
                string[] files = Directory.GetFiles(directory, "*.json");
                for (int i = 0; i < files.Length; i++) names.Add(Path.GetFileNameWithoutExtension(files[i]));
                names.Sort(StringComparer.CurrentCultureIgnoreCase);
            } catch { }
            return names;
        }

        /// <summary>
        /// Error keys are no_selection, invalid_name, empty_selection and capture_failed; on any
        /// failure data is null.
        /// </summary>
        internal static bool TryCapture(LevelEditorController controller, string name, out ChainData data, out string error) {
            data = null;
            error = null;
            float start;
            float end;
            if (!TryGetSelection(controller, out start, out end)) {
                error = "no_selection";
                return false;
            }
            // The trimmed name is the one stored in data and later used by Save as the file name.
            name = NormalizeName(name);
            if (!IsSafeName(name)) {
                error = "invalid_name";
                return false;
            }
            data = new ChainData { name = name, length = end - start };
            try {
                for (int i = 0; controller.list_allnotes != null && i < controller.list_allnotes.Count; i++) {
                    SingleNoteController note = controller.list_allnotes[i].note_controller;
                    // Bounds are inclusive and only the start is tested, so a note starting inside
                    // the selection is kept even if it ends beyond it. Example: selection 4 to 8,
                    // note at 7 with length 3 gives offset 3 and widens length from 4 to 6.
                    if (note.val_startpos < start || note.val_startpos > end) continue;
                    float offset = note.val_startpos - start;
                    data.notes.Add(new ChainNote {
                        offset = offset,
                        length = note.val_length,
                        pitch = note.rectTransform_parent.anchoredPosition.y,
                        change = note.rectTransform_dottwo.anchoredPosition.y
                    });
                    data.length = Mathf.Max(data.length, offset + note.val_length);
                }
                for (int i = 0; controller.list_alllyrics != null && i < controller.list_alllyrics.Count; i++) {
                    LevelEditorController.LevelEditorSecondaryObject lyric = controller.list_alllyrics[i];
                    // Lyrics and background events are points, so only their position must fall
                    // within the selection.
                    if (lyric._position < start || lyric._position > end) continue;
                    data.lyrics.Add(new ChainLyric { offset = lyric._position - start, text = lyric._lyrictext ?? string.Empty });
                }
                for (int i = 0; controller.list_allbgevents != null && i < controller.list_allbgevents.Count; i++) {
                    LevelEditorController.LevelEditorSecondaryObject bg = controller.list_allbgevents[i];
                    if (bg._position < start || bg._position > end) continue;
                    data.backgroundEvents.Add(new ChainBackgroundEvent { offset = bg._position - start, eventType = bg._eventtype });
                }
                for (int i = 0; controller.list_allimprovzones != null && i < controller.list_allimprovzones.Count; i++) {
                    LevelEditorController.LevelEditorSecondaryObject zone = controller.list_allimprovzones[i];
                    // Unlike notes, an improv zone is kept only when it lies wholly inside the
                    // selection.
                    if (zone._position < start || zone._position + zone._length > end) continue;
                    float offset = zone._position - start;
                    data.improvZones.Add(new ChainImprovZone { offset = offset, length = zone._length });
                    data.length = Mathf.Max(data.length, offset + zone._length);
                }
                // A valid selection that covers nothing is reported separately from a missing
                // selection.
                if (Count(data) == 0) {
                    error = "empty_selection";
                    data = null;
                    return false;
                }
                return true;
            } catch {
                error = "capture_failed";
                data = null;
                return false;
            }
        }

        /// <summary>
        /// Writes over any existing chain of the same name without asking. The directory is created
        /// if needed, so the first save on a level also creates the hidden folder.
        /// </summary>
        internal static bool Save(LevelEditorController controller, ChainData data, out string error) {
            error = null;
            try {
                string directory;
                if (!TryGetDirectory(controller, out directory)) { error = "unsaved_level"; return false; }
                Directory.CreateDirectory(directory);
                File.WriteAllText(Path.Combine(directory, data.name + ".json"), Serialize(data));
                return true;
            } catch { error = "save_failed"; return false; }
        }

        /// <summary>
        /// Name is used as given, without normalizing; a file that does not parse, has another
        /// version or holds no items is reported as invalid.
        /// </summary>
        internal static bool TryLoad(LevelEditorController controller, string name, out ChainData data, out string error) {
            data = null;
            error = null;
            try {
                string directory;
                if (!TryGetDirectory(controller, out directory)) { error = "unsaved_level"; return false; }
                string path = Path.Combine(directory, name + ".json");
                if (!File.Exists(path)) { error = "missing"; return false; }
                data = Deserialize(File.ReadAllText(path));
                if (data == null || data.version != 1 || Count(data) <= 0) { error = "invalid"; data = null; return false; }
                return true;
            } catch { error = "invalid"; return false; }
        }

        /// <summary>
        /// Only the new name is trimmed and checked. An existing target makes the rename fail
        /// instead of overwriting, which also blocks a change of letter case alone on a
        /// case-insensitive file system.
        /// </summary>
        internal static bool Rename(LevelEditorController controller, string oldName, string newName, out string error) {
            error = null;
            try {
                newName = NormalizeName(newName);
                if (!IsSafeName(newName)) { error = "invalid_name"; return false; }
                string directory;
                if (!TryGetDirectory(controller, out directory)) { error = "unsaved_level"; return false; }
                string oldPath = Path.Combine(directory, oldName + ".json");
                string newPath = Path.Combine(directory, newName + ".json");
                if (!File.Exists(oldPath) || File.Exists(newPath)) { error = "rename_failed"; return false; }
                File.Move(oldPath, newPath);
                return true;
            } catch { error = "rename_failed"; return false; }
        }

        internal static bool Delete(LevelEditorController controller, string name, out string error) {
            error = null;
            try {
                string directory;
                if (!TryGetDirectory(controller, out directory)) { error = "unsaved_level"; return false; }
                string path = Path.Combine(directory, name + ".json");
                if (!File.Exists(path)) { error = "missing"; return false; }
                File.Delete(path);
                return true;
            } catch { error = "delete_failed"; return false; }
        }

        /// <summary>
        /// Offsets are divided by the multiplier, so 2 halves every gap. Example: length 8, anchor
        /// 10, multiplier 2 gives end 14, refused when the level endpoint is below 13.9999.
        /// </summary>
        internal static bool CanInsert(LevelEditorController controller, ChainData data, float anchor, float multiplier, out string error) {
            error = null;
            if (data == null || multiplier <= 0f || float.IsInfinity(multiplier) || float.IsNaN(multiplier)) { error = "invalid_multiplier"; return false; }
            float end = anchor + data.length / multiplier;
            // The 0.0001 tolerance lets a chain end exactly on the level endpoint despite float
            // rounding.
            if (anchor < 0f || end > controller.lvl_endpoint + 0.0001f) { error = "endpoint"; return false; }
            try {
                // A background event may not land on the same position as an existing one.
                for (int i = 0; i < data.backgroundEvents.Count; i++) {
                    float pos = anchor + data.backgroundEvents[i].offset / multiplier;
                    for (int j = 0; controller.list_allbgevents != null && j < controller.list_allbgevents.Count; j++)
                        if (Mathf.Abs(controller.list_allbgevents[j]._position - pos) < 0.0001f) { error = "background_conflict"; return false; }
                }
                // A note conflicts only when both its start and its pitch match an existing note;
                // lyrics and improv zones are not checked.
                for (int i = 0; i < data.notes.Count; i++) {
                    float pos = anchor + data.notes[i].offset / multiplier;
                    float targetY = data.notes[i].pitch;
                    for (int j = 0; controller.list_allnotes != null && j < controller.list_allnotes.Count; j++) {
                        SingleNoteController existing = controller.list_allnotes[j].note_controller;
                        if (Mathf.Abs(existing.val_startpos - pos) < 0.0001f && Mathf.Abs(existing.rectTransform_parent.anchoredPosition.y - targetY) < 0.0001f) {
                            error = "note_conflict";
                            return false;
                        }
                    }
                }
                return true;
            } catch { error = "insert_failed"; return false; }
        }

        /// <summary>
        /// Runs the same checks as CanInsert first, so callers need not call it themselves. Items
        /// are created in the order notes, lyrics, background events, improv zones, then the video
        /// is synced and track info refreshed. An exception partway leaves the items already
        /// created in the chart.
        /// </summary>
        internal static bool Insert(LevelEditorController controller, ChainData data, float anchor, float multiplier, out string error) {
            error = null;
            if (!CanInsert(controller, data, anchor, multiplier, out error)) return false;
            try {
                if (_createBg == null) _createBg = typeof(LevelEditorController).GetMethod("createNewBGEvent", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_createImprov == null) _createImprov = typeof(LevelEditorController).GetMethod("createNewImprovZone", BindingFlags.Instance | BindingFlags.NonPublic);
                for (int i = 0; i < data.notes.Count; i++) {
                    ChainNote n = data.notes[i];
                    if (_convertBeatToXpos == null) _convertBeatToXpos = typeof(LevelEditorController).GetMethod("convertBeatToXpos", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    // Only notes have position and length converted through convertBeatToXpos;
                    // lyrics, background events and zones receive the scaled timeline values
                    // directly.
                    float pos = (float)_convertBeatToXpos.Invoke(controller, new object[] { anchor + n.offset / multiplier });
                    float len = (float)_convertBeatToXpos.Invoke(controller, new object[] { n.length / multiplier });
                    controller.createNewNote(pos, len, n.pitch, n.change, true, false, false);
                }
                for (int i = 0; i < data.lyrics.Count; i++) {
                    ChainLyric lyric = data.lyrics[i];
                    controller.createNewLyric(anchor + lyric.offset / multiplier, lyric.text, true);
                }
                for (int i = 0; i < data.backgroundEvents.Count; i++) {
                    ChainBackgroundEvent bg = data.backgroundEvents[i];
                    _createBg.Invoke(controller, new object[] { anchor + bg.offset / multiplier, (float)bg.eventType, true });
                }
                for (int i = 0; i < data.improvZones.Count; i++) {
                    ChainImprovZone zone = data.improvZones[i];
                    _createImprov.Invoke(controller, new object[] { anchor + zone.offset / multiplier, zone.length / multiplier, true });
                }
                if (_syncBgVid == null) _syncBgVid = typeof(LevelEditorController).GetMethod("syncBGVid", BindingFlags.Instance | BindingFlags.NonPublic);
                // Syncing the background video is skipped when that method cannot be found,
                // without failing the insert.
                if (_syncBgVid != null) _syncBgVid.Invoke(controller, null);
                controller.updateAllTrackInfo();
                return true;
            } catch { error = "insert_failed"; return false; }
        }

        /// <summary>
        /// Serializes with the data-contract JSON serializer and returns the bytes decoded as UTF-8
        /// text.
        /// </summary>
        private static string Serialize(ChainData data) {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ChainData));
            using (MemoryStream stream = new MemoryStream()) {
                serializer.WriteObject(stream, data);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static ChainData Deserialize(string json) {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ChainData));
            // A null string becomes empty input, which ReadObject rejects with an exception that
            // TryLoad turns into invalid.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json ?? string.Empty)))
                return serializer.ReadObject(stream) as ChainData;
        }

        /// <summary>
        /// Total item count across all four lists, 0 for null; used to reject empty captures and
        /// empty files.
        /// </summary>
        internal static int Count(ChainData data) {
            return data == null ? 0 : data.notes.Count + data.lyrics.Count + data.backgroundEvents.Count + data.improvZones.Count;
        }

        /// <summary>
        /// Requires at least two selection markers with the first two both present and active; min
        /// and max make the result independent of which marker was placed first.
        /// </summary>
        internal static bool TryGetSelection(LevelEditorController controller, out float start, out float end) {
            start = end = 0f;
            try {
                if (controller.list_allselectionmarkers == null || controller.list_allselectionmarkers.Count < 2 || controller.list_allselectionmarkers[0]._obj == null || controller.list_allselectionmarkers[1]._obj == null || !controller.list_allselectionmarkers[0]._obj.activeSelf || !controller.list_allselectionmarkers[1]._obj.activeSelf) return false;
                start = Mathf.Min(controller.list_allselectionmarkers[0]._position, controller.list_allselectionmarkers[1]._position);
                end = Mathf.Max(controller.list_allselectionmarkers[0]._position, controller.list_allselectionmarkers[1]._position);
                return true;
            } catch { return false; }
        }

        /// <summary>
        /// Accepts at most 80 characters with no invalid file-name characters, the directory
        /// separator among them, and no "..", so the name cannot reach outside the chain folder.
        /// </summary>
        private static bool IsSafeName(string name) {
            if (string.IsNullOrWhiteSpace(name)) return false;
            return name.Length <= 80 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.IndexOf("..", StringComparison.Ordinal) < 0;
        }

        private static string NormalizeName(string name) {
            return string.IsNullOrEmpty(name) ? string.Empty : name.Trim();
        }
    }
}
