/*
 * Wraps a user-typed expression as an input parameter: setting the text compiles it against the
 * owning definition, flags or clears a property error on the owner, and requests validation only
 * when the text actually changes. When the compile succeeds, the compiled node supplies the
 * display text, the run-time sample values and the change listener. When it fails, the raw text is
 * kept and sampling yields ExpressionValue.Any. XML loading registers the element with the
 * definition's index helper and then feeds the stored body through the same setter, so a loaded
 * expression is compiled exactly as an edited one.
 */
using System.Xml;

using Dorvetec;
using Dorvetec.DorvetecEnums;

using Expressions2;
using Localization;
using PropertyGrid;
using ComponentExtensions;
using Scheduling;
using Calendars;
using Properties2;
using Bindings;
using Storage;
using Xml;
using Properties;
using Hosting;
using ObjectDefinition = Storage.ObjectDefinition;
using UnitConversions = ComponentExtensions.UnitConversions;
using ExecutionContext = Calendars.ExecutionContext;

namespace UnitProperties
{
    class ExpressionElement : InputParameter
    {
        public ExpressionElement(ObjectDefinition definition) : base(definition)
        {
        }

        protected override string NamePrefix
        {
            get { return "Expression"; }
        }

        public override string ObjectType
        {
            get
            {
                return ResourceStrings.InputParameterExpressionClassName();
            }
        }

        public override int IconIndex
        {

            get
            {
                return 17;
            }
        }


        public override string GetGridObjectClassName()
        {
            return ResourceStrings.InputParameterExpressionClassName();
        }

        /// <summary>
        /// The getter prefers the compiled node's ToString over the raw text, so the text that is
        /// displayed, summarised and saved can be the compiler's rendering of the input rather than
        /// the exact characters typed.
        /// </summary>
        public string ExpressionText
        {
            get
            {
                if (compiledExpression != null)
                { return compiledExpression.ToString(); }
                return rawExpression;
            }
            set
            {
                // Captured before the field is overwritten: recompilation and the Summary
                // notification happen on every assignment, but ApplyChanges with the Validation
                // flag runs only when the new text differs from the stored text.
                var changed = rawExpression != value;

                rawExpression = value;
                // Both results are reset before compiling, so if Compile throws, neither the
                // previous expression nor its error survives.
                compiledExpression = null;
                compileError = null;
                compiledExpression = ExpressionCompiler.Compile(rawExpression, GetOwner(), true, true, true, out compileError);
                // A null result marks this property as in error on the owner; the detailed message
                // the grid shows comes from compileError through GetCompileError.
                if (compiledExpression == null)
                {
                    GetOwner().SetPropertyError(this, ResourceStrings.ExpressionFunctionExpression());
                }
                else if (compiledExpression != null)
                {
                    GetOwner().ClearPropertyError(this, ResourceStrings.ExpressionFunctionExpression());
                }
                if (changed)
                {
                    GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
                }
                OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
            }
        }

        public override string Summary
        {
            get { return ExpressionText; }
        }

        public override bool IsHistogramable
        {
            get { return false; }
        }

        public override string Description
        {
            get { return ExpressionText ?? string.Empty; }
        }

        protected override void AddAdditionalProperties(TreeItemList items)
        {
            var group = items.FindOrAdd(ResourceStrings.CategoryName_Value);
            // The expression row edits with auto-complete, reads and writes through
            // ExpressionText, and reports compileError as its error text.
            var expressionItem = new TreeItem(ResourceStrings.InputParameterExpressionExpression(), group, ExpressionText, string.Empty, PropertyGridFeel.editWithAutoComplete, ResourceStrings.InputParameterExpressionExpressionDesc(),
                new DelegatedProperty<string>(GetExpressionText, SetExpressionText, null, null, GetCompileError, null, null, null, null));
            items.Add(expressionItem);

            // The units row hangs under the expression row; its default text is the unit name for
            // id 0 of the current unit type, and its choices come from the unit type and the
            // owner's currency settings.
            var unitsItem = new TreeItem(ResourceStrings.Units(), expressionItem, UnitConversions.UnitName(UnitType, GetUnits()), UnitConversions.UnitName(UnitType, 0),
                PropertyGridFeel.list, ResourceStrings.UnitsDescription(), new DelegatedProperty<string>(GetUnitsText, SetUnitsText, null, GetUnitChoices, null, HasUnitType, null, null, null));
            items.Add(unitsItem);
        }

