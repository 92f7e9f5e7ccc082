// Stand-in for the Unity engine: the object model (Object, Instantiate, Destroy) of a headless engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        static int s_NextId;
        internal bool m_Destroyed;
        readonly int m_Id = ++s_NextId;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value; } }
        public int GetInstanceID() { return m_Id; }
        public override int GetHashCode() { return m_Id; }
        public override bool Equals(object o) { return o is Object ob ? this == ob : (o == null && m_Destroyed); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object o) { Destroy(o, 0f); }
        public static void Destroy(Object o, float t) { if (!IsNull(o)) EngineLoop.QueueDestroy(o, t); }
        public static void DestroyImmediate(Object o) { if (!IsNull(o)) EngineLoop.DestroyNow(o); }
        public static void DontDestroyOnLoad(Object o) { EngineLoop.MarkPersistent(o); }

        // The engine tears an object down here; assets only drop their data.
        internal virtual void OnDestroyInternal() { m_Destroyed = true; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate(original, null, false); }

        public static Object Instantiate(Object original, Transform parent, bool worldStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // Only public and [SerializeField] fields are copied, so private state such as a
                // Material's texture table or a Texture2D's size and pixels stays empty in the
                // copy, while Unity copies the whole asset.
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(srcGo, map);
            clone.name = srcGo.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component)
                    CopyFields(kv.Key, kv.Value, map);
            // Without a parent, a child object's local values become the clone's world values;
            // Unity puts the clone at the original's world position and rotation.
            clone.transform.localPosition = srcGo.transform.localPosition;
            clone.transform.localRotation = srcGo.transform.localRotation;
            clone.transform.localScale = srcGo.transform.localScale;
            if (parent != null) clone.transform.SetParent(parent, worldStays);
            EngineLoop.EnterScene(clone);
            return original is GameObject ? clone : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, true);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(nc);
                map[c] = nc;
            }
            foreach (Transform child in src.transform)
            {
                var cgo = CloneTree(child.gameObject, map);
                cgo.transform.SetParentRaw(go.transform);
                cgo.transform.localPosition = child.localPosition;
                cgo.transform.localRotation = child.localRotation;
                cgo.transform.localScale = child.localScale;
            }
            return go;
        }

        // The fields the engine serializes: public ones, and others marked [SerializeField].
        internal static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) yield return f;
                }
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            if (from is Behaviour b) ((Behaviour)to).m_Enabled = b.m_Enabled;
        }

        internal static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o)
                return map != null && map.TryGetValue(o, out var m) ? m : o;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map), i);
                return na;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in list) nl.Add(CopyValue(e, map));
                return nl;
            }
            if (v.GetType().IsSerializable && !v.GetType().FullName.StartsWith("System."))
            {
                object nv = Activator.CreateInstance(v.GetType(), true);
                CopyFields(v, nv, map);
                return nv;
            }
            // Any other reference, such as a Dictionary or a class without [Serializable], ends up
            // shared by original and copy; Unity does not serialize such fields, so its copy keeps
            // what the constructor sets.
            return v;
        }
    }
}
