using System;
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;
using Bindings;
using LogExpressions;
using ModelElements;
using Properties;
using Schedules;


namespace Definitions
{
	/// <summary>
    /// Box dimensions (length, width and height) held as parameter values.
    /// </summary>
    internal class BoxDimensions : ParameterValueElement
    {
        /// <summary>
        /// Constructor for this class.
        /// </summary>
        public BoxDimensions(BoxObject context, StateTableList placeholders) : base(context, placeholders)
        {
        }

        /// <summary>
        /// Creates the run-time state for these dimensions.
        /// </summary>
        /// <param name="runSpace"></param>
        /// <returns></returns>
        public override StateInstance CreateStateRunSpace(LogExpressions.ElementRunSpace runSpace)
        {
            return new BoxSizeValue(this, runSpace);
        }

		#region CustomProperties
		
		/// <summary>
        /// Property Getter/Setter for Len.
		/// </summary>
        [System.Runtime.CompilerServices.SpecialName]
		public double GetLength()
		{
			return this.GetParameterValue(0);
		}
        
        /// <summary>
        /// Property Getter/Setter for Len.
		/// </summary>
        [System.Runtime.CompilerServices.SpecialName]
		public void set_Length(double value)
		{
			AssignParameterInitialValue(0, value);
		}

		/// <summary>
        /// Property Getter/Setter for Width.
		/// </summary>
        [System.Runtime.CompilerServices.SpecialName]
		public double GetWidth()
		{
			return this.GetParameterValue(1);
		}
        
        /// <summary>
        /// Property Getter/Setter for Width.
		/// </summary>
        [System.Runtime.CompilerServices.SpecialName]
		public void set_Width(double value)
		{
			AssignParameterInitialValue(1, value);
		}

		/// <summary>
        /// Property Getter/Setter for Height.
		/// </summary>
        [System.Runtime.CompilerServices.SpecialName]
		public double GetHeight()
		{
			return this.GetParameterValue(2);
		}
        
        /// <summary>
        /// Property Getter/Setter for Height.
		/// </summary>
        [System.Runtime.CompilerServices.SpecialName]
		public void set_Height(double value)
		{
			AssignParameterInitialValue(2, value);
		}
		
		/// <summary>
		/// Read-only volume of the box.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public double GetVolume()
		{
			// Parameter 0 times width times height, e.g. 2 x 3 x 4 = 24.
			return GetLength() * GetWidth() * GetHeight();
		}
		
		
		/// <summary>
		/// Read-only extent of the box.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public ResizeInfo GetExtent()
		{
			return new ResizeInfo(GetWidth(), GetHeight(), GetLength());
		}
		#endregion

		#region JMethods-InAndOutEvents
		/// <summary>
		/// Assigns length, width and height.
		/// </summary>
		public void SetDimensions(double Len, double Width, double Height)
		{
			// Each setter notifies on its own, so one call can raise up to three notifications,
			// each carrying the extent at that step.
			set_Length(Len);
			set_Width(Width);
			set_Height(Height);
		}
		#endregion
		#region Overrides

		protected override string SummaryValue
		{
			get
			{
				// Visible values are joined with " x " to at most three decimals, e.g. 2, 1.5,
				// 0.12345 gives "2 x 1.5 x 0.123".
				List<string> display = new List<string>();
				for (int index = 0; index < (ParameterValues).Length; index++)
					if (ShowShouldParameterInGridItemProperties(index))
						display.Add((ParameterValues)[index].ToString("0.###"));
				return String.Join(" x ", display.ToArray());
			}
		}

		protected override bool ShowShouldParameterInGridItemProperties(int parameterIndex)
		{
			// Parameter 0 is always listed, so it always appears in the summary.
			if (parameterIndex == 0) return true;
			return base.ShowShouldParameterInGridItemProperties(parameterIndex);
		}

		public override bool AssignParameterInitialValue(int parameterIndex, double value)
		{
			// The extent is read before the base assignment so that the notification carries the
			// size from before the change.
			ResizeInfo originalDims = GetExtent();
			// Notification is sent only when the base reports the value as assigned; otherwise
			// nothing is raised.
			if (base.AssignParameterInitialValue(parameterIndex, value))
			{
				NotifyExtentChanged(originalDims);
				return true;
			}
			return false;
		}

		protected override void OnValueChanged()
		{
			// This path passes ResizeInfo.Zero instead of the previous extent.
			NotifyExtentChanged(ResizeInfo.Zero);
			base.OnValueChanged();
		}

		/// <summary>
		/// Nothing is sent when Context or its Source is null, or when Source is not an
		/// IExportContext2.
		/// </summary>
		protected void NotifyExtentChanged(ResizeInfo originalDims)
		{
			(Context?.Source as Storage.IExportContext2)?.OnSizeDimensionsChanged(this, originalDims);
		}
		#endregion
    }
}
