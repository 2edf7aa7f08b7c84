// Stand-in for the game's CardContentSetter (fills the texts of one opened card).
using UnityEngine;
using UnityEngine.UI;

public class CardContentSetter : MonoBehaviour
{
    private Text text_title;
    private Text text_desc;
    private Text text_years;
}
