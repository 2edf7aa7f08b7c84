// Stand-in for SimpleFileBrowser's FileSystemEntry (one file or folder listed by the browser).
namespace SimpleFileBrowser
{
    public struct FileSystemEntry
    {
        public readonly string Path;
        public readonly string Name;
        public readonly bool IsDirectory;

        public FileSystemEntry(string path, string name, bool isDirectory) { Path = path; Name = name; IsDirectory = isDirectory; }
    }
}
