// Stand-in for SimpleFileBrowser's FileBrowser (a runtime file dialog): lists a real folder of the disk through System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SimpleFileBrowser
{
    public class FileBrowser : MonoBehaviour
    {
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();
        /// <summary>
        /// Only two modes exist in this stub; SimpleFileBrowser's PickMode also has
        /// FilesAndFolders.
        /// </summary>
        public enum PickMode { Files, Folders }

        private static FileBrowser m_instance;
        public static bool IsOpen { get; private set; }

        private Button backButton, forwardButton, upButton, moreOptionsButton, submitButton, cancelButton;
        private InputField pathInputField, searchInputField, filenameInputField;
        private Dropdown filtersDropdown;
        private Toggle showHiddenFilesToggle;
        private FileBrowserFileOperationConfirmationPanel fileOperationConfirmationPanel;
        private FileBrowserAccessRestrictedPanel accessRestrictedPanel;
        private FileBrowserContextMenu contextMenu;
        private FileBrowserRenamedItem renameItem;
        private readonly List<FileBrowserQuickLink> allQuickLinks = new List<FileBrowserQuickLink>();
        private readonly List<FileSystemEntry> validFileEntries = new List<FileSystemEntry>();

        private readonly List<string> pathsFollowed = new List<string>();
        private int currentPathIndex = -1;
        private string m_currentPath;
        private PickMode pickMode;
        private OnSuccess onSuccess;
        private OnCancel onCancel;
        private Text submitButtonText;

        /// <summary>Setting it opens that folder: its entries are listed and it joins the back/forward history.</summary>
        public string CurrentPath
        {
            get => m_currentPath;
            set
            {
                // The path is neither trimmed nor checked to be an existing folder before it joins
                // the history and is opened, unlike SimpleFileBrowser, which ignores a path that
                // is not an existing folder.
                if (value != m_currentPath)
                {
                    pathsFollowed.RemoveRange(currentPathIndex + 1, pathsFollowed.Count - currentPathIndex - 1);
                    pathsFollowed.Add(value);
                    currentPathIndex++;
                }
                Open(value);
            }
        }

        /// <summary>
        /// This stub always returns true and reuses a dialog that is already open, unlike
        /// SimpleFileBrowser, which returns false while a dialog is open; it also has no
        /// multi-selection, initial filename or title parameters.
        /// </summary>
        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode = PickMode.Files,
            string initialPath = null, string loadButtonText = "Select")
        {
            FileBrowser browser = Instance;
            browser.onSuccess = onSuccess;
            browser.onCancel = onCancel;
            browser.pickMode = pickMode;
            browser.submitButtonText.text = loadButtonText;
            browser.filenameInputField.text = "";
            browser.gameObject.SetActive(true);
            IsOpen = true;
            browser.CurrentPath = initialPath ?? (Directory.Exists(browser.m_currentPath) ? browser.m_currentPath
                : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            return true;
        }

        public static void HideDialog(bool invokeCancelCallback = false)
        {
            if (m_instance == null || !IsOpen) return;
            IsOpen = false;
            m_instance.gameObject.SetActive(false);
            if (invokeCancelCallback) m_instance.onCancel?.Invoke();
        }

        public void OnItemSelected(FileBrowserItem item, bool isDoubleClick)
        {
            if (item is FileBrowserQuickLink link) CurrentPath = link.TargetPath;
        }

        private void Open(string path)
        {
            m_currentPath = path;
            pathInputField.text = path;
            RefreshFiles();
        }

        private void RefreshFiles()
        {
            validFileEntries.Clear();
            string search = searchInputField.text ?? "";
            try
            {
                IEnumerable<string> files = pickMode == PickMode.Files ? Directory.GetFiles(m_currentPath) : new string[0];
                foreach (string path in Directory.GetDirectories(m_currentPath).OrderBy(p => p).Concat(files.OrderBy(p => p)))
                {
                    var entry = new FileSystemEntry(path, Path.GetFileName(path), Directory.Exists(path));
                    bool hidden = entry.Name.StartsWith(".") || (File.GetAttributes(path) & FileAttributes.Hidden) != 0;
                    if ((showHiddenFilesToggle.isOn || !hidden) && entry.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
                        validFileEntries.Add(entry);
                }
            }
            catch (UnauthorizedAccessException) { accessRestrictedPanel.gameObject.SetActive(true); }
        }

        /// <summary>Picks the entry named in the filename field (or the open folder); a folder name opens it when picking files.</summary>
        private void Submit()
        {
            string name = filenameInputField.text;
            string path = string.IsNullOrEmpty(name) ? m_currentPath : Path.Combine(m_currentPath, name);
            if (pickMode == PickMode.Files ? !File.Exists(path) : !Directory.Exists(path))
            {
                if (Directory.Exists(path)) CurrentPath = path;
                return;
            }
            IsOpen = false;
            gameObject.SetActive(false);
            onSuccess?.Invoke(new[] { path });
        }

        private string SelectedPath()
        {
            string name = filenameInputField.text;
            string path = string.IsNullOrEmpty(name) ? null : Path.Combine(m_currentPath, name);
            return path != null && (File.Exists(path) || Directory.Exists(path)) ? path : null;
        }

        private void CreateFolder()
        {
            contextMenu.Hide();
            Directory.CreateDirectory(Path.Combine(m_currentPath, "New Folder"));
            RefreshFiles();
        }

        private void AskDelete()
        {
            contextMenu.Hide();
            if (SelectedPath() != null) fileOperationConfirmationPanel.gameObject.SetActive(true);
        }

        private void Delete()
        {
            fileOperationConfirmationPanel.gameObject.SetActive(false);
            string path = SelectedPath();
            if (path == null) return;
            if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
            filenameInputField.text = "";
            RefreshFiles();
        }

        private void StartRename()
        {
            contextMenu.Hide();
            if (SelectedPath() == null) return;
            renameItem.InputField.text = filenameInputField.text;
            renameItem.gameObject.SetActive(true);
            renameItem.InputField.ActivateInputField();
        }

        private void Rename(string newName)
        {
            if (!renameItem.gameObject.activeSelf) return;
            renameItem.gameObject.SetActive(false);
            string path = SelectedPath();
            if (path == null || string.IsNullOrEmpty(newName) || newName == filenameInputField.text) return;
            string target = Path.Combine(m_currentPath, newName);
            if (Directory.Exists(path)) Directory.Move(path, target); else File.Move(path, target);
            filenameInputField.text = newName;
            RefreshFiles();
        }

        /// <summary>The dialog is made once, the way the asset's prefab is, and kept across scenes.</summary>
        private static FileBrowser Instance
        {
            get
            {
                if (m_instance != null) return m_instance;
                var go = new GameObject("SimpleFileBrowserCanvas");
                DontDestroyOnLoad(go);
                m_instance = go.AddComponent<FileBrowser>();
                m_instance.Build();
                return m_instance;
            }
        }

        private void Build()
        {
            backButton = MakeButton("BackButton", transform, () => { if (currentPathIndex > 0) Open(pathsFollowed[--currentPathIndex]); });
            forwardButton = MakeButton("ForwardButton", transform,
                () => { if (currentPathIndex < pathsFollowed.Count - 1) Open(pathsFollowed[++currentPathIndex]); });
            upButton = MakeButton("UpButton", transform, () => { DirectoryInfo up = Directory.GetParent(m_currentPath); if (up != null) CurrentPath = up.FullName; });
            moreOptionsButton = MakeButton("MoreOptionsButton", transform, () => contextMenu.Show());
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            foreach (var (name, target) in new[] { ("Home", home), (Path.GetPathRoot(home), Path.GetPathRoot(home)) })
            {
                FileBrowserQuickLink link = Make<FileBrowserQuickLink>("QuickLink", transform);
                link.Name = name;
                link.TargetPath = target;
                allQuickLinks.Add(link);
            }
            pathInputField = Make<InputField>("PathInputField", transform);
            pathInputField.onEndEdit.AddListener(text => { if (Directory.Exists(text)) CurrentPath = text; });
            searchInputField = Make<InputField>("SearchInputField", transform);
            searchInputField.onValueChanged.AddListener(_ => RefreshFiles());
            filenameInputField = Make<InputField>("FilenameInputField", transform);
            filtersDropdown = Make<Dropdown>("FiltersDropdown", transform);
            // Filters stay fixed to this one option and RefreshFiles never applies them, unlike
            // SimpleFileBrowser, whose SetFilters can add extension filters.
            filtersDropdown.options.Add(new Dropdown.OptionData("All Files"));
            showHiddenFilesToggle = Make<Toggle>("ShowHiddenFilesToggle", transform);
            showHiddenFilesToggle.onValueChanged.AddListener(_ => RefreshFiles());
            submitButton = MakeButton("SubmitButton", transform, Submit);
            submitButtonText = Make<Text>("Text", submitButton.transform);
            cancelButton = MakeButton("CancelButton", transform, () => HideDialog(true), "Cancel");

            contextMenu = Make<FileBrowserContextMenu>("ContextMenu", transform);
            // No multiple selection is offered, so the asset's select-all rows stay hidden.
            contextMenu.selectAllButton = MakeButton("SelectAllButton", contextMenu.transform, contextMenu.Hide);
            contextMenu.deselectAllButton = MakeButton("DeselectAllButton", contextMenu.transform, contextMenu.Hide);
            contextMenu.selectAllButton.gameObject.SetActive(false);
            contextMenu.deselectAllButton.gameObject.SetActive(false);
            contextMenu.createFolderButton = MakeButton("CreateFolderButton", contextMenu.transform, CreateFolder);
            contextMenu.deleteButton = MakeButton("DeleteButton", contextMenu.transform, AskDelete);
            contextMenu.renameButton = MakeButton("RenameButton", contextMenu.transform, StartRename);
            fileOperationConfirmationPanel = Make<FileBrowserFileOperationConfirmationPanel>("FileOperationConfirmationPanel", transform);
            fileOperationConfirmationPanel.yesButton = MakeButton("YesButton", fileOperationConfirmationPanel.transform, Delete, "Yes");
            fileOperationConfirmationPanel.noButton = MakeButton("NoButton", fileOperationConfirmationPanel.transform,
                () => fileOperationConfirmationPanel.gameObject.SetActive(false), "No");
            accessRestrictedPanel = Make<FileBrowserAccessRestrictedPanel>("AccessRestrictedPanel", transform);
            accessRestrictedPanel.okButton = MakeButton("OkButton", accessRestrictedPanel.transform, () => accessRestrictedPanel.gameObject.SetActive(false), "OK");
            renameItem = Make<FileBrowserRenamedItem>("RenamedItem", transform);
            renameItem.InputField = Make<InputField>("InputField", renameItem.transform);
            renameItem.InputField.onEndEdit.AddListener(Rename);
            foreach (Component panel in new Component[] { contextMenu, fileOperationConfirmationPanel, accessRestrictedPanel, renameItem })
                panel.gameObject.SetActive(false);
        }

        private static T Make<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            return go.AddComponent<T>();
        }

        private static Button MakeButton(string name, Transform parent, UnityAction onClick, string label = null)
        {
            Button button = Make<Button>(name, parent);
            button.onClick.AddListener(onClick);
            if (label != null) Make<Text>("Text", button.transform).text = label;
            return button;
        }
    }
}
