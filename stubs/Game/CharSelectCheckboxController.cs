// Stand-in for the game's CharSelectCheckboxController (a vibe or extras checkbox).
using UnityEngine;

public class CharSelectCheckboxController : MonoBehaviour
{
    public bool is_selected;
    public GameObject text_obj;
}
