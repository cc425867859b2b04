/*
 * Holds one resource requirement of a seize request: which resources to seize (a specific object,
 * the parent object, or the members of a list), how many, and how candidates are scored, filtered,
 * reserved and moved. Initialize resolves these settings from property handles, while
 * InitializeFromRecord takes values already resolved; both acquire a pooled run space when a
 * seizing entity is given, and ClearState releases it. Expression-backed counts are resolved
 * lazily and cached in nullable fields and dictionaries until Reset or ClearState clears them. For
 * the Deficient quantity kind, counts are reduced by what the seize node already holds, which
 * ResetSelectedResources gathers from the node's active seizures through IsMatch. CollectMatches
 * expands the configured resources into ResourceCandidate entries, and the Compute and Try methods
 * give per-candidate scores, efficiencies, priorities and reservation timeouts.
 */
using System;
using System.Collections.Generic;
using App.Experiments;
using App.Inventory;
using AllocationModel;
using Calendars;
using Definitions;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties;
using PropertyGrid;
using Scheduling;
using Storage;
using Tables;
using Textures;
using DataTable2;
using SM = Dorvetec.DorvetecEnums;
using SR = Dorvetec.Engine.Resources;
using A = GalteZa;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ErrorReporter = Properties.ErrorReporter;

namespace Routing
{
	/// <summary>
	/// Owned by the SeizeRequest passed to the constructor; the seize node, seizer, run context and
	/// active seizures are all reached through that owner via ParentObject.
	/// </summary>
	internal class ResourceRequirement
	{
		private readonly SeizeRequest _outerInstance;
		/// <summary>
		/// Context in which every property expression is resolved: either a pooled run space
		/// acquired by one of the initialize methods, or the seizer itself. Only the pooled kind is
		/// handed back to the pool in ClearState.
		/// </summary>
		private ExecutionContext _hostPlusRunSpace;
		/// <summary>
		/// Row index passed to every expression resolution; InitializeFromRecord fixes it at 0.
		/// </summary>
		private int _runIndex;
		private ConstraintLogicRunSpace _seizingEntity;
		private SM.ObjectSeizeType _objectSeizeType;
		private ObjectRunSpace _ownerObject;
		private ListReference2 _resourceList;
		private string _ownerObjectName;
		private SR.QuantityType _specifierQuantityType;
		/// <summary>
		/// Cached requested count before any Deficient adjustment; null means not yet resolved.
		/// Reset and ClearState set it back to null.
		/// </summary>
		private int? _rawNumberOfResources;
		private ElementHandle<NumericExpression> _numberOfResourcesPropertyInstance;
		/// <summary>
		/// Cached result of ComputeNumberOfResources; null means it must be recomputed.
		/// </summary>
		private int? _numberOfResources;
		private ElementHandle<NumericExpression> _unitsPerResourcePropertyInstance;
		private SM.SeizeSelectionGoal _selectionGoal;
		/// <summary>
		/// Random number stream index used when SelectionGoal is Random, exposed as SelectionValue.
		/// </summary>
		private int _randomNumberStreamIndex;
		private ElementHandle<NumericExpression> _selectionConditionPropertyInstance;
		/// <summary>
		/// Tri-state cache: null means the handle's flag has not yet been evaluated with an empty
		/// specifier, and false means the expression does not apply. The efficiency, reservation
		/// timeout and move priority caches below follow the same rule.
		/// </summary>
		private bool? _isSelectionConditionSpecified;
		private ElementHandle<NumericExpression> _selectionValueExpressionPropertyInstance;
		private ElementHandle<NumericExpression> _resourceEfficiencyPropertyInstance;
		private bool? _isResourceEfficiencySpecified;
		private SM.ObjectReleaseOrder _releaseOrder;
		private ElementHandle<NumericExpression> _keepReservedConditionPropertyInstance;
		private ElementHandle<NumericExpression> _reservationTimeoutPropertyInstance;
		private bool? _isReservationTimeoutSpecified;
		private StepSequence _onSeizedProcess;
		private StepSequence _onReleasedProcess;
		private SM.SeizeRequestVisitType _specifierRequestMoveType;
		private TransferNode _destinationNodeObject;
		private ElementHandle<NumericExpression> _movePriorityPropertyInstance;
		private bool? _isMovePrioritySpecified;
		private bool _recordResourceCost;
		private SM.SeizePerUseCostAccrualMethod _perUseCostAccrualMethod;
		private StepSequence _onCapacityChangedProcess;
		/// <summary>
		/// Valid list members in list order, exposed through ResourceCollection; the same object
		/// may appear more than once.
		/// </summary>
		private readonly List<ColumnValue> _resourceIdentifiersList = new List<ColumnValue>();
		/// <summary>
		/// Maps each resource object to the first ColumnValue it appeared with. Later duplicates
		/// stay only in the list.
		/// </summary>
		private readonly Dictionary<ObjectRunSpace, ColumnValue> _resourceIdentifiersDictionary = new Dictionary<ObjectRunSpace, ColumnValue>();
		/// <summary>
		/// Per-resource cache of units-per-resource results, cleared by Reset.
		/// </summary>
		private readonly Dictionary<ObjectRunSpace, int> _numberOfResourcesStoredDictionary = new Dictionary<ObjectRunSpace, int>();
		/// <summary>
		/// Per-resource sum of GetSequence over matching active seizures, filled by
		/// ResetSelectedResources. Its keys are what GetAvailableEntities returns, and its values
		/// are subtracted in Deficient mode.
		/// </summary>
		private readonly Dictionary<ObjectRunSpace, int> _resourceNumberAllocatedDictionary = new Dictionary<ObjectRunSpace, int>();

		public ResourceRequirement(SeizeRequest outer)
		{
			_outerInstance = outer;
			// ResourceCollection is assigned once here, over the list that the initialize methods
			// fill.
			ResourceCollection = ReadOnlyListExtensions.AsReadOnly(_resourceIdentifiersList);
		}

		protected SeizeRequest ParentObject => _outerInstance;

