// Stand-in for the game's SettingsKeyboardButtonSelector (one key of the keyboard bindings grid).
using UnityEngine;

public class SettingsKeyboardButtonSelector : MonoBehaviour
{
    public bool selected;

    public void toggleButton() { selected = !selected; }
}
