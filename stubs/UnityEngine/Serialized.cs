// Stands in for Unity's serialization of fields (public or [SerializeField], of serializable types):
// Instantiate copies them, the scene loader fills null references with blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialized
    {
        internal static readonly HashSet<GameObject> Placeholders = new HashSet<GameObject>();

        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute)) && (field.IsPublic || field.IsDefined(typeof(SerializeField))) && IsSerializable(field.FieldType))
                    {
                        yield return field;
                    }
                }
            }
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsArray)
            {
                return IsSerializable(type.GetElementType());
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }

            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                   || (!type.IsGenericType && type.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute)));
        }

        // Fills null references of `target` (owned by `owner`) as a scene would have wired them:
        // a component of the owner's object, else a blank placeholder (a child object for components).
        internal static void Fill(object target, GameObject owner, HashSet<Type> path)
        {
            foreach (var field in Fields(target.GetType()).Where(f => f.GetValue(target) == null))
            {
                var type = field.FieldType;
                if (type == typeof(string))
                {
                    field.SetValue(target, "");
                }
                else if (type.IsArray)
                {
                    field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (!typeof(Object).IsAssignableFrom(type) && type.IsGenericType)
                {
                    field.SetValue(target, Activator.CreateInstance(type));
                }
                else if (typeof(Component).IsAssignableFrom(type) && !typeof(Transform).IsAssignableFrom(type)
                         && owner._components.FirstOrDefault(type.IsInstanceOfType) is Component own)
                {
                    field.SetValue(target, own);
                }
                else if (!type.IsAbstract && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)
                         || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null) && path.Add(type))
                {
                    field.SetValue(target, Placeholder(type, field.Name, owner, path));
                    path.Remove(type);
                }
            }
        }

        private static object Placeholder(Type type, string name, GameObject owner, HashSet<Type> path)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name, true, true);
                Placeholders.Add(go);
                go.transform.SetParent(owner.transform, false);
                var component = type == typeof(GameObject) ? null : go.AddComponent(type);
                if (component != null)
                {
                    Fill(component, go, path);
                }

                return (object)component ?? go;
            }

            var placeholder = Activator.CreateInstance(type, true);
            Fill(placeholder, owner, path);
            return placeholder;
        }

        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original, map);
            foreach (var (from, to) in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                CopyFields(from, to, map);
                if (from is Behaviour behaviour)
                {
                    ((Behaviour)to).enabled = behaviour.enabled;
                }
            }

            copy.SetActive(original.activeSelf);
            return copy;
        }

        private static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform is RectTransform, false);
            map[original] = copy;
            map[original.transform] = copy.transform;
            // Only position and scale are carried over here; Unity's Instantiate copies the
            // rotation too.
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            foreach (var component in original._components.Skip(1))
            {
                map[component] = copy.AddComponent(component.GetType());
            }

            foreach (var child in original.transform._children)
            {
                var childCopy = Copy(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.SetActive(child.gameObject.activeSelf);
            }

            return copy;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var field in Fields(from.GetType()))
            {
                field.SetValue(to, CopyValue(field.GetValue(from), map));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                case string _:
                    return value;
                case Object obj:
                    return map.GetValueOrDefault(obj, obj);
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (var i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }

                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(CopyValue(item, map));
                    }

                    return listCopy;
            }

            // Structs come back whole here, fields not marked for serialization included, whereas
            // Unity's Instantiate copies only a struct's serialized fields.
            if (value.GetType().IsValueType)
            {
                return value;
            }

            var copy = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
