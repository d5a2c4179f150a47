/*
 * Reuses prefab copies under this transform across RefreshList calls, so new copies are made only
 * when the data outgrows every earlier list.
 */
using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Tools.Lists;
using UnityEngine;

namespace org.ElvoMex.Tools.UI
{
    // One active item of the prefab per data element, the rest deactivated.
    public class ItemsListPool<TItem, TData> : MonoBehaviourTool where TItem : Component, IPoolableItem<TData>
    {
        [SerializeField] private TItem _prefab;
        private readonly List<TItem> _items = new();

        protected void RefreshList(List<TData> data)
        {
            for (var i = 0; i < data.Count; i++)
            {
                // The list grows one item at a time: with 3 items and 5 data elements, items 3 and
                // 4 are created and items 0 to 4 are filled.
                if (i == _items.Count)
                {
                    var item = Instantiate(_prefab);
                    item.transform.SetParent(transform, false);
                    _items.Add(item);
                }

                _items[i].GameObject.SetActive(true);
                _items[i].SetData(data[i], i);
            }

            for (var i = data.Count; i < _items.Count; i++)
            {
                _items[i].GameObject.SetActive(false);
            }
        }
    }
}
