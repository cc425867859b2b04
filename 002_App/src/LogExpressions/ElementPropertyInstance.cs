using System;
using Bindings;
using Properties2;

namespace LogExpressions
{
    /// <summary>
    /// Value of an element reference property: the name of the referenced element and, once
    /// resolved, the element itself.
    /// </summary>
    internal class ElementPropertyInstance : PropertyInstance
    {
        private object referencedElement;

        public ElementPropertyInstance(ElementReferenceProperty definition, TableRow row) : base(definition, row)
        {
        }

        public ElementReferenceProperty GetReferenceDefinition() => (ElementReferenceProperty)BU();

        /// <summary>
        /// Name of the referenced element as typed.
        /// </summary>
        public string GetReferencedName() => StringValue?.Trim();

        /// <summary>
        /// The element the name resolved to; null until resolved or when the name is blank.
        /// </summary>
        public object GetReferencedElement() => referencedElement;

        public object GetValue() => referencedElement;

        /// <summary>
        /// Binds the resolved element; an element whose name differs from the text is refused.
        /// </summary>
        public bool SetReferencedElement(object element, string elementName)
        {
            if (element != null && !string.Equals(elementName, GetReferencedName(), StringComparison.OrdinalIgnoreCase))
                return false;
            referencedElement = element;
            return true;
        }

        /// <summary>
        /// A new name drops the element resolved for the old one.
        /// </summary>
        public override string CompileValue()
        {
            referencedElement = null;
            return base.CompileValue();
        }
    }
}
