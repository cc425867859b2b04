using System;
using AllocationModel;
using Bindings;
using Constraints;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using Storage;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Definitions;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Steps
{
	/// <summary>
	/// Defines the Travel step: an entity in free space travels to a location, by an offset from
	/// where it is, or to an object or node, at up to a maximum movement rate, and ends at an
	/// ending movement rate. The token can wait until the travel is finished.
	/// </summary>
	[StepCategory("Entity")]
	internal class MoveStepElement : SingletonStepDefinition<MoveStepElement>
	{
		/// <summary>
		/// Property names here are the keys MoveStep.BindToPropertyInstances looks up by string. A
		/// renamed property leaves the matching runtime field null.
		/// </summary>
		public MoveStepElement(ServiceContainer services)
			: base("Travel", services, default((string, string, string)?))
		{
			this.SetDescription(ResourceStrings.StepDescriptionTravel());

			EnumProperty entityType = new EnumProperty("EntityType", typeof(TransferObjectType))
			{
				DisplayName = ResourceStrings.TravelEntityTypeDisplayName(),
				Description = ResourceStrings.TravelEntityTypeDescription(),
				DefaultString = TransferObjectType.AssociatedObject.ToString(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions
			};
			ElementReferenceProperty entityObject = new ElementReferenceProperty("EntityObject")
			{
				DisplayName = ResourceStrings.TravelEntityObjectDisplayName(),
				Description = ResourceStrings.TravelEntityObjectDescription(),
				DefaultString = string.Empty,
				RequiredValue = false,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions
			};
			// EntityObject applies only while EntityType holds switch value 2 (a specific object).
			entityObject.SwitchProperty = entityType;
			entityObject.SetSwitchValue(2d);

			ModelHelpers.TravelSteeringBehaviorPropertyDefinition steering = new ModelHelpers.TravelSteeringBehaviorPropertyDefinition("SteeringBehavior")
			{
				DisplayName = ResourceStrings.TravelSteeringBehaviorDisplayName(),
				Description = ResourceStrings.TravelSteeringBehaviorDescription(),
				CategoryName = ResourceStrings.CategoryName_TravelLogic
			};

			EnumProperty destinationType = new EnumProperty("DestinationType", typeof(TravelDestinationType))
			{
				DisplayName = ResourceStrings.TravelDestinationTypeDisplayName(),
				Description = ResourceStrings.TravelDestinationTypeDescription(),
				DefaultString = TravelDestinationType.Location.ToString(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic
			};

			// Absolute coordinates are switched on for the Location choice only. The offsets below
			// are switched on for the Offset choice only.
			ExpressionProperty xLocation = CreateCoordinate("XLocation", ResourceStrings.TravelXLocationDisplayName(), ResourceStrings.TravelXLocationDescription(), destinationType, TravelDestinationType.Location);
			ExpressionProperty yLocation = CreateCoordinate("YLocation", ResourceStrings.TravelYLocationDisplayName(), ResourceStrings.TravelYLocationDescription(), destinationType, TravelDestinationType.Location);
			ExpressionProperty zLocation = CreateCoordinate("ZLocation", ResourceStrings.TravelZLocationDisplayName(), ResourceStrings.TravelZLocationDescription(), destinationType, TravelDestinationType.Location);
			ExpressionProperty xOffset = CreateCoordinate("XOffset", ResourceStrings.TravelXOffsetDisplayName(), ResourceStrings.TravelXOffsetDescription(), destinationType, TravelDestinationType.Offset);
			ExpressionProperty yOffset = CreateCoordinate("YOffset", ResourceStrings.TravelYOffsetDisplayName(), ResourceStrings.TravelYOffsetDescription(), destinationType, TravelDestinationType.Offset);
			ExpressionProperty zOffset = CreateCoordinate("ZOffset", ResourceStrings.TravelZOffsetDisplayName(), ResourceStrings.TravelZOffsetDescription(), destinationType, TravelDestinationType.Offset);

			// The destination object is shown for the Facility and SpecificNode choices; the
			// switch property shows it from switch value 2 (Facility) on.
			ElementReferenceProperty destinationObject = new ElementReferenceProperty("DestinationObject")
			{
				DisplayName = ResourceStrings.TravelDestinationObjectDisplayName(),
				Description = ResourceStrings.TravelDestinationObjectDescription(),
				DefaultString = string.Empty,
				RequiredValue = false,
				CategoryName = ResourceStrings.CategoryName_BasicLogic
			};
			destinationObject.SwitchProperty = destinationType;
			destinationObject.SetSwitchValue((double)TravelDestinationType.Facility);

			ExpressionProperty maximumRate = new ExpressionProperty("MaximumMovementRate")
			{
				DisplayName = ResourceStrings.TravelMaximumMovementRateDisplayName(),
				Description = ResourceStrings.TravelMaximumMovementRateDescription(),
				DefaultString = "DesiredSpeed",
				CategoryName = ResourceStrings.CategoryName_TravelLogic
			};
			// The maximum rate defaults to the expression DesiredSpeed, so an entity travels at
			// its own desired speed unless this is set.
			maximumRate.SetUnitType(NumericProperty.NumericPropertyUnitType.TravelRate);
			ExpressionProperty acceleration = new ExpressionProperty("Acceleration")
			{
				DisplayName = ResourceStrings.TravelAccelerationDisplayName(),
				Description = ResourceStrings.TravelAccelerationDescription(),
				DefaultString = "Infinity",
				CategoryName = ResourceStrings.CategoryName_TravelLogic
			};
			ExpressionProperty deceleration = new ExpressionProperty("Deceleration")
			{
				DisplayName = ResourceStrings.TravelDecelerationDisplayName(),
				Description = ResourceStrings.TravelDecelerationDescription(),
				DefaultString = "Infinity",
				CategoryName = ResourceStrings.CategoryName_TravelLogic
			};
			ExpressionProperty endingRate = new ExpressionProperty("EndingMovementRate")
			{
				DisplayName = ResourceStrings.TravelEndingMovementRateDisplayName(),
				Description = ResourceStrings.TravelEndingMovementRateDescription(),
				DefaultString = "0.0",
				CategoryName = ResourceStrings.CategoryName_TravelLogic
			};
			endingRate.SetUnitType(NumericProperty.NumericPropertyUnitType.TravelRate);
			BooleanPropertyDefinition autoOrient = new BooleanPropertyDefinition("AutoOrientTowardsDestination")
			{
				DisplayName = ResourceStrings.TravelAutoOrientTowardsDestinationDisplayName(),
				Description = ResourceStrings.TravelAutoOrientTowardsDestinationDescription(),
				DefaultString = "True",
				CategoryName = ResourceStrings.CategoryName_TravelLogic
			};

			EnumProperty tokenWaitAction = new EnumProperty("TokenWaitAction", typeof(RepairTokenWaitAction))
			{
				DisplayName = ResourceStrings.TravelTokenWaitActionDisplayName(),
				Description = ResourceStrings.TravelTokenWaitActionDescription(),
				DefaultString = RepairTokenWaitAction.WaitUntilCompleted.ToString(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions
			};

			GetRootPropertyGroup().Add(entityType);
			GetRootPropertyGroup().Add(entityObject);
			GetRootPropertyGroup().Add(steering);
			GetRootPropertyGroup().Add(destinationType);
			GetRootPropertyGroup().Add(xLocation);
			GetRootPropertyGroup().Add(yLocation);
			GetRootPropertyGroup().Add(zLocation);
			GetRootPropertyGroup().Add(xOffset);
			GetRootPropertyGroup().Add(yOffset);
			GetRootPropertyGroup().Add(zOffset);
			GetRootPropertyGroup().Add(destinationObject);
			GetRootPropertyGroup().Add(maximumRate);
			GetRootPropertyGroup().Add(acceleration);
			GetRootPropertyGroup().Add(deceleration);
			GetRootPropertyGroup().Add(endingRate);
			GetRootPropertyGroup().Add(autoOrient);
			GetRootPropertyGroup().Add(tokenWaitAction);
		}

		/// <summary>
		/// Builds a length-valued coordinate that defaults to 0 and is switched by destinationType,
		/// with shownFor as its switch value.
		/// </summary>
		private static ExpressionProperty CreateCoordinate(string name, string displayName, string description, EnumProperty destinationType, TravelDestinationType shownFor)
		{
			ExpressionProperty coordinate = new ExpressionProperty(name)
			{
				DisplayName = displayName,
				Description = description,
				DefaultString = "0.0",
				CategoryName = ResourceStrings.CategoryName_BasicLogic
			};
			coordinate.SetUnitType(NumericProperty.NumericPropertyUnitType.Length);
			coordinate.SwitchProperty = destinationType;
			coordinate.SetSwitchValue((double)shownFor);
			return coordinate;
		}

		/// <summary>
		/// Each step instance gets its own MoveStep on this definition's context.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			return new MoveStep(name, Context);
		}
	}

	/// <summary>
	/// Runtime Travel step. The entity is turned toward its destination and moves there in a
	/// straight line at the maximum movement rate; on arrival it is placed at the destination and
	/// takes the ending movement rate, and a waiting token leaves through the exit.
	/// </summary>
	internal class MoveStep : SeededDefinitionBase<MoveStepElement>
	{
		private EnumGridProperty entityType;
		private ElementPropertyInstance entityObject;
		private ModelHelpers.SteeringBehaviorPropertyInstance steeringBehavior;
		private EnumGridProperty destinationType;
		private NumericExpression xLocation;
		private NumericExpression yLocation;
		private NumericExpression zLocation;
		private NumericExpression xOffset;
		private NumericExpression yOffset;
		private NumericExpression zOffset;
		private ElementPropertyInstance destinationObject;
		private NumericExpression maximumRate;
		private NumericExpression acceleration;
		private NumericExpression deceleration;
		private NumericExpression endingRate;
		private BoolExpression autoOrient;
		private EnumGridProperty tokenWaitAction;

		public MoveStep(string name, ServiceContainer services)
			: base(name, services)
		{
		}

		/// <summary>
		/// The as-casts yield null for a property that is missing or of another type. Execute then
		/// fails on first use, not here.
		/// </summary>
		protected override void BindToPropertyInstances()
		{
			entityType = propertyGroup.Find(p => p.Name == "EntityType", FactoryFlag.Flag0) as EnumGridProperty;
			entityObject = propertyGroup.Find(p => p.Name == "EntityObject", FactoryFlag.Flag0) as ElementPropertyInstance;
			steeringBehavior = propertyGroup.Find(p => p.Name == "SteeringBehavior", FactoryFlag.Flag0) as ModelHelpers.SteeringBehaviorPropertyInstance;
			destinationType = propertyGroup.Find(p => p.Name == "DestinationType", FactoryFlag.Flag0) as EnumGridProperty;
			xLocation = propertyGroup.Find(p => p.Name == "XLocation", FactoryFlag.Flag0) as NumericExpression;
			yLocation = propertyGroup.Find(p => p.Name == "YLocation", FactoryFlag.Flag0) as NumericExpression;
			zLocation = propertyGroup.Find(p => p.Name == "ZLocation", FactoryFlag.Flag0) as NumericExpression;
			xOffset = propertyGroup.Find(p => p.Name == "XOffset", FactoryFlag.Flag0) as NumericExpression;
			yOffset = propertyGroup.Find(p => p.Name == "YOffset", FactoryFlag.Flag0) as NumericExpression;
			zOffset = propertyGroup.Find(p => p.Name == "ZOffset", FactoryFlag.Flag0) as NumericExpression;
			destinationObject = propertyGroup.Find(p => p.Name == "DestinationObject", FactoryFlag.Flag0) as ElementPropertyInstance;
			maximumRate = propertyGroup.Find(p => p.Name == "MaximumMovementRate", FactoryFlag.Flag0) as NumericExpression;
			acceleration = propertyGroup.Find(p => p.Name == "Acceleration", FactoryFlag.Flag0) as NumericExpression;
			deceleration = propertyGroup.Find(p => p.Name == "Deceleration", FactoryFlag.Flag0) as NumericExpression;
			endingRate = propertyGroup.Find(p => p.Name == "EndingMovementRate", FactoryFlag.Flag0) as NumericExpression;
			autoOrient = propertyGroup.Find(p => p.Name == "AutoOrientTowardsDestination", FactoryFlag.Flag0) as BoolExpression;
			tokenWaitAction = propertyGroup.Find(p => p.Name == "TokenWaitAction", FactoryFlag.Flag0) as EnumGridProperty;
			base.BindToPropertyInstances();
		}

		/// <summary>The steering behavior ("Travel Type") property.</summary>
		public ModelHelpers.SteeringBehaviorPropertyInstance GetTravelTypeProperty()
		{
			return steeringBehavior;
		}

		public EnumGridProperty GetDestinationTypeProperty()
		{
			return destinationType;
		}

		/// <summary>The object or node the entity travels to.</summary>
		public ElementPropertyInstance GetNodeNameProperty()
		{
			return destinationObject;
		}

		/// <summary>The maximum movement rate (the entity's desired speed by default).</summary>
		public NumericExpression GetDesiredSpeedProperty()
		{
			return maximumRate;
		}

		public override void Execute(TokenRunSpace2 token)
		{
			// A null entity sends the token straight out of the primary exit and reports no error
			// from this step.
			Textures.PopulationAgent entity = ElementResolver.ResolveElementFromPropertyValue<Textures.PopulationAgent>(token, entityType, entityObject, false, false);
			if (entity == null)
			{
				PrimaryExit.Execute(token, false);
				return;
			}
			// Travel moves entities only in free space. An entity on a node, link or object is
			// reported and the token leaves without moving it.
			if (entity.CurrentLocationType != Dorvetec.EntityLocationType.FreeSpace)
			{
				ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorTravelStepEntityNotLocatedInFreeSpace(), entity.HierarchicalName, entity.CurrentLocationDescriptionString));
				PrimaryExit.Execute(token, false);
				return;
			}

			double rate = maximumRate.EvaluateAsReal(token, token.ParentRunSpace);
			// NaN needs its own test, since NaN <= 0 is false. The rate must be strictly positive
			// because the travel time divides by it.
			if (double.IsNaN(rate) || rate <= 0d)
			{
				ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorTravelStepInvalidMaximumMovementRateValue(), rate, entity.HierarchicalName));
				PrimaryExit.Execute(token, false);
				return;
			}
			double accelerationValue = acceleration.EvaluateAsReal(token, token.ParentRunSpace);
			// Zero would divide by zero in the acceleration time. Infinity passes and means no
			// acceleration time.
			if (double.IsNaN(accelerationValue) || accelerationValue <= 0d)
			{
				ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorTravelStepInvalidAccelerationValue(), accelerationValue, entity.HierarchicalName));
				PrimaryExit.Execute(token, false);
				return;
			}
			double decelerationValue = deceleration.EvaluateAsReal(token, token.ParentRunSpace);
			if (double.IsNaN(decelerationValue) || decelerationValue <= 0d)
			{
				ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorTravelStepInvalidDecelerationValue(), decelerationValue, entity.HierarchicalName));
				PrimaryExit.Execute(token, false);
				return;
			}
			double endRate = endingRate.EvaluateAsReal(token, token.ParentRunSpace);
			// Unlike the other rates, zero is allowed here: the entity may stop on arrival.
			if (double.IsNaN(endRate) || endRate < 0d)
			{
				ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorTravelStepInvalidEndingMovementRateValue(), endRate, entity.HierarchicalName));
				PrimaryExit.Execute(token, false);
				return;
			}

			Schedules.LocationData from = entity.Location;
			Schedules.LocationData destination;
			// Location is the default branch, so any value not listed falls back to absolute
			// coordinates.
			switch ((TravelDestinationType)destinationType.GetEnumValue(token, token.ParentRunSpace))
			{
				case TravelDestinationType.Offset:
					// Offsets are added to the entity's position at the moment the step runs, not
					// at arrival.
					destination = new Schedules.LocationData(
						from.X + xOffset.EvaluateAsReal(token, token.ParentRunSpace),
						from.Y + yOffset.EvaluateAsReal(token, token.ParentRunSpace),
						from.Z + zOffset.EvaluateAsReal(token, token.ParentRunSpace));
					break;
				case TravelDestinationType.Facility:
				case TravelDestinationType.SpecificNode:
					// An unresolved destination object sends the token out without travel.
					ObjectRunSpace target = ElementResolver.ResolveSpecificElement<ObjectRunSpace>(token, destinationObject, false, false);
					if (target == null)
					{
						PrimaryExit.Execute(token, false);
						return;
					}
					// Facilities are compared by reference. The entity and the target must share
					// the same facility run space.
					if (!ReferenceEquals(target.CurrentFacilityRunSpace, entity.CurrentFacilityRunSpace))
					{
						ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorTravelStepDestinationObjectNotLocatedInSameFacilityAsEntity(), target.HierarchicalName, entity.HierarchicalName));
						PrimaryExit.Execute(token, false);
						return;
					}
					// The target's location is read once here. A target that moves during the
					// travel does not change the destination.
					destination = target.Location;
					break;
				default:
					destination = new Schedules.LocationData(
						xLocation.EvaluateAsReal(token, token.ParentRunSpace),
						yLocation.EvaluateAsReal(token, token.ParentRunSpace),
						zLocation.EvaluateAsReal(token, token.ParentRunSpace));
					break;
			}

			double distance;
			// distance comes back through the out parameter. It is the straight-line length that
			// the travel time is built from.
			Expressions2.Direction3D direction = (destination - from).Normalize(out distance);
			App.Collections.StateRunSpace movement = entity.ShouldReportStatistics();
			if (token.TraceFlag)
			{
				token.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.TraceTravelStepStartingTravel(), entity.HierarchicalName, destination.X, destination.Y, destination.Z));
			}

			// The travel time covers the straight line at the maximum rate, lengthened by the time
			// lost while accelerating from and decelerating to the ending rate (finite values only).
			double travelTime = distance / rate;
			// Example: distance 10, rate 2 gives 5. Acceleration 1 adds 2/(2*1) = 1. Deceleration
			// 1 with ending rate 0 adds (2-0)^2/(2*1*2) = 1. Total 7.
			if (!double.IsInfinity(accelerationValue))
			{
				// This term assumes the entity starts from rest: (rate - 0)^2 / (2 * a * rate)
				// reduces to rate / (2a).
				travelTime += rate / (2d * accelerationValue);
			}
			if (!double.IsInfinity(decelerationValue))
			{
				travelTime += (rate - endRate) * (rate - endRate) / (2d * decelerationValue * rate);
			}

			// With zero distance the movement is not configured and the arrival event fires at the
			// current time.
			if (distance > 0d)
			{
				movement.Configure(direction, autoOrient.ResolveBooleanValue(token, token.ParentRunSpace), rate, decelerationValue, accelerationValue, direction);
			}

			// The event comes from the run's event pool, not from new.
			CalendarEvent arrival = ((ElementRunSpace)token).GetRunContext().GetEventPool().Rent();
			// The priority is the absolute event time: the current time plus the travel time.
			arrival.SetPriority(token.GetModelContext().CurrentHours() + (distance > 0d ? travelTime : 0d));
			// TokenWaits tells OnArrived whether a token is parked on this event and must be sent
			// on.
			arrival.SetPayload(new TravelRecord(token, entity, destination, endRate,
				(RepairTokenWaitAction)tokenWaitAction.GetEnumValue(token, token.ParentRunSpace) == RepairTokenWaitAction.WaitUntilCompleted));
			arrival.SetCallback(new TableRowHandler(OnArrived));
			token.GetModelContext().Schedule(arrival);

			// Without waiting, the token leaves now while the entity still travels. The arrival
			// event still places the entity and sets its ending rate.
			if ((RepairTokenWaitAction)tokenWaitAction.GetEnumValue(token, token.ParentRunSpace) == RepairTokenWaitAction.WaitUntilCompleted)
			{
				// The token waits with the entity; its pending event goes with it if it is removed.
				token.AddEvent(arrival);
				return;
			}
			PrimaryExit.Execute(token, false);
		}

		/// <summary>
		/// The entity has reached its destination: it is placed there, takes the ending movement
		/// rate, and a waiting token leaves through the exit.
		/// </summary>
		private void OnArrived(CalendarEvent calendarEvent)
		{
			// A payload that is not a TravelRecord is ignored.
			TravelRecord record = calendarEvent.Payload() as TravelRecord;
			if (record == null)
			{
				return;
			}
			App.Collections.StateRunSpace movement = record.Entity.ShouldReportStatistics();
			// The entity is set exactly on the destination, so it ends there whatever the movement
			// did on the way.
			movement.SetBoundary(record.Destination);
			if (record.Token.TraceFlag)
			{
				record.Token.traceMethod(record.Token, ScopeKind.Scope0, string.Format(ResourceStrings.TraceTravelStepSettingEndingMovementRate(), record.Entity.HierarchicalName, record.EndingRate));
			}
			movement.SetSpeed(record.EndingRate);
			if (record.Token.TraceFlag)
			{
				record.Token.traceMethod(record.Token, ScopeKind.Scope0, string.Format(ResourceStrings.TraceTravelStepFinishedTravel(), record.Entity.HierarchicalName));
			}
			if (record.TokenWaits)
			{
				// This undoes the AddEvent from Execute before the token is sent on.
				record.Token.RemoveEvent(calendarEvent);
				// A blocked token is handed back to its owner instead of going through the exit.
				if (record.Token.IsBlocked())
				{
					record.Token.GetOwner().ReleaseToken(record.Token);
					return;
				}
				PrimaryExit.Execute(record.Token, true);
			}
		}

		/// <summary>What the arrival event needs: the token, the entity, where it goes and how it ends.</summary>
		private sealed class TravelRecord
		{
			/// <summary>
			/// Every value is fixed when travel starts. Property changes during travel do not reach
			/// the arrival.
			/// </summary>
			public readonly TokenRunSpace2 Token;
			public readonly Textures.PopulationAgent Entity;
			public readonly Schedules.LocationData Destination;
			public readonly double EndingRate;
			public readonly bool TokenWaits;

			public TravelRecord(TokenRunSpace2 token, Textures.PopulationAgent entity, Schedules.LocationData destination, double endingRate, bool tokenWaits)
			{
				Token = token;
				Entity = entity;
				Destination = destination;
				EndingRate = endingRate;
				TokenWaits = tokenWaits;
			}
		}
	}
}
