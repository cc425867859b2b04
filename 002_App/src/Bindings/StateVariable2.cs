/*
 * Holds one state variable definition together with its design-time value, serves it to the
 * property grid and autocomplete, and creates the runtime StateInstance for each run space. The
 * value text goes through ResolveValue, which produces one of three results: a numeric override, a
 * reference to a numeric property (Choice), or neither, in which case the definition's own value
 * applies. GetNumericValue gives the design-time number. EvaluateValue, which the value operations
 * call for initial values, evaluates the referenced property in the run space when Choice is set.
 * CreateStateRunSpace picks a concrete state class from the data type and the dimensions, then
 * initializes it before returning.
 */
using System;
using System.Collections.Generic;

using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Storage;

namespace Bindings {
    internal class StateVariable2 : IGridItemPropertySource, IAutoCompleteProvider {
        /// <summary>
        /// Replaced through SetDefinition; the definition's SortOrder is the index used both here
        /// and by StateInstance to locate the runtime state.
        /// </summary>
        public StateVariableDefinition Definition;
        public StateTableList Context;
        protected string Text;
        /// <summary>
        /// Null means the definition's value applies; it is set by numeric text or SetNumericValue.
        /// </summary>
        private double? overrideValue;
        /// <summary>
        /// When non-null, EvaluateValue evaluates this property instead of using the stored number.
        /// </summary>
        public NumericProperty Choice;

        public StateVariable2(StateVariableDefinition definition, StateTableList context) {
            this.Context = context;
            this.Definition = definition;
            this.Choice = null;
            this.overrideValue = null;
        }
        #region access state property
        internal void SetDefinition(StateVariableDefinition definition) {
            this.Definition = definition;
        }
        #endregion

