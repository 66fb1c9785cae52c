/*
 * Min-priority heap that keeps its trees in a circular, doubly linked root list, with _min
 * pointing at the smallest root. Insert wraps the element in a one-node heap and hands it to
 * Merge, which splices the two root cycles together and keeps the smaller minimum. ExtractMin
 * unlinks the minimum root, rescans the remaining roots with UpdateMin, promotes the removed
 * node's children to roots through Merge, then calls Consolidate. Consolidate links roots of equal
 * rank until each rank appears once, rebuilds the root cycle in rank order and rescans for the
 * minimum. ToString renders the roots, their subtrees and every link as a Graphviz digraph.
 */
using Brisatix.BRAREVIO.Utility;
using UnityEngine;

namespace Brisatix.BRAREVIO.Utility
{
    /// <summary>
    /// A Fibonacci heap: a circular list of root trees, each ordered so that a parent
    /// never has a greater value than its children, with a pointer to the minimum root.
    /// For detail explanation of Fibnonacci Heap: <see href="https://spin.atomicobject.com/fibonacci-heaps/">Fibonnaci Heap</see>
    /// </summary>
    /// <typeparam name="TElement">The element type which has a priority</typeparam>
    public class FibonacciHeap<TElement>
    where TElement : class, System.IComparable<TElement>
    {
        /// <summary>
        /// Smallest root of the root cycle, and null exactly when the heap is empty; IsEmpty tests
        /// this field, not _size.
        /// </summary>
        private FiboNode<TElement> _min;
        /// <summary>
        /// Element count, maintained by Insert, Merge and ExtractMin separately from the links.
        /// </summary>
        private int _size;

        public FibonacciHeap()
        {
            _min = null;
            _size = 0;
        }

        /// <summary>
        /// Create new heap with a given element n and it's size
        /// </summary>
        /// <param name="min">The least priority element in the heap</param>
        /// <param name="size">The size of the heap</param>
        private FibonacciHeap(FiboNode<TElement> min, int size)
        {
            // Wraps an existing node cycle without copying it. ExtractMin passes size 0 because
            // the promoted children were already counted in _size, so merging them must not add to
            // the count.
            _min = min;
            _size = size;
        }

        public bool IsEmpty()
        {
            // Emptiness is judged by _min alone, which is why Clear and ExtractMin set it to null.
            return _min == null;
        }

        public int Count { get { return _size; } }

        /// <summary>
        /// Empty the heap set min to null;
        /// </summary>
        public void Clear()
        {
            _min = null;
            _size = 0;
        }

        /// <summary>
        /// Inserting a new element inside the heap
        /// </summary>
        /// <param name="element">The new element to be added</param>
        public void Insert(TElement element)
        {
            // The first element becomes a single self-linked node, so an insert into an empty heap
            // never reaches Merge.
            if (IsEmpty())
            {
                _min = new FiboNode<TElement>(element);
                _size = 1;
                return;
            }
            // Otherwise the element becomes a one-node heap, and Merge splices it into the root
            // list and moves _min if it is smaller; no trees are linked until the next
            // Consolidate.
            FibonacciHeap<TElement> newHeap = new FibonacciHeap<TElement>();
            newHeap.Insert(element);
            Merge(newHeap);
        }

        /// <summary>
        /// Connect two heap together and set the new heap min pointer to a node with the lesser value
        /// </summary>
        /// <param name="other">The heap to be combined with</param>
        public void Merge(FibonacciHeap<TElement> other)
        {
            // Merging an empty heap leaves this heap unchanged.
            if (other.IsEmpty())
            {
                return;
            }
            if (IsEmpty())
            {
                // An empty heap adopts the other root cycle by reference, so both heap objects
                // point at the same nodes afterwards.
                this._min = other._min;
                this._size += other._size;
                return;
            }
            // Both root lists are circular, so each one is cut open just before its min
            // and the two open ends are joined to form one circular list.

            FiboNode<TElement> aLeft = other._min; // Other's first node
            FiboNode<TElement> aRight = other._min._prev; // Other's last node
            FiboNode<TElement> bLeft = this._min; // This heap's first node
            FiboNode<TElement> bRight = this._min._prev; // This heap's last node

            // Connect other's last node -> this heap's first node
            aRight._next = bLeft;
            // Example: roots A1, A2, A3 (other) and B1, B2 (this) become the single cycle A1, A2,
            // A3, B1, B2 and back to A1.
            bLeft._prev = aRight;

            // Connect this heap's last node -> other's first node
            aLeft._prev = bRight;
            bRight._next = aLeft;



            // Writes to the Unity console on every merge of two non-empty heaps, which includes
            // every insert into a non-empty heap.
            Debug.Log(string.Format("Comparing {0} with {1}", _min, other._min));
            // On equal values this heap's current minimum is kept.
            this._min = _min.CompareValue(other._min) <= 0 ? _min : other._min;



            // The other heap object is not cleared and still references the spliced nodes.
            _size += other._size;
        }

        /// <summary>
        /// Obtain the min value
        /// </summary>
        /// <returns></returns>
        public TElement GetMin()
        {
            // On an empty heap the default is null, since TElement is constrained to reference
            // types.
            if (!IsEmpty())
            {
                return this._min._value;
            }
            return default(TElement);
        }

        /// <summary>
        /// Recompute _min by scanning the root list starting at the current _min
        /// </summary>
        private void UpdateMin()
        {
            if (IsEmpty())
                return;
            // Only roots are scanned: heap order puts no child below its parent's value, so the
            // minimum is always a root.
            FiboNode<TElement> current = _min;
            FiboNode<TElement> intendedMin = _min;
            while (current._next != _min)
            {
                current = current._next;
                // On equal values the node met first in the walk is kept.
                intendedMin = intendedMin.CompareValue(current) <= 0 ? intendedMin : current;
            }
            _min = intendedMin;
        }

        /// <summary>
        /// Take the minimum element and remove it, restructure the heap.
        /// </summary>
        /// <returns></returns>
        public TElement ExtractMin()
        {
            // An empty heap returns null and leaves _size unchanged.
            if (IsEmpty())
                return default(TElement);
            TElement result = GetMin();

            FiboNode<TElement> removal = _min;
            // one element, remove.
            if (_min == _min._next)
                _min = null;
            else
            {
                // Remove element from list, close off gap
                _min = _min._next;
                // The removed node's two neighbours are linked to each other, taking it out of the
                // root cycle; its own _prev and _next still point into that cycle.
                removal._prev._next = _min;
                _min._prev = removal._prev;
                // Starting from the node after the removed one, UpdateMin finds the true minimum
                // among the remaining roots.
                UpdateMin();
            }

            // From here removal refers to the removed node's first child, the entry point of its
            // circular child list.
            removal = removal._down;

            // Exactly one element leaves; its children were already part of the count.
            _size--;
            // no children, consolidate then return
            if (removal == null)
            {
                // Even without children the roots are consolidated, so after every extraction each
                // rank occurs at most once among the roots.
                Consolidate();
                return result;
            }
            // reRoot walks the child cycle clearing parent links, while newMin tracks the smallest
            // child so the cycle can be wrapped as a heap whose _min is correct.
            FiboNode<TElement> reRoot = removal;
            FiboNode<TElement> newMin = removal;

            reRoot._up = null;

            // Promote all children to root
            while (reRoot._next != removal)
            {
                reRoot = reRoot._next;
                reRoot._up = null;
                newMin = newMin.CompareValue(reRoot) <= 0 ? newMin : reRoot;
            }

            // Merge, then consolidate

            FibonacciHeap<TElement> newHeap = new FibonacciHeap<TElement>(newMin, 0);
            // Merge splices the whole child cycle into the root list; if the removed node had been
            // the only root, the children simply become the roots.
            Merge(newHeap);
            Consolidate();

            return result;
        }

        // Consolidate()
        // Our goal with this method is to merge all root nodes so there are none with the
        // same degree/order.

        protected void Consolidate()
        {
            if (IsEmpty())
                return;
            // levels keeps at most one root per rank, indexed by rank. For _size 10, log2 is about
            // 3.32, Convert.ToInt32 gives 3, and the array has 5 slots for ranks 0 to 4.
            FiboNode<TElement>[] levels = new FiboNode<TElement>[System.Convert.ToInt32(System.Math.Log(this._size, 2)) + 2];
            // The walk starts at _min and runs until it reaches _min again; each root is cut out
            // of the cycle as it is stored.
            FiboNode<TElement> current = _min;

            do
            {
                // A node's rank is its number of direct children and serves as its slot index.
                int rank = current._rank;
                if (levels[rank] == null)
                {
                    // The next sibling is read before _prev and _next are cleared, because once
                    // they are cleared the walk could not continue.
                    FiboNode<TElement> next = current._next;
                    levels[rank] = current;
                    levels[rank]._prev = null;
                    levels[rank]._next = null;
                    current = next;
                }
                else
                {
                    FiboNode<TElement> next = current._next;
                    while (true)
                    {
                        // The smaller value becomes the parent; on a tie the node currently being
                        // walked wins.
                        FiboNode<TElement> parent = current.CompareValue(levels[rank]) <= 0 ? current : levels[rank];
                        // The other tree becomes a child of the parent.
                        FiboNode<TElement> removal = current.CompareValue(levels[rank]) <= 0 ? levels[rank] : current;

                        // Linking raises the parent's rank by one: for example, two rank-1 trees
                        // become one rank-2 tree.
                        parent._rank++;
                        if (parent._down == null)
                        {
                            // A first child forms a single self-linked child cycle.
                            parent._down = removal;
                            removal._up = parent;
                            removal._prev = removal;
                            removal._next = removal;
                        }
                        else
                        {
                            // Add into down double ended circular list
                            FiboNode<TElement> temp = parent._down._prev;
                            // Otherwise the new child is inserted just before the first child,
                            // which places it at the end of the child cycle.
                            parent._down._prev = removal;
                            removal._next = parent._down;
                            removal._prev = temp;
                            temp._next = removal;
                            removal._up = parent;
                        }

                        // The slot is freed because its tree now lives under parent.
                        levels[rank] = null;

                        // Repeat, but at different level of paretn
                        current = parent;
                        // The merged tree continues at the next rank, so links can cascade. For
                        // example, a rank-0 link produces a rank-1 tree, which then links with a
                        // stored rank-1 tree to give a rank-2 tree.
                        rank++;

                        // If parent is not at known rank, insert then conintue on next value
                        if (levels[rank] == null)
                        {
                            // The cascade stops at the first free rank slot.
                            break;
                        }
                    }
                    // The surviving tree is stored in that slot with its sibling links cleared,
                    // and the walk resumes from the sibling saved earlier.
                    levels[rank] = current;
                    current = next;
                    levels[rank]._prev = null;
                    levels[rank]._next = null;

                }
            }
            while (current != _min);

            // The root cycle is rebuilt from the slots in rank order: prev holds the first root
            // found and retrun holds the last root appended.
            FiboNode<TElement> prev = null;
            FiboNode<TElement> retrun = null;
            for (int i = 0; i < levels.Length; i++)
            {
                if (levels[i] != null)
                {
                    if (prev == null)
                    {
                        prev = levels[i];
                        retrun = levels[i];
                    }
                    else
                    {
                        retrun._next = levels[i];
                        levels[i]._prev = retrun;
                        retrun = retrun._next;
                    }
                }
            }

            // Connect last element to the first element to complete the list
            prev._prev = retrun;
            // Linking the last root back to the first closes the circular list.
            retrun._next = prev;

            // On equal values the old minimum may have been linked below another root
            _min = prev;
            // UpdateMin runs from the first rebuilt root to locate the minimum.
            UpdateMin();
        }

        /// <summary>
        /// Returns a digraph in graphviz syntax which can be viewed in Visual Studio Code (with Graphviz Integration Extensions)
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // The drawing starts at the origin.
            return GetGraphviz(0, 0);
        }

