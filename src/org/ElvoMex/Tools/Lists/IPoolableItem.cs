/*
 * An item in a pooled list: exposes its GameObject and takes data together with its index.
 */
using UnityEngine;

namespace org.ElvoMex.Tools.Lists
{
    public interface IPoolableItem<T>
    {
        GameObject GameObject { get; }
        void SetData(T data, int index);
    }
}
