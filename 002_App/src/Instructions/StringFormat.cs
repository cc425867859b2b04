/*
 * Applies string.Format to a format string and any number of following arguments taken from the
 * expression value stack. The argument count is open-ended: IncrementParameterCount never rejects
 * an argument; it only raises the required count and lowers the result count. The formatted text
 * replaces the format string, so all the arguments collapse into one value.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "Format" })]
    class StringFormat: ParameterizedNode 
    {
        public StringFormat(int pos) : base( pos)  
        {
            RequiredParameterCount = 1;
			SetResultCount( 0);
		}

        public override string IncrementParameterCount()
        {
 			++CurrentParameterCount; // we do this in case we want to test for exactly how many exist
			if (CurrentParameterCount>RequiredParameterCount)
                {
                    RequiredParameterCount = CurrentParameterCount;
                    int copy = ResultCount;
                    SetResultCount( copy - 1);
                }
			return null;  // nothing wrong!
		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			object[] args = new object[RequiredParameterCount - 1]; // We don't include the format string as an argument

			// Filling from the last index down matches popping order, so argument {0} is the one
			// nearest the format string. String values are passed as text and all others as
			// doubles, so numeric format items such as {0:F2} apply.
			for (int i=(args.Length - 1); i >= 0; --i)
			{
				Expressions2.ExpressionValue valueToAdd = valueStack[--pos]; // Takes the value off the end of the stack at a time
				if ( valueToAdd.ResultType== Dorvetec.ExpressionResultType.String)
					args[i] = valueToAdd.ToString();
				else args[i] = valueToAdd.GetNumber();
			}

			int num = pos - 1;
			string strFormat = valueStack[num].GetString();

			string strNew = null;
			try
			{
				strNew = string.Format( strFormat, args);
			}
			catch (Exception ex) when (!(ex is OperationCanceledException))
			{
				// A bad format, such as {2} with only two arguments, is reported, and a null
				// string is then stored as the result.
				errorReporter.ReportError(ex.Message, section, objectRunSpace, sectionRunSpace);
			}
			valueStack[num] = new Expressions2.ExpressionValue( strNew);
			return ModelHelpers.Token2.Zero;
		}		  
	}
}
