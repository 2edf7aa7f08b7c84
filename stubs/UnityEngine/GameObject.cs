// Stand-in for UnityEngine's GameObject (a named node of the scene holding components, with an active flag).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        private bool _active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Only the root object gets keepOnLoad, so a child of a DontDestroyOnLoad root reports the
        /// active scene here, while Unity gives a child its root's scene.
        /// </summary>
        public Scene scene => keepOnLoad ? new Scene("DontDestroyOnLoad", -1) : SceneManager.GetActiveScene();

        public bool activeSelf => _active;

        public bool activeInHierarchy => !IsDead && _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            _active = value;
            MonoBehaviour.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (!(transform is RectTransform)) ReplaceTransform(new RectTransform());
                return transform;
            }
            if (typeof(EventSystems.UIBehaviour).IsAssignableFrom(type) && !(transform is RectTransform))
                ReplaceTransform(new RectTransform());
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            MonoBehaviour.Register(c);
            MonoBehaviour.Sync(this);
            return c;
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t) { transform = t; components.Insert(0, t); }
            else components.Add(c);
        }

        private void ReplaceTransform(Transform t)
        {
            Transform old = transform;
            components.Remove(old);
            old.destroyed = true;
            Attach(t);
            t.localPosition = old.localPosition;
            t.localScale = old.localScale;
            Transform parent = old.parent;
            int index = parent != null ? old.GetSiblingIndex() : -1;
            if (parent != null) { parent.children[index] = t; t.parentT = parent; }
            foreach (Transform child in old.children) { child.parentT = t; t.children.Add(child); }
            old.children.Clear();
        }

        internal void RemoveComponent(Component c)
        {
            if (c is Transform) { DestroyTree(); return; }
            if (c is MonoBehaviour mb) mb.Kill();
            c.destroyed = true;
            components.Remove(c);
        }

        internal void DestroyTree()
        {
            if (IsDead) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray()) mb.Kill();
            transform.Detach();
            foreach (Component c in components) c.destroyed = true;
            destroyed = true;
            all.Remove(this);
        }

        public T GetComponent<T>() => transform.GetComponent<T>();
        public Component GetComponent(Type type) => transform.GetComponent(type);
        public T[] GetComponents<T>() => transform.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => transform.GetComponentInParent<T>(includeInactive);
    }
}
