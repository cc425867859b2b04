/*
 * Defines a travel steering element that moves an entity in a straight line toward a single point,
 * and it works in two phases. DefineSchema registers the editable properties: a destination type,
 * the fields for each destination type, movement rates, acceleration, deceleration and an
 * auto-orient flag. It also ties each destination field to the destination-type value under which
 * that field is shown. CreateTravelSteeringBehavior later reads those same properties back by
 * their string names, turns the chosen destination type into an X, Y, Z point, checks the numeric
 * inputs and reports bad ones, then builds the behavior. The property name strings in the two
 * methods are their only link, so renaming one side alone breaks the lookup.
 */
using System;
using System.Globalization;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Localization;
using Schedules;

namespace AddInLoading
{
    /// <summary>
    /// Implements the definition half of a travel steering element: it describes the schema and
    /// builds a fresh behavior object for each travel request, holding no state of its own between
    /// calls.
    /// </summary>
    class DirectToDestinationDefinition : ITravelSteeringBehaviorDefinition
    {
        /// <summary>
        /// Display name of the element, returned as a fixed string on every call.
        /// </summary>
        public string Name { get { return "Direct To Destination"; } }
        // The description of this element shown when users select this element
        public string Description { get { return "Steers an entity to do a direct (straight-line) movement to a specified location."; } }
        // This is the unique ID that Dorvetec uses to identify this element.  
        // Changing the ID is equivalent to deleting this element from the repo and adding another.
        public Guid UniqueID { get { return new Guid("2B2AC6D5-73DE-4AC8-BFC8-8B0EA2FDBE1E"); } }
        /// <summary>
        /// Registers every property in the order shown; the names passed here ("DestinationType",
        /// "XLocation", "MaximumMovementRate" and so on) are the exact keys
        /// CreateTravelSteeringBehavior passes to GetProperty.
        /// </summary>
        public void DefineSchema(IPropertyDefinitions propertyDefinitions)
        {
            // Define the destination type and the Destination object property (only shown for the object destination type).
            IEnumPropertyDefinition desType = propertyDefinitions.AddEnumProperty("DestinationType", typeof(TravelDestinationType));
            // DestinationType is the switch property that the other destination fields point to
            // through SwitchPropertyName, so it must be defined before them to supply
            // desType.Name.
            desType.DisplayName = ResourceStrings.TravelDestinationTypeDisplayName();
            desType.Description = ResourceStrings.TravelDestinationTypeDescription();
            desType.CategoryName = ResourceStrings.CategoryName_TravelLogic;
            // Facility is the default, so a new instance starts with only the DestinationObject
            // field visible among the destination fields.
            desType.SetDefaultString(propertyDefinitions, TravelDestinationType.Facility.ToString());

            // Holds the object whose location becomes the destination when the type is Facility.
            IPropertyDefinition destination      = propertyDefinitions.AddObjectInstanceReferenceProperty("DestinationObject");
            destination.DisplayName      = destination.DisplayName      = ResourceStrings.TravelDestinationObjectDisplayName();
            destination.Description      = destination.Description      = ResourceStrings.TravelDestinationObjectDescription();
            destination.CategoryName     = destination.CategoryName     = ResourceStrings.CategoryName_TravelLogic;
            destination.SetDefaultString(propertyDefinitions, string.Empty);
            // Not marked required, so an empty reference is allowed at edit time; at run time an
            // empty reference makes CreateTravelSteeringBehavior return null.
            destination.Required         = false;
            destination.SwitchPropertyName = desType.Name;
            // Switch values are the enum's integer written with the invariant culture, which
            // matches how the run-time code reads DestinationType as a number and casts it back
            // through int.
            destination.SwitchValues = ((int)TravelDestinationType.Facility).ToString(CultureInfo.InvariantCulture);

            // Define the optional X,Y,Z Location properties
            IExpressionPropertyDefinition xLoc   = propertyDefinitions.AddExpressionProperty("XLocation", "0.0") as IExpressionPropertyDefinition;
            // XLocation, YLocation and ZLocation are expressions defaulting to 0.0 and are shown
            // only when the destination type is Location; they are read as absolute coordinates.
            xLoc.DisplayName                   = xLoc.DisplayName = ResourceStrings.TravelXLocationDisplayName();
            xLoc.Description                   = xLoc.Description = ResourceStrings.TravelXLocationDescription();
            xLoc.CategoryName                  = xLoc.CategoryName = ResourceStrings.CategoryName_TravelLogic;
            // Length unit type lets users enter values in their chosen length units, while the
            // run-time code receives them through GetDoubleValue.
            xLoc.UnitType                      = DorvetecUnitType.Length;
            xLoc.SwitchPropertyName            = desType.Name;
            xLoc.SwitchValues = ((int)TravelDestinationType.Location).ToString(CultureInfo.InvariantCulture);

            // Same pattern as XLocation, for the Y coordinate.
            IExpressionPropertyDefinition yLoc = propertyDefinitions.AddExpressionProperty("YLocation", "0.0") as IExpressionPropertyDefinition;
            yLoc.DisplayName                   = yLoc.DisplayName = ResourceStrings.TravelYLocationDisplayName();
            yLoc.Description                   = yLoc.Description = ResourceStrings.TravelYLocationDescription();
            yLoc.CategoryName                  = yLoc.CategoryName = ResourceStrings.CategoryName_TravelLogic;
            yLoc.UnitType                      = DorvetecUnitType.Length;
            yLoc.SwitchPropertyName            = desType.Name;
            yLoc.SwitchValues = ((int)TravelDestinationType.Location).ToString(CultureInfo.InvariantCulture);

            // Same pattern as XLocation, for the Z coordinate.
            IExpressionPropertyDefinition zLoc = propertyDefinitions.AddExpressionProperty("ZLocation", "0.0") as IExpressionPropertyDefinition;
            zLoc.DisplayName                   = zLoc.DisplayName = ResourceStrings.TravelZLocationDisplayName();
            zLoc.Description                   = zLoc.Description = ResourceStrings.TravelZLocationDescription();
            zLoc.CategoryName                  = zLoc.CategoryName = ResourceStrings.CategoryName_TravelLogic;
            zLoc.UnitType                      = DorvetecUnitType.Length;
            zLoc.SwitchPropertyName            = desType.Name;
            zLoc.SwitchValues = ((int)TravelDestinationType.Location).ToString(CultureInfo.InvariantCulture);

            // Offsets
            IExpressionPropertyDefinition xOffset = propertyDefinitions.AddExpressionProperty("XOffset", "0.0") as IExpressionPropertyDefinition;
            // The three offset properties are shown only for the Offset destination type and are
            // added to the entity's current location at run time rather than used as absolute
            // positions.
            xOffset.DisplayName                   = xOffset.DisplayName = ResourceStrings.TravelXOffsetDisplayName();
            xOffset.Description                   = xOffset.Description = ResourceStrings.TravelXOffsetDescription();
            xOffset.CategoryName                  = xOffset.CategoryName = ResourceStrings.CategoryName_TravelLogic;
            xOffset.UnitType                      = DorvetecUnitType.Length;
            xOffset.SwitchPropertyName            = desType.Name;
            xOffset.SwitchValues = ((int)TravelDestinationType.Offset).ToString(CultureInfo.InvariantCulture);

            // Same pattern as XOffset, for the Y axis.
            IExpressionPropertyDefinition yOffset = propertyDefinitions.AddExpressionProperty("YOffset", "0.0") as IExpressionPropertyDefinition;
            yOffset.DisplayName                   = yOffset.DisplayName = ResourceStrings.TravelYOffsetDisplayName();
            yOffset.Description                   = yOffset.Description = ResourceStrings.TravelYOffsetDescription();
            yOffset.CategoryName                  = yOffset.CategoryName = ResourceStrings.CategoryName_TravelLogic;
            yOffset.UnitType                      = DorvetecUnitType.Length;
            yOffset.SwitchPropertyName            = desType.Name;
            yOffset.SwitchValues = ((int)TravelDestinationType.Offset).ToString(CultureInfo.InvariantCulture);

            // Same pattern as XOffset, for the Z axis.
            IExpressionPropertyDefinition zOffset = propertyDefinitions.AddExpressionProperty("ZOffset", "0.0") as IExpressionPropertyDefinition;
            zOffset.DisplayName                   = zOffset.DisplayName = ResourceStrings.TravelZOffsetDisplayName();
            zOffset.Description                   = zOffset.Description = ResourceStrings.TravelZOffsetDescription();
            zOffset.CategoryName                  = zOffset.CategoryName = ResourceStrings.CategoryName_TravelLogic;
            zOffset.UnitType                      = DorvetecUnitType.Length;
            zOffset.SwitchPropertyName            = desType.Name;
            zOffset.SwitchValues = ((int)TravelDestinationType.Offset).ToString(CultureInfo.InvariantCulture);

            // Maximum movement rate defaults to 1.0; a value of zero or NaN is reported as an
            // error when the behavior is created.
            IExpressionPropertyDefinition rate        = propertyDefinitions.AddExpressionProperty("MaximumMovementRate", "1.0") as IExpressionPropertyDefinition;
            rate.DisplayName                        = rate.DisplayName = ResourceStrings.TravelMaximumMovementRateDisplayName();
            rate.Description                        = rate.Description = ResourceStrings.TravelMaximumMovementRateDescription();
            rate.CategoryName                       = rate.CategoryName = ResourceStrings.CategoryName_TravelLogic;
            // The default unit of this travel-rate property is then set to meters per second,
            // which fixes how the 1.0 default is interpreted.
            rate.UnitType                           = DorvetecUnitType.TravelRate;

            (rate.GetDefaultUnit(propertyDefinitions) as ITravelRateUnit).TravelRate = TravelRateUnit.MetersPerSecond;

            // Ending movement rate defaults to 0.0, which passes the run-time check because only
            // infinite or NaN values are reported for this property.
            IExpressionPropertyDefinition endingRate  = propertyDefinitions.AddExpressionProperty("EndingMovementRate", "0.0") as IExpressionPropertyDefinition;
            endingRate.DisplayName                  = endingRate.DisplayName = ResourceStrings.TravelEndingMovementRateDisplayName();
            endingRate.Description                  = endingRate.Description = ResourceStrings.TravelEndingMovementRateDescription();
            endingRate.CategoryName                 = endingRate.CategoryName = ResourceStrings.CategoryName_TravelLogic;
            endingRate.UnitType                     = DorvetecUnitType.TravelRate;

            (endingRate.GetDefaultUnit(propertyDefinitions) as ITravelRateUnit).TravelRate = TravelRateUnit.MetersPerSecond;

            // Acceleration defaults to 0.0; the run-time check reports only negative values, so
            // zero is accepted.
            IExpressionPropertyDefinition acceleration    = propertyDefinitions.AddExpressionProperty("Acceleration", "0.0") as IExpressionPropertyDefinition;
            acceleration.DisplayName                    = acceleration.DisplayName = ResourceStrings.TravelAccelerationDisplayName();
            acceleration.Description                    = acceleration.Description = ResourceStrings.TravelAccelerationDescription();
            acceleration.CategoryName                   = acceleration.CategoryName = ResourceStrings.CategoryName_TravelLogic;
            // Its default unit is built from meters and seconds, set on the unit object returned
            // by GetDefaultUnit for this definition.
            acceleration.UnitType                       = DorvetecUnitType.TravelAcceleration;
            (acceleration.GetDefaultUnit(propertyDefinitions) as ITravelAccelerationUnit).Length                  =     LengthUnit.Meters;
            (acceleration.GetDefaultUnit(propertyDefinitions) as ITravelAccelerationUnit).Time                    =     TimeUnit.Seconds;

            // Deceleration mirrors Acceleration: default 0.0, meters and seconds as the default
            // unit, and only negative values reported at run time.
            IExpressionPropertyDefinition deceleration = propertyDefinitions.AddExpressionProperty("Deceleration", "0.0") as IExpressionPropertyDefinition;
            deceleration.DisplayName                 = deceleration.DisplayName = ResourceStrings.TravelDecelerationDisplayName();
            deceleration.Description                 = deceleration.Description = ResourceStrings.TravelDecelerationDescription();
            deceleration.CategoryName                = deceleration.CategoryName = ResourceStrings.CategoryName_TravelLogic;
            deceleration.UnitType                    = DorvetecUnitType.TravelAcceleration;
            (deceleration.GetDefaultUnit(propertyDefinitions) as ITravelAccelerationUnit).Length                 =     LengthUnit.Meters;
            (deceleration.GetDefaultUnit(propertyDefinitions) as ITravelAccelerationUnit).Time                   =     TimeUnit.Seconds;

            // A BooleanType enum with default True; at run time its numeric value is compared
            // against zero rather than against the enum members.
            IPropertyDefinition autoOrient = propertyDefinitions.AddEnumProperty("AutoOrientTowardsDestination", typeof(BooleanType));
            autoOrient.DisplayName         = ResourceStrings.TravelAutoOrientTowardsDestinationDisplayName();
            autoOrient.Description         = ResourceStrings.TravelAutoOrientTowardsDestinationDescription();
            autoOrient.CategoryName        = ResourceStrings.CategoryName_TravelLogic;
            autoOrient.SetDefaultString(propertyDefinitions, BooleanType.True.ToString());
        }

