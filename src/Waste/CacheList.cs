/*
 * Pools reference-type objects for reuse: Get pops the most recently returned item, or builds a
 * new T when the pool is empty, and Put hands items back. Items are not reset, so callers get them
 * in whatever state they were put back in.
 */
using System.Collections.Generic;

namespace Waste
{
    public class CacheList<T> where T : class, new()
    {
        private List<T> cacheItems;

        public CacheList(int capacity = 20)
        {
            cacheItems = new List<T>(capacity);
        }
        
        public T Get()
        {
            int count = cacheItems.Count;
            if (count > 0) {
                // Taking from the end avoids shifting elements, so with 3 cached items index 2 is
                // returned and removed.
                int index = count - 1;
                T data = cacheItems[index];
                cacheItems.RemoveAt(index);
                return data;
            } else {
                return new T();
            }
        }

        public void Put(T item)
        {
            cacheItems.Add(item);
        }

        public void Put(List<T> srcItems) {
            int count = srcItems.Count;
            if (count == 0)
                return;
            for (int i = 0; i < count; i++)
            {
                T item = srcItems[i];
                cacheItems.Add(item);
            }

            // Emptying the source leaves the pool as the only list holding these items; an empty
            // source returns early and is left unchanged.
            srcItems.Clear();
        }

        public void Clear()
        {
            cacheItems.Clear();
        }
    }
}
