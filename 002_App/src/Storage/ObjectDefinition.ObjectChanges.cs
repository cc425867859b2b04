using System.Collections.Generic;
using App.Inventory;
using Expressions2;
using ModelElements;
using Nodes;
using Properties2;
using PropertyGrid;
using Schedules;

namespace Storage
{
    /// <summary>
    /// The captured changes to the placed objects, links and transfer points of a definition. A
    /// definition derived from this one holds the same (inherited) objects, so Apply replays the
    /// change's notification on it: its own listeners and handlers hear of it, and it passes the
    /// change on to the definitions derived from it.
    /// </summary>
    internal partial class ObjectDefinition
    {
        private sealed class LibraryDefinitionNotifier2
        {
            public ObjectDefinition Owner;

            /// <summary>
            /// The referenced library definition changed (Scope2, a change to an existing item).
            /// </summary>
            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectLibraryDefinitionChange(Owner, ChangeScope.Scope2);
            }
        }

        private sealed class LibraryDefinitionNotifierAlt
        {
            public ObjectDefinition Owner;

            /// <summary>
            /// The referenced library definition is being replaced: listeners lose it (Scope0).
            /// </summary>
            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectLibraryDefinitionChange(Owner, ChangeScope.Scope0);
            }
        }

        private sealed class PropertyNameMatcher
        {
            public PropertyDefinition Property;

            /// <summary>
            /// Whether the grid item is the one of the property's parent property.
            /// </summary>
            internal bool MatchesPropertyName(TreeItem item)
            {
                return item != null && Property.ParentProperty != null && item.Name == Property.ParentProperty.Name;
            }
        }

        private sealed class ElementLinker
        {
            public IExportContext2 Element;

            public LocationData Link;

            public Direction3D Anchor;

            public ToggleKind Kind;

            internal void Apply(ObjectDefinition definition)
            {
                definition.MoveObjectAndNotify(Element, Link, Anchor, Kind);
            }
        }

        /// <summary>
        /// Carries an object's move (Anchor, the displacement) to what moves with it: its nodes
        /// and the objects attached to it are shifted by the same amount. These follow their
        /// object, so their own moves are Off and are not told to the model again.
        /// </summary>
        private sealed class AnchorNameSetter
        {
            public Direction3D Anchor;

            internal void SetAnchorName(FacilityNode node)
            {
                if (node != null)
                    node.MoveTo(node.Location + Anchor, ToggleKind.Off);
            }

            internal void SetElementAnchorName(IExportContext2 element)
            {
                if (element != null)
                    element.MoveTo(element.Location + Anchor, ToggleKind.Off);
            }
        }

        private sealed class ElementValueSetter
        {
            public IExportContext2 Element;

            // The angle the object was turned by, in degrees.
            public double Value;

            internal void Apply(ObjectDefinition definition)
            {
                definition.RotateObjectAndNotify(Element, Value);
            }
        }

        private sealed class MemberElementUpdater
        {
            public IExportContext2 Element;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectMemberElementChange(Element, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.RemoveObject(Element);
            }
        }

        private sealed class ConnectorAdder
        {
            public RouteLink Connector;

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyResourceAdded(Connector);
            }
        }

        private sealed class ConnectorRemover
        {
            public RouteLink Connector;

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyResourceRemoved(Connector);
            }
        }

        private sealed class ConnectorReplacer
        {
            public RouteLink Connector;

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyResourceChanged(Connector);
            }
        }

        private sealed class TransferPointSetter
        {
            public ExternalNodeElement TransferPoint;

            public LocationData Link;

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyNodeMoved(TransferPoint, Link);
            }
        }

        private sealed class TransferPointRemover
        {
            public ExternalNodeElement TransferPoint;

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyNodeAdded(TransferPoint);
            }
        }

        private sealed class TransferPointUpdater
        {
            public ExternalNodeElement TransferPoint;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectTransferPointChange(TransferPoint, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyNodeRemoved(TransferPoint);
            }
        }

        private sealed class TransferPointReplacer
        {
            public ExternalNodeElement TransferPoint;

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyNodeDeleted(TransferPoint);
            }
        }

        private sealed class ElementLinkSetter
        {
            public IExportContext2 Element;

            /// <summary>
            /// The data handlers kept for the element belongs to this definition's handlers, so
            /// the derived definition hears of the element without it.
            /// </summary>
            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyObjectCreated(Element, null);
            }
        }

        private sealed class ElementDisposer
        {
            public IExportContext2 Element;

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyObjectDeleted(Element);
            }
        }

        private sealed class ElementDeleter
        {
            public IExportContext2 Element;

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyObjectUpdated(Element);
            }
        }

        private sealed class ElementBindingSetter
        {
            public IExportContext2 Element;

            public ToggleState Binding;

            internal void Apply(ObjectDefinition definition)
            {
                definition.QueryObjectDataWithFilter(Element, Binding);
            }
        }

        private sealed class ElementPairSetter
        {
            public IExportContext2 First;

            public IExportContext2 Second;

            public bool Flag;

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyObjectConnection(First, Second, Flag);
            }
        }

        private sealed class ElementNameSetter
        {
            public IExportContext2 Element;

            // The name the element had.
            public string OldName;

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyObjectRenamed(Element, OldName);
            }
        }

        private sealed partial class ObjectTupleNotifier
        {
            /// <summary>
            /// The derived definition is told that the item left the list, as this one was.
            /// </summary>
            internal void RegisterTupleChange(ObjectDefinition definition)
            {
                definition.UnlinkItem(Object, Tuple);
            }
        }

        private sealed class TupleRemovalRelay
        {
            public ObjectList TupleKey;

            public Bindings.TableRow TupleOwner;

            internal void NotifyTupleRemoved(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectListTupleChange(TupleKey, TupleOwner, ChangeScope.Scope0);
            }

            internal void ApplyTupleRemoval(ObjectDefinition definition)
            {
                definition.RemoveItem(TupleKey, TupleOwner);
            }
        }
    }
}