        /// Creates an ITravelSteeringBehavior structure that will be used to determine 
        /// the speed and orientation of an entity during travel.
        public ITravelSteeringBehavior CreateTravelSteeringBehavior(IPropertyReaders properties, ITravelSteeringBehaviorCreationContext context)
        {

            // The destination starts at the origin, so a DestinationType value outside the three
            // handled cases leaves the point at (0, 0, 0).
            double X = 0.0;
            double Y = 0.0;
            double Z = 0.0;
            // Enum properties come back as doubles; the value is truncated to int and then cast to
            // TravelDestinationType.
            TravelDestinationType destType = (TravelDestinationType)(int)properties.GetProperty("DestinationType").GetDoubleValue(context);
            // determine travel destination point.
            switch (destType)
            {
                // Facility destination: the point is the current location of the referenced
                // object.
                case TravelDestinationType.Facility:
                    // special methods work with dynamic reference
                    IPropertyReader propertyReader = properties.GetProperty("DestinationObject");
                    // The generic reader is cast to the intelligent-object reference reader to
                    // resolve the object for this context.
                    IIntelligentObjectRuntimeData referencedObject = (propertyReader as IIntelligentObjectReferencePropertyReader).GetIntelligentObjectReference(context);
                    // With no referenced object there is no point to travel to.
                    if (referencedObject != null)
                    {
                        // In that situation, we want to ensure that the referenced object is within the current facility.
                        if (context.EntityData.CurrentFacility != referencedObject.CurrentFacility)
                        {
                            context.ExecutionInformation.ReportError(propertyReader,
                                string.Format(ResourceStrings.ErrorTravelStepDestinationObjectNotLocatedInSameFacilityAsEntity(), context.EntityData.HierarchicalDisplayName, referencedObject.HierarchicalDisplayName));
                        }
                        // The object's location is read once, when the behavior is created, so the
                        // destination does not move if the object moves later.
                        X = referencedObject.Location.X;
                        Y = referencedObject.Location.Y;
                        Z = referencedObject.Location.Z;
                    }
                    else
                    {
                        // Returning null means no steering behavior is created for this travel
                        // request.
                        return null; // Required property will cause an error.
                    }
                    break;
                // Location destination: the three expressions are taken as absolute coordinates.
                case TravelDestinationType.Location:
                    X = properties.GetProperty("XLocation").GetDoubleValue(context);
                    Y = properties.GetProperty("YLocation").GetDoubleValue(context);
                    Z = properties.GetProperty("ZLocation").GetDoubleValue(context);
                    break;
                // Offset destination: the point is relative to where the entity is now, for
                // example an entity at (2, 0, 5) with offsets (1, 0, -3) travels to (3, 0, 2).
                case TravelDestinationType.Offset:
                    X = context.EntityData.Location.X + properties.GetProperty("XOffset").GetDoubleValue(context);
                    Y = context.EntityData.Location.Y + properties.GetProperty("YOffset").GetDoubleValue(context);
                    Z = context.EntityData.Location.Z + properties.GetProperty("ZOffset").GetDoubleValue(context);
                    break;
            }

            // Each numeric property below is read, checked, and reported through ReportError with
            // the offending value converted to display units, so the message shows it in the
            // user's units.
            IPropertyReader maxMovementRateProperty = properties.GetProperty("MaximumMovementRate");
            double maxMovementRate = maxMovementRateProperty.GetDoubleValue(context);
            // Only zero and NaN are tested here, so a negative or infinite maximum rate passes
            // this check.
            if (maxMovementRate == 0 || double.IsNaN(maxMovementRate))
            {
                context.ExecutionInformation.ReportError(maxMovementRateProperty,
                    string.Format(ResourceStrings.ErrorTravelStepInvalidMaximumMovementRateValue(), context.EntityData.HierarchicalDisplayName,
                    context.ExecutionInformation.ConvertToDisplayUnits(maxMovementRate, DorvetecUnitType.TravelRate).ToString(),
                    context.ExecutionInformation.GetDisplayUnitLabel(DorvetecUnitType.TravelRate)));
            }

            IPropertyReader endingMovementRateProperty = properties.GetProperty("EndingMovementRate");
            double endingMovementRate = endingMovementRateProperty.GetDoubleValue(context);
            // Zero is a valid ending rate here; only infinite or NaN values are reported.
            if (double.IsInfinity(endingMovementRate) || double.IsNaN(endingMovementRate))
            {
                context.ExecutionInformation.ReportError(endingMovementRateProperty,
                    string.Format(ResourceStrings.ErrorTravelStepInvalidEndingMovementRateValue(), context.EntityData.HierarchicalDisplayName,
                    context.ExecutionInformation.ConvertToDisplayUnits(endingMovementRate, DorvetecUnitType.TravelRate).ToString(),
                    context.ExecutionInformation.GetDisplayUnitLabel(DorvetecUnitType.TravelRate)));
            }

            IPropertyReader accelerationProperty = properties.GetProperty("Acceleration");
            double acceleration = accelerationProperty.GetDoubleValue(context);
            // Only values below zero are reported; zero and positive values pass.
            if (acceleration < 0)
            {
                context.ExecutionInformation.ReportError(accelerationProperty,
                    string.Format(ResourceStrings.ErrorTravelStepInvalidAccelerationValue(), context.EntityData.HierarchicalDisplayName,
                    context.ExecutionInformation.ConvertToDisplayUnits(acceleration, DorvetecUnitType.TravelAcceleration).ToString(),
                    context.ExecutionInformation.GetDisplayUnitLabel(DorvetecUnitType.TravelAcceleration)));
            }

            IPropertyReader decelerationProperty = properties.GetProperty("Deceleration");
            double deceleration = decelerationProperty.GetDoubleValue(context);
            // Same rule as acceleration: only values below zero are reported.
            if (deceleration < 0)
            {
                context.ExecutionInformation.ReportError(decelerationProperty,
                    string.Format(ResourceStrings.ErrorTravelStepInvalidDecelerationValue(), context.EntityData.HierarchicalDisplayName,
                    context.ExecutionInformation.ConvertToDisplayUnits(deceleration, DorvetecUnitType.TravelAcceleration).ToString(),
                    context.ExecutionInformation.GetDisplayUnitLabel(DorvetecUnitType.TravelAcceleration)));
            }

            // Any value greater than zero counts as true.
            bool autoOrient = properties.GetProperty("AutoOrientTowardsDestination").GetDoubleValue(context) > 0;

            // The trace message converts the destination coordinates to display units, because the
            // values read above are handled internally in base units.
            string dbg = string.Format(
                    ResourceStrings.TraceTravelStepStartingTravel(),
                    context.EntityData.HierarchicalDisplayName,
                    context.ExecutionInformation.ConvertToDisplayUnits(X, DorvetecUnitType.Length), context.ExecutionInformation.ConvertToDisplayUnits(Y, DorvetecUnitType.Length), context.ExecutionInformation.ConvertToDisplayUnits(Z, DorvetecUnitType.Length),
                    context.ExecutionInformation.GetDisplayUnitLabel(DorvetecUnitType.Length));
            // Tracing happens after all checks, so it is reached even when one of the errors above
            // has been reported in this method.
            context.ExecutionInformation.TraceInformation(dbg);

            // The entity's current velocity is passed as the starting velocity, so the behavior
            // continues from the entity's present motion rather than starting from rest.
            return new DirectTravelSteeringBehavior(
                new LocationData(X, Y, Z),
                maxMovementRate,
                endingMovementRate,
                acceleration,
                deceleration,
                context.EntityData.Velocity,
                autoOrient);
        }
    }
}
