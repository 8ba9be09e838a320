// Stand-in for UnityEngine.Events: UnityEvent with the persistent listeners a scene wires (copied and re-pointed by
// Instantiate) and the runtime listeners AddListener adds; plus UnityEditor.Events.UnityEventTools to wire them in code.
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
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] internal List<Delegate> runtimeCalls = new List<Delegate>();

        public void RemoveAllListeners() => runtimeCalls.Clear();

        protected void InvokeAll(object[] args)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (call.target == null)
                {
                    continue;
                }
                // Only the method name is recorded, so this takes the first public instance method
                // with that name whose parameter count matches the arguments, and otherwise a
                // parameterless one. Unity's persistent calls also store the argument types and
                // call that exact method, so with overloaded listeners the two can call different
                // methods.
                MethodInfo method = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == call.methodName && m.GetParameters().Length == args.Length)
                    ?? call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, Type.EmptyTypes);
                method?.Invoke(call.target, method.GetParameters().Length == 0 ? null : args);
            }
            foreach (Delegate d in runtimeCalls.ToArray())
            {
                d.DynamicInvoke(args);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtimeCalls.Add(call);

        public void Invoke() => InvokeAll(Array.Empty<object>());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => runtimeCalls.Add(call);

        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }
}

namespace UnityEditor.Events
{
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>Wires a persistent listener in code, as the inspector does in a scene or prefab.</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => Add(unityEvent, call);

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => Add(unityEvent, call);

        static void Add(UnityEventBase unityEvent, Delegate call) =>
            unityEvent.persistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });
    }
}
