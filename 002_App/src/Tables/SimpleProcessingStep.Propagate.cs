/*
 * Keeps track of the property instance this editor is showing and answers default-value and
 * error-list queries from it. Until ShowsProperty is called, every query here returns null.
 * Error-list type and name come from the grid row that owns the current property, or from that
 * row's parent when the row has no group.
 */
namespace Tables
{
    internal abstract class RulePropertyEditor : Bindings.ObjectInstance, Expressions2.IErrorListSource
    {
        #region Declarations...
        /// <summary>
        /// Null until ShowsProperty is called, and each later call replaces it.
        /// </summary>
        private Properties2.PropertyInstance currentProperty;
        #endregion // Declarations...
        #region Constructors...
        public RulePropertyEditor(Bindings.ObjectDefinition definition, string name) : base(definition, name) { }
        #endregion // Constructors...

        #region Methods...
        public Properties2.PropertyInstance GetCurrentProperty() { return currentProperty; }
        public void ShowsProperty(Properties2.PropertyInstance property) { currentProperty = property; }
        private PropertyGrid2.IGridObject GetGridObject()
        {
            // Returns OwningRow when its ParentGroup is set, otherwise falls back to OwningRow.Parent; null when there
            // is no current property or OwningRow is null.
            if (GetCurrentProperty()?.OwningRow != null)
                if (GetCurrentProperty().OwningRow.ParentGroup != null)
                    return GetCurrentProperty().OwningRow;
                else
                    return GetCurrentProperty().OwningRow.Parent;
            else
                return null;
        }
        #endregion // Methods...

        #region Default value overrides...
        public override string GetDefaultValueOverrideFor(Properties2.PropertyInstance property)
        {
            // The current property, not the argument, is asked for the override and is handed the
            // argument; the result is null when the current property is not a rule property
            // source.
            return (GetCurrentProperty() as Properties.IRulePropertySource)?.GetDefaultValueOverrideForRuleProperty(property);
        }
        #endregion // Default value overrides...

        #region Error list support overrides...
        public string ErrorListObjectType => GetGridObject()?.GetGridObjectClassName();
        public string ErrorListObjectName => GetGridObject()?.GetGridObjectInstanceName();
        /// <summary>
        /// This reads the current property directly, so it can be non-null while the type and name
        /// above are null because the property has no owning row.
        /// </summary>
        public string PropertyNamePrefix => GetCurrentProperty()?.DisplayName;
        #endregion // Error list support overrides...
    }
}
