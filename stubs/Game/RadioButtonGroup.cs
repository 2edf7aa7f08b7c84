// Stand-in for the game's RadioButtonGroup (a row of mutually exclusive option buttons).
using UnityEngine;

public class RadioButtonGroup : MonoBehaviour
{
    public GameObject[] buttons;
    public int current_value;

    public void checkButton(int index) { current_value = index; }
}
