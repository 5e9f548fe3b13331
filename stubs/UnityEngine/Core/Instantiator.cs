// Stand-in for the Unity engine: Object.Instantiate (copies of GameObject hierarchies, components and assets).
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    // What a copy takes over, following the engine's serialization:
    // - game scripts: the fields the engine serializes (public or [SerializeField], not [NonSerialized], static or readonly);
    // - engine stand-in components (this assembly): every instance field except [NonSerialized] ones and delegates;
    // - references to Objects inside the copied hierarchy point at the copies, other Objects (assets) are shared;
    // - arrays, List<T> and [Serializable] classes and structs are cloned the same way; UnityEvents start without listeners;
    // - ISerializationCallbackReceiver gets OnBeforeSerialize on the original and OnAfterDeserialize on the copy.
    // Awake and OnEnable then run on the copies that are active.
    internal static class Instantiator
    {
        private const BindingFlags k_fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int k_maxDepth = 10;
        private static readonly Assembly s_engineAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> s_fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Object.Pose pose)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject originalObject = original as GameObject;
            if (originalObject == null && original is Component)
            {
                originalObject = ((Component)original).gameObject;
            }
            if (originalObject == null)
            {
                return CloneAsset(original);
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(originalObject, null, map);
            copy.name = originalObject.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyComponent((Component)pair.Key, (Component)pair.Value, map);
                }
            }

            // Placement while the copy is still inactive, then activation (Awake, OnEnable) as the original's state says.
            Transform source = originalObject.transform;
            Transform target = copy.transform;
            target.localRotation = source.rotation;
            target.localPosition = source.position;
            target.localScale = source.lossyScale;
            if (parent != null)
            {
                if (worldPositionStays || pose != null)
                {
                    target.SetParent(parent, true);
                }
                else
                {
                    target.SetParent(parent, false);
                    target.localPosition = source.localPosition;
                    target.localRotation = source.localRotation;
                    target.localScale = source.localScale;
                }
            }
            if (pose != null)
            {
                target.position = pose.position;
                target.rotation = pose.rotation;
            }
            if (originalObject.activeSelf)
            {
                copy.SetActive(true);
            }
            return map[original];
        }

        // A copy of the GameObject and its children, built inactive (the root) and without messages.
        private static GameObject CloneTree(GameObject original, Transform copyParent, Dictionary<Object, Object> map)
        {
            bool activeSelf = copyParent == null ? false : original.activeSelf;
            GameObject copy = new GameObject(original.name, original.transform.GetType(), activeSelf);
            copy.layer = original.layer;
            copy.tag = original.tag;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component component in original.ComponentList)
            {
                if (!Object.IsAlive(component) || component is Transform)
                {
                    continue;
                }
                Component componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.AttachComponent(componentCopy);
                map[component] = componentCopy;
            }
            if (copyParent != null)
            {
                copy.transform.SetParent(copyParent, false);
            }
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            CopyFieldsDeclaredBelow(original.transform, copy.transform, typeof(Transform), map);
            for (int i = 0; i < original.transform.childCount; i++)
            {
                CloneTree(original.transform.GetChild(i).gameObject, copy.transform, map);
            }
            return copy;
        }

        private static void CopyComponent(Component original, Component copy, Dictionary<Object, Object> map)
        {
            ISerializationCallbackReceiver receiver = original as ISerializationCallbackReceiver;
            if (receiver != null)
            {
                receiver.OnBeforeSerialize();
            }
            CopyFieldsDeclaredBelow(original, copy, typeof(Component), map);
            if (copy is ISerializationCallbackReceiver)
            {
                ((ISerializationCallbackReceiver)copy).OnAfterDeserialize();
            }
        }

        // Copies the fields declared in the object's type and its bases, stopping at (and excluding) 'stopAt'.
        private static void CopyFieldsDeclaredBelow(object original, object copy, Type stopAt, Dictionary<Object, Object> map)
        {
            for (Type t = original.GetType(); t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour))
                {
                    continue;
                }
                foreach (FieldInfo field in CopiedFields(t))
                {
                    field.SetValue(copy, CloneValue(field.GetValue(original), map, 0));
                }
            }
        }

        private static FieldInfo[] CopiedFields(Type declaringType)
        {
            lock (s_fieldCache)
            {
                if (s_fieldCache.TryGetValue(declaringType, out FieldInfo[] cached))
                {
                    return cached;
                }
            }
            bool engineType = declaringType.Assembly == s_engineAssembly;
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (FieldInfo field in declaringType.GetFields(k_fields))
            {
                if (field.IsStatic || field.IsLiteral || (field.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(field.FieldType))
                {
                    continue;
                }
                if (!engineType && !IsSerializedField(field))
                {
                    continue;
                }
                fields.Add(field);
            }
            FieldInfo[] result = fields.ToArray();
            lock (s_fieldCache)
            {
                s_fieldCache[declaringType] = result;
            }
            return result;
        }

        // The engine's serializer leaves no serialized string, array or class field of a script null: it fills
        // them with empty values when it creates the object (UnityEngine.Object references stay null).
        internal static void FillSerializedDefaults(object target, int depth)
        {
            if (target == null || depth > k_maxDepth || target.GetType().Assembly == s_engineAssembly)
            {
                return;
            }
            foreach (FieldInfo field in JsonUtility.SerializedFields(target.GetType()))
            {
                Type type = field.FieldType;
                if (typeof(Object).IsAssignableFrom(type) || type.IsValueType)
                {
                    continue;
                }
                object value = field.GetValue(target);
                if (value == null)
                {
                    if (type == typeof(string))
                    {
                        value = "";
                    }
                    else if (type.IsArray)
                    {
                        value = Array.CreateInstance(type.GetElementType(), 0);
                    }
                    else if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        value = Activator.CreateInstance(type);
                    }
                    field.SetValue(target, value);
                }
                if (value != null && !(value is string) && !(value is System.Collections.IEnumerable))
                {
                    FillSerializedDefaults(value, depth + 1);
                }
            }
        }

        // The engine's rule for a script field: public or [SerializeField], not readonly, of a type it can store.
        internal static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || (field.Attributes & FieldAttributes.NotSerialized) != 0)
            {
                return false;
            }
            if (!field.IsPublic && field.GetCustomAttribute(typeof(SerializeField)) == null)
            {
                return false;
            }
            return IsSerializableType(field.FieldType, 0);
        }

        internal static bool IsSerializableType(Type type, int depth)
        {
            if (depth > 1)
            {
                return false;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), depth + 1);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(type.GetGenericArguments()[0], depth + 1);
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract && !typeof(UnityEventBase).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.Assembly == s_engineAssembly)
            {
                return true;
            }
            if (type.Namespace != null && type.Namespace.StartsWith("System"))
            {
                return false;
            }
            return (type.Attributes & TypeAttributes.Serializable) != 0 || type.GetCustomAttribute(typeof(SerializableAttribute), true) != null;
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            Object unityObject = value as Object;
            if (!ReferenceEquals(unityObject, null))
            {
                return map.TryGetValue(unityObject, out Object mapped) ? mapped : unityObject;
            }
            Type type = value.GetType();
            // Past depth 10 the original object itself goes into the copy, so both share it.
            // Unity's serializer stops at that depth and does not carry deeper values over.
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || value is Delegate || depth > k_maxDepth)
            {
                return value;
            }
            if (value is UnityEventBase)
            {
                // The copy always gets a new, empty event, so listeners set in the Inspector are
                // dropped as well. Unity copies those persistent listeners and drops only the ones
                // added with AddListener.
                return Activator.CreateInstance(type, true);
            }
            if (type.IsArray)
            {
                Array source = (Array)value;
                if (source.Rank != 1)
                {
                    return source.Clone();
                }
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    array.SetValue(CloneValue(source.GetValue(i), map, depth + 1), i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList list = (IList)Activator.CreateInstance(type, source.Count);
                foreach (object item in source)
                {
                    list.Add(CloneValue(item, map, depth + 1));
                }
                return list;
            }
            if (type.Namespace != null && type.Namespace.StartsWith("System"))
            {
                return value;
            }
            if (type.IsValueType)
            {
                if (type.Assembly == s_engineAssembly)
                {
                    return value;
                }
                object boxed = value;
                CopyPlainFields(value, boxed, map, depth);
                return boxed;
            }
            if (!IsSerializableType(type, 0))
            {
                return value;
            }
            ISerializationCallbackReceiver receiver = value as ISerializationCallbackReceiver;
            if (receiver != null)
            {
                receiver.OnBeforeSerialize();
            }
            object copy = CreatePlain(type);
            CopyPlainFields(value, copy, map, depth);
            if (copy is ISerializationCallbackReceiver)
            {
                ((ISerializationCallbackReceiver)copy).OnAfterDeserialize();
            }
            return copy;
        }

        private static void CopyPlainFields(object original, object copy, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = original.GetType(); t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool engineType = t.Assembly == s_engineAssembly;
                foreach (FieldInfo field in t.GetFields(k_fields))
                {
                    if (field.IsStatic || field.IsLiteral || (field.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    if (!engineType && !IsSerializedField(field))
                    {
                        continue;
                    }
                    field.SetValue(copy, CloneValue(field.GetValue(original), map, depth + 1));
                }
            }
        }

        internal static object CreatePlain(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        // Instantiate of an asset (ScriptableObject, Material ...): a field-by-field copy with lists and plain classes cloned.
        private static Object CloneAsset(Object original)
        {
            // Every field is copied here, private and [NonSerialized] ones included, so runtime
            // state of the original carries into the copy. Unity takes over only the serialized
            // fields of an asset.
            Object copy = original.CloneMemberwise();
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(k_fields))
                {
                    if (field.IsStatic || field.IsLiteral || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    object value = field.GetValue(original);
                    if (value is IList || value != null && !value.GetType().IsValueType && !(value is string) && !(value is Object) && IsSerializableType(value.GetType(), 0))
                    {
                        field.SetValue(copy, CloneValue(value, map, 0));
                    }
                }
            }
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject)
            {
                ((ScriptableObject)copy).RunCreated();
            }
            return copy;
        }
    }
}
