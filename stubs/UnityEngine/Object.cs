// Stand-in of the Unity engine for this project (UnityEngine.Object): Unity's null rules,
// Instantiate as Unity's serializer copies, and Destroy at the end of the frame. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. A destroyed object equals null and converts to false.
    /// </summary>
    public class Object
    {
        private string m_strName = string.Empty;
        internal bool m_bDestroyed;

        public virtual string name { get => m_strName; set => m_strName = value; }

        public static bool operator ==(Object _a, Object _b)
        {
            bool bANull = _a is null || _a.m_bDestroyed;
            bool bBNull = _b is null || _b.m_bDestroyed;
            if (bANull || bBNull) return bANull && bBNull;
            return ReferenceEquals(_a, _b);
        }

        public static bool operator !=(Object _a, Object _b) => !(_a == _b);

        public static implicit operator bool(Object _object) => !(_object is null) && !_object.m_bDestroyed;

        public override bool Equals(object _other) => _other is Object other ? this == other : _other == null && m_bDestroyed;

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// This gives the short type name, as in "Cube (GameObject)"; Unity writes the full name,
        /// "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, true);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        /// <summary>
        /// Copies the serialized fields of the original (and of its whole hierarchy for a game
        /// object or component); references to objects inside the copied hierarchy point at their
        /// copies.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            return (T)ObjectCloner.Clone(original, parent, worldPositionStays);
        }

        /// <summary>
        /// Destroys the object at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.m_bDestroyed) return;
            EngineLoop.s_liPendingDestroys.Add(obj);
        }

        internal virtual void DestroyNow()
        {
            m_bDestroyed = true;
        }
    }

    /// <summary>
    /// The fields Unity's serializer writes: public or [SerializeField], not [NonSerialized],
    /// not static, const or readonly; base-class fields first.
    /// </summary>
    internal static class SerializedFields
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_dictCache = new Dictionary<Type, FieldInfo[]>();

        internal static IEnumerable<FieldInfo> Of(Type _type)
        {
            lock (s_dictCache)
            {
                if (s_dictCache.TryGetValue(_type, out FieldInfo[] arFields)) return arFields;

                List<Type> liTypes = new List<Type>();
                for (Type t = _type; t != null && t != typeof(object); t = t.BaseType) liTypes.Insert(0, t);

                List<FieldInfo> liFields = new List<FieldInfo>();
                foreach (Type t in liTypes)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsInitOnly || field.IsLiteral || (field.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                        if (typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                        if (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) liFields.Add(field);
                    }
                }
                return s_dictCache[_type] = liFields.ToArray();
            }
        }
    }

    /// <summary>
    /// Copies objects the way Unity's Instantiate does, and fills unset serialized fields the way
    /// Unity's deserializer leaves them (empty strings, arrays, lists and serializable classes).
    /// </summary>
    internal static class ObjectCloner
    {
        private const int c_iMaxDepth = 10;

        internal static Object Clone(Object _original, Transform _tParent, bool _bWorldPositionStays)
        {
            if (!(_original is GameObject) && !(_original is Component))
            {
                Object copy = (Object)CreateRaw(_original.GetType());
                CopyFields(_original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = _original.name + "(Clone)";
                return copy;
            }

            GameObject goOriginal = _original is Component component ? component.gameObject : (GameObject)_original;
            Dictionary<Object, Object> dictMap = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject goCopy = CloneHierarchy(goOriginal, dictMap);

            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(dictMap))
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, dictMap, 0);
                }
            }

            goCopy.name = goOriginal.name + "(Clone)";
            if (_bWorldPositionStays)
            {
                goCopy.transform.localPosition = goOriginal.transform.position;
                goCopy.transform.localRotation = goOriginal.transform.rotation;
            }

            // Placing the copy in a loaded scene is what runs Awake and OnEnable.
            if (_tParent != null)
                goCopy.transform.SetParent(_tParent, _bWorldPositionStays);
            else
                goCopy.PlaceInScene(SceneManagement.SceneManager.s_activeScene);

            return dictMap[_original];
        }

        private static GameObject CloneHierarchy(GameObject _goOriginal, Dictionary<Object, Object> _dictMap)
        {
            GameObject goCopy = new GameObject(_goOriginal.name, false);
            goCopy.layer = _goOriginal.layer;
            goCopy.SetActiveWithoutNotify(_goOriginal.activeSelf);
            _dictMap[_goOriginal] = goCopy;

            Transform tOriginal = _goOriginal.transform;
            goCopy.transform.localPosition = tOriginal.localPosition;
            goCopy.transform.localRotation = tOriginal.localRotation;
            goCopy.transform.localScale = tOriginal.localScale;
            _dictMap[tOriginal] = goCopy.transform;

            foreach (Component component in _goOriginal.liComponents)
            {
                if (component is Transform) continue;
                _dictMap[component] = goCopy.AddComponentWithoutNotify(component.GetType());
            }

            foreach (Transform tChild in tOriginal)
            {
                CloneHierarchy(tChild.gameObject, _dictMap).transform.SetParent(goCopy.transform, false);
            }
            return goCopy;
        }

        internal static void CopyFields(object _source, object _target, Dictionary<Object, Object> _dictMap, int _iDepth)
        {
            foreach (FieldInfo field in SerializedFields.Of(_source.GetType()))
            {
                if (!bIsSerializableType(field.FieldType)) continue;
                field.SetValue(_target, CopyValue(field.GetValue(_source), field.FieldType, _dictMap, _iDepth));
            }
        }

        private static object CopyValue(object _value, Type _type, Dictionary<Object, Object> _dictMap, int _iDepth)
        {
            if (_value == null) return DefaultFor(_type, _iDepth);

            if (_value is Object unityObject)
                return _dictMap.TryGetValue(unityObject, out Object mapped) ? mapped : unityObject;

            Type valueType = _value.GetType();
            // Every struct is kept as the same value, with or without [Serializable], and its
            // Object references stay unchanged; Unity resets the fields of structs that are not
            // marked serializable and, in those it copies, points references into the copied
            // hierarchy at their copies.
            if (valueType.IsValueType || _value is string) return _value;

            if (_value is Array array)
            {
                Type elementType = valueType.GetElementType();
                Array copy = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), elementType, _dictMap, _iDepth), i);
                return copy;
            }

            if (_value is IList list && valueType.IsGenericType)
            {
                Type elementType = valueType.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(valueType);
                foreach (object element in list) copy.Add(CopyValue(element, elementType, _dictMap, _iDepth));
                return copy;
            }

            if (_iDepth >= c_iMaxDepth) return null;
            // The copy takes the value's own class; Unity's serializer without SerializeReference
            // writes a plain class field as its declared type, so a derived instance comes back
            // there as the base type.
            object copyObject = CreateRaw(valueType);
            CopyFields(_value, copyObject, _dictMap, _iDepth + 1);
            return copyObject;
        }

        /// <summary>
        /// What Unity's serializer writes for an unset field of this type.
        /// </summary>
        private static object DefaultFor(Type _type, int _iDepth)
        {
            if (_type == typeof(string)) return string.Empty;
            if (_type.IsArray) return Array.CreateInstance(_type.GetElementType(), 0);
            if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(_type);
            if (_iDepth < c_iMaxDepth && bIsSerializableClass(_type))
            {
                object instance = CreateRaw(_type);
                InitializeSerializedDefaults(instance, _iDepth + 1);
                return instance;
            }
            return null;
        }

        internal static void InitializeSerializedDefaults(object _instance, int _iDepth = 0)
        {
            foreach (FieldInfo field in SerializedFields.Of(_instance.GetType()))
            {
                if (field.GetValue(_instance) == null && bIsSerializableType(field.FieldType))
                    field.SetValue(_instance, DefaultFor(field.FieldType, _iDepth));
            }
        }

        private static bool bIsSerializableClass(Type _type) => _type.IsClass && !_type.IsAbstract && !typeof(Object).IsAssignableFrom(_type)
                                                             && _type.IsDefined(typeof(SerializableAttribute), false) && _type != typeof(string);

        private static bool bIsSerializableType(Type _type)
        {
            if (_type.IsValueType || _type == typeof(string) || typeof(Object).IsAssignableFrom(_type)) return true;
            if (_type.IsArray) return bIsSerializableType(_type.GetElementType());
            if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>)) return bIsSerializableType(_type.GetGenericArguments()[0]);
            return bIsSerializableClass(_type);
        }

        /// <summary>
        /// Runs the field initializers where a parameterless constructor exists, as Unity does.
        /// </summary>
        internal static object CreateRaw(Type _type)
        {
            ConstructorInfo constructor = _type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(_type);
        }
    }
}
