/*
 * Converts between a BoxSize and expression values by index: -1 is the volume, 0 to 2 are the
 * three dimensions and 3 to 5 are their rates of change. Reads and formatting take their values
 * from the object run space rather than from the passed size. Writes refresh the two untouched
 * dimensions from the run space before setting the assigned one. Initial values come from the
 * BoxDimensions state variable, and equality defers to BoxSize.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Properties
{
	internal class BoxSizeConverter : IExpressionValueConverter<BoxSize>, IEqualityComparer<BoxSize>
	{
		/// <summary>
		/// A negative dimension is reported through the run space's runtime error handler with the
		/// current hours, and is then still assigned. A volume write goes through SetVolume, so
		/// only the height changes. Indexes 3 to 5, and any other index, return the size unchanged.
		/// </summary>
		public BoxSize FromExpressionResult(BoxSize size, Expressions2.ExpressionValue value, int index, Bindings.StateInstance state)
		{
			double num = value.GetNumber();
			BoxSizeValue sizeValue = state as BoxSizeValue;
			// These casts expect the state to be a BoxSizeValue in an object run space. The
			// dimension cases call that run space directly.
			Storage.ObjectRunSpace runSpace = state.GetRunSpace() as Storage.ObjectRunSpace;
			switch (index)
			{
			case -1:
				size.SetVolume(num);
				break;
			case 0:
				if (num < 0.0)
				{
					state.GetRunSpace().runtimeErrorHandler(state.GetRunSpace().GetModelContext().CurrentHours(), null, state.GetRunSpace().ElementDefinition, null, string.Format(Localization.ResourceStrings.ErrorSizeStateAssigningNegativeValue(), num, state.Name, "Length"), null);
				}
				// The other two dimensions are taken from the run space's current size, so the
				// returned size matches it apart from the assigned value.
				size.SetWidth(runSpace.GetSize(sizeValue, Storage.ObjectRunSpace.SizeKind.Height));
				size.SetHeight(runSpace.GetSize(sizeValue, Storage.ObjectRunSpace.SizeKind.Width));
				size.SetLength(num);
				break;
			case 1:
				if (num < 0.0)
				{
					state.GetRunSpace().runtimeErrorHandler(state.GetRunSpace().GetModelContext().CurrentHours(), null, state.GetRunSpace().ElementDefinition, null, string.Format(Localization.ResourceStrings.ErrorSizeStateAssigningNegativeValue(), num, state.Name, "Width"), null);
				}
				size.SetLength(runSpace.GetSize(sizeValue, Storage.ObjectRunSpace.SizeKind.Length));
				size.SetHeight(runSpace.GetSize(sizeValue, Storage.ObjectRunSpace.SizeKind.Width));
				size.SetWidth(num);
				break;
			case 2:
				if (num < 0.0)
				{
					state.GetRunSpace().runtimeErrorHandler(state.GetRunSpace().GetModelContext().CurrentHours(), null, state.GetRunSpace().ElementDefinition, null, string.Format(Localization.ResourceStrings.ErrorSizeStateAssigningNegativeValue(), num, state.Name, "Height"), null);
				}
				size.SetLength(runSpace.GetSize(sizeValue, Storage.ObjectRunSpace.SizeKind.Length));
				size.SetWidth(runSpace.GetSize(sizeValue, Storage.ObjectRunSpace.SizeKind.Height));
				size.SetHeight(num);
				break;
			}
			return size;
		}

		/// <summary>
		/// Indexes 3 to 5 expose the rates for reading, although writes do not accept them. The
		/// values come from the run space, not from the size argument.
		/// </summary>
		public Expressions2.ExpressionValue ToExpressionResult(BoxSize size, int index, Bindings.StateInstance state)
		{
			BoxSizeValue sizeValue = state as BoxSizeValue;
			Storage.ObjectRunSpace runSpace = state.GetRunSpace() as Storage.ObjectRunSpace;
			switch (index)
			{
			case -1:
				return runSpace.GetSizeVolume(sizeValue);
			case 0:
				return runSpace.GetSize(sizeValue, Storage.ObjectRunSpace.SizeKind.Length);
			case 1:
				return runSpace.GetSize(sizeValue, Storage.ObjectRunSpace.SizeKind.Height);
			case 2:
				return runSpace.GetSize(sizeValue, Storage.ObjectRunSpace.SizeKind.Width);
			case 3:
				return runSpace.GetSizeRateOfChange(sizeValue, Storage.ObjectRunSpace.SizeKind.Length);
			case 4:
				return runSpace.GetSizeRateOfChange(sizeValue, Storage.ObjectRunSpace.SizeKind.Height);
			case 5:
				return runSpace.GetSizeRateOfChange(sizeValue, Storage.ObjectRunSpace.SizeKind.Width);
			// An unknown index yields ExpressionValue.Any instead of failing.
			default:
				return Expressions2.ExpressionValue.Any;
			}
		}

		/// <summary>
		/// Picks a unit type by index (volume, length or travel rate) and formats the run space's
		/// value with the given settings. An unknown index formats 0 with an unspecified unit.
		/// </summary>
		public string FormattedValue(Descriptors.IStatisticsSettings settings, BoxSize size, int index, Bindings.StateInstance state)
		{
			BoxSizeValue sizeValue = state as BoxSizeValue;
			Storage.ObjectRunSpace runSpace = state.GetRunSpace() as Storage.ObjectRunSpace;
			UnitType unitType = UnitType.Unspecified;
			double num = 0.0;
			switch (index)
			{
			case -1:
				unitType = UnitType.Volume;
				num = runSpace.GetSizeVolume(sizeValue);
				break;
			case 0:
				unitType = UnitType.Length;
				num = runSpace.GetSize(sizeValue, Storage.ObjectRunSpace.SizeKind.Length);
				break;
			case 1:
				unitType = UnitType.Length;
				num = runSpace.GetSize(sizeValue, Storage.ObjectRunSpace.SizeKind.Height);
				break;
			case 2:
				unitType = UnitType.Length;
				num = runSpace.GetSize(sizeValue, Storage.ObjectRunSpace.SizeKind.Width);
				break;
			case 3:
				unitType = UnitType.TravelRate;
				num = runSpace.GetSizeRateOfChange(sizeValue, Storage.ObjectRunSpace.SizeKind.Length);
				break;
			case 4:
				unitType = UnitType.TravelRate;
				num = runSpace.GetSizeRateOfChange(sizeValue, Storage.ObjectRunSpace.SizeKind.Height);
				break;
			case 5:
				unitType = UnitType.TravelRate;
				num = runSpace.GetSizeRateOfChange(sizeValue, Storage.ObjectRunSpace.SizeKind.Width);
				break;
			}
			return Descriptors.UnitTypeHelper.FormatValue(num, settings, unitType);
		}

		/// <summary>
		/// Seeds the size from the BoxDimensions state variable's length, width and height;
		/// runSpace is not read here.
		/// </summary>
		public BoxSize GetInitialValue(Bindings.StateInstance state, Storage.ObjectRunSpace runSpace)
		{
			Definitions.BoxDimensions variable = state.GetStateVariable() as Definitions.BoxDimensions;
			return new BoxSize(variable.GetLength(), variable.GetWidth(), variable.GetHeight());
		}

		/// <summary>
		/// Both comparer methods defer to BoxSize, so the two kinds of equality agree.
		/// </summary>
		public bool Equals(BoxSize x, BoxSize y)
		{
			return x.Equals(y);
		}

		public int GetHashCode(BoxSize size)
		{
			return size.GetHashCode();
		}
	}
}
