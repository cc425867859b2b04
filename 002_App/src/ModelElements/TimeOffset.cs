using System;
using Bindings;
using Dorvetec.DorvetecEnums;
using Localization;
using PropertyGrid;

namespace ModelElements
{
    /// <summary>
    /// Definition of a list reference state: its value refers to a list of the model (or a
    /// table column used as a list), and expressions read it in list scope.
    /// </summary>
    internal class TimeOffset : StateVariableDefinition
    {
        public TimeOffset(string name, bool readOnly, bool isPrivate)
            : base(name, readOnly, isPrivate, NumericDataType.None)
        {
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.ListReferenceStateClassName();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.ListReferenceStateClassDescription();
        }

        protected override bool SupportsUnitType => false;

        protected override bool SupportsDisplayFormat => false;

        /// <summary>
        /// The variable of a run: a list reference per element, held by ExpressionContext.
        /// </summary>
        public override StateVariable2 CreateInstance(global::Properties.StateTableList tables)
        {
            return new ExpressionContext(this, tables);
        }

        public override Type TableType => typeof(ListReference2);
    }
}
