// Part of the Unity stand-in: the deep copy behind Object.Instantiate.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        /// <summary>
        /// Copies source and its children with their components, out of the scene and without messages. Component fields are
        /// copied shallowly, references into the copied hierarchy pointing to the copies. Delegates are not copied (Unity does
        /// not keep them), nor the stand-ins' own helper objects (each copy keeps the fresh ones its constructor made).
        /// </summary>
        internal static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            List<Component> from = new List<Component>();
            GameObject root = CopyTree(source, null, map, from);
            foreach (Component c in from)
            {
                CopyFields(c, (Component)map[c], map);
            }
            return root;
        }

        /// <summary>
        /// Like Unity's serializer on a new script: its serialized fields (public or [SerializeField]) that hold no array,
        /// List or string get an empty one, so that they are never null.
        /// </summary>
        internal static void InitSerializedFields(Component component)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            Assembly stubs = typeof(Cloner).Assembly;
            for (Type t = component.GetType(); t != null && t.Assembly != stubs; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    bool serialized = (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false);
                    if (!serialized || field.GetValue(component) != null)
                    {
                        continue;
                    }
                    Type type = field.FieldType;
                    if (type == typeof(string))
                    {
                        field.SetValue(component, string.Empty);
                    }
                    else if (type.IsArray && type.GetArrayRank() == 1)
                    {
                        field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                    }
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        field.SetValue(component, Activator.CreateInstance(type));
                    }
                }
            }
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> from)
        {
            GameObject copy = new GameObject(source.name, source.transform is RectTransform, false);
            copy.tag = source.tag;
            copy.layer = source.layer;
            if (!source.activeSelf)
            {
                copy.SetActive(false);
            }
            copy.transform.CopyLocal(source.transform);
            if (parent != null)
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component made = (Component)Activator.CreateInstance(c.GetType(), true);
                made.owner = copy;
                copy.components.Add(made);
                map[c] = made;
                from.Add(c);
            }
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, copy.transform, map, from);
            }
            return copy;
        }

        static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            Assembly stubs = typeof(Cloner).Assembly;
            for (Type t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    object value = field.GetValue(source);
                    Object unityObject = value as Object;
                    if (!ReferenceEquals(unityObject, null))
                    {
                        Object mapped;
                        if (map.TryGetValue(unityObject, out mapped))
                        {
                            value = mapped;
                        }
                    }
                    else if (t.Assembly == stubs && value != null && !field.FieldType.IsValueType && !(value is string))
                    {
                        continue;
                    }
                    // An array or List field of the copy refers to the same object as the
                    // source's, whereas Unity's Instantiate gives a serialized array or list its
                    // own copy.
                    field.SetValue(copy, value);
                }
            }
            Behaviour b = source as Behaviour;
            if (b != null)
            {
                ((Behaviour)copy).enabledValue = b.enabledValue;
            }
        }
    }
}
