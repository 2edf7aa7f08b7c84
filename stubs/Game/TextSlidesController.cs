// Stand-in for the game's TextSlidesController (a set of text slides shown one after another).
using UnityEngine;

public class TextSlidesController : MonoBehaviour
{
    public GameObject textslides_obj;
}
