// Stand-in for the game's GlobalVariables (static settings and results shared between scenes).
using System.Collections.Generic;

/// <summary>
/// Static values that stay set across scene loads; each multiplayer array has four slots.
/// </summary>
public static class GlobalVariables
{
    public static SavedCardCollection localsave = new SavedCardCollection();
    public static string sortmode = "default";
    public static bool turbomode;
    public static float practicemode = 1f;
    public static bool classroom_mode;

    public static int numplayers = 1;
    public static int[] chosen_characters_mp = new int[4];
    public static int[] chosen_vibe_mp = new int[4];
    public static int[] chosen_trombone_mp = new int[4];
    public static int[] chosen_soundset_mp = new int[4];
    public static int[] chosen_controls_mp = new int[4];

    public static List<float[]> gameplay_allnotescores = new List<float[]>();
    public static int gameplay_scoretotal;
    public static int[] gameplay_notescores = new int[5];
    public static int[] gameplay_scoretotals_multiplayer = new int[4];
}
