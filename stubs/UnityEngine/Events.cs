// Stand-in for UnityEngine.Events: UnityAction, UnityEvent and persistent (serialized) listeners kept by target and method name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    internal class ArgumentCache
    {
        private Object m_ObjectArgument;
        private int m_IntArgument;
        private float m_FloatArgument;
        private string m_StringArgument;
        private bool m_BoolArgument;
        internal object value;

        internal ArgumentCache(object argument)
        {
            value = argument;
            if (argument is Object o) m_ObjectArgument = o;
            if (argument is int i) m_IntArgument = i;
            if (argument is float f) m_FloatArgument = f;
            if (argument is string s) m_StringArgument = s;
            if (argument is bool b) m_BoolArgument = b;
        }
    }

    [Serializable]
    internal class PersistentCall
    {
        internal Object m_Target;
        internal string m_MethodName;
        internal ArgumentCache m_Arguments;
        internal bool hasArgument;
    }

    [Serializable]
    internal class PersistentCallGroup
    {
        private List<PersistentCall> m_Calls = new List<PersistentCall>();
        internal List<PersistentCall> Calls => m_Calls;
    }

    public abstract class UnityEventBase
    {
        private PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();
        private protected readonly List<Delegate> listeners = new List<Delegate>();

        public int GetPersistentEventCount() => m_PersistentCalls.Calls.Count;
        public Object GetPersistentTarget(int index) => m_PersistentCalls.Calls[index].m_Target;
        public string GetPersistentMethodName(int index) => m_PersistentCalls.Calls[index].m_MethodName;

        /// <summary>Host side (what the engine's editor serializes): a listener kept by target and method name,
        /// whose method (any visibility) is called by reflection on Invoke.</summary>
        public void AddPersistentListener(Object target, string methodName) => AddPersistent(target, methodName, null, false);
        /// <summary>
        /// Unity has no AddPersistentListener on UnityEventBase; there, persistent listeners are
        /// added through UnityEventTools in the UnityEditor namespace.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName, int argument) => AddPersistent(target, methodName, argument, true);
        public void AddPersistentListener(Object target, string methodName, float argument) => AddPersistent(target, methodName, argument, true);
        public void AddPersistentListener(Object target, string methodName, string argument) => AddPersistent(target, methodName, argument, true);
        public void AddPersistentListener(Object target, string methodName, bool argument) => AddPersistent(target, methodName, argument, true);

        private void AddPersistent(Object target, string methodName, object argument, bool hasArgument)
            => m_PersistentCalls.Calls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_Arguments = new ArgumentCache(argument), hasArgument = hasArgument });

        /// <summary>Removes the runtime listeners; persistent ones stay, as in the engine.</summary>
        public void RemoveAllListeners() => listeners.Clear();

        private protected void InvokeAll(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.Calls.ToArray())
            {
                if (call.m_Target == null) continue;
                object[] callArgs = call.hasArgument ? new[] { call.m_Arguments.value } : args;
                MethodInfo m = null;
                for (Type t = call.m_Target.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == call.m_MethodName && x.GetParameters().Length == callArgs.Length)
                        ?? t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == call.m_MethodName && x.GetParameters().Length == 0);
                if (m == null) continue;
                Call(() => m.Invoke(m.IsStatic ? null : call.m_Target, m.GetParameters().Length == 0 ? null : callArgs));
            }
            foreach (Delegate d in listeners.ToArray()) Call(() => d.DynamicInvoke(args));
        }

        private static void Call(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() => InvokeAll(new object[0]);
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => listeners.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 });
    }
}
