/*
 * Defines the Failure element type. It adds two optional process references, OnFailedProcess and
 * OnRepairedProcess, and creates FailureElement instances whose run-time state is a
 * FailureRunSpace. Static element functions read that state: each casts its run space to
 * FailureRunSpace and forwards to a getter, so the downtime statistics return NaN while no
 * occurrence has been counted.
 */
using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using GalteZa;
using GalteZa.Extensions;

namespace Storage
{
    class FailureDefinition : Hosting.ElementDefinition
    {
        public FailureDefinition(Constraints.ServiceContainer services) :
            base("Failure", services)
        {
            SetDescription(Localization.ResourceStrings.ElementDescriptionFailure);
            // Both references are optional, default to an empty string, and accept no process
            // input arguments or return values.
            LogExpressions.ElementReferenceProperty onFailedProperty = new LogExpressions.ElementReferenceProperty("OnFailedProcess", typeof(Definitions.ProcessElement))
            {
                DisplayName = Localization.ResourceStrings.FailureOnFailedProcessDisplayName(),
                Description = Localization.ResourceStrings.FailureOnFailedProcessDescription(),
                CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
                allowProcessInputArguments = false,
                allowProcessReturnValues = false
            };
            LogExpressions.ElementReferenceProperty onRepairedProperty = new LogExpressions.ElementReferenceProperty("OnRepairedProcess", typeof(Definitions.ProcessElement))
            {
                DisplayName = Localization.ResourceStrings.FailureOnRepairedProcessDisplayName(),
                Description = Localization.ResourceStrings.FailureOnRepairedProcessDescription(),
                CategoryName = Localization.ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
                allowProcessInputArguments = false,
                allowProcessReturnValues = false
            };
            // The add order matters: FailureElement binds these instances by position,
            // OnFailedProcess first.
            GetRootPropertyGroup().Add(onFailedProperty);
            GetRootPropertyGroup().Add(onRepairedProperty);
        }

        public override Bindings.ObjectInstance CreateInstance(string name)
        {
            // Every instance is created with private scope.
            return new FailureElement(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);
        }

        new public static FailureElement FindDefinition(string name, Constraints.ServiceContainer services)
        {
            // Takes the cached FailureDefinition for these services and creates a new private
            // FailureElement with the given name from it. The new modifier hides the base member
            // of the same name.
            return (FailureElement)Hosting.ElementDefinition.GetCachedDefinition(typeof(FailureDefinition), services).CreateInstance(name);
        }

        public override System.Type ElementType
        {
            get
            {
                return typeof(FailureElement);
            }
        }

        public override System.Type RunSpaceType
        {
            get
            {
                return typeof(FailureRunSpace);
            }
        }

        /// <summary>
        /// Returns the smallest completed or in-progress downtime. None of these functions reads
        /// the context argument except to pass it on.
        /// </summary>
        [ElementFunction("MinimumDowntime", IsStatisticFunction = true, UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double MinimumDowntime(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            return ((FailureRunSpace)runSpace).GetMinDowntime();
        }

        [ElementFunction("MaximumDowntime", IsStatisticFunction = true, UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double MaximumDowntime(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            return ((FailureRunSpace)runSpace).GetMaxDowntime();
        }

        /// <summary>
        /// Divides total downtime, including the in-progress part, by the occurrence count.
        /// </summary>
        [ElementFunction("AverageDowntime", IsStatisticFunction = true, UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double AverageDowntime(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            return ((FailureRunSpace)runSpace).GetAverageDowntime();
        }

        /// <summary>
        /// Counts occurrences since statistics were last reset, including one that is still active.
        /// </summary>
        [ElementFunction("NumberOccurrences", IsStatisticFunction = true)]
        public static double NumberOccurrences(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            return ((FailureRunSpace)runSpace).GetOccurrenceCount();
        }

        /// <summary>
        /// Start time of the latest occurrence; it is NaN after a state reset until the next
        /// failure starts.
        /// </summary>
        [ElementFunction("LastOccurrenceStartTime", UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double LastOccurrenceStartTime(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            return ((FailureRunSpace)runSpace).GetDownStartTime();
        }

        [ElementFunction("Active")]
        public static double Active(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            // Maps the down flag to 1 or 0 so that expressions can use it as a number.
            if (((FailureRunSpace)runSpace).IsDown())
            {
                return 1d;
            }
            return 0d;
        }

        ///<summary>
        ///Deprecated library function that returns LastOccurrenceStartTime Statistic.</summary>
        [DeprecatedElementFunction("LastFailureStartTime")]
        public static double LastFailureStartTime(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            return LastOccurrenceStartTime(runSpace, context);
        }

    }
}
