// Stand-in for UnityEngine.EventSystems: UIBehaviour and the EventSystem that holds the selected object.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem _current;

        /// <summary>The last enabled EventSystem (null when none is live).</summary>
        public static EventSystem current { get => _current; set => _current = value; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (currentSelectedGameObject == selected) return;
            GameObject old = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (old != null) foreach (UI.Selectable s in old.GetComponents<UI.Selectable>()) s.OnDeselect();
        }

        protected virtual void OnEnable() { _current = this; }
        protected virtual void OnDisable() { if (_current == this) _current = null; }
    }
}
