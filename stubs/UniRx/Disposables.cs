// Stands in for UniRx's disposables: CompositeDisposable, Disposable.Create/Empty, AddTo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UniRx
{
    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        private readonly List<IDisposable> _items = new List<IDisposable>();
        private bool _disposed;

        public int Count
        {
            get
            {
                lock (_items)
                {
                    return _items.Count;
                }
            }
        }

        public bool IsReadOnly => false;

        /// <summary>
        /// Before Dispose, a null item is stored and fails only when Clear or Dispose reaches it;
        /// UniRx's CompositeDisposable throws ArgumentNullException from Add instead.
        /// </summary>
        public void Add(IDisposable item)
        {
            lock (_items)
            {
                if (!_disposed)
                {
                    _items.Add(item);
                    return;
                }
            }

            item.Dispose();
        }

        public bool Remove(IDisposable item)
        {
            lock (_items)
            {
                if (!_items.Remove(item))
                {
                    return false;
                }
            }

            item.Dispose();
            return true;
        }

        public void Clear()
        {
            IDisposable[] items;
            lock (_items)
            {
                items = _items.ToArray();
                _items.Clear();
            }

            foreach (var item in items)
            {
                item.Dispose();
            }
        }

        public void Dispose()
        {
            lock (_items)
            {
                _disposed = true;
            }

            Clear();
        }

        public bool Contains(IDisposable item)
        {
            lock (_items)
            {
                return _items.Contains(item);
            }
        }

        public void CopyTo(IDisposable[] array, int arrayIndex)
        {
            lock (_items)
            {
                _items.CopyTo(array, arrayIndex);
            }
        }

        public IEnumerator<IDisposable> GetEnumerator()
        {
            lock (_items)
            {
                return _items.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = System.Reactive.Disposables.Disposable.Empty;

        public static IDisposable Create(Action disposeAction) => System.Reactive.Disposables.Disposable.Create(disposeAction);
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }
    }
}