		/// <summary>
		/// Resolves each setting from its property handle at runIndex. A handle with no target
		/// falls back to a default: Specific seize type, PreferredOrder goal, Specific quantity and
		/// cost recording on. Handles for counts, conditions, efficiency, timeouts and move
		/// priority are only stored here; they are evaluated later, per resource.
		/// </summary>
		internal void Initialize(
			ConstraintLogicRunSpace seizingEntity,
			ElementHandle<EnumGridProperty> resourceTypePropertyInstance,
			ElementHandle<CollectionArgument> resourceNamePropertyInstance,
			ElementHandle<PropertyGrid.CollectionReference> resourceListNamePropertyInstance,
			ElementHandle<EnumGridProperty> quantityTypePropertyInstance,
			ElementHandle<NumericExpression> numberOfResourcesPropertyInstance,
			ElementHandle<NumericExpression> unitsPerResourcePropertyInstance,
			ElementHandle<EnumGridProperty> selectionGoalPropertyInstance,
			ElementHandle<NumericExpression> selectionValueExpressionPropertyInstance,
			ElementHandle<NumericExpression> selectionConditionPropertyInstance,
			ElementHandle<NumericExpression> resourceEfficiencyPropertyInstance,
			ElementHandle<EnumGridProperty> moveOrReleaseOrderPropertyInstance,
			ElementHandle<NumericExpression> keepReservedConditionPropertyInstance,
			ElementHandle<NumericExpression> reservationTimeoutPropertyInstance,
			ElementHandle<ElementPropertyInstance> onSeizedProcessPropertyInstance,
			ElementHandle<ElementPropertyInstance> onReleasedProcessPropertyInstance,
			ElementHandle<EnumGridProperty> requestMovePropertyInstance,
			ElementHandle<ItemSelectionValue> destinationNodePropertyInstance,
			ElementHandle<NumericExpression> movePriorityPropertyInstance,
			ElementHandle<EnumGridProperty> recordResourceCostPropertyInstance,
			ElementHandle<EnumGridProperty> perUseCostAccrualMethodPropertyInstance,
			ElementHandle<NumericExpression> randomNumberStreamPropertyInstance,
			ElementHandle<ElementPropertyInstance> onCapacityChangedProcessPropertyInstance,
			int runIndex)
		{
			SeizingEntity = seizingEntity;

			// With a seizing entity, a pooled run space is acquired from the seize node, its
			// location parent and the entity's parent run space, so expressions can reach both.
			// ClearState must release it.
			if (SeizingEntity != null)
			{
				_hostPlusRunSpace = ((ElementRunSpace) ParentObject.GetSeizeNode()).GetRunContext().GetTokenRunSpacePool().Acquire(ParentObject.GetSeizeNode(), (ElementRunSpace) ParentObject.GetSeizeNode().CurrentLocationParent, SeizingEntity.ParentRunSpace, ParentObject.GetSeizer().tableRowReferences);
			}
			else
			{
				_hostPlusRunSpace = ParentObject.GetSeizer();
			}

			// With no resource type handle, the requirement seizes a specific object.
			ObjectSeizeType = resourceTypePropertyInstance.HasTarget() ? (SM.ObjectSeizeType) resourceTypePropertyInstance.ResolveEnum(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, runIndex) : SM.ObjectSeizeType.Specific;
			if (ObjectSeizeType == SM.ObjectSeizeType.ParentObject)
			{
				// The ParentObject seize type resolves the host context's parent object, which
				// becomes the only resource.
				Entity = ElementResolver.ResolveObject<ObjectRunSpace>(_hostPlusRunSpace, ElementResolver.ObjectType.ParentObject, (object) resourceTypePropertyInstance.GetTarget() as EnumGridProperty, false);
			}
			else if (ObjectSeizeType == SM.ObjectSeizeType.Specific)
			{
				Entity = resourceNamePropertyInstance.HasTarget() ? ElementResolver.ResolveObjectByProperty<ObjectRunSpace, CollectionArgument>(_hostPlusRunSpace, resourceNamePropertyInstance, runIndex, true) : null;
			}
			else if (ObjectSeizeType == SM.ObjectSeizeType.FromList)
			{
				// A list handle without a target yields the empty list, which leaves Entity null
				// and no resource identifiers.
				ResourceList = resourceListNamePropertyInstance.HasTarget() ? ElementResolver.ResolveListByProperty(_hostPlusRunSpace, resourceListNamePropertyInstance, runIndex, Dorvetec.ListType.Object) : ListReference2.Empty;

				if (!ResourceList.IsEmpty())
				{
					ListReference2.ColumnValueEnumerator enumerator = ResourceList.EnumerateColumnInfos(_hostPlusRunSpace, ResourceList.GetValue()).GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							ColumnValue condition = enumerator.Current;
							// Null members and invalid resources are skipped; IsValidResource also
							// reports a property error for the invalid ones.
							if (IsValidResource(condition, resourceListNamePropertyInstance))
							{
								_resourceIdentifiersList.Add(condition);
								// A duplicate object stays in the list, but only its first
								// specifier is kept in the dictionary, so TryGetResourceSpecifier
								// returns that one.
								if (!_resourceIdentifiersDictionary.ContainsKey(condition.GetValue()))
								{
									_resourceIdentifiersDictionary.Add(condition.GetValue(), condition);
								}
							}
						}
					}
					finally
					{
						// Disposed in finally, so the enumerator is released even when a
						// resolution or an error report throws.
						enumerator.Dispose();
					}
				}
			}

			string hierarchicalName;
			// The name falls back to the list's instance name, or to empty when neither an entity
			// nor a list is set.
			if (Entity == null)
			{
				hierarchicalName = ResourceList.IsEmpty() ? string.Empty : ResourceList.GetInstanceName();
			}
			else
			{
				hierarchicalName = Entity.HierarchicalName;
			}
			HierarchicalName = hierarchicalName;

			// Only a Deficient seize quantity or an All release quantity changes the kind; any
			// other resolved value, or a missing handle, keeps Specific.
			QuantityKind = SR.QuantityType.Specific;

			if (quantityTypePropertyInstance.HasTarget())
			{
				System.Enum quantityType = quantityTypePropertyInstance.ResolveEnum(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, runIndex);

				// The enum's runtime type is checked because this handle can resolve to either a
				// seize or a release quantity type.
				if (quantityType.GetType() == typeof(SM.SeizeQuantityType) && (SM.SeizeQuantityType) quantityType == SM.SeizeQuantityType.Deficient)
				{
					QuantityKind = SR.QuantityType.Deficient;
				}
				else if (quantityType.GetType() == typeof(SM.ReleaseQuantityType) && (SM.ReleaseQuantityType) quantityType == SM.ReleaseQuantityType.All)
				{
					QuantityKind = SR.QuantityType.All;
				}
			}

			_numberOfResourcesPropertyInstance = numberOfResourcesPropertyInstance;