        /// <summary>
        /// Provides a visual representation of fibonacci trees
        /// </summary>
        /// <param name="x">Always 0 when being called externally</param>
        /// <param name="y">Always 0 when being called externally</param>
        /// <returns>String</returns>
        private string GetGraphviz(int x, int y)
        {
            string returnString = "digraph G {\n";
            // A separate "min" node stands for the _min pointer.
            returnString += FiboNode<TElement>.GetGraphizNodeAddition("min", "min", x, y);
            if (!IsEmpty())
            {
                FiboNode<TElement> current = this._min;
                // Each root is shifted right by the previous tree's rank plus one, so trees with
                // more children get more horizontal room.
                int xOffset = 0;
                do
                {
                    // Root trees are drawn one level below the min marker.
                    returnString += current.GetGraphiz(x + xOffset, y - 1);
                    xOffset += current._rank + 1;
                    current = current._next;
                }
                while (current != _min && current != _min);
                // This edge connects the min marker to the minimum root.
                returnString += FiboNode<TElement>.GetGraphvizEdgeAddition("min", null, _min.GetGraphvizNodeLabel(), null, label: "");
                current = _min;
                do
                {
                    if (current._next != null)
                    {
                        // For the last root, whose next wraps back to _min, both ends use the "n"
                        // port so the wrap-around edge is drawn over the top; "n" labels next
                        // links.
                        returnString += FiboNode<TElement>.GetGraphvizEdgeAddition(current.GetGraphvizNodeLabel(), current == _min._prev && _min != _min._prev ? "n" : null, current._next.GetGraphvizNodeLabel(), current == _min._prev && _min != _min._prev ? "n" : null, label: "n");
                    }
                    if (current._prev != null)
                    {
                        // The "p" edge from _min to its wrap-around predecessor uses the "s"
                        // ports, so it is drawn underneath.
                        returnString += FiboNode<TElement>.GetGraphvizEdgeAddition(current.GetGraphvizNodeLabel(), current == _min && _min != _min._prev ? "s" : null, current._prev.GetGraphvizNodeLabel(), current == _min && _min != _min._prev ? "s" : null, label: "p");
                    }
                    if (current._up != null)
                    {

                        // Roots normally have no parent, so a "u" edge here shows a root whose
                        // parent link was not cleared.
                        returnString += FiboNode<TElement>.GetGraphvizEdgeAddition(current.GetGraphvizNodeLabel(), null, current._up.GetGraphvizNodeLabel(), null, label: "u");
                    }
                    current = current._next;
                }
                while (current != null && current != _min);
            }
            return returnString + "}";
        }

