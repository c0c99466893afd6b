/*
 * Generic queue contract whose Push returns an int and whose Update takes an int.
 */
namespace Firebird
{
    /// <summary>
    /// A queue that returns the first item added
    /// sorted by priority.
    /// </summary>
    public interface IPriorityQueue<T>
    {
        int Push(T item);
        T Pop();
        T Peek();
        void Update(int i);
    }
}
