/*
 * A minimum-first queue built on SimpleHeap: Enqueue inserts in sorted position, Dequeue removes
 * the smallest element, and Clear, Count, IsEmpty and ToString pass straight through to the heap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Brisatix.BRAREVIO.Utility
{
    /// <summary>
    /// Priority Queue is the following data structure:
    ///     Instead of FIFO or LIFO, elements leave in order of priority
    ///     The element with the lowest value is dequeued first
    /// For detail explanation of Priority Queue <see href="https://www.geeksforgeeks.org/dsa/priority-queue-set-1-introduction/">geeksforgeeks</see> 
    /// </summary>
    /// <typeparam name="TElement">The element type which has a priority</typeparam>
    public class PriorityQueue<TElement>
    where TElement : class, System.IComparable<TElement>
    {
        /// <summary>
        /// Backing store, created once in the constructor and never replaced.
        /// </summary>
        SimpleHeap<TElement> _heap;
        public PriorityQueue()
        {
            this._heap = new SimpleHeap<TElement>();
        }

        public void Clear()
        {
            _heap.Clear();
        }

        public void Enqueue(TElement element)
        {
            _heap.Insert(element);
        }

        public TElement Dequeue()
        {
            // Dequeuing from an empty queue returns null instead of throwing.
            if (_heap.IsEmpty())
                return default(TElement);
            // Elements that compare equal are dequeued in the order they were enqueued, because
            // SimpleHeap inserts after existing equal elements.
            return _heap.ExtractMin();
        }

        public bool IsEmpty()
        {
            return _heap.IsEmpty();
        }
        public int Count
        {
            get
            {
                return _heap.Count;
            }
        }

        public override string ToString()
        {
            return _heap.ToString();
        }
    }
}
