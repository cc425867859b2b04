/*
 * Nested helper types of ObjectDefinition keep their inputs in public fields, which callers set
 * before calling their methods. The list adapters turn insert, move, remove and replace calls on
 * an edited list into calls on one of Owner's collections, and five of them rebuild an index
 * through Items when the list is reset. Two XML readers fill Owner's purpose-keyed dictionaries
 * from elements whose Purpose and Name attributes are captured by XmlPurposeNameReader. The action
 * and notifier types capture arguments so that one operation can later be applied to a given
 * ObjectDefinition or ObjectRunSpace, or reported to an IParentChangeListener. The matcher and
 * filter types expose predicates over captured values, and the handle savers collect handles from
 * IListRestorer listeners into a dictionary that their Apply passes back to the definition.
 */
using App.Inventory;
using Bindings;
using Calendars;
using Definitions;
using Experimentation;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties2;
using PropertyGrid;
using Recording;
using GalteZa;
using GalteZa.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Tables;
using Textures;
using Visuals;
using Xml;
using ObjectReferenceProperty = ModelElements.ObjectReferenceProperty;
using ElementDefinition = Hosting.ElementDefinition;
using EventDefinition = Recording.EventDefinition;

namespace Storage
{
    internal partial class ObjectDefinition : ElementDefinition, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
    {
        private sealed partial class ObjectRemovalAdapter
        {
            /// <summary>
            /// Owner is the definition whose process helper list, a NamedListCollection of
            /// ObjectList items, every method here edits; it must be set before any call, since
            /// each method dereferences it directly.
            /// </summary>
            public ObjectDefinition Owner;

            internal void InsertItem(int index, ObjectList item)
            {
                Owner.GetProcessHelper().Insert(index, item);
            }

            /// <summary>
            /// The list has no move of its own: the item is taken out and put back at toIndex.
            /// </summary>
            internal void MoveItem(int fromIndex, int toIndex)
            {
                // The collection is fetched once into a local so that the read, the removal and
                // the insertion all act on the same object.
                NamedListCollection lists = Owner.GetProcessHelper();
                // The item is read before RemoveAt because afterwards fromIndex holds its
                // successor. toIndex counts positions in the shortened list: with [A, B, C],
                // MoveItem(0, 2) takes A, leaves [B, C], then inserts at 2 to give [B, C, A].
                ObjectList item = lists[fromIndex];
                lists.RemoveAt(fromIndex);
                lists.Insert(toIndex, item);
            }

            internal void RemoveItem(int index)
            {
                Owner.GetProcessHelper().RemoveAt(index);
            }

            /// <summary>
            /// The adapter receives (item, index) but ReplaceItemAt takes (index, item); every
            /// ReplaceItem in this file takes the item first, so the swap must be kept when
            /// forwarding.
            /// </summary>
            internal void ReplaceItem(ObjectList item, int index)
            {
                Owner.GetProcessHelper().ReplaceItemAt(index, item);
            }
        }

        private sealed class StateListAdapter
        {
            /// <summary>
            /// The state collection offers its own insert, move, remove-at and replace, so unlike
            /// the remove-and-insert adapters, a move here is one forwarded call and the collection
            /// decides how toIndex is read.
            /// </summary>
            public ObjectDefinition Owner;

            internal void InsertItem(int index, StateVariableDefinition item)
            {
                Owner.GetStates().InsertState(index, item);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                Owner.GetStates().MoveState(fromIndex, toIndex);
            }

            internal void RemoveItem(int index)
            {
                Owner.GetStates().RemoveStateAt(index);
            }

            internal void ReplaceItem(StateVariableDefinition item, int index)
            {
                Owner.GetStates().ReplaceState(index, item);
            }
        }

        private sealed class EventListAdapter
        {
            /// <summary>
            /// The event collection also has its own MoveItem, so moving an event is a single
            /// forwarded call rather than a read, RemoveAt and Insert.
            /// </summary>
            public ObjectDefinition Owner;

            internal void InsertItem(int index, EventDefinition item)
            {
                Owner.GetEvents().InsertItem(index, item);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                Owner.GetEvents().MoveItem(fromIndex, toIndex);
            }

            internal void RemoveItem(int index)
            {
                Owner.GetEvents().RemoveItem(index);
            }

            internal void ReplaceItem(EventDefinition item, int index)
            {
                Owner.GetEvents().ReplaceItem(index, item);
            }
        }

        private sealed class FunctionListAdapter
        {
            /// <summary>
            /// Owner.GetHierarchyHelper() is called afresh for each step here, whereas
            /// ObjectRemovalAdapter fetches its collection once; the three steps of MoveItem act on
            /// whatever each call returns.
            /// </summary>
            public ObjectDefinition Owner;

            internal void InsertItem(int index, ExpressionFunction item)
            {
                Owner.GetHierarchyHelper().Insert(index, item);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                // The function is read before RemoveAt for the same reason as in
                // ObjectRemovalAdapter.MoveItem: after removal, fromIndex points at the next
                // function.
                ExpressionFunction item = Owner.GetHierarchyHelper()[fromIndex];
                Owner.GetHierarchyHelper().RemoveAt(fromIndex);
                Owner.GetHierarchyHelper().Insert(toIndex, item);
            }

            internal void RemoveItem(int index)
            {
                Owner.GetHierarchyHelper().RemoveAt(index);
            }

            internal void ReplaceItem(ExpressionFunction item, int index)
            {
                Owner.GetHierarchyHelper().ReplaceItem(index, item);
            }
        }

        private sealed class InputParameterListAdapter
        {
            /// <summary>
            /// The same pattern over GetIndexHelper(): direct insert and remove, a move done as
            /// read, remove and reinsert, and a replace through the collection's ReplaceItem with
            /// the index first.
            /// </summary>
            public ObjectDefinition Owner;

            internal void InsertItem(int index, InputParameter item)
            {
                Owner.GetIndexHelper().Insert(index, item);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                InputParameter item = Owner.GetIndexHelper()[fromIndex];
                Owner.GetIndexHelper().RemoveAt(fromIndex);
                Owner.GetIndexHelper().Insert(toIndex, item);
            }

            internal void RemoveItem(int index)
            {
                Owner.GetIndexHelper().RemoveAt(index);
            }

