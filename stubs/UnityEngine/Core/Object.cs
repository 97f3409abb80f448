// Stand-in for UnityEngine.Object: identity, destroyed objects equal to null, Instantiate (tree clone, references remapped), Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Headless;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal readonly int instanceId = ++nextId;
        [NonSerialized] string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public int GetInstanceID() { return instanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }
        public override int GetHashCode() { return instanceId; }

        internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool aa = Alive(a), ba = Alive(b);
            if (!aa || !ba) return !aa && !ba;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj, float t = 0f) { Engine.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // For a target that is not a root, this stub moves its whole root tree into the kept
            // scene. Unity applies DontDestroyOnLoad only to root GameObjects or components on
            // them, and otherwise logs a warning.
            if (go != null) go.transform.root.gameObject.SetScene(Engine.ddolScene);
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in Engine.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) list.Add(g);
                foreach (var c in go.components) if (c is T t && Alive(c)) list.Add(t);
            }
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent); }

        static Object Clone(Object original, Transform parent)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Engine.BeginBuild();
            GameObject clone;
            try
            {
                clone = Shell(source, map);
                clone.name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c && (!(c is Transform) || c is RectTransform))
                        CopyFields(c, pair.Value, map);
                if (parent != null) clone.transform.SetParent(parent, false);
                else clone.SetScene(Engine.TargetScene());
            }
            finally { Engine.EndBuild(); }
            return map[original] as Object;
        }

        static GameObject Shell(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            map[src] = go;
            go.layer = src.layer;
            go.tag = src.tag;
            go.SetActive(src.activeSelf);
            var srcTransform = src.transform;
            if (srcTransform is RectTransform) go.ConvertToRect();
            go.transform.localPosition = srcTransform.localPosition;
            go.transform.localRotation = srcTransform.localRotation;
            go.transform.localScale = srcTransform.localScale;
            map[srcTransform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || !Alive(c)) continue;
                var nc = go.AddComponentRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)nc).enabledField = b.enabledField;
                map[c] = nc;
            }
            foreach (var child in srcTransform.children.ToList())
            {
                if (!Alive(child)) continue;
                var cc = Shell(child.gameObject, map);
                cc.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static readonly Type[] CoreTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject) };

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && Array.IndexOf(CoreTypes, t) < 0 && t != typeof(object); t = t.BaseType)
            {
                bool stub = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!stub && !Serializable(f)) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), map, stub));
                }
            }
        }

        /// <summary>As Unity's serializer does, a game component's serialized strings, lists, arrays and
        /// [Serializable] classes are never null.</summary>
        internal static void FillSerializedDefaults(object o)
        {
            for (Type t = o.GetType(); t != null && Array.IndexOf(CoreTypes, t) < 0 && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.GetValue(o) != null || !Serializable(f) || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (!ft.IsValueType && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(o, Activator.CreateInstance(ft));
                }
        }

        static bool Serializable(FieldInfo f)
        {
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Through this recursion, multidimensional and jagged arrays, and lists of arrays or
            // lists, count as serializable here. Unity's serializer does not serialize such
            // fields, so Unity's Instantiate does not copy them.
            if (t.IsArray) return SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            for (; t != null && (t.Namespace == null || !t.Namespace.StartsWith("System")); t = t.BaseType)
                if (t.IsDefined(typeof(SerializableAttribute), false)) return true;
            return false;
        }

        static object CloneValue(object v, Dictionary<object, object> map, bool stub)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Delegate d)
            {
                Delegate result = null;
                foreach (var part in d.GetInvocationList())
                {
                    var target = part.Target != null && map.TryGetValue(part.Target, out var nt) ? nt : null;
                    result = Delegate.Combine(result, target != null ? Delegate.CreateDelegate(part.GetType(), target, part.Method) : part);
                }
                return result;
            }
            Type t = v.GetType();
            if (t.IsValueType) return v;
            // A plain class instance that is reached twice is copied once here and stays shared in
            // the clone. Unity's serializer, without [SerializeReference], gives each field its
            // own copy.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map, stub), i);
                return na;
            }
            if (t.IsGenericType && (v is IList || v is IDictionary || t.GetGenericTypeDefinition() == typeof(HashSet<>)))
            {
                var nc = Activator.CreateInstance(t);
                map[v] = nc;
                if (v is IDictionary dict)
                    foreach (DictionaryEntry e in dict) ((IDictionary)nc)[CloneValue(e.Key, map, stub)] = CloneValue(e.Value, map, stub);
                else if (v is IList list)
                    foreach (var e in list) ((IList)nc).Add(CloneValue(e, map, stub));
                else
                {
                    var add = t.GetMethod("Add");
                    foreach (var e in (IEnumerable)v) add.Invoke(nc, new[] { CloneValue(e, map, stub) });
                }
                return nc;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return v;
            if (!stub && !t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(Object).Assembly) return v;
            var copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            map[v] = copy;
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, CloneValue(f.GetValue(v), map, true));
            return copy;
        }
    }
}
