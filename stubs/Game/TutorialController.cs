// Stand-in for the game's TutorialController (tutorial slides with prev/next and a play button).
using UnityEngine;
using UnityEngine.UI;

public class TutorialController : MonoBehaviour
{
    public bool btn_play_shown;
    public GameObject btn_play;
    public Text tutorial_textfield;
    public Text tutorial_pagecounter;
    private int slidenum;
    private bool buttons_clickable = true;
    public bool tutorialended;

    public void prevSlide() { slidenum--; }
    public void nextSlide() { slidenum++; }
    public void endTutorial() { tutorialended = true; }
}
