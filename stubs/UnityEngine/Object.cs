// Stand-in for Unity: UnityEngine.Object, the base of everything the engine owns. A destroyed object
// compares equal to null, as in Unity.
using System;
using System.Linq;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, DontSave = 52 }
    public enum FindObjectsSortMode { None }

    public class Object
    {
        static int nextId;
        readonly int id = --nextId;
        internal bool destroyed;
        string objName = "";
        /// <summary>
        /// The stored name stays readable after destruction here, whereas in Unity reading a
        /// destroyed object's name throws MissingReferenceException.
        /// </summary>
        public virtual string name { get => objName; set => objName = value; }
        public HideFlags hideFlags { get; set; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object o) => o is Object b ? this == b : o == null && destroyed;
        public override int GetHashCode() => id;

        static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if (!Alive(a) || !Alive(b)) return !Alive(a) && !Alive(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj, float t = 0f) { if (Alive(obj)) Engine.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (Alive(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target) => Engine.KeepOnLoad(target);

        public static T FindFirstObjectByType<T>() where T : Object => Engine.Find(typeof(T)).OfType<T>().FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Engine.Find(typeof(T)).OfType<T>().ToArray();
    }
}
