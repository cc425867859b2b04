/*
 * Builds a color from red, green and blue values on the expression value stack and leaves it as a
 * single ARGB number. Each component passes through checkValue, which reports bad input but always
 * returns a value clamped to 0 to 255. Evaluation therefore still produces a usable color after an
 * error.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using System.Drawing;
	using ModelHelpers;
	using ValueProviders;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Color, new[] { "FromRGB" })]
    class ColorFromRgb: ParameterizedNode 
    {
        public ColorFromRgb(int pos) : base( pos)  
        {
            RequiredParameterCount=3;
            // Three arguments are consumed and one result is left, a net stack change of minus
            // two.
            SetResultCount(-2);

		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{

            var newR = valueStack[pos-3];
            var newG = valueStack[pos-2];
            var newB = valueStack[pos-1];

            int r = checkValue(newR, "R", errorReporter, objectRunSpace, section);
            int g = checkValue(newG, "G", errorReporter, objectRunSpace, section);
            int b = checkValue(newB, "B", errorReporter, objectRunSpace, section);

            // Moves the top from just past B to just past R, so the result lands in the slot R
            // held.
            pos -= 2;

            // FromArgb with three values makes a fully opaque color, so the stored number is
            // negative; 255, 0, 0 gives -65536.
            Color tmp = Color.FromArgb(r,g,b);

            valueStack[pos-1] = (Expressions2.ExpressionValue)(double)tmp.ToArgb();

			return ModelHelpers.Token2.Zero;
		}

        // Reports a non-number or an out-of-range component, then still returns the truncated
        // value, clamped to 0 to 255.
        private int checkValue(Expressions2.ExpressionValue value, string name, Properties.IErrorReporter errorReporter, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace)
        {
            if (value.ResultType != Dorvetec.ExpressionResultType.Number)
                errorReporter.ReportError(String.Format(Localization.ResourceStrings.RuntimeErrorInvalidColorComponent(), name, value.GetString()), tokenRunSpace, objectRunSpace, null);
            // The cast truncates toward zero, so 12.9 becomes 12 and -0.5 becomes 0 without any
            // error being reported.
            int ret = (int) value.GetNumber();
            if (ret < 0 || ret > 255)
                errorReporter.ReportError(String.Format(Localization.ResourceStrings.RuntimeErrorInvalidColorComponent(), name, ret), tokenRunSpace, objectRunSpace, null);
            ret = Math.Max(0, Math.Min(255, ret));
            return ret;
        }

        public override ModelHelpers.InstructionClassification Classification => InstructionClassification.Constant2;

    }
}
