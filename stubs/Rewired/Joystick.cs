// Stand-in for Rewired's controllers (Controller, ControllerWithAxes, Joystick): hold the axis and button values the host sets.
using UnityEngine;

namespace Rewired
{
    public abstract class Controller
    {
        public string name { get; }
        protected Controller(string name) { this.name = name; }
    }

    public abstract class ControllerWithAxes : Controller
    {
        const int Count = 32;
        readonly float[] _axes = new float[Count];
        readonly bool[] _now = new bool[Count], _before = new bool[Count];
        readonly int[] _changedFrame = new int[Count];

        protected ControllerWithAxes(string name) : base(name) { }

        public float GetAxisById(int axisId) => _axes[axisId];
        // A button change made between frames shows from the next frame on; its down/up edge lasts that one frame.
        public bool GetButtonById(int buttonId) => Time.frameCount >= _changedFrame[buttonId] ? _now[buttonId] : _before[buttonId];
        public bool GetButtonDownById(int buttonId) => Edge(buttonId) && _now[buttonId];
        public bool GetButtonUpById(int buttonId) => Edge(buttonId) && !_now[buttonId];
        bool Edge(int id) => Time.frameCount == _changedFrame[id] && _now[id] != _before[id];

        /// <summary>Host side: moves an axis (-1..1).</summary>
        public void SetAxis(int index, float value) => _axes[index] = value;

        /// <summary>Host side: presses or releases a button.</summary>
        public void SetButton(int index, bool down)
        {
            _before[index] = GetButtonById(index);
            _now[index] = down;
            _changedFrame[index] = Time.frameCount + 1;
        }
    }

    public sealed class Joystick : ControllerWithAxes
    {
        public Joystick(string name) : base(name) { }
    }
}
