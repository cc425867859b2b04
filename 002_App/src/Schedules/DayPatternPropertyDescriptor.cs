/*
 * Exposes one slot of a WorkSchedule's DayPatterns list, chosen by a fixed index, as an editable
 * string property in a grid. GetValue and SetValue do nothing when the component is not a
 * WorkSchedule, the index is at or past the end of the list, or the slot is null. SetValue writes
 * the name and then asks the schedule to refresh that slot. Resetting and serialization are turned
 * off. MutableDisplayNameAttribute lets the shown label change after the descriptor is built.
 */
using System;
using System.ComponentModel;

using AllocationModel;

namespace Schedules
{
    class DayPatternPropertyDescriptor : PropertyDescriptor
    {
        private readonly int dayPatternIndex;

        /// <summary>
        /// The name serves both as the property name and as the initial display name, and the
        /// editor attribute selects the editor used for day pattern names.
        /// </summary>
        internal DayPatternPropertyDescriptor(string name, int index) : base(name, new Attribute[] { new MutableDisplayNameAttribute(name), new Dorvetec.Containers.SpecialEditorAttribute(FactoryCode.Code0) })
        {
            dayPatternIndex = index;
        }

        #region Overloads
        public override Type ComponentType
        {
            // The object type that this property is bound to
            get { return typeof(Experimentation.WorkSchedule); }
        }

        public override Type PropertyType
        {
            // The type of the data this property holds
            get { return typeof(string); }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }
        #endregion

        #region Methods
        public override object GetValue(object component)
        {
            var so = component as Experimentation.WorkSchedule;

            if (so == null)
            {
                return null;
            }

            // With three patterns, index 3 returns null instead of reading past the list.
            if (dayPatternIndex >= so.DayPatterns.Count)
            {
                return null;
            }

            var data = so.DayPatterns[dayPatternIndex];

            if (data == null)
            {
                return null;
            }

            return data.DayPatternName;
        }

        public override void SetValue(object component, object value)
        {
            var so = component as Experimentation.WorkSchedule;

            if (so == null)
            {
                return;
            }

            if (dayPatternIndex >= so.DayPatterns.Count)
            {
                return;
            }

            if (so.DayPatterns[dayPatternIndex] == null)
            {
                return;
            }

            // A null value stores a null name; any other value is stored as its ToString text.
            var stuff = value?.ToString();

            so.DayPatterns[dayPatternIndex].DayPatternName = stuff;
            // Called after the write so the schedule can update whatever depends on that slot.
            so.RefreshDayPatternAt(dayPatternIndex);
        }

        internal int GetIndex()
        {
            return dayPatternIndex;
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {

        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
        #endregion
    }

    internal class MutableDisplayNameAttribute : DisplayNameAttribute
    {
        public MutableDisplayNameAttribute(string displayName) : base(displayName)
        {
        }

        /// <summary>
        /// Sets the protected DisplayNameValue, which DisplayName then returns.
        /// </summary>
        public void SetDisplayName(string displayName)
        {
            base.DisplayNameValue = displayName;
        }

    }
}
