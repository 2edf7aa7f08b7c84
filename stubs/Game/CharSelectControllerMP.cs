// Stand-in for the game's CharSelectControllerMP (the multiplayer character select screen).
using System.Collections.Generic;
using UnityEngine;

public class CharSelectControllerMP : MonoBehaviour
{
    private int which_player_controlling;
    private bool navigating_away_from_scene;
    // Per slot (0 character, 1 vibe, 2 trombone, 3 sound set, 4 controls) the names of its values.
    private List<string>[] all_slot_names = { new List<string>(), new List<string>(), new List<string>(), new List<string>(), new List<string>() };
}
