/*
 * Binds the seize element's four root properties to typed fields and creates SeizeRunSpace as its
 * run-time state. BindPropertyInstanceReferences reads the properties from propertyGroup in the
 * order SeizeElementDefinition adds them. The getters then pass them to SeizeRunSpace.
 */
#region Using directives
using Dorvetec.DorvetecEnums;

using App.Experiments;
using LogExpressions;
using Storage;
using Tables;
#endregion

namespace App.Inventory
{
    class SeizeElement
        : ModelElement
    {
        #region Read-Write Properties
        /// <summary>
        /// The getters return fields under other names: GetCountProperty is quantity,
        /// GetValueProperty is maximumMakespan, GetCountExpression is activities and
        /// GetValueExpression is activityResources.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public NumericExpression GetCountProperty() { return this.quantity; }
        [System.Runtime.CompilerServices.SpecialName]
        public NumericExpression GetValueProperty() { return this.maximumMakespan; }
        [System.Runtime.CompilerServices.SpecialName]
        public RepeatGroup GetCountExpression() { return this.activities; }
        [System.Runtime.CompilerServices.SpecialName]
        public RepeatGroup GetValueExpression() { return this.activityResources; }
        #endregion

        #region Constructors
        public SeizeElement( SeizeElementDefinition definition, string name, ElementScope scope )
            :base( definition, name, scope )
        {
        }
        protected override int BindPropertyInstanceReferences(int y)
        {
            // Base properties take the first slots, and the returned index points past this
            // class's four. For example, if the base ends at 5, quantity is read from slot 5 and 9
            // is returned. The order must match the root Add calls in SeizeElementDefinition or
            // the casts fail.
            y = base.BindPropertyInstanceReferences(y);
            this.quantity = (NumericExpression) this.propertyGroup[y++];
            this.maximumMakespan = (NumericExpression) this.propertyGroup[y++];
            this.activities = (RepeatGroup) this.propertyGroup[y++];
            this.activityResources = (RepeatGroup) this.propertyGroup[y++];
            return y;
        }
        #endregion

        #region Other Methods
        /// <summary>
        /// Each model run gets a new SeizeRunSpace bound to this element.
        /// </summary>
        public override ElementRunSpace CreateElementRunSpace( ObjectRunSpace parentRunSpace, ModelRun run )
        {
            return new SeizeRunSpace(parentRunSpace, run, this);
        }
        #endregion


        #region Other Fields, Properties and Methods
        public override int IconIndex { get { return 6; } }

        /// <summary>
        /// The four fields are set only by BindPropertyInstanceReferences.
        /// </summary>
        NumericExpression quantity;
        NumericExpression maximumMakespan;
        RepeatGroup activities;
        RepeatGroup activityResources;

        #endregion

    }
}
