// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (lifecycle messages called by reflection).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal override bool IsDead => destroyed || ReferenceEquals(gameObject, null) || gameObject.destroyed;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => gameObject.components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t.children) Collect(child, includeInactive, list);
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.components.OfType<T>());
            return list.ToArray();
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; MonoBehaviour.Sync(gameObject); }
        }

        public bool isActiveAndEnabled => _enabled && !IsDead && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool awoken, started, live;

        internal static void Register(Component c) { if (c is MonoBehaviour mb) all.Add(mb); }

        /// <summary>Calls Awake/OnEnable/OnDisable for the behaviours under root whose active-and-enabled state changed.</summary>
        internal static void Sync(GameObject root)
        {
            if (root == null) return;
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb.IsDead) continue;
                if (!mb.awoken && mb.gameObject.activeInHierarchy) { mb.awoken = true; mb.Call("Awake"); }
                bool now = mb.isActiveAndEnabled;
                if (now != mb.live) { mb.live = now; mb.Call(now ? "OnEnable" : "OnDisable"); }
            }
            foreach (AudioSource a in root.GetComponentsInChildren<AudioSource>(true))
                if (!a.isActiveAndEnabled) a.Stop();
        }

        internal void Kill()
        {
            if (live) { live = false; Call("OnDisable"); }
            if (awoken) Call("OnDestroy");
            all.Remove(this);
        }

        /// <summary>Calls a parameterless method of this name, of any visibility, declared on this type or a base.</summary>
        internal void Call(string methodName)
        {
            MethodInfo m = FindMessage(GetType(), methodName, Type.EmptyTypes);
            if (m == null) return;
            // Like the engine, an exception in a message is logged and the frame goes on.
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static MethodInfo FindMessage(Type type, string name, Type[] args)
        {
            lock (messages)
            {
                if (messages.TryGetValue((type, name), out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                    found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                messages[(type, name)] = found;
                return found;
            }
        }
    }
}
