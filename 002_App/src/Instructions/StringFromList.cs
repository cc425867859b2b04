/*
 * Reads one entry from a string list. The list reference and a zero-based index are taken from the
 * expression value stack, and the first cell of the indexed row replaces the list reference. A
 * list of another type, a list not held in a ListObject, or an index outside the rows is reported,
 * and the list reference is then left in place.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "FromList" })]
    class StringFromList: ParameterizedNode 
    {
        public StringFromList(int pos) : base( pos)  
        {

			RequiredParameterCount = 2; // list, index
			SetResultCount( -1);

		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			--pos; // we have index on stack
			PropertyGrid.ListReference2 list = valueStack[pos - 1].GetList();
			// Both the declared list type and the concrete list object are checked before the cast
			// below.
			if ( list.GetListType() == Dorvetec.ListType.String &&  list.GetList() is Storage.ListObject)
			{
				Storage.ListObject ds = (Storage.ListObject) list.GetList() ;
				// The index is truncated, so 1.9 reads row 1, which is the second row.
				int index = (int) valueStack[pos].GetNumber();

				if ( index >= 0 && index < ds.ListData.Count)
					valueStack[pos-1] = new Expressions2.ExpressionValue( ( (Bindings.TableRow) ds.ListData[index])[0].RawValue);
				else errorReporter.ReportError( string.Format(Localization.ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "String.FromList"), section, objectRunSpace, sectionRunSpace);
			}
			else errorReporter.ReportError( string.Format( Localization.ResourceStrings.ErrorRuntimeReferenceListReferenceArgumentTypeMismatchException(), list.GetInstanceName(),"String.FromList",Dorvetec.ListType.String.ToString()), section, objectRunSpace, sectionRunSpace);


			return ModelHelpers.Token2.Zero;
		}		  
	}
}
