/*
 * Keeps the ordered list of default tuples that belong to one repeating property definition,
 * together with a flag that is persisted as UseZeroTuplesWhenInstantiating. Every insert or
 * removal, including those made while loading XML, goes through the InsertItem and RemoveItem
 * overrides, which tell the owning definition that its defaults changed. The list is saved as a
 * DefaultTuples element that carries the flag as an attribute and holds one child per tuple.
 * ReadFrom rebuilds the list from that element. Callers outside this class reach it through
 * IRepeatGroupDefaultTuples, whose members are implemented explicitly or by Create and Remove.
 */
namespace AllocationModel
{
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Xml;
    using System.Collections;
    using GalteZa;
    using Bindings;
    using ModelElements;
    using Xml;

    /// <summary>
    /// Default tuples used for a repeat group. Any property that does not have a default (explicit or internal) will be given the following value.
    /// </summary>
    class DefaultTupleCollection : Collection<DefaultTuple>, IRepeatGroupDefaultTuples
    {
        #region Private fields
        /// <summary>
        /// The owning definition is handed to every tuple that Create makes, and it is notified
        /// after each insert and each removal.
        /// </summary>
        private readonly RepeatingPropertyDefinition RepeatDefinition;
        /// <summary>
        /// Has no effect on serialization except deciding whether an empty list still writes its
        /// element.
        /// </summary>
        private bool useZeroTuplesWhenInstantiating;
        #endregion

        #region Construction, serialization, deserialization
        private const string DefaultTuplesElementName = "DefaultTuples";
        public DefaultTupleCollection(RepeatingPropertyDefinition RepeatDefinition)
        {
            this.RepeatDefinition = RepeatDefinition;
        }

        /// <summary>
        /// Writes the collection only when it holds tuples or zero tuples are used when instantiating.
        /// </summary>
        public void WriteXml(XmlWriter writer, ItemsDocumentWriter context)
        {
            // An empty list with the flag off writes no element at all, so reading it back through
            // ReadFrom gives null rather than an empty collection.
            if(this.Count > 0 || this.GetUseZeroTuples())
            {
                writer.WriteStartElement(DefaultTuplesElementName);
                XmlFormatter.WriteBoolAttributeIfTrue(writer, "UseZeroTuplesWhenInstantiating", this.GetUseZeroTuples());
                // A tuple with no values writes nothing, so the element may hold fewer children
                // than Count and a reload gives a shorter list.
                foreach (DefaultTuple tuple in this)
                    tuple.WriteXml(writer, context);

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Deserializes corresponding node.
        /// </summary>
        public bool ReadXml(XmlReader reader, XmlReadContext context, RepeatingPropertyDefinition RepeatDefinition)
        {
            // The first callback reads the attribute and the second handles each child element. A
            // child gives false when DefaultTuple.ReadFrom returns null, which happens when the
            // child's name is not DefaultTuple or the definition is null. Each Add goes through
            // InsertItem, so every loaded tuple raises its own change notification.
            return XmlFormatter.ReadSimpleElement(
                reader,
                DefaultTuplesElementName,
                xr => XmlFormatter.ReadBoolAttribute(reader, "UseZeroTuplesWhenInstantiating", value => this.SetUseZeroTuples(value)),
                xr =>
                {
                    var tuple = DefaultTuple.ReadFrom(xr, context, RepeatDefinition);
                    if (tuple != null)
                    {
                        this.Add(tuple);
                        return true;
                    }
                    return false;
                });
        }

        /// <summary>
        /// Deserializes corresponding node.
        /// </summary>
        public static DefaultTupleCollection ReadFrom(XmlReader reader, XmlReadContext context, RepeatingPropertyDefinition RepeatDefinition)
        {
            // Returns null when the reader is not on a DefaultTuples element, so callers must
            // treat null as "no element here".
            if (reader.Name == DefaultTuplesElementName)
            {
                var gridObject = new DefaultTupleCollection(RepeatDefinition);
                gridObject.ReadXml(reader, context, RepeatDefinition);
                return gridObject;
            }
            return null;
        }
        #endregion

        public bool GetUseZeroTuples()
        {
            return this.useZeroTuplesWhenInstantiating;
        }

        public void SetUseZeroTuples(bool value)
        {
            this.useZeroTuplesWhenInstantiating = value;
        }

        /// <summary>
        /// The interface indexer gives the stored DefaultTuple typed as the interface, so
        /// out-of-range indexes throw as they do for Collection&lt;T&gt;.
        /// </summary>
        IRepeatGroupDefaultTuple IDorvetecCollection<IRepeatGroupDefaultTuple>.this[int index]
        {
            get { return base[index]; }
        }

        IEnumerator<IRepeatGroupDefaultTuple> IEnumerable<IRepeatGroupDefaultTuple>.GetEnumerator()
        {
            // Returns the collection's own IEnumerator<DefaultTuple>, which converts to the
            // interface type through the covariance of IEnumerator<T>.
            return this.GetEnumerator();
        }

        #region IMutableRepeatGroupDefaultTuples
        /// <summary>
        /// Creates default tuple.
        /// </summary>
        public IRepeatGroupDefaultTuple Create()
        {
            // The new tuple starts with no values. Add reaches InsertItem, so the definition is
            // notified before the tuple is returned.
            var tuple = new DefaultTuple(this.RepeatDefinition);
            this.Add(tuple);
            return tuple;
        }
        /// <summary>
        /// Removes default tuple.
        /// </summary>
        public bool Remove(IRepeatGroupDefaultTuple defaultTuple)
        {
            // An argument that is not a DefaultTuple becomes null after the as cast. It is then
            // searched for as null, so it removes nothing unless the list holds a null entry.
            return base.Remove(defaultTuple as DefaultTuple);
        }
        /// <summary>
        /// Inserts a default tuple.
        /// </summary>
        protected override void InsertItem(int index, DefaultTuple newDefaultTuple)
        {
            // The base insert runs first, so any listener reacting to the notification already
            // sees the new tuple in the list.
            base.InsertItem(index, newDefaultTuple);
            this.RepeatDefinition.NotifyDefaultsChanged();
        }

        /// <summary>
        /// Removes a default tuple.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            // Removal happens before the notification, just as insertion does, so listeners see
            // the list after the change.
            base.RemoveItem(index);
            this.RepeatDefinition.NotifyDefaultsChanged();
        }
        /// <summary>
        /// Removes a range of default tuples.
        /// </summary>
        public void RemoveRange(int index, int count)
        {
            // Removes at the same index count times because later items shift down. For example,
            // index 2 and count 3 remove the original items 2, 3 and 4, each with its own
            // notification. If index plus count passes Count, RemoveAt throws partway and the
            // tuples already removed stay removed.
            for (int i = 0; i < count; i++)
                this.RemoveAt(index);
        }
        #endregion
    }
}