            internal void ReplaceItem(InputParameter item, int index)
            {
                Owner.GetIndexHelper().ReplaceItem(index, item);
            }
        }

        private sealed class RateTableListAdapter
        {
            /// <summary>
            /// The methods mirror InputParameterListAdapter over GetBehaviorHelper(), except that
            /// ReplaceItem sets the slot through the collection's indexer instead of calling a
            /// replace method.
            /// </summary>
            public ObjectDefinition Owner;

            internal void InsertItem(int index, RateTable item)
            {
                Owner.GetBehaviorHelper().Insert(index, item);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                RateTable item = Owner.GetBehaviorHelper()[fromIndex];
                Owner.GetBehaviorHelper().RemoveAt(fromIndex);
                Owner.GetBehaviorHelper().Insert(toIndex, item);
            }

            internal void RemoveItem(int index)
            {
                Owner.GetBehaviorHelper().RemoveAt(index);
            }

            internal void ReplaceItem(RateTable item, int index)
            {
                Owner.GetBehaviorHelper()[index] = item;
            }
        }

        private sealed class NeuralNetworkListAdapter
        {
            /// <summary>
            /// Same shape as RateTableListAdapter, acting on GetFacilityHelper(), including indexer
            /// assignment for ReplaceItem.
            /// </summary>
            public ObjectDefinition Owner;

            internal void InsertItem(int index, NeuralNetworkModel item)
            {
                Owner.GetFacilityHelper().Insert(index, item);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                NeuralNetworkModel item = Owner.GetFacilityHelper()[fromIndex];
                Owner.GetFacilityHelper().RemoveAt(fromIndex);
                Owner.GetFacilityHelper().Insert(toIndex, item);
            }

            internal void RemoveItem(int index)
            {
                Owner.GetFacilityHelper().RemoveAt(index);
            }

            internal void ReplaceItem(NeuralNetworkModel item, int index)
            {
                Owner.GetFacilityHelper()[index] = item;
            }
        }

        private sealed class TokenDefinitionListAdapter
        {
            /// <summary>
            /// Edits GetTokenDefinitions(); a move is a read, RemoveAt and Insert, and a replace
            /// calls ReplaceItem with the index first.
            /// </summary>
            public ObjectDefinition Owner;

            internal void InsertItem(int index, TokenDefinition item)
            {
                Owner.GetTokenDefinitions().Insert(index, item);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                TokenDefinition item = Owner.GetTokenDefinitions()[fromIndex];
                Owner.GetTokenDefinitions().RemoveAt(fromIndex);
                Owner.GetTokenDefinitions().Insert(toIndex, item);
            }

            internal void RemoveItem(int index)
            {
                Owner.GetTokenDefinitions().RemoveAt(index);
            }

            internal void ReplaceItem(TokenDefinition item, int index)
            {
                Owner.GetTokenDefinitions().ReplaceItem(index, item);
            }
        }

        private sealed class ElementListAdapter
        {
            /// <summary>
            /// Owner receives every edit while Items is used only by OnListReset; the two fields
            /// are set separately, and nothing here requires them to be the same definition.
            /// </summary>
            public ObjectDefinition Owner;

            public ObjectDefinition Items;

            internal void InsertItem(int index, ModelElement element)
            {
                Owner.InsertElement(element, index);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                Owner.MoveElement(fromIndex, toIndex);
            }

            internal void RemoveItem(int index)
            {
                // RemoveElement takes the element, not a position, so the element is first looked
                // up in Owner.Elements by index.
                ModelElement element = Owner.Elements[index];
                Owner.RemoveElement(element);
            }

            internal void ReplaceItem(ModelElement element, int index)
            {
                Owner.ReplaceElement(index, element);
            }

            /// <summary>
            /// A reset is handled by rebuilding the element index of Items through IndexElements,
            /// not by replaying single edits.
            /// </summary>
            internal void OnListReset(BindingList<ModelElement> list)
            {
                Items.IndexElements();
            }
        }

        private sealed class EntityListAdapter
        {
            /// <summary>
            /// Handles FacilityNode items the way ElementListAdapter handles elements: inserts,
            /// moves and replaces by index on Owner, removes by reference, and reindexes the
            /// stations of Items on reset.
            /// </summary>
            public ObjectDefinition Owner;

            public ObjectDefinition Items;

            internal void InsertItem(int index, FacilityNode node)
            {
                // InsertProcessAt takes the node before the index, the reverse of this method's
                // parameters.
                Owner.InsertProcessAt(node, index);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                Owner.MoveProcess(fromIndex, toIndex);
            }

            internal void RemoveItem(int index)
            {
                // RemoveProcess works on the node itself, so the node at index is fetched from
                // Owner.objectsList() first.
                FacilityNode node = Owner.objectsList()[index];
                Owner.RemoveProcess(node);
            }

            internal void ReplaceItem(FacilityNode node, int index)
            {
                Owner.ReplaceProcess(index, node);
            }

            internal void OnListReset(IList<FacilityNode> list)
            {
                Items.IndexStations();
            }
        }

        private sealed class TableRowListAdapter
        {
            /// <summary>
            /// Applies the same pattern to IExportContext2 rows: InsertNode, MoveNode and
            /// ReplaceNode by index, RemoveNode by reference after a lookup in
            /// Owner.elementsList(), and IndexObjects on Items when the list resets.
            /// </summary>
            public ObjectDefinition Owner;

            public ObjectDefinition Items;

            internal void InsertItem(int index, IExportContext2 item)
            {
                Owner.InsertNode(item, index);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                Owner.MoveNode(fromIndex, toIndex);
            }

            internal void RemoveItem(int index)
            {
                IExportContext2 item = Owner.elementsList()[index];
                Owner.RemoveNode(item);
            }

            internal void ReplaceItem(IExportContext2 item, int index)
            {
                Owner.ReplaceNode(index, item);
            }

            internal void OnListReset(IList<IExportContext2> list)
            {
                Items.IndexObjects();
            }
        }

        private sealed class ObjectDefinitionListAdapter
        {
            /// <summary>
            /// Manages ExternalNodeElement items; unlike the other adapters, its replace also
            /// reports a changed location to Owner.
            /// </summary>
            public ObjectDefinition Owner;

            public ObjectDefinition Items;

