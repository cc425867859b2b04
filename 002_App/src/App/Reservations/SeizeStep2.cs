/*
 * Defines a seize step that gathers resource requests into a pooled SeizeRequest and then either
 * lets the token leave at once or leaves it waiting on the request. BindToPropertyInstances must
 * run first: it fills the fields from the property group by name, and every other method reads
 * them through the getters. Execute takes the general path. It resolves the owner, adds one
 * request per ResourceSeizes row, may add seizes for the owner's active operation segment, and
 * hands the result to ProcessRequest. CreateStepRunSpace resolves the row-0 values once into a
 * SeizeStepRunSpace when the configuration is static, and returns null otherwise.
 * GetPropertyForLoad maps property names from older saved files onto cells of the last
 * ResourceSeizes row.
 */
using AllocationModel;
using App.Inventory;
using Calendars;
using Constraints;
using DataTable2;
using Descriptors;
using Hosting;
using Localization;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using PropertyGrid;
using Resources2;
using Routing;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using Storage;
using System;
using Xml;
using QuantityType = Dorvetec.Engine.Resources.QuantityType;
using ElementPropertyInstance = LogExpressions.ElementPropertyInstance;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ItemSelectionValue = Definitions.ItemSelectionValue;
using RepeatGroup = Tables.RepeatGroup;
using StepSequence = Definitions.StepSequence;
using ModelStep = Tables.ModelStep;

namespace App.Reservations
{
	/// <summary>
	/// Seizes resources.
	/// </summary>
	class SeizeStep2 : Definitions.SeededDefinitionBase<SeizeStep>
	{
		/// <summary>
		/// These fields stay null until BindToPropertyInstances has run, and it is the only caller
		/// of the private setters.
		/// </summary>
		EnumGridProperty ownerType;
		LogExpressions.ElementPropertyInstance ownerObject;
		/// <summary>
		/// Each row describes one seize, and its cells are read by column index. Execute,
		/// CreateStepRunSpace and GetPropertyForLoad all rely on the same column order.
		/// </summary>
		Tables.RepeatGroup resourceSeizes;
		BoolExpression mustSimultaneouslySeize;
		EnumGridProperty seizedResourcesFilterType;
		NumericExpression seizedResourcesFilterToken;
		NumericExpression seizedResourcesFilterTask;
		BoolExpression useStrictListReferencing;
		/// <summary>
		/// This group is not read row by row here; ProcessRequest passes it whole to the seize
		/// request context pool.
		/// </summary>
		Tables.RepeatGroup seizeConstraintLogic;
		BoolExpression immediatelyTrySeize;
		/// <summary>
		/// Read three ways: Execute tests whether its numeric value is above zero,
		/// CreateStepRunSpace compares its enum value to True, and GetStaticExitRoutingFor compares
		/// its expression text with "FALSE".
		/// </summary>
		EnumGridProperty seizeOperationResources;

		public SeizeStep2( string name, ServiceContainer signals )
			: base( name, signals )
		{
		}

		/// <summary>
		/// Each property is found by its name, and the result is cast with "as". A missing property
		/// or one of another type leaves the field null. The base binding runs after these
		/// assignments.
		/// </summary>
		protected override void BindToPropertyInstances()
		{
			SetOwnerType( propertyGroup.Find( p => p.Name == "OwnerType", FactoryFlag.Flag0 ) as EnumGridProperty );
			SetOwnerObject( propertyGroup.Find( p => p.Name == "OwnerObject", FactoryFlag.Flag0 ) as ElementPropertyInstance );
			SetResourceSeizes( propertyGroup.Find( p => p.Name == "ResourceSeizes", FactoryFlag.Flag0 ) as RepeatGroup );
			SetMustSimultaneouslySeize( propertyGroup.Find( p => p.Name == "MustSimultaneouslySeize", FactoryFlag.Flag0 ) as BoolExpression );
			SetSeizedResourcesFilterType( propertyGroup.Find( p => p.Name == "SeizedResourcesFilterType", FactoryFlag.Flag0 ) as EnumGridProperty );
			SetSeizedResourcesFilterToken( propertyGroup.Find( p => p.Name == "SeizedResourcesFilterToken", FactoryFlag.Flag0 ) as NumericExpression );
			SetSeizedResourcesFilterTask( propertyGroup.Find( p => p.Name == "SeizedResourcesFilterTask", FactoryFlag.Flag0 ) as NumericExpression );
			SetUseStrictListReferencing( propertyGroup.Find( p => p.Name == "UseStrictListReferencing", FactoryFlag.Flag0 ) as BoolExpression );
			SetSeizeConstraintLogic( propertyGroup.Find( p => p.Name == "SeizeConstraintLogic", FactoryFlag.Flag0 ) as RepeatGroup );
			SetImmediatelyTrySeize( propertyGroup.Find( p => p.Name == "ImmediatelyTrySeize", FactoryFlag.Flag0 ) as BoolExpression );
			SetSeizeOperationResources( propertyGroup.Find( p => p.Name == "SeizeOperationResources", FactoryFlag.Flag0 ) as EnumGridProperty );
			base.BindToPropertyInstances();
		}

		public EnumGridProperty GetOwnerType() => ownerType;
		void SetOwnerType( EnumGridProperty value ) => ownerType = value;

		public LogExpressions.ElementPropertyInstance GetOwnerObject() => ownerObject;
		void SetOwnerObject( LogExpressions.ElementPropertyInstance value ) => ownerObject = value;

		public Tables.RepeatGroup GetResourceSeizes() => resourceSeizes;
		void SetResourceSeizes( Tables.RepeatGroup value ) => resourceSeizes = value;

