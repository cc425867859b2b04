using AllocationModel;

using Buffers;

using PropertyGrid;

using Support;

using System;

using System.Collections;

using System.Collections.Generic;

using System.ComponentModel;

using System.Linq;

using System.Xml;

using Storage;

using Xml;

namespace Properties2
{
    /// <summary>
    /// The <see cref="RoutingDependencyList"/> object is a <see cref="BindingList{T}"/> 
    /// of <see cref="RoutingDependency"/> instances. It implements the <see cref="T:System.ComponentModel.ITypedList" /> and
    /// <see cref="IBindingSource"/> interfaces and observes its
    /// <see cref="ObjectDefinition"/>.
    /// </summary>
    internal sealed class RoutingDependencyList : BindingList<RoutingDependency>, IBindingSource, IDisposable, ITypedList
    {
        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="RoutingDependencyList"/>.
        /// </summary>
        /// <param name="model">
        /// The <see cref="ObjectDefinition"/> with which this
        /// <see cref="RoutingDependencyList"/> will associate.
        /// </param>
        public RoutingDependencyList(ObjectDefinition model)
        {
            this.model = model;

            this.AllowEdit = true;
            this.AllowNew = true;
            this.AllowRemove = true;

            this.model.AddCountChanged(this.HandleSourceChanged);
            this.model.AddAllocationChanged(this.HandleApplyToSelection);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Overriden to refresh the <see cref="ObjectDefinition"/> when
        /// objects are added, changed, deleted or reordered.
        /// </summary>
        /// <param name="e">
        /// A <see cref="ListChangedEventArgs"/> containing the event data.
        /// </param>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded ||
                e.ListChangedType == ListChangedType.Reset ||
                e.ListChangedType == ListChangedType.ItemChanged ||
                e.ListChangedType == ListChangedType.ItemDeleted ||
                e.ListChangedType == ListChangedType.ItemMoved)
            {
                // Only structural or item edits and resets refresh the model; property-descriptor
                // changes do not.
                this.model.ApplyChanges(ObjectDefinition.ChangeFlags.Entities | ObjectDefinition.ChangeFlags.NodeLists);
            }
            base.OnListChanged(e);
        }

        /// <summary>
        /// Overriden to create a <see cref="RoutingDependency"/>
        /// associated with the owning definition.
        /// </summary>
        protected override object AddNewCore()
        {
            var clone = new RoutingDependency(this.model);
            this.Add(clone);
            return clone;
        }

        /// <summary>
        /// Called by the <see cref="ObjectDefinition"/> instance to refresh
        /// the states of the children of this collection.
        /// </summary>
        public void NotifyItemsChanged()
        {
            foreach (RoutingDependency clone in this)
            {
                clone.RefreshState();
            }
        }

