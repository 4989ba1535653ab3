// Stand-in for UnityEngine.Events (UnityEvent, UnityAction): runtime listeners plus the persistent calls an inspector would save.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Keeps persistent calls as a target and a method name, finds the method by reflection on each
    /// Invoke, and then runs the runtime listeners, each over a copy of its list.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Persistent calls are serialized (Instantiate copies them, retargeted into the clone); runtime listeners are not.</summary>
    [Serializable]
    public abstract partial class UnityEventBase
    {
        [Serializable]
        class PersistentCall
        {
            public Object target;
            public string methodName;
            public bool hasArgument;
            public object argument;
        }

        List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Host (as the inspector): calls target.methodName() or, on a UnityEvent&lt;T0&gt;, target.methodName(arg0).</summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            AddCall(new PersistentCall { target = target, methodName = methodName });
        }

        /// <summary>Host (as the inspector): calls target.methodName(argument) with a fixed argument (Object arguments are retargeted too).</summary>
        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            AddCall(new PersistentCall { target = target, methodName = methodName, hasArgument = true, argument = argument });
        }

        void AddCall(PersistentCall call)
        {
            if (FindMethod(call, ParameterCount) == null && (ParameterCount == 0 || FindMethod(call, 0) == null))
                throw new MissingMethodException(call.target.GetType().Name, call.methodName);
            m_PersistentCalls.Add(call);
        }

        protected abstract int ParameterCount { get; }

        static MethodInfo FindMethod(PersistentCall call, int dynamicCount)
        {
            int count = call.hasArgument ? 1 : dynamicCount;
            for (Type t = call.target.GetType(); t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == call.methodName && m.GetParameters().Length == count
                        && (!call.hasArgument || call.argument == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(call.argument)))
                        return m;
            return null;
        }

        /// <summary>Persistent calls first, then runtime ones, as Unity's invocation list does.</summary>
        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall c in m_PersistentCalls.ToArray())
            {
                if (c.target == null) continue;
                // The method is looked up again on every call, by name and arity, falling back to
                // a parameterless one, whereas Unity stores the listener mode chosen in the
                // inspector.
                MethodInfo m = FindMethod(c, args.Length);
                object[] a = c.hasArgument ? new object[] { c.argument } : args;
                if (m == null) { m = FindMethod(c, 0); a = new object[0]; }
                try { m.Invoke(c.target, a); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> m_calls = new List<UnityAction>();

        protected override int ParameterCount { get { return 0; } }
        public void AddListener(UnityAction call) { m_calls.Add(call); }
        public void RemoveAllListeners() { m_calls.Clear(); }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (UnityAction c in m_calls.ToArray()) c();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();

        protected override int ParameterCount { get { return 1; } }
        public void AddListener(UnityAction<T0> call) { m_calls.Add(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> c in m_calls.ToArray()) c(arg0);
        }
    }
}
