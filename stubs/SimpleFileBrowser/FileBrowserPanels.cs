// Stand-in for SimpleFileBrowser's panels: context menu, file-operation confirmation, access-restricted notice, rename field.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace SimpleFileBrowser
{
    public class FileBrowserContextMenu : MonoBehaviour
    {
        internal Button selectAllButton, deselectAllButton, createFolderButton, deleteButton, renameButton;

        public void Show() => gameObject.SetActive(true);
        public void Hide() => gameObject.SetActive(false);
    }

    public class FileBrowserFileOperationConfirmationPanel : MonoBehaviour
    {
        internal Button yesButton, noButton;

        // The panel's own keys: Enter answers yes, Escape no.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LateUpdate()
        {
            if (Input.GetKeyDown(KeyCode.Return)) yesButton.onClick.Invoke();
            else if (Input.GetKeyDown(KeyCode.Escape)) noButton.onClick.Invoke();
        }
    }

    public class FileBrowserAccessRestrictedPanel : MonoBehaviour
    {
        internal Button okButton;

        // The panel's own keys: Enter or Escape close it.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LateUpdate()
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape)) okButton.onClick.Invoke();
        }
    }

    public class FileBrowserRenamedItem : MonoBehaviour
    {
        public InputField InputField;
    }
}
