// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object compares equal to null, as in Unity.
        public static implicit operator bool(Object o)
        {
            return !(o is null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            // Returns the bare name; Unity's ToString adds the type in parentheses after the name.
            return name;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = Cloner.CloneHierarchy(source, parent);
            if (original is GameObject) return copy as T;
            return copy.GetComponent(original.GetType()) as T;
        }

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                go.DestroyHierarchy();
            }
            else if (obj is Component c && !(c is Transform))
            {
                c.gameObject.RemoveComponent(c);
            }
        }
    }

    /// <summary>
    /// Copies a GameObject hierarchy as Unity's Instantiate does: serialized (public) field values are
    /// copied, and references that point inside the original hierarchy are pointed at the copy.
    /// </summary>
    static class Cloner
    {
        public static GameObject CloneHierarchy(GameObject source, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyObjects(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            }
            Transform ct = copy.transform;
            Transform st = source.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            if (parent != null) ct.SetParent(parent, false);
            copy.AwakeHierarchy();
            return copy;
        }

        static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map)
        {
            // Every copied object, children included, gets "(Clone)" appended; Unity appends it
            // only to the root of the instantiated hierarchy and leaves child names as they are.
            GameObject copy = new GameObject(source.name + "(Clone)", true);
            copy.SetActiveQuiet(source.activeSelf);
            copy.tag = source.tag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType());
                cc.name = c.name;
                copy.AttachComponent(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyObjects(child.gameObject, map);
                Transform t = childCopy.transform;
                t.SetParent(copy.transform, false);
                t.localPosition = child.localPosition;
                t.localRotation = child.localRotation;
                t.localScale = child.localScale;
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    if (TryCopy(f.GetValue(from), f.FieldType, map, out object value)) f.SetValue(to, value);
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            // Only public fields count as serialized here; Unity also serializes non-public fields
            // marked with SerializeField, which this copy leaves at the clone's initial values.
            return f.IsPublic;
        }

        // Serialized values only; anything else keeps the copy's own initial value.
        static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, out object result)
        {
            result = value;
            if (value == null) return type.IsClass && !typeof(Delegate).IsAssignableFrom(type) && !IsUnserializedCollection(type);
            if (value is Object o)
            {
                result = map.TryGetValue(o, out Object mapped) ? mapped : o;
                return true;
            }
            Type vt = value.GetType();
            if (vt.IsPrimitive || vt.IsEnum || value is string || vt.IsValueType) return true;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(vt.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    TryCopy(array.GetValue(i), vt.GetElementType(), map, out object item);
                    copy.SetValue(item, i);
                }
                result = copy;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(vt);
                Type itemType = vt.GetGenericArguments()[0];
                foreach (object item in (IList)value)
                {
                    TryCopy(item, itemType, map, out object itemCopy);
                    copy.Add(itemCopy);
                }
                result = copy;
                return true;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && vt.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(vt);
                CopyFields(value, copy, map);
                result = copy;
                return true;
            }
            return false;
        }

        static bool IsUnserializedCollection(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() != typeof(List<>);
        }
    }
}
