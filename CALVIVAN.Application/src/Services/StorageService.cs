/*
 * Stores values of any type by string key in an in-memory dictionary that lives as long as the
 * instance. Setting an existing key replaces its value. Reading can also remove the entry, so
 * single-use handoffs do not keep objects alive.
 */
using System.Collections.Generic;
using System.Linq;

namespace CALVIVAN.Application.Services
{
    public class StorageService : IStorageService
    {
        private readonly Dictionary<string, object> _dictionary;

        public StorageService()
        {
            _dictionary = new Dictionary<string, object>();
        }

        public void SetValue(string key, object value)
        {
            _dictionary[key] = value;
        }

        public bool ContainsKey(string key)
        {
            return _dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Retrive value from the storage.
        /// </summary>
        /// <param name="remove">Remove its from storage. To prevent memory leaks.</param>
        public T GetValue<T>(string key, bool remove)
        {
            // A missing key returns default(T), such as null or 0, and does not throw.
            if (!_dictionary.ContainsKey(key))
            {
                return default(T);
            }

            var result = _dictionary[key];

            if (remove)
            {
                // The entry is removed before the cast, so a failed cast still leaves it removed.
                _dictionary.Remove(key);
            }

            // A stored value of another type throws InvalidCastException here.
            return (T) result;
        }
    }
}
