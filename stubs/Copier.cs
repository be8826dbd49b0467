// Stand-in of the Unity engine: Object.Instantiate, copying an object tree as the engine's serializer would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Copier
    {
        private static readonly Assembly StandIn = typeof(Object).Assembly;
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Copies the object with its children and components. A script's public and [SerializeField]
        /// fields of serializable types are copied (lists, arrays and [Serializable] classes by value;
        /// references into the copied tree point into the copy); its other fields keep the values its
        /// constructor gives. The stand-in's own components copy all their fields. Then Awake and OnEnable run.
        /// </summary>
        internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Copying any other kind of Object, such as a ScriptableObject, throws in this stub,
            // while Unity's Instantiate copies it.
            if (source == null) throw new NotSupportedException("Instantiate copies GameObjects and components only.");

            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject copy = CopyTree(source, null, map, pairs);
            foreach (var (from, to) in pairs)
            {
                if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
                CopyFields(from, to, from.GetType(), map, 0);
            }
            copy.name = source.name + "(Clone)";
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation.Value;
            }
            copy.prefabRoot = false;
            EngineCore.LivenessChanged(copy, false);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            if (parent == null)
            {
                go.prefabRoot = true; // no callbacks until the copy is complete
            }
            else
            {
                go.transform.parentT = parent;
                parent.children.Add(go.transform);
            }
            go.activeSelfFlag = source.activeSelfFlag;
            if (source.transform is RectTransform) EngineCore.MakeRectTransform(go);
            go.transform.CopyFrom(source.transform);
            map[source] = go;
            map[source.transform] = go.transform;

            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var twin = (Component)Activator.CreateInstance(c.GetType(), true);
                EngineCore.Attach(go, twin);
                map[c] = twin;
                pairs.Add((c, twin));
            }
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        private static bool IsCore(Type t) =>
            t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);

        private static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; t != null && !IsCore(t); t = t.BaseType)
            {
                bool standIn = t.Assembly == StandIn;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) continue;
                    if (!standIn && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !IsSerializable(f.FieldType))) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    // A null list, array or [Serializable] class in a script's field stays null in
                    // the copy here, while Unity's serializer gives the copy an empty list or
                    // array, or a new instance with default values.
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object twin) ? twin : o;
                case string _:
                case Delegate _:
                    return value;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (t.IsValueType && t.Assembly == StandIn) return value; // Vector2, Color, ...: a boxed copy
            if (IsSystem(t))
            {
                // Other collections (in the stand-in's components): a shallow copy through their copying constructor.
                foreach (ConstructorInfo ctor in t.GetConstructors())
                {
                    ParameterInfo[] ps = ctor.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(t)) return ctor.Invoke(new[] { value });
                }
                return value;
            }
            object clone = t.IsValueType || t.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, clone, t, map, depth + 1);
            return clone;
        }

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        private static bool IsSystem(Type t) => t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal);

        /// <summary>What the engine's serializer keeps in a script's field.</summary>
        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (IsList(t)) return IsElement(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
            if (t.Assembly == StandIn) return true;
            return !IsSystem(t) && t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsElement(Type t) => !t.IsArray && !IsList(t) && IsSerializable(t);
    }
}
