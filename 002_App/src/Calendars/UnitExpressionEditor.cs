/*
 * Manages one expression-valued setting of an object definition along with an optional unit of
 * measure, and exposes both to a property grid, to XML storage and to runtime error reporting.
 * Assigning ExpressionText compiles the text against the object definition and records any compile
 * error. It also fires the change callback when the text differs, and marks or clears the grid
 * object's property error under the editor's label. The unit is held as an integer code. The unit
 * type is not stored but read through the getUnitType callback on each use, so unit rows,
 * reference candidates and defaults follow whatever that callback returns at the time.
 * AddPropertyItems builds grid rows whose delegates route edits back through the same setters, and
 * ReadXml/WriteXml persist the text with a Units attribute.
 */
using Expressions2;
using Xml;
using Schedules;
using Localization;
using Constraints;
using PropertyGrid2;
using PropertyGrid;
using Properties;
using ComponentExtensions;
using Properties2;
using LogExpressions;
using Storage;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Drawing;
using System.Xml;
using ModelElements;

namespace Calendars
{
    class UnitExpressionEditor : IErrorReporter
    {
        /// <summary>
        /// Optional; when null, the ExpressionText setter skips marking or clearing property
        /// errors.
        /// </summary>
        private readonly IGridObject gridObject;

        private readonly ObjectDefinition objectDefinition;

        /// <summary>
        /// Passed to the compiler as the parent-reference permission; together with the owner flag
        /// it decides whether the grid row offers reference candidates.
        /// </summary>
        private readonly bool allowParentReference;

        private readonly bool allowOwnerReference;

        /// <summary>
        /// Invoked on every use rather than cached, so a change in the unit type is seen by the
        /// next call.
        /// </summary>
        private readonly Func<UnitType> getUnitType;

        /// <summary>
        /// Optional; receives the new unit code after each SetUnitFromText.
        /// </summary>
        private readonly Action<int> unitTypeSetAction;

        /// <summary>
        /// Identifies this expression both in property-error marks on the grid object and in the
        /// text of error messages.
        /// </summary>
        private readonly string label;

        private readonly Action changedAction;

        private readonly ServiceContainer services;

        /// <summary>
        /// Only meaningful together with the current unit type; 0 is the default for every type
        /// except currency.
        /// </summary>
        private int unitCode;

        /// <summary>
        /// Compiled form of the text; null when the text is null or compilation failed.
        /// </summary>
        private IExpressionNode expression;

        /// <summary>
        /// Only stored and handed to the grid row as its second value; it is never parsed here.
        /// </summary>
        private string unitsText = string.Empty;

        private string expressionText;

        /// <summary>
        /// Compile error from the last text assignment; null after a successful compile or a null
        /// assignment.
        /// </summary>
        private string errorText;

        /// <summary>
        /// When true, blank text makes ExpressionDisplay return a required-value message.
        /// </summary>
        private bool useUnits;

