using System.Collections.Generic;

namespace Firebird
{
    /// <summary>
    /// A binary heap: Pop and Peek give the smallest item as the comparer orders them.
    /// </summary>
    public class PriorityQueueB<T> : IPriorityQueue<T>
    {
        private List<T> items = new List<T>();
        private IComparer<T> comparer;

        /// <summary>
        /// Orders items through their own IComparable.
        /// </summary>
        public PriorityQueueB()
            : this(Comparer<T>.Default)
        {
        }

        /// <summary>
        /// Orders items with the given comparer.
        /// </summary>
        public PriorityQueueB(IComparer<T> comparer)
        {
            this.comparer = comparer;
        }

        /// <summary>
        /// The number of items in the queue.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Adds an item and returns the index it settled at.
        /// </summary>
        public int Push(T item)
        {
            items.Add(item);
            return SiftUp(items.Count - 1);
        }

        /// <summary>
        /// Removes and returns the smallest item.
        /// </summary>
        public T Pop()
        {
            T result = items[0];
            int last = items.Count - 1;
            items[0] = items[last];
            items.RemoveAt(last);
            if (last > 0)
                SiftDown(0);
            return result;
        }

        /// <summary>
        /// Returns the smallest item without removing it.
        /// </summary>
        public T Peek()
        {
            return items[0];
        }

        /// <summary>
        /// Restores the order after the item at index i has changed.
        /// </summary>
        public void Update(int i)
        {
            SiftDown(SiftUp(i));
        }

        private int SiftUp(int i)
        {
            while (i > 0)
            {
                int parent = (i - 1) / 2;
                if (comparer.Compare(items[i], items[parent]) >= 0)
                    break;
                Swap(i, parent);
                i = parent;
            }
            return i;
        }

        private void SiftDown(int i)
        {
            while (true)
            {
                int smallest = i;
                int left = 2 * i + 1;
                int right = left + 1;
                if (left < items.Count && comparer.Compare(items[left], items[smallest]) < 0)
                    smallest = left;
                if (right < items.Count && comparer.Compare(items[right], items[smallest]) < 0)
                    smallest = right;
                if (smallest == i)
                    return;
                Swap(i, smallest);
                i = smallest;
            }
        }

        private void Swap(int a, int b)
        {
            T temp = items[a];
            items[a] = items[b];
            items[b] = temp;
        }
    }
}
