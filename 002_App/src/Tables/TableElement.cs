/*
 * Resolves a property's text to a named schedule and keeps the result in the schedule field, which
 * GetObjectValue and StringValue expose. That field changes only in CompileValue: the text setters
 * write RawValue alone, so the resolved schedule trails any edit until the next compile. A compile
 * accepts blanks and references to other schedule properties without setting a schedule. Otherwise
 * it looks the name up among the owning model's work schedules and table schedules, and a table
 * schedule wins over a work schedule.
 */
using System;
using System.Linq;
using Dorvetec;
using Bindings;
using Calendars;
using ComponentExtensions;
using Experimentation;
using LogExpressions;
using PropertyGrid;
using PropertyGrid2;
using Properties2;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;

namespace Tables
{
    /// <summary>
    /// Property whose value refers to a work schedule or a table schedule by name
    /// </summary>
    internal partial class TableElement : PropertyInstance, IGridItemPropertySource
    {// class

        //Schedule that the property value resolved to
        private CalendarDefinition schedule;

        /// <summary>
        /// Constructor
        /// </summary>
        public TableElement(SchedulePropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }//constructor

        /// <summary>
        /// Property override.
        /// </summary>
        public override object GetObjectValue { get { return schedule; } }

        public CalendarDefinition FindEntry(ExecutionContext context, ObjectRunSpace runSpace)
        {
            // A null resolution, or a value that is not a CalendarDefinition, both give null.
            return this.ResolveReference(runSpace)?.GetObjectValue as CalendarDefinition;
        }

        public CalendarDefinition FindEntryInScope(ExecutionContext context, ObjectRunSpace runSpace, ElementRunSpace scope, int index)
        {
            return base.ResolveObjectValue(context, runSpace, index) as CalendarDefinition;
        }

        public override void UpdateForNewPropertyDefinition()
        {
            // Resets the text to the definition's NullString; the schedule field keeps its value
            // until the next CompileValue.
            RawValue = GetDefinition().NullString;
        }

        /// <summary>
        /// Property override. 
        /// </summary>
        public override bool ShouldRecompileWhenGivenNewDefinition { get { return true; } }

        /// <summary>
        /// Resolves the property value to a schedule
        /// </summary>
        /// <returns>The error message, or null when the value is valid</returns>
        public override string CompileValue()
        {
            NameMatchState nameMatch = new NameMatchState();
            // The error and cached schedule are cleared before any early return, so a failed or
            // blank compile never leaves an older schedule in place.
            ClearError();

            schedule = null;

            nameMatch.targetName = this.TrimEnumQualifier(StoredText);
            if (this.IsBlank())
            {
                // A blank value is an error only when the definition requires a value; otherwise
                // it compiles with no schedule.
                return GetDefinition().RequiredValue ? global::Localization.ResourceStrings.ErrorPropertyValueIsRequired() : null;
            }

            // Text naming another schedule property compiles without error, and the schedule field
            // stays null.
            if (this.IsPropertyReference<SchedulePropertyDefinition>(nameMatch.targetName, LookupScope.DPG))
            {
                return null;
            }

            ScheduleType scheduleType = ((SchedulePropertyDefinition)(object)GetDefinition()).TypeOfSchedule;

            var collections = GetOwningModel();
            if (collections != null)
            {
                SearchState search = new SearchState();
                search.matcher = nameMatch;
                // Names are compared with IsSameIgnoreCaseAlt. The work schedule match is kept,
                // but a table schedule match found below replaces it. For example, if both kinds
                // have a schedule called Shift, the table schedule is chosen.
                search.workSchedule = CollectionHelper.Wrap<WorkSchedule>(collections.getExperimentSetup().GetSchedules()).FirstOrDefault(search.matcher.MatchesName);
                CalendarDefinition foundSchedule = CollectionHelper.Wrap<TableSchedule>(collections.getExperimentSetup().GetExceptions()).FirstOrDefault(search.MatchesTableSchedule);
                if (foundSchedule == null)
                {
                    foundSchedule = search.workSchedule;
                }

                // Success needs a match and a definition whose TypeOfSchedule is the enum's
                // default value. Any other type reports an invalid reference even when the name
                // exists.
                if (scheduleType == default(ScheduleType) && foundSchedule != null)
                {
                    schedule = foundSchedule;
                    return null;
                }

                return global::Localization.ResourceStrings.CompileErrorInvalidScheduleReference;
            }

            // Reached only when there is no owning model to search.
            return global::Localization.ResourceStrings.CompileErrorInvalidScheduleName;
        }

        /// <summary>
        /// Builds the grid item for the property
        /// </summary>
        /// <returns>The Grid Cell Value</returns>
        public override TreeItem GetGridItemProperties(ContextFlags r)
        {
            return new TreeItem(
                this.GetDefinition().Name,
                this.GetDefinition().GetCategory(r),
                this.RawValue,
                this.GetDisplayValue(r),
                PropertyGridFeel.editlist,
                this.GetDefinition().GetDisplayName(r), 
                this.GetDefinition().GetDescription(r, false), 
                new ReferenceProperty<string>(
                this,
                () =>this.Value(),
                element => this.Value(element),
                null,
                () =>this.GetCandidatePropertyReferences()));
        }//method

        /// <summary>
        /// Property override for String
        /// </summary>
        public override string StringValue
        {
            get 
            {
                // Shows the name of the schedule found by the last compile; if there is none, it
                // shows the raw text.
                if (schedule != null)
                {
                    return schedule.GetName();
                }
                return this.RawValue;
            }//get

            set 
            {
                this.RawValue = value;
            }//set
        }//property

        public override void UpdateForParentObjectWorkScheduleChange(CalendarDefinition scheduledParentObject, ChangeScope s)
        {
            // When the changed schedule is the one this property resolved to and the scope is the
            // default, only the error text is cleared. Every other case goes to the base handling.
            if (scheduledParentObject == this.schedule && s == default(ChangeScope))
            {
                this.SetErrorText(null);
                return;
            }
            base.UpdateForParentObjectWorkScheduleChange(scheduledParentObject, s);
        }

        private string Value()
        {
            return this.RawValue;
        }
        private void Value(string value)
        {
            this.RawValue = value;
        }

        /// <summary>
        /// Holds the target name for the FirstOrDefault predicates; SearchState reuses this
        /// instance, so both searches compare against one name.
        /// </summary>
        private sealed class NameMatchState
        {
            public string targetName;

            internal bool MatchesName(WorkSchedule candidate)
            {
                return StringExtensions.IsSameIgnoreCaseAlt(targetName, candidate.Name);
            }
        }

        private sealed partial class SearchState
        {
            public NameMatchState matcher;

            /// <summary>
            /// The work schedule with the name, if any; used when no table schedule has it.
            /// </summary>
            public WorkSchedule workSchedule;

            internal bool MatchesTableSchedule(TableSchedule candidate)
            {
                return StringExtensions.IsSameIgnoreCaseAlt(matcher.targetName, candidate.Name);
            }
        }
    }//class
}//namespace
