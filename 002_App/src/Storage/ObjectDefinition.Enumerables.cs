using System;
using System.Collections;
using System.Collections.Generic;
using LogExpressions;
using ModelElements;
using Properties2;

namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// Enumerates Owner's export logs in the order of their getters (Resource Usage first,
        /// History last), skipping any that are not created. Built with State -2 by
        /// EnumerateStateTables; GetEnumerator hands out this instance once on its own thread and
        /// fresh instances otherwise. The list is taken at the first MoveNext.
        /// </summary>
        private sealed class PropertyEnumerable : IEnumerable<ExportLogBase>, IEnumerator<ExportLogBase>
        {
            private int State;
            private readonly int ManagedThreadId;
            public ObjectDefinition Owner;
            private List<ExportLogBase> items;
            private int position;
            private ExportLogBase current;

            public PropertyEnumerable(int state)
            {
                State = state;
                ManagedThreadId = Environment.CurrentManagedThreadId;
            }

            public IEnumerator<ExportLogBase> GetEnumerator()
            {
                // Only while State is -2 (never enumerated, or disposed) and on the creating
                // thread is this instance handed out. Every other call gets a fresh enumerator, so
                // two loops over one enumerable never share position or items.
                if (State == -2 && ManagedThreadId == Environment.CurrentManagedThreadId)
                {
                    State = 0;
                    return this;
                }
                // The fresh enumerator takes Owner as it is now, and starts at State 0 so its
                // first MoveNext builds its own list.
                PropertyEnumerable enumerator = new PropertyEnumerable(0);
                enumerator.Owner = Owner;
                return enumerator;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public ExportLogBase Current => current;

            object IEnumerator.Current => current;

            public bool MoveNext()
            {
                if (State == 0)
                {
                    // The list is built once per enumerator, so changes to Owner after the first
                    // MoveNext are not seen.
                    items = new List<ExportLogBase>();
                    Collect(Owner, items);
                    position = 0;
                    State = 1;
                }
                // State -1 (end reached) and -2 (disposed) fail the first test before items is
                // read. Items is null after Dispose, so MoveNext then returns false instead of
                // throwing.
                if (State != 1 || position >= items.Count)
                {
                    State = -1;
                    current = null;
                    return false;
                }
                current = items[position++];
                return true;
            }

            internal static void Collect(ObjectDefinition owner, List<ExportLogBase> into)
            {
                // The array order is the enumeration order. Each getter is called once per
                // Collect.
                ExportLogBase[] logs = new ExportLogBase[]
                {
                    owner.GetStatisticsTable(), owner.GetEventTable(), owner.GetStateTable(), owner.GetCounterTable(),
                    owner.GetTimerTable(), owner.GetQueueTable(), owner.GetResourceTable(), owner.GetEntityTable(),
                    owner.GetRouteTable(), owner.GetValueTable(), owner.GetFlagTable(), owner.GetSummaryTable(),
                    owner.GetLogTable(), owner.GetMetricTable(), owner.GetHistoryTable()
                };
                foreach (ExportLogBase log in logs)
                {
                    // Logs that are not created come back null and are skipped. If none exist, the
                    // sequence is empty.
                    if (log != null)
                    {
                        into.Add(log);
                    }
                }
            }

            public void Reset()
            {
                // To enumerate again, call GetEnumerator for a new enumerator.
                throw new NotSupportedException();
            }

            public void Dispose()
            {
                // Going back to -2 lets GetEnumerator hand this instance out again on its own
                // thread.
                State = -2;
                items = null;
            }
        }

        /// <summary>
        /// Enumerates everything of Owner that binds to tables: its tables (GetScheduleHelper)
        /// first, then its export logs as PropertyEnumerable lists them. Same State protocol as
        /// PropertyEnumerable.
        /// </summary>
        private sealed class CombinedEnumerable : IEnumerable<ITableBindingManager>, IEnumerator<ITableBindingManager>
        {
            private int State;
            private readonly int ManagedThreadId;
            public ObjectDefinition Owner;
            private List<ITableBindingManager> items;
            private int position;
            private ITableBindingManager current;

            public CombinedEnumerable(int state)
            {
                State = state;
                ManagedThreadId = Environment.CurrentManagedThreadId;
            }

            public IEnumerator<ITableBindingManager> GetEnumerator()
            {
                if (State == -2 && ManagedThreadId == Environment.CurrentManagedThreadId)
                {
                    State = 0;
                    return this;
                }
                CombinedEnumerable enumerator = new CombinedEnumerable(0);
                enumerator.Owner = Owner;
                return enumerator;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public ITableBindingManager Current => current;

            object IEnumerator.Current => current;

            public bool MoveNext()
            {
                if (State == 0)
                {
                    items = new List<ITableBindingManager>();
                    // Without a schedule helper, only the export logs are listed.
                    if (Owner.GetScheduleHelper() != null)
                    {
                        foreach (global::Tables.BoundTable table in Owner.GetScheduleHelper())
                        {
                            items.Add(table);
                        }
                    }
                    // The logs come after all tables, in Collect's order.
                    List<ExportLogBase> logs = new List<ExportLogBase>();
                    PropertyEnumerable.Collect(Owner, logs);
                    foreach (ExportLogBase log in logs)
                    {
                        items.Add(log);
                    }
                    position = 0;
                    State = 1;
                }
                // Disposing mid-loop ends the loop here, because State -2 fails the first test
                // before the null items is read.
                if (State != 1 || position >= items.Count)
                {
                    State = -1;
                    current = null;
                    return false;
                }
                current = items[position++];
                return true;
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
                State = -2;
                items = null;
            }
        }

        /// <summary>
        /// Enumerates Owner's elements (Elements) that match every filter given: ElementName is the
        /// element name (null or empty: any name; compared ordinally, ignoring case, as model names
        /// are), ElementType the element class (null: any; subclasses match) and ElementGuid the
        /// id of a user-defined element definition (Guid.Empty: any). Nothing is searched until
        /// the first MoveNext, which filters a copy of the list. Same State protocol as
        /// PropertyEnumerable.
        /// </summary>
        private sealed class FilteredElementEnumerable : IEnumerable<ModelElement>, IEnumerator<ModelElement>
        {
            private int State;
            private readonly int ManagedThreadId;
            public ObjectDefinition Owner;
            public string ElementName;
            public Type ElementType;
            public Guid ElementGuid;
            private List<ModelElement> items;
            private int position;
            private ModelElement current;

            public FilteredElementEnumerable(int state)
            {
                State = state;
                ManagedThreadId = Environment.CurrentManagedThreadId;
            }

            public IEnumerator<ModelElement> GetEnumerator()
            {
                if (State == -2 && ManagedThreadId == Environment.CurrentManagedThreadId)
                {
                    State = 0;
                    return this;
                }
                FilteredElementEnumerable enumerator = new FilteredElementEnumerable(0);
                enumerator.Owner = Owner;
                enumerator.ElementName = ElementName;
                enumerator.ElementType = ElementType;
                // The filters are copied now, so changing the enumerable's fields later does not
                // affect this enumerator.
                enumerator.ElementGuid = ElementGuid;
                return enumerator;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public ModelElement Current => current;

            object IEnumerator.Current => current;

            public bool MoveNext()
            {
                if (State == 0)
                {
                    items = new List<ModelElement>();
                    // A null Elements gives an empty sequence rather than an error.
                    if (Owner.Elements != null)
                    {
                        foreach (ModelElement element in Owner.Elements)
                        {
                            if (Matches(element))
                            {
                                items.Add(element);
                            }
                        }
                    }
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

            private bool Matches(ModelElement element)
            {
                // Null entries in Elements never match, even with no filters set.
                if (element == null)
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(ElementName) && !string.Equals(element.InstanceName, ElementName, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                if (ElementType != null && !ElementType.IsInstanceOfType(element))
                {
                    return false;
                }
                // With a Guid filter, an element whose definition is not an ElementDefinition, or
                // is null, never matches.
                if (ElementGuid != Guid.Empty)
                {
                    global::Definitions.ElementDefinition userDefined = element.definition as global::Definitions.ElementDefinition;
                    if (userDefined == null || userDefined.GetDefinitionId() != ElementGuid)
                    {
                        return false;
                    }
                }
                return true;
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
                // Reset to -2 as in PropertyEnumerable, so any later MoveNext returns false.
                State = -2;
                items = null;
            }
        }
    }
}
