using System.Collections.Generic;

namespace Firebird
{
    /// <summary>
    /// A binary heap: Pop and Peek give the smallest item as the comparer orders them.
    /// </summary>
    public class PriorityQueueB<T> : IPriorityQueue<T>
    {
        protected List<T> InnerList = new List<T>();
        protected IComparer<T> mComparer;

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
            mComparer = comparer;
        }

        /// <summary>
        /// The number of items in the queue.
        /// </summary>
        public int Count
        {
            get { return InnerList.Count; }
        }

        /// <summary>
        /// Adds an item and returns the index it settled at.
        /// </summary>
        public int Push(T item)
        {
            InnerList.Add(item);
            return SiftUp(InnerList.Count - 1);
        }

        /// <summary>
        /// Removes and returns the smallest item.
        /// </summary>
        public T Pop()
        {
            T result = InnerList[0];
            int last = InnerList.Count - 1;
            InnerList[0] = InnerList[last];
            InnerList.RemoveAt(last);
            if (last > 0)
                SiftDown(0);
            return result;
        }

        /// <summary>
        /// Returns the smallest item without removing it.
        /// </summary>
        public T Peek()
        {
            return InnerList[0];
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
                if (mComparer.Compare(InnerList[i], InnerList[parent]) >= 0)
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
                if (left < InnerList.Count && mComparer.Compare(InnerList[left], InnerList[smallest]) < 0)
                    smallest = left;
                if (right < InnerList.Count && mComparer.Compare(InnerList[right], InnerList[smallest]) < 0)
                    smallest = right;
                if (smallest == i)
                    return;
                Swap(i, smallest);
                i = smallest;
            }
        }

        private void Swap(int a, int b)
        {
            T temp = InnerList[a];
            InnerList[a] = InnerList[b];
            InnerList[b] = temp;
        }
    }
}
