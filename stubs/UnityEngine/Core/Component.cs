// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the component side of GameObject, enabled state and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] GameObject owner;
        [NonSerialized] internal bool awoken, started, enabledCalled;

        internal void Attach(GameObject go) => owner = go;

        public GameObject gameObject => owner;

        public virtual Transform transform => owner.transform;

        public string tag
        {
            get => owner.tag;
            set => owner.tag = value;
        }

        public override string name
        {
            get => owner != null ? owner.name : base.name;
            set
            {
                if (owner != null)
                {
                    owner.name = value;
                }
            }
        }

        public bool CompareTag(string tag) => owner.CompareTag(tag);

        public Component GetComponent(Type type) => owner.GetComponent(type);

        public T GetComponent<T>() => owner.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);

        public Component[] GetComponents(Type type) => owner.GetComponents(type);

        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public void GetComponents<T>(List<T> results) => owner.GetComponents(results);

        public Component GetComponentInChildren(Type type, bool includeInactive = false) => owner.GetComponentInChildren(type, includeInactive);

        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => owner.GetComponentsInChildren(includeInactive, results);

        public void GetComponentsInChildren<T>(List<T> results) => owner.GetComponentsInChildren(results);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => owner.GetComponentsInChildren(type, includeInactive);

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => owner.GetComponentsInParent<T>(includeInactive);

        /// <summary>
        /// There is no SendMessageOptions overload here; Unity's overloads let the caller choose
        /// whether a missing receiver is an error.
        /// </summary>
        public void SendMessage(string methodName, object value = null) => owner.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                EngineLoop.OnEnabledChanged(this);
            }
        }

        internal void SetEnabledSilently(bool value) => enabledValue = value;

        public bool isActiveAndEnabled => enabledValue && gameObject != null && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Unity's Invoke, InvokeRepeating, CancelInvoke, StartCoroutine(string, object) and
    /// StopCoroutine(string) are absent from this stub. By name, only a parameterless method can be
    /// started as a coroutine.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return EngineLoop.Coroutines.Start(this, routine);
        }

        public Coroutine StartCoroutine(string methodName) =>
            StartCoroutine((IEnumerator)EngineLoop.FindMessage(GetType(), methodName, 0)?.Invoke(this, null));

        public void StopCoroutine(Coroutine routine) => EngineLoop.Coroutines.Stop(routine);

        public void StopCoroutine(IEnumerator routine) => EngineLoop.Coroutines.Stop(this, routine);

        public void StopAllCoroutines() => EngineLoop.Coroutines.StopAll(this);

        public static void print(object message) => Debug.Log(message);
    }
}
