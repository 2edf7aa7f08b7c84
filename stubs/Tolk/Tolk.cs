// Stand-in for the Tolk screen-reader bridge (DavyKager.Tolk): prints and keeps what is spoken.
using System;
using System.Collections.Generic;

namespace DavyKager
{
    public static class Tolk
    {
        public static readonly List<string> Spoken = new List<string>();

        public static void Load() { }

        public static bool Output(string str, bool interrupt = false)
        {
            Console.WriteLine("Speech: " + str);
            Spoken.Add(str);
            return true;
        }
    }
}
