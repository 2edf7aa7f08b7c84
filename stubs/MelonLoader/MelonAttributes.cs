// Stand-in for MelonLoader's assembly attributes MelonInfo and MelonGame.
using System;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
        public string DownloadLink { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        {
            SystemType = type; Name = name; Version = version; Author = author; DownloadLink = downloadLink;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MelonGameAttribute : Attribute
    {
        public string Developer { get; }
        public string Name { get; }

        public MelonGameAttribute(string developer = null, string name = null) { Developer = developer; Name = name; }
    }
}
