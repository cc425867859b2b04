using System;
using Bindings;
using Properties2;

namespace LogExpressions
{
    /// <summary>
    /// Value of an element reference property: the name of the referenced element and, once
    /// compiled, the element of the owning model it names.
    /// </summary>
    internal class ElementPropertyInstance : PropertyInstance
    {
        private ModelElement referencedElement;

        public ElementPropertyInstance(ElementReferenceProperty definition, TableRow row) : base(definition, row)
        {
        }

        public ElementReferenceProperty GetReferenceDefinition() => (ElementReferenceProperty)BU();

        /// <summary>
        /// Name of the referenced element as typed.
        /// </summary>
        public string GetReferencedName() => StringValue?.Trim();

        /// <summary>
        /// The element the name resolved to; null when the name is blank, refers to another
        /// property, or names no element of the expected kind.
        /// </summary>
        public ModelElement GetReferencedElement() => referencedElement;

        public object GetValue() => referencedElement;

        /// <summary>
        /// The element is fixed at design time: the value names an element itself rather than
        /// referring to a parent property (the run space is not needed).
        /// </summary>
        public bool HasConstantValue(Storage.ObjectRunSpace runSpace) => !IsAReference() && referencedElement != null;

        /// <summary>
        /// Resolves the name among the elements of the owning model, limited to the element type
        /// of the definition when it has one.
        /// </summary>
        public override string CompileValue()
        {
            referencedElement = null;
            var name = GetReferencedName();
            if (string.IsNullOrEmpty(name) || name == BU().NullString)
                return BU().RequiredValue && string.IsNullOrEmpty(name) ? Localization.ResourceStrings.ErrorPropertyValueIsRequired() : null;
            if (IsAReference())
                return null;
            var model = GetOwningModel();
            if (model == null)
                return null;
            var elementType = GetReferenceDefinition().ElementReferenceValueType?.ElementType;
            referencedElement = model.FindElement(name, elementType);
            return referencedElement == null ? Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound() : null;
        }
    }
}
