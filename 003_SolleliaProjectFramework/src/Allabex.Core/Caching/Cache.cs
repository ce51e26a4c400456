using System.Collections.Generic;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Кэш объектов процесса по ключу (коду команды); без ключа объект не кэшируется.
    /// </summary>
    public class Cache<T> where T : class
    {
        private static readonly Dictionary<string, T> m_store = new Dictionary<string, T>();

        /// <summary>
        /// Есть ли объект с этим ключом в кэше.
        /// </summary>
        public bool IsCached(string key)
        {
            lock (m_store)
                return key != null && m_store.ContainsKey(key);
        }

        /// <summary>
        /// Помещает объект в кэш.
        /// </summary>
        public void Add(string key, T value)
        {
            lock (m_store)
                if (key != null)
                    m_store[key] = value;
        }

        /// <summary>
        /// Получает объект из кэша.
        /// </summary>
        public T Get(string key)
        {
            T value;
            lock (m_store)
                m_store.TryGetValue(key, out value);
            return value;
        }
    }
}
