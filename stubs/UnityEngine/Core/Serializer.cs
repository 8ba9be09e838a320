// Stand-in for what Unity's serializer does to a component's fields: which fields are serialized, the values it
// leaves in them (strings, lists and arrays never null, [Serializable] classes created) and Instantiate's copy of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static IEnumerable<FieldInfo> AllFields(Type type, Type stopAt)
        {
            for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    yield return f;
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType) &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializableType(f.FieldType);

        static bool IsSerializableType(Type t)
        {
            // Arrays and lists pass at any nesting and rank here, so int[][], int[,] and
            // List<List<int>> count as serialized. Unity serializes only one level of array or
            // List<T> of a supported element.
            if (t.IsArray)
            {
                return IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(t.GetGenericArguments()[0]);
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
                   (t.IsValueType && t.Assembly == engine) || IsPlainSerializable(t);
        }

        static bool IsPlainSerializable(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !typeof(Object).IsAssignableFrom(t) &&
            !t.IsGenericType && t.Assembly != typeof(object).Assembly;

        /// <summary>Leaves the serialized fields as Unity's serializer would on a new component.</summary>
        internal static void InitFields(object target, int depth = 0)
        {
            if (depth > 7)
            {
                return;
            }
            foreach (FieldInfo f in AllFields(target.GetType(), typeof(Component)).Where(IsSerialized))
            {
                if (f.GetValue(target) != null)
                {
                    continue;
                }
                Type t = f.FieldType;
                if (t == typeof(string))
                {
                    f.SetValue(target, "");
                }
                else if (t.IsArray)
                {
                    f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    f.SetValue(target, Activator.CreateInstance(t));
                }
                else if (IsPlainSerializable(t))
                {
                    object value = Create(t);
                    InitFields(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        static object Create(Type t) => t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        /// <summary>Copies a component's state into its clone, pointing references inside the copied hierarchy at the copies.</summary>
        internal static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == engine;
            foreach (FieldInfo f in AllFields(from.GetType(), typeof(Component)))
            {
                if (engineType ? !f.IsNotSerialized && !f.IsLiteral : IsSerialized(f))
                {
                    f.SetValue(to, CopyValue(f.GetValue(from), map, 0, engineType));
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth, bool engineType)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object copy) ? copy : o;
                case string _:
                    return value;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(CopyValue(array.GetValue(i), map, depth + 1, engineType), i);
                    }
                    return newArray;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(CopyValue(item, map, depth + 1, engineType));
                    }
                    return newList;
            }
            Type t = value.GetType();
            if (t.IsValueType || depth > 7 || !(IsPlainSerializable(t) || (engineType && t.IsDefined(typeof(SerializableAttribute), false))))
            {
                return value;
            }
            object clone = Create(t);
            foreach (FieldInfo f in AllFields(t, null))
            {
                if (engineType ? !f.IsNotSerialized && !f.IsLiteral : IsSerialized(f))
                {
                    f.SetValue(clone, CopyValue(f.GetValue(value), map, depth + 1, engineType));
                }
            }
            return clone;
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                // The copy of any other Object gets every instance field, serialized or not,
                // copied by reference, so the clone shares lists and class instances with the
                // original. Unity copies only serialized fields and duplicates their contents.
                foreach (FieldInfo f in Serializer.AllFields(original.GetType(), typeof(Object)))
                {
                    f.SetValue(copy, f.GetValue(original));
                }
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(source, map);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    Serializer.CopyComponent(from, (Component)pair.Value, map);
                    if (from is Behaviour b)
                    {
                        ((Behaviour)pair.Value).SetEnabledSilently(b.enabled);
                    }
                }
            }
            root.name = source.name + "(Clone)";
            Transform rt = root.transform;
            if (parent != null)
            {
                rt.SetParent(parent, false);
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent != null && worldSpace)
            {
                rt.position = source.transform.position;
                rt.rotation = source.transform.rotation;
            }
            if (!EngineLoop.Building)
            {
                EngineLoop.Activate(root);
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            go.tag = source.tag;
            go.layer = source.layer;
            go.SetActiveSilently(source.activeSelf);
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.CopyFrom(source.transform);
            if (source.transform is RectTransform srcRect)
            {
                var dst = (RectTransform)go.transform;
                dst.anchorMin = srcRect.anchorMin;
                dst.anchorMax = srcRect.anchorMax;
                dst.pivot = srcRect.pivot;
                dst.sizeDelta = srcRect.sizeDelta;
            }
            foreach (Component c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.components.Add(copy);
                EngineLoop.Register(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParentSilently(go.transform);
            }
            return go;
        }
    }
}
