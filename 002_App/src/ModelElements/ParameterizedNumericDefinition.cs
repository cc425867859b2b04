/*
 * Base for real-valued state variables that carry named parameters. Each parameter's expression
 * and default initial value sit at the same index in parameterList and initialValues. Dimensions
 * aren't supported, and instances are ParameterValueElement objects.
 */
using System.Linq;
using System.Collections.Generic;

using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace ModelElements
{
    internal abstract class ParameterizedNumericDefinition : Bindings.StateVariableDefinition
    {
        protected Properties.NameValue[] parameterList;
        internal List<double> initialValues;

        public ParameterizedNumericDefinition( string name, bool isPublic, bool isReadOnly ) : base( name, isPublic, isReadOnly )
        {
            initialValues = new List<double>( 2 );
            DataType = Dorvetec.DorvetecEnums.NumericDataType.Real;
        }
        public override Bindings.StateVariable2 CreateInstance( Properties.StateTableList aProject )
        {
            return new ParameterValueElement( this, aProject );
        }

        /// <summary>
        /// Rebuilds the array with the new entry at the end, so parameterList and initialValues
        /// grow together and stay aligned by index; Parameters is null until the first call.
        /// </summary>
        public void AddParameter( string name, double defaultInitialValue, string expression )
        {
            List<Properties.NameValue> tmpParams = new List<Properties.NameValue>();
            if ( parameterList != null )
                tmpParams = new List<Properties.NameValue>( parameterList );
            tmpParams.Add( new Properties.NameValue( name, expression ) );
            parameterList = tmpParams.ToArray();

            initialValues.Add( defaultInitialValue );
        }
        /// <summary>
        /// Keeps the parameter's name and replaces only its expression; paramNumber counts from 0
        /// and must refer to an existing entry.
        /// </summary>
        public void RenameParameter( int paramNumber, string expression )
        {
            parameterList[paramNumber] = new Properties.NameValue( parameterList[paramNumber].name, expression );
        }
        public void SetValue( int paramNumber, double initialValue )
        {
            initialValues[paramNumber] = initialValue;
        }
        public override Properties.NameValue[] Parameters => parameterList;
        protected override bool SupportsDimensions => false;
    }
}
