// Stand-in for Unity's Instantiate and serialization defaults: deep clone of a hierarchy by reflection, references remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerializationRules
    {
        internal const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Assembly s_StubAssembly = typeof(Object).Assembly;

        internal static bool IsStubType(Type t)
        {
            return t.Assembly == s_StubAssembly;
        }

        // A class of the engine stand-in or derived from one (e.g. a game's UnityEvent subclass).
        internal static bool IsStubDerived(Type t)
        {
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
            {
                if (IsStubType(b))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);
        }

        // Fields that Instantiate copies: what Unity serializes (public or [SerializeField]/[SerializeReference], not
        // [NonSerialized], of a serializable type); for the engine stand-in's own types every instance field.
        internal static FieldInfo[] CopiedFields(Type type)
        {
            FieldInfo[] result;
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out result))
                {
                    return result;
                }
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (IsCopied(f))
                    {
                        list.Add(f);
                    }
                }
            }
            result = list.ToArray();
            lock (s_Fields)
            {
                s_Fields[type] = result;
            }
            return result;
        }

        private static bool IsCopied(FieldInfo f)
        {
            if (f.IsLiteral || f.IsStatic)
            {
                return false;
            }
            if (IsStubType(f.DeclaringType) || IsCompilerGenerated(f.DeclaringType))
            {
                return true;
            }
#pragma warning disable SYSLIB0050
            bool notSerialized = (f.Attributes & FieldAttributes.NotSerialized) != 0;
#pragma warning restore SYSLIB0050
            if (notSerialized)
            {
                return false;
            }
            bool marked = f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true);
            // A readonly field marked [SerializeField] gets past this test and is copied. Unity
            // never serializes readonly fields.
            if (!marked && (!f.IsPublic || f.IsInitOnly))
            {
                return false;
            }
            return marked && f.IsDefined(typeof(SerializeReference), true) || IsSerializableType(f.FieldType, 0);
        }

        internal static bool IsCompilerGenerated(Type t)
        {
            return t.IsDefined(typeof(CompilerGeneratedAttribute), false);
        }

        internal static bool IsSerializableType(Type t, int depth)
        {
            // The depth only stops a type at the third level of nesting. So List<List<int>> passes
            // as List, then List<int> at depth 1, then int at depth 2, and counts as serializable.
            // Unity does not serialize nested containers or jagged arrays.
            if (depth > 2)
            {
                return false;
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer || t == typeof(object))
            {
                return false;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
            }
            if (IsStubDerived(t))
            {
                return true;
            }
            if (t.IsGenericType && t.Namespace != null && t.Namespace.StartsWith("System"))
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false);
        }
    }

    internal static class SerializationDefaults
    {
        // As a scene load leaves them: serialized strings "", arrays empty, lists and serializable classes created.
        internal static void Fill(object target)
        {
            Fill(target, 0);
        }

        private static void Fill(object target, int depth)
        {
            // Filling stops below depth 7, so at most eight levels of nested serializable classes
            // are created. Unity's serializer goes down to 10 levels.
            if (depth > 7)
            {
                return;
            }
            foreach (FieldInfo f in SerializationRules.CopiedFields(target.GetType()))
            {
                if (f.IsInitOnly || f.GetValue(target) != null)
                {
                    continue;
                }
                if (SerializationRules.IsStubType(f.DeclaringType) && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                {
                    continue;
                }
                object value = DefaultFor(f.FieldType, depth);
                if (value != null)
                {
                    f.SetValue(target, value);
                }
            }
        }

        private static object DefaultFor(Type t, int depth)
        {
            try
            {
                if (t == typeof(string))
                {
                    return "";
                }
                if (t.IsArray && t.GetArrayRank() == 1)
                {
                    return Array.CreateInstance(t.GetElementType(), 0);
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return Activator.CreateInstance(t);
                }
                if (t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                    && ((t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System")) || SerializationRules.IsStubDerived(t))
                    && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    object o = Activator.CreateInstance(t, true);
                    Fill(o, depth + 1);
                    return o;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }

    internal static class ObjectCloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            StubRuntime.EnsureInstalled();
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject srcRoot = original as GameObject;
            if (srcRoot == null && original is Component comp)
            {
                srcRoot = comp.gameObject;
            }
            if (srcRoot == null)
            {
                Object asset = (Object)CreateLike(original.GetType());
                map[original] = asset;
                CopyFields(original, asset, map);
                asset.name = original.name + "(Clone)";
                return asset;
            }

            List<KeyValuePair<GameObject, GameObject>> pairs = new List<KeyValuePair<GameObject, GameObject>>();
            GameObject cloneRoot = CreateGameObjects(srcRoot, null, map, pairs);
            cloneRoot.name = srcRoot.name + "(Clone)";

            List<KeyValuePair<Component, Component>> comps = new List<KeyValuePair<Component, Component>>();
            foreach (KeyValuePair<GameObject, GameObject> p in pairs)
            {
                foreach (Component c in p.Key.m_Components)
                {
                    if (c.m_Destroyed || c is Transform)
                    {
                        continue;
                    }
                    Component nc = (Component)CreateLike(c.GetType());
                    nc.m_GameObject = p.Value;
                    Behaviour b = c as Behaviour;
                    if (b != null)
                    {
                        ((Behaviour)nc).m_Enabled = b.m_Enabled;
                    }
                    p.Value.m_Components.Add(nc);
                    map[c] = nc;
                    comps.Add(new KeyValuePair<Component, Component>(c, nc));
                }
            }
            foreach (KeyValuePair<Component, Component> p in comps)
            {
                CopyFields(p.Key, p.Value, map);
            }

            Transform rt = cloneRoot.transform;
            if (parent != null)
            {
                if (worldPositionStays && !position.HasValue)
                {
                    Vector3 wp = srcRoot.transform.position;
                    Quaternion wr = srcRoot.transform.rotation;
                    rt.SetParentNoEvents(parent);
                    rt.rotation = wr;
                    rt.position = wp;
                }
                else
                {
                    rt.SetParentNoEvents(parent);
                }
            }
            if (rotation.HasValue)
            {
                rt.rotation = rotation.Value;
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
            }

            foreach (KeyValuePair<GameObject, GameObject> p in pairs)
            {
                StubRuntime.Register(p.Value);
            }
            foreach (KeyValuePair<Component, Component> p in comps)
            {
                if (p.Value is Behaviour b)
                {
                    StubRuntime.RegisterBehaviour(b);
                }
            }
            if (cloneRoot.activeInHierarchy)
            {
                StubRuntime.RefreshHierarchy(cloneRoot);
            }
            return (Object)map[original];
        }

        private static GameObject CreateGameObjects(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<GameObject, GameObject>> pairs)
        {
            GameObject go = new GameObject(src.name, false);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            go.transform.CopyValuesFrom(src.transform);
            if (parent != null)
            {
                go.transform.SetParentNoEvents(parent);
            }
            map[src] = go;
            map[src.transform] = go.transform;
            pairs.Add(new KeyValuePair<GameObject, GameObject>(src, go));
            foreach (Transform child in src.transform.m_Children)
            {
                if (!child.m_GameObject.m_Destroyed)
                {
                    CreateGameObjects(child.m_GameObject, go.transform, map, pairs);
                }
            }
            return go;
        }

        private static object CreateLike(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializationRules.CopiedFields(src.GetType()))
            {
                object v = f.GetValue(src);
                // A null field is copied as null here. Unity's serializer has no null for custom
                // serializable classes, so in Unity the clone would get a new default instance of
                // that class.
                f.SetValue(dst, CopyValue(v, map));
            }
        }

        internal static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            Object uo = value as Object;
            if (uo != null)
            {
                object mapped;
                return map.TryGetValue(uo, out mapped) ? mapped : value;
            }
            if (value is YieldInstruction || value is System.Threading.Tasks.Task)
            {
                return null;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal || value is Type || value is MemberInfo)
            {
                return value;
            }
            Delegate d = value as Delegate;
            if (d != null)
            {
                return CopyDelegate(d, map);
            }
            if (t.IsValueType)
            {
                if (t.Namespace != null && t.Namespace.StartsWith("System"))
                {
                    return value;
                }
                object copy = RuntimeHelpers.GetUninitializedObject(t);
                // Every field of a non-System struct is copied here, private and non-serialized
                // ones included. In Unity a clone keeps only the struct's serialized fields.
                foreach (FieldInfo f in AllFields(t))
                {
                    f.SetValue(copy, CopyValue(f.GetValue(value), map));
                }
                return copy;
            }
            object existing;
            if (map.TryGetValue(value, out existing))
            {
                return existing;
            }
            Array arr = value as Array;
            if (arr != null)
            {
                if (arr.Rank != 1)
                {
                    Array shallow = (Array)arr.Clone();
                    map[value] = shallow;
                    return shallow;
                }
                Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[value] = na;
                for (int i = 0; i < arr.Length; i++)
                {
                    na.SetValue(CopyValue(arr.GetValue(i), map), i);
                }
                return na;
            }
            if (t.IsGenericType)
            {
                Type g = t.GetGenericTypeDefinition();
                if (g == typeof(List<>) || g == typeof(HashSet<>) || g == typeof(Queue<>) || g == typeof(LinkedList<>))
                {
                    object nl = Activator.CreateInstance(t);
                    map[value] = nl;
                    MethodInfo add = t.GetMethod(g == typeof(Queue<>) ? "Enqueue" : g == typeof(LinkedList<>) ? "AddLast" : "Add", new[] { t.GetGenericArguments()[0] });
                    foreach (object item in (IEnumerable)value)
                    {
                        add.Invoke(nl, new[] { CopyValue(item, map) });
                    }
                    return nl;
                }
                if (g == typeof(Dictionary<,>))
                {
                    IDictionary nd = (IDictionary)Activator.CreateInstance(t);
                    map[value] = nd;
                    foreach (DictionaryEntry e in (IDictionary)value)
                    {
                        nd[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                    }
                    return nd;
                }
            }
            bool deep = SerializationRules.IsStubDerived(t) || SerializationRules.IsCompilerGenerated(t)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"));
            if (!deep)
            {
                return value;
            }
            object clone = CreateLike(t);
            map[value] = clone;
            FieldInfo[] fields = SerializationRules.IsStubType(t) || SerializationRules.IsCompilerGenerated(t) ? AllFields(t) : SerializationRules.CopiedFields(t);
            foreach (FieldInfo f in fields)
            {
                f.SetValue(clone, CopyValue(f.GetValue(value), map));
            }
            return clone;
        }

        private static readonly Dictionary<Type, FieldInfo[]> s_AllFields = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] AllFields(Type type)
        {
            FieldInfo[] result;
            if (s_AllFields.TryGetValue(type, out result))
            {
                return result;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(SerializationRules.FieldFlags))
                {
                    if (!f.IsLiteral && !f.IsStatic)
                    {
                        list.Add(f);
                    }
                }
            }
            result = list.ToArray();
            s_AllFields[type] = result;
            return result;
        }

        private static Delegate CopyDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate[] parts = d.GetInvocationList();
            Delegate result = null;
            bool changed = false;
            foreach (Delegate part in parts)
            {
                Delegate np = part;
                object target = part.Target;
                if (target != null)
                {
                    object newTarget = target;
                    if (target is Object)
                    {
                        object mapped;
                        if (map.TryGetValue(target, out mapped))
                        {
                            newTarget = mapped;
                        }
                    }
                    else if (SerializationRules.IsCompilerGenerated(target.GetType()))
                    {
                        newTarget = CopyValue(target, map);
                    }
                    if (!ReferenceEquals(newTarget, target))
                    {
                        try
                        {
                            np = Delegate.CreateDelegate(part.GetType(), newTarget, part.Method);
                            changed = true;
                        }
                        catch (ArgumentException)
                        {
                            np = part;
                        }
                    }
                }
                result = Delegate.Combine(result, np);
            }
            return changed ? result : d;
        }
    }
}