			_unitsPerResourcePropertyInstance = unitsPerResourcePropertyInstance;

			SelectionGoal = selectionGoalPropertyInstance.HasTarget() ? (SM.SeizeSelectionGoal) selectionGoalPropertyInstance.ResolveEnum(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, runIndex) : SM.SeizeSelectionGoal.PreferredOrder;

			_selectionValueExpressionPropertyInstance = selectionValueExpressionPropertyInstance;

			// The stream index is floored, so 2.7 gives stream 2; a missing handle uses stream 0.
			if (SelectionGoal == SM.SeizeSelectionGoal.Random)
			{
				SelectionValue = randomNumberStreamPropertyInstance.HasTarget() ? (int) Math.Floor((double) randomNumberStreamPropertyInstance.Resolve(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, runIndex)) : 0;

				// A negative index is reported and Initialize returns here, so the settings below
				// are not assigned in this call.
				if (SelectionValue < 0)
				{
					ErrorReporter.ReportPropertyError(_hostPlusRunSpace, randomNumberStreamPropertyInstance.GetTarget(), string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), SelectionValue.ToString()));
					return;
				}
			}

			// A missing handle leaves the enum's default value.
			ReleaseOrder = moveOrReleaseOrderPropertyInstance.HasTarget() ? (SM.ObjectReleaseOrder) moveOrReleaseOrderPropertyInstance.ResolveEnum(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, runIndex) : default;

			_selectionConditionPropertyInstance = selectionConditionPropertyInstance;

			_resourceEfficiencyPropertyInstance = resourceEfficiencyPropertyInstance;

			_keepReservedConditionPropertyInstance = keepReservedConditionPropertyInstance;

			_reservationTimeoutPropertyInstance = reservationTimeoutPropertyInstance;

			OnSeizedProcess = onSeizedProcessPropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementInContext<StepSequence, ElementPropertyInstance>(_hostPlusRunSpace, onSeizedProcessPropertyInstance, _hostPlusRunSpace.ParentObjectRunSpace, runIndex, false, false) : null;

			OnReleasedProcess = onReleasedProcessPropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementInContext<StepSequence, ElementPropertyInstance>(_hostPlusRunSpace, onReleasedProcessPropertyInstance, _hostPlusRunSpace.ParentObjectRunSpace, runIndex, false, false) : null;

			// When no visit type is given, a destination handle with a target implies ToNode, and
			// otherwise None.
			if (requestMovePropertyInstance.HasTarget())
			{
				RequestVisitType = (SM.SeizeRequestVisitType) requestMovePropertyInstance.ResolveEnum(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, runIndex);
			}
			else
			{
				RequestVisitType = destinationNodePropertyInstance.HasTarget() ? SM.SeizeRequestVisitType.ToNode : SM.SeizeRequestVisitType.None;
			}

			// The destination is resolved only for ToNode. In other cases DestinationNode can fall
			// back to the seize node's current node.
			if (RequestVisitType == SM.SeizeRequestVisitType.ToNode)
			{
				_destinationNodeObject = ElementResolver.ResolveNode(_hostPlusRunSpace, destinationNodePropertyInstance, runIndex);
			}

			_movePriorityPropertyInstance = movePriorityPropertyInstance;

			// Cost recording is on unless the resolved value is 0 or negative; a missing handle
			// also means on.
			RecordResourceCost = recordResourceCostPropertyInstance.HasTarget() ? (double) recordResourceCostPropertyInstance.Resolve(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, runIndex) > 0 : true;

			PerUseCostMethod = perUseCostAccrualMethodPropertyInstance.HasTarget() ? (SM.SeizePerUseCostAccrualMethod) perUseCostAccrualMethodPropertyInstance.ResolveEnum(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, runIndex) : default;

			OnCapacityChangedProcess = onCapacityChangedProcessPropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementInContext<StepSequence, ElementPropertyInstance>(_hostPlusRunSpace, onCapacityChangedProcessPropertyInstance, _hostPlusRunSpace.ParentObjectRunSpace, runIndex, false, false) : null;

			_runIndex = runIndex;
		}

		/// <summary>
		/// Rebuilds the requirement from values already resolved elsewhere; only the run space and
		/// the resource list are resolved again here. The run index is fixed at 0, both for that
		/// and for every later expression evaluation.
		/// </summary>
		internal void InitializeFromRecord(
			ConstraintLogicRunSpace seizingEntity,
			SM.ObjectSeizeType objectSeizeType, ObjectRunSpace ownerObject,
			ElementHandle<PropertyGrid.CollectionReference> resourceListNamePropertyInstance,
			SR.QuantityType quantityType,
			ElementHandle<NumericExpression> numberOfResourcesPropertyInstance,
			ElementHandle<NumericExpression> unitsPerResourcePropertyInstance,
			SM.SeizeSelectionGoal selectionGoal,
			ElementHandle<NumericExpression> selectionValueExpressionPropertyInstance,
			ElementHandle<NumericExpression> selectionConditionPropertyInstance,
			ElementHandle<NumericExpression> resourceEfficiencyPropertyInstance,
			SM.ObjectReleaseOrder releaseOrder,
			ElementHandle<NumericExpression> keepReservedConditionPropertyInstance,
			ElementHandle<NumericExpression> reservationTimeoutPropertyInstance,
			StepSequence onSeizedProcess,
			StepSequence onReleasedProcess,
			SM.SeizeRequestVisitType requestMoveType,
			TransferNode destinationNode,
			ElementHandle<NumericExpression> movePriorityPropertyInstance,
			bool recordResourceCost,
			SM.SeizePerUseCostAccrualMethod perUseCostAccrualMethod,
			int randomNumberStreamIndex,
			StepSequence onCapacityChangedProcess)
		{
			SeizingEntity = seizingEntity;

			if (SeizingEntity != null)
			{
				_hostPlusRunSpace = ((ElementRunSpace) ParentObject.GetSeizeNode()).GetRunContext().GetTokenRunSpacePool().Acquire(ParentObject.GetSeizeNode(), (ElementRunSpace) ParentObject.GetSeizeNode().CurrentLocationParent, SeizingEntity.ParentRunSpace, ParentObject.GetSeizer().tableRowReferences);
			}
			else
			{
				_hostPlusRunSpace = ParentObject.GetSeizer();
			}

			ObjectSeizeType = objectSeizeType;

			Entity = ownerObject;

			// The list is resolved at row 0 only for FromList. Any other seize type gets the empty
			// list, so the loop below is skipped.
			ResourceList = ObjectSeizeType == SM.ObjectSeizeType.FromList ? ElementResolver.ResolveListByProperty(_hostPlusRunSpace, resourceListNamePropertyInstance, 0, Dorvetec.ListType.Object) : ListReference2.Empty;

			if (!ResourceList.IsEmpty())
			{
				ListReference2.ColumnValueEnumerator enumerator = ResourceList.EnumerateColumnInfos(_hostPlusRunSpace, ResourceList.GetValue()).GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						ColumnValue condition = enumerator.Current;
						if (IsValidResource(condition, resourceListNamePropertyInstance))
						{
							_resourceIdentifiersList.Add(condition);

							if (!_resourceIdentifiersDictionary.ContainsKey(condition.GetValue()))
							{
								_resourceIdentifiersDictionary.Add(condition.GetValue(), condition);
							}
						}
					}
				}
				finally
				{
					enumerator.Dispose();
				}
			}

			string hierarchicalName;
			if (Entity == null)
			{
				hierarchicalName = ResourceList.IsEmpty() ? string.Empty : ResourceList.GetInstanceName();
			}
			else
			{
				hierarchicalName = Entity.HierarchicalName;
			}
			HierarchicalName = hierarchicalName;

			QuantityKind = quantityType;

			_numberOfResourcesPropertyInstance = numberOfResourcesPropertyInstance;

			_unitsPerResourcePropertyInstance = unitsPerResourcePropertyInstance;

			SelectionGoal = selectionGoal;

			_selectionValueExpressionPropertyInstance = selectionValueExpressionPropertyInstance;

			_selectionConditionPropertyInstance = selectionConditionPropertyInstance;

			_resourceEfficiencyPropertyInstance = resourceEfficiencyPropertyInstance;

			ReleaseOrder = releaseOrder;

			_keepReservedConditionPropertyInstance = keepReservedConditionPropertyInstance;

			_reservationTimeoutPropertyInstance = reservationTimeoutPropertyInstance;

			OnSeizedProcess = onSeizedProcess;
			OnReleasedProcess = onReleasedProcess;

			RequestVisitType = requestMoveType;

			_destinationNodeObject = destinationNode;

			_movePriorityPropertyInstance = movePriorityPropertyInstance;

			// The stored stream index is taken as given; this path makes no negative check.
			SelectionValue = randomNumberStreamIndex;

			RecordResourceCost = recordResourceCost;

			PerUseCostMethod = perUseCostAccrualMethod;

			OnCapacityChangedProcess = onCapacityChangedProcess;

			_runIndex = 0;
		}

		public ConstraintLogicRunSpace SeizingEntity
		{
			get => _seizingEntity;
			private set => _seizingEntity = value;
		}

		public SM.ObjectSeizeType ObjectSeizeType
		{
			get => _objectSeizeType;
			private set => _objectSeizeType = value;
		}

		public ObjectRunSpace Entity
		{
			get => _ownerObject;
			private set => _ownerObject = value;
		}

		public ListReference2 ResourceList
		{
			get => _resourceList;
			private set => _resourceList = value;
		}

		public ReadOnlyListView<ColumnValue> ResourceCollection { get; }

		/// <summary>
		/// Accepts a list member only if it is non-null, has a resource state, and is not a
		/// population agent whose display path has facility view enabled. The last two cases report
		/// a property error against the list handle; a null member is dropped without a report.
		/// </summary>
		private bool IsValidResource(ColumnValue resourceSpecifier, ElementHandle<PropertyGrid.CollectionReference> resourceListNamePropertyInstance)
		{
			ObjectRunSpace resource = resourceSpecifier.GetValue();
			if (resource == null)
			{
				return false;
			}

			if (resource.ResourceState() == null)
			{
				ErrorReporter.ReportPropertyError(_hostPlusRunSpace, resourceListNamePropertyInstance.GetTarget(), string.Format(ResourceStrings.ErrorResourceRequirementInvalidResourceReferenceException(), resource.HierarchicalName, ResourceList.GetInstanceName()));
				return false;
			}

			PopulationAgent agent = resource as PopulationAgent;
			if (agent != null && agent.GetDisplayPath().FacilityViewEnabled())
			{
				ErrorReporter.ReportPropertyError(_hostPlusRunSpace, resourceListNamePropertyInstance.GetTarget(), string.Format(ResourceStrings.ErrorResourceRequirementInvalidResourceReferenceExceptionDestroyableEntityType(), resource.HierarchicalName, ResourceList.GetInstanceName()));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Looks up the resource's specifier directly and then, for a population member, through
		/// its owner, so members of a population listed as a whole still match. On failure, result
		/// is ColumnValue.Empty.
		/// </summary>
		public bool TryGetResourceSpecifier(ObjectRunSpace resource, out ColumnValue result)
		{
			if (_resourceIdentifiersDictionary.TryGetValue(resource, out result))
			{
				return true;
			}

			if (resource.IsAgentPopulationMember)
			{
				PopulationAgent parent = (resource as PopulationAgent).GetDisplayPath().Owner();
				if (_resourceIdentifiersDictionary.TryGetValue(parent, out result))
				{
					return true;
				}
			}

			result = ColumnValue.Empty;

			return false;
		}

		/// <summary>
		/// Fixed at initialization; DisplayName applies the same rule to the current state on each
		/// read.
		/// </summary>
		public string HierarchicalName
		{
			get => _ownerObjectName;
			private set => _ownerObjectName = value;
		}

		public Dorvetec.Engine.Resources.QuantityType QuantityKind
		{
			get => _specifierQuantityType;
			private set => _specifierQuantityType = value;
		}

		/// <summary>
		/// Resolves and caches the requested count: 1 for ParentObject, int.MaxValue for All, and
		/// otherwise the floored expression value clamped to the int range, or 1 with no
		/// expression. For example, 2.9 gives 2, 1e12 gives int.MaxValue and -0.5 gives -1;
		/// negative values are not raised to zero.
		/// </summary>
		private int GetRawNumberOfResources()
		{
			if (!_rawNumberOfResources.HasValue)
			{
				if (ObjectSeizeType == SM.ObjectSeizeType.ParentObject)
				{
					_rawNumberOfResources = 1;
				}
				else
				{
					switch (QuantityKind)
					{
						case SR.QuantityType.Deficient:
						case SR.QuantityType.Specific:
						{
							if (_numberOfResourcesPropertyInstance.HasTarget())
							{
								double floor = Math.Floor((double) _numberOfResourcesPropertyInstance.Resolve(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, _runIndex));

								if (floor > int.MaxValue)
								{
									_rawNumberOfResources = int.MaxValue;
								}
								else if (floor < int.MinValue)
								{
									_rawNumberOfResources = int.MinValue;
								}
								else
								{
									_rawNumberOfResources = (int) floor;
								}
							}
							else
							{
								_rawNumberOfResources = 1;
							}

							break;
						}
						case SR.QuantityType.All:
							_rawNumberOfResources = int.MaxValue;
							break;
					}
				}
			}

			int? rawNumberOfResources = _rawNumberOfResources;

			// Reached only when QuantityKind matched none of the cases above, which leaves the
			// cache null.
			if (!rawNumberOfResources.HasValue)
			{
				throw new GalteZa.DorvetecRuntimeException("Could not resolve raw number of resources for a resource requirement");
			}

			return (int) rawNumberOfResources;
		}

		/// <summary>
		/// For Deficient, subtracts one for each allocated resource whose remaining units are zero
		/// or less. This needs the allocation dictionary that ResetSelectedResources fills. For
		/// example, raw 3 with two allocated resources, one of them with no units remaining, gives
		/// 2. The result stays cached until Reset or ClearState.
		/// </summary>
		public int ComputeNumberOfResources()
		{
			if (!_numberOfResources.HasValue)
			{
				switch (QuantityKind)
				{
					case SR.QuantityType.Specific:
					case SR.QuantityType.All:
						_numberOfResources = GetRawNumberOfResources();
						break;
					case SR.QuantityType.Deficient:
					{
						int num2 = 0;

						foreach (KeyValuePair<ObjectRunSpace, int> keyValuePair2 in _resourceNumberAllocatedDictionary)
						{
							ObjectRunSpace resource = keyValuePair2.Key;

							// The return value is ignored; an unlisted resource is evaluated with
							// ColumnValue.Empty.
							TryGetResourceSpecifier(resource, out ColumnValue resourceSpecifier);
							if (ComputeUnitsPerResource(resource, resourceSpecifier) <= 0)
							{
								num2++;
							}
						}

						_numberOfResources = GetRawNumberOfResources() - num2;
						break;
					}
				}
			}

			int? numberOfResources = _numberOfResources;

			if (!numberOfResources.HasValue)
			{
				throw new GalteZa.DorvetecRuntimeException("Could not resolve number of resources for a resource requirement");
			}

			return (int) numberOfResources;
		}

		/// <summary>
		/// Gives units per resource: int.MaxValue for All, and otherwise the floored, int-clamped
		/// expression value, or 1 with no expression. Values are cached per resource, but a null
		/// resource is evaluated afresh each time and never cached. For Deficient with a resource,
		/// the allocated count is subtracted: 3 units wanted with 1 held gives 2.
		/// </summary>
		public int ComputeUnitsPerResource(ObjectRunSpace resource, ColumnValue resourceIdentifier)
		{
			int num = 1;

			switch (QuantityKind)
			{
				case SR.QuantityType.Specific:
				case SR.QuantityType.Deficient:

					if (_unitsPerResourcePropertyInstance.HasTarget())
					{
						// TryGetValue sets num to 0 on a miss, but the expression branch then
						// overwrites it.
						if (resource == null || !_numberOfResourcesStoredDictionary.TryGetValue(resource, out num))
						{
							double floor = Math.Floor((double) _unitsPerResourcePropertyInstance.Resolve(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, (ElementRunSpace) resource, resourceIdentifier, _runIndex));

							if (floor > int.MaxValue)
							{
								num = int.MaxValue;
							}
							else if (floor < int.MinValue)
							{
								num = int.MinValue;
							}
							else
							{
								num = (int) floor;
							}

							if (resource != null)
							{
								_numberOfResourcesStoredDictionary.Add(resource, num);
							}
						}
					}

					if (QuantityKind == SR.QuantityType.Deficient)
					{
						if (resource != null)
						{
							// A resource not yet allocated yields 0, so the full unit count is
							// returned.
							_resourceNumberAllocatedDictionary.TryGetValue(resource, out int num2);
							return num - num2;
						}
					}

					break;
				case SR.QuantityType.All:
					num = int.MaxValue;
					break;
			}

			return num;
		}

		/// <summary>
		/// Evaluates units per resource without a specific resource, inside the scope from
		/// GetAllRunSpaces, which the using disposes. Any exception is caught and turned into
		/// false, with numberOfResources left at 0.
		/// </summary>
		public bool TryComputeQuantity(out int numberOfResources)
		{
			using (((ElementRunSpace) ParentObject.GetSeizeNode()).GetRunContext().GetAllRunSpaces())
			{
				numberOfResources = 0;

				try
				{
					numberOfResources = ComputeUnitsPerResource(null, ColumnValue.Empty);
					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Drops cached counts and per-resource units so the next calls resolve the expressions
		/// again. For Deficient, the allocation dictionary is rebuilt from the current active
		/// seizures, checking selection conditions.
		/// </summary>
		internal void Reset()
		{
			_rawNumberOfResources = null;
			_numberOfResources = null;
			_numberOfResourcesStoredDictionary.Clear();
			if (QuantityKind == SR.QuantityType.Deficient)
			{
				ResetSelectedResources(true);
			}
		}

		/// <summary>
		/// Clears positions and refills it. Specific and ParentObject add Entity; FromList adds
		/// each entry of ResourceCollection in order with its specifier, duplicates included.
		/// </summary>
		internal void CollectMatches(ref List<ResourceCandidate> positions)
		{
			positions.Clear();

			SM.ObjectSeizeType objectSeizeType = ObjectSeizeType;
			switch (objectSeizeType)
			{
				case SM.ObjectSeizeType.Specific:
				case SM.ObjectSeizeType.ParentObject:
					// Entity must be non-null here, because AddSpecificPosition reads a property
					// of it.
					AddSpecificPosition(ref positions, Entity, ColumnValue.Empty);
					break;

				case SM.ObjectSeizeType.FromList:
				{
					using (ReadOnlyListView<ColumnValue>.ListViewEnumerator enumerator = ResourceCollection.GetListEnumerator())
					{
						while (enumerator.MoveNext())
						{
							ColumnValue resourceSpecifier = enumerator.CurrentItem;

							AddSpecificPosition(ref positions, resourceSpecifier.GetValue(), resourceSpecifier);
						}
					}

					break;
				}
			}
		}

		/// <summary>
		/// A static population parent is replaced by one candidate per agent of its display path,
		/// each carrying the parent's specifier; any other resource adds a single candidate.
		/// positions.Count is read before each Add, so candidate indices run 0, 1, 2 across calls.
		/// </summary>
		private void AddSpecificPosition(ref List<ResourceCandidate> positions, ObjectRunSpace resource, ColumnValue resourceSpecifier)
		{
			if (resource.IsAgentPopulationStaticParent)
			{
				using (ReadOnlyListView<PopulationAgent>.ListViewEnumerator enumerator = (resource as PopulationAgent).GetDisplayPath().Agents.GetListEnumerator())
				{
					while (enumerator.MoveNext())
					{
						PopulationAgent agent = enumerator.CurrentItem;

						positions.Add(new ResourceCandidate(agent, resourceSpecifier, double.NaN, false, false, positions.Count, 0));
					}
				}
			}
			else
			{
				positions.Add(new ResourceCandidate(resource, resourceSpecifier, double.NaN, false, false, positions.Count, 0));
			}
		}

		public Dorvetec.DorvetecEnums.SeizeSelectionGoal SelectionGoal
		{
			get => _selectionGoal;
			private set => _selectionGoal = value;
		}

		public int SelectionValue
		{
			get => _randomNumberStreamIndex;
			private set => _randomNumberStreamIndex = value;
		}

		/// <summary>
		/// The flag for an empty specifier is evaluated once and cached; when it is false, every
		/// resource passes. A non-empty specifier whose own flag is false also passes. Otherwise
		/// the expression is resolved for the resource and passes when its value is above 0. The
		/// tracer scope opens only when the resource and its tracer are non-null.
		/// </summary>
		public bool IsSelectionConditionMet(ObjectRunSpace resource, ColumnValue resourceSpecifier)
		{
			using (resource?.GetModelContext().Tracer?.BeginScope("Checking selection condition (" + resource.HierarchicalName + ")", resource.ElementDefinition))
			{
				if (!_isSelectionConditionSpecified.HasValue)
				{
					_isSelectionConditionSpecified = _selectionConditionPropertyInstance.HasTarget() ? _selectionConditionPropertyInstance.EvaluateFlag(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, ColumnValue.Empty, _runIndex) : false;
				}

				bool? isSelectionConditionSpecified = _isSelectionConditionSpecified;
				bool flag = false;

				if (isSelectionConditionSpecified.GetValueOrDefault() == flag & isSelectionConditionSpecified.HasValue)
				{
					return true;
				}

				if (!resourceSpecifier.Equals(ColumnValue.Empty) && !_selectionConditionPropertyInstance.EvaluateFlag(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, resourceSpecifier, _runIndex))
				{
					return true;
				}

				return (double) _selectionConditionPropertyInstance.Resolve(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, (ElementRunSpace) resource, resourceSpecifier, _runIndex) > 0;
			}
		}

		/// <summary>
		/// Largest goals negate the value, so a larger value yields a smaller score: 5 becomes -5.
		/// Distance goals use the shortest path to DestinationNode, or the direct distance to the
		/// seize node when there is none. Random draws from stream SelectionValue. Other goals,
		/// such as PreferredOrder, and any NaN result give positive infinity.
		/// </summary>
		public double ComputeSelectionScore(ObjectRunSpace resource, ColumnValue resourceSpecifier)
		{
			double result = double.PositiveInfinity;

			switch (SelectionGoal)
			{
				case SM.SeizeSelectionGoal.SmallestValue:
				case SM.SeizeSelectionGoal.LargestValue:
				{
					result = _selectionValueExpressionPropertyInstance.HasTarget() ? (double) _selectionValueExpressionPropertyInstance.Resolve(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, (ElementRunSpace) resource, resourceSpecifier, _runIndex) : 0;

					if (SelectionGoal == SM.SeizeSelectionGoal.LargestValue)
					{
						result *= -1;
					}

					break;
				}

				case SM.SeizeSelectionGoal.SmallestDistance:
				case SM.SeizeSelectionGoal.LargestDistance:
				{
					result = DestinationNode != null ? resource.GetShortestPathDistanceToNode(DestinationNode) : resource.GetDistanceToObject(ParentObject.GetSeizeNode());

					if (SelectionGoal == SM.SeizeSelectionGoal.LargestDistance)
					{
						result *= -1;
					}

					break;
				}

				case SM.SeizeSelectionGoal.Random:
				{
					ModelRun modelRun = ((ElementRunSpace) ParentObject.GetSeizeNode()).GetRunContext();
					result = modelRun.EventRegistry().GetStream(SelectionValue).Uniform(0d, 1d, modelRun.RandomnessDisabled());
					break;
				}
			}

			if (double.IsNaN(result))
			{
				result = double.PositiveInfinity;
			}

			return result;
		}

		/// <summary>
		/// Returns NaN when no efficiency applies, that is when the flag is false for the empty
		/// specifier or for this specifier. Otherwise it returns the resolved value; a negative
		/// value is reported as an error but still returned.
		/// </summary>
		public double ComputeResourceEfficiency(ObjectRunSpace resource, ColumnValue resourceSpecifier)
		{
			if (!_isResourceEfficiencySpecified.HasValue)
			{
				_isResourceEfficiencySpecified = _resourceEfficiencyPropertyInstance.HasTarget() ? _resourceEfficiencyPropertyInstance.EvaluateFlag(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, ColumnValue.Empty, _runIndex) : false;
			}

			bool? isResourceEfficiencySpecified = _isResourceEfficiencySpecified;
			bool flag = false;

			if (isResourceEfficiencySpecified.GetValueOrDefault() == flag & isResourceEfficiencySpecified.HasValue)
			{
				return double.NaN;
			}

			if (!resourceSpecifier.Equals(ColumnValue.Empty) && !_resourceEfficiencyPropertyInstance.EvaluateFlag(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, resourceSpecifier, _runIndex))
			{
				return double.NaN;
			}

			double efficiency = (double) _resourceEfficiencyPropertyInstance.Resolve(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, (ElementRunSpace) resource, resourceSpecifier, _runIndex);
			if (efficiency < 0)
			{
				ErrorReporter.ReportPropertyError(_hostPlusRunSpace, _resourceEfficiencyPropertyInstance.GetTarget(), string.Format(ResourceStrings.ErrorNegativeValueException(), efficiency.ToString(), string.Empty, _resourceEfficiencyPropertyInstance.GetTarget().GetHierarchicalName()));
			}

			return efficiency;
		}

		public Dorvetec.DorvetecEnums.ObjectReleaseOrder ReleaseOrder
		{
			get => _releaseOrder;
			private set => _releaseOrder = value;
		}

		/// <summary>
		/// Returns false unless the keep-reserved condition resolves above 0. If no timeout
		/// applies, it returns true with an infinite limit. Otherwise it returns the resolved
		/// timeout, and true only when that timeout is positive; 0 gives false, and a negative
		/// value is also reported in display time units.
		/// </summary>
		public bool TryReserveTimeout(ObjectRunSpace resource, ColumnValue resourceSpecifier, out double keepReservedTimeoutLimit)
		{
			keepReservedTimeoutLimit = double.PositiveInfinity;

			bool condition;
			if (_keepReservedConditionPropertyInstance.HasTarget())
			{
				condition = (double) _keepReservedConditionPropertyInstance.Resolve(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, (ElementRunSpace) resource, resourceSpecifier, _runIndex) > 0;
			}
			else
			{
				condition = false;
			}

			if (!condition)
			{
				return false;
			}

			if (!_isReservationTimeoutSpecified.HasValue)
			{
				_isReservationTimeoutSpecified = _reservationTimeoutPropertyInstance.HasTarget() ? _reservationTimeoutPropertyInstance.EvaluateFlag(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, ColumnValue.Empty, _runIndex) : false;
			}

			bool? reservableSpecified = _isReservationTimeoutSpecified;
			bool flag = false;
			if (reservableSpecified.GetValueOrDefault() == flag & reservableSpecified.HasValue)
			{
				return true;
			}

			if (!resourceSpecifier.Equals(ColumnValue.Empty) && !_reservationTimeoutPropertyInstance.EvaluateFlag(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, resourceSpecifier, _runIndex))
			{
				return true;
			}

			keepReservedTimeoutLimit = (double) _reservationTimeoutPropertyInstance.Resolve(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, (ElementRunSpace) resource, resourceSpecifier, _runIndex);
			if (keepReservedTimeoutLimit < 0)
			{
				ModelRun modelRun = ((ElementRunSpace) ParentObject.GetSeizeNode()).GetRunContext();
				ErrorReporter.ReportErrorInContext(_hostPlusRunSpace, string.Format(ResourceStrings.ErrorNegativeValueException(), modelRun.ScaleToDisplayUnits(keepReservedTimeoutLimit, SM.UnitType.Time).ToString(), modelRun.GetDisplayUnitName(SM.UnitType.Time) + " ", _reservationTimeoutPropertyInstance.GetTarget().GetHierarchicalName()));
			}

			return keepReservedTimeoutLimit > 0;
		}

		public StepSequence OnSeizedProcess
		{
			get => _onSeizedProcess;
			private set => _onSeizedProcess = value;
		}

		public StepSequence OnReleasedProcess
		{
			get => _onReleasedProcess;
			private set => _onReleasedProcess = value;
		}

		public SM.SeizeRequestVisitType RequestVisitType
		{
			get => _specifierRequestMoveType;
			private set => _specifierRequestMoveType = value;
		}

		/// <summary>
		/// When no destination was resolved and the seize node is a TravelingEntity, returns that
		/// entity's current node; otherwise it can return null.
		/// </summary>
		public TransferNode DestinationNode
		{
			get
			{
				if (_destinationNodeObject == null && ParentObject.GetSeizeNode() is TravelingEntity entity)
				{
					return entity.CurrentNode;
				}

				return _destinationNodeObject;
			}
		}

		/// <summary>
		/// Whenever the move priority expression does not apply, uses the seize node's own
		/// priority, or 0 when that node is not a TravelingEntity. Otherwise the expression is
		/// resolved per resource.
		/// </summary>
		public double ComputeMovePriority(ObjectRunSpace resource, ColumnValue resourceSpecifier)
		{
			if (!_isMovePrioritySpecified.HasValue)
			{
				_isMovePrioritySpecified = _movePriorityPropertyInstance.HasTarget() ? _movePriorityPropertyInstance.EvaluateFlag(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, ColumnValue.Empty, _runIndex) : false;
			}

			bool? isMovePrioritySpecified = _isMovePrioritySpecified;
			bool flag = false;

			if (isMovePrioritySpecified.GetValueOrDefault() == flag & isMovePrioritySpecified.HasValue)
			{
				return (ParentObject.GetSeizeNode() is TravelingEntity entity ? entity.GetPriority() : 0);
			}

			if (!resourceSpecifier.Equals(ColumnValue.Empty) && !_movePriorityPropertyInstance.EvaluateFlag(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, resourceSpecifier, _runIndex))
			{
				return (ParentObject.GetSeizeNode() is TravelingEntity entity2 ? entity2.GetPriority() : 0);
			}

			return (double) _movePriorityPropertyInstance.Resolve(_hostPlusRunSpace, _hostPlusRunSpace.ParentObjectRunSpace, (ElementRunSpace) resource, resourceSpecifier, _runIndex);
		}

		public bool RecordResourceCost
		{
			get => _recordResourceCost;
			private set => _recordResourceCost = value;
		}

		public SM.SeizePerUseCostAccrualMethod PerUseCostMethod
		{
			get => _perUseCostAccrualMethod;
			private set => _perUseCostAccrualMethod = value;
		}

		public StepSequence OnCapacityChangedProcess
		{
			get => _onCapacityChangedProcess;
			private set => _onCapacityChangedProcess = value;
		}

		/// <summary>
		/// Rebuilds the allocation dictionary from the active seizures, then returns its keys, one
		/// per object held by the seize node that matches this requirement, in a new list.
		/// </summary>
		public List<ObjectRunSpace> GetAvailableEntities(bool checkSelectionCondition = true)
		{
			ResetSelectedResources(checkSelectionCondition);
			return new List<ObjectRunSpace>(_resourceNumberAllocatedDictionary.Keys);
		}

		/// <summary>
		/// Tests whether an active seizure belongs to this requirement. The seizure must be on the
		/// same seize node, have the same process or allocation when the owner filters by Project
		/// or Folder, and have an origin matching the seize type; the selection condition is
		/// checked when asked.
		/// </summary>
		public bool IsMatch(SeizeRecord container, bool checkSelectionCondition = true)
		{
			if ((object) container.GetEntity() != ParentObject.GetSeizeNode())
			{
				return false;
			}

			if (ParentObject.GetFilterType() == SM.ResourcesFilterType.Project && (object) container.GetProcess() != (object) ParentObject.GetObservedEntity())
			{
				return false;
			}

			if (ParentObject.GetFilterType() == SM.ResourcesFilterType.Folder && (object) container.GetMatchingAllocation() != (object) ParentObject.GetSelectionItem())
			{
				return false;
			}

			switch (ObjectSeizeType)
			{
				case SM.ObjectSeizeType.ParentObject:
				{
					if ((object) container.GetOrigin() != Entity)
					{
						return false;
					}

					if (checkSelectionCondition && !IsSelectionConditionMet(container.GetOrigin(), ColumnValue.Empty))
					{
						return false;
					}

					break;
				}
				case SM.ObjectSeizeType.Specific:
				{
					// Specific also matches a population member whose owner is Entity.
					if ((object) container.GetOrigin() != Entity && (!container.GetOrigin().IsAgentPopulationMember || (object) (container.GetOrigin() as PopulationAgent).GetDisplayPath().Owner() != Entity))
					{
						return false;
					}

					if (checkSelectionCondition && !IsSelectionConditionMet(container.GetOrigin(), ColumnValue.Empty))
					{
						return false;
					}

					break;
				}
				case SM.ObjectSeizeType.FromList:
				{
					if (!TryGetResourceSpecifier(container.GetOrigin(), out ColumnValue resourceSpecifier))
					{
						return false;
					}

					// While the owner's request is pending, the seizure's cost rule must equal
					// this ResourceList.
					if (ParentObject.IsRequestPending() && !container.GetCostRule().Equals(ResourceList))
					{
						return false;
					}

					if (checkSelectionCondition && !IsSelectionConditionMet(container.GetOrigin(), resourceSpecifier))
					{
						return false;
					}

					break;
				}
			}

			return true;
		}

		/// <summary>
		/// Clears and refills the allocation dictionary by scanning every active seizure of the
		/// seize node. Seizures with the same origin add up: two matching seizures with GetSequence
		/// 1 and 2 on one resource store 3.
		/// </summary>
		private void ResetSelectedResources(bool checkSelectionCondition = true)
		{
			_resourceNumberAllocatedDictionary.Clear();
			for (int index = 0; index < ParentObject.GetSeizeNode().ActiveSeizures.Count; ++index)
			{
				SeizeRecord container = ParentObject.GetSeizeNode().ActiveSeizures[index];

				if (IsMatch(container, checkSelectionCondition))
				{
					if (_resourceNumberAllocatedDictionary.TryGetValue(container.GetOrigin(), out int num2))
					{
						_resourceNumberAllocatedDictionary[container.GetOrigin()] = num2 + container.GetSequence();
					}
					else
					{
						_resourceNumberAllocatedDictionary.Add(container.GetOrigin(), container.GetSequence());
					}
				}
			}
		}

		/// <summary>
		/// Computed on each read, so it returns empty once ClearState has run.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (Entity == null)
				{
					if (ResourceList.IsEmpty())
					{
						return string.Empty;
					}

					return ResourceList.GetInstanceName();
				}
				return Entity.HierarchicalName;
			}
		}

		/// <summary>
		/// Same fallback as DisplayName, but uses the entity's display path instead of its
		/// hierarchical name.
		/// </summary>
		public string ModelName
		{
			get
			{
				if (Entity == null)
				{
					if (ResourceList.IsEmpty())
					{
						return string.Empty;
					}

					return ResourceList.GetInstanceName();
				}
				return ((ElementRunSpace) Entity).GetDisplayPath();
			}
		}

		/// <summary>
		/// For a list, prefers a non-blank description and otherwise returns the list type name.
		/// </summary>
		public string ResourceName
		{
			get
			{
				if (Entity == null)
				{
					if (ResourceList.IsEmpty())
					{
						return string.Empty;
					}

					if (!string.IsNullOrWhiteSpace(ResourceList.GetDescription()))
					{
						return ResourceList.GetDescription();
					}

					return ResourceList.GetListTypeName();
				}
				return Entity.GetDescriptionOrName();
			}
		}

		/// <summary>
		/// Returns the requirement to an empty state so it can be initialized again, clearing
		/// caches, handles and dictionaries. Enum settings and RecordResourceCost keep their values
		/// until the next initialize call sets them.
		/// </summary>
		internal void ClearState()
		{
			SeizingEntity = null;

			Entity = null;

			ResourceList = ListReference2.Empty;

			_resourceIdentifiersList.Clear();
			_resourceIdentifiersDictionary.Clear();

			_numberOfResourcesPropertyInstance = ElementHandle<NumericExpression>.Empty;

			_rawNumberOfResources = null;

			_numberOfResources = null;

			_unitsPerResourcePropertyInstance = ElementHandle<NumericExpression>.Empty;

			_numberOfResourcesStoredDictionary.Clear();

			_selectionValueExpressionPropertyInstance = ElementHandle<NumericExpression>.Empty;

			_selectionConditionPropertyInstance = ElementHandle<NumericExpression>.Empty;

			_isSelectionConditionSpecified = null;

			_resourceEfficiencyPropertyInstance = ElementHandle<NumericExpression>.Empty;

			_isResourceEfficiencySpecified = null;

			_keepReservedConditionPropertyInstance = ElementHandle<NumericExpression>.Empty;

			_reservationTimeoutPropertyInstance = ElementHandle<NumericExpression>.Empty;

			_isReservationTimeoutSpecified = null;

			OnSeizedProcess = null;
			OnReleasedProcess = null;
			OnCapacityChangedProcess = null;

			_destinationNodeObject = null;

			_movePriorityPropertyInstance = ElementHandle<NumericExpression>.Empty;

			_isMovePrioritySpecified = null;

			_resourceNumberAllocatedDictionary.Clear();

			// Only a PooledRunSpace came from the pool in the initialize methods; the seizer, when
			// it served as the context, is just dropped.
			PooledRunSpace hostPlusRunSpaceInstance = _hostPlusRunSpace as PooledRunSpace;

			if (hostPlusRunSpaceInstance != null)
			{
				((ElementRunSpace) ParentObject.GetSeizeNode()).GetRunContext().GetTokenRunSpacePool().Release(hostPlusRunSpaceInstance);
			}
			_hostPlusRunSpace = null;
		}
	}
}
