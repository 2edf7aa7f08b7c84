// Stand-in for MelonLoader's MelonLogger (the mod's log, written here to standard output).
namespace MelonLoader
{
    public static class MelonLogger
    {
        public static void Msg(string txt) => System.Console.WriteLine(txt);
    }
}
