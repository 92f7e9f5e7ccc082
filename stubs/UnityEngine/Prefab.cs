// Stand-in for the Unity engine: prefabs as JSON text (the format is described in README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Prefab
    {
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        public static GameObject Build(string json)
        {
            using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                var pending = new List<KeyValuePair<Component, JsonElement>>();
                var root = BuildObject(doc.RootElement, null, pending);
                foreach (var p in pending) SetMembers(p.Key, p.Value, root);
                return root;
            }
        }

        static GameObject BuildObject(JsonElement e, Transform parent, List<KeyValuePair<Component, JsonElement>> pending)
        {
            var go = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : "GameObject", true);
            if (e.TryGetProperty("active", out var a)) go.m_ActiveSelf = a.GetBoolean();
            if (e.TryGetProperty("layer", out var l)) go.layer = l.GetInt32();
            if (e.TryGetProperty("tag", out var tg)) go.tag = tg.GetString();
            if (parent != null) go.transform.SetParentRaw(parent);
            if (e.TryGetProperty("position", out var p)) go.transform.localPosition = (Vector3)Convert(p, typeof(Vector3), null);
            if (e.TryGetProperty("rotation", out var r)) go.transform.localRotation = Quaternion.Euler((Vector3)Convert(r, typeof(Vector3), null));
            if (e.TryGetProperty("scale", out var s)) go.transform.localScale = (Vector3)Convert(s, typeof(Vector3), null);
            if (e.TryGetProperty("components", out var comps))
                foreach (var c in comps.EnumerateArray())
                {
                    var t = FindType(c.GetProperty("type").GetString());
                    var comp = (Component)Activator.CreateInstance(t, true);
                    go.AttachComponent(comp);
                    pending.Add(new KeyValuePair<Component, JsonElement>(comp, c));
                }
            if (e.TryGetProperty("children", out var children))
                foreach (var c in children.EnumerateArray()) BuildObject(c, go.transform, pending);
            return go;
        }

        internal static Type FindType(string name)
        {
            if (s_Types.TryGetValue(name, out var t)) return t;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = asm.GetType(name);
                if (t != null) break;
            }
            if (t == null)
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (var ct in asm.GetTypes())
                        if (ct.Name == name && typeof(Component).IsAssignableFrom(ct)) { t = ct; break; }
                    if (t != null) break;
                }
            if (t == null) throw new TypeLoadException("prefab: unknown component type " + name);
            return s_Types[name] = t;
        }

        static void SetMembers(object target, JsonElement e, GameObject root)
        {
            foreach (var prop in e.EnumerateObject())
            {
                if (prop.Name == "type") continue;
                var type = target.GetType();
                var f = type.GetField(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                for (var bt = type.BaseType; f == null && bt != null; bt = bt.BaseType)
                    f = bt.GetField(prop.Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, Convert(prop.Value, f.FieldType, root));
                    continue;
                }
                var pi = type.GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (pi == null || !pi.CanWrite) throw new MissingMemberException(type.Name, prop.Name);
                pi.SetValue(target, Convert(prop.Value, pi.PropertyType, root));
            }
        }

        static GameObject Resolve(GameObject root, string path)
        {
            if (string.IsNullOrEmpty(path) || path == ".") return root;
            var t = root.transform.Find(path);
            if (t == null) throw new ArgumentException("prefab: no object at path " + path);
            return t.gameObject;
        }

        static object Convert(JsonElement v, Type t, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (t == typeof(string)) return v.GetString();
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt32());
            if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), t);
            if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Color) || t == typeof(Rect) || t == typeof(Quaternion))
            {
                var f = new float[4];
                int i = 0;
                foreach (var x in v.EnumerateArray()) f[i++] = x.GetSingle();
                if (t == typeof(Vector2)) return new Vector2(f[0], f[1]);
                if (t == typeof(Vector3)) return new Vector3(f[0], f[1], f[2]);
                if (t == typeof(Vector4)) return new Vector4(f[0], f[1], f[2], f[3]);
                if (t == typeof(Rect)) return new Rect(f[0], f[1], f[2], f[3]);
                if (t == typeof(Quaternion)) return Quaternion.Euler(f[0], f[1], f[2]);
                return new Color(f[0], f[1], f[2], i > 3 ? f[3] : 1f);
            }
            if (t == typeof(GameObject)) return Resolve(root, v.GetString());
            if (typeof(Component).IsAssignableFrom(t))
            {
                string s = v.GetString();
                int colon = s.IndexOf(':');
                var go = Resolve(root, colon < 0 ? s : s.Substring(0, colon));
                return go.GetComponent(colon < 0 ? t : FindType(s.Substring(colon + 1)));
            }
            if (typeof(Object).IsAssignableFrom(t) && v.ValueKind == JsonValueKind.String) return Resources.Load(v.GetString(), t);
            if (typeof(UnityEventBase).IsAssignableFrom(t))
            {
                var ev = (UnityEventBase)Activator.CreateInstance(t);
                foreach (var call in v.EnumerateArray())
                {
                    // "path:Component.method"
                    string s = call.GetString();
                    int colon = s.IndexOf(':'), dot = s.LastIndexOf('.');
                    var go = Resolve(root, s.Substring(0, colon));
                    ev.m_PersistentCalls.Add(new PersistentCall { target = go.GetComponent(FindType(s.Substring(colon + 1, dot - colon - 1))), method = s.Substring(dot + 1) });
                }
                return ev;
            }
            if (t.IsArray)
            {
                var list = new List<object>();
                foreach (var x in v.EnumerateArray()) list.Add(Convert(x, t.GetElementType(), root));
                var arr = Array.CreateInstance(t.GetElementType(), list.Count);
                for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
                return arr;
            }
            if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in v.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0], root));
                return list;
            }
            var o = Activator.CreateInstance(t, true);
            SetMembers(o, v, root);
            return o;
        }
    }
}