		public BoolExpression GetMustSimultaneouslySeize() => mustSimultaneouslySeize;
		void SetMustSimultaneouslySeize( BoolExpression value ) => mustSimultaneouslySeize = value;

		public EnumGridProperty GetSeizedResourcesFilterType() => seizedResourcesFilterType;
		void SetSeizedResourcesFilterType( EnumGridProperty value ) => seizedResourcesFilterType = value;

		public NumericExpression GetSeizedResourcesFilterToken() => seizedResourcesFilterToken;
		void SetSeizedResourcesFilterToken( NumericExpression value ) => seizedResourcesFilterToken = value;

		public NumericExpression GetSeizedResourcesFilterTask() => seizedResourcesFilterTask;
		void SetSeizedResourcesFilterTask( NumericExpression value ) => seizedResourcesFilterTask = value;

		public BoolExpression GetUseStrictListReferencing() => useStrictListReferencing;
		void SetUseStrictListReferencing( BoolExpression value ) => useStrictListReferencing = value;

		public Tables.RepeatGroup GetSeizeConstraintLogic() => seizeConstraintLogic;
		void SetSeizeConstraintLogic( Tables.RepeatGroup value ) => seizeConstraintLogic = value;

		public BoolExpression GetImmediatelyTrySeize() => immediatelyTrySeize;
		void SetImmediatelyTrySeize( BoolExpression value ) => immediatelyTrySeize = value;

		public EnumGridProperty GetSeizeOperationResources() => seizeOperationResources;
		void SetSeizeOperationResources( EnumGridProperty value ) => seizeOperationResources = value;