            internal void InsertItem(int index, ExternalNodeElement node)
            {
                // The third InsertNode argument is null here, while ObjectRangeAction passes a
                // sequence of ConnectionSpec in that position.
                Owner.InsertNode(node, index, null);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                Owner.MoveTransferPoint(fromIndex, toIndex);
            }

            internal void RemoveItem(int index)
            {
                // Removal goes through CollectNodeRemovals with false; ObjectAddRangeAction makes
                // the same call and appends its result to a list.
                ExternalNodeElement node = Owner.Nodes[index];
                Owner.CollectNodeRemovals(node, false);
            }

            internal void ReplaceItem(ExternalNodeElement node, int index)
            {
                // The previous node must be read before ReplaceNodeAt, because afterwards index
                // holds the new node and the old location could no longer be obtained.
                ExternalNodeElement previous = Owner.transferPointsList()[index];
                Owner.ReplaceNodeAt(index, node);
                // Only a change of location is reported: replacing a node with one whose
                // GetLocation() compares equal sends no NotifyNodeMoved, and when they differ
                // Owner is told the new node together with the old location.
                if (previous.GetLocation() != node.GetLocation())
                {
                    Owner.NotifyNodeMoved(node, previous.GetLocation());
                }
            }

            internal void OnListReset(IList<ExternalNodeElement> list)
            {
                Items.IndexTracks();
            }
        }

        private sealed class ElementDefinitionListAdapter
        {
            /// <summary>
            /// Edits Owner's processes: InsertTransporter to add, MoveProcessElement to move,
            /// RemoveNode with true to remove, and an ownership-checked ReplaceProcessIfCurrent to
            /// replace.
            /// </summary>
            public ObjectDefinition Owner;

            public ObjectDefinition Items;

            internal void InsertItem(int index, ProcessElement process)
            {
                Owner.InsertTransporter(process, index);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                Owner.MoveProcessElement(fromIndex, toIndex);
            }

            internal void RemoveItem(int index)
            {
                // The process is fetched from Owner.Processes so that RemoveNode can be called on
                // the object itself, with true as its second argument.
                ProcessElement process = Owner.Processes[index];
                Owner.RemoveNode(process, true);
            }

            internal void ReplaceItem(ProcessElement process, int index)
            {
                // An index at or past Owner.Processes.Count is ignored instead of read, so with
                // three processes ReplaceItem(p, 3) does nothing; a negative index is not caught
                // by this test.
                if (index < Owner.Processes.Count)
                {
                    ProcessElement current = Owner.Processes[index];
                    // Only a process owned by another definition gets replaced;
                    // one owned by Owner stays in place.
                    if (!current.IsOwnedBy(Owner))
                    {
                        Owner.ReplaceProcessIfCurrent(current, process);
                    }
                }
            }

            internal void OnListReset(List<ProcessElement> list)
            {
                // A reset of the process list triggers IndexNodes on Items.
                Items.IndexNodes();
            }
        }

        private sealed class DefinitionXmlLoader
        {
            /// <summary>
            /// Reader is the XmlReader handed to XmlFormatter.ReadSimpleElement; Owner supplies the
            /// animation settings that are searched and the tagDictionary that is filled.
            /// </summary>
            public XmlReader Reader;

            public ObjectDefinition Owner;

