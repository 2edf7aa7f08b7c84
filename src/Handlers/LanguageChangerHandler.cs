/*
 * Queues one language-changing message on the first Update after construction or Reset; later
 * calls stay silent until Reset clears the flag.
 */
using UnityEngine;

namespace TromboneChampAccessibility.Handlers
{
    public class LanguageChangerHandler
    {
        private bool _announced;

        public void Update()
        {
            if (!_announced)
            {
                // The flag is set before the calls below, so if they throw, the message is not
                // retried on later updates.
                _announced = true;
                Loc.RefreshLanguage();
                ScreenReader.SayQueued(Loc.Get("language_changing"));
            }
        }

        public void Reset()
        {
            _announced = false;
        }
    }
}
