using System;
using System.Collections.Generic;
using System.Xml;
using Bindings;
using Properties2;

namespace Tables
{
    /// <summary>
    /// Value of a property that picks an add-in rule (a selection rule, steering behavior or
    /// replenishment policy) by name. The chosen rule brings its own properties, held by an
    /// editor instance made from the rule's registrar; the reference is saved by the rule's id so
    /// a renamed rule stays chosen.
    /// </summary>
    internal abstract class RuleBasedProperty<TAdapter, TRegistrar, TDefinition> : PropertyInstance, global::Properties.IRulePropertySource
        where TAdapter : RulePropertyEditor
        where TRegistrar : ObjectDefinition
        where TDefinition : Definitions.PropertyDefinitionBase<TRegistrar>
    {
        private TAdapter element;

        protected RuleBasedProperty(TDefinition definition, TableRow row) : base(definition, row)
        {
        }

        public TDefinition GetRuleDefinition() => (TDefinition)GetDefinition();

        /// <summary>
        /// The id a saved model stores for the chosen rule.
        /// </summary>
        protected abstract Guid GuidOf(TAdapter element);

        /// <summary>
        /// Name of the XML attribute that holds the rule's id.
        /// </summary>
        protected abstract string RuleGuidAttributeName { get; }

        /// <summary>
        /// The editor of the chosen rule, holding the rule's own property values; null when no
        /// rule is chosen or the name matches no registered rule.
        /// </summary>
        public TAdapter GetElement() => element;

        public ObjectInstance InnerRulePropertyBag => element;

        /// <summary>
        /// Resolves the name to a registered rule and makes a new editor for it when the rule
        /// changed; the null choice clears it.
        /// </summary>
        public override string CompileValue()
        {
            var name = StringValue?.Trim();
            if (string.IsNullOrEmpty(name) || name == GetDefinition().NullString)
            {
                SetElement(null);
                return null;
            }
            var registrar = GetRuleDefinition().FindByName(name);
            if (registrar == null)
            {
                SetElement(null);
                return Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
            }
            if (element == null || !ReferenceEquals(element.definition, registrar))
                SetElement(registrar.CreateInstance(name) as TAdapter);
            return null;
        }

        private void SetElement(TAdapter value)
        {
            element = value;
            element?.ShowsProperty(this);
        }

        /// <summary>
        /// The default a rule property takes in this context, from the sub-property defaults of
        /// the rule property's definition; null when there is none.
        /// </summary>
        public string GetDefaultValueOverrideForRuleProperty(PropertyInstance property)
        {
            if (property == null)
                return null;
            var values = GetRuleDefinition().FindValuesFor(OwningRow?.Accessor);
            if (values == null)
                return null;
            foreach (var value in values)
            {
                if (string.Equals(value.Name, property.Name, StringComparison.OrdinalIgnoreCase))
                    return value.Value;
            }
            return null;
        }

        #region Xml
        protected override void WriteAttributesToXML(XmlWriter writer)
        {
            if (element != null)
                writer.WriteAttributeString(RuleGuidAttributeName, GuidOf(element).ToString("B"));
        }

        /// <summary>
        /// The rule's values are written inside the value, after its text.
        /// </summary>
        public override void WriteToXml(XmlWriter writer, Xml.ItemsDocumentWriter documentWriter, HashSet<string> elementsWithoutXmlns)
        {
            writer.WriteStartElement("Property");
            writer.WriteAttributeString("Name", Name);
            WriteAttributesToXML(writer);
            writer.WriteElementString("Value", stringValue ?? string.Empty);
            element?.WriteXml(writer, documentWriter);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads what WriteToXml wrote. A stored id names the rule even when its name changed; a
        /// plain text body is taken as the name.
        /// </summary>
        public override void ReadFromXml(XmlReader reader, Xml.XmlReadContext readContext)
        {
            Guid ruleId;
            var hasId = Guid.TryParse(reader.GetAttribute(RuleGuidAttributeName), out ruleId);
            if (reader.IsEmptyElement)
            {
                reader.Read();
                stringValue = string.Empty;
                ClearError();
                SetError(CompileValue());
                return;
            }
            reader.Read();
            string text = null;
            while (reader.NodeType != XmlNodeType.EndElement && !reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Text)
                {
                    text = reader.Value;
                    reader.Read();
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Value")
                {
                    text = reader.ReadElementContentAsString();
                }
                else if (reader.NodeType == XmlNodeType.Element && element == null && text != null)
                {
                    stringValue = GetDefinition().GetPropertyValueFixup(readContext, text);
                    ClearError();
                    SetError(CompileValue());
                    if (element == null || !element.ReadXml(reader, readContext))
                        reader.Skip();
                }
                else if (reader.NodeType == XmlNodeType.Element && element != null)
                {
                    if (!element.ReadXml(reader, readContext))
                        reader.Skip();
                }
                else
                {
                    reader.Read();
                }
            }
            reader.ReadEndElement();
            if (element == null)
            {
                stringValue = GetDefinition().GetPropertyValueFixup(readContext, text ?? string.Empty);
                ClearError();
                SetError(CompileValue());
            }
            if (hasId && element != null && GuidOf(element) != ruleId)
                SetError(Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound());
        }
        #endregion
    }
}