        [System.Runtime.CompilerServices.SpecialName]
        public string GetLabel()
        {
            return this.label;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetUnitCode()
        {
            return this.unitCode;
        }

        /// <summary>
        /// Every field is assigned before ResetUnitDefault runs, because that call invokes
        /// getUnitType and, for currency, reads the definition's currency settings.
        /// </summary>
        public UnitExpressionEditor(ObjectDefinition definition, bool referenceParent, bool referenceOwner, IGridObject gridObject, Func<UnitType> getUnitType, Action<int> unitTypeSetAction, ServiceContainer services, string label = "Expression", Action changedAction = null)
        {
            this.objectDefinition = definition;
            this.allowParentReference = referenceParent;
            this.allowOwnerReference = referenceOwner;
            this.gridObject = gridObject;
            this.getUnitType = getUnitType;
            this.unitTypeSetAction = unitTypeSetAction;
            this.label = label;
            this.changedAction = changedAction;
            this.services = services;
            this.ResetUnitDefault();
        }

        public void SetUnitFromText(string text, UnitType unitType)
        {
            // The lookup uses the unit type supplied by the caller, and the resulting code is then
            // reported to the optional callback.
            this.unitCode = ComponentExtensions.UnitConversions.FindUnitId(unitType, text, false);
            this.unitTypeSetAction?.Invoke(this.unitCode);
        }

        public string FormatUnit(UnitType unitType)
        {
            return ComponentExtensions.UnitConversions.UnitName(unitType, this.unitCode);
        }

        internal void ResetUnitDefault()
        {
            // Currency defaults to the definition's default currency code; any other unit type
            // falls back to code 0.
            if (this.getUnitType.Invoke() == UnitType.Currency)
            {
                this.unitCode = this.objectDefinition.GetCurrencySettings().CurrencyFilter.DefaultCurrencyCode;
                return;
            }
            this.unitCode = 0;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetUnitsText()
        {
            return this.unitsText;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetUnitsText(string text)
        {
            this.unitsText = text;
        }

        public string ExpressionText
        {
            get
            {
                // Once compilation succeeded, the node's ToString rendering is returned instead of
                // the raw input, so callers see the compiler's form of the text.
                if (this.expression != null)
                {
                    return this.expression.ToString();
                }
                return this.expressionText;
            }
            set
            {
                // Compared before overwriting so the change callback fires only for a different
                // value; assigning the same text still recompiles and refreshes the error mark.
                bool changed = expressionText != value;
                expressionText = value;
                // Cleared first so that a null assignment leaves no stale error from earlier text.
                errorText = null;

                if (expressionText != null)
                {
                    // Compiles with the owner and parent reference permissions; any failure
                    // message is written into errorText.
                    expression = ExpressionCompiler.Compile(expressionText, objectDefinition, allowOwnerReference, allowParentReference, true, out errorText);
                }
                else
                {
                    expression = null;
                }

                if (changed)
                {
                    changedAction?.Invoke();
                }

                // A null expression, whether from null text or a failed compile, marks the grid
                // property in error under the label; a compiled expression clears that mark.
                if (gridObject != null)
                {
                    if (expression == null)
                    {
                        objectDefinition.SetPropertyError(gridObject, label);
                    }
                    else
                    {
                        objectDefinition.ClearPropertyError(gridObject, label);
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetUseUnits()
        {
            return this.useUnits;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetUseUnits(bool value)
        {
            this.useUnits = value;
        }

        public string ExpressionDisplay
        {
            get
            {
                // A compile error takes priority. Otherwise a message is produced only when units
                // are in use and the text is blank. For example, useUnits true with text "  "
                // gives the formatted required-value message containing the label, while useUnits
                // false gives null.
                string text = this.errorText;
                if (text == null)
                {
                    if (!this.GetUseUnits() || !string.IsNullOrWhiteSpace(this.expressionText))
                    {
                        return null;
                    }
                    return string.Format(ResourceStrings.ExpressionRequiredValue(), this.label);
                }
                return text;
            }
        }

        public IExpressionNode ExpressionObject
        {
            get
            {
                return this.expression;
            }
        }

        /// <summary>
        /// Adds the expression row and, unless the unit type is None, a child units row whose
        /// value, choices and setter all go through the private unit helpers.
        /// </summary>
        public void AddPropertyItems(TreeItemList items, TreeItem parent, string name, string description, string unitsName, string unitsDescription, Func<bool> isEnabled)
        {
            string text = name;
            TreeItem father = parent;
            string value = this.ExpressionText;
            string value2 = this.GetUnitsText();
            // The expression row offers autocomplete, and its delegates route edits through
            // ExpressionText, so every edit recompiles and updates the error mark.
            PropertyGridFeel feel = PropertyGridFeel.editWithAutoComplete;
            string itemDescription = description;
            ExpressionPropertyItem root = new ExpressionPropertyItem(this, new Func<string>(this.GetExpressionText), new Action<string>(this.SetExpressionText), new Func<string>(this.GetErrorText), isEnabled);
            root.SetShowErrors(true);
            TreeItem item = new TreeItem(text, father, value, value2, feel, itemDescription, root);
            items.Add(item);
            // With no unit type there is nothing to choose, so the units row is left out.
            if (this.getUnitType.Invoke() == UnitType.None)
            {
                return;
            }
            // Units row: it shows the current code's name, uses the name of code 0 as its second
            // value and takes its choices from GetUnitNames. HasUnitType sits in the slot where
            // the expression row passes isEnabled.
            items.Add(new TreeItem(unitsName, item, this.FormatUnit(this.getUnitType.Invoke()), ComponentExtensions.UnitConversions.UnitName(this.getUnitType.Invoke(), 0), PropertyGridFeel.list, unitsDescription, new DelegatedProperty<string>(new Func<string>(this.GetUnitName), new Action<string>(this.SetUnitName), (NameValidatorHandler<string>)null, new Func<string[]>(this.GetUnitNames), (Func<string>)null, new Func<bool>(this.HasUnitType), (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
        }

        /// <summary>
        /// With a unit type, only numeric properties are candidates. With UnitType.None, the
        /// predicate admits NumericProperty instances or objects whose type is exactly
        /// PropertyDefinition, so other PropertyDefinition subclasses are excluded.
        /// </summary>
        private ReferenceValue[] GetReferenceValues()
        {
            Type propertyType = typeof(NumericProperty);
            Predicate<PropertyDefinition> predicate = null;
            if (this.getUnitType.Invoke() == UnitType.None)
            {
                propertyType = typeof(PropertyDefinition);
                predicate = property => property is NumericProperty || property.GetType() == typeof(PropertyDefinition);
            }
            return PropertyInstance.GetCandidatePropertyReferences(this.objectDefinition, propertyType, predicate, (RepeatingPropertyDefinition)null, true);
        }

        public void WriteXml(XmlWriter writer, string elementName, UnitType unitType)
        {
            // Blank or null text writes no element at all.
            if (!string.IsNullOrWhiteSpace(this.ExpressionText))
            {
                writer.WriteStartElement(elementName);
                // A zero unit type writes no Units attribute.
                if (unitType != 0)
                {
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "Units", ComponentExtensions.UnitConversions.UnitName(unitType, this.GetUnitCode()));
                }

                // Reads through the getter, so a compiled expression is written in its rendered
                // form rather than as the raw input.
                writer.WriteString(this.ExpressionText);
                writer.WriteEndElement();
            }
        }

        public bool ReadXml(XmlReader reader, string elementName, UnitType unitType)
        {
            // The first callback handles the element's attributes and the second its body. The
            // body goes through the ExpressionText setter, so loading compiles the text and may
            // fire the change callback.
            return XmlFormatter.ReadSimpleElement(reader, elementName, delegate (XmlReader attributeReader)
            {
                XmlFormatter.ReadBoolAttribute(reader, "Units", delegate (string units)
                {
                    this.SetUnitFromText(units, unitType);
                });
                // A currency expression that still has code 0 after the attributes are read takes
                // the definition's default currency.
                if (this.getUnitType.Invoke() == UnitType.Currency && this.unitCode == 0)
                {
                    this.ResetUnitDefault();
                }
            }, delegate (XmlReader bodyReader)
            {
                // The callback returns true after assigning the element's text.
                this.ExpressionText = bodyReader.ReadString();
                return true;
            });
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double GetStaticValue()
        {
            // NaN indicates there is no compiled expression to take a static value from.
            if (this.expression != null)
            {
                return this.expression.StaticValue;
            }
            return double.NaN;
        }

        public string ExpressionCaption
        {
            get
            {
                return this.expression?.ReferencedName;
            }
        }

        public void ReportError(string details, ExecutionContext executionContext, ObjectRunSpace runSpace, ElementRunSpace foreignElementRunSpace)
        {
            // The explicit execution context is preferred, and the run space is used when it is
            // null. The message is the label-based headline, a blank line, then the details.
            ExecutionContext message = executionContext ?? runSpace;
            ErrorReporter.ReportErrorDetailed(message, (Bindings.ObjectInstance)null, (PropertyInstance)null, string.Format(ResourceStrings.RuntimeErrorUnableToGetValueOfProperty(), this.label) + "\n\n" + details, foreignElementRunSpace);
        }

        public IExpressionNode ExpressionEvaluator
        {
            get
            {
                return this.expression;
            }
        }

        private string GetExpressionText()
        {
            return this.ExpressionText;
        }

        private void SetExpressionText(string text)
        {
            ExpressionText = text;
        }

        private string GetErrorText()
        {
            return this.ExpressionDisplay;
        }

        private string GetUnitName()
        {
            return this.FormatUnit(this.getUnitType.Invoke());
        }

        private void SetUnitName(string text)
        {
            SetUnitFromText(text, getUnitType.Invoke());
        }

        private string[] GetUnitNames()
        {
            return ComponentExtensions.UnitConversions.UnitNames(this.getUnitType.Invoke(), (ICurrencyFilterProvider)this.objectDefinition.GetCurrencySettings(), ComponentExtensions.UnitConversions.UnitNameStyle.Default);
        }

        /// <summary>
        /// Evaluated live, so the units row follows the current unit type.
        /// </summary>
        private bool HasUnitType()
        {
            return this.getUnitType.Invoke() != UnitType.None;
        }

        private sealed class ExpressionPropertyItem : DelegatedProperty<string>, IParentReferenceSource
        {
            private readonly UnitExpressionEditor owner;

            public bool CanReferenceParent
            {
                get
                {
                    // Either permission is enough for the grid to ask for reference candidates.
                    return this.owner.allowParentReference || this.owner.allowOwnerReference;
                }
            }

            public ExpressionPropertyItem(UnitExpressionEditor owner, Func<string> getter, Action<string> setter, Func<string> getError, Func<bool> isEnabled)
                : base(getter, setter, (NameValidatorHandler<string>)null, (Func<string[]>)null, getError, isEnabled, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)
            {
                this.owner = owner;
                this.SetShowErrors(true);
            }

            /// <summary>
            /// Returns null when no reference is allowed; otherwise the owner's candidate
            /// properties are returned.
            /// </summary>
            public ReferenceValue[] ReferenceValuesNeeded()
            {
                if (!this.CanReferenceParent)
                {
                    return null;
                }
                return this.owner.GetReferenceValues();
            }
        }
    }
}