            /// <summary>
            /// Reads one tag element and records it in Owner.tagDictionary under its Purpose value.
            /// Returns true whenever the element was read, even when the name was blank or no
            /// animation setting matched, so those cases still count as a consumed tag; false means
            /// no tag element was read.
            /// </summary>
            internal bool ReadTag(XmlReader reader)
            {
                XmlPurposeNameReader attributes = new XmlPurposeNameReader();
                attributes.Purpose = null;
                attributes.Name = null;
                // ReadSimpleElement is asked for an ActiveResourceUsageLogExpressionTag element
                // and given attributes.ReadAttributes as its attribute callback, which is what
                // sets Purpose and Name.
                if (XmlFormatter.ReadSimpleElement(Reader, ActiveResourceUsageLogExpressionTag, attributes.ReadAttributes, null))
                {
                    // A missing or blank Purpose attribute leaves Purpose null or blank, and then
                    // nothing is stored for this tag.
                    if (!String.IsNullOrWhiteSpace(attributes.Purpose))
                    {
                        // MatchesName compares each setting's expression name with the Name
                        // attribute; a null result means no setting had that name, and the tag is
                        // then skipped.
                        ResourceLogExpression tag = Owner.getAnimationSettings().Find(attributes.MatchesName);
                        if (tag != null)
                        {
                            // Entries are set by key, so a later element with the same Purpose
                            // takes the place of an earlier one instead of failing.
                            Owner.tagDictionary[attributes.Purpose] = tag;
                        }
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the body of the ActiveTaskLogExpressions element written by writeStatesXml into
        /// Owner.stateDictionary, the task log counterpart of DefinitionXmlLoader.
        /// </summary>
        private sealed class SettingsReader
        {
            /// <summary>
            /// Reader is passed to ReadSimpleElement; Owner provides the task log expressions that
            /// are searched and the stateDictionary that is filled.
            /// </summary>
            public XmlReader Reader;

            public ObjectDefinition Owner;

            /// <summary>
            /// Reads one ActiveTaskLogExpression element and records the task log expression named
            /// by its Name attribute under its Purpose. As with ReadTag, true means an element was
            /// read, even when its purpose was blank or no expression had that name.
            /// </summary>
            internal bool ReadSettingsElement(XmlReader reader)
            {
                // A fresh XmlPurposeNameReader for each element keeps Purpose and Name from
                // carrying over from one element into the next.
                XmlPurposeNameReader attributes = new XmlPurposeNameReader();
                if (XmlFormatter.ReadSimpleElement(Reader, ActiveTaskLogExpressionTag, attributes.ReadAttributes, null))
                {
                    if (!String.IsNullOrWhiteSpace(attributes.Purpose))
                    {
                        // The lambda compares names with ==, the same ordinal, case-sensitive test
                        // that MatchesName applies to resource log expressions.
                        TaskLogExpression expression = Owner.getStateCollection().Find(candidate => candidate.GetExpressionName() == attributes.Name);
                        if (expression != null)
                        {
                            // As in ReadTag, a repeated Purpose overwrites the earlier entry.
                            Owner.stateDictionary[attributes.Purpose] = expression;
                        }
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Holds the two attributes of one tag element. The Purpose attribute is stored in Purpose
        /// and the Name attribute in Name; ReadTag keys the dictionary by Purpose and looks the
        /// tag up by Name.
        /// </summary>
        private sealed class XmlPurposeNameReader
        {
            public string Purpose;

            public string Name;

            /// <summary>
            /// PurposeHandler and NameHandler cache the delegates built from SetPurposeAttribute
            /// and SetNameAttribute; the ?? assignments create them on the first ReadAttributes
            /// call and reuse them afterwards.
            /// </summary>
            public Action<string> PurposeHandler;

            public Action<string> NameHandler;

            internal void ReadAttributes(XmlReader reader)
            {
                // Each attribute's value reaches its setter through the cached handler; a field
                // keeps its earlier value for any attribute whose handler the formatter does not
                // call.
                XmlFormatter.ReadBoolAttribute(reader, "Purpose", PurposeHandler ?? (PurposeHandler = SetPurposeAttribute));
                XmlFormatter.ReadBoolAttribute(reader, "Name", NameHandler ?? (NameHandler = SetNameAttribute));
            }

            internal void SetPurposeAttribute(string value)
            {
                Purpose = value;
            }

            internal void SetNameAttribute(string value)
            {
                Name = value;
            }

            internal bool MatchesName(ResourceLogExpression tag)
            {
                // String == is ordinal and case-sensitive; a null Name matches only a tag whose
                // name is null.
                return tag.GetExpressionName() == Name;
            }
        }

        private sealed class LookupTableListAdapter
        {
            public ObjectDefinition Owner;

            internal void InsertItem(int index, LookupTable item)
            {
                Owner.getObjectCollection().Insert(index, item);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                LookupTable item = Owner.getObjectCollection()[fromIndex];
                Owner.getObjectCollection().RemoveAt(fromIndex);
                Owner.getObjectCollection().Insert(toIndex, item);
            }

            internal void RemoveItem(int index)
            {
                Owner.getObjectCollection().RemoveAt(index);
            }

            internal void ReplaceItem(LookupTable item, int index)
            {
                Owner.getObjectCollection()[index] = item;
            }
        }

        private sealed class BoundTableListAdapter
        {
            public ObjectDefinition Owner;

            internal void InsertItem(int index, BoundTable item)
            {
                Owner.GetScheduleHelper().Insert(index, item);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                BoundTable item = Owner.GetScheduleHelper()[fromIndex];
                Owner.GetScheduleHelper().RemoveAt(fromIndex);
                Owner.GetScheduleHelper().Insert(toIndex, item);
            }

            internal void RemoveItem(int index)
            {
                Owner.GetScheduleHelper().RemoveAt(index);
            }

            internal void ReplaceItem(BoundTable item, int index)
            {
                Owner.GetScheduleHelper().ReplaceAt(index, item);
            }
        }

        private sealed class ChangeoverMatrixListAdapter
        {
            public ObjectDefinition Owner;

            internal void InsertItem(int index, ChangeoverMatrix item)
            {
                Owner.getRunSetup().Insert(index, item);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                ChangeoverMatrix item = Owner.getRunSetup()[fromIndex];
                Owner.getRunSetup().RemoveAt(fromIndex);
                Owner.getRunSetup().Insert(toIndex, item);
            }

            internal void RemoveItem(int index)
            {
                Owner.getRunSetup().RemoveAt(index);
            }

            internal void ReplaceItem(ChangeoverMatrix item, int index)
            {
                Owner.getRunSetup()[index] = item;
            }
        }

        private sealed class DayPatternListAdapter
        {
            public ObjectDefinition Owner;

            internal void InsertItem(int index, DayPattern2 item)
            {
                Owner.getExperimentSetup().GetDays().Insert(index, item);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                DayPattern2 item = Owner.getExperimentSetup().GetDays()[fromIndex];
                Owner.getExperimentSetup().GetDays().RemoveAt(fromIndex);
                Owner.getExperimentSetup().GetDays().Insert(toIndex, item);
            }

            internal void RemoveItem(int index)
            {
                Owner.getExperimentSetup().GetDays().RemoveAt(index);
            }

            internal void ReplaceItem(DayPattern2 item, int index)
            {
                Owner.getExperimentSetup().GetDays()[index] = item;
            }
        }

        private sealed class WorkScheduleListAdapter
        {
            public ObjectDefinition Owner;

            internal void InsertItem(int index, WorkSchedule item)
            {
                Owner.getExperimentSetup().GetSchedules().Insert(index, item);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                WorkSchedule item = Owner.getExperimentSetup().GetSchedules()[fromIndex];
                Owner.getExperimentSetup().GetSchedules().RemoveAt(fromIndex);
                Owner.getExperimentSetup().GetSchedules().Insert(toIndex, item);
            }

            internal void RemoveItem(int index)
            {
                Owner.getExperimentSetup().GetSchedules().RemoveAt(index);
            }

            internal void ReplaceItem(WorkSchedule item, int index)
            {
                Owner.getExperimentSetup().GetSchedules()[index] = item;
            }
        }

        private sealed class ScheduleExceptionListAdapter
        {
            public ObjectDefinition Owner;

            internal void InsertItem(int index, TableSchedule item)
            {
                Owner.getExperimentSetup().GetExceptions().Insert(index, item);
            }

            internal void MoveItem(int fromIndex, int toIndex)
            {
                TableSchedule item = Owner.getExperimentSetup().GetExceptions()[fromIndex];
                Owner.getExperimentSetup().GetExceptions().RemoveAt(fromIndex);
                Owner.getExperimentSetup().GetExceptions().Insert(toIndex, item);
            }

            internal void RemoveItem(int index)
            {
                Owner.getExperimentSetup().GetExceptions().RemoveAt(index);
            }

            internal void ReplaceItem(TableSchedule item, int index)
            {
                Owner.getExperimentSetup().GetExceptions().ReplaceAt(index, item);
            }
        }

        private sealed class SameNameElementMatcher
        {
            /// <summary>
            /// Target is the script item to match against; it must be set, and both its
            /// ParentObjDef and that of each tested item must be non-null.
            /// </summary>
            public ScriptItem Target;

            internal bool Matches(ScriptItem item)
            {
                // An item matches only if its parent definition's model id and its Name both equal
                // Target's; && compares the names only when the ids agree, so a same-named item
                // under another definition is rejected.
                return item.ParentObjDef.GetModelId() == Target.ParentObjDef.GetModelId() && item.Name == Target.Name;
            }
        }

        private sealed class NamedPropertyMatcher
        {
            public PropertyInstance Target;

            /// <summary>
            /// Matches a property row by name alone, with ordinal, case-sensitive string equality,
            /// so a row named rate does not match a property named Rate.
            /// </summary>
            internal bool Matches(PropertyRow row)
            {
                return row.GetName() == Target.Name;
            }
        }

        private sealed class ElementInsertAction
        {
            /// <summary>
            /// ElementInsertAction, ElementRemoveAction and IndexSwapAction make, on the definition
            /// passed to Apply, the same InsertElement, RemoveElement and MoveElement calls that
            /// ElementListAdapter makes on its Owner, so a captured edit can be applied to any
            /// definition.
            /// </summary>
            public ModelElement Element;

            public int Index;

            internal void Apply(ObjectDefinition definition)
            {
                definition.InsertElement(Element, Index);
            }
        }

        private sealed class ElementRemoveAction
        {
            public ModelElement Element;

            internal void Apply(ObjectDefinition definition)
            {
                definition.RemoveElement(Element);
            }
        }

        private sealed class IndexSwapAction
        {
            public int FromIndex;

            public int ToIndex;

            internal void Apply(ObjectDefinition definition)
            {
                definition.MoveElement(FromIndex, ToIndex);
            }
        }

        private sealed class ConnectionListAction
        {
            /// <summary>
            /// Connection and Bindings are captured together and handed unchanged to
            /// RecordProcessReplacement when Apply runs.
            /// </summary>
            public ProcessElement Connection;

            public List<IBatchCompletion> Bindings;

            internal void Apply(ObjectDefinition definition)
            {
                definition.RecordProcessReplacement(Connection, Bindings);
            }
        }

        private sealed class BindScope
        {
            /// <summary>
            /// Makes the same ReplaceProcessIfCurrent call as
            /// ElementDefinitionListAdapter.ReplaceItem, but without its bounds test or ownership
            /// check; First fills the position of the current process in that call and Second that
            /// of the new one.
            /// </summary>
            public ProcessElement First;

            public ProcessElement Second;

            internal void Apply(ObjectDefinition definition)
            {
                definition.ReplaceProcessIfCurrent(First, Second);
            }
        }

        private sealed class HandleMatcher
        {
            /// <summary>
            /// Owner is the export context looked for; Matches picks out the connection specs whose
            /// Element is Owner by ==.
            /// </summary>
            public IExportContext2 Owner;

            internal bool Matches(ConnectionSpec spec)
            {
                return spec.Element == Owner;
            }
        }

        private sealed class InstanceNameMatcher2
        {
            /// <summary>
            /// Node instance names are compared with Target's Description, not with a name field,
            /// through IsSameIgnoreCaseAlt.
            /// </summary>
            public ConnectionSpec Target;

            internal bool Matches(FacilityNode node)
            {
                return ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(node.InstanceName, Target.Description);
            }
        }

        private sealed class IndexedObjectAction
        {
            /// <summary>
            /// IndexedObjectAction and IndexPairAction replay, on a given definition, the
            /// ReplaceNodeAt and MoveTransferPoint calls that ObjectDefinitionListAdapter makes for
            /// replace and move; unlike that adapter's ReplaceItem, this Apply compares no
            /// locations and does not call NotifyNodeMoved itself.
            /// </summary>
            public int Index;

            public ExternalNodeElement Object;

            internal void Apply(ObjectDefinition definition)
            {
                definition.ReplaceNodeAt(Index, Object);
            }
        }

        private sealed class ObjectRangeAction
        {
            /// <summary>
            /// Count is passed to InsertNode in the position where
            /// ObjectDefinitionListAdapter.InsertItem passes the index, and Objects fills the slot
            /// that adapter leaves null.
            /// </summary>
            public ExternalNodeElement Object;

            public int Count;

            public IEnumerable<ConnectionSpec> Objects;

            internal void Apply(ObjectDefinition definition)
            {
                definition.InsertNode(Object, Count, Objects);
            }
        }

        private sealed class ObjectAddRangeAction
        {
            /// <summary>
            /// Objects must be a non-null list before Apply runs; each Apply appends whatever
            /// CollectNodeRemovals returns for Object and Flag, so applying twice adds two batches,
            /// and a null result makes List.AddRange throw ArgumentNullException.
            /// </summary>
            public List<ConnectionSpec> Objects;

            public ExternalNodeElement Object;

            public bool Flag;

            internal void Apply(ObjectDefinition definition)
            {
                Objects.AddRange(definition.CollectNodeRemovals(Object, Flag));
            }
        }

        private sealed class IndexPairAction
        {
            public int First;

            public int Second;

            internal void Apply(ObjectDefinition definition)
            {
                definition.MoveTransferPoint(First, Second);
            }
        }

        private sealed class ObjectDictionaryMerger
        {
            /// <summary>
            /// Target is the node whose instance name Matches looks for; Owner is passed with it to
            /// BindLinkInstances; Merged collects every Guid-keyed entry that call returns.
            /// </summary>
            public ExternalNodeElement Target;

            public NodeObject Owner;

            public Dictionary<Guid, object> Merged;

            public Func<FacilityNode, bool> Filter;

            internal bool Matches(FacilityNode node)
            {
                // A facility node matches when its referenced object's InstanceName equals
                // Target's by ordinal string equality.
                return node.ReferencedObject.InstanceName == Target.InstanceName;
            }

            internal void Apply(ObjectDefinition definition)
            {
                // Only a result that is a Dictionary<Guid, object> is merged; null or any other
                // type leaves Merged unchanged.
                if (definition.BindLinkInstances(Target, Owner, null) is Dictionary<Guid, object> dictionary)
                {
                    foreach (KeyValuePair<Guid, object> item in dictionary)
                    {
                        // Add is used, not the indexer, so a Guid already present in Merged makes
                        // Dictionary.Add throw ArgumentException; keys returned across Apply calls
                        // must not repeat.
                        Merged.Add(item.Key, item.Value);
                    }
                }
            }
        }

        private sealed class ParentTransferNotifier
        {
            /// <summary>
            /// Object is passed to each listener's UpdateForParentObjectTransferPointChange with
            /// Scope2, the scope EntityRemoveNotifier and EntityUpdateNotifier also use, while the
            /// replace notifiers use Scope0.
            /// </summary>
            public ExternalNodeElement Object;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectTransferPointChange(Object, ChangeScope.Scope2);
            }
        }

        private sealed class ValueReferenceMatcher
        {
            /// <summary>
            /// Entries are selected by value alone and the key is ignored, so in a string-keyed map
            /// any key under which Value is stored passes.
            /// </summary>
            public ResourceLogExpression Value;

            internal bool Matches(KeyValuePair<string, ResourceLogExpression> entry)
            {
                return entry.Value == Value;
            }
        }

        private sealed class AttachedCountCounter
        {
            /// <summary>
            /// Owner supplies the PropertyValues against which each property's referenced
            /// definition is resolved; a null resolution counts as 0, because is yields false for
            /// null.
            /// </summary>
            public IExportContext2 Owner;

            internal int CountLink(ObjectReferenceProperty property)
            {
                // Yields 1 or 0 so the results can be summed into the number of properties that
                // resolve to a LinkElement in Owner.PropertyValues.
                return (property.GetObjectDefinition(Owner.PropertyValues) is LinkElement) ? 1 : 0;
            }
        }

        private sealed class ElementTypeMatcher2
        {
            /// <summary>
            /// Type is resolved against Owner.PropertyValues on every call, and a context matches
            /// when its definition's relation to that resolved definition is
            /// DefinitionRelation.Gamma.
            /// </summary>
            public ObjectReferenceProperty Type;

            public IExportContext2 Owner;

            internal bool Matches(IExportContext2 context)
            {
                // Each context's Definition must be an ObjectDefinition: the as cast yields null
                // for any other type, and the call on it then throws NullReferenceException.
                return (context.Definition as ObjectDefinition).GetInheritanceRelation(Type.GetObjectDefinition(Owner.PropertyValues)) == DefinitionRelation.Gamma;
            }
        }

        private sealed class ElementCallbackAction
        {
            /// <summary>
            /// Owner must be a ModelElement, since the explicit cast in Apply throws
            /// InvalidCastException for any other type.
            /// </summary>
            public IExportContext2 Owner;

            internal void Apply(ObjectRunSpace runSpace)
            {
                // The run space found for runSpace is activated only when it is an ObjectRunSpace;
                // a null or different result does nothing.
                ObjectRunSpace found = ((ModelElement)Owner).FindRunSpace(runSpace) as ObjectRunSpace;
                if (found != null)
                {
                    found.Activate();
                }
            }
        }

        private sealed class NameSetFilter
        {
            /// <summary>
            /// Matches passes nodes whose InstanceName is a key of Names, using the dictionary's
            /// own key comparer; a null InstanceName makes ContainsKey throw ArgumentNullException.
            /// </summary>
            public Dictionary<string, ExternalNodeElement> Names;

            public Func<ExternalNodeElement, bool> Filter;

            internal bool Matches(ExternalNodeElement node)
            {
                return Names.ContainsKey(node.InstanceName);
            }
        }

        private sealed class EntityFilterAdapter
        {
            /// <summary>
            /// Lets a filter written for ExternalNodeElement test FacilityNode values by applying
            /// it to each node's ReferencedObject; Filter must be set before Matches runs.
            /// </summary>
            public Func<ExternalNodeElement, bool> Filter;

            internal bool Matches(FacilityNode node)
            {
                return Filter(node.ReferencedObject);
            }
        }

        private sealed class PairNameMatcher
        {
            /// <summary>
            /// Carries the two prefixes and two parent names so that a two-argument predicate can
            /// call Owner.ShouldKeepPathName with all six values.
            /// </summary>
            public ObjectDefinition Owner;

            public string FirstPrefix;

            public string FirstParentName;

            public string SecondPrefix;

            public string SecondParentName;

            internal bool Matches(PropertyInstance first, PropertyInstance second)
            {
                return Owner.ShouldKeepPathName(first, second, FirstPrefix, FirstParentName, SecondPrefix, SecondParentName);
            }
        }

        private sealed class UnmappedEntityFilter
        {
            /// <summary>
            /// The two tests look at opposite sides of Map: IsUnmappedKey asks whether the node
            /// itself is a key, IsUnmappedValue whether its ReferencedObject is among the values.
            /// </summary>
            public Dictionary<FacilityNode, ExternalNodeElement> Map;

            internal bool IsUnmappedKey(FacilityNode node)
            {
                return !Map.Keys.Contains(node);
            }

            internal bool IsUnmappedValue(FacilityNode node)
            {
                // Enumerable.Contains on the value collection ends in a scan of every value, so
                // this test takes time in proportion to Map's size, while the key test is a hash
                // lookup.
                return !Map.Values.Contains(node.ReferencedObject);
            }
        }

        private sealed class ValueMatchFilterA
        {
            /// <summary>
            /// A node passes when its ReferencedObject equals Pair.Value; Pair.Key plays no part in
            /// the test.
            /// </summary>
            public KeyValuePair<FacilityNode, ExternalNodeElement> Pair;

            internal bool Matches(FacilityNode node)
            {
                return node.ReferencedObject == Pair.Value;
            }
        }

        private sealed class ValueMatchFilterB
        {
            /// <summary>
            /// Same test as ValueMatchFilterA, again on Pair.Value only.
            /// </summary>
            public KeyValuePair<FacilityNode, ExternalNodeElement> Pair;

            internal bool Matches(FacilityNode node)
            {
                return node.ReferencedObject == Pair.Value;
            }
        }

        private sealed class ElementAddAction
        {
            /// <summary>
            /// ElementAddAction through LocationAssignAction each hold one value and hand it to one
            /// ObjectRunSpace method in Apply, so the same captured change can be applied to any
            /// run space passed in.
            /// </summary>
            public ModelElement Element;

            internal void Apply(ObjectRunSpace runSpace)
            {
                runSpace.AddElementInstance(Element);
            }
        }

        private sealed class ElementInstanceRemoveAction
        {
            public ModelElement Element;

            internal void Apply(ObjectRunSpace runSpace)
            {
                runSpace.RemoveElementInstance(Element);
            }
        }

        private sealed class NodeAddAction
        {
            /// <summary>
            /// NodeAddAction and NetworkPathUpdateAction both capture a RouteLink; the first adds
            /// it with AddLink, the second passes it to UpdateNetworkPaths.
            /// </summary>
            public RouteLink Value;

            internal void Apply(ObjectRunSpace runSpace)
            {
                runSpace.AddLink(Value);
            }
        }

        private sealed class NetworkAddAction
        {
            public NetworkElement Value;

            internal void Apply(ObjectRunSpace runSpace)
            {
                runSpace.AddNetwork(Value);
            }
        }

        private sealed class NetworkPathUpdateAction
        {
            public RouteLink Value;

            internal void Apply(ObjectRunSpace runSpace)
            {
                runSpace.UpdateNetworkPaths(Value);
            }
        }

        private sealed class LocationUpdateAction
        {
            /// <summary>
            /// LocationUpdateAction hands its unit to AssignSize, while LocationAssignAction passes
            /// a FixedObjectInstance to AssignLocation.
            /// </summary>
            public IExportContext2 Unit;

            internal void Apply(ObjectRunSpace runSpace)
            {
                runSpace.AssignSize(Unit);
            }
        }

        private sealed class LocationAssignAction
        {
            public FixedObjectInstance Value;

            internal void Apply(ObjectRunSpace runSpace)
            {
                runSpace.AssignLocation(Value);
            }
        }

        private sealed class UnitMoveNotifier
        {
            public IExportContext2 Unit;

            public int Index;

            public IExportContext2 Replacement;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                // Listeners hear about the old Unit with Scope0; Apply separately puts Replacement at
                // Index.
                listener.UpdateForParentObjectMemberElementChange(Unit, ChangeScope.Scope0);
            }

            /// <summary>
            /// Apply makes the same ReplaceNode call as TableRowListAdapter.ReplaceItem.
            /// </summary>
            internal void Apply(ObjectDefinition definition)
            {
                definition.ReplaceNode(Index, Replacement);
            }
        }

        private sealed class UnitInsertAction
        {
            /// <summary>
            /// UnitInsertAction, UnitRemoveAction and IndexRangeAction replay TableRowListAdapter's
            /// InsertNode, RemoveNode and MoveNode calls on the definition passed to Apply.
            /// </summary>
            public IExportContext2 Unit;

            public int Index;

            internal void Apply(ObjectDefinition definition)
            {
                definition.InsertNode(Unit, Index);
            }
        }

        private sealed class UnitRemoveAction
        {
            public IExportContext2 Unit;

            internal void Apply(ObjectDefinition definition)
            {
                definition.RemoveNode(Unit);
            }
        }

        private sealed class IndexRangeAction
        {
            public int From;

            public int To;

            internal void Apply(ObjectDefinition definition)
            {
                definition.MoveNode(From, To);
            }
        }

        private sealed class EntityMoveNotifier
        {
            public FacilityNode Entity;

            public int Index;

            public FacilityNode Replacement;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                // Listeners hear about the old Entity with Scope0; Apply separately puts Replacement
                // at Index.
                listener.UpdateForParentObjectMemberElementChange(Entity, ChangeScope.Scope0);
            }

            /// <summary>
            /// Apply makes the same ReplaceProcess call as EntityListAdapter.ReplaceItem.
            /// </summary>
            internal void Apply(ObjectDefinition definition)
            {
                definition.ReplaceProcess(Index, Replacement);
            }
        }

        private sealed class EntityInsertAction
        {
            /// <summary>
            /// EntityInsertAction, EntityRemoveAction and IndexSwapPairAction mirror
            /// EntityListAdapter's InsertProcessAt, RemoveProcess and MoveProcess calls.
            /// </summary>
            public FacilityNode Entity;

            public int Index;

            internal void Apply(ObjectDefinition definition)
            {
                definition.InsertProcessAt(Entity, Index);
            }
        }

        private sealed class EntityRemoveAction
        {
            public FacilityNode Entity;

            internal void Apply(ObjectDefinition definition)
            {
                definition.RemoveProcess(Entity);
            }
        }

        private sealed class EntityRemoveNotifier
        {
            /// <summary>
            /// Reports with Scope2, and its Apply calls DeleteProcess, a different method from the
            /// RemoveProcess used by EntityRemoveAction and EntityListAdapter.
            /// </summary>
            public FacilityNode Entity;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectMemberElementChange(Entity, ChangeScope.Scope2);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.DeleteProcess(Entity);
            }
        }

        private sealed class EntityUpdateNotifier
        {
            /// <summary>
            /// Sends the same Scope2 notice as EntityRemoveNotifier, but its Apply calls
            /// ReleaseProcess instead of DeleteProcess.
            /// </summary>
            public FacilityNode Entity;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectMemberElementChange(Entity, ChangeScope.Scope2);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.ReleaseProcess(Entity);
            }
        }

        private sealed class IndexSwapPairAction
        {
            public int From;

            public int To;

            internal void Apply(ObjectDefinition definition)
            {
                definition.MoveProcess(From, To);
            }
        }

        private sealed class ElementMoveNotifier
        {
            public ModelElement Element;

            public int Index;

            public ModelElement Replacement;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                // Listeners hear about the old Element with Scope0; Apply separately puts Replacement
                // at Index.
                listener.UpdateForParentObjectMemberElementChange(Element, ChangeScope.Scope0);
            }

            /// <summary>
            /// Apply makes the same ReplaceElement call as ElementListAdapter.ReplaceItem.
            /// </summary>
            internal void Apply(ObjectDefinition definition)
            {
                definition.ReplaceElement(Index, Replacement);
            }
        }

        private sealed class PropertyFilterContext
        {
            /// <summary>
            /// One context is shared by the collectors below: Filter decides which properties count
            /// and Names accumulates their qualified names, so collectors given the same context
            /// add to one list in visiting order.
            /// </summary>
            public Predicate<PropertyDefinition> Filter;

            public List<string> Names;
        }

        private sealed class PropertyNameCollector
        {
            public BoundTable Owner;

            public PropertyFilterContext Context;

            internal void Collect(PropertyDefinition property)
            {
                if (Context.Filter(property))
                {
                    // Names are qualified with the owner's name and a dot, so a table named Rates
                    // with a property Speed adds Rates.Speed.
                    Context.Names.Add(Owner.Name + "." + property.Name);
                }
            }
        }

        private sealed class VisiblePropertyCollector
        {
            public RepeatingPropertyDefinition Owner;

            public PropertyFilterContext Context;

            internal void Collect(PropertyDefinition property)
            {
                // Because of &&, visibility in Owner.Definitions is checked only for properties
                // the filter accepts; a property must pass both tests to be added.
                if (Context.Filter(property) && property.IsVisibleIn(Owner.Definitions))
                {
                    Context.Names.Add(Owner.Name + "." + property.Name);
                }
            }
        }

        private sealed class PropertyFinder
        {
            /// <summary>
            /// Found stays null until a visited property's name equals PropertyName, compared
            /// ordinally and case-sensitively.
            /// </summary>
            public PropertyDefinition Found;

            public string PropertyName;

            public string OwnerName;

            internal void VisitProperty(PropertyDefinition property)
            {
                // The Found == null test keeps the first match: visiting A, B and a second B with
                // PropertyName B leaves Found on the first B.
                if (Found == null && property.Name == PropertyName)
                {
                    Found = property;
                }
            }

            internal bool MatchesOwnerName(RepeatingPropertyDefinition owner)
            {
                // MatchesOwnerName selects the repeating property whose Name equals OwnerName.
                return owner.Name == OwnerName;
            }

            internal void VisitNestedProperty(PropertyDefinition property)
            {
                // VisitNestedProperty applies the same first-match rule as VisitProperty and
                // shares Found with it, so whichever visit matches first wins.
                if (Found == null && property.Name == PropertyName)
                {
                    Found = property;
                }
            }
        }

        private sealed class ObjectOwnerFilter
        {
            /// <summary>
            /// With Filter false every list passes; with Filter true only lists owned by Owner do,
            /// which is the same test as ObjectOwnerMatcher.
            /// </summary>
            public bool Filter;

            public ObjectDefinition Owner;

            internal bool Matches(ObjectList list)
            {
                if (!Filter)
                {
                    return true;
                }
                return list.IsOwnedBy(Owner);
            }
        }

        private sealed class ObjectOwnerMatcher
        {
            public ObjectDefinition Owner;

            internal bool Matches(ObjectList list)
            {
                return list.IsOwnedBy(Owner);
            }
        }

        private sealed class ObjectInsertAction
        {
            /// <summary>
            /// Replays ObjectRemovalAdapter.InsertItem on the definition passed to Apply.
            /// </summary>
            public int Index;

            public ObjectList Object;

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetProcessHelper().Insert(Index, Object);
            }
        }

