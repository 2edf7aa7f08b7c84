// Stand-in for UnityEngine's Object (Unity's meaning of null for destroyed objects, Destroy, Find) and the Texture/Sprite asset types.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string _name;
        internal bool destroyed;

        internal virtual bool IsDead => destroyed;

        public virtual string name { get => _name; set => _name = value; }

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDead;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            return other is Object o && this == o;
        }

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Unity's Object.ToString gives the name followed by the full type name in parentheses,
        /// not just the name.
        /// </summary>
        public override string ToString() => name ?? GetType().Name;

        /// <summary>Destroys at once: the object (and, for a GameObject, its children and components) then compares equal to null.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            // Unity defers Destroy until after the current Update loop and refuses to destroy a
            // Transform, while here a Transform takes its whole GameObject with it.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform t) t.gameObject.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type) => Live(type).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Live(typeof(T)).Cast<T>().ToArray();

        /// <summary>Live objects of the type on active objects (Behaviours only when enabled), in creation order.</summary>
        private static IEnumerable<Object> Live(Type type)
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.IsDead || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.components.ToArray())
                {
                    if (c.IsDead || !type.IsInstanceOfType(c)) continue;
                    if (c is Behaviour b && !b.enabled) continue;
                    yield return c;
                }
            }
        }
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }
}