		/// <summary>
		/// General path. It rents a request, adds the table rows, may add operation seizes, and
		/// lets ProcessRequest decide whether the token leaves through the primary exit now.
		/// </summary>
		public override void Execute( Definitions.TokenRunSpace2 context )
		{
			// If no owner object resolves, nothing is rented and the token leaves through the
			// primary exit at once.
			ObjectRunSpace requestParentObject = ElementResolver.ResolveElementFromPropertyValue<ObjectRunSpace>( (ExecutionContext)context, GetOwnerType(), (PropertyInstance)GetOwnerObject(), false, false );
			if( requestParentObject == null )
			{
				PrimaryExit.Execute( context, false );
				return;
			}

			// The strict list flag is resolved again on each execution against the token's parent
			// run space. The filter properties are passed through unresolved.
			SeizeRequest requestObject = ((ElementRunSpace)context).GetRunContext().GetSeizeRequestPool().Rent( context, requestParentObject, GetSeizedResourcesFilterType(), GetSeizedResourcesFilterToken(), GetSeizedResourcesFilterTask(), GetUseStrictListReferencing().ResolveBooleanValue( context, context.ParentRunSpace ) );

			// With zero rows the loop is skipped, and the request gets entries only if operation
			// seizes add them below.
			int numberOfRows = GetResourceSeizes().GetRowCount( (ExecutionContext)context, context.ParentRunSpace, (ElementRunSpace)null );

			for( int row = 0 ; row < numberOfRows ; row++ )
			{
				// The row scope is disposed once that row's TrySeizeWithProperties call returns.
				using( ResolutionScope values = GetResourceSeizes().CreateRowScope( row, (ExecutionContext)context, context.ParentRunSpace, (ElementRunSpace)null, StatisticsOption.Option0 ) )
				{
					// The column indices here must match the ResourceSeizes layout.
					// GetPropertyForLoad uses the same positions, for example 7 for
					// SelectionExpression, 10 for RequestVisit, 11 for NodeName, 12 for
					// VisitPriority and 13 for AccrueUsageCosts.
					ElementHandle<EnumGridProperty> ObjectTypeValue = values.CreateHandle<EnumGridProperty>( 0 );
					ElementHandle<CollectionArgument> ObjectNameValue = values.CreateHandle<CollectionArgument>( 1 );
					ElementHandle<CollectionReference> ObjectListNameValue = values.CreateHandle<CollectionReference>( 2 );
					ElementHandle<EnumGridProperty> QuantityTypeValue = values.CreateHandle<EnumGridProperty>( 3 );
					ElementHandle<NumericExpression> NumberOfObjectsValue = values.CreateHandle<NumericExpression>( 4 );
					ElementHandle<NumericExpression> UnitsPerObjectValue = values.CreateHandle<NumericExpression>( 5 );
					ElementHandle<EnumGridProperty> SelectionGoalValue = values.CreateHandle<EnumGridProperty>( 6 );
					ElementHandle<NumericExpression> SelectionExpressionValue = values.CreateHandle<NumericExpression>( 7 );
					ElementHandle<NumericExpression> SelectionConditionValue = values.CreateHandle<NumericExpression>( 8 );
					ElementHandle<NumericExpression> ResourceEfficiencyValue = values.CreateHandle<NumericExpression>( 9 );
					ElementHandle<EnumGridProperty> RequestVisitValue = values.CreateHandle<EnumGridProperty>( 10 );
					ElementHandle<ItemSelectionValue> NodeNameValue = values.CreateHandle<ItemSelectionValue>( 11 );
					ElementHandle<NumericExpression> VisitPriorityValue = values.CreateHandle<NumericExpression>( 12 );
					ElementHandle<EnumGridProperty> AccrueUsageCostsValue = values.CreateHandle<EnumGridProperty>( 13 );
					ElementHandle<EnumGridProperty> CostAccrualMethodValue = values.CreateHandle<EnumGridProperty>( 14 );
					ElementHandle<NumericExpression> SelectionGoalNumberValue = values.CreateHandle<NumericExpression>( 15 );
					ElementHandle<ElementPropertyInstance> SeizedProcessValue = values.CreateHandle<ElementPropertyInstance>( 16 );
					ElementHandle<ElementPropertyInstance> SecondaryProcessValue = values.CreateHandle<ElementPropertyInstance>( 17 );
					ElementHandle<NumericExpression> SkipSeizeConditionValue = values.CreateHandle<NumericExpression>( 18 );

					// Arguments are positional. Slots with no column in this table get Empty
					// handles, and the row index goes in next to last.
					requestObject.TrySeizeWithProperties(
						null,
						ObjectTypeValue,
						ObjectNameValue,
						ObjectListNameValue,
						QuantityTypeValue,
						NumberOfObjectsValue,
						UnitsPerObjectValue,
						SelectionGoalValue,
						SelectionExpressionValue,
						SelectionConditionValue,
						ResourceEfficiencyValue,
						ElementHandle<EnumGridProperty>.Empty,
						ElementHandle<NumericExpression>.Empty,
						ElementHandle<NumericExpression>.Empty,
						SeizedProcessValue,
						ElementHandle<ElementPropertyInstance>.Empty,
						RequestVisitValue,
						NodeNameValue,
						VisitPriorityValue,
						AccrueUsageCostsValue,
						CostAccrualMethodValue,
						SelectionGoalNumberValue,
						SecondaryProcessValue,
						SkipSeizeConditionValue,
						row,
						false );
				}
			}

			// Operation seizes are considered only when SeizeOperationResources evaluates to more
			// than zero.
			if( (double)GetSeizeOperationResources().Evaluate( context, context.ParentRunSpace ) > 0.0 )
			{
				// The owner is expected to be a TravelingEntity whose tracker has an active
				// segment above zero. If not, an error is reported against the
				// SeizeOperationResources property.
				TravelingEntity entity = requestParentObject as TravelingEntity;
				if( entity == null || entity.GetTravelerState() == null || entity.GetTravelerState().GetActiveSegment() <= 0 )
					ErrorReporter.ReportPropertyError( (ExecutionContext)context, GetSeizeOperationResources(), string.Format( ResourceStrings.ErrorEntityNotPerformingOperationActivity(), requestParentObject.HierarchicalName ) );

				// The tracker supplies the active segment number, and the segment is looked up by
				// that number.
				RunTracker tracker = entity.GetTravelerState();
				RunSegment segment = tracker.GetSegment( tracker.GetActiveSegment() );

				if( tracker.GetIteration() < tracker.GetActiveSegment() && segment.GetBatchIndex() == 1 )
				{
					// The operation seizes come from the value expression rows of the SeizeElement
					// defined by the tracker's run context. The tracker's run context is passed as
					// the element run space, both for the row count and for each row scope.
					SeizeElement seizes = tracker.GetRunContext().ElementDefinition as SeizeElement;
					numberOfRows = seizes.GetValueExpression().GetRowCount( (ExecutionContext)context, context.ParentRunSpace, (ElementRunSpace)tracker.GetRunContext() );
					if( numberOfRows > 0 )
					{
						if( requestObject == null )
							requestObject = ((ElementRunSpace)context).GetRunContext().GetSeizeRequestPool().Rent( context, requestParentObject, GetSeizedResourcesFilterType(), GetSeizedResourcesFilterToken(), null, false );

						for( int row = 0 ; row < numberOfRows ; row++ )
						{
							// apply starts false for each row and is set only by the activity
							// range rules below.
							bool apply = false;

							using( ResolutionScope values = seizes.GetValueExpression().CreateRowScope( row, (ExecutionContext)context, context.ParentRunSpace, (ElementRunSpace)tracker.GetRunContext(), StatisticsOption.Option0 ) )
							{
								// This table has its own layout. It has no quantity type column,
								// so column 3 is NumberOfObjects, and the activity range and
								// activity number sit at columns 10 and 11.
								ElementHandle<EnumGridProperty> ObjectTypeValue = values.CreateHandle<EnumGridProperty>( 0 );
								ElementHandle<CollectionArgument> ObjectNameValue = values.CreateHandle<CollectionArgument>( 1 );
								ElementHandle<CollectionReference> ObjectListNameValue = values.CreateHandle<CollectionReference>( 2 );
								ElementHandle<NumericExpression> NumberOfObjectsValue = values.CreateHandle<NumericExpression>( 3 );
								ElementHandle<NumericExpression> UnitsPerObjectValue = values.CreateHandle<NumericExpression>( 4 );
								ElementHandle<EnumGridProperty> SelectionGoalValue = values.CreateHandle<EnumGridProperty>( 5 );
								ElementHandle<NumericExpression> SelectionExpressionValue = values.CreateHandle<NumericExpression>( 6 );
								ElementHandle<NumericExpression> SelectionConditionValue = values.CreateHandle<NumericExpression>( 7 );
								ElementHandle<ElementPropertyInstance> SeizedProcessValue = values.CreateHandle<ElementPropertyInstance>( 8 );
								ElementHandle<EnumGridProperty> ActivityRangeValue = values.CreateHandle<EnumGridProperty>( 10 );
								ElementHandle<UnitizedNumericProperty> ActivityNumberValue = values.CreateHandle<UnitizedNumericProperty>( 11 );
								ElementHandle<EnumGridProperty> RequestVisitValue = values.CreateHandle<EnumGridProperty>( 12 );
								ElementHandle<ItemSelectionValue> NodeNameValue = values.CreateHandle<ItemSelectionValue>( 13 );
								ElementHandle<NumericExpression> VisitPriorityValue = values.CreateHandle<NumericExpression>( 14 );
								ElementHandle<EnumGridProperty> AccrueUsageCostsValue = values.CreateHandle<EnumGridProperty>( 15 );
								ElementHandle<EnumGridProperty> CostAccrualMethodValue = values.CreateHandle<EnumGridProperty>( 16 );

								// The activity number is cast to int, which truncates toward zero;
								// for example, 2.7 becomes 2.
								ActivityRange activityRange = (ActivityRange)(object)ActivityRangeValue.ResolveEnum( context, context.ParentRunSpace, row );
								int activityNumber = (int)(double)ActivityNumberValue.Resolve( (ExecutionContext)context, context.ParentRunSpace, row );

								apply = false;

								// The number of rows in the count expression is taken as the
								// activity count. It is the upper bound for a valid activity
								// number in the exclusion case.
								int activityCount = seizes.GetCountExpression().Rows.Count;

								switch( activityRange )
								{
									// AllActivities applies only on the first pass (iteration 0),
									// and only when the total duration over all activities is
									// positive.
									case ActivityRange.AllActivities:
										if( tracker.GetIteration() == 0 && tracker.ComputeDurationAll( entity, false ) > 0.0 )
											apply = true;
										break;

									// SpecificActivity applies only while the active segment is
									// that activity and that single activity has a positive
									// duration.
									case ActivityRange.SpecificActivity:
										if( tracker.GetActiveSegment() == activityNumber && tracker.ComputeDurationRange( entity, false, activityNumber, activityNumber ) > 0.0 )
											apply = true;
										break;

									// An activity number outside 1..activityCount is treated like
									// AllActivities. With 4 activities, the numbers 0 and 5 both
									// take this branch.
									case ActivityRange.ExceptSpecificActivity:
										if( activityNumber <= 0 || activityNumber > activityCount )
										{
											if( tracker.GetIteration() == 0 && tracker.ComputeDurationAll( entity, false ) > 0.0 )
												apply = true;
										}
										else if( tracker.GetActiveSegment() != activityNumber )
										{
											// With the active segment on a different activity, the
											// row applies on the first pass. It also applies once
											// the active segment is past the excluded activity and
											// the iteration has not gone beyond it. When the
											// active segment equals the excluded activity, apply
											// stays false.
											if( tracker.GetIteration() == 0 )
												apply = true;
											else if( tracker.GetActiveSegment() > activityNumber && tracker.GetIteration() <= activityNumber )
												apply = true;

											// The remaining range must also have a positive
											// duration. Example: with 5 activities and 3 excluded,
											// active 1 checks activities 1..2, and active 4 checks
											// activities 4..5.
											if( apply )
											{
												if( tracker.GetActiveSegment() < activityNumber )
													apply = tracker.ComputeDurationRange( entity, false, 1, activityNumber - 1 ) > 0.0;
												else
													apply = tracker.ComputeDurationRange( entity, false, activityNumber + 1, activityCount ) > 0.0;
											}
										}
										break;
								}

								if( apply )
								{
									// The tracker flag at this row index is set before the seize
									// is added, so the flag array is indexed by value expression
									// row.
									tracker.GetFlags()[row] = true;

									// Quantity type, efficiency, goal number, secondary process
									// and skip condition have no column in this table, so they are
									// passed as Empty.
									requestObject.TrySeizeWithProperties(
										null,
										ObjectTypeValue,
										ObjectNameValue,
										ObjectListNameValue,
										ElementHandle<EnumGridProperty>.Empty,
										NumberOfObjectsValue,
										UnitsPerObjectValue,
										SelectionGoalValue,
										SelectionExpressionValue,
										SelectionConditionValue,
										ElementHandle<NumericExpression>.Empty,
										ElementHandle<EnumGridProperty>.Empty,
										ElementHandle<NumericExpression>.Empty,
										ElementHandle<NumericExpression>.Empty,
										SeizedProcessValue,
										ElementHandle<ElementPropertyInstance>.Empty,
										RequestVisitValue,
										NodeNameValue,
										VisitPriorityValue,
										AccrueUsageCostsValue,
										CostAccrualMethodValue,
										ElementHandle<NumericExpression>.Empty,
										ElementHandle<ElementPropertyInstance>.Empty,
										ElementHandle<NumericExpression>.Empty,
										row,
										false );
								}
							}
						}
					}
					tracker.SetIteration( tracker.GetActiveSegment() );
				}
			}

			// A true result means the token continues through the primary exit now. A false result
			// leaves it with the pending request.
			if( ProcessRequest( requestParentObject, requestObject, GetMustSimultaneouslySeize().ResolveBooleanValue( context, context.ParentRunSpace ), GetImmediatelyTrySeize().ResolveBooleanValue( context, context.ParentRunSpace ) ) )
				PrimaryExit.Execute( context, false );
		}

