// Stand-in for the game's LEGUITab (a panel tab of the level editor).
using UnityEngine;

public class LEGUITab : MonoBehaviour
{
    public bool tab_activated;
}