        public override IParentChangeListener ChildObjectChangeListener
        {
            // A new listener is built from the current compiled node on every read, so after a
            // recompile a listener fetched earlier still refers to the replaced node.
            get { return ReferenceUpdateFactory.Create(compiledExpression, OnParentChanged, OnRefresh); }
        }

        protected override ExpressionValue GetSampleValueCore(ExecutionContext context, ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace element, LogExpressions.ElementRunSpace parentElement, bool useMean, Calendars.UnitConversions conversions, IErrorReporter errorReporter)
        {
            // Empty or invalid text leaves no compiled node, which yields Any; otherwise the node
            // is evaluated in the run spaces and converted with this element's unit type and
            // selected units.
            if (compiledExpression != null)
            {
                return compiledExpression.GetForeignExpressionValue(context, objectRunSpace, element, parentElement, UnitType, GetUnits(), conversions, useMean, errorReporter);
            }
            return ExpressionValue.Any;
        }
        public override string XmlElementName
        {
            get
            {
                return ElementName;
            }
        }

        public override void WriteXmlBody(XmlWriter writer)
        {
            writer.WriteStartElement(ExpressionElementName);
            writer.WriteString(ExpressionText);
            writer.WriteEndElement();
        }

        public override bool ReadXmlBody(XmlReader reader, XmlReadContext context)
        {
            return XmlFormatter.ReadSimpleElement(reader, ExpressionElementName, null, ReadExpressionBody);
        }
        /// <summary>
        /// Returns null when the reader is on a different element so the caller can try other
        /// types; the element is added to the index helper before ReadXml, so it is registered
        /// while its body loads.
        /// </summary>
        internal static ExpressionElement CreateFromXml(XmlReader reader, XmlReadContext context, ObjectDefinition definition)
        {
            if (reader.Name == ElementName)
            {
                var element = new ExpressionElement(definition);
                definition.GetIndexHelper().Add(element);
                element.ReadXml(reader, context);
                return element;
            }
            return null;
        }

        private string GetExpressionText()
        {
            return ExpressionText;
        }

        private void SetExpressionText(string text)
        {
            ExpressionText = text;
        }

        private string GetCompileError()
        {
            return compileError;
        }

        private string GetUnitsText()
        {
            return UnitConversions.UnitName(UnitType, GetUnits());
        }

        private void SetUnitsText(string text)
        {
            SetUnits(UnitConversions.FindUnitId(UnitType, text, false));
        }

        private string[] GetUnitChoices()
        {
            return UnitConversions.UnitNames(UnitType, GetOwner().GetCurrencySettings(), UnitConversions.UnitNameStyle.Default);
        }

        private bool HasUnitType()
        {
            return UnitType != default(UnitType);
        }

        /// <summary>
        /// Reassigning the current text forces a recompile against the owner, re-resolving names
        /// that changed in the parent and refreshing the error flag; OnRefresh does the same.
        /// </summary>
        private void OnParentChanged(ChangeScope scope)
        {
            ExpressionText = ExpressionText;
        }

        private void OnRefresh(RefreshReason reason)
        {
            ExpressionText = ExpressionText;
        }

        private bool ReadExpressionBody(XmlReader reader)
        {
            // The body is read through ReadBinaryData and passed to SetExpressionFromXml, which
            // assigns ExpressionText and therefore compiles on load.
            return XmlFormatter.ReadBinaryData(reader, SetExpressionFromXml);
        }
        private void SetExpressionFromXml(string text)
        {
            ExpressionText = text;
        }
        /// <summary>
        /// Null whenever the last compile failed or no text was set; the ExpressionText getter,
        /// sampling and the change listener all depend on it.
        /// </summary>
        private IExpressionNode compiledExpression;
        private string rawExpression;
        /// <summary>
        /// Out-value of the last Compile call; it may be null on success.
        /// </summary>
        private string compileError;
        private const string ElementName = "InputParameterExpression";
        private const string ExpressionElementName = "Expression";
    }
}
