/*
 * Pushes one fixed color onto the expression value stack as its 32-bit ARGB value held in a
 * double, and prints itself back as the color keyword, a dot and the name given at construction.
 * Both the color and the name are set in the constructor and never change afterwards.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Expressions
{
	using System.Drawing;
	using ModelHelpers;

    class ColorConstant : Operation
    {

        private readonly Color _value;
        private readonly string _name;

		public ColorConstant( Color value, string name, int lid)  : base()
		{
			_value=value;
            SetResultCount(1); // No parameters to look at but returns the int
            SetArgumentCount( 10*lid);
            _name = name;

		}

        public Color ColorValue // Access to the _value variable
        {
            get { return _value; }
        }
	
		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			// ToArgb packs alpha into the top byte, so any color with alpha 255 becomes a negative
			// number: opaque red, FromArgb(255, 0, 0), is 0xFFFF0000, which is stored as -65536.
			valueStack[pos++] = (Expressions2.ExpressionValue)(double)ColorValue.ToArgb();
			return ModelHelpers.Token2.Zero;
		}

        public override string ToInfixString( Func<string> popFunc, Operation thisToken)
		{
			return String.Format("{0}.{1}", Expressions2.ReferenceNames.ColorKeyword, _name);
		} 

		public override ModelHelpers.InstructionClassification Classification => InstructionClassification.Constant2;
    }
}