        // Fibonacci Node
        private class FiboNode<TElem>
        where TElem : System.IComparable<TElem>
        {
            /// <summary>
            /// Previous sibling in the circular list; a single node links to itself.
            /// </summary>
            public FiboNode<TElem> _prev; // Sibling
            public FiboNode<TElem> _next; // Sibling
            public FiboNode<TElem> _up; // Parent
            /// <summary>
            /// First node of the circular child list, or null for a leaf.
            /// </summary>
            public FiboNode<TElem> _down; // Child
            /// <summary>
            /// Marked nodes are drawn in red and copied by the copying constructor; otherwise the
            /// heap never reads this flag.
            /// </summary>
            public bool _marked;
            public TElem _value;
            /// <summary>
            /// Number of direct children, used by Consolidate as the slot index.
            /// </summary>
            public int _rank;


            /// <summary>
            /// Basic node with no parent, no child, and 
            /// setting the current value
            /// </summary>
            /// <param name="value"></param>
            public FiboNode(TElem value)
            {
                _value = value;
                // A new node is a valid one-element circular list on its own.
                _prev = this;
                _next = this;
            }

            /// <summary>
            /// Copy the children of otherParent as a down node, and 
            /// double ended linked list
            /// </summary>
            /// <param name="otherParent"></param>
            /// <param name="currentParent"></param>
            public FiboNode(FiboNode<TElem> otherParent, FiboNode<TElem> currentParent)
            {
                // Builds a deep copy of otherParent's child cycle. This node copies the first
                // child and currentParent takes otherParent's rank, and grandchildren are copied
                // recursively.
                currentParent._rank = otherParent._rank;
                this._value = otherParent._down._value;
                this._up = currentParent;
                this._marked = otherParent._down._marked;
                if (otherParent._down._down != null)
                {
                    // The recursion copies this child's own subtree, with this node as the copy's
                    // parent.
                    this._down = new FiboNode<TElem>(otherParent._down, this);
                }

                // The remaining siblings are copied in order, each appended after the previous
                // copy.
                FiboNode<TElem> current = otherParent._down._next;
                FiboNode<TElem> prev = this;
                while (current != otherParent._down)
                {
                    FiboNode<TElem> temp = prev;
                    prev = new FiboNode<TElem>(current._value);
                    prev._marked = current._marked;
                    prev._up = currentParent;

                    if (current._down != null)
                    {
                        prev._down = new FiboNode<TElem>(current, prev);
                    }

                    temp._next = prev;
                    prev._prev = temp;
                    current = current._next;
                }
                // Links the last copy back to this node, closing the copied child cycle.
                this._prev = prev;
                prev._next = this;
            }

            /// <summary>
            /// Compare the value with another _value
            /// </summary>
            /// <param name="other"></param>
            /// <returns>-1 this is lesser, 1 this is greater, 0 equal </returns>
            public int CompareValue(FiboNode<TElem> other)
            {
                // Follows IComparable: negative, zero or positive. Callers only test for a result
                // of 0 or less.
                return this._value.CompareTo(other._value);
            }

            /// <summary>
            /// Create a unique string for nodes so it can refer to each other 
            /// in graphvizstring
            /// </summary>
            /// <returns></returns>
            public string GetGraphvizNodeLabel()
            {
                // The node ID comes from the value's ToString with an "n" prefix.
                return string.Format("n{0}", this._value);
            }

            /// <summary>
            /// Create a graphviz script addition in string format
            /// </summary>
            /// <param name="node">Label for current node</param>
            /// <param name="label">Display label for current node</param>
            /// <param name="x">x position in graph, must be seeded outside of this function</param>
            /// <param name="y">y position in graph, must be seeded outside of this function</param>
            /// <param name="color">color to be use - optional, ignored if null or not existing</param>
            /// <returns>String formated line for ToString()</returns>
            public static string GetGraphizNodeAddition(string node, string label, int x, int y, string? color = null)
            {
                // The colour text closes the label quote and opens a colour attribute. With label
                // "5" and colour "red" the result is label="5" color="red".
                string colorString = color == null ? "" : "\" color=\"" + color;
                // The "!" after the coordinates asks Graphviz to keep the node at that fixed
                // position.
                return string.Format("{0}[label=\"{1}{2}\" pos=\"{3},{4}!\"]\n", node, label, colorString, x, y);
            }

            /// <summary>
            /// Create a graphviz draw edge
            /// </summary>
            /// <param name="from">From node Label</param>
            /// <param name="fromDir">dir to pull line from the node (n,s,e,w)</param>
            /// <param name="to">To Node Label</param>
            /// <param name="toDir">dir to pull line from the to (n,s,e,w)</param>
            /// <param name="label">display label text next to the line</param>
            /// <returns>format string of the draw edge for graphviz</returns>
            public static string GetGraphvizEdgeAddition(string from, string? fromDir, string to, string? toDir, string label)
            {
                string fromLabel = fromDir == null ? "" : ":" + fromDir;
                string toLabel = toDir == null ? "" : ":" + toDir;
                // Example: from "n3", direction "s", to "n7", no direction and label "p" give the
                // line n3:s -> n7 [label="p"].
                return from + fromLabel + " -> " + to + toLabel + " [label=\"" + label + "\"]\n";
            }


            /// <summary>
            /// Create the graphviz scripts when draw an emmdedding
            /// </summary>
            /// <param name="x">x position in embedded graph, must be seeded outside of this function</param>
            /// <param name="y">y position in embedded graph, must be seeded outside of this function</param>
            /// <returns>format string of the draw edge for graphviz</returns>
            public string GetGraphiz(int x, int y)
            {
                // Each node and its subtree are emitted as a nested subgraph.
                string returnString = "subgraph {\n";
                returnString += GetGraphizNodeAddition(GetGraphvizNodeLabel(), _value.ToString(), x, y, _marked ? "red" : null);
                if (_down != null)
                {
                    FiboNode<TElem> current = _down;
                    int xOffset = 0;
                    do
                    {
                        returnString += current.GetGraphiz(x + xOffset, y - 1);
                        // Child subtrees are laid out to the right of each other using the same
                        // rank-plus-one spacing as the roots.
                        xOffset += current._rank + 1;
                        current = current._next;
                    }
                    while (current != null && current != _down);
                    // A single "d" edge connects the parent to its first child only; the other
                    // children are reached through "s" sibling edges.
                    returnString += GetGraphvizEdgeAddition(GetGraphvizNodeLabel(), null, _down.GetGraphvizNodeLabel(), null, label: "d");
                    current = _down;
                    do
                    {
                        if (current._next != null)
                        {
                            returnString += GetGraphvizEdgeAddition(current.GetGraphvizNodeLabel(), current == _down._prev && _down != _down._prev ? "n" : null, current._next.GetGraphvizNodeLabel(), current == _down._prev && _down != _down._prev ? "n" : null, label: "s");
                        }
                        if (current._prev != null)
                        {
                            returnString += GetGraphvizEdgeAddition(current.GetGraphvizNodeLabel(), current == _down && _down != _down._prev ? "s" : null, current._prev.GetGraphvizNodeLabel(), current == _down && _down != _down._prev ? "s" : null, label: "p");
                        }
                        if (current._up != null)
                        {

                            returnString += GetGraphvizEdgeAddition(current.GetGraphvizNodeLabel(), null, current._up.GetGraphvizNodeLabel(), null, label: "u");
                        }
                        current = current._next;
                    }
                    while (current != null && current != _down);
                }
                return returnString + "}\n";
            }

        }
    }
}
