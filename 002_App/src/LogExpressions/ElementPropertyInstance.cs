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
        private Storage.IExportContext2 referencedObject;
        private Experimentation.ProcessInputGridObject inputArguments;
        private Experimentation.ValueGridObject returnValueTargets;

        public ElementPropertyInstance(ElementReferenceProperty definition, TableRow row) : base(definition, row)
        {
        }

        public ElementReferenceProperty GetReferenceDefinition() => (ElementReferenceProperty)GetDefinition();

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
        public bool HasConstantValue(Storage.ObjectRunSpace runSpace) => !IsAReference() && (referencedElement != null || referencedObject != null);

        /// <summary>
        /// The input arguments given with a process reference: one value per input argument of
        /// the process, built by its state variable handler; null unless the value names a
        /// process and the definition allows input arguments.
        /// </summary>
        public Experimentation.ProcessInputGridObject InputArguments() => inputArguments;

        /// <summary>
        /// Where the return values of a referenced process go: one state reference
        /// (ConnectionArgument) per return value of the process, in the order of its return
        /// value rows; null unless the value names a process and the definition allows return
        /// values.
        /// </summary>
        public Experimentation.ValueGridObject Arguments() => returnValueTargets;

        /// <summary>
        /// The input argument values to assign to a token of the referenced process, evaluated
        /// for <paramref name="token"/> in the object whose values hold the instance in effect
        /// (a value naming a parent property is followed); null when there are none.
        /// </summary>
        public Localization.NamedTarget[] GetNamedTargets(Definitions.TokenRunSpace2 token, Storage.ObjectRunSpace runSpace)
        {
            Storage.ObjectRunSpace scope = runSpace;
            ElementPropertyInstance source = ResolveInstance(token, runSpace, ref scope) as ElementPropertyInstance;
            return source?.inputArguments?.ResolveArguments(token, scope);
        }

        /// <summary>
        /// The run space of the referenced element for the object whose values hold the instance
        /// in effect (a value naming a parent property is followed); a null element when the name
        /// does not resolve there.
        /// </summary>
        protected override Expressions2.ExpressionValue GetValueCore(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, bool evaluateExpression)
        {
            Storage.ObjectRunSpace scope = runSpace;
            ElementPropertyInstance source = ResolveInstance(context, runSpace, ref scope) as ElementPropertyInstance;
            if (source?.referencedObject != null)
                return new Expressions2.ExpressionValue(source.referencedObject.FindRunSpace(scope));
            return new Expressions2.ExpressionValue(source?.referencedElement?.FindRunSpace(scope));
        }

        /// <summary>
        /// Keeps the argument and return value objects in step with the referenced element: they
        /// are built for a process (as its definition allows) and dropped otherwise; those of the
        /// same process are kept with their values.
        /// </summary>
        private void UpdateProcessArguments()
        {
            var process = referencedElement as Definitions.ProcessElement;
            var definition = GetReferenceDefinition();
            var inputHandler = process != null && definition.allowProcessInputArguments ? process.GetStateVariableHandler() : null;
            if (inputArguments != null && !ReferenceEquals(inputArguments.Definition, inputHandler))
            {
                inputArguments.DestroyInstance();
                inputArguments = null;
            }
            if (inputArguments == null && inputHandler != null)
                inputArguments = inputHandler.CreateInstance(Name) as Experimentation.ProcessInputGridObject;
            var returnHandler = process != null && definition.allowProcessReturnValues ? process.GetRepeatGroupHandler() : null;
            if (returnValueTargets != null && !ReferenceEquals(returnValueTargets.Definition, returnHandler))
            {
                returnValueTargets.DestroyInstance();
                returnValueTargets = null;
            }
            if (returnValueTargets == null && returnHandler != null)
                returnValueTargets = returnHandler.CreateInstance(Name) as Experimentation.ValueGridObject;
        }

        public override void DestroyInstance()
        {
            base.DestroyInstance();
            inputArguments?.DestroyInstance();
            inputArguments = null;
            returnValueTargets?.DestroyInstance();
            returnValueTargets = null;
        }

        /// <summary>
        /// Resolves the name among the elements of the owning model, limited to the element type
        /// of the definition when it has one, else also among its objects.
        /// </summary>
        public override string CompileValue()
        {
            string error = ResolveReferencedElement();
            UpdateProcessArguments();
            return error;
        }

        private string ResolveReferencedElement()
        {
            referencedElement = null;
            referencedObject = null;
            var name = GetReferencedName();
            if (string.IsNullOrEmpty(name) || name == GetDefinition().NullString)
                return GetReferenceDefinition().RequiredValue && string.IsNullOrEmpty(name) ? Localization.ResourceStrings.ErrorPropertyValueIsRequired() : null;
            if (IsAReference())
                return null;
            var model = GetOwningModel();
            if (model == null)
                return null;
            var elementType = GetReferenceDefinition().ElementReferenceValueType?.ElementType;
            referencedElement = model.FindElement(name, elementType);
            // Processes are elements of the model too, but they are kept in its process list, not
            // among its other elements.
            if (referencedElement == null && (elementType == null || elementType.IsAssignableFrom(typeof(Definitions.ProcessElement))))
                referencedElement = model.Processes.Find(p => p != null && string.Equals(p.InstanceName, name, StringComparison.OrdinalIgnoreCase));
            // A reference of no element type names an object or an element (the steps' specific
            // object): a name that is no element may name an object of the model.
            if (referencedElement == null && elementType == null)
                referencedObject = model.FindFirstModelObject(name);
            return referencedElement == null && referencedObject == null ? Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound() : null;
        }
    }
}