		/// <summary>
		/// Returns true when the token may leave now. A null request and a request with no active
		/// entries both count as done. Otherwise a request context is acquired from the owner's run
		/// context pool. The result is true only if an immediate try satisfies the slots, seizes at
		/// least one resource and has no visitor. Every other case updates the gate constraints and
		/// returns false.
		/// </summary>
		bool ProcessRequest( ObjectRunSpace owner, SeizeRequest requestObject, bool mustSimultaneouslySeize, bool immediatelyTrySeize )
		{
			if( requestObject == null )
				return true;

			if( requestObject.GetActiveCount() == 0 )
			{
				// A request with nothing to seize is disposed here, because no request context is
				// created for it.
				requestObject.Dispose();
				return true;
			}

			SeizeRequestContext requestContext = ((ElementRunSpace)owner).GetRunContext().GetSeizeRequestContextPool().Acquire( requestObject, mustSimultaneouslySeize, immediatelyTrySeize, GetSeizeConstraintLogic() );

			if( immediatelyTrySeize )
			{
				// All three conditions must hold. A non-null visitor keeps the token waiting even
				// after resources were seized.
				if( requestContext.TrySatisfySlots() && requestContext.GetSeizedCount() > 0 && requestContext.GetVisitor() == null )
				{
					requestContext.Dispose();
					return true;
				}
			}
			else
				requestContext.RefreshSlots();

			// The request context may have no seize gate; in that case the constraint update is
			// skipped.
			requestContext.GetSeizeGate()?.UpdateAllConstraints();
			return false;
		}

