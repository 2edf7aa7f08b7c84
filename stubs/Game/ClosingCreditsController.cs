// Stand-in for the game's ClosingCreditsController (closing text slides, "you did it" and the credits).
using UnityEngine;

public class ClosingCreditsController : MonoBehaviour
{
    public TextSlidesController tsc;
    public GameObject youdidit_text;
    public GameObject credits_obj;
}
