// Stand-in for SimpleFileBrowser's FileBrowserItem and FileBrowserQuickLink (the browser's clickable items).
using UnityEngine;

namespace SimpleFileBrowser
{
    public class FileBrowserItem : MonoBehaviour
    {
        public string Name { get; internal set; }
    }

    public class FileBrowserQuickLink : FileBrowserItem
    {
        public string TargetPath { get; internal set; }
    }
}
