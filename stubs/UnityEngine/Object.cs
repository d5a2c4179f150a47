// Stands in for UnityEngine.Object: destroyed objects compare equal to null; Destroy, DontDestroyOnLoad, Instantiate.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;
        internal bool _dying;

        public virtual string name { get; set; }

        public static void Destroy(Object obj)
        {
            if (obj)
            {
                EngineLoop.DestroyLater(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go._keepOnLoad = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is Component component)
            {
                var copy = Serialized.Clone(component.gameObject);
                return (T)(object)copy._components[component.gameObject._components.IndexOf(component)];
            }

            // Other objects get a shallow MemberwiseClone, so a copied Material shares its value
            // dictionary with the source; Unity's copy is independent.
            return original is GameObject go ? (T)(object)Serialized.Clone(go) : (T)original.MemberwiseClone();
        }

        public static implicit operator bool(Object obj) => (object)obj != null && !obj._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null || (object)b == null)
            {
                return !a && !b;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => $"{name} ({GetType().FullName})";
    }
}
