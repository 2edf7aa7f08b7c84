// Stand-in for the game's dialogue box of the card-collection demon (CardSceneController.ddiag).
using UnityEngine;
using UnityEngine.UI;

public class DemonDialogue : MonoBehaviour
{
    public Text txtbox, btntext1, btntext2;
    public GameObject btn1obj, btn2obj;
    // The last button clicked (1 or 2), 0 for none.
    public int clickedbtn;

    public void clickbtn1() { clickedbtn = 1; }
    public void clickbtn2() { clickedbtn = 2; }
}
