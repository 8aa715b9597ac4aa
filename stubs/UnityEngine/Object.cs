// Stand-in for Unity (UnityEngine): the base of every engine object; == null once destroyed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Base of engine objects: name, instance id, Unity's null semantics, Instantiate and Destroy.
    /// </summary>
    public class Object
    {
        private static int nextId = 1;
        private readonly int instanceId = nextId++;
        private string objectName;
        internal bool destroyed;

        /// <summary>
        /// Reading the name of a destroyed object still returns the stored text in this stub. Unity
        /// throws MissingReferenceException.
        /// </summary>
        public virtual string name { get => objectName; set => objectName = value; }

        public int GetInstanceID() => instanceId;

        /// <summary>
        /// This uses the short type name, so a GameObject named Cube prints "Cube (GameObject)".
        /// Unity prints the full type name, "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => instanceId;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj)) Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.scene = Engine.DontDestroyScene;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Engine.Clone(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Engine.Clone(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Engine.Clone(original, parent, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
            => Engine.FindAll(typeof(T), includeInactive).OfType<T>().ToArray();

        public static Object FindObjectOfType(Type type) => Engine.FindAll(type, false).FirstOrDefault();

        public static Object[] FindObjectsOfType(Type type) => Engine.FindAll(type, false).ToArray();
    }

    /// <summary>
    /// Only three of Unity's flags are declared, and they keep Unity's values.
    /// </summary>
    public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52 }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public enum Space { World, Self }
}
