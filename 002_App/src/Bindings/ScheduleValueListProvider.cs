/*
 * Builds the choices for a schedule property of an object. For the capacity schedule type, it
 * lists the work schedule and table schedule names from the object's experiment setup, sorted
 * together. It then adds the object's other schedule properties, sorted as their own group. When
 * the definition has a null string, that string goes first.
 */
using System;
using System.Collections.Generic;

namespace Bindings
{
	/// <summary>
	/// Implements <see cref="AllocationModel.IValueLookup"/>, listing the schedule names that can be chosen
	/// for a schedule property of an object definition.
	/// </summary>
	class ScheduleValueListProvider : AllocationModel.IValueLookup
	{
		private Tables.SchedulePropertyDefinition Definition;
		public ScheduleValueListProvider(Tables.SchedulePropertyDefinition Param)
		{
			Definition = Param;
		}

		/// <summary>
		/// Returns null for a null object. For any schedule type other than the capacity kind, the
		/// list holds only property names and the optional null string.
		/// </summary>
		public string[] GetValuesUnder(Storage.ObjectDefinition Param)
		{
			if(Param == null)
				return null;
			List<string> Names = new List<string>();

			if (Definition.TypeOfSchedule == Dorvetec.ScheduleType.CapacitySchedule)
			{
				foreach (Experimentation.WorkSchedule Schedule in Param.getExperimentSetup().GetSchedules())
					Names.Add(Schedule.Name);
				foreach (Experimentation.TableSchedule TableSchedule in Param.getExperimentSetup().GetExceptions())
					Names.Add(TableSchedule.Name);
			} // end if

			
			// Sorting here, before the property names are appended, keeps schedule names and
			// property names as two separately sorted blocks.
			Names.Sort();

			List<string> PropertyNames = new List<string>(Param.GetPropertyNames(new Predicate<Properties2.PropertyDefinition>(this.IsOtherScheduleProperty)));
			PropertyNames.Sort();
			Names.AddRange(PropertyNames);

			// Inserted after both sorts so the null choice always stays at index 0.
			if (Definition.NullString != null)
				Names.Insert(0, Definition.NullString);

			return Names.ToArray();
		}

		private bool IsOtherScheduleProperty(Properties2.PropertyDefinition Param)
		{
			// The exact type match leaves out subclasses of the schedule property definition. The
			// reference check keeps this property out of its own list.
			return Param.GetType() == typeof (Tables.SchedulePropertyDefinition) && !ReferenceEquals(Param, Definition);
		}
	}
}
