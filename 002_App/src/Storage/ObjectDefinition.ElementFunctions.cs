/*
 * Provides the query functions that model expressions evaluate on a running object. They cover
 * capacity timing and reservation amounts, the lists of resource owners, reservation owners,
 * seized resources and child elements, and location, distance and orientation. Older function
 * names are also kept through DeprecatedElementFunction attributes. Each static method takes the
 * element as an ElementRunSpace, casts it to ObjectRunSpace, and reads its ResourceState(),
 * ActiveSeizures, ElementRunSpaces or location data. True and false come back as the doubles 1 and
 * 0, element results are wrapped in ExpressionValue, and ExpressionValue.ElementValue is returned
 * when there is no element. Every list family follows one pattern: NumberItems, FirstItem,
 * LastItem, ItemAtIndex with one-based indexes, IndexOfItem and Contains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Calendars;
using Expressions2;
using Localization;
using Routing;
using Scheduling;
using Resources2;
using Nodes;
using App.Experiments;
using Schedules;
using LogExpressions;
using ElementDefinition = Hosting.ElementDefinition;
using ExecutionContext = Calendars.ExecutionContext;
using TokenRunSpace2 = Definitions.TokenRunSpace2;

namespace Storage
{
	internal partial class ObjectDefinition : ElementDefinition, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>,
		IEnumerable<IElementObject>, IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects,
		INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments,
		INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>,
		IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
	{
		/// <summary>
		/// The capacity timing functions return NaN, not 0, when the object has no resource state,
		/// so an expression can tell "no data" apart from a real time of zero. UnitType.Time tags
		/// the result as a time.
		/// </summary>
		[ElementFunction("Capacity.TimeOfNextChange", IsResourceFunction = true, UnitType = UnitType.Time)]
		public static double CapacityNextChangeTime(ElementRunSpace element, ExecutionContext context)
		{
			// The direct cast requires the evaluated element to be an ObjectRunSpace; any other
			// run space type throws an InvalidCastException here.
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ResourceState() == null)
			{
				return double.NaN;
			}
			// The resource state's ExpirationTime is what this function reports as the time of the
			// next capacity change.
			return runSpace.ResourceState().ExpirationTime();
		}

		/// <summary>
		/// Same NaN rule as above; the value is the time the resource state reports since its last
		/// capacity change.
		/// </summary>
		[ElementFunction("Capacity.TimeSinceLastChange", IsResourceFunction = true, UnitType = UnitType.Time)]
		public static double CapacityTimeSinceLastChange(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ResourceState() == null)
			{
				return double.NaN;
			}
			return runSpace.ResourceState().TimeSinceLastChange();
		}

		/// <summary>
		/// Same NaN rule; TimeUntilExpiration gives the time left before the resource state's
		/// current capacity expires.
		/// </summary>
		[ElementFunction("Capacity.TimeUntilNextChange", IsResourceFunction = true, UnitType = UnitType.Time)]
		public static double CapacityTimeUntilNextChange(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ResourceState() == null)
			{
				return double.NaN;
			}
			return runSpace.ResourceState().TimeUntilExpiration();
		}

		/// <summary>
		/// Unlike the timing functions, the reserved amount falls back to 0 when there is no
		/// resource state, so it reads as nothing reserved.
		/// </summary>
		[ElementFunction("Capacity.Reserved", IsResourceFunction = true)]
		public static double CapacityReserved(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ResourceState() == null)
			{
				return 0.0;
			}
			return runSpace.ResourceState().ReservedAmount();
		}

		/// <summary>
		/// Returns the amount reserved for one owner.
		/// </summary>
		[ElementFunction("Capacity.ReservedTo", new string[] { "owner" }, IsResourceFunction = true)]
		public static double CapacityReservedTo(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			// The owner argument goes through an as-cast, so any argument that is not an
			// ObjectRunSpace, or an empty reference, returns 0 before the resource state is
			// consulted.
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			ObjectRunSpace owner = args[0].GetElement() as ObjectRunSpace;
			if (owner == null)
			{
				return 0.0;
			}
			if (runSpace.ResourceState() == null)
			{
				return 0.0;
			}
			return runSpace.ResourceState().GetReservedAmount(owner);
		}

		/// <summary>
		/// Namespace root: writing ResourceOwners alone in an expression returns the same count as
		/// ResourceOwners.NumberItems.
		/// </summary>
		[FunctionNamespace("ResourceOwners", 9)]
		[ElementFunction("ResourceOwners", IsResourceFunction = true)]
		public static double ResourceOwnersGroup(ElementRunSpace element, ExecutionContext context)
		{
			return ResourceOwnersCount(element, context);
		}

		[ElementFunction("ResourceOwners.NumberItems", IsResourceFunction = true)]
		public static double ResourceOwnersCount(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			// Owners are the allocated seize records of the resource state, so the count is how
			// many records currently hold this resource. It is 0 when there is no resource state.
			return (runSpace.ResourceState() != null) ? runSpace.ResourceState().AllocatedItems().Count : 0;
		}

		/// <summary>
		/// Returns the entity of the first allocated record as an element reference. With no
		/// resource state or no owners, the empty ElementValue is returned instead.
		/// </summary>
		[ElementFunction("ResourceOwners.FirstItem", IsResourceFunction = true, ElementReferenceReturnType = typeof(ObjectDefinition))]
		public static ExpressionValue ResourceOwnersFirst(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ResourceState() != null && runSpace.ResourceState().AllocatedItems().Count > 0)
			{
				return (ExpressionValue)runSpace.ResourceState().AllocatedItems()[0].GetEntity();
			}
			return ExpressionValue.ElementValue;
		}

		[ElementFunction("ResourceOwners.LastItem", IsResourceFunction = true, ElementReferenceReturnType = typeof(ObjectDefinition))]
		public static ExpressionValue ResourceOwnersLast(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ResourceState() != null && runSpace.ResourceState().AllocatedItems().Count > 0)
			{
				// The last record sits at position Count - 1 of the allocated list.
				return (ExpressionValue)runSpace.ResourceState().AllocatedItems()[runSpace.ResourceState().AllocatedItems().Count - 1].GetEntity();
			}
			return ExpressionValue.ElementValue;
		}

		/// <summary>
		/// ItemAtIndex is one-based. The number argument is truncated to int, so 2.9 becomes 2, and
		/// valid values run from 1 to Count.
		/// </summary>
		[ElementFunction("ResourceOwners.ItemAtIndex", new string[] { "index" }, IsResourceFunction = true, ElementReferenceReturnType = typeof(ObjectDefinition))]
		public static ExpressionValue ResourceOwnersAt(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			int index = (int)args[0].GetNumber();
			// With three owners, index 3 passes the check and reads slot 2. An index of 0 or 4, or
			// any index when there is no resource state, takes this branch instead.
			if (runSpace.ResourceState() == null || runSpace.ResourceState().AllocatedItems().Count < index || index < 1)
			{
				// A run-context setting decides whether an out-of-range index fails with a
				// ReportFailedException or quietly yields the empty element.
				if (runSpace.GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
				{
					throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "ResourceOwners.ItemAtIndex"));
				}
				return ExpressionValue.ElementValue;
			}
			return (ExpressionValue)runSpace.ResourceState().AllocatedItems()[index - 1].GetEntity();
		}

		[ElementFunction("ResourceOwners.IndexOfItem", new string[] { "owner" }, IsResourceFunction = true)]
		public static double ResourceOwnersIndexOf(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			// A reference that is not an ObjectRunSpace becomes null through the as-cast and gives
			// 0.
			ObjectRunSpace owner = args[0].GetElement() as ObjectRunSpace;
			if (owner == null || runSpace.ResourceState() == null)
			{
				return 0.0;
			}
			// FindEntityIndex gives a zero-based position, and adding 1 makes it one-based to
			// match ItemAtIndex; an owner found in the first slot returns 1.
			return SeizeRecordQueries.FindEntityIndex(owner, runSpace.ResourceState().AllocatedItems()) + 1;
		}

		[ElementFunction("ResourceOwners.Contains", new string[] { "owner" }, IsResourceFunction = true)]
		public static double ResourceOwnersContains(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace owner = args[0].GetElement() as ObjectRunSpace;
			int result;
			// An owner counts as present when the same search used by IndexOfItem gives a
			// non-negative position. A non-object argument or a missing resource state gives 0.
			if (owner != null && runSpace.ResourceState() != null && SeizeRecordQueries.FindEntityIndex(owner, runSpace.ResourceState().AllocatedItems()) >= 0)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Returns 1 only when the object has at least one owner and every owner has at least one
		/// suspended token. An owner with no tokens, or no owners at all, gives 0.
		/// </summary>
		[ElementFunction("ResourceOwners.AllProcessingSuspended", IsResourceFunction = true)]
		public static double AllProcessingSuspended(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ResourceState() != null && runSpace.ResourceState().AllocatedItems().Count > 0)
			{
				// The enumerators are held in using blocks, so they are disposed even when the
				// early return below leaves the loop.
				using (ReadOnlyListView<SeizeRecord>.ListViewEnumerator owners = runSpace.ResourceState().AllocatedItems().GetListEnumerator())
				{
					while (owners.MoveNext())
					{
						SeizeRecord item = owners.CurrentItem;
						bool suspended = false;
						// The owner entity's tokens are scanned only until the first suspended one
						// is found.
						using (ReadOnlyListView<TokenRunSpace2>.ListViewEnumerator tokens = item.GetEntity().Tokens.GetListEnumerator())
						{
							while (tokens.MoveNext())
							{
								TokenRunSpace2 token = tokens.CurrentItem;
								// A token counts as suspended when it has waiters, or when its
								// owner is suspended and the run context does not consider only
								// suspensions applied explicitly to the token. One such token is enough for the whole owner.
								if (token.HasWaiters() || (token.GetOwner().IsSuspended() && !runSpace.GetRunContext().TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken()))
								{
									suspended = true;
									break;
								}
							}
						}
						// The first owner without a suspended token settles the answer, so the
						// function returns 0 at once without looking at the remaining owners.
						if (!suspended)
						{
							return 0.0;
						}
					}
				}
				return 1.0;
			}
			return 0.0;
		}

		/// <summary>
		/// ReservationOwners mirrors ResourceOwners but reads the resource state's reservation
		/// list, and each item it returns is that reservation's hold node.
		/// </summary>
		[ElementFunction("ReservationOwners", IsResourceFunction = true)]
		[FunctionNamespace("ReservationOwners", 9)]
		public static double ReservationOwnersGroup(ElementRunSpace element, ExecutionContext context)
		{
			return ReservationOwnersCount(element, context);
		}

		[ElementFunction("ReservationOwners.NumberItems", IsResourceFunction = true)]
		public static double ReservationOwnersCount(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			// Number of reservations, or 0 when there is no resource state.
			return (runSpace.ResourceState() != null) ? runSpace.ResourceState().Reservations().Count : 0;
		}

		[ElementFunction("ReservationOwners.FirstItem", IsResourceFunction = true, ElementReferenceReturnType = typeof(ObjectDefinition))]
		public static ExpressionValue ReservationOwnersFirst(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ResourceState() != null && runSpace.ResourceState().Reservations().Count > 0)
			{
				// Hold node of the first reservation, or the empty element when there are none.
				return (ExpressionValue)runSpace.ResourceState().Reservations()[0].GetHoldNode();
			}
			return ExpressionValue.ElementValue;
		}

		[ElementFunction("ReservationOwners.LastItem", IsResourceFunction = true, ElementReferenceReturnType = typeof(ObjectDefinition))]
		public static ExpressionValue ReservationOwnersLast(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ResourceState() != null && runSpace.ResourceState().Reservations().Count > 0)
			{
				return (ExpressionValue)runSpace.ResourceState().Reservations()[runSpace.ResourceState().Reservations().Count - 1].GetHoldNode();
			}
			return ExpressionValue.ElementValue;
		}

		/// <summary>
		/// Same one-based index rule and out-of-range handling as ResourceOwners.ItemAtIndex,
		/// checked against the reservation count.
		/// </summary>
		[ElementFunction("ReservationOwners.ItemAtIndex", new string[] { "index" }, IsResourceFunction = true, ElementReferenceReturnType = typeof(ObjectDefinition))]
		public static ExpressionValue ReservationOwnersAt(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			int index = (int)args[0].GetNumber();
			if (runSpace.ResourceState() == null || runSpace.ResourceState().Reservations().Count < index || index < 1)
			{
				if (runSpace.GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
				{
					throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "ReservationOwners.ItemAtIndex"));
				}
				return ExpressionValue.ElementValue;
			}
			// Index 1 reads reservation slot 0.
			return (ExpressionValue)runSpace.ResourceState().Reservations()[index - 1].GetHoldNode();
		}

		[ElementFunction("ReservationOwners.IndexOfItem", new string[] { "owner" }, IsResourceFunction = true)]
		public static double ReservationOwnersIndexOf(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace owner = args[0].GetElement() as ObjectRunSpace;
			if (owner == null || runSpace.ResourceState() == null)
			{
				return 0.0;
			}
			// GetReservationIndex is zero-based, so adding 1 gives the same numbering that
			// ItemAtIndex uses.
			return runSpace.ResourceState().GetReservationIndex(owner) + 1;
		}

		[ElementFunction("ReservationOwners.Contains", new string[] { "owner" }, IsResourceFunction = true)]
		public static double ReservationOwnersContains(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace owner = args[0].GetElement() as ObjectRunSpace;
			int result;
			// A reservation owner is present when GetReservationIndex gives a non-negative
			// position.
			if (owner != null && runSpace.ResourceState() != null && runSpace.ResourceState().GetReservationIndex(owner) >= 0)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// ID reports the run space's ordinal as a double.
		/// </summary>
		[ElementFunction("ID")]
		public static double ElementId(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			return runSpace.GetOrdinal();
		}

		/// <summary>
		/// SeizedResources looks in the opposite direction to ResourceOwners. It lists the seizures
		/// this object holds in ActiveSeizures, and each item's origin is the resource that was
		/// seized. The bare name returns the count.
		/// </summary>
		[FunctionNamespace("SeizedResources", 7)]
		[ElementFunction("SeizedResources")]
		public static double SeizedResourcesGroup(ElementRunSpace element, ExecutionContext context)
		{
			return SeizedResourcesCount(element, context);
		}

		[ElementFunction("SeizedResources.NumberItems")]
		public static double SeizedResourcesCount(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			// A null ActiveSeizures list counts as empty.
			return (runSpace.ActiveSeizures != null) ? runSpace.ActiveSeizures.Count : 0;
		}

		[ElementFunction("SeizedResources.FirstItem", ElementReferenceReturnType = typeof(ObjectDefinition))]
		public static ExpressionValue SeizedResourcesFirst(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ActiveSeizures != null && runSpace.ActiveSeizures.Count > 0)
			{
				// The origin of the first active seizure is returned as the first seized resource.
				return (ExpressionValue)runSpace.ActiveSeizures[0].GetOrigin();
			}
			return ExpressionValue.ElementValue;
		}

		[ElementFunction("SeizedResources.LastItem", ElementReferenceReturnType = typeof(ObjectDefinition))]
		public static ExpressionValue SeizedResourcesLast(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ActiveSeizures != null && runSpace.ActiveSeizures.Count > 0)
			{
				return (ExpressionValue)runSpace.ActiveSeizures[runSpace.ActiveSeizures.Count - 1].GetOrigin();
			}
			return ExpressionValue.ElementValue;
		}

		[ElementFunction("SeizedResources.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(ObjectDefinition))]
		public static ExpressionValue SeizedResourcesAt(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			int index = (int)args[0].GetNumber();
			// One-based, from 1 to Count. An index past the end, an index below 1, or a missing
			// seizure list lands here.
			if (runSpace.ActiveSeizures == null || runSpace.ActiveSeizures.Count < index || index < 1)
			{
				if (runSpace.GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
				{
					throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "SeizedResources.ItemAtIndex"));
				}
				return ExpressionValue.ElementValue;
			}
			return (ExpressionValue)runSpace.ActiveSeizures[index - 1].GetOrigin();
		}

		[ElementFunction("SeizedResources.IndexOfItem", new string[] { "resource" })]
		public static double SeizedResourcesIndexOf(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace resource = args[0].GetElement() as ObjectRunSpace;
			if (resource == null)
			{
				return 0.0;
			}
			// FindOriginIndex searches the seizure list by origin, and adding 1 turns its
			// zero-based position into a one-based one.
			return SeizeRecordQueries.FindOriginIndex(resource, runSpace.ActiveSeizures) + 1;
		}

		[ElementFunction("SeizedResources.Contains", new string[] { "resource" })]
		public static double SeizedResourcesContains(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace resource = args[0].GetElement() as ObjectRunSpace;
			int result;
			// The resource is present when FindOriginIndex gives a non-negative position for it.
			if (resource != null && SeizeRecordQueries.FindOriginIndex(resource, runSpace.ActiveSeizures) >= 0)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// SumSequences works out, from the active seizures, the capacity this object holds of the
		/// given resource. A non-object argument gives 0.
		/// </summary>
		[ElementFunction("SeizedResources.CapacitySeizedOf", new string[] { "resource" })]
		public static double SeizedCapacityOf(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace resource = args[0].GetElement() as ObjectRunSpace;
			if (resource == null)
			{
				return 0.0;
			}
			return SeizeRecordQueries.SumSequences(resource, runSpace.ActiveSeizures);
		}

		/// <summary>
		/// Returns the destination node that FindTrace locates for the seizure of the given
		/// resource. A non-object argument returns the empty element.
		/// </summary>
		[ElementFunction("SeizedResources.DestinationNodeFor", new string[] { "resource" }, ElementReferenceReturnType = typeof(NodeObject))]
		public static ExpressionValue SeizedDestinationNodeFor(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace resource = args[0].GetElement() as ObjectRunSpace;
			if (resource == null)
			{
				return ExpressionValue.ElementValue;
			}
			return (ExpressionValue)SeizeRecordQueries.FindTrace(resource, runSpace.ActiveSeizures);
		}

		/// <summary>
		/// Returns the token that FindProcess locates for the seizure of the given resource,
		/// wrapped as an element reference.
		/// </summary>
		[ElementFunction("SeizedResources.TokenFor", new string[] { "resource" }, ElementReferenceReturnType = typeof(Definitions.TokenDefinition))]
		public static ExpressionValue SeizedTokenFor(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace resource = args[0].GetElement() as ObjectRunSpace;
			if (resource == null)
			{
				return ExpressionValue.ElementValue;
			}
			return (ExpressionValue)SeizeRecordQueries.FindProcess(resource, runSpace.ActiveSeizures);
		}

		[ElementFunction("SeizedResources.AggregateEfficiency", new string[] { "type" })]
		public static double SeizedAggregateEfficiency(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			// The type argument arrives as a number, is truncated, and is cast to
			// AggregateEfficiencyType, so 1.6 selects the member whose value is 1.
			AggregateEfficiencyType type = (AggregateEfficiencyType)(int)args[0].GetNumber();
			return SeizeRecordQueries.Aggregate(runSpace.ActiveSeizures, type);
		}

		/// <summary>
		/// Location.X, Y and Z read the object's current Location coordinates directly, each tagged
		/// as a length.
		/// </summary>
		[ElementFunction("Location.X", UnitType = UnitType.Length)]
		[FunctionNamespace("Location", 29)]
		public static double LocationX(ElementRunSpace element, ExecutionContext context)
		{
			return ((ObjectRunSpace)element).Location.X;
		}

		[ElementFunction("Location.Y", UnitType = UnitType.Length)]
		public static double LocationY(ElementRunSpace element, ExecutionContext context)
		{
			return ((ObjectRunSpace)element).Location.Y;
		}

		[ElementFunction("Location.Z", UnitType = UnitType.Length)]
		public static double LocationZ(ElementRunSpace element, ExecutionContext context)
		{
			return ((ObjectRunSpace)element).Location.Z;
		}

		/// <summary>
		/// Latitude comes from converting the Location vector through the MercatorProjection
		/// returned by the run context's ExpressionTracker(). NaN is returned when there is no run
		/// context or no projection.
		/// </summary>
		[ElementFunction("Location.Latitude")]
		public static double LocationLatitude(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ModelRun run = runSpace.GetRunContext();
			double? result;
			if (run == null)
			{
				result = null;
			}
			else
			{
				MercatorProjection projection = run.ExpressionTracker();
				// The nullable result carries "no projection" through to the NaN fallback below.
				result = ((projection == null) ? null : new double?(projection.FromWorldPosition(runSpace.Location.ToVector3()).Latitude));
			}
			return result ?? double.NaN;
		}

		/// <summary>
		/// Same path as Location.Latitude, reading Longitude from the projected position instead.
		/// </summary>
		[ElementFunction("Location.Longitude")]
		public static double LocationLongitude(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ModelRun run = runSpace.GetRunContext();
			double? result;
			if (run == null)
			{
				result = null;
			}
			else
			{
				MercatorProjection projection = run.ExpressionTracker();
				result = ((projection == null) ? null : new double?(projection.FromWorldPosition(runSpace.Location.ToVector3()).Longitude));
			}
			return result ?? double.NaN;
		}

		[ElementFunction("Location.Parent", ElementReferenceReturnType = typeof(ObjectDefinition))]
		public static ExpressionValue LocationParent(ElementRunSpace element, ExecutionContext context)
		{
			// The current location parent is wrapped and returned without a null check.
			return (ExpressionValue)((ObjectRunSpace)element).CurrentLocationParent;
		}

		/// <summary>
		/// Straight-line distance to another object; a target that is not an ObjectRunSpace gives
		/// NaN.
		/// </summary>
		[FunctionNamespace("DirectDistanceTo", 27)]
		[ElementFunction("DirectDistanceTo.Object", new string[] { "object" }, UnitType = UnitType.Length)]
		public static double DistanceToObject(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace target = args[0].GetElement() as ObjectRunSpace;
			if (target == null)
			{
				return double.NaN;
			}
			return runSpace.GetDistanceToObject(target);
		}

		[ElementFunction("DirectDistanceTo.Location", new string[] { "x", "y", "z" }, UnitType = UnitType.Length)]
		public static double DistanceToLocation(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			// The three numeric arguments are taken in x, y, z order to build the target point.
			return runSpace.GetDistanceToLocation(new LocationData(args[0].GetNumber(), args[1].GetNumber(), args[2].GetNumber()));
		}

		/// <summary>
		/// Elements lists this object's element run spaces in array order; a null array counts as
		/// empty.
		/// </summary>
		[FunctionNamespace("Elements", 5)]
		[ElementFunction("Elements.NumberItems")]
		public static double ElementsCount(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			return (runSpace.ElementRunSpaces != null) ? runSpace.ElementRunSpaces.Length : 0;
		}

		[ElementFunction("Elements.FirstItem", ElementReferenceReturnType = typeof(ElementDefinition))]
		public static ExpressionValue ElementsFirst(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ElementRunSpaces != null && runSpace.ElementRunSpaces.Length != 0)
			{
				return (ExpressionValue)runSpace.ElementRunSpaces[0];
			}
			return ExpressionValue.ElementValue;
		}

		[ElementFunction("Elements.LastItem", ElementReferenceReturnType = typeof(ElementDefinition))]
		public static ExpressionValue ElementsLast(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ElementRunSpaces != null && runSpace.ElementRunSpaces.Length != 0)
			{
				return (ExpressionValue)runSpace.ElementRunSpaces[runSpace.ElementRunSpaces.Length - 1];
			}
			return ExpressionValue.ElementValue;
		}

		[ElementFunction("Elements.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(ElementDefinition))]
		public static ExpressionValue ElementsAt(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			int index = (int)args[0].GetNumber();
			// One-based, as in the other ItemAtIndex functions; with four elements, index 4
			// returns ElementRunSpaces[3].
			if (runSpace.ElementRunSpaces == null || runSpace.ElementRunSpaces.Length < index || index < 1)
			{
				if (runSpace.GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
				{
					throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "Elements.ItemAtIndex"));
				}
				return ExpressionValue.ElementValue;
			}
			return (ExpressionValue)runSpace.ElementRunSpaces[index - 1];
		}

		[ElementFunction("Elements.IndexOfItem", new string[] { "element" })]
		public static double ElementsIndexOf(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ElementRunSpace item = args[0].GetElement();
			// Object run spaces are replaced with null so that only non-object elements can match;
			// passing an object always gives 0.
			if (item is ObjectRunSpace)
			{
				item = null;
			}
			if (item == null || runSpace.ElementRunSpaces == null)
			{
				return 0.0;
			}
			// Array.IndexOf returns -1 for an absent element, so the result is then 0, and a match
			// at position 0 gives 1.
			return Array.IndexOf(runSpace.ElementRunSpaces, item) + 1;
		}

		[ElementFunction("Elements.Contains", new string[] { "element" })]
		public static double ElementsContains(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ElementRunSpace item = args[0].GetElement();
			if (item is ObjectRunSpace)
			{
				item = null;
			}
			int result;
			// This Contains is the LINQ extension on the array, which compares items by default
			// equality.
			if (item != null && runSpace.ElementRunSpaces != null && runSpace.ElementRunSpaces.Contains(item))
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// The orientation functions read yaw, roll and the direction vector components straight
		/// from the run space.
		/// </summary>
		[FunctionNamespace("Orientation", 49)]
		[ElementFunction("Orientation.Yaw")]
		public static double OrientationYaw(ElementRunSpace element, ExecutionContext context)
		{
			return ((ObjectRunSpace)element).OrientationYaw;
		}

		[FunctionNamespace("Orientation", 49)]
		[ElementFunction("Orientation.Roll")]
		public static double OrientationRoll(ElementRunSpace element, ExecutionContext context)
		{
			return ((ObjectRunSpace)element).OrientationRoll;
		}

		[ElementFunction("Orientation.Direction.X")]
		[FunctionNamespace("Orientation", 49)]
		public static double OrientationDirectionX(ElementRunSpace element, ExecutionContext context)
		{
			return ((ObjectRunSpace)element).OrientationDirection.X;
		}

		[FunctionNamespace("Orientation", 49)]
		[ElementFunction("Orientation.Direction.Y")]
		public static double OrientationDirectionY(ElementRunSpace element, ExecutionContext context)
		{
			return ((ObjectRunSpace)element).OrientationDirection.Y;
		}

		[ElementFunction("Orientation.Direction.Z")]
		[FunctionNamespace("Orientation", 49)]
		public static double OrientationDirectionZ(ElementRunSpace element, ExecutionContext context)
		{
			return ((ObjectRunSpace)element).OrientationDirection.Z;
		}

		[ElementFunction("CurrentWorkSchedule", IsResourceFunction = true, ExpressionResultTypeHint = ExpressionResultType.ScheduleReference)]
		public static ExpressionValue CurrentWorkScheduleRef(ElementRunSpace element, ExecutionContext context)
		{
			// When there is no resource state, the null-conditional passes null into the
			// ExpressionValue as the schedule reference.
			return new ExpressionValue((element as ObjectRunSpace).ResourceState()?.CurrentAllocation());
		}

		[ElementFunction("HasActiveChangeover", IsResourceFunction = true)]
		public static double HasActiveChangeover(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			int result;
			// Gives 1 when ReleaseCount() is positive, and 0 when it is zero or less or there is
			// no resource state.
			if (runSpace.ResourceState() == null || runSpace.ResourceState().ReleaseCount() <= 0)
			{
				result = 0;
			}
			else
			{
				result = 1;
			}
			return result;
		}

		/// <summary>
		/// The Capacity.CurrentOwners names are registered as deprecated and forward to the
		/// ResourceOwners functions, so both spellings return the same values.
		/// </summary>
		[DeprecatedElementFunction("Capacity.CurrentOwners", IsResourceFunction = true)]
		public static double DeprecatedCurrentOwners(ElementRunSpace element, ExecutionContext context)
		{
			return ResourceOwnersCount(element, context);
		}

		[DeprecatedElementFunction("Capacity.CurrentOwners.NumberItems", IsResourceFunction = true)]
		public static double DeprecatedCurrentOwnersCount(ElementRunSpace element, ExecutionContext context)
		{
			return ResourceOwnersCount(element, context);
		}

		[DeprecatedElementFunction("Capacity.CurrentOwners.FirstItem", IsResourceFunction = true, ElementReferenceReturnType = typeof(ObjectDefinition))]
		public static ExpressionValue DeprecatedCurrentOwnersFirst(ElementRunSpace element, ExecutionContext context)
		{
			return ResourceOwnersFirst(element, context);
		}

		[DeprecatedElementFunction("Capacity.CurrentOwners.LastItem", IsResourceFunction = true, ElementReferenceReturnType = typeof(ObjectDefinition))]
		public static ExpressionValue DeprecatedCurrentOwnersLast(ElementRunSpace element, ExecutionContext context)
		{
			return ResourceOwnersLast(element, context);
		}

		[DeprecatedElementFunction("Capacity.CurrentOwners.ItemAtIndex", new string[] { "index" }, IsResourceFunction = true, ElementReferenceReturnType = typeof(ObjectDefinition))]
		public static ExpressionValue DeprecatedCurrentOwnersAt(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			return ResourceOwnersAt(element, context, args);
		}

		[DeprecatedElementFunction("Capacity.CurrentOwners.IndexOfItem", new string[] { "owner" }, IsResourceFunction = true)]
		public static double DeprecatedCurrentOwnersIndexOf(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			return ResourceOwnersIndexOf(element, context, args);
		}

		/// <summary>
		/// The roles are reversed here: the evaluated element is the resource, and the seizing
		/// object comes from the execution context's AssociatedObjectRunSpace. With no context or
		/// no associated object, the result is 0.
		/// </summary>
		[DeprecatedElementFunction("Capacity.UnitsOwned", IsResourceFunction = true)]
		public static double DeprecatedUnitsOwned(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			ObjectRunSpace associatedObjectRunSpace = context?.AssociatedObjectRunSpace;
			if (associatedObjectRunSpace == null)
			{
				return 0.0;
			}
			// SumSequences totals this resource's share of the associated object's active
			// seizures.
			return SeizeRecordQueries.SumSequences(runSpace, associatedObjectRunSpace.ActiveSeizures);
		}

		/// <summary>
		/// SeizedObjects counts active seizures in the same way as SeizedResources.NumberItems, and
		/// a null list gives 0.
		/// </summary>
		[DeprecatedElementFunction("SeizedObjects")]
		public static double DeprecatedSeizedObjects(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			if (runSpace.ActiveSeizures != null)
			{
				return runSpace.ActiveSeizures.Count;
			}
			return 0.0;
		}

		[DeprecatedElementFunction("SeizedObjects.Count")]
		public static double DeprecatedSeizedObjectsCount(ElementRunSpace element, ExecutionContext context)
		{
			return DeprecatedSeizedObjects(element, context);
		}

		/// <summary>
		/// Returns the ordinal of the last seized resource rather than an element reference, or 0
		/// when nothing is seized.
		/// </summary>
		[DeprecatedElementFunction("SeizedObjects.LastID")]
		public static double DeprecatedSeizedObjectsLastId(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			if (runSpace.ActiveSeizures != null && runSpace.ActiveSeizures.Count > 0)
			{
				return runSpace.ActiveSeizures[runSpace.ActiveSeizures.Count - 1].GetOrigin().GetOrdinal();
			}
			return 0.0;
		}

		/// <summary>
		/// Returns the ordinal of the first seized resource, or 0 when nothing is seized.
		/// </summary>
		[DeprecatedElementFunction("SeizedObjects.FirstID")]
		public static double DeprecatedSeizedObjectsFirstId(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			if (runSpace.ActiveSeizures != null && runSpace.ActiveSeizures.Count > 0)
			{
				return runSpace.ActiveSeizures[0].GetOrigin().GetOrdinal();
			}
			return 0.0;
		}

		[DeprecatedElementFunction("SeizedResources.CapacityUnitsOwned", new string[] { "resource" })]
		public static double DeprecatedSeizedResourcesCapacityUnitsOwned(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			return SeizedCapacityOf(element, context, args);
		}

		/// <summary>
		/// This older form takes a numeric ID instead of a resource reference. The ID is matched
		/// against ordinals to find the resource before the seized capacity is summed.
		/// </summary>
		[DeprecatedElementFunction("SeizedObjects.CapacityUnitsOwned", new string[] { "seizedObjectID" })]
		public static double DeprecatedSeizedObjectsCapacityUnitsOwned(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			int id = (int)args[0].GetNumber();
			ObjectRunSpace found = null;
			// The search starts at this object if it has a facility view, otherwise at its current
			// facility. It then climbs outward through each CurrentFacilityRunSpace until a match
			// is found or the chain ends.
			for (ObjectRunSpace facility = ((!runSpace.HasFacilityView()) ? runSpace.CurrentFacilityRunSpace : runSpace); found == null && facility != null; facility = facility.CurrentFacilityRunSpace)
			{
				// In each facility, child objects are checked before node run spaces. With ID 12,
				// a child whose ordinal is 12 is chosen over a node with the same ordinal.
				if (facility.ChildObjects != null)
				{
					foreach (ObjectRunSpace item in facility.ChildObjects)
					{
						if (item.GetOrdinal() == id)
						{
							found = item;
							break;
						}
					}
				}
				// Once a match is found the node scan is skipped, and the loop condition then
				// stops the climb.
				if (found != null || facility.NodeRunSpaces == null)
				{
					continue;
				}
				foreach (TransferNode node in facility.NodeRunSpaces)
				{
					// Each transfer node is cast to ObjectRunSpace so its ordinal can be read.
					if (((ObjectRunSpace)node).GetOrdinal() == id)
					{
						found = (ObjectRunSpace)node;
						break;
					}
				}
			}
			return SeizeRecordQueries.SumSequences(found, runSpace.ActiveSeizures);
		}

		[DeprecatedElementFunction("SeizedResources.CapacityOwnedOf", new string[] { "resource" })]
		public static double DeprecatedSeizedResourcesCapacityOwnedOf(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			return SeizedCapacityOf(element, context, args);
		}

		[DeprecatedElementFunction("SeizedResources.RequestedDestinationNodeFor", new string[] { "resource" }, ElementReferenceReturnType = typeof(NodeObject))]
		public static ExpressionValue DeprecatedRequestedDestinationNodeFor(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			return SeizedDestinationNodeFor(element, context, args);
		}

		/// <summary>
		/// Ordinal of the current parent object, or 0 when there is none.
		/// </summary>
		[DeprecatedElementFunction("ParentRunSpaceID")]
		public static double DeprecatedParentRunSpaceId(ElementRunSpace element, ExecutionContext context)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			if (runSpace.CurrentParentObjectRunSpace != null)
			{
				return runSpace.CurrentParentObjectRunSpace.GetOrdinal();
			}
			return 0.0;
		}

		[DeprecatedElementFunction("NumberOwned", IsResourceFunction = true)]
		public static double DeprecatedNumberOwned(ElementRunSpace element, ExecutionContext context)
		{
			return DeprecatedUnitsOwned(element, context);
		}

		[DeprecatedElementFunction("SeizedObjects.UnitsOwned", new string[] { "objectID" })]
		public static double DeprecatedSeizedObjectsUnitsOwned(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
		{
			return DeprecatedSeizedObjectsCapacityUnitsOwned(element, context, args);
		}

		/// <summary>
		/// This and the later older resource names forward directly to the matching capacity
		/// getter, so both spellings return the same number.
		/// </summary>
		[DeprecatedElementFunction("LastCapacity", IsResourceFunction = true)]
		public static double DeprecatedLastCapacity(ElementRunSpace element, ExecutionContext context)
		{
			return GetPreviousCapacity(element, context);
		}

		[DeprecatedElementFunction("NumberWaitingAllocation", IsResourceFunction = true)]
		public static double DeprecatedNumberWaitingAllocation(ElementRunSpace element, ExecutionContext context)
		{
			// The number waiting is read from NumberInQueue of the allocation queue.
			return ((ObjectRunSpace)element).GetAllocationQueue().NumberInQueue;
		}

		[DeprecatedElementFunction("IsTransporter")]
		public static double DeprecatedIsTransporter(ElementRunSpace element, ExecutionContext context)
		{
			// Type test: gives 1 for a TransporterRunSpace, including any subclass, and 0
			// otherwise.
			if (element is TransporterRunSpace)
			{
				return 1.0;
			}
			return 0.0;
		}

		[DeprecatedElementFunction("NumberBusy", IsResourceFunction = true)]
		public static double DeprecatedNumberBusy(ElementRunSpace element, ExecutionContext context)
		{
			return GetAllocatedCapacity(element, context);
		}

		[DeprecatedElementFunction("AverageNumberBusy", IsResourceFunction = true)]
		public static double DeprecatedAverageNumberBusy(ElementRunSpace element, ExecutionContext context)
		{
			return GetAverageAllocatedCapacity(element, context);
		}

		[DeprecatedElementFunction("MinimumNumberBusy", IsResourceFunction = true)]
		public static double DeprecatedMinimumNumberBusy(ElementRunSpace element, ExecutionContext context)
		{
			return GetMinimumAllocatedCapacity(element, context);
		}

		[DeprecatedElementFunction("MaximumNumberBusy", IsResourceFunction = true)]
		public static double DeprecatedMaximumNumberBusy(ElementRunSpace element, ExecutionContext context)
		{
			return GetMaximumAllocatedCapacity(element, context);
		}

		[DeprecatedElementFunction("RemainingCapacity", IsResourceFunction = true)]
		public static double DeprecatedRemainingCapacity(ElementRunSpace element, ExecutionContext context)
		{
			return GetRemainingCapacity(element, context);
		}

		[DeprecatedElementFunction("SeizedListCount")]
		public static double DeprecatedSeizedListCount(ElementRunSpace element, ExecutionContext context)
		{
			return DeprecatedSeizedObjects(element, context);
		}

		[DeprecatedElementFunction("DisableRandomness")]
		public static double DeprecatedDisableRandomness(ElementRunSpace element, ExecutionContext context)
		{
			// Reports the run context's RandomnessDisabled flag as 1 or 0.
			if ((element as ObjectRunSpace).GetRunContext().RandomnessDisabled())
			{
				return 1.0;
			}
			return 0.0;
		}
	}
}