		/// <summary>
		/// Builds a fast executor whose values are resolved once, with a null execution context in
		/// the parent run space, and are then shared by every token. It returns null when the
		/// configuration cannot be fixed ahead of time.
		/// </summary>
		public override DefinitionExecutor CreateStepRunSpace( Definitions.StepSequence context )
		{
			// Dynamic references also disable the fast path.
			if( propertyGroup.HasDynamicReferences() )
				return null;

			// More than one seize row returns null. Zero rows is allowed, and the defaults below
			// are then passed unchanged.
			int numberOfRows = GetResourceSeizes().GetRowCount( (ExecutionContext)null, context.ParentRunSpace, (ElementRunSpace)null );
			if( numberOfRows > 1 )
				return null;
			// The fast executor has no operation seize branch, so a True SeizeOperationResources
			// also returns null.
			if( (BooleanType)(object)GetSeizeOperationResources().GetEnumValue( (ExecutionContext)null, context.ParentRunSpace ) == BooleanType.True )
				return null;

			bool mustSimultaneouslySeize = GetMustSimultaneouslySeize().ResolveBooleanValue( null, context.ParentRunSpace );
			bool useStrictListReferencing = GetUseStrictListReferencing().ResolveBooleanValue( null, context.ParentRunSpace );
			bool immediatelyTrySeize = GetImmediatelyTrySeize().ResolveBooleanValue( null, context.ParentRunSpace );

			// These defaults are what SeizeStepRunSpace receives when ResourceSeizes has no rows.
			ObjectSeizeType objectSeizeType = ObjectSeizeType.Specific;
			ObjectRunSpace staticResourceObject = null;
			ElementHandle<CollectionReference> staticResourceListName = ElementHandle<CollectionReference>.Empty;
			QuantityType staticQuantityType = QuantityType.Specific;
			ElementHandle<NumericExpression> staticNumberOfResources = ElementHandle<NumericExpression>.Empty;
			ElementHandle<NumericExpression> staticUnitsPerResource = ElementHandle<NumericExpression>.Empty;
			SeizeSelectionGoal staticSelectionGoal = SeizeSelectionGoal.Random;
			ElementHandle<NumericExpression> staticSelectionValueExpression = ElementHandle<NumericExpression>.Empty;
			ElementHandle<NumericExpression> staticSelectionCondition = ElementHandle<NumericExpression>.Empty;
			ElementHandle<NumericExpression> staticResourceEfficiency = ElementHandle<NumericExpression>.Empty;
			SeizeRequestVisitType staticVisitType = SeizeRequestVisitType.None;
			TransferNode staticVisitNode = null;
			ElementHandle<NumericExpression> staticMovePriority = ElementHandle<NumericExpression>.Empty;
			bool accrueUsageCosts = true;
			SeizePerUseCostAccrualMethod staticSeizePerUseCostAccrualMethod = default;
			int staticGoalNumber = 0;
			StepSequence staticSeizedProcess = null;
			StepSequence staticSecondaryProcess = null;
			ElementHandle<NumericExpression> staticSkipSeizeCondition = ElementHandle<NumericExpression>.Empty;

			if( numberOfRows > 0 )
			{
				using( ResolutionScope values = GetResourceSeizes().CreateRowScope( 0, (ExecutionContext)null, context.ParentRunSpace, (ElementRunSpace)null, StatisticsOption.Option0 ) )
				{
					ElementHandle<EnumGridProperty> ObjectTypeValue = values.CreateHandle<EnumGridProperty>( 0 );
					ElementHandle<CollectionArgument> ObjectNameValue = values.CreateHandle<CollectionArgument>( 1 );
					staticResourceListName = values.CreateHandle<CollectionReference>( 2 );
					ElementHandle<EnumGridProperty> QuantityTypeValue = values.CreateHandle<EnumGridProperty>( 3 );
					staticNumberOfResources = values.CreateHandle<NumericExpression>( 4 );
					staticUnitsPerResource = values.CreateHandle<NumericExpression>( 5 );
					ElementHandle<EnumGridProperty> SelectionGoalValue = values.CreateHandle<EnumGridProperty>( 6 );
					staticSelectionValueExpression = values.CreateHandle<NumericExpression>( 7 );
					staticSelectionCondition = values.CreateHandle<NumericExpression>( 8 );
					staticResourceEfficiency = values.CreateHandle<NumericExpression>( 9 );
					ElementHandle<EnumGridProperty> RequestVisitValue = values.CreateHandle<EnumGridProperty>( 10 );
					ElementHandle<ItemSelectionValue> NodeNameValue = values.CreateHandle<ItemSelectionValue>( 11 );
					staticMovePriority = values.CreateHandle<NumericExpression>( 12 );
					ElementHandle<EnumGridProperty> AccrueUsageCostsValue = values.CreateHandle<EnumGridProperty>( 13 );
					ElementHandle<EnumGridProperty> CostAccrualMethodValue = values.CreateHandle<EnumGridProperty>( 14 );
					ElementHandle<NumericExpression> SelectionGoalNumberValue = values.CreateHandle<NumericExpression>( 15 );
					ElementHandle<ElementPropertyInstance> SeizedProcessValue = values.CreateHandle<ElementPropertyInstance>( 16 );
					ElementHandle<ElementPropertyInstance> SecondaryProcessValue = values.CreateHandle<ElementPropertyInstance>( 17 );
					staticSkipSeizeCondition = values.CreateHandle<NumericExpression>( 18 );

					// The seize type of row 0 decides how the resource object is fixed below.
					objectSeizeType = (ObjectSeizeType)(object)ObjectTypeValue.ResolveEnum( null, context.ParentRunSpace, 0 );

					// For ParentObject, the object is resolved once and the number of resources is
					// cleared to Empty.
					if( objectSeizeType == ObjectSeizeType.ParentObject )
					{
						staticResourceObject = ElementResolver.ResolveObject<ObjectRunSpace>( (ExecutionContext)context, ElementResolver.ObjectType.ParentObject, ObjectTypeValue.GetTarget() as EnumGridProperty, false );
						staticNumberOfResources = ElementHandle<NumericExpression>.Empty;
					}
					else if( objectSeizeType == ObjectSeizeType.Specific )
					{
						// A non-blank object name whose reference does not resolve returns null. A
						// blank name passes and is resolved as is.
						CollectionArgument objectName = (ObjectNameValue.HasTarget() ? ObjectNameValue.ResolveTargetAt( null, context.ParentRunSpace, 0 ) as CollectionArgument : null);
						if( !string.IsNullOrWhiteSpace( objectName?.RawValue ) && objectName?.ReferencedObject == null )
							return null;

						staticResourceObject = ElementResolver.ResolveObjectByPropertyInRunSpace<ObjectRunSpace, CollectionArgument>( (ExecutionContext)null, ObjectNameValue, context.ParentRunSpace, 0, true );
					}

					{
						// The quantity column may hold either of two enum types. The default value
						// of SeizeQuantityType maps to Deficient, and the default value of
						// ReleaseQuantityType maps to All. Any other value keeps Specific.
						var valueAsComplexObject = QuantityTypeValue.ResolveEnum( null, context.ParentRunSpace, 0 );
						if( valueAsComplexObject.GetType() == typeof( SeizeQuantityType ) && (SeizeQuantityType)(object)valueAsComplexObject == default( SeizeQuantityType ) )
							staticQuantityType = QuantityType.Deficient;
						else if( valueAsComplexObject.GetType() == typeof( ReleaseQuantityType ) && (ReleaseQuantityType)(object)valueAsComplexObject == default( ReleaseQuantityType ) )
							staticQuantityType = QuantityType.All;
					}

					// The selection goal is read only when the seize type is not ParentObject; for
					// ParentObject it stays Random.
					if( objectSeizeType != ObjectSeizeType.ParentObject )
					{
						staticSelectionGoal = (SeizeSelectionGoal)(object)SelectionGoalValue.ResolveEnum( null, context.ParentRunSpace, 0 );

						if( staticSelectionGoal == SeizeSelectionGoal.SpecificMember )
						{
							// The goal number is floored, and a negative result returns null. For
							// example, 2.9 becomes 2, and -0.5 becomes -1, which returns null.
							staticGoalNumber = (int)Math.Floor( (double)SelectionGoalNumberValue.Resolve( (ExecutionContext)null, context.ParentRunSpace, 0 ) );
							if( staticGoalNumber < 0 )
								return null;
						}
					}

					// A visit node is resolved only for the ToNode visit type; otherwise it stays
					// null.
					staticVisitType = (SeizeRequestVisitType)(object)RequestVisitValue.ResolveEnum( null, context.ParentRunSpace, 0 );
					if( staticVisitType == SeizeRequestVisitType.ToNode )
						staticVisitNode = ElementResolver.ResolveNodeInRunSpace( (ExecutionContext)null, NodeNameValue, context.ParentRunSpace, 0 );

					// Usage costs accrue when the value resolves above zero.
					accrueUsageCosts = (double)AccrueUsageCostsValue.Resolve( (ExecutionContext)null, context.ParentRunSpace, 0 ) > 0.0;

					staticSeizePerUseCostAccrualMethod = (SeizePerUseCostAccrualMethod)(object)CostAccrualMethodValue.ResolveEnum( null, context.ParentRunSpace, 0 );

					// Same rule as for the object name: a non-blank process reference that names
					// no element returns null.
					ElementPropertyInstance seizedProcess = SeizedProcessValue.HasTarget() ? SeizedProcessValue.ResolveTargetAt( null, context.ParentRunSpace, 0 ) as ElementPropertyInstance : null;
					if( !string.IsNullOrWhiteSpace( seizedProcess?.RawValue ) && seizedProcess?.GetReferencedElement() == null )
						return null;

					staticSeizedProcess = ElementResolver.ResolveSpecificElementInContext<StepSequence, ElementPropertyInstance>( (ExecutionContext)null, SeizedProcessValue, context.ParentRunSpace, 0, false, false );

					// The secondary process follows the same blank-or-resolved rule before it is
					// fixed.
					ElementPropertyInstance secondaryProcess = SecondaryProcessValue.HasTarget() ? SecondaryProcessValue.ResolveTargetAt( null, context.ParentRunSpace, 0 ) as ElementPropertyInstance : null;
					if( !string.IsNullOrWhiteSpace( secondaryProcess?.RawValue ) && secondaryProcess?.GetReferencedElement() == null )
						return null;

					staticSecondaryProcess = ElementResolver.ResolveSpecificElementInContext<StepSequence, ElementPropertyInstance>( (ExecutionContext)null, SecondaryProcessValue, context.ParentRunSpace, 0, false, false );
				}
			}

			// The step itself is passed so that the executor can still read the owner and filter
			// properties from it on each execution.
			return new SeizeStepRunSpace(
				this,
				mustSimultaneouslySeize,
				useStrictListReferencing,
				immediatelyTrySeize,
				objectSeizeType,
				staticResourceObject,
				staticResourceListName,
				staticQuantityType,
				staticNumberOfResources,
				staticUnitsPerResource,
				staticSelectionGoal,
				staticSelectionValueExpression,
				staticSelectionCondition,
				staticResourceEfficiency,
				staticVisitType,
				staticVisitNode,
				staticMovePriority,
				accrueUsageCosts,
				staticSeizePerUseCostAccrualMethod,
				staticGoalNumber,
				staticSeizedProcess,
				staticSecondaryProcess,
				staticSkipSeizeCondition );
		}

