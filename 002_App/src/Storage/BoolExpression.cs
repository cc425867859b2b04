/*
 * Keeps a true/false setting as text, a cached bool and a numeric value of 1.0 or 0.0, so it can
 * be read both as a flag and as a number. CompileValue parses the text into both forms, and
 * SetBooleanValue sets them directly. HasTrueValue and ResolveBooleanValue return the cached bool
 * unless the text names another property; in that case the stored number of that property decides.
 */
using ModelElements;
using PropertyGrid;
using PropertyGrid2;
using Bindings;
using Calendars;
using ComponentExtensions;
using Localization;
using Properties2;
using Dorvetec;
using ExecutionContext = Calendars.ExecutionContext;


namespace Storage
{
    class BoolExpression : UnitizedNumericProperty, IGridItemPropertySource
    {
        /// <summary>
        /// Cached result of the last compile or SetBooleanValue call; it stays false until one of
        /// them runs.
        /// </summary>
        bool boolValue = false;

        public BoolExpression(BooleanPropertyDefinition iOwner, TableRow propertyDefinition) : base(iOwner, propertyDefinition) { }

        public override TreeItem GetGridItemProperties(ContextFlags converter)
        {
            // The grid row shows the value as a list whose choices come from GetValueList, and
            // edits go through SetDefaultString into StringValue.
            return new TreeItem(GetDefinition().Name, GetDefinition().GetCategory(converter), StringValue, GetDisplayValue(converter), PropertyGridFeel.list, GetDefinition().GetDisplayName(converter), GetDefinition().GetDescription(converter, false), new ReferenceProperty<string>(this, GetDefaultString, SetDefaultString, GetValueList, GetCandidatePropertyReferences));
        }

        public override object GetNativeObject() { return boolValue; }
        public override object GetObjectValue { get { return boolValue; } }
        public override bool CanChangeValueDueToDefaultChange { get { return true; } }

        public override string CompileValue()
        {
            ClearError();
            // Reset first so that a reference or invalid text leaves the flag false instead of
            // keeping the previous value.
            boolValue = false;
            string text = NormalizeValue(StringValue);
            // A reference compiles without error and leaves StoredDouble untouched, because its
            // value is looked up later, when it is read.
            if (IsPropertyReference<NumericProperty>(text, PropertyInstance.LookupScope.Default))
            {
                return null;
            }
            // Matched on the normalized text, ignoring case, so "true" and "TRUE" both pass.
            if (StringExtensions.IsSameIgnoreCase(text, "True"))
            {
                StoredDouble = 1.0;
                boolValue = true;
                return null;
            }
            if (StringExtensions.IsSameIgnoreCase(text, "False"))
            {
                StoredDouble = 0.0;
                boolValue = false;
                return null;
            }
            // Any other text, such as "yes" or "1", is a syntax error, and boolValue stays false.
            return ResourceStrings.ErrorInvalidSyntax();
        }

        /// <summary>
        /// Keeps StoredDouble in step with the flag: true gives 1.0 and false gives 0.0.
        /// </summary>
        public void SetBooleanValue(bool value)
        {
            boolValue = value;
            if (boolValue)
            {
                StoredDouble = 1.0;
                return;
            }
            StoredDouble = 0.0;
        }

        public bool HasTrueValue()
        {
            // The referenced setting is read directly only when it is a value of the same owner.
            // Only exactly 1.0 counts as true, so 0.5 reads as false.
            if (IsAReference())
            {
                UnitizedNumericProperty tt = OwningRow?.FindProperty(ReferenceName, true) as UnitizedNumericProperty;
                if (tt != null)
                {
                    return tt.GetStoredDouble() == 1.0;
                }
            }
            return boolValue;
        }

        public bool ResolveBooleanValue(ExecutionContext param, ObjectRunSpace propStorageType)
        {
            // Unlike HasTrueValue, a reference that fails to resolve gives false here rather than
            // the cached flag.
            if (!IsAReference()) return boolValue;
            UnitizedNumericProperty tt = ResolveReference(propStorageType) as UnitizedNumericProperty;
            return tt != null && tt.GetStoredDouble() == 1.0;
        }

        private string GetDefaultString()
        {
            return StringValue;
        }

        private void SetDefaultString(string value)
        {
            StringValue = value;
        }

        private string[] GetValueList()
        {
            return GetListValues();
        }
    }
}