        private sealed class ObjectHandleSaver
        {
            public ObjectList Object;

            /// <summary>
            /// Handles maps each listener that is an IListRestorer to the handle it returned; it
            /// must exist before SaveHandle runs and is read back by Apply.
            /// </summary>
            public Dictionary<IListRestorer, object> Handles;

            internal void SaveHandle(IParentChangeListener listener)
            {
                // Listeners that are not IListRestorer are skipped and a null handle is not
                // stored, so only restorers that return a handle appear in Handles; a restorer
                // seen twice keeps its latest handle.
                if (listener is IListRestorer restorer)
                {
                    object handle = restorer.RestoreHandleForListRemoving(Object);
                    if (handle != null)
                    {
                        Handles[restorer] = handle;
                    }
                }
            }

            internal void Apply(ObjectDefinition definition)
            {
                // Apply passes whatever SaveHandle has gathered so far, so SaveHandle must be run
                // over the listeners first for their handles to reach RestoreElementHandles.
                definition.RestoreElementHandles(Object, Handles);
            }
        }

        private sealed class ObjectRemoveNotifier
        {
            /// <summary>
            /// Reports the list to listeners with Scope0, and its Apply removes that list by
            /// reference rather than by position.
            /// </summary>
            public ObjectList Object;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectListChange(Object, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetProcessHelper().Remove(Object);
            }
        }