		/// <summary>
		/// Executes a single-row seize from values fixed in CreateStepRunSpace. It follows the
		/// outer Execute except that it has no per-row loop and no operation seizes.
		/// </summary>
		private class SeizeStepRunSpace : DefinitionExecutor
		{
			/// <summary>
			/// All fields are readonly copies of the values resolved when the executor was built.
			/// </summary>
			private readonly bool mustSimultaneouslySeize;
			private readonly bool useStrictListReferencing;
			private readonly bool immediatelyTrySeize;
			private readonly ObjectSeizeType objectSeizeType;
			private readonly ObjectRunSpace staticResourceObject;
			private readonly ElementHandle<PropertyGrid.CollectionReference> staticResourceListName;
			private readonly QuantityType staticQuantityType;
			private readonly ElementHandle<NumericExpression> staticNumberOfResources;
			private readonly ElementHandle<NumericExpression> staticUnitsPerResource;
			private readonly SeizeSelectionGoal staticSelectionGoal;
			private readonly ElementHandle<NumericExpression> staticSelectionValueExpression;
			private readonly ElementHandle<NumericExpression> staticSelectionCondition;
			private readonly ElementHandle<NumericExpression> staticResourceEfficiency;
			private readonly SeizeRequestVisitType staticVisitType;
			private readonly TransferNode staticVisitNode;
			private readonly ElementHandle<NumericExpression> staticMovePriority;
			private readonly bool accrueUsageCosts;
			private readonly SeizePerUseCostAccrualMethod staticSeizePerUseCostAccrualMethod;
			private readonly int staticGoalNumber;
			private readonly Definitions.StepSequence staticSeizedProcess;
			private readonly Definitions.StepSequence staticSecondaryProcess;
			private readonly ElementHandle<NumericExpression> staticSkipSeizeCondition;