        #region Value routines
        virtual protected void OnValueChanged() {
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetNumericValue(double value) {
            this.overrideValue = value;
            this.Choice = null;
            this.OnValueChanged();
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double GetNumericValue() {
            // An override wins over the definition's value until ResolveValue clears it with empty
            // text or a property reference.
            if (this.overrideValue.HasValue) {
                return this.overrideValue.Value;
            }
            return Definition.GetValueInUnits();
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Dorvetec.DorvetecEnums.UnitType GetUnitType() {
            // The unit type is resolved against the property group of the source element.
            return Definition.ResolveUnitType(Context.Source.propertyGroup);
        }
        #endregion

        #region grid item methods
        private double GetGridDouble() {
            return this.GetNumericValue();
        }
        /// <summary>
        /// The three grid setters store the value, then tell the source element only when both
        /// Context and Source exist.
        /// </summary>
        private void SetGridDouble(double value) {
            this.SetNumericValue(value);
            if (Context != null && Context.Source != null) {
                Context.Source.NotifyStateInstanceValueChanged();
            }
        }

        private int GetGridInteger() {
            // The cast truncates toward zero, so 2.7 shows as 2 and -2.7 as -2.
            return (int)this.GetNumericValue();
        }
        private void SetGridInteger(int value) {
            this.SetNumericValue(value);
            if (Context != null && Context.Source != null) {
                Context.Source.NotifyStateInstanceValueChanged();
            }
        }

        private bool GetGridBoolean() {
            return this.GetNumericValue() != 0;
        }
        private void SetGridBoolean(bool value) {
            // True is stored as 1.0 and false as 0; on reading, any nonzero value is true.
            this.SetNumericValue(value ? 1.0 : 0);
            if (Context != null && Context.Source != null) {
                Context.Source.NotifyStateInstanceValueChanged();
            }
        }
        public virtual string[] GetListValues() {
            return null;
        }
        /// <summary>
        /// Real, Integer and Boolean each get a grid item bound to the matching getter and setter
        /// pair.
        /// </summary>
        public virtual TreeItem GetGridItemProperties(ContextFlags flags) {
            switch (Definition.DataType) {
                case Dorvetec.DorvetecEnums.NumericDataType.Real:
                    return new TreeItem(Definition.RawName, ResourceStrings.CategoryName_General, GetNumericValue(), Definition.CurrentValue, Dorvetec.PropertyGridFeel.none, Definition.DisplayName, Definition.Description, new DelegatedProperty<double>(GetGridDouble, SetGridDouble));
                case Dorvetec.DorvetecEnums.NumericDataType.Integer:
                    return new TreeItem(Definition.RawName, ResourceStrings.CategoryName_General, GetNumericValue(), Definition.CurrentValue, Dorvetec.PropertyGridFeel.none, Definition.DisplayName, Definition.Description, new DelegatedProperty<int>(GetGridInteger, SetGridInteger));
                case Dorvetec.DorvetecEnums.NumericDataType.Boolean:
                    return new TreeItem(Definition.RawName, ResourceStrings.CategoryName_General, GetNumericValue() != 0, Definition.CurrentValue, Dorvetec.PropertyGridFeel.none, Definition.DisplayName, Definition.Description, new DelegatedProperty<bool>(GetGridBoolean, SetGridBoolean));
            }
            // Every other data type, including DateTime, reaches this throw.
            throw new InvalidOperationException();
        }
        public virtual void AlternateGetGridItemProperties(ContextFlags flags, TreeItemList items) {
            return;
        }
        #endregion

        #region expression methods
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetText() {
            return Text;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public virtual void SetText(string text) {
            this.Text = text;
            this.ResolveValue();
        }

        /// <summary>
        /// Returns null on success or a localized error message. Empty text clears only the
        /// override and leaves Choice as it was; a failed lookup keeps the previous override.
        /// </summary>
        public string ResolveValue() {
            string stripped = this.StripSpaces(Text);
            if (stripped == "") {
                this.overrideValue = null;
            }
            else {
                double value;
                // The spaces are already stripped and the invariant culture is used, so "1 000.5"
                // parses as 1000.5 and "1e3" as 1000, while "1,5" fails and is treated as a
                // property name.
                if (double.TryParse(stripped, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out value)) {
                    this.overrideValue = value;
                    this.Choice = null;
                    return null;
                }
                else {
                    // The name comparison is exact and case-sensitive, and the first matching root
                    // property decides: a non-numeric match sets Choice to null and returns an
                    // error, while a numeric match sets Choice and clears the override.
                    foreach (PropertyDefinition prop in Context.Source.Parent.GetRootPropertyGroup().GetDefinitionCursor()) {
                        if (prop.Name == stripped) {
                            this.Choice = prop as NumericProperty;
                            if (this.Choice == null) {
                                return ResourceStrings.StateErrorInvalidPropertyReference();
                            }
                            else {
                                this.overrideValue = null;
                                return null;
                            }
                        }
                    }
                    return ResourceStrings.StateErrorPropertyNameNotFound();
                }

            }
            return null;
        }

        /// <summary>
        /// Only the space character U+0020 is removed, by compacting the array in place; tabs and
        /// other whitespace stay, so " a b " becomes "ab".
        /// </summary>
        public string StripSpaces(string text) {
            if (text == "") {
                return "";
            }
            //remove all of the spaces from the string.
            char[] chars = text.ToCharArray();
            int count = 0;
            foreach (char c in chars) {
                if (c != ' ') {
                    chars[count++] = c;
                }
            }

            string result = new string(chars, 0, count);
            return result;
        }

        public double EvaluateValue(ObjectRunSpace runSpace) {
            if (Choice != null) {
                // The property group entry at the referenced index must be a
                // UnitizedNumericProperty or the cast throws; it is evaluated against the parent
                // run space.
                return (double)(((UnitizedNumericProperty)runSpace.ElementDefinition.propertyGroup[Choice.PropertyIndex]).Evaluate(null, runSpace.ParentRunSpace));
            }
            return this.GetNumericValue();
        }
        #endregion

        #region CState Methods
        /// <summary>
        /// Returns null when the run space is neither the source element's own run space nor an
        /// ObjectRunSpace in which the element finds one.
        /// </summary>
        public StateInstance GetStateInstance(ElementRunSpace runSpace) {
            ModelElement element = Context.Source;
            ElementRunSpace elementRunSpace = null;
            if (runSpace.ElementDefinition == element) {
                // Element is directly on the model
                elementRunSpace = runSpace;
            }
            else {
                ObjectRunSpace objectRunSpace = runSpace as ObjectRunSpace;
                if (objectRunSpace != null) {
                    elementRunSpace = element.FindRunSpace(objectRunSpace);
                }
            }

            if (elementRunSpace != null) {
                return elementRunSpace.StateRunSpaces[Definition.SortOrder];
            }
            return null;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected bool HasRunSpaceDependencies() {
            return Definition.GetDimensionCount() > 0 || Definition.GetBoundName() != null;
        }
        /// <summary>
        /// Integer gives IntegerArrayInitializer or IntegerCell, and Boolean gives
        /// BooleanArrayInitializer or BooleanColumn. DateTime uses double or DateTime storage
        /// depending on the run context flag. Every other data type, including Real, gives
        /// DoubleArrayState or DoubleState.
        /// </summary>
        public virtual StateInstance CreateStateRunSpace(ElementRunSpace runSpace) {
            StateInstance state = null;
            switch (this.Definition.DataType) {
                case Dorvetec.DorvetecEnums.NumericDataType.Integer: {
                        if (this.HasRunSpaceDependencies()) {
                            state = new IntegerArrayInitializer(this, runSpace);
                        }
                        else {
                            state = new IntegerCell(this, runSpace);
                        }
                        break;
                    }
                case Dorvetec.DorvetecEnums.NumericDataType.Boolean: {
                        if (this.HasRunSpaceDependencies()) {
                            state = new BooleanArrayInitializer(this, runSpace);
                        }
                        else {
                            state = new BooleanColumn(this, runSpace);
                        }
                        break;
                    }
                case Dorvetec.DorvetecEnums.NumericDataType.DateTime: {
                        if (this.HasRunSpaceDependencies()) {
                            if (runSpace.GetRunContext().UseDoubleStorageForDateTimeStates()) {
                                state = new NullableDoubleArrayInitializer(this, runSpace);
                            }
                            else {
                                state = new NullableDateTimeArrayInitializer(this, runSpace);
                            }
                        }
                        else {
                            if (runSpace.GetRunContext().UseDoubleStorageForDateTimeStates()) {
                                state = new NullableDoubleColumn(this, runSpace);
                            }
                            else {
                                state = new NullableDateTimeColumn(this, runSpace);
                            }
                        }
                        break;
                    }
                default: {
                        if (this.HasRunSpaceDependencies()) {
                            state = new DoubleArrayState(this, runSpace);
                        }
                        else {
                            state = new DoubleState(this, runSpace);
                        }
                        break;
                    }
            }
            // The state is initialized before it is returned, so callers never receive an
            // uninitialized instance.
            state.InitializeStateImpl(StateInstance.InitializationMode.Initial);
            return state;
        }
    #endregion

        /// <summary>
        /// Both autocomplete members pass straight through to the definition.
        /// </summary>
        public IAutoCompleteProvider GetAutoCompleteObject(string text, AutoCompleteOptions options, Storage.ObjectDefinition definition) {
            return Definition.GetAutoCompleteObject(text, options, definition);
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, Storage.ObjectDefinition definition) {
            Definition.GetAutoCompleteChoices(choices, options, definition);
        }
    }

}
