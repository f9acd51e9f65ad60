/*
 * A queue that takes a lock on its private list, so several threads can enqueue, dequeue, count
 * and remove items from any position.
 */
using System.Collections.Generic;

namespace PDFConverter.Category
{
    /// <summary>
    /// 可从中间移除元素的线程安全队列
    /// </summary>
    public class LinkedQueue<T>
    {
        private readonly LinkedList<T> list = new LinkedList<T>();

        public int Count
        {
            get { lock (list) { return list.Count; } }
        }

        public void Enqueue(T item)
        {
            lock (list) { list.AddLast(item); }
        }

        public T Dequeue()
        {
            lock (list)
            {
                // Callers must check Count first. On an empty list First is null, and this line
                // throws.
                var item = list.First.Value;
                list.RemoveFirst();
                return item;
            }
        }

        public bool Remove(T item)
        {
            // Removes only the first equal item, and returns false if there is none.
            lock (list) { return list.Remove(item); }
        }
    }
}