			public SeizeStepRunSpace(
				SeizeStep2 step,
				bool mustSimultaneouslySeize,
				bool useStrictListReferencing,
				bool immediatelyTrySeize,
				ObjectSeizeType objectSeizeType,
				ObjectRunSpace staticResourceObject,
				ElementHandle<PropertyGrid.CollectionReference> resourceListNamePropertyInstance,
				QuantityType staticQuantityType,
				ElementHandle<NumericExpression> numberOfResourcesPropertyInstance,
				ElementHandle<NumericExpression> unitsPerResourcePropertyInstance,
				SeizeSelectionGoal staticSelectionGoal,
				ElementHandle<NumericExpression> selectionValueExpressionPropertyInstance,
				ElementHandle<NumericExpression> selectionConditionPropertyInstance,
				ElementHandle<NumericExpression> resourceEfficiencyPropertyInstance,
				SeizeRequestVisitType staticVisitType,
				TransferNode staticVisitNode,
				ElementHandle<NumericExpression> movePriorityPropertyInstance,
				bool accrueUsageCosts,
				SeizePerUseCostAccrualMethod staticSeizePerUseCostAccrualMethod,
				int staticGoalNumber,
				Definitions.StepSequence staticSeizedProcess,
				Definitions.StepSequence staticSecondaryProcess,
				ElementHandle<NumericExpression> skipSeizeConditionPropertyInstance )
				: base( step )
			{
				this.mustSimultaneouslySeize = mustSimultaneouslySeize;
				this.useStrictListReferencing = useStrictListReferencing;
				this.immediatelyTrySeize = immediatelyTrySeize;
				this.objectSeizeType = objectSeizeType;
				this.staticResourceObject = staticResourceObject;
				staticResourceListName = resourceListNamePropertyInstance;
				this.staticQuantityType = staticQuantityType;
				staticNumberOfResources = numberOfResourcesPropertyInstance;
				staticUnitsPerResource = unitsPerResourcePropertyInstance;
				this.staticSelectionGoal = staticSelectionGoal;
				staticSelectionValueExpression = selectionValueExpressionPropertyInstance;
				staticSelectionCondition = selectionConditionPropertyInstance;
				staticResourceEfficiency = resourceEfficiencyPropertyInstance;
				this.staticVisitType = staticVisitType;
				this.staticVisitNode = staticVisitNode;
				staticMovePriority = movePriorityPropertyInstance;
				this.accrueUsageCosts = accrueUsageCosts;
				this.staticSeizePerUseCostAccrualMethod = staticSeizePerUseCostAccrualMethod;
				this.staticGoalNumber = staticGoalNumber;
				this.staticSeizedProcess = staticSeizedProcess;
				this.staticSecondaryProcess = staticSecondaryProcess;
				staticSkipSeizeCondition = skipSeizeConditionPropertyInstance;
			}

