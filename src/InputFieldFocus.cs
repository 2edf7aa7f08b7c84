using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// Ends text editing in an InputField the way leaving the field with the mouse would, but
    /// always keeping what was typed.
    /// </summary>
    public static class InputFieldFocus
    {
        /// <summary>
        /// Deactivates the field, which commits it: a focused field reports onEndEdit with its
        /// text, so the game's own handlers store it. A field that saw Escape reverts to its
        /// original text as it deactivates; the typed text is then put back and committed again.
        /// Last, the EventSystem selection is released so keys stop going to the field.
        /// </summary>
        public static void Finish(InputField field)
        {
            if (field == null) return;
            string value = field.text;
            field.DeactivateInputField();
            if (field.text != value)
            {
                field.text = value;
                field.onEndEdit.Invoke(value);
            }
            // Unity's own null test, so a destroyed EventSystem is skipped too.
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null) eventSystem.SetSelectedGameObject(null);
        }
    }
}
