// Stands in for UnityEngine.GameObject: a live object holding components; activation sends Awake/OnEnable/OnDisable.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _keepOnLoad;
        private bool _activeSelf;

        /// <summary>
        /// Only a name is accepted here, while Unity also offers a parameterless constructor and
        /// one that adds component types; the object starts active, with a plain Transform.
        /// </summary>
        public GameObject(string name) : this(name, false, true)
        {
        }

        internal GameObject(string name, bool rectTransform, bool active)
        {
            this.name = name;
            _activeSelf = active;
            transform = rectTransform ? new RectTransform() : new Transform();
            transform._gameObject = this;
            _components.Add(transform);
            EngineLoop._gameObjects.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf != value)
            {
                _activeSelf = value;
                RefreshActive();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return transform;
            }

            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            _components.Add(component);
            (component as MonoBehaviour)?.RefreshEnabled();
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }

            found.AddRange(_components.OfType<T>());
            foreach (var child in transform._children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        internal void RefreshActive()
        {
            foreach (var behaviour in _components.OfType<MonoBehaviour>().ToArray())
            {
                behaviour.RefreshEnabled();
            }

            foreach (var child in transform._children.ToArray())
            {
                child.gameObject.RefreshActive();
            }
        }
    }
}
