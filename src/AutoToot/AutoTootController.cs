using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using TromboneChampAccessibility.Handlers;

namespace TromboneChampAccessibility.AutoToot
{
    /// <summary>
    /// AutoPlay: lives on the game's pointer object and plays the chart. Each frame it finds the
    /// note sounding at the current beat, puts the pointer on that note's pitch (easing over a
    /// slide as the game draws it) and toots; between notes it stops tooting.
    /// </summary>
    public class AutoTootController : MonoBehaviour
    {
        public bool isTooting;

        private GameController _gc;
        private FieldInfo _leveldataField;
        private bool _enabled;

        public void Init(GameController gc)
        {
            _gc = gc;
            _leveldataField = typeof(GameController).GetField("leveldata",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        public void Enable()
        {
            _enabled = true;
        }

        private void Update()
        {
            if (!_enabled || _gc == null || _gc.paused) return;
            var notes = _leveldataField?.GetValue(_gc) as List<float[]>;
            if (notes == null) return;

            // The beat is read the way GameplayHandler reads it for lyrics (note holder scroll).
            float beat = GameplayHandler.GetCurrentBeat(_gc);
            float[] note = null;
            foreach (var n in notes)
            {
                // Rows are [start beat, length, start y, pitch shift, end y].
                if (n != null && n.Length >= 3 && beat >= n[0] && beat < n[0] + n[1])
                {
                    note = n;
                    break;
                }
            }

            isTooting = note != null;
            if (note == null) return;

            float y = note[2];
            float pshift = note.Length > 3 ? note[3] : 0f;
            if (Mathf.Abs(pshift) > 0.001f)
            {
                float progress = Mathf.Clamp01((beat - note[0]) / note[1]);
                y += GameplayHandler.EaseInOutVal(progress, 0f, pshift, 1f);
            }

            var rt = transform as RectTransform;
            if (rt == null) return;
            Vector3 pos = rt.anchoredPosition3D;
            pos.y = y;
            rt.anchoredPosition3D = pos;
        }
    }
}
