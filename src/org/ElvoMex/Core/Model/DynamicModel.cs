/*
 * Key-value store used by FSM states and components. Typed getters return the stored value or a
 * default, and Set stores a value and then raises its change event through the model's
 * EventManager.
 */
using System;
using System.Collections.Generic;

namespace org.ElvoMex.Core.Model
{
    // String-keyed values; Set raises "On" + key + "Changed" with the value. Thread-safe store.
    public class DynamicModel
    {
        private readonly Dictionary<string, object> _values = new();

        public EventManager EventManager { get; } = new EventManager();

        public T Get<T>(string key, T defaultValue = default)
        {
            // A stored null counts as missing; a value of another type throws
            // InvalidCastException.
            return TryGet(key, out var value) ? (T)value : defaultValue;
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            // Convert accepts other numeric types, so a stored long reads as an int, throwing
            // OverflowException when it is out of range.
            return TryGet(key, out var value) ? Convert.ToInt32(value) : defaultValue;
        }

        public long GetLong(string key, long defaultValue = 0)
        {
            return TryGet(key, out var value) ? Convert.ToInt64(value) : defaultValue;
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            return TryGet(key, out var value) ? (bool)value : defaultValue;
        }

        public string GetString(string key)
        {
            return Get<string>(key);
        }

        public List<T> GetList<T>(string key, List<T> defaultValue = null)
        {
            // The stored list itself is returned, not a copy, so changes to it are seen by every
            // reader.
            return Get(key, defaultValue);
        }

        public void Set(string key, object value)
        {
            SilentSet(key, value);
            // The event is raised after SilentSet has released its lock.
            EventManager.Invoke(Constants.OnChanged(key), value);
        }

        public void SilentSet(string key, object value)
        {
            lock (_values)
            {
                _values[key] = value;
            }
        }

        public void Refresh(string key)
        {
            // Raises the change event again with the current value, or null when the key is
            // absent, without storing anything.
            TryGet(key, out var value);
            EventManager.Invoke(Constants.OnChanged(key), value);
        }

        public void Invoke(string eventName, params object[] args)
        {
            EventManager.Invoke(eventName, args);
        }

        private bool TryGet(string key, out object value)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out value) && value != null;
            }
        }
    }
}
