/*
 * Presents a process's input arguments as a grid object: ResolveArguments turns the entries of
 * propertyGroup into named evaluated values, and GetUnitTypeOfInstance finds a numeric property's
 * unit through the matching repeat-group row.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Bindings;
using Properties2;
using Visuals;
using Resources2;
using Storage;
using Expressions2;
using ModelElements;
using Localization;

namespace Experimentation
{
	#region ProcessInputGridObject Grid
	/// <summary>
	/// Grid object that holds the input arguments of a process.
	/// </summary>
	internal class ProcessInputGridObject : ObjectInstance
	{
		private PropertyInstance _propertyGroup;

		internal ProcessInputGridObject(ReferenceDefinitionFactory parent, string name) : base(parent, name)
		{
		}

		protected override void OnParentChangedWhatever()
		{
			base.OnParentChangedWhatever();
		}

		public override string GetGridObjectClassName()
		{
			return "Process Input Arguments";
		}

		public PropertyInstance PropertyGroup
		{
			get { return _propertyGroup; }
			set { _propertyGroup = value; }
		}

		public NamedTarget[] ResolveArguments(Definitions.TokenRunSpace2 token, ObjectRunSpace runSpace)
		{
			// Returns null rather than an empty array when there are no entries, so callers must
			// check for null.
			if (propertyGroup.Count == 0)
			{
				return null;
			}
			NamedTarget[] targets = new NamedTarget[propertyGroup.Count];
			for (int i = 0; i < propertyGroup.Count; i++)
			{
				PropertyInstance property = propertyGroup[i];
				// Each target pairs the entry's name with its evaluated value cast to
				// ExpressionValue, in the same order as the entries.
				targets[i] = new NamedTarget(property.Name, (ExpressionValue)property.Evaluate(token, runSpace));
			}
			return targets;
		}

		internal override bool GetUnitTypeOfInstance(NumericProperty property, out UnitType unitType)
		{
			unitType = default(UnitType);
			int index = property.PropertyIndex;
			// The property's index selects a row of the owner's first repeat group, and column 2
			// of that row holds the connection argument.
			RowBindingList rows = (definition as ReferenceDefinitionFactory).GetDefinitionOwner().GetFirstRepeatGroup().Rows;
			if (index < rows.Count)
			{
				ConnectionArgument argument = rows[index][2] as ConnectionArgument;
				StateVariableDefinition stateVariable = argument.GetStateVariable();
				if (stateVariable != null)
				{
					unitType = stateVariable.GetUnitTypeForParameter(argument.GetParameterIndex());
					return true;
				}
			}
			// Reached when the index is past the last row or the argument has no state variable.
			return base.GetUnitTypeOfInstance(property, out unitType);
		}
	}
	#endregion
}
