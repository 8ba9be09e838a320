// Stand-in for UnityEngine.GameObject: components, active state, tags, layers, scene membership and the Find calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData ownScene;
        bool activeSelfValue = true;
        string tagValue = "Untagged";
        int layerValue;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Array.Empty<Type>())
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            transform = rect ? new RectTransform() : new Transform();
            transform.Attach(this);
            this.components.Add(transform);
            ownScene = EngineLoop.SceneForNewObject;
            ownScene?.roots.Add(this);
            foreach (Type t in components)
            {
                if (t != typeof(RectTransform) && t != typeof(Transform))
                {
                    AddComponent(t);
                }
            }
        }

        public Transform transform { get; internal set; }

        public GameObject gameObject => this;

        public Scene scene => new Scene(transform.root.gameObject.ownScene);

        internal bool IsAsset => transform.root.gameObject.ownScene == null;

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy => IsAlive && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public string tag
        {
            get => tagValue;
            // Any string is accepted in this stub, unlike Unity, which throws when the tag is not
            // defined in the tag manager.
            set => tagValue = value;
        }

        public int layer
        {
            get => layerValue;
            // Any int is kept in this stub, unlike Unity, which logs an error for a layer outside
            // 0 to 31.
            set => layerValue = value;
        }

        public bool CompareTag(string tag) => tagValue == tag;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            EngineLoop.OnActiveChanged(this, wasActive);
        }

        internal void SetActiveSilently(bool value) => activeSelfValue = value;

        internal void MoveToScene(SceneData target)
        {
            SceneData current = ownScene;
            current?.roots.Remove(this);
            ownScene = target;
            if (transform.parent == null)
            {
                target?.roots.Add(this);
            }
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rect = new RectTransform();
                rect.CopyFrom(transform);
                rect.Attach(this);
                components[0] = rect;
                transform = rect;
                return rect;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.Attach(this);
            Serializer.InitFields(component);
            components.Add(component);
            EngineLoop.OnComponentAdded(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => c.IsAlive && type.IsInstanceOfType(c));

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(string type) => components.FirstOrDefault(c => c.IsAlive && c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public Component[] GetComponents(Type type) => components.Where(c => c.IsAlive && type.IsInstanceOfType(c)).ToArray();

        public T[] GetComponents<T>() => components.Where(c => c.IsAlive && c is T).Cast<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            Walk(this, includeInactive).SelectMany(g => g.components).FirstOrDefault(c => c.IsAlive && type.IsInstanceOfType(c));

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            Walk(this, includeInactive).SelectMany(g => g.components).Where(c => c.IsAlive && type.IsInstanceOfType(c)).ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Walk(this, includeInactive).SelectMany(g => g.components).Where(c => c.IsAlive && c is T).Cast<T>().ToArray();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Component c = t.gameObject.GetComponent(type);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    list.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Unlike Unity, this stub also delivers to components of an inactive object, and it stays
        /// silent when no component has the method, where Unity's default options log an error.
        /// </summary>
        public void SendMessage(string methodName, object value = null) => EngineLoop.Send(this, methodName, value);

        // Depth-first, the object first; inactive branches are skipped unless asked for.
        internal static IEnumerable<GameObject> Walk(GameObject root, bool includeInactive)
        {
            if (!includeInactive && !root.activeInHierarchy)
            {
                yield break;
            }
            yield return root;
            foreach (Transform child in root.transform.children.ToArray())
            {
                foreach (GameObject g in Walk(child.gameObject, includeInactive))
                {
                    yield return g;
                }
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.Trim('/').Split('/');
                foreach (GameObject root in EngineLoop.SceneRoots().Where(r => r.name == parts[0] && r.activeInHierarchy))
                {
                    Transform found = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1)
                    {
                        return root;
                    }
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
                return null;
            }
            return EngineLoop.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>
        /// An undefined tag just gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => EngineLoop.SceneObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineLoop.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }
}
