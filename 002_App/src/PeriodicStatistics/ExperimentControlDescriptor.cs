namespace PeriodicStatistics {
    using System;
    using System.ComponentModel;

    using AllocationModel;
    using Bindings;

    using Dorvetec.Containers;

    /// <summary>
    /// Property descriptor for the properties for specific experiment control components (e.g., control variable)
    /// </summary>
    internal class ExperimentControlDescriptor : PropertyDescriptor {

        /// <summary>
        /// The experiment control definition for which this property will be created
        /// </summary>
        private readonly ModelElements.RepeatingPropertyDefinition controlComponentDef;

        /// <summary>
        /// Constructor for specific experiment control components
        /// </summary>
        /// <param name="controlComponentDef">The control component definition</param>
        public ExperimentControlDescriptor(ModelElements.RepeatingPropertyDefinition controlComponentDef)
            : base(controlComponentDef.Name + "_ExperimentControl", new Attribute[] { new SpecialEditorAttribute(FactoryCode.Code11) }) {
            // The descriptor name appends "_ExperimentControl" to the definition name, e.g.
            // "Speed" becomes "Speed_ExperimentControl".
            this.controlComponentDef = controlComponentDef;
        }

        /// <summary>
        /// Access to the experiment control definition for which this property was created
        /// </summary>
        public ModelElements.RepeatingPropertyDefinition GetDefinition() {
            return this.controlComponentDef;
        }

        public override string DisplayName {
            // Falls back to the definition's Name when it has no display name.
            get { return this.controlComponentDef.DisplayName ?? this.controlComponentDef.Name; }
        }


        public override bool CanResetValue(object component) {
            // Reset is never offered. ResetValue and SetValue do nothing, so edits made through
            // this descriptor are not stored.
            return false;
        }


        public override object GetValue(object component) {
            ObjectInstance instance = component as ObjectInstance;
            // The value is looked up by the definition's Index in the instance's property group.
            // Components that are not an ObjectInstance yield null.
            if (instance != null)
                return instance.propertyGroup[this.controlComponentDef.PropertyIndex].Value;

            return null;
        }


        public override void ResetValue(object component) {
        }

        public override void SetValue(object component, object value) {

        }

        /// <summary>
        /// Returning false keeps this value out of designer serialization.
        /// </summary>
        public override bool ShouldSerializeValue(object component) {
            return false;
        }


        public override Type ComponentType {
            get { return typeof(ObjectInstance); }
        }


        public override bool IsReadOnly {
            get { return false; }
        }


        public override Type PropertyType {
            get { return typeof(string); }
        }
    }
}
