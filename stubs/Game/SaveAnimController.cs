// Stand-in for the game's save-warning animation object held by BrandingController.saveanim.
using UnityEngine;

public class SaveAnimController : MonoBehaviour
{
    public CanvasGroup savecanvas;
    public GameObject savetext;
}
