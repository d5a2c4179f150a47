using System.Collections.Generic;
using UnityEngine;

namespace org.ElvoMex.Core
{
    // Hands out an inactive item or a new copy of the prefab; items go back by being deactivated.
    public class ObjectPool<T> : MonoBehaviour where T : Component
    {
        [SerializeField] private T _prefab;
        private readonly List<T> _items = new();

        public T GetItem()
        {
            var item = _items.Find(i => !i.gameObject.activeSelf);
            if (item == null)
            {
                item = Instantiate(_prefab);
                item.transform.SetParent(transform, false);
                _items.Add(item);
            }

            return item;
        }
    }
}
