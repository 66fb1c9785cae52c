/*
 * A sorted list that serves as a minimum heap: Insert places each element at its ordered position
 * with a linear scan, and ExtractMin takes the element at index 0.
 */
using System.Collections.Generic;

namespace Brisatix.BRAREVIO.Utility
{
    /// <summary>
    /// <see href="https://en.wikipedia.org/wiki/Heap_(data_structure)">English Wikipedia article: Heap</see>.
    /// </summary>
    /// <typeparam name="TElement">The element type, needs to be comparable.</typeparam>
    public class SimpleHeap<TElement>
    where TElement : class, System.IComparable<TElement>
    {
        public void Clear()
        {
            _elements.Clear();
        }

        public void Insert(TElement element)
        {
            // The new element goes before the first strictly greater element, so equal elements
            // keep their arrival order. Inserting 5 into [3, 5, 7] gives [3, 5, new 5, 7].
            for (int i = 0; i < _elements.Count; i++)
            {
                if (element.CompareTo(_elements[i]) < 0)
                {
                    _elements.Insert(i, element);
                    return;
                }
            }
            // An element not smaller than any existing one, or the first element, is appended at
            // the end.
            _elements.Add(element);
        }

        public TElement ExtractMin()
        {
            if (IsEmpty())
                return default(TElement);
            TElement result = _elements[0];
            // Removing the front shifts every remaining element down by one place.
            _elements.RemoveAt(0);
            return result;
        }

        public bool IsEmpty()
        {
            return _elements.Count == 0;
        }

        public int Count { get { return _elements.Count; } }

        public override string ToString()
        {
            string returnString = "SimpleHeap: [";
            for (int i = 0; i < _elements.Count; i++)
            {
                returnString += _elements[i].ToString();
                if (i < _elements.Count - 1)
                {
                    returnString += ", ";
                }
            }
            returnString += "]";
            return returnString;
        }

        /// <summary>
        /// Always kept in ascending order by Insert, with the smallest element at index 0.
        /// </summary>
        private List<TElement> _elements = new List<TElement>();
    }
}
