using System;
using UnityEngine;

namespace TromboneChampAccessibility.Handlers
{
    // 最终关卡动画屏幕
    // 由 FinalLevelController 幻灯片驱动
    public class FinalLevelHandler
    {
        private bool _announced;
        private FinalLevelController _controller;
        private int _lastSlideIndex = -1;

        public void Update()
        {
            // The controller is looked up again on every frame until one exists, so this handler
            // stays idle until the final level scene has loaded.
            if (_controller == null)
            {
                _controller = UnityEngine.Object.FindObjectOfType<FinalLevelController>();
                if (_controller == null) return;
            }

            if (!_announced)
            {
                _announced = true;
                ScreenReader.SayQueued(Loc.Get("finallevel_opened"));
            }

            ReadActiveSlide();
        }

        // 动画中幻灯片依次激活，每个新激活的幻灯片读一次
        private void ReadActiveSlide()
        {
            try
            {
                if (_controller.allslides == null) return;
                int count = _controller.allslides.transform.childCount;
                for (int i = 0; i < count; i++)
                {
                    var child = _controller.allslides.transform.GetChild(i).gameObject;
                    if (!child.activeInHierarchy) continue;
                    // Only a slide after the last one read is spoken, and the loop stops at the
                    // first such slide, so each slide is read once even while two are active.
                    if (i <= _lastSlideIndex) continue;
                    _lastSlideIndex = i;
                    string txt = GameTextReader.GetVisibleNonButtonText(child);
                    if (!string.IsNullOrEmpty(txt))
                        ScreenReader.SayQueued(txt);
                    break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Clears the cached controller and slide index, so the next final level lookup and
        /// announcement start over.
        /// </summary>
        public void Reset()
        {
            _announced = false;
            _controller = null;
            _lastSlideIndex = -1;
        }
    }
}
