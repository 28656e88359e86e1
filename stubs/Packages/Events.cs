// Stand-in of UnityEngine.Events: UnityEvent with runtime listeners and persistent (target, method[, argument]) listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public UnityEngine.Object target;
        public string methodName;
        public int mode; // 0 none or the event's own argument, 1 Object, 2 string, 3 int, 4 float, 5 bool
        public UnityEngine.Object objectArgument;
        public string stringArgument;
        public int intArgument;
        public float floatArgument;
        public bool boolArgument;

        object Argument => mode switch
        {
            1 => objectArgument, 2 => stringArgument, 3 => intArgument, 4 => floatArgument, 5 => boolArgument, _ => null
        };

        public void Invoke(object[] eventArgs)
        {
            if (target == null) return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var methods = new List<MethodInfo>();
            for (var t = target.GetType(); t != null; t = t.BaseType)
                methods.AddRange(t.GetMethods(flags | BindingFlags.DeclaredOnly).Where(m => m.Name == methodName));
            object[] args = mode == 0 ? eventArgs : new[] { Argument };
            var method = methods.FirstOrDefault(m => Fits(m, args));
            // Mode 0 here also covers Unity's separate Void mode: if no overload takes the event's
            // own arguments, a parameterless one is called instead.
            if (method == null && mode == 0) method = methods.FirstOrDefault(m => Fits(m, args = Array.Empty<object>()));
            if (method == null)
                throw new MissingMethodException(target.GetType().Name, methodName);
            method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        static bool Fits(MethodInfo m, object[] args)
        {
            var ps = m.GetParameters();
            if (ps.Length != args.Length) return false;
            for (var i = 0; i < ps.Length; i++)
                if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i]))
                    return false;
            return true;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] List<Delegate> _calls;
        protected List<Delegate> Calls => _calls ??= new List<Delegate>();

        /// <summary>
        /// Unity's UnityEventBase has no such public member; there, persistent listeners come from
        /// serialized data or from the editor-only UnityEventTools.
        /// </summary>
        public void AddPersistentListener(UnityEngine.Object target, string method, object argument = null)
        {
            var call = new PersistentCall { target = target, methodName = method };
            switch (argument)
            {
                case null: break;
                case UnityEngine.Object o: call.mode = 1; call.objectArgument = o; break;
                case string s: call.mode = 2; call.stringArgument = s; break;
                case int i: call.mode = 3; call.intArgument = i; break;
                case float f: call.mode = 4; call.floatArgument = f; break;
                case bool b: call.mode = 5; call.boolArgument = b; break;
                default: throw new ArgumentException("unsupported argument type " + argument.GetType());
            }
            (persistentCalls ??= new List<PersistentCall>()).Add(call);
        }

        public int GetPersistentEventCount() => persistentCalls?.Count ?? 0;
        public void RemoveAllListeners() => Calls.Clear();

        protected void InvokePersistent(params object[] args)
        {
            if (persistentCalls == null) return;
            foreach (var call in persistentCalls.ToArray()) call.Invoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Calls.Add(call);
        public void RemoveListener(UnityAction call) => Calls.Remove(call);

        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction call in Calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => Calls.Remove(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> call in Calls.ToArray()) call(arg0);
        }
    }
}