        private sealed class ObjectMoveNotifier
        {
            public ObjectList Object;

            public int Index;

            public ObjectList Replacement;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                // Listeners hear about the old list with Scope0; Apply separately puts Replacement at
                // Index.
                listener.UpdateForParentObjectListChange(Object, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetProcessHelper().ReplaceItemAt(Index, Replacement);
            }
        }

        private sealed class ObjectListRestorer
        {
            /// <summary>
            /// All four fields go unchanged to RestoreListItemAt; Handles has the same shape that
            /// ObjectItemRemover and ObjectHandleSaver fill.
            /// </summary>
            public ObjectList Object;

            public TableRow Tuple;

            public int Index;

            public Dictionary<IListRestorer, object> Handles;

            internal void Apply(ObjectDefinition definition)
            {
                definition.RestoreListItemAt(Object, Tuple, Index, Handles);
            }
        }

        private sealed class ObjectItemRemover
        {
            /// <summary>
            /// The per-row form of ObjectHandleSaver: it asks each IListRestorer for a handle for
            /// removing Tuple from Object, stores the non-null ones, and Apply hands them to
            /// NotifyItemRestored.
            /// </summary>
            public ObjectList Object;

            public TableRow Tuple;

            public Dictionary<IListRestorer, object> Handles;

            internal void SaveHandle(IParentChangeListener listener)
            {
                if (listener is IListRestorer restorer)
                {
                    object handle = restorer.RestoreHandleForListItemRemoving(Object, Tuple);
                    if (handle != null)
                    {
                        Handles[restorer] = handle;
                    }
                }
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyItemRestored(Object, Tuple, Handles);
            }
        }

        private sealed partial class ObjectTupleNotifier
        {
            public ObjectList Object;

            public TableRow Tuple;

            public Action<IParentChangeListener> Handler;

            /// <summary>
            /// Listeners are told about Tuple within Object with Scope0 through
            /// UpdateForParentObjectListTupleChange.
            /// </summary>
            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectListTupleChange(Object, Tuple, ChangeScope.Scope0);
            }
        }
    }
}
