// Stand-in for the Unity engine's Instantiate: clones a hierarchy and remaps references inside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Host
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, bool setPose = false, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
        {
            GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (srcGo == null) return CloneAsset(original);
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneTree(srcGo.transform, map, pairs).gameObject;
            clone.name = srcGo.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> p in pairs)
            {
                CopyFields(p.Key, p.Value, map);
                FillSerializedDefaults(p.Value);
            }
            clone.m_activeSelf = srcGo.m_activeSelf;
            if (parent == null) Host.RegisterRoot(clone);
            else
            {
                clone.transform.m_parent = parent;
                parent.m_children.Add(clone.transform);
                // Only the original's world position is kept here, whereas Unity's Instantiate
                // with instantiateInWorldSpace true also keeps its world rotation and scale.
                if (worldPositionStays)
                {
                    clone.transform.position = srcGo.transform.position;
                }
            }
            if (setPose)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            AwakenHierarchy(clone);
            return original is GameObject ? (Object)clone : (Object)map[original];
        }

        static Transform CloneTree(Transform src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            Transform t = (Transform)Activator.CreateInstance(src.GetType(), true);
            GameObject go = new GameObject(src.gameObject.name, t);
            go.tag = src.gameObject.tag;
            go.layer = src.gameObject.layer;
            go.m_activeSelf = src.gameObject.m_activeSelf;
            map[src.gameObject] = go;
            map[src] = t;
            pairs.Add(new KeyValuePair<Component, Component>(src, t));
            foreach (Component c in src.gameObject.m_components)
            {
                if (c is Transform) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_gameObject = go;
                go.m_components.Add(cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
                if (c is Behaviour) ((Behaviour)cc).m_enabled = ((Behaviour)c).m_enabled;
            }
            foreach (Transform ch in src.m_children)
            {
                Transform tc = CloneTree(ch, map, pairs);
                tc.m_parent = t;
                t.m_children.Add(tc);
            }
            return t;
        }

        static Object CloneAsset(Object original)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>As Unity's serializer: serialized events, lists, arrays and serializable classes of a script are never null.</summary>
        internal static void FillSerializedDefaults(object obj)
        {
            for (Type t = obj.GetType(); t != null && t.Assembly != typeof(Host).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType;
                    if (!IsSerialized(f, false) || f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(ft) || ft == typeof(string)) continue;
                    if (ft.IsArray) f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
                    else if ((ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) || typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(ft)
                        || (ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null))
                        f.SetValue(obj, Activator.CreateInstance(ft));
                }
        }

        static bool IsSerialized(FieldInfo f, bool engineType)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (engineType) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && UnitySerializes(f.FieldType);
        }

        /// <summary>Types Unity's serializer writes for a script: primitives, strings, enums, engine types, [Serializable] own types, and arrays or lists of them (not dictionaries).</summary>
        static bool UnitySerializes(Type t)
        {
            if (t.IsArray) t = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.Assembly == typeof(Host).Assembly ? t.Namespace != null && t.Namespace.StartsWith("UnityEngine") : t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Host).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f, engine)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, engine));
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool engine)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Object)
            {
                object mapped;
                return map.TryGetValue(v, out mapped) ? mapped : v;
            }
            // A struct is taken whole, so the Object references and lists inside it are neither
            // remapped nor copied, whereas Unity's serializer copies a serializable struct field
            // by field and remaps references into the clone.
            if (t.IsValueType) return v;
            if (v is Array)
            {
                Array a = (Array)v;
                Array c = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) c.SetValue(CopyValue(a.GetValue(i), map, engine), i);
                return c;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList c = (IList)Activator.CreateInstance(t);
                foreach (object o in (IList)v) c.Add(CopyValue(o, map, engine));
                return c;
            }
            if ((t.Namespace == null || !t.Namespace.StartsWith("System")) && (t.Assembly == typeof(Host).Assembly || t.IsDefined(typeof(SerializableAttribute), false)))
            {
                object c = Activator.CreateInstance(t, true);
                CopyFields(v, c, map);
                return c;
            }
            return v;
        }
    }
}
