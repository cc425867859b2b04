namespace ComponentExtensions
{
    using System.Collections.Generic;

    /// <summary>
    /// Binary min-heap kept in a list. Each item records its own slot, so it can be removed or
    /// repositioned without a search. After a dequeue the root slot is left empty ("not
    /// normalized") and is refilled lazily by the next Enqueue or Dequeue, which saves one sift per
    /// dequeue/enqueue pair.
    /// </summary>
    internal abstract class
    PriorityQueueBase<TItem, TPriority>
    where TItem : class
    {
        /// <summary>
        /// Initial list capacity only; the list still grows past it.
        /// </summary>
        private const int BuffSize = 4096;
        private readonly List<TItem> list = new List<TItem>(BuffSize);

        /// <summary>
        /// False while slot 0 is the empty hole left by Dequeue; live items then occupy slots 1 to
        /// lastOrdered.
        /// </summary>
        private bool isNormalized;
        private int  count;
        /// <summary>
        /// Index of the last occupied heap slot. The list itself may hold more slots than this.
        /// </summary>
        private int  lastOrdered;

        // Abstract functions to be defined for the subclass

        protected abstract void AssignHeapIndex(TItem item, int heapIndex); // Encapsulation of operation specific to the subclass items

        /// <summary>
        /// Must return the slot last given to the item through AssignHeapIndex. Remove and
        /// BubbleUp(item) rely on it to find the item in O(1).
        /// </summary>
        protected abstract int GetHeapIndex(TItem item); // Encapsulation of operation specific to the subclass items

        protected abstract TPriority GetPriorityOf(TItem item); // Encapsulation of operation specific to the subclass items

        protected abstract TPriority UnknownPriority { get; } // What to return if the heap is empty for the subclass type

        protected abstract TPriority MinimumOf(TPriority a,
                                               TPriority b); // Encapsulation of operation specific to the subclass items

        /// <summary>
        /// Negative when x should come out before y. Sifting stops on equality, so equal items are
        /// not moved past each other.
        /// </summary>
        protected abstract int Compare(TItem x,
                                       TItem y); // Encapsulation of operation specific to the subclass items

        /// <summary>
        ///     Returns the number of nodes in the queue.
        ///     O(1)
        /// </summary>
        public int Count => this.count;

        /// <summary>
        /// This is the backing list itself. Slot 0 is null while the heap is not normalized, and
        /// slots past lastOrdered may hold cleared entries.
        /// </summary>
        public List<TItem> Items => this.list;

        /// <summary>
        ///     Removes all items and resets the state so we can start fresh.
        /// </summary>
        public void Clear()
        {
            this.list.Clear();
            this.count        = 0;
            this.isNormalized = false;
            this.lastOrdered  = 0;
        }

        /// <summary>
        ///     Add an item to the heap.
        ///     Returns the first item in the queue.
        ///     O(log n)
        /// </summary>
        public TItem Enqueue(TItem item)
        {
            ++this.count;

            // First item into an empty heap. Slot 0 may still exist from earlier use because
            // Remove does not shrink the list, so it is overwritten rather than added.
            if (this.count == 1)
            {
                this.lastOrdered = 0;

                if (this.list.Count == 0)
                {
                    this.list.Add(item);
                }
                else
                {
                    this.list[0] = item;
                }

                this.AssignHeapIndex(item, 0);
            }
            else
            {
                if (this.isNormalized)
                {
                    ++this.lastOrdered;

                    // Reuse a leftover slot when the list is already long enough; otherwise grow
                    // the list.
                    if (this.list.Count < this.count)
                    {
                        this.list.Add(item);
                    }
                    else
                    {
                        this.list[this.lastOrdered] = item;
                    }

                    this.AssignHeapIndex(item, this.lastOrdered);
                    this.BubbleUp(this.lastOrdered);
                }
                else
                {
                    // Fill the hole left by the previous Dequeue with the new item and sift it
                    // down. This takes the place of the move of the last item that Dequeue
                    // skipped.
                    this.list[0] = item;
                    this.AssignHeapIndex(item, 0);
                    this.BubbleDown(0);
                }
            }

            // Every path above leaves slot 0 occupied.
            this.isNormalized = true;

            var result = this.list[0];

            if (result == null)
            {
                throw new System.InvalidOperationException(
                                                           "Somehow have a null first item even though we just added something");
            }

            return result;
        }

        public TItem Dequeue() => this.Dequeue(out _);

        /// <summary>
        ///     Removes the first item from the queue (which is the one with the lowest priority value),
        ///     and returns it together with the priority of the new first item.
        ///     O(log n)
        /// </summary>
        public TItem Dequeue(out TPriority newFirstPriority)
        {
            if (this.count == 0)
            {
                throw new System.InvalidOperationException("No items on the heap");
            }

            // The previous Dequeue left slot 0 empty. Close the hole with the last item and sift
            // it down before taking the new root.
            if (this.isNormalized == false)
            {
                this.list[0] = this.list[this.lastOrdered];
                this.list.RemoveAt(this.lastOrdered);

                var firstItem = this.list[0];

                if (firstItem == null)
                {
                    throw new System.InvalidOperationException("First item was null after bubbling");
                }

                this.AssignHeapIndex(firstItem, 0);
                --this.lastOrdered;
                this.BubbleDown(0);
            }

            var item = this.list[0];

            if (item == null)
            {
                throw new System.InvalidOperationException("First item was null for normalized heap");
            }

            // Slot 0 is left empty instead of being refilled now; the next Enqueue or Dequeue
            // fills it.
            this.list[0] = default;
            --this.count;

            // With nothing left, the list is emptied so the next Enqueue starts at slot 0 in
            // normalized state.
            if (this.count == 0)
            {
                this.list.Clear();
                this.isNormalized = true;
            }
            else
            {
                this.isNormalized = false;
            }

            newFirstPriority = this.NextPriority();

            return item;
        }

        /// <summary>
        ///     Removes a specific item from the queue and returns the priority of the new first item.
        ///     O(log n)
        /// </summary>
        public void Remove(TItem item, out TPriority newFirstPriority)
        {
            // The last item fills the removed item's slot.
            var heapIndex = this.GetHeapIndex(item);
            var lastItem  = this.list[this.lastOrdered];

            if (lastItem == null)
            {
                throw new System.InvalidOperationException("last item was null");
            }

            this.list[this.lastOrdered] = default;
            --this.count;
            --this.lastOrdered;

            // Skipped when the removed item sat in the last slot, since then nothing else has to
            // move.
            if (heapIndex <= this.lastOrdered)
            {
                this.list[heapIndex] = lastItem;
                this.AssignHeapIndex(lastItem, heapIndex);

                // Now bubble it up or down until it's where it should be
                TItem parentItem = null;

                if (heapIndex > 0)
                {
                    var parentIndex = (heapIndex - 1) / 2;
                    parentItem = this.list[parentIndex];
                }

                // The moved item may belong above or below its new slot, so it is compared with
                // its parent to pick the direction.
                if (parentItem != null && this.Compare(lastItem, parentItem) < 0)
                {
                    this.BubbleUp(heapIndex);
                }
                else
                {
                    this.BubbleDown(heapIndex);
                }
            }

            newFirstPriority = this.NextPriority();
        }

        /// <summary>
        ///     This function should be called when the priority of an item changes.
        ///     It moves the item to its correct position in the heap.
        ///     O(log n)
        /// </summary>
        public void BubbleUp(TItem item)
        {
            TPriority ignoredResult;

            this.BubbleUp(item, out ignoredResult);
        }

        /// <summary>
        ///     This function should be called when the priority of an item changes.
        ///     It moves the item to its correct position in the heap and returns the priority
        ///     of the first item.
        ///     O(log n)
        /// </summary>
        public void BubbleUp(TItem item,
                             out TPriority priority)
        {
            // The root can only move down. Other items move up if they now come before their
            // parent, and down otherwise.
            var heapIndex = this.GetHeapIndex(item);

            if (heapIndex == 0)
            {
                this.BubbleDown(0);
            }
            else
            {
                var parentIndex = (heapIndex - 1) / 2;
                var parent      = this.list[parentIndex];

                if (parent != null && this.Compare(item, parent) < 0)
                {
                    this.BubbleUp(heapIndex);
                }
                else
                {
                    this.BubbleDown(heapIndex);
                }
            }

            priority = this.NextPriority();
        }

        /// <summary>
        ///     Returns the priority of the next item just by doing a simple check of the contents of the heap.
        ///     If the queue is empty, the priority of "unknown" items is returned.
        ///     O(1)
        /// </summary>
        private TPriority NextPriority()
        {
            if (this.count == 0)
            {
                return this.UnknownPriority;
            }

            if (this.isNormalized)
            {
                var first = this.list[0];

                if (first == null)
                {
                    throw new System.InvalidOperationException(
                                                               "Unexpected Null item at index 0 at next priority value");
                }

                return this.GetPriorityOf(first);
            }

            // With slot 0 empty, the smallest item is one of its two children, so the lower of
            // slots 1 and 2 is reported.
            var item = this.list[1];

            if (item == null)
            {
                throw new System.InvalidOperationException(
                                                           "Unexpected Null item at index 1 at next priority value");
            }

            var result = this.GetPriorityOf(item);

            // Slot 2 is occupied only when at least two items remain.
            if (this.count >= 2)
            {
                item = this.list[2];

                if (item == null)
                {
                    throw new System.InvalidOperationException(
                                                               "Unexpected Null item at index 2 at next priority value");
                }

                result = this.MinimumOf(result, this.GetPriorityOf(item));
            }

            return result;
        }

        /// <summary>
        ///     Moves an item down the heap until neither of its children should come before it.
        /// </summary>
        private void BubbleDown(int index)
        {
            // The moving item is held aside while smaller children shift up into the gap, and it
            // is written once at its final slot.
            var movingIndex = index;

            var movingItem = this.list[movingIndex];

            if (movingItem == null)
            {
                throw new System.InvalidOperationException("Unexpected Null item at bubble down");
            }

            var childLeftIndex = 2 * movingIndex + 1;

            while (childLeftIndex <= this.lastOrdered)
            {
                var firstChild = this.list[childLeftIndex];

                if (firstChild == null)
                {
                    throw new System.InvalidOperationException("Unexpected Null left child at bubble down");
                }

                // Compare to see which of our 2 children should be first
                var secondIndex = childLeftIndex + 1;

                if (secondIndex > this.lastOrdered) // We only have the first child, so just compare with it
                {
                    if (this.Compare(movingItem, firstChild) <= 0)
                    {
                        break; // We have a lower priority value than the first item, so we are in the correct spot
                    }

                    this.list[movingIndex] = firstChild;
                    this.AssignHeapIndex(firstChild, movingIndex);
                    movingIndex            = childLeftIndex;
                    childLeftIndex         = 2 * movingIndex + 1;
                    continue;
                }

                var secondChild = this.list[secondIndex];

                if (secondChild == null)
                {
                    throw new System.InvalidOperationException("Unexpected Null right child at bubble down");
                }

                // On a tie the left child is taken.
                if (this.Compare(firstChild, secondChild) <= 0)
                {
                    // First child has lower priority value
                    if (this.Compare(movingItem, firstChild) <= 0)
                    {
                        break; // We have a lower priority value than the first item, so we are in the correct spot
                    }

                    this.list[movingIndex] = firstChild;
                    this.AssignHeapIndex(firstChild, movingIndex);
                    movingIndex    = childLeftIndex;
                    childLeftIndex = 2 * movingIndex + 1;
                    continue;
                }

                // Second child has lower priority value

                if (this.Compare(movingItem, secondChild) <= 0)
                {
                    break; // We have a lower priority value than the second item, so we are in the correct spot
                }

                this.list[movingIndex] = secondChild;
                this.AssignHeapIndex(secondChild, movingIndex);
                movingIndex    = secondIndex;
                childLeftIndex = 2 * movingIndex + 1;
            }

            // Put the item back to where it should go if necessary.

            if (movingIndex == index)
            {
                return;
            }

            this.list[movingIndex] = movingItem;
            this.AssignHeapIndex(movingItem, movingIndex);
        }

        /// <summary>
        ///     Moves an item up the heap until its parent should come before it.
        /// </summary>
        private void BubbleUp(int index)
        {
            var movingIndex = index;

            var movingItem = this.list[movingIndex];

            if (movingItem == null)
            {
                throw new System.InvalidOperationException("Unexpected Null item at bubble down");
            }

            while (movingIndex > 0)
            {
                // Compare to the parent
                var parentIndex = (movingIndex - 1) / 2;
                var parentItem  = this.list[parentIndex];

                // Within the heap a null parent can only be the emptied slot 0; the item stops
                // below it instead of moving into it.
                if (parentItem == null || this.Compare(movingItem, parentItem) >= 0)
                {
                    break; // Exit while
                }

                this.list[movingIndex] = parentItem;
                this.AssignHeapIndex(parentItem, movingIndex);
                movingIndex = parentIndex;
            }

            // Put the item back to where it should go if necessary.
            if (movingIndex == index)
            {
                return;
            }

            this.list[movingIndex] = movingItem;
            this.AssignHeapIndex(movingItem, movingIndex);
        }

        public bool IsNormalized => this.isNormalized;

        /// <summary>
        /// Returns null for slots past the end of the list, and also for empty slots within it.
        /// </summary>
        public TItem ItemAt(int index)
        {
            if (index >= this.list.Count)
            {
                return null;
            }

            return this.list[index];
        }

        /// <summary>
        /// Checks that the occupied slots match count and that no parent comes after either of its
        /// children.
        /// </summary>
        public bool IsValidHeap()
        {
            if (this.count == 0)
            {
                return true;
            }

            var start = 0;

            if (this.isNormalized == false)
            {
                start = 1;
            }

            // Example: not normalized with lastOrdered 4 means slots 1 to 4 are used, so count
            // must be 4.
            if (this.lastOrdered + 1 - start != this.count)
            {
                return false;
            }

            for (var i = start; i <= this.lastOrdered; ++i)
            {
                var parent = this.list[i];

                var childLeftIndex = 2 * i + 1;

                if (childLeftIndex <= this.lastOrdered)
                {
                    var firstChild = this.list[childLeftIndex];

                    if (parent == null || firstChild == null)
                    {
                        return false;
                    }

                    if (this.Compare(parent, firstChild) > 0)
                    {
                        return false;
                    }

                    // Child number 2
                    var secondIndex = childLeftIndex + 1;

                    if (secondIndex <= this.lastOrdered)
                    {
                        var secondChild = this.list[secondIndex];

                        if (secondChild == null)
                        {
                            return false;
                        }

                        if (this.Compare(parent, secondChild) > 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Once a slot lacks a second child, every later slot has no children, so
                        // nothing more needs checking.
                        return true; // Done checking so no need to go around again
                    }
                }
                else
                {
                    return true; // Done checking so no need to go around again
                }
            }

            return true;
        }
    }
}
