/*
 * Defines a boolean model property that stores its default as the text "False" or "True" and
 * creates a BoolExpression for each table row. The property grid edits that text as a list whose
 * choices come from BooleanValueProvider, while DefaultBooleanValue maps the text to and from a
 * bool.
 */
using System;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace Storage
{
    [global::Dorvetec.Containers.PropertyDefinitionName("BooleanProperty")]
    class BooleanPropertyDefinition : global::ModelElements.NumericProperty, GalteZa.IBooleanPropertyDefinition, GalteZa.IPropertyDefinition
    {
        public BooleanPropertyDefinition(string propertyName)
          : base(propertyName, global::Dorvetec.DorvetecEnums.NumericDataType.None)
        {
            this.DefaultString = "False";
            DataFormat = global::Dorvetec.DataFormat.Bool;
        }

        public override global::Properties2.PropertyInstance CreateInstance(global::Bindings.TableRow row) => new global::Storage.BoolExpression(this, row);

        public override global::PropertyGrid.TreeItem GetGridItemProperties(global::Bindings.ContextFlags flags)
        {
            return new global::PropertyGrid.TreeItem(this.Name, this.CategoryName, (object)this.DefaultString, (object)"False", global::Dorvetec.PropertyGridFeel.list, this.GetDisplayName(flags), this.Description, (global::PropertyGrid2.IGridPropertyItem)new global::Properties2.DelegatedProperty<string>(new Func<string>(this.GetDefaultString), new Action<string>(this.SetDefaultString), new Func<string[]>(this.GetDefaultValues)));
        }

        public override string GetGridObjectClassName() => global::Localization.ResourceStrings.BooleanProperty_ClassName;

        public override string GetGridObjectDescription() => global::Localization.ResourceStrings.BooleanProperty_LongDescription;

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public bool DefaultBooleanValue
        {
            // Case-insensitive match on "True": "TRUE" reads as true, and any other text, "False"
            // included, reads as false.
            get => global::ComponentExtensions.StringExtensions.IsSameIgnoreCase(this.DefaultString, "True");
            set
            {
                // Writes the standard spelling and raises a change notification named after this
                // property.
                this.DefaultString = value ? "True" : "False";
                this.Changed("DefaultBooleanValue", null);
            }
        }

        /// <summary>
        /// Builds a new provider on every access.
        /// </summary>
        internal override global::AllocationModel.IValueLookup ValueProvider => new global::Properties2.BooleanValueProvider(this);

        public override Type NativeObjectType => typeof(bool);

        private string GetDefaultString() => this.DefaultString;

        /// <summary>
        /// The grid setter stores the text as given and, unlike the DefaultBooleanValue setter,
        /// raises no Changed notification.
        /// </summary>
        private void SetDefaultString(string value) => this.DefaultString = value;

        /// <summary>
        /// Null is passed because the provider ignores the object definition.
        /// </summary>
        private string[] GetDefaultValues() => this.ValueProvider.GetValuesUnder(null);
    }
}