			public override void Execute( Definitions.TokenRunSpace2 context )
			{
				SeizeStep2 step = Definition as SeizeStep2;

				// The owner is still resolved per token from the step's OwnerType and OwnerObject.
				ObjectRunSpace requestParentObject = ElementResolver.ResolveElementFromPropertyValue<ObjectRunSpace>( (ExecutionContext)context, step.GetOwnerType(), (PropertyInstance)step.GetOwnerObject(), false, false );
				if( requestParentObject == null )
				{
					step.PrimaryExit.Execute( context, false );
					return;
				}

				// The filter properties are still read from the step on each execution, while
				// strict list referencing uses the cached flag.
				SeizeRequest requestObject = ((ElementRunSpace)context).GetRunContext().GetSeizeRequestPool().Rent( context, requestParentObject, step.GetSeizedResourcesFilterType(), step.GetSeizedResourcesFilterToken(), step.GetSeizedResourcesFilterTask(), useStrictListReferencing );

				// Passes already resolved values instead of row handles. The release order is its
				// default value, and the release-related handles are Empty.
				requestObject.TrySeizeByType(
					null,
					objectSeizeType,
					staticResourceObject,
					staticResourceListName,
					staticQuantityType,
					staticNumberOfResources,
					staticUnitsPerResource,
					staticSelectionGoal,
					staticSelectionValueExpression,
					staticSelectionCondition,
					staticResourceEfficiency,
					default( ObjectReleaseOrder ),
					ElementHandle<NumericExpression>.Empty,
					ElementHandle<NumericExpression>.Empty,
					staticSeizedProcess,
					null,
					staticVisitType,
					staticVisitNode,
					staticMovePriority,
					accrueUsageCosts,
					staticSeizePerUseCostAccrualMethod,
					staticGoalNumber,
					staticSecondaryProcess,
					staticSkipSeizeCondition,
					false );

				// Uses the step's ProcessRequest, so immediate and deferred seizing behave the
				// same as on the general path.
				if( step.ProcessRequest( requestParentObject, requestObject, mustSimultaneouslySeize, immediatelyTrySeize ) )
					step.PrimaryExit.Execute( context, false );
			}
		}

		/// <summary>
		/// Routes statically to Primary2 only when ResourceSeizes has no rows and the
		/// SeizeOperationResources expression text equals "FALSE", ignoring case. A
		/// DorvetecRuntimeException during this check is swallowed, and the base routing is
		/// returned instead.
		/// </summary>
		protected internal override Tables.ModelStep.StaticExitRouting GetStaticExitRoutingFor( ObjectRunSpace context )
		{
			try
			{
				if( GetResourceSeizes().GetRowCount( (ExecutionContext)null, context, (ElementRunSpace)null ) == 0 && ComponentExtensions.StringExtensions.IsSameIgnoreCase( GetSeizeOperationResources().GetExpressionText( null, context ), "FALSE" ) )
					return ModelStep.StaticExitRouting.Primary2;
			}
			catch( GalteZa.DorvetecRuntimeException )
			{
			}

			return base.GetStaticExitRoutingFor( context );
		}

		/// <summary>
		/// For files below each version threshold, names that were once top-level properties are
		/// redirected to cells of the last ResourceSeizes row. So a row must already exist when
		/// these names are read. The cell indices match the columns used by Execute.
		/// </summary>
		public override PropertyInstance GetPropertyForLoad( string propertyName, XmlReadContext propertyValue )
		{
			if( propertyValue.GetFileVersion() < 17 )
			{
				if( ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( propertyName, "RequestVisit" ) )
				{
					int row = GetResourceSeizes().Rows.Count - 1;
					return GetResourceSeizes().Rows[row][10];
				}
				else if( ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( propertyName, "VisitPriority" ) )
				{
					int row = GetResourceSeizes().Rows.Count - 1;
					return GetResourceSeizes().Rows[row][12];
				}
			}
			if( propertyValue.GetFileVersion() < 20 && ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( propertyName, "NodeName" ) )
			{
				int row = GetResourceSeizes().Rows.Count - 1;
				return GetResourceSeizes().Rows[row][11];
			}
			// Older files store the owner type as "Owner" and the whole seize table as "Seizes".
			if( propertyValue.GetFileVersion() < 42 && ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( propertyName, "Owner" ) )
				return GetOwnerType();
			if( propertyValue.GetFileVersion() < 46 && ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( propertyName, "Seizes" ) )
				return GetResourceSeizes();
			if( propertyValue.GetFileVersion() < 138 && ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( propertyName, "AccrueUsageCosts" ) )
			{
				int row = GetResourceSeizes().Rows.Count - 1;
				return GetResourceSeizes().Rows[row][13];
			}
			if( propertyValue.GetFileVersion() < 210 && ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( propertyName, "SelectionExpression" ) )
			{
				int row = GetResourceSeizes().Rows.Count - 1;
				return GetResourceSeizes().Rows[row][7];
			}
			if( propertyValue.GetFileVersion() < 215 )
			{
				if( ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( propertyName, "ObjectType" ) )
				{
					int row = GetResourceSeizes().Rows.Count - 1;
					return GetResourceSeizes().Rows[row][0];
				}
				else if( ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( propertyName, "ObjectName" ) )
				{
					int row = GetResourceSeizes().Rows.Count - 1;
					return GetResourceSeizes().Rows[row][1];
				}
				else if( ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( propertyName, "ObjectListName" ) )
				{
					int row = GetResourceSeizes().Rows.Count - 1;
					return GetResourceSeizes().Rows[row][2];
				}
				else if( ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( propertyName, "NumberOfObjects" ) )
				{
					int row = GetResourceSeizes().Rows.Count - 1;
					return GetResourceSeizes().Rows[row][4];
				}
				else if( ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( propertyName, "UnitsPerObject" ) )
				{
					int row = GetResourceSeizes().Rows.Count - 1;
					return GetResourceSeizes().Rows[row][5];
				}
			}

			// Any other name, or a newer file, goes through the base lookup.
			return base.GetPropertyForLoad( propertyName, propertyValue );
		}
	}
}
