// Stand-in for Unity's serialization and Object.Instantiate (not the engine): which fields carry over, and the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly HashSet<Type> core = new HashSet<Type>
        {
            typeof(Object), typeof(GameObject), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject),
        };
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// Fields Unity saves, base types included: public or [SerializeField], not [NonSerialized], not static or readonly,
        /// of a type it can hold. Engine stand-in types keep all their fields but [NonSerialized] ones, as Unity's native parts keep their state.
        /// </summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
                var fields = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (core.Contains(t)) continue;
                    bool engineType = t.Assembly == engine;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsDefined(typeof(NonSerializedAttribute)) && (engineType || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Holds(f.FieldType))))
                            fields.Add(f);
                }
                return fieldCache[type] = fields.ToArray();
            }
        }

        /// <summary>Kinds Unity serializes: primitives, strings, enums, engine objects, [Serializable] classes and structs, engine structs, arrays and List of these.</summary>
        static bool Holds(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // The element check recurses, so jagged arrays such as int[][] and nested lists such
            // as List<int[]> pass here and their fields are copied. Unity does not serialize
            // nested containers, so in Unity those fields would not carry over to the clone.
            if (t.IsArray) return t.GetArrayRank() == 1 && Holds(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Holds(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return (t.IsValueType && t.Assembly == engine) || t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static bool HoldsEngineObjects(Type t)
        {
            if (t.IsArray) t = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
            return typeof(Object).IsAssignableFrom(t);
        }

        internal static T Instantiate<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component component ? component.gameObject : original as GameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (source is null)
            {
                var copy = (Object)New(original.GetType());
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    PlayerLoopRunner.Send(copy, "Awake");
                    PlayerLoopRunner.Send(copy, "OnEnable");
                }
                return (T)copy;
            }
            GameObject clone = Build(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component from) CopyFields(from, pair.Value, map, 0);
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            if (!(parent is null)) t.Link(parent);
            if (placed) t.SetPositionAndRotation(position, rotation);
            else if (parent is null) t.SetPositionAndRotation(source.transform.position, source.transform.rotation);
            PlayerLoopRunner.Refresh(clone);
            return (T)map[original];
        }

        /// <summary>The GameObject, its children and components, with no fields copied yet and no messages sent.</summary>
        static GameObject Build(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, hideFlags = source.hideFlags };
            go.SetActiveQuiet(source.activeSelf);
            go.isPlaceholder = source.isPlaceholder;
            map[source] = go;
            foreach (Component c in source.components)
            {
                Component made = go.Attach(c.GetType());
                map[c] = made;
                if (made is Behaviour b) b.enabledValue = ((Behaviour)c).enabledValue;
            }
            Transform from = source.transform, to = go.transform;
            to.localPositionValue = from.localPositionValue;
            to.localRotationValue = from.localRotationValue;
            to.localScaleValue = from.localScaleValue;
            foreach (Transform child in from.children) Build(child.gameObject, map).transform.Link(to);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map, depth));
        }

        /// <summary>
        /// References into the cloned tree point at the clone's parts. Lists, arrays, dictionaries, [Serializable] and engine
        /// classes are copied by value, as Unity does, so the clone shares no mutable state with the original.
        /// </summary>
        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                // A null field keeps null in the clone, including a field of a [Serializable]
                // class type. Unity's serializer does not keep null for custom classes and gives
                // such a field a new default instance.
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object counterpart) ? counterpart : o;
                case string _:
                case Delegate _:
                    return value;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Copy(array.GetValue(i), map, depth), i);
                    return newArray;
            }
            Type type = value.GetType();
            if (type.IsValueType) return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var newList = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) newList.Add(Copy(item, map, depth));
                return newList;
            }
            if (value is IDictionary dictionary && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var newDictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in dictionary) newDictionary[entry.Key] = Copy(entry.Value, map, depth);
                return newDictionary;
            }
            bool byValue = type.Assembly == engine || (type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System"));
            if (!byValue) return value;
            if (depth >= 10) return null;
            // Each reference to a by-value object gets its own copy here. Two fields that shared
            // one [Serializable] object in the original point at two separate objects in the
            // clone, as in Unity without [SerializeReference].
            object copy = New(type);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }

        static object New(Type type) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
    }
}
