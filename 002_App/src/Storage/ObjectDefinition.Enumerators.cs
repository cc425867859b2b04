using System;
using System.Collections;
using System.Collections.Generic;

namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// Enumerates Owner's placed objects (ModelObjects), from a copy taken at the first
        /// MoveNext. Built with State -2 by EnumerateModelObjects; GetEnumerator hands out this
        /// instance once on its own thread and fresh instances otherwise.
        /// </summary>
        private sealed partial class ElementEnumerator
        {
            private int State;
            private readonly int ManagedThreadId;
            public ObjectDefinition Owner;
            private List<IExportContext2> items;
            private int position;
            private IExportContext2 current;

            public ElementEnumerator(int state)
            {
                State = state;
                ManagedThreadId = Environment.CurrentManagedThreadId;
            }

            IExportContext2 IEnumerator<IExportContext2>.Current => current;

            object IEnumerator.Current => current;

            bool IEnumerator.MoveNext()
            {
                if (State == 0)
                {
                    items = new List<IExportContext2>(Owner.ModelObjects);
                    position = 0;
                    State = 1;
                }
                // State -2 also ends here. MoveNext called before GetEnumerator or after Dispose
                // returns false without reading items, which may be null.
                if (State != 1 || position >= items.Count)
                {
                    State = -1;
                    current = null;
                    return false;
                }
                current = items[position++];
                return true;
            }

            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            void IDisposable.Dispose()
            {
                State = -2;
                items = null;
            }
        }

        /// <summary>
        /// Enumerates the definitions derived from Root, at any depth (its Children, then theirs,
        /// depth first), from a list taken at the first MoveNext.
        /// </summary>
        private sealed class ChildFacilityEnumerator : IEnumerable<ObjectDefinition>, IEnumerator<ObjectDefinition>
        {
            private int State;
            private readonly int ManagedThreadId;
            public ObjectDefinition Root;
            private List<ObjectDefinition> items;
            private int position;
            private ObjectDefinition current;

            public ChildFacilityEnumerator(int state)
            {
                State = state;
                ManagedThreadId = Environment.CurrentManagedThreadId;
            }

            public IEnumerator<ObjectDefinition> GetEnumerator()
            {
                // Only the first call, on the building thread, reuses this instance. Any other
                // call gets a fresh enumerator with the same Root, so two loops never share
                // position or items.
                if (State == -2 && ManagedThreadId == Environment.CurrentManagedThreadId)
                {
                    State = 0;
                    return this;
                }
                ChildFacilityEnumerator enumerator = new ChildFacilityEnumerator(0);
                enumerator.Root = Root;
                return enumerator;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public ObjectDefinition Current => current;

            object IEnumerator.Current => current;

            public bool MoveNext()
            {
                if (State == 0)
                {
                    items = new List<ObjectDefinition>();
                    // Root itself is not listed. The list is pre-order: children A (holding A1)
                    // and B give A, A1, B.
                    Collect(Root, items);
                    position = 0;
                    State = 1;
                }
                if (State != 1 || position >= items.Count)
                {
                    State = -1;
                    current = null;
                    return false;
                }
                current = items[position++];
                return true;
            }

            private static void Collect(ObjectDefinition definition, List<ObjectDefinition> into)
            {
                if (definition.Children == null)
                {
                    return;
                }
                foreach (ObjectDefinition child in definition.Children)
                {
                    into.Add(child);
                    Collect(child, into);
                }
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
                // Going back to -2 lets a later GetEnumerator on the same thread hand out this
                // instance again.
                State = -2;
                items = null;
            }
        }
    }
}
