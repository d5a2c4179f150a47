// Stands in for UnityEngine.Component, Behaviour, Transform, RectTransform and Rect (positions are plain sums, no rotation or scale).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject.transform;

        public override string name
        {
            get => _gameObject?.name;
            set => _gameObject.name = value;
        }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                (this as MonoBehaviour)?.RefreshEnabled();
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> _children = new List<Transform>();
        internal Transform _parent;

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public Transform parent => _parent;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var world = position;
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }

            gameObject.RefreshActive();
        }

        /// <summary>
        /// A transform with no parent stays where it is here; Unity moves a root object to the
        /// front of the scene's root order.
        /// </summary>
        public void SetAsFirstSibling()
        {
            _parent?._children.Remove(this);
            _parent?._children.Insert(0, this);
        }

        public Transform GetChild(int index) => _children[index];

        /// <summary>
        /// The rotation argument is ignored; Unity also sets the transform's rotation.
        /// </summary>
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) => this.position = position;
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        internal RectTransform()
        {
        }

        public Rect rect { get; private set; } = new Rect { size = new Vector2(100f, 100f) };

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = value;
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var current = rect.size;
            rect = new Rect { size = axis == Axis.Horizontal ? new Vector2(size, current.y) : new Vector2(current.x, size) };
        }
    }

    public struct Rect
    {
        public Vector2 size { get; set; }
    }
}
