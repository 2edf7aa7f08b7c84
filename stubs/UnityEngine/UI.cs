// Stand-in for UnityEngine.UI: Text, Image and the Selectable controls that hold values and invoke their events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour { }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        /// <summary>Makes this the EventSystem's selected object (nothing happens without a live EventSystem).</summary>
        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);

        internal virtual void OnDeselect() { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        /// <summary>
        /// Nothing here handles pointer clicks or submit, so onClick runs only when it is invoked
        /// directly.
        /// </summary>
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        private bool _isOn;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        private float _min, _max = 1f, _value;
        private bool _whole;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get => _min; set { _min = value; Set(_value, true); } }
        public float maxValue { get => _max; set { _max = value; Set(_value, true); } }
        public bool wholeNumbers { get => _whole; set { _whole = value; Set(_value, true); } }
        public float value { get => _value; set => Set(value, true); }

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, _min, _max);
            if (_whole) v = Mathf.Round(v);
            if (v == _value) return;
            _value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int> { }
        private int _value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value { get => _value; set => Set(value, true); }

        private void Set(int input, bool notify)
        {
            int v = Mathf.Clamp(input, 0, Math.Max(0, options.Count - 1));
            if (v == _value) return;
            _value = v;
            if (notify) onValueChanged.Invoke(v);
        }

    }

    public class InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        private string _text = "";
        private int _caret;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public LineType lineType { get; set; }
        public bool isFocused { get; private set; }

        public string text
        {
            get => _text;
            set
            {
                string v = value ?? "";
                if (v == _text) return;
                _text = v;
                _caret = Math.Min(_caret, v.Length);
                onValueChanged.Invoke(v);
            }
        }

        public int caretPosition { get => _caret; set => _caret = Mathf.Clamp(value, 0, _text.Length); }

        /// <summary>Starts editing: the field is focused and the caret goes to the end.</summary>
        public void ActivateInputField()
        {
            if (!interactable) return;
            // Focus is set at once here, while Unity's ActivateInputField only marks the field and
            // focuses it at its next update.
            isFocused = true;
            _caret = _text.Length;
        }

        /// <summary>Ends editing: the field loses focus and onEndEdit is invoked with the text.</summary>
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(_text);
        }

        internal override void OnDeselect() => DeactivateInputField();

        protected virtual void OnDisable() => isFocused = false;
    }
}
