// Stand-in for the game's CardOpeningScript (one card of an opened pack, flipped to show its front).
using UnityEngine;

public class CardOpeningScript : MonoBehaviour
{
    public GameObject my_card_front;
    public GameObject my_card_back;
    public bool ready_for_interaction;

    public void flipCard()
    {
        if (my_card_back != null) my_card_back.SetActive(false);
        if (my_card_front != null) my_card_front.SetActive(true);
    }
}
