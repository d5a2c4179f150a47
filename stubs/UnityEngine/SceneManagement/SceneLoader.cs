// Stand-in API (not in Unity): builds scene objects as a loaded scene would hold them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public static class SceneLoader
    {
        private static readonly List<GameObject> _built = new List<GameObject>();

        // An inactive object with the components; null serialized references are filled with blank placeholders.
        public static GameObject Create(string name, params Type[] components)
        {
            var go = new GameObject(name, true, false);
            var added = components.Select(go.AddComponent).ToList();
            foreach (var component in added)
            {
                Serialized.Fill(component, go, new HashSet<Type> { component.GetType() });
            }

            _built.Add(go);
            return go;
        }

        // Sets a serialized value, as the scene file would (a blank placeholder it replaces goes).
        public static void Set(Object target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                                                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    if (info.GetValue(target) is Component placeholder && Serialized.Placeholders.Remove(placeholder.gameObject))
                    {
                        Object.Destroy(placeholder.gameObject);
                    }

                    info.SetValue(target, value);
                    return;
                }
            }

            throw new MissingFieldException(target.GetType().Name, field);
        }

        // A blank placeholder asset (art or data the scene would reference).
        public static T Blank<T>(string name) where T : Object
        {
            var blank = (T)Activator.CreateInstance(typeof(T), true);
            blank.name = name;
            return blank;
        }

        // Wakes every object created since the last call (Awake, OnEnable), as a scene does once loaded.
        public static void Activate()
        {
            foreach (var go in _built)
            {
                go.SetActive(true);
            }

            _built.Clear();
        }
    }
}
