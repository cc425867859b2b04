/*
 * Holds the numeric values of a parameterized state variable and exposes them as property grid
 * rows. The constructor sizes the value array from the definition's parameter list and copies in
 * its initial values. Each grid row reads and writes one slot through ParameterValueProperty,
 * whose setter calls AssignParameterInitialValue, so an edited value that differs notifies the
 * owning context.
 */
using Bindings;
using Localization;
using Properties;
using Properties2;
using PropertyGrid;
using Dorvetec;
using System.Collections.Generic;

namespace ModelElements
{
    class ParameterValueElement : StateVariable2
    {
        /// <summary>
        /// One slot per definition parameter, indexed like Definition.Parameters. Slots beyond the
        /// initial-value list stay 0.
        /// </summary>
        public double[] ParameterValues;

        public ParameterValueElement(ParameterizedNumericDefinition state, StateTableList model) : base(state, model)
        {
            ParameterValues = new double[state.Parameters.Length];
            for (int i = 0; i < state.initialValues.Count; i++)
                ParameterValues[i] = state.initialValues[i];
        }

        public virtual bool AssignParameterInitialValue(int parameterIndex, double value)
        {
            // The value is stored even when it is equal to the old one, but only an actual change
            // notifies and returns true. With no Context or Source, a change is stored without
            // notification.
            double oldValue = ParameterValues[parameterIndex];
            ParameterValues[parameterIndex] = value;

            if (value != oldValue)
            {
                Context?.Source?.NotifyStateInstanceValueChanged();
                return true;
            }
            return false;
        }

        public double GetParameterValue(int parameterIndex) => ParameterValues[parameterIndex];

        /// <summary>
        /// Joins name = value pairs with up to three decimals; parameters a and b holding 1.23456
        /// and 2 give a = 1.235, b = 2.
        /// </summary>
        protected virtual string SummaryValue
        {
            get
            {
                var retList = new List<string>();
                for (int i = 0; i < Definition.Parameters.Length; i++)
                    retList.Add(string.Format("{0} = {1:0.###}", Definition.Parameters[i].name, ParameterValues[i]));
                return string.Join(", ", retList.ToArray());
            }
        }

        protected virtual bool ShowShouldParameterInGridItemProperties(int parameterIndex) => !(Definition as ParameterizedNumericDefinition).ParameterIsReadOnly(parameterIndex);

        /// <summary>
        /// Adds one hidden summary row under the Value category, whose setter discards edits. Then
        /// it adds one child row per parameter that passes ShowShouldParameterInGridItemProperties.
        /// A child row is also hidden when its parameter is read-only, which only has an effect if
        /// a subclass chooses to show read-only parameters.
        /// </summary>
        public TreeItemList BuildGridItems(TreeItemList properties)
        {
            var category = properties.FindOrAdd(ResourceStrings.CategoryName_Value);

            var summaryProperty = new TreeItem(Definition.Name, category, SummaryValue, SummaryValue, PropertyGridFeel.none, Definition.Description, new DelegatedProperty<string>(() => SummaryValue, value => { }, null, null, null, null, null, null, null));
            summaryProperty.SetHidden(true);
            properties.Add(summaryProperty);

            var stateDef = Definition as ParameterizedNumericDefinition;
            for (int i = 0; i < (Definition as ParameterizedNumericDefinition).Parameters.Length; i++)
            {
                if (!ShowShouldParameterInGridItemProperties(i))
                    continue;

                string parameterName = (Definition as ParameterizedNumericDefinition).Parameters[i].name;
                // The current slot value serves as both the row's value and its default.
                double defaultValue = ParameterValues[i];
                var property = new TreeItem(parameterName, summaryProperty, defaultValue, defaultValue, PropertyGridFeel.none, null, new ParameterValueProperty(this, i));
                properties.Add(property);
                property.SetHidden(stateDef.ParameterIsReadOnly(i));
            }
            return properties;
        }

        /// <summary>
        /// Binds one grid row to one parameter slot by index. Reads go through GetParameterValue
        /// and writes through AssignParameterInitialValue.
        /// </summary>
        class ParameterValueProperty : DelegatedProperty<double>
        {
            ParameterValueElement _element;
            int _parameterIndex;

            public ParameterValueProperty(ParameterValueElement element, int parameterIndex) : base(null, null, null, null, null, null, null, null, null)
            {
                this._element = element;
                this._parameterIndex = parameterIndex;
            }

            protected override double GetPropertyValue() => _element.GetParameterValue(_parameterIndex);

            protected override void SetPropertyValue(double value) => _element.AssignParameterInitialValue(_parameterIndex, value);
        }
    }
}
