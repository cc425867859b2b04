using System;
using System.Collections.Generic;
using System.Linq;

namespace LogExpressions
{
    /// <summary>
    /// A AnyDayPattern property definition on a day pattern
    /// </summary>
    [Dorvetec.Containers.PropertyDefinitionName("DayPatternProperty")]
    internal class DayPatternPropertyDefinition : Properties2.PropertyDefinition, GalteZa.IDayPatternReferencePropertyDefinition
    {
        /// <summary>
        /// Creates a new AnyDayPattern reference property definition
        /// </summary>
        /// <param name="name">The name of the definition</param>
        public DayPatternPropertyDefinition(string name)
            : base(name)
        {
            // The list starts at the null entry, meaning no day pattern is selected.
            DefaultString = NullString;
            DataFormat = Dorvetec.DataFormat.List;
        }

        /// <summary>
        /// This method is used to create an instance of the definition
        /// </summary>
        /// <param name="owner">The owner of the instance</param>
        /// <returns>The property instance</returns>
        public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow owner)
        {
            return new ListItemProperty(this, owner);
        }

        /// <summary>
        /// Gets the name of the grid object
        /// </summary>
        /// <returns>The grid object name</returns>
        public override string GetGridObjectClassName()
        {
            return Localization.ResourceStrings.DayPatternPropertyClassName();
        }

        /// <summary>
        /// Gets the grid object description as shown in the grid view
        /// </summary>
        /// <returns>The grid object description</returns>
        public override string GetGridObjectDescription()
        {
            return Localization.ResourceStrings.DayPatternPropertyLongDescription();
        }

        /// <summary>
        /// Gets the grid properties to be added to the item collection
        /// </summary>
        /// <param name="itemsToAddTo">The collection to add to</param>
        /// <param name="context">The property context</param>
        /// <returns>The grid properties</returns>
        public override PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList itemsToAddTo, Bindings.ObjectDefinition context)
        {
            return base.GetGridPropertyItemList(itemsToAddTo, context);
        }

        /// <summary>
        /// Gets the value provider
        /// </summary>
        internal override AllocationModel.IValueLookup ValueProvider
        {
            get
            {
                // A new provider is built on each access, with the null string as the first item
                // in the dropdown.
                return new Properties2.DayPatternValueProvider(this, NullString);
            }
        }
    }


}

namespace Properties2
{
    /// <summary>
    /// A value provider for dealing with day patterns dropdown combo box
    /// </summary>
    internal class DayPatternValueProvider : AllocationModel.IValueLookup
    {
        /// <summary>
        /// The first item.
        /// </summary>
        private string firstItem;

        /// <summary>
        /// The day pattern definition this value provider is being provided for.
        /// </summary>
        private LogExpressions.DayPatternPropertyDefinition definition;

        /// <summary>
        /// Day pattern value provider
        /// </summary>
        /// <param name="definition">The day pattern definition</param>
        /// <param name="firstItem">The item placed first in the list</param>
        public DayPatternValueProvider(LogExpressions.DayPatternPropertyDefinition definition, string firstItem)
        {
            this.definition = definition;
            this.firstItem = firstItem;
        }

        /// <summary>
        /// Gets the day pattern names under the given object
        /// </summary>
        /// <param name="p">The parent</param>
        public string[] GetValuesUnder(Storage.ObjectDefinition p)
        {
            // A null parent yields null, not an empty list.
            if (p == null)
                return null;
            List<string> dayPatternStrings = new List<string>();

            // First add the built in ones
            foreach (Calendars.DayPattern2 builtInDayPattern in p.getExperimentSetup().GetDays())
            {
                dayPatternStrings.Add(builtInDayPattern.Name);
            }
            dayPatternStrings.Sort();

            // Now add in the promoted ones
            List<string> custom = new List<string>(p.GetRootPropertyGroup().GetPropertyList().Where(d => d.GetType() == typeof(LogExpressions.DayPatternPropertyDefinition) && (object)d != this.definition).Select(d => d.Name));
            custom.Sort();
            dayPatternStrings.AddRange(custom);

            // Add in the first item
            if (firstItem != null)
                dayPatternStrings.Insert(0, firstItem);
            return dayPatternStrings.ToArray();
        }
    }
}
