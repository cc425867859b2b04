/*
 * Maintains the ordered lists an object definition owns (elements, model objects, route links,
 * facility nodes, transporters and object lists), keeping parent pointers and name-scope entries
 * in step and renumbering RunSpaceIndex after inserts, moves and removals. Most changes follow one
 * order: edit the list, renumber, register or remove the name, then notify parent-change listeners
 * through UpdateAll, dependent models through ForEachDependentModel, and active simulation runs
 * through ForEachRunSpace. The Copy methods rebuild an instance under another definition, move its
 * connectors and return a CopyState holding the source's removal record. Paste uses that state to
 * restore the source and remove the copy, and returns a state of the same shape that Paste can
 * take again. Lookup methods resolve names and two-part dotted paths, and a group of internal
 * methods relays object-list creation, removal and row restoration to listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Inventory;
using Bindings;
using ComponentExtensions;
using DataTable2;
using Hosting;
using ModelElements;
using Nodes;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Resources2;
using Schedules;
using GalteZa;
using GalteZa.Extensions;
using Textures;
using ElementDefinition = Hosting.ElementDefinition;
using TransporterList = Definitions.TransporterList;
using ModelElement = LogExpressions.ModelElement;
using BoundTable = Tables.BoundTable;
using ProcessElement = Definitions.ProcessElement;

namespace Storage
{
	internal partial class ObjectDefinition : ElementDefinition, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
	{
		/// <summary>
		/// Rebuilds a facility element in the target definition, moves its node connections over,
		/// and removes the source. If not every node can be matched, it returns Failed and changes
		/// nothing.
		/// </summary>
		private CopyResult CopyElement(IExportContext2 source, ObjectDefinition target, bool keepValues = false)
		{
			// MatchAllNodes fills filter.Map with one entry per source node matched to a transfer
			// point; the same filter later picks out the nodes left unmapped on both sides.
			UnmappedEntityFilter filter = new UnmappedEntityFilter();
			if (!MatchAllNodes(source, target, out filter.Map))
			{
				// The early return comes before AddFacilityElement, so a failed match leaves both
				// definitions untouched.
				return CopyResult.Failed;
			}
			IExportContext2 copy = AddFacilityElement(target, source.GetScope(), source.Location, null);
			string instanceName = null;
			// A name the user set, or any name on an auto-created instance, is kept; a
			// default-pattern name leaves instanceName null, and the copy keeps the name
			// AddFacilityElement gave it.
			if (!global::Xml.NameValidator.IsDefaultInstanceName(source.DefinitionName, source.InstanceName) || source.AutoCreated)
			{
				instanceName = source.InstanceName;
			}
			copy.NodeInstances.ToDictionary(new Func<FacilityNode, ExternalNodeElement>(DelegateCache.Instance.GetReferencedTransferPoint));
			List<Tuple<FacilityNode, FacilityNode>> list = new List<Tuple<FacilityNode, FacilityNode>>();
			// For each mapped source node, the copy's node matching the same transfer point gets
			// its connectors and path names. Only these pairs go into the list, which Paste later
			// uses to rebind in the other direction.
			foreach (KeyValuePair<FacilityNode, ExternalNodeElement> pair in filter.Map)
			{
				ValueMatchFilterA match = new ValueMatchFilterA();
				match.Pair = pair;
				FacilityNode sourceNode = match.Pair.Key;
				// FirstOrDefault can return null when the copy has no node for this transfer
				// point; that pair is skipped rather than failing the copy.
				FacilityNode targetNode = copy.NodeInstances.FirstOrDefault(new Func<FacilityNode, bool>(match.Matches));
				if (sourceNode != null && targetNode != null)
				{
					RebindConnectors(sourceNode, targetNode);
					list.Add(Tuple.Create(sourceNode, targetNode));
					UpdatePathNames(sourceNode, targetNode);
				}
			}
			Dictionary<FacilityNode, ExternalNodeElement> dictionary2 = new Dictionary<FacilityNode, ExternalNodeElement>();
			// Nodes absent from the first map on each side are paired again by MatchLinkNodes, so
			// that pairing covers only the leftovers from the first pass.
			MatchLinkNodes(dictionary2, source.NodeInstances.Where(new Func<FacilityNode, bool>(filter.IsUnmappedKey)).ToArray(), copy.NodeInstances.Where(new Func<FacilityNode, bool>(filter.IsUnmappedValue)).Select(new Func<FacilityNode, ExternalNodeElement>(DelegateCache.Instance.GetReferencedTransferPointB)).ToArray());
			// The second-pass pairs only get their path names updated. Their connectors are not
			// rebound and they are not recorded for Paste.
			foreach (KeyValuePair<FacilityNode, ExternalNodeElement> item in dictionary2)
			{
				ValueMatchFilterB match = new ValueMatchFilterB();
				match.Pair = item;
				FacilityNode sourceNode = match.Pair.Key;
				FacilityNode targetNode = copy.NodeInstances.FirstOrDefault(new Func<FacilityNode, bool>(match.Matches));
				if (sourceNode != null && targetNode != null)
				{
					UpdatePathNames(sourceNode, targetNode);
				}
			}
			// Path names are updated at element level after the per-node updates, then listeners
			// learn of the source-to-copy link.
			UpdatePathNames(source, copy);
			NotifyObjectConnection(source, copy, keepValues);
			// With keepValues the copy's size list is cleared and refilled with the source's
			// PlacedValue entries in order, so the copy's own defaults do not remain mixed in.
			if (keepValues)
			{
				copy.GetSizeList().Clear();
				foreach (PlacedValue value in source.GetSizeList())
				{
					copy.GetSizeList().Add(value);
				}
			}
			// The saved name is applied to the copy only after the source has been removed.
			InstanceRemovalRecord removal = RemoveObjectInstance(source);
			if (instanceName != null)
			{
				copy.InstanceName = instanceName;
			}
			// A property that referred to the source is repointed at the copy, so references
			// survive the swap.
			if (source.GetOwnerProperty() != null)
			{
				source.GetOwnerProperty().ReplaceReferencedObject(copy);
			}
			return new CopyResult
			{
				Instance = copy,
				State = new CopyState
				{
					Removal = removal,
					Copy = copy,
					Pairs = list
				}
			};
		}

		/// <summary>
		/// Same steps as CopyElement for a single facility node, with no node matching: connectors
		/// move straight from source to copy, so CopyState.Pairs stays null and Paste takes its
		/// FacilityNode branch.
		/// </summary>
		private CopyResult CopyProcess(FacilityNode source, NodeObject target)
		{
			// Both target and the new instance go through object casts. The target NodeObject is
			// used as the ObjectDefinition that receives the new element.
			FacilityNode copy = (FacilityNode)(object)AddFacilityElement((ObjectDefinition)(object)target, source.GetScope(), source.Location, null);
			string instanceName = null;
			if (!global::Xml.NameValidator.IsDefaultInstanceName(source.DefinitionName, source.InstanceName) || source.AutoCreated)
			{
				instanceName = source.InstanceName;
			}
			// Connectors are rebound before the source is removed, while both nodes still exist.
			RebindConnectors(source, copy);
			// The common ancestor of the two definitions decides where the copy joins the source's
			// property group (see the index rule below).
			ObjectDefinition common = ((ObjectDefinition)(object)source.definition).FindCommonAncestor((ObjectDefinition)(object)copy.definition);
			// The copy is placed after the common ancestor's root property group rows, or at -1 when there is
			// no common ancestor.
			source.AddInstanceToGroupAt(copy, common == null ? -1 : common.GetRootPropertyGroup().Count, false, null);
			InstanceRemovalRecord removal = RemoveObjectInstance(source);
			if (instanceName != null)
			{
				copy.InstanceName = instanceName;
			}
			if (source.GetOwnerProperty() != null)
			{
				source.GetOwnerProperty().ReplaceReferencedObject(copy);
			}
			return new CopyResult
			{
				Instance = copy,
				State = new CopyState
				{
					Removal = removal,
					Copy = copy
				}
			};
		}

		/// <summary>
		/// Rebuilds a route link under another link definition, reusing the source's start and end
		/// nodes, scope and vertex path.
		/// </summary>
		private CopyResult CopyNode(RouteLink source, LinkElement target)
		{
			RouteLink copy = AddConnector(target, source.startNode, source.endNode, source.GetScope(), null);
			string instanceName = null;
			if (!global::Xml.NameValidator.IsDefaultInstanceName(source.DefinitionName, source.InstanceName) || source.AutoCreated)
			{
				instanceName = source.InstanceName;
			}
			copy.SetVertices(source.vertices);
			LinkElement sourceDefinition = (object)source.definition as LinkElement;
			// Size is copied only when it differs from the source definition's defaults, or when
			// that definition is not a LinkElement. Depth always stays the copy's own; for example
			// a 2 by 3 source over defaults of 1 by 1 makes the copy 2 by 3 with its own depth.
			if (sourceDefinition == null || ((IExportContext2)source).Size.Width != sourceDefinition.GetDefaultWidth() || ((IExportContext2)source).Size.Height != sourceDefinition.GetDefaultHeight())
			{
				((IExportContext2)copy).SetSize(new ResizeInfo(((IExportContext2)source).Size.Width, ((IExportContext2)source).Size.Height, ((IExportContext2)copy).Size.Depth), true);
			}
			ObjectDefinition common = ((ObjectDefinition)(object)source.definition).FindCommonAncestor((ObjectDefinition)(object)copy.definition);
			((ObjectInstance)source).AddInstanceToGroupAt(copy, common == null ? -1 : common.GetRootPropertyGroup().Count, false, null);
			// The networks are read into a new list first, so HandleLinkAdded runs over a fixed
			// snapshot and not over the collection GetNetworks returns.
			foreach (NetworkElement item in new List<NetworkElement>(source.GetNetworks(true)))
			{
				item.HandleLinkAdded(copy);
			}
			InstanceRemovalRecord removal = RemoveObjectInstance(source);
			if (instanceName != null)
			{
				copy.InstanceName = instanceName;
			}
			if (source.GetOwnerProperty() != null)
			{
				source.GetOwnerProperty().ReplaceReferencedObject(copy);
			}
			return new CopyResult
			{
				Instance = copy,
				State = new CopyState
				{
					Removal = removal,
					Copy = copy
				}
			};
		}

		/// <summary>
		/// Inverts a copy: ea must be a CopyState from a CopyResult. The removed source is
		/// restored, connectors are moved back, and the copy is removed.
		/// </summary>
		public CopyResult Paste(object ea)
		{
			CopyState state = ea as CopyState;
			IExportContext2 restored = RestoreObject(state.Removal);
			List<Tuple<FacilityNode, FacilityNode>> list = new List<Tuple<FacilityNode, FacilityNode>>();
			// Process copies rebind from the copy node to the restored node. Element copies walk
			// the recorded pairs instead. If neither applies, as for route links, nothing is
			// rebound.
			if (state.Copy is FacilityNode)
			{
				RebindConnectors(state.Copy as FacilityNode, restored as FacilityNode);
			}
			else if (state.Pairs?.Count > 0)
			{
				using CollectionHelper.SequenceWrapper<Tuple<FacilityNode, FacilityNode>>.SequenceCursor cursor = CollectionHelper.Wrap(state.Pairs).GetEnumerator();
				while (cursor.MoveNext())
				{
					Tuple<FacilityNode, FacilityNode> current = cursor.Current;
					// Each pair is (source node, copy node). Connectors move from the copy node
					// (Item2) back to the source node (Item1), and the pair is stored swapped, so
					// a later Paste on the returned state moves them forward again.
					FacilityNode item = current.Item2;
					FacilityNode item2 = current.Item1;
					RebindConnectors(item, item2);
					list.Add(Tuple.Create(item, item2));
				}
			}
			// The copy is removed while the new state is built. That state's Removal and Copy
			// refer to the copy and the restored object, so Paste can undo this step too.
			return new CopyResult
			{
				Instance = restored,
				State = new CopyState
				{
					Removal = RemoveObjectInstance(state.Copy),
					Copy = restored,
					Pairs = list
				}
			};
		}

		/// <summary>
		/// Returns false when there is no Coordinator; otherwise it reports whether the coordinator
		/// has an active run.
		/// </summary>
		public bool HasSimulationData()
		{
			if (Coordinator != null)
			{
				return Coordinator.HasActiveRun();
			}
			return false;
		}

		/// <summary>
		/// Runs action on this definition's current run space and on each facility from
		/// EnumerateFacilities that has an active run. Definitions without one are skipped, so
		/// nothing runs when no simulation is active.
		/// </summary>
		private void ForEachRunSpace(Action<ObjectRunSpace> action)
		{
			if (HasSimulationData())
			{
				action((ObjectRunSpace)(object)Coordinator.currentRun.SiteObjectsRunSpace());
			}
			foreach (ObjectDefinition current in EnumerateFacilities())
			{
				if (current.HasSimulationData())
				{
					action((ObjectRunSpace)(object)current.Coordinator.currentRun.SiteObjectsRunSpace());
				}
			}
		}

		/// <summary>
		/// Each Notify method below wraps its argument in a small action object and hands its Apply
		/// to ForEachRunSpace, so every active run space sees the same change.
		/// </summary>
		private void NotifyElementAdded(LogExpressions.ModelElement element)
		{
			ElementAddAction action = new ElementAddAction();
			action.Element = element;
			ForEachRunSpace(new Action<ObjectRunSpace>(action.Apply));
		}

		private void NotifyElementRemoved(LogExpressions.ModelElement element)
		{
			ElementInstanceRemoveAction action = new ElementInstanceRemoveAction();
			action.Element = element;
			ForEachRunSpace(new Action<ObjectRunSpace>(action.Apply));
		}

		private void NotifyNodeAdded(RouteLink link)
		{
			NodeAddAction action = new NodeAddAction();
			action.Value = link;
			ForEachRunSpace(new Action<ObjectRunSpace>(action.Apply));
		}

		private void NotifyConnectorAdded(NetworkElement network)
		{
			NetworkAddAction action = new NetworkAddAction();
			action.Value = network;
			ForEachRunSpace(new Action<ObjectRunSpace>(action.Apply));
		}

		private void NotifyNodeRemoved(RouteLink link)
		{
			NetworkPathUpdateAction action = new NetworkPathUpdateAction();
			action.Value = link;
			ForEachRunSpace(new Action<ObjectRunSpace>(action.Apply));
		}

		private void NotifyModelObjectRemoved(IExportContext2 modelObject)
		{
			LocationUpdateAction action = new LocationUpdateAction();
			action.Unit = modelObject;
			ForEachRunSpace(new Action<ObjectRunSpace>(action.Apply));
		}

		private void NotifyModelItemAdded(FixedObjectInstance item)
		{
			LocationAssignAction action = new LocationAssignAction();
			action.Value = item;
			ForEachRunSpace(new Action<ObjectRunSpace>(action.Apply));
		}

		/// <summary>
		/// RunSpaceIndex is set from the count before Add, so it equals the element's final
		/// position: the fourth element gets index 3.
		/// </summary>
		private void AddElement(LogExpressions.ModelElement element)
		{
			element.RunSpaceIndex = Elements.Count;
			element.Parent = this;
			Elements.Add(element);
			// Network elements also go into Connectors, so the two lists must change together;
			// RemoveElement and DeleteElement undo both.
			if (element is NetworkElement item)
			{
				Connectors.Add(item);
			}
			GetNameScope().Add(element.InstanceName, (object)element);
			element.propertyGroup.Attach();
			// Run spaces are told last, after the parent, name and property group are in place.
			NotifyElementAdded(element);
		}

		/// <summary>
		/// A process already in Processes is ignored, so adding it twice does not duplicate its
		/// index or its name entry.
		/// </summary>
		private void AddTransporter(Definitions.ProcessElement process)
		{
			if (!Processes.Contains(process))
			{
				process.RunSpaceIndex = Processes.Count;
				Processes.Add(process);
				process.objectClass = MyObjectClass;
				((ObjectInstance)process).Parent = this;
				GetNameScope().Add(process.InstanceName, (object)process);
				process.propertyGroup.Attach();
				NotifyElementAdded((ModelElement)process);
			}
		}

		/// <summary>
		/// With index -1 the object is appended and only it is numbered. An explicit index inserts
		/// it and renumbers every model object, because all later positions shift.
		/// </summary>
		private void InsertModelObject(IExportContext2 modelObject, bool refresh, int index = -1)
		{
			if (index == -1)
			{
				modelObject.RunSpaceIndex = ModelObjects.Count;
				ModelObjects.Add(modelObject);
			}
			else
			{
				ModelObjects.Insert(index, modelObject);
				int num = 0;
				foreach (IExportContext2 item in ModelObjects)
				{
					item.RunSpaceIndex = num;
					num++;
				}
			}
			((ObjectInstance)modelObject).Parent = this;
			GetNameScope().Add(modelObject.InstanceName, (object)modelObject);
			// refresh decides whether the property group is attached now. Run spaces are notified
			// either way.
			if (refresh)
			{
				modelObject.propertyGroup.Attach();
			}
			NotifyElementAdded((ModelElement)modelObject);
		}

		/// <summary>
		/// Only positions from index onward change, so renumbering starts there. Inserting at 2
		/// into five items moves the old items 2 through 4 to 3 through 5.
		/// </summary>
		private void InsertNode(IExportContext2 modelObject, int index)
		{
			elementsList().Insert(index, modelObject);
			RouteLink link = modelObject as RouteLink;
			if (link != null)
			{
				RouteLinks.Add(link);
			}
			for (int i = index; i < elementsList().Count; i++)
			{
				elementsList()[i].RunSpaceIndex = i;
			}
			OnObjectInserted(modelObject, index);
		}

		/// <summary>
		/// The change is announced while the object is still listed. After Remove its position is
		/// unknown, so every remaining item is renumbered from zero.
		/// </summary>
		private void RemoveNode(IExportContext2 modelObject)
		{
			NotifyElementChanged((ModelElement)modelObject);
			elementsList().Remove(modelObject);
			RouteLink link = modelObject as RouteLink;
			if (link != null && RouteLinks.Contains(link))
			{
				RouteLinks.Remove(link);
			}
			for (int i = 0; i < elementsList().Count; i++)
			{
				elementsList()[i].RunSpaceIndex = i;
			}
			OnObjectRemoved(modelObject);
		}

		/// <summary>
		/// Swaps the object at index for replacement in place. Nothing happens when they are the
		/// same reference, which also avoids removing and re-adding the same name.
		/// </summary>
		private void ReplaceNode(int index, IExportContext2 replacement)
		{
			UnitMoveNotifier notifier = new UnitMoveNotifier();
			notifier.Index = index;
			notifier.Replacement = replacement;
			notifier.Unit = elementsList()[notifier.Index];
			if ((object)notifier.Unit != notifier.Replacement)
			{
				elementsList()[notifier.Index] = notifier.Replacement;
				RemoveName(notifier.Unit.InstanceName, (object)notifier.Unit);
				RegisterName(notifier.Replacement.InstanceName, (object)notifier.Replacement);
				// When a route link replaces a route link, each network holding the old link is
				// pointed at the new one, keeping network membership across the swap.
				if (notifier.Replacement is RouteLink newLink)
				{
					if (notifier.Unit is RouteLink oldLink)
					{
						foreach (NetworkElement item in oldLink.GetNetworks(true))
						{
							item.ReplaceLink(oldLink, newLink);
						}
					}
				}
				UpdateAll(new Action<IParentChangeListener>(notifier.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
				RefreshAndUpdate();
				ForEachDependentModel(new Action<ObjectDefinition>(notifier.Apply));
			}
		}

		/// <summary>
		/// After an insert the name is registered, dependent models replay the insert at the same
		/// index, and the definition refreshes and applies all changes.
		/// </summary>
		private void OnObjectInserted(IExportContext2 modelObject, int index)
		{
			UnitInsertAction action = new UnitInsertAction();
			action.Unit = modelObject;
			action.Index = index;
			RegisterName(action.Unit.InstanceName, (object)action.Unit);
			ForEachDependentModel(new Action<ObjectDefinition>(action.Apply));
			RefreshAndUpdate();
			ApplyChanges(ChangeFlags.All);
		}

		private void OnObjectRemoved(IExportContext2 modelObject)
		{
			UnitRemoveAction action = new UnitRemoveAction();
			action.Unit = modelObject;
			RemoveName(action.Unit.InstanceName, (object)action.Unit);
			ForEachDependentModel(new Action<ObjectDefinition>(action.Apply));
			RefreshAndUpdate();
			ApplyChanges(ChangeFlags.All);
			// The removed object's own definition is told last, after this definition has
			// refreshed.
			action.Unit.definition.GetRootPropertyGroup().NotifyInstanceRemoved();
		}

		/// <summary>
		/// The object is removed and then inserted, so To is a position in the shortened list.
		/// Moving from 1 to 3 turns A,B,C,D,E into A,C,D,B,E, and all items are renumbered.
		/// </summary>
		private void MoveNode(int from, int to)
		{
			IndexRangeAction action = new IndexRangeAction();
			action.From = from;
			action.To = to;
			IExportContext2 modelObject = elementsList()[action.From];
			elementsList().RemoveAt(action.From);
			elementsList().Insert(action.To, modelObject);
			for (int i = 0; i < elementsList().Count; i++)
			{
				elementsList()[i].RunSpaceIndex = i;
			}
			ForEachDependentModel(new Action<ObjectDefinition>(action.Apply));
		}

		/// <summary>
		/// Same lookup as FindFirstModelObject, but entries rejected by IsNotNode are skipped
		/// before the first match is taken.
		/// </summary>
		private IExportContext2 FindModelObjectByName(string name)
		{
			return GetNameScope().ValuesFor(name).OfType<IExportContext2>().Where(new Func<IExportContext2, bool>(DelegateCache.Instance.IsNotNode))
				.FirstOrDefault();
		}

		public IExportContext2 FindFirstModelObject(string name)
		{
			return GetNameScope().ValuesFor(name).OfType<IExportContext2>().FirstOrDefault();
		}

		/// <summary>
		/// The query is deferred, so it reflects the name scope when it is enumerated, not when
		/// this returns.
		/// </summary>
		public IEnumerable<IExportContext2> FindModelObjects(string name)
		{
			return GetNameScope().ValuesFor(name).OfType<IExportContext2>();
		}

		/// <summary>
		/// The node is kept in both ModelObjects and RouteLinks. Its properties are not refreshed here.
		/// </summary>
		private void AddNode(RouteLink link)
		{
			// The index comes from ModelObjects, so a route link is numbered by its place in that
			// list.
			link.RunSpaceIndex = ModelObjects.Count;
			ModelObjects.Add(link);
			RouteLinks.Add(link);
			((ObjectInstance)link).Parent = this;
			GetNameScope().Add(link.InstanceName, (object)link);
			NotifyElementAdded((ModelElement)link);
		}

		/// <summary>
		/// Returns the first RouteLink under the name, ignoring other objects that share it; null
		/// when none does.
		/// </summary>
		public RouteLink FindNodeByName(string name)
		{
			return GetNameScope().ValuesFor(name).OfType<RouteLink>().FirstOrDefault();
		}

		/// <summary>
		/// Mirrors InsertModelObject for FacilityNodes: -1 appends with one new index, and any
		/// other index renumbers the whole list.
		/// </summary>
		private void InsertProcess(FacilityNode node, bool refresh, int index = -1)
		{
			if (index == -1)
			{
				node.RunSpaceIndex = FacilityNodes.Count;
				FacilityNodes.Add(node);
			}
			else
			{
				FacilityNodes.Insert(index, node);
				int num = 0;
				foreach (FacilityNode item in FacilityNodes)
				{
					item.RunSpaceIndex = num;
					num++;
				}
			}
			((ObjectInstance)node).Parent = this;
			GetNameScope().Add(node.InstanceName, (object)node);
			if (refresh)
			{
				node.propertyGroup.Attach();
			}
			NotifyElementAdded((ModelElement)node);
		}

		/// <summary>
		/// Positional insert into objectsList(); only items from index onward are renumbered, then
		/// names and dependents are updated.
		/// </summary>
		private void InsertProcessAt(FacilityNode node, int index)
		{
			objectsList().Insert(index, node);
			for (int i = index; i < objectsList().Count; i++)
			{
				objectsList()[i].RunSpaceIndex = i;
			}
			NotifyProcessInserted(node, index);
		}

		/// <summary>
		/// As in RemoveNode, the change is announced before removal and the whole list is
		/// renumbered afterwards.
		/// </summary>
		private void RemoveProcess(FacilityNode node)
		{
			NotifyElementChanged((ModelElement)node);
			objectsList().Remove(node);
			for (int i = 0; i < objectsList().Count; i++)
			{
				objectsList()[i].RunSpaceIndex = i;
			}
			NotifyProcessRemoved(node);
		}

		/// <summary>
		/// In-place replacement in objectsList(); same-reference calls do nothing. Unlike
		/// ReplaceNode there is no network handling here.
		/// </summary>
		private void ReplaceProcess(int index, FacilityNode replacement)
		{
			EntityMoveNotifier notifier = new EntityMoveNotifier();
			notifier.Index = index;
			notifier.Replacement = replacement;
			notifier.Entity = objectsList()[notifier.Index];
			if ((object)notifier.Entity != notifier.Replacement)
			{
				objectsList()[notifier.Index] = notifier.Replacement;
				RemoveName(notifier.Entity.InstanceName, (object)notifier.Entity);
				RegisterName(notifier.Replacement.InstanceName, (object)notifier.Replacement);
				UpdateAll(new Action<IParentChangeListener>(notifier.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
				RefreshAndUpdate();
				ForEachDependentModel(new Action<ObjectDefinition>(notifier.Apply));
			}
		}

		private void NotifyProcessInserted(FacilityNode node, int index)
		{
			EntityInsertAction action = new EntityInsertAction();
			action.Entity = node;
			action.Index = index;
			RegisterName(action.Entity.InstanceName, (object)action.Entity);
			ForEachDependentModel(new Action<ObjectDefinition>(action.Apply));
			RefreshAndUpdate();
			ApplyChanges(ChangeFlags.All);
		}

		/// <summary>
		/// Unregisters the name and replays the removal in dependent models, then applies all
		/// changes.
		/// </summary>
		private void NotifyProcessRemoved(FacilityNode node)
		{
			EntityRemoveAction action = new EntityRemoveAction();
			action.Entity = node;
			RemoveName(action.Entity.InstanceName, (object)action.Entity);
			ForEachDependentModel(new Action<ObjectDefinition>(action.Apply));
			ApplyChanges(ChangeFlags.All);
		}

		/// <summary>
		/// Removes nothing from any list; it only broadcasts the deletion to listeners, the
		/// elementUpdatedHandler event and dependent models.
		/// </summary>
		public void DeleteProcess(FacilityNode node)
		{
			NotifyProcessDeleted(node);
		}

		private void NotifyProcessDeleted(FacilityNode node)
		{
			EntityRemoveNotifier notifier = new EntityRemoveNotifier();
			notifier.Entity = node;
			UpdateAll(new Action<IParentChangeListener>(notifier.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
			elementUpdatedHandler?.Invoke(this, new ElementInfoBase(notifier.Entity));
			ForEachDependentModel(new Action<ObjectDefinition>(notifier.Apply));
			ApplyChanges(ChangeFlags.All);
		}

		/// <summary>
		/// Sends the same notifications as NotifyProcessDeleted, minus the elementUpdatedHandler
		/// event, using EntityUpdateNotifier.
		/// </summary>
		public void ReleaseProcess(FacilityNode node)
		{
			EntityUpdateNotifier notifier = new EntityUpdateNotifier();
			notifier.Entity = node;
			UpdateAll(new Action<IParentChangeListener>(notifier.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
			ForEachDependentModel(new Action<ObjectDefinition>(notifier.Apply));
			ApplyChanges(ChangeFlags.All);
		}

		/// <summary>
		/// Same remove-then-insert semantics as MoveNode, so To indexes the shortened list, and
		/// every item is renumbered.
		/// </summary>
		private void MoveProcess(int from, int to)
		{
			IndexSwapPairAction action = new IndexSwapPairAction();
			action.From = from;
			action.To = to;
			FacilityNode node = objectsList()[action.From];
			objectsList().RemoveAt(action.From);
			objectsList().Insert(action.To, node);
			for (int i = 0; i < objectsList().Count; i++)
			{
				objectsList()[i].RunSpaceIndex = i;
			}
			ForEachDependentModel(new Action<ObjectDefinition>(action.Apply));
		}

		/// <summary>
		/// First FacilityNode registered under the name, or null.
		/// </summary>
		public FacilityNode FindProcessByName(string name)
		{
			return GetNameScope().ValuesFor(name).OfType<FacilityNode>().FirstOrDefault();
		}

		/// <summary>
		/// Adds to Elements and Connectors and registers the name only. RunSpaceIndex, Parent,
		/// property group attachment and run-space notification are all left out, unlike
		/// AddElement.
		/// </summary>
		private void AddElementSilently(LogExpressions.ModelElement element)
		{
			Elements.Add(element);
			if (element is NetworkElement item)
			{
				Connectors.Add(item);
			}
			RegisterName(element.InstanceName, (object)element);
		}

		private void InsertElement(LogExpressions.ModelElement element, int index)
		{
			Elements.Insert(index, element);
			if (element is NetworkElement item)
			{
				Connectors.Add(item);
			}
			// The elementAdded event fires before renumbering, so handlers may see stale
			// RunSpaceIndex values on later elements.
			elementAdded?.Invoke(this, new ProcessAddedEventArgs(element));
			for (int i = index; i < Elements.Count; i++)
			{
				Elements[i].RunSpaceIndex = i;
			}
			OnElementInserted(element, index);
		}

		private void RemoveElement(LogExpressions.ModelElement element)
		{
			// The position is read while the element is still in Elements.
			int index = RemoveIndexed<LogExpressions.ModelElement>((System.Collections.ObjectModel.Collection<LogExpressions.ModelElement>)Elements, element);
			// Connectors is kept in step with Elements for network elements.
			if (element is NetworkElement item)
			{
				Connectors.Remove(item);
			}
			NotifyElementChanged(element);
			// Only elements from the freed position onward are renumbered.
			RenumberFrom<LogExpressions.ModelElement>((System.Collections.ObjectModel.Collection<LogExpressions.ModelElement>)Elements, index);
			RemoveElementInternal(element);
		}

		/// <summary>
		/// In-place replacement in Elements, with the same name swap and notifications as
		/// ReplaceNode.
		/// </summary>
		private void ReplaceElement(int index, LogExpressions.ModelElement replacement)
		{
			ElementMoveNotifier notifier = new ElementMoveNotifier();
			notifier.Index = index;
			notifier.Replacement = replacement;
			notifier.Element = Elements[notifier.Index];
			if ((object)notifier.Element != notifier.Replacement)
			{
				Elements[notifier.Index] = notifier.Replacement;
				RemoveName(notifier.Element.InstanceName, (object)notifier.Element);
				RegisterName(notifier.Replacement.InstanceName, (object)notifier.Replacement);
				UpdateAll(new Action<IParentChangeListener>(notifier.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
				RefreshAndUpdate();
				ForEachDependentModel(new Action<ObjectDefinition>(notifier.Apply));
			}
		}

		/// <summary>
		/// The event fires only when there are handlers and process is not null, but the insert
		/// happens even for null. IndexNodes then renumbers before dependents are told.
		/// </summary>
		public void InsertTransporter(Definitions.ProcessElement process, int index)
		{
			Processes.Insert(index, process);
			if (elementAdded != null && process != null)
			{
				elementAdded(this, new ProcessAddedEventArgs(process));
			}
			IndexNodes();
			OnElementInserted(process, index);
		}

		/// <summary>
		/// Gathers names from every schedule table and from each repeating property that is visible
		/// for GetRootPropertyGroup().
		/// </summary>
		public IEnumerable<string> CollectNames(Predicate<PropertyDefinition> filter)
		{
			// One shared context carries the filter and result list, so every collector below
			// appends to the same list in visiting order: schedule tables first, then repeating
			// properties.
			PropertyFilterContext context = new PropertyFilterContext();
			context.Filter = filter;
			context.Names = new List<string>();
			using (IEnumerator<BoundTable> enumerator = GetScheduleHelper().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PropertyNameCollector collector = new PropertyNameCollector();
					collector.Context = context;
					collector.Owner = enumerator.Current;
					collector.Owner.GetModel().ForEachProperty(new Action<PropertyDefinition>(collector.Collect));
				}
			}
			foreach (PropertyDefinition item in GetRootPropertyGroup().GetDefinitionCursor())
			{
				VisiblePropertyCollector collector = new VisiblePropertyCollector();
				collector.Context = context;
				collector.Owner = item as RepeatingPropertyDefinition;
				// Repeating properties not visible in the root property group add no names.
				if (collector.Owner != null && collector.Owner.IsVisibleIn(GetRootPropertyGroup()))
				{
					collector.Owner.Definitions.ForEachDefinition(new Action<PropertyDefinition>(collector.Collect));
				}
			}
			return context.Names;
		}

		/// <summary>
		/// Accepts only paths with exactly two dot-separated parts. Blank input, a single name or
		/// three parts such as a.b.c all return null.
		/// </summary>
		public PropertyDefinition FindObjectByPath(string path, Predicate<PropertyDefinition> match = null)
		{
			PropertyFinder finder = new PropertyFinder();
			if (string.IsNullOrWhiteSpace(path))
			{
				return null;
			}
			string[] array = path.Split('.');
			finder.Found = null;
			if (array.Length == 2)
			{
				finder.OwnerName = array[0];
				finder.PropertyName = array[1];
				// The owner name is tried as a schedule table first. Only if that finds nothing is
				// a repeating property with a matching owner name searched.
				BoundTable table = GetScheduleHelper().FindTable(finder.OwnerName);
				if (table != null)
				{
					table.GetModel().ForEachProperty(new Action<PropertyDefinition>(finder.VisitProperty));
				}
				if (finder.Found == null)
				{
					RepeatingPropertyDefinition repeating = GetRootPropertyGroup().OfType<RepeatingPropertyDefinition>().FirstOrDefault(new Func<RepeatingPropertyDefinition, bool>(finder.MatchesOwnerName));
					if (repeating != null)
					{
						repeating.Definitions.ForEachDefinition(new Action<PropertyDefinition>(finder.VisitNestedProperty));
					}
				}
			}
			else
			{
				return null;
			}
			if (finder.Found == null)
			{
				return null;
			}
			// A found property that fails match yields null rather than a fallback search.
			if (match != null && !match(finder.Found))
			{
				return null;
			}
			return finder.Found;
		}

		/// <summary>
		/// Sets this definition as the parent and registers the list with the process helper. It
		/// returns the same instance with its concrete type.
		/// </summary>
		private T Adopt<T>(T list) where T : ObjectList
		{
			list.Parent = this;
			GetProcessHelper().Add(list);
			return list;
		}

		public ListObject CreateStringList(string name = null)
		{
			// Without a name, GetUniqueName derives one from the base name StringList; the other
			// Create methods do the same with their own base names.
			return Adopt((ListObject)(object)StringListProperty.GetOrCreate(Context).CreateInstance(name ?? GetUniqueName("StringList")));
		}

		public ObjectList2 CreateObjectList(string name = null)
		{
			return Adopt((ObjectList2)(object)ObjectListProperty.GetOrCreate(Context).CreateInstance(name ?? GetUniqueName("ObjectList")));
		}

		public TransporterList CreateTransporterList(string name = null)
		{
			return Adopt((TransporterList)(object)TransporterListProperty.GetOrCreate(Context).CreateInstance(name ?? GetUniqueName("TransporterList")));
		}

		public NodeList2 CreateNodeList(string name = null)
		{
			return Adopt((NodeList2)(object)NodeListProperty.GetOrCreate(Context).CreateInstance(name ?? GetUniqueName("NodeList")));
		}

		/// <summary>
		/// includeInherited is passed to the owner filter, which decides whether lists not owned by
		/// this definition can match; the first match wins.
		/// </summary>
		public ObjectList FindElement(string name, bool includeInherited = false)
		{
			ObjectOwnerFilter filter = new ObjectOwnerFilter();
			filter.Filter = includeInherited;
			filter.Owner = this;
			return GetProcessHelper().FilterByName(name).Where(new Func<ObjectList, bool>(filter.Matches)).FirstOrDefault();
		}

		/// <summary>
		/// Like FindElement, but the match is tested against the given owner rather than this
		/// definition.
		/// </summary>
		public ObjectList FindElementInModel(string name, ObjectDefinition owner)
		{
			ObjectOwnerMatcher matcher = new ObjectOwnerMatcher();
			matcher.Owner = owner;
			return GetProcessHelper().FilterByName(name).Where(new Func<ObjectList, bool>(matcher.Matches)).FirstOrDefault();
		}

		/// <summary>
		/// Only lists whose parent is this definition are destroyed. For any other list it returns
		/// false and changes nothing.
		/// </summary>
		public bool DestroyElement(ObjectList list)
		{
			if ((object)list.Parent == this)
			{
				list.DestroyInstance();
				list.definition.DestroyInstance(list);
				GetProcessHelper().Remove(list);
				((ObjectInstance)list).Parent = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// After a restore the list's name is registered and dependents replay the insert at index.
		/// Changes are applied only when this definition owns the list, and the count event fires
		/// regardless.
		/// </summary>
		internal void AddRestoredElement(ObjectList list, int index)
		{
			ObjectInsertAction action = new ObjectInsertAction();
			action.Index = index;
			action.Object = list;
			RegisterName(action.Object.InstanceName, (object)action.Object);
			ForEachDependentModel(new Action<ObjectDefinition>(action.Apply));
			RefreshAndUpdate();
			if (action.Object.IsOwnedBy(this))
			{
				ApplyChanges(ChangeFlags.All);
			}
			RaiseCountChanged(action.Object);
		}

		/// <summary>
		/// Each restorer gets back the value stored for it in restoreHandles.
		/// </summary>
		internal void RestoreListItems(ObjectList list, int index, Dictionary<IListRestorer, object> restoreHandles)
		{
			foreach (KeyValuePair<IListRestorer, object> item in restoreHandles)
			{
				item.Key.ListRestored(list, item.Value);
			}
		}

		/// <summary>
		/// Gives listeners and dependent models the restoreHandles dictionary through SaveHandle;
		/// it has the same key type that RestoreListItems and RestoreListItemAt read back.
		/// </summary>
		internal void RestoreElementHandles(ObjectList list, Dictionary<IListRestorer, object> restoreHandles)
		{
			ObjectHandleSaver saver = new ObjectHandleSaver();
			saver.Object = list;
			saver.Handles = restoreHandles;
			UpdateAll(new Action<IParentChangeListener>(saver.SaveHandle), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
			ForEachDependentModel(new Action<ObjectDefinition>(saver.Apply));
		}

		/// <summary>
		/// Changes are applied before the name is removed and listeners are told. Object errors for
		/// every item in ListData are then cleared, so none outlive the list.
		/// </summary>
		internal void RemoveOwnedElement(ObjectList list)
		{
			ObjectRemoveNotifier notifier = new ObjectRemoveNotifier();
			notifier.Object = list;
			if (notifier.Object.IsOwnedBy(this))
			{
				ApplyChanges(ChangeFlags.All);
			}
			RemoveName(notifier.Object.InstanceName, (object)notifier.Object);
			UpdateAll(new Action<IParentChangeListener>(notifier.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
			foreach (IGridObject current in notifier.Object.ListData)
			{
				Coordinator.ObjectErrors().RemoveObjectErrors(current);
			}
			ForEachDependentModel(new Action<ObjectDefinition>(notifier.Apply));
			RaiseUsageChanged(notifier.Object);
		}

		/// <summary>
		/// The old list's name and item errors go first, then the replacement is registered. The
		/// usage event is raised for the old list and the count event for the new one.
		/// </summary>
		internal void ReplaceElementAt(int index, ObjectList oldList, ObjectList newList)
		{
			ObjectMoveNotifier notifier = new ObjectMoveNotifier();
			notifier.Object = oldList;
			notifier.Index = index;
			notifier.Replacement = newList;
			RemoveName(notifier.Object.InstanceName, (object)notifier.Object);
			foreach (IGridObject current in notifier.Object.ListData)
			{
				Coordinator.ObjectErrors().RemoveObjectErrors(current);
			}
			RegisterName(notifier.Replacement.InstanceName, (object)notifier.Replacement);
			UpdateAll(new Action<IParentChangeListener>(notifier.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
			RefreshAndUpdate();
			ForEachDependentModel(new Action<ObjectDefinition>(notifier.Apply));
			RaiseUsageChanged(notifier.Object);
			RaiseCountChanged(notifier.Replacement);
		}

		/// <summary>
		/// restoreHandles may be null, in which case no restorer is called. The limit event fires
		/// before dependent models replay the row.
		/// </summary>
		internal void RestoreListItemAt(ObjectList list, TableRow row, int index, Dictionary<IListRestorer, object> restoreHandles)
		{
			ObjectListRestorer restorer = new ObjectListRestorer();
			restorer.Object = list;
			restorer.Tuple = row;
			restorer.Index = index;
			restorer.Handles = restoreHandles;
			RefreshAndUpdate();
			if (restorer.Object.IsOwnedBy(this))
			{
				ApplyChanges(ChangeFlags.All);
			}
			if (restorer.Handles != null)
			{
				foreach (KeyValuePair<IListRestorer, object> item in restorer.Handles)
				{
					item.Key.ListItemRestored(restorer.Object, restorer.Index, restorer.Tuple, item.Value);
				}
			}
			RaiseLimitChanged(restorer.Object);
			ForEachDependentModel(new Action<ObjectDefinition>(restorer.Apply));
		}

		/// <summary>
		/// Passes the row and restoreHandles to listeners and dependent models through
		/// ObjectItemRemover.
		/// </summary>
		internal void NotifyItemRestored(ObjectList list, TableRow row, Dictionary<IListRestorer, object> restoreHandles)
		{
			ObjectItemRemover remover = new ObjectItemRemover();
			remover.Object = list;
			remover.Tuple = row;
			remover.Handles = restoreHandles;
			UpdateAll(new Action<IParentChangeListener>(remover.SaveHandle), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
			ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
		}

		/// <summary>
		/// Listeners are told about the row, then dependents record the row change. Changes are
		/// applied only for lists this definition owns.
		/// </summary>
		internal void UnlinkItem(ObjectList list, TableRow row)
		{
			ObjectTupleNotifier notifier = new ObjectTupleNotifier();
			notifier.Object = list;
			notifier.Tuple = row;
			UpdateAll(new Action<IParentChangeListener>(notifier.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
			ForEachDependentModel(new Action<ObjectDefinition>(notifier.RegisterTupleChange));
			if (notifier.Object.IsOwnedBy(this))
			{
				ApplyChanges(ChangeFlags.All);
			}
			RaiseLimitChanged(notifier.Object);
		}

		/// <summary>
		/// Nothing happens when HarvestAllDefinitions returns true. Otherwise listeners are skipped
		/// while suspended, but the refresh, the dependent replay and the limit event still run.
		/// </summary>
		internal void RemoveItem(ObjectList list, TableRow row)
		{
			TupleRemovalRelay relay = new TupleRemovalRelay();
			relay.TupleKey = list;
			relay.TupleOwner = row;
			if (!HarvestAllDefinitions(Context))
			{
				if (IsNotSuspended())
				{
					UpdateAll(new Action<IParentChangeListener>(relay.NotifyTupleRemoved), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
				}
				RefreshAndUpdate();
				ForEachDependentModel(new Action<ObjectDefinition>(relay.ApplyTupleRemoval));
				RaiseLimitChanged(relay.TupleKey);
			}
		}

		/// <summary>
		/// True only when the element's parent has a different model id and its inheritance
		/// relation to this definition is Gamma. A same-model element is never foreign.
		/// </summary>
		public bool IsForeignElement(LogExpressions.ModelElement element)
		{
			if (element.Parent.GetModelId() != GetModelId() && GetInheritanceRelation(element.Parent) == DefinitionRelation.Gamma)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Elements whose parent is another definition are ignored. Process elements go to
		/// DestroyNode and skip all the steps below.
		/// </summary>
		public void DeleteElement(LogExpressions.ModelElement element, bool notify = true)
		{
			if ((object)element.Parent == this)
			{
				if (element is ProcessElement process)
				{
					DestroyNode(process);
					return;
				}
				element.DestroyInstance();
				// Running simulations are told before the element leaves Elements and its name
				// scope.
				NotifyElementRemoved(element);
				// RemoveIndexed returns the old position, which RenumberFrom uses to renumber only
				// the elements after it.
				int index = RemoveIndexed<LogExpressions.ModelElement>((System.Collections.ObjectModel.Collection<LogExpressions.ModelElement>)Elements, element);
				element.definition.DestroyInstance(element);
				((ObjectInstance)element).Parent = null;
				GetNameScope().Remove(element.InstanceName, (object)element);
				RenumberFrom<LogExpressions.ModelElement>((System.Collections.ObjectModel.Collection<LogExpressions.ModelElement>)Elements, index);
				// notify controls only NotifyElementChanged. RemoveElementInternal and the
				// elementRemoved event always run.
				if (notify)
				{
					NotifyElementChanged(element);
				}
				RemoveElementInternal(element);
				elementRemoved?.Invoke(this, new ProcessAddedEventArgs(element));
			}
		}
	}
}
