// Stand-in for Unity's UnityEngine.Object (not the engine): ids, names, Unity's null rules, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int instanceId;
        string objectName = "";
        internal bool destroyed, dying;

        /// <summary>
        /// Reading or setting the name of a destroyed object works here, while Unity throws a
        /// MissingReferenceException for it.
        /// </summary>
        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId != 0 ? instanceId : instanceId = ++lastId;

        // A destroyed object compares equal to null and is false as a bool, as in Unity.
        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => GetInstanceID();
        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Instantiate(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Cloner.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Cloner.Instantiate(original, parent, true, position, rotation);

        /// <summary>Destroys at the end of the frame (or once t seconds of game time have passed).</summary>
        public static void Destroy(Object obj, float t = 0f) => PlayerLoopRunner.QueueDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => PlayerLoopRunner.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            // No scene is ever unloaded here, so every object outlives loads already; Unity's root check stays.
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null && go.transform.parent != null)
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in PlayerLoopRunner.SceneObjects())
                if (o is T t) return t;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Object o in PlayerLoopRunner.SceneObjects())
                if (o is T t) found.Add(t);
            return found.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (Object o in PlayerLoopRunner.SceneObjects())
                if (type.IsInstanceOfType(o)) found.Add(o);
            Array typed = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) typed.SetValue(found[i], i);
            return (Object[])typed;
        }
    }

    [Flags]
    public enum HideFlags
    {
        /// <summary>
        /// Unity's HideFlags has more members, such as HideInInspector and DontSave; only these two
        /// are declared here.
        /// </summary>
        None = 0,
        HideInHierarchy = 1,
    }
}
