// Stand-in for the game's SingleNoteController (one note in the level editor).
using UnityEngine;

public class SingleNoteController : MonoBehaviour
{
    public float val_change;
    public float val_startpos;
    public float val_length;
    public RectTransform rectTransform_parent;
    public RectTransform rectTransform_dottwo;
    public int my_index;
    public bool selected;
    public LevelEditorController editor_controller;

    private Vector2 initial_parent;
    private Vector2 initial_dottwo;

    private float xposPerBeat { get { return editor_controller != null && editor_controller.xpos_per_beat > 0f ? editor_controller.xpos_per_beat : 1f; } }

    public void storeInitialPositions()
    {
        initial_parent = rectTransform_parent.anchoredPosition;
        initial_dottwo = rectTransform_dottwo.anchoredPosition;
    }

    // Keeps the end point after the start.
    public void checkPointTwoVals()
    {
        Vector2 p = rectTransform_dottwo.anchoredPosition;
        if (p.x < 0f) rectTransform_dottwo.anchoredPosition = new Vector2(0f, p.y);
    }

    // Start and length in beats from the note's x positions; change is the end point's height.
    public void calculatePositionValues()
    {
        val_startpos = rectTransform_parent.anchoredPosition.x / xposPerBeat;
        val_length = rectTransform_dottwo.anchoredPosition.x / xposPerBeat;
        val_change = rectTransform_dottwo.anchoredPosition.y;
    }

    public void createUndo()
    {
        if (editor_controller == null) return;
        Vector2 parent = initial_parent, dottwo = initial_dottwo;
        editor_controller.addUndo(() =>
        {
            rectTransform_parent.anchoredPosition = parent;
            rectTransform_dottwo.anchoredPosition = dottwo;
            calculatePositionValues();
        });
    }

    // Selecting a note makes it the editor's selected note.
    public void selectNote(bool select, bool fromClick)
    {
        selected = select;
        if (select && editor_controller != null) editor_controller.currently_selected_note_index = my_index;
    }
}