        /// <summary>
        /// Records or releases the dependencies between the source and
        /// each of the given candidates in the given node list and routing group.
        /// </summary>
        public void UpdateEntries(string sourceName, IEnumerable<string> candidateFollows, string nodeListName, string routingGroup, FactoryMode syncType)
        {
            // An empty candidate set returns before the scope opens, so no binding reset happens
            // for a no-op call.
            if (!candidateFollows.Any())
            {
                return;
            }

            // List change events are switched off for the batch and restored afterwards, with one
            // ResetBindings at the end instead of a refresh per added or removed entry.
            using (ImmediateScope.Begin(this, false, this.RaiseListChangedEvents, (list, raise) => list.RaiseListChangedEvents = raise, list => list.ResetBindings()))
            {
                switch (syncType)
                {
                    case FactoryMode.Mode1:
                        {
                            // A copy is taken because removing from the sequence being enumerated
                            // would throw; matched candidates drop out of the copy only.
                            var remainingFollows = new List<string>(candidateFollows);
                            foreach (var candidateFollow in candidateFollows)
                            {
                                // In Merge mode an existing source-to-candidate entry is consumed
                                // first (count lowered or row removed); only candidates with no
                                // such entry are then recorded in the reverse direction.
                                if (this.BoostPriorUsage(sourceName, candidateFollow, nodeListName, routingGroup))
                                {
                                    // List.Remove drops only the first occurrence, so a candidate
                                    // given twice and matched once is still recorded once in the
                                    // second loop.
                                    remainingFollows.Remove(candidateFollow);
                                }
                            }

                            foreach (var candidateFollow in remainingFollows)
                            {
                                this.NoteDependency(candidateFollow, sourceName, nodeListName, routingGroup);
                            }

                            break;
                        }

                    case FactoryMode.Mode0:
                        {
                            var remainingFollows = new List<string>(candidateFollows);
                            foreach (var candidateFollow in candidateFollows)
                            {
                                // Remove mode is the mirror of Merge: it consumes a
                                // candidate-to-source entry and records any leftover as
                                // source-to-candidate.
                                if (this.BoostPriorUsage(candidateFollow, sourceName, nodeListName, routingGroup))
                                {
                                    remainingFollows.Remove(candidateFollow);
                                }
                            }

                            foreach (var candidateFollow in remainingFollows)
                            {
                                this.NoteDependency(sourceName, candidateFollow, nodeListName, routingGroup);
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Returns true when a matching entry was found and either decremented or removed; a count
        /// of 1 or less removes the row, so counts never stay at zero.
        /// </summary>
        private bool BoostPriorUsage(string sourceName, string candidateFollow, string nodeListName, string routingGroup)
        {
            // Walks backwards so RemoveAt does not shift entries still to be visited; only the
            // last match is touched.
            for (var x = this.Count - 1; x >= 0; x--)
            {
                var clone = this[x];
                if (clone.FollowsEntity == sourceName &&
                    clone.CandidateEntity == candidateFollow &&
                    clone.NodeListName == nodeListName)
                {
                    // A blank routing group matches an entry in any group, while a named group
                    // matches only that group.
                    if (string.IsNullOrWhiteSpace(routingGroup) || clone.RoutingGroup == routingGroup)
                    {
                        if (clone.PriorUsageCount > 1)
                        {
                            clone.PriorUsageCount--;
                        }
                        else
                        {
                            this.RemoveAt(x);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Bumps the usage count of an existing matching entry, otherwise adds a new one; the same
        /// blank-group wildcard applies as in BoostPriorUsage.
        /// </summary>
        private void NoteDependency(string sourceName, string candidateFollow, string nodeListName, string routingGroup)
        {
            for (var x = this.Count - 1; x >= 0; x--)
            {
                var clone = this[x];
                if (clone.FollowsEntity == sourceName &&
                    clone.CandidateEntity == candidateFollow &&
                    clone.NodeListName == nodeListName)
                {
                    if (string.IsNullOrWhiteSpace(routingGroup) || clone.RoutingGroup == routingGroup)
                    {
                        clone.PriorUsageCount++;
                        return;
                    }
                }
            }

            // AddNew goes through AddNewCore, so the new row is bound to this model before its
            // fields are set.
            var newDependency = AddNew();
            newDependency.FollowsEntity = sourceName;
            newDependency.NodeListName = nodeListName;
            newDependency.CandidateEntity = candidateFollow;
            newDependency.RoutingGroup = routingGroup;
        }


        /// <summary>
        /// Handles changes of the associated <see cref="ObjectDefinition"/>.
        /// </summary>
        private void HandleSourceChanged(object sender, ObjectDefinition.SourceChangedArgs e)
        {
            // Refresh the associated collection.

            foreach (RoutingDependency clone in this)
            {
                clone.HandleSourceChanged();
            }
        }

        private void HandleApplyToSelection(System.Action<IParentChangeListener> applyAction)
        {
            foreach (RoutingDependency clone in this)
            {
                // The listener is cast and passed without a null check, so the action receives
                // null when an entry has no contained listener; the null check only guards the
                // nested listeners.
                applyAction((IParentChangeListener)clone.ContainedListener);

                IListenerSource holder = clone.ContainedListener;
                if (holder != null)
                {
                    foreach (IParentChangeListener listener in holder.Listeners)
                    {
                        applyAction(listener);
                    }
                }
            }
        }

        /// <summary>
        /// Implements <see cref="T:System.ComponentModel.ITypedList" />.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // Every list shares one static descriptor set taken from RoutingDependency, whatever
            // accessors are passed.
            return ModelPropertyDescriptors;
        }

        /// <summary>
        /// Implements <see cref="T:System.ComponentModel.ITypedList" /> and always returns
        /// <c>null</c>.
        /// </summary>
        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        /// <summary>
        /// Supplies the drop-down choices for the NodeListName and RoutingGroup columns; other
        /// columns get null.
        /// </summary>
        public IList GetValuesFor(string itemName, object itemValue)
        {
            if ("NodeListName" == itemName)
            {
                return this.model.GetNodeListItems();
            }
            if ("RoutingGroup" == itemName)
            {
                return this.model.GetRoutingGroupItems();
            }

            return null;
        }

        /// <summary>
        /// Called by the client to explicitly deregister all event handlers,
        /// permitting this collection to be garbage collected.
        /// </summary>
        public void Dispose()
        {
            // Unhooks the same delegates registered in the constructor; until this runs the model
            // keeps the list alive.
            this.model.RemoveCountChanged(this.HandleSourceChanged);
            this.model.RemoveAllocationChanged(this.HandleApplyToSelection);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes the collection to XML.
        /// </summary>
        /// <param name="writer">
        /// The <see cref="XmlWriter"/> to write XML to.
        /// </param>
        /// <param name="context">
        /// A <see cref="ItemsDocumentWriter"/> containing serialization context.
        /// </param>
        public void WriteXml(XmlWriter writer, ItemsDocumentWriter context)
        {
            writer.WriteStartElement(NodeListRoutingDependencies_Element);

            foreach (RoutingDependency clone in this)
            {
                clone.WriteXml(writer, context);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the collection back from XML.
        /// </summary>
        /// <param name="reader">
        /// The <see cref="XmlReader"/> to get XML from.
        /// </param>
        /// <param name="context">
        /// A <see cref="XmlReadContext"/> containing serialization
        /// context.
        /// </param>
        /// <returns>
        /// <c>true</c> if <paramref name="reader"/> opened on the XML block
        /// for this object; otherwise, <c>false</c>.
        /// </returns>
        public bool ReadXml(XmlReader reader, XmlReadContext context)
        {
            // Entries that fail to read are skipped and the reader moves on, so one bad item does
            // not end the load.
            return XmlFormatter.ReadSimpleElement(reader, NodeListRoutingDependencies_Element, null, itemReader =>
            {
                RoutingDependency dependency = RoutingDependency.ReadXml(itemReader, context, this.model);
                if (dependency != null)
                {
                    this.Add(dependency);
                    return true;
                }
                return false;
            });
        }
        #endregion

        #region Fields and Properties
        private readonly ObjectDefinition model;
        private const string NodeListRoutingDependencies_Element = "NodeListRoutingDependencies";
        private static PropertyDescriptorCollection ModelPropertyDescriptors =
            TypeDescriptor.GetProperties(typeof(RoutingDependency));
        #endregion
    }
}
