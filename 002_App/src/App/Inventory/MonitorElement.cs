/*
 * Holds one Monitor instance's property values as typed references and creates the MonitorRunSpace
 * that runs it. BindPropertyInstanceReferences takes the entries the definition added after the
 * base ones, in the definition's order, and stores each one in a private field. MonitorRunSpace
 * then reads these fields through the public getters.
 */
using App.Experiments;
using LogExpressions;
using Storage;
using Tables;
using Definitions;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ConnectionArgument = ModelElements.ConnectionArgument;

namespace App.Inventory
{
    class MonitorElement : ModelElement
    {
        /// <summary>
        /// The eight fields mirror MonitorDefinition's root properties and are set only by
        /// BindPropertyInstanceReferences.
        /// </summary>
        private ModelElements.ConnectionArgument statesVariableName;
        private EnumGridProperty monitorType;
        private EnumGridProperty crossingDirection;
        private NumericExpression initialThresholdValue;
        private RepeatGroup monitoredStateVariables;
        private NumericExpression triggerCondition;
        private ElementPropertyInstance triggeredProcessName;
        private EnumGridProperty initiallyEnabled;
        public ModelElements.ConnectionArgument StateVariableNameProperty()
        {
            return statesVariableName;
        }
        private void SetStateVariableNameProperty(ModelElements.ConnectionArgument value)
        {
            statesVariableName = value;
        }
        public EnumGridProperty MonitorTypeProperty()
        {
            return monitorType;
        }
        private void SetMonitorTypeProperty(EnumGridProperty value)
        {
            monitorType = value;
        }
        public EnumGridProperty CrossingDirectionProperty()
        {
            return crossingDirection;
        }
        private void SetCrossingDirectionProperty(EnumGridProperty value)
        {
            crossingDirection = value;
        }
        public NumericExpression InitialThresholdValueProperty()
        {
            return initialThresholdValue;
        }
        private void SetInitialThresholdValueProperty(NumericExpression value)
        {
            initialThresholdValue = value;
        }
        public RepeatGroup MonitoredStateVariablesTable()
        {
            return monitoredStateVariables;
        }
        private void SetMonitoredStateVariablesTable(RepeatGroup value)
        {
            monitoredStateVariables = value;
        }
        public NumericExpression TriggerConditionProperty()
        {
            return triggerCondition;
        }
        private void SetTriggerConditionProperty(NumericExpression value)
        {
            triggerCondition = value;
        }
        public ElementPropertyInstance TriggeredProcessProperty()
        {
            return triggeredProcessName;
        }
        private void SetTriggeredProcessProperty(ElementPropertyInstance value)
        {
            triggeredProcessName = value;
        }
        public EnumGridProperty InitiallyEnabledProperty()
        {
            return initiallyEnabled;
        }
        private void SetInitiallyEnabledProperty(EnumGridProperty value)
        {
            initiallyEnabled = value;
        }
        /// <summary>
        /// Adds nothing to the base constructor; the property fields stay unset until
        /// BindPropertyInstanceReferences runs.
        /// </summary>
        public MonitorElement(MonitorDefinition definingDefinition, string name, Dorvetec.DorvetecEnums.ElementScope scope) : base(definingDefinition, name, scope)
        {
        }

        /// <summary>
        /// Consumes eight consecutive propertyGroup slots starting where the base stopped and
        /// returns the next free index. Each cast assumes the definition's add order, so a mismatch
        /// throws InvalidCastException. For example, if the base returns 3, these properties occupy
        /// slots 3 to 10 and the method returns 11.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int baseIndex)
        {
            baseIndex = base.BindPropertyInstanceReferences(baseIndex);
            this.SetStateVariableNameProperty((ConnectionArgument)propertyGroup[baseIndex++]);
            this.SetMonitorTypeProperty((EnumGridProperty)propertyGroup[baseIndex++]);
            this.SetCrossingDirectionProperty((EnumGridProperty)propertyGroup[baseIndex++]);
            this.SetInitialThresholdValueProperty((NumericExpression)propertyGroup[baseIndex++]);
            this.SetMonitoredStateVariablesTable((RepeatGroup)propertyGroup[baseIndex++]);
            this.SetTriggerConditionProperty((NumericExpression)propertyGroup[baseIndex++]);
            this.SetTriggeredProcessProperty((ElementPropertyInstance)propertyGroup[baseIndex++]);
            this.SetInitiallyEnabledProperty((EnumGridProperty)propertyGroup[baseIndex++]);
            return baseIndex;
        }

        /// <summary>
        /// Each call builds a new MonitorRunSpace tied back to this element, which reads its
        /// settings through the getters above.
        /// </summary>
        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace context, ModelRun runSpaceInitializer)
        {
            return new MonitorRunSpace(context, runSpaceInitializer, this);
        }

        public override int IconIndex
        {
            get
            {
                return 4;
            }
        }
    }
}
