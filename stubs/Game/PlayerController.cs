// Stand-in for the game's PlayerController (one player's dot and trombone in the console port's gameplay).
using System.Runtime.CompilerServices;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public GameControllerSwitch scenevariables;
    public int player_index;
    public GameObject my_playerdot;
    public bool toot_button_pressed;
    public bool playing_note;
    public float trombone_volume_current;
    public AudioSource trombone_audiosource;

    // The player's own steering: mouse movement moves the dot within the play area.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void doMovementControl()
    {
        float mouse = Input.GetAxis("Mouse Y");
        if (my_playerdot == null || scenevariables == null || mouse == 0f) return;
        Vector3 pos = my_playerdot.transform.localPosition;
        float bound = scenevariables.vbounds + scenevariables.outerbuffer;
        pos.y = Mathf.Clamp(pos.y + mouse, -bound, bound);
        my_playerdot.transform.localPosition = pos;
    }
}
