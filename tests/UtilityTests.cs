/*
 * Tests of the turn-order containers: PriorityQueue over SimpleHeap, and FibonacciHeap with its
 * Graphviz rendering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brisatix.BRAREVIO.Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Checks three things: that PriorityQueue hands back the lowest priority first, with equal
    /// priorities in arrival order; that FibonacciHeap extracts in ascending order across a merge
    /// with a second heap; and that FibonacciHeap's ToString draws a Graphviz digraph. Two tests
    /// swap Console.Out, which is process-wide, so the assembly attribute above runs the tests one
    /// at a time.
    /// </summary>
    public class UtilityTests
    {
        /// <summary>
        /// An element ordered by priority alone, told apart by its tag.
        /// </summary>
        private sealed class Item : IComparable<Item>
        {
            public Item(int priority, string tag)
            {
                Priority = priority;
                Tag = tag;
            }

            public int Priority { get; }
            public string Tag { get; }

            /// <summary>
            /// Only Priority is compared, so equal priorities compare as 0 and the tag is the only
            /// way to tell which of them came out first.
            /// </summary>
            public int CompareTo(Item other) => Priority.CompareTo(other.Priority);

            public override string ToString() => Tag;
        }

        [Fact]
        public void PriorityQueueDequeuesLowestFirstAndEqualOnesInArrivalOrder()
        {
            PriorityQueue<Item> queue = new PriorityQueue<Item>();
            // Two pairs share a priority (5: a then c, 3: b then e), so arrival order among ties
            // is tested twice.
            foreach (Item item in new[] { new Item(5, "a"), new Item(3, "b"), new Item(5, "c"), new Item(1, "d"), new Item(3, "e") })
            {
                queue.Enqueue(item);
            }

            // The expected listing equals the dequeue order checked below, so after these inserts
            // the queue's text form lists elements in d, b, e, a, c order.
            Assert.Equal("SimpleHeap: [d, b, e, a, c]", queue.ToString());
            List<string> order = new List<string>();
            while (!queue.IsEmpty())
            {
                order.Add(queue.Dequeue().Tag);
            }

            Assert.Equal(new[] { "d", "b", "e", "a", "c" }, order);
            // An empty PriorityQueue returns null from Dequeue instead of throwing, and a fresh
            // SimpleHeap does the same from ExtractMin.
            Assert.Null(queue.Dequeue());
            Assert.Equal(0, queue.Count);
            Assert.Null(new SimpleHeap<Item>().ExtractMin());
        }

        [Fact]
        public void FibonacciHeapExtractsInOrderAcrossMergesAndConsolidations()
        {
            TextWriter output = Console.Out;
            // Console output goes to TextWriter.Null for the heap calls, and the finally block
            // puts it back even when an assertion throws.
            Console.SetOut(TextWriter.Null);
            try
            {
                FibonacciHeap<Item> heap = new FibonacciHeap<Item>();
                FibonacciHeap<Item> other = new FibonacciHeap<Item>();
                int[] first = { 9, 4, 7, 1, 12, 3 };
                int[] second = { 8, 2, 11, 5, 10, 6 };
                foreach (int priority in first)
                {
                    heap.Insert(new Item(priority, "n" + priority));
                }

                foreach (int priority in second)
                {
                    other.Insert(new Item(priority, "n" + priority));
                }

                // Extracting 1 first leaves five items; merging other's six gives 11, and the new
                // minimum, 2, comes from other.
                Assert.Equal(1, heap.ExtractMin().Priority);
                heap.Merge(other);
                Assert.Equal(11, heap.Count);
                Assert.Equal(2, heap.GetMin().Priority);

                List<int> order = new List<int>();
                while (!heap.IsEmpty())
                {
                    order.Add(heap.ExtractMin().Priority);
                }

                // All priorities from both arrays except the extracted 1 must come out ascending.
                Assert.Equal(new[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }, order);
                Assert.Equal(0, heap.Count);
                Assert.Null(heap.ExtractMin());
            }
            finally
            {
                Console.SetOut(output);
            }
        }

        [Fact]
        public void FibonacciHeapDrawsItsTreesAsAGraphvizDigraph()
        {
            FibonacciHeap<Item> heap = new FibonacciHeap<Item>();
            // An empty heap renders just the min node at 0,0.
            Assert.Equal("digraph G {\nmin[label=\"min\" pos=\"0,0!\"]\n}", heap.ToString());

            TextWriter output = Console.Out;
            Console.SetOut(TextWriter.Null);
            foreach (int priority in new[] { 3, 1, 2 })
            {
                heap.Insert(new Item(priority, priority.ToString()));
            }

            Console.SetOut(output);
            heap.ExtractMin();
            string graph = heap.ToString();

            // After inserting 3, 1, 2 and extracting 1, node 2 sits at depth -1 and node 3 at
            // depth -2 below it. The edges are labelled d from n2 to n3 and u back, so 3 ended up
            // as 2's child.
            Assert.StartsWith("digraph G {\nmin[label=\"min\" pos=\"0,0!\"]\nsubgraph {\nn2[label=\"2\" pos=\"0,-1!\"]\n", graph);
            Assert.Contains("n3[label=\"3\" pos=\"0,-2!\"]\n", graph);
            Assert.Contains("n2 -> n3 [label=\"d\"]\n", graph);
            Assert.Contains("n3 -> n2 [label=\"u\"]\n", graph);
            // The min node points at n2, the remaining minimum, with an empty label.
            Assert.Contains("min -> n2 [label=\"\"]\n", graph);
            Assert.EndsWith("}", graph);
        }
    }
}
