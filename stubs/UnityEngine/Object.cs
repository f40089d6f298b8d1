// Stand-in for the Unity engine: Object, with Instantiate as a deep copy of a hierarchy and
// destroyed objects comparing equal to null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId = 1;
        int id = nextId++;
        internal bool destroyed;
        string objectName;
        public string name { get => this is Component c && c.gameObject != null ? c.gameObject.name : objectName; set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else objectName = value; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override bool Equals(object o) => o is Object ob ? this == ob : o == null && destroyed;
        public override int GetHashCode() => id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        /// <summary>
        /// The allowAssets argument is ignored here, whereas Unity refuses to destroy an asset
        /// unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowAssets) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type t) => FindObjectsOfType(t).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type t)
        {
            var list = new List<Object>();
            foreach (GameObject go in Engine.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (t.IsInstanceOfType(go)) list.Add(go);
                foreach (Component c in go.components)
                    if (t.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
            }
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, Vector3.zero, Quaternion.identity, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, Vector3.zero, Quaternion.identity, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, false, Vector3.zero, Quaternion.identity, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation, false);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation, false);

        static Object Clone(Object original, Transform parent, bool place, Vector3 pos, Quaternion rot, bool worldStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // An object outside the scene is copied shallowly, so reference fields such as
                // lists stay shared with the source, whereas Unity's Instantiate gives the copy
                // its own serialized data.
                Object copy = original.MemberwiseCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CopyTree(srcGo, map);
            clone.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Value is Component c && !(c is Transform)) RemapFields(c, pair.Key, map);
            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, worldStays);
            if (place) { t.position = pos; t.rotation = rot; }
            else if (parent != null && !worldStays) { t.localPosition = srcGo.transform.localPosition; t.localRotation = srcGo.transform.localRotation; }
            else { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
            Engine.Register(clone);
            clone.AwakeTree();
            return original is Component ? (Object)map[original] : clone;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false);
            map[src] = go;
            go.activeSelf = src.activeSelf;
            go.tag = src.tag; go.layer = src.layer;
            foreach (Component c in src.components)
            {
                if (c is Transform st)
                {
                    if (st is RectTransform srt) { go.AddComponent(typeof(RectTransform)); ((RectTransform)go.transform).CopyRect(srt); }
                    map[st] = go.transform;
                    go.transform.localPosition = st.localPosition; go.transform.localRotation = st.localRotation; go.transform.localScale = st.localScale;
                    continue;
                }
                // Every field is copied, including private non-serialized ones, whereas Unity's
                // Instantiate copies only serialized fields and leaves the rest at their initial
                // values.
                var copy = (Component)c.MemberwiseCopy();
                copy.gameObject = go;
                copy.ResetState();
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CopyTree(child.gameObject, map);
                cc.transform.SetParentRaw(go.transform);
            }
            return go;
        }

        static void RemapFields(Component copy, object source, Dictionary<object, object> map)
        {
            for (Type t = copy.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(copy);
                    if (v == null) continue;
                    if (v is Object o) { if (map.TryGetValue(o, out object m)) f.SetValue(copy, m); }
                    else if (v.GetType().IsClass && v.GetType().IsSerializable && !(v is string) && !(v is Array) && !(v is IList) && !(v is Delegate)
                             && v.GetType().GetConstructor(Type.EmptyTypes) != null && !(v.GetType().Namespace ?? "").StartsWith("System"))
                        f.SetValue(copy, DeepCopy(v));
                    else if (v is Array arr && !f.FieldType.GetElementType().IsPrimitive)
                    {
                        var na = (Array)arr.Clone();
                        for (int i = 0; i < na.Length; i++)
                            if (na.GetValue(i) is Object e && map.TryGetValue(e, out object m)) na.SetValue(m, i);
                        f.SetValue(copy, na);
                    }
                    else if (v is IList list && v.GetType().IsGenericType && !(v is Delegate))
                    {
                        var nl = (IList)Activator.CreateInstance(v.GetType());
                        foreach (object e in list) nl.Add(e is Object eo && map.TryGetValue(eo, out object m) ? m : e);
                        f.SetValue(copy, nl);
                    }
                }
        }

        // A serializable plain object is copied field by field, as the engine's Instantiate does.
        static object DeepCopy(object v)
        {
            // Only one level is copied: a nested object or list inside v stays shared with the
            // source, and arrays are cloned shallowly, whereas Unity copies nested serialized
            // classes in full.
            object c = Activator.CreateInstance(v.GetType());
            for (Type t = v.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object fv = f.GetValue(v);
                    f.SetValue(c, fv is Array a ? a.Clone() : fv);
                }
            return c;
        }

        internal Object MemberwiseCopy() { var o = (Object)MemberwiseClone(); o.id = nextId++; return o; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
}
