using System;

using Bindings;
using ComponentExtensions;
using Expressions2;
using Localization;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using GalteZa;

namespace Storage
{
    /// <summary>
    /// EnumProperty class
    /// </summary>
    internal class EnumGridProperty : UnitizedNumericProperty, IGridItemPropertySource
    {
        public Enum enumValue;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="definition">Definition of the property</param>
        /// <param name="node">Node associated with the property</param>
        public EnumGridProperty(EnumProperty definition, TableRow node)
            : base(definition, node)
        {
            EnumProperty currentDefinition = (EnumProperty)GetDefinition();
            enumValue = currentDefinition.GetDefaultEnumValue();
        }

        /// <inheritdoc />
        public override TreeItem GetGridItemProperties(ContextFlags controller)
        {
            // The grid edits the raw text directly and offers the choice list together with the
            // same-type property references.
            var gridItem = new TreeItem(GetDefinition().Name, GetDefinition().GetCategory(controller), RawValue,
                this.GetDisplayValue(controller), Dorvetec.PropertyGridFeel.list, GetDefinition().GetDisplayName(controller), GetDefinition().GetDescription(controller, false), new ReferenceProperty<string>(this, GetRawValue, SetRawValue,
                                                                                        GetListValueOptions, GetCandidatePropertyReferences));
            return gridItem;
        }

        /// <inheritdoc />
        public override Object GetNativeObject()
        {
            return RawValue;
        }

        /// <inheritdoc />
        public override Object GetObjectValue => enumValue;

        /// <inheritdoc />
        public override void UpdateForNewPropertyDefinition()
        {
            RawValue = GetDefinition().DefaultString;
        }

        /// <inheritdoc />
        public override bool ShouldRecompileWhenGivenNewDefinition => true;

        /// <inheritdoc />
        public override bool CanChangeValueDueToDefaultChange => true;

        /// <inheritdoc />
        public override ReferenceValue[] GetCandidatePropertyReferences()
        {
            return GetCandidatePropertyReferences(typeof(EnumProperty), HasSameEnumType);
        }

        /// <inheritdoc />
        public override string StringValue
        {
            get
            {
                // A reference, or a value that has not been matched to a choice, shows the raw
                // text as typed.
                if (IsAReference() == false && StoredDouble >= 0)
                {
                    var wp = (EnumProperty)GetDefinition();

                    // The bounds check keeps a stale index from a replaced definition from reading
                    // past the end of the list. An enum with aliases lists every name, so the
                    // value's place in the value list (not the value itself) picks its name.
                    var names = wp.ListValues();
                    var values = wp.GetEnumValues();
                    var index = names.Length == values.Length ? Array.IndexOf(values, (int)StoredDouble) : (int)StoredDouble;
                    if (index >= 0 && index < names.Length)
                    {
                        var t = names[index];
                        if (string.IsNullOrEmpty(t) == false)
                        {
                            return t;
                        }
                    }
                }
                return base.RawValue;
            }
            set
            {
                base.RawValue = value;
            }
        }

        /// <inheritdoc />
        public override string CompileValue()
        {
            //can't just clear StringValue because that really only gets restored in CompileValue,
            //also can't just clear in CompileValue because if we're being copied from the currently
            //compiled value will potentially be different from any stored, so need to clear that here first.
            ClearError();

            // Minus one marks "no choice index", which makes StringValue fall back to the raw text
            // until a match below sets a real index.
            StoredDouble = -1;
            var wp = (EnumProperty)GetDefinition();

            //check to see if the user already entered the ints they wanted to use
            //Note: this is done in its own loop because we need to guarantee that numbers have
            //precedence over names so that the user doesn't type 0, find that value is "DEFAULT", and get mad
            //if there is a name and a number that are conflicting  
            var ints = wp.GetEnumValues();
            // Counts through the names in step with the values array, so the list at a name's
            // index is expected to line up with the values array at that same index.
            var count = 0;
            foreach (var val in wp.ListValues())
            {
                // Matching the list entries comes first, so a typed entry found there wins over a
                // declared name that means something else.
                if (StringExtensions.IsSameIgnoreCaseAlt(StoredText, val))
                {
                    StoredDouble = ints[count];
                    // The stored value is converted back to the definition's enum type so that
                    // GetObjectValue returns a typed choice and not a bare number.
                    enumValue = (Enum)Enum.ToObject(wp.GetEnumType(), (int)StoredDouble);
                    return null;
                }
                count++;
            }

            //Remove the enum type name from the value if it is included.
            var enumWithoutEnumTypeName = TrimEnumQualifier(StoredText);

            // An empty value is not allowed
            if (enumWithoutEnumTypeName == "")
            {
                return ResourceStrings.ErrorPropertyValueIsRequired();
            }

            //allow for an expression
            if (IsPropertyReference<EnumProperty>(enumWithoutEnumTypeName, PropertyInstance.LookupScope.DPG))
            {
                return null;
            }

            //if not an expression, check for syntax errors
            if (enumWithoutEnumTypeName.Contains("."))
            {
                return ResourceStrings.ErrorInvalidSyntax();
            }

            // IsDefined compares with case; the earlier list match is the case-insensitive route.
            if (Enum.IsDefined(wp.GetEnumType(), enumWithoutEnumTypeName))
            {
                enumValue = (Enum)Enum.Parse(wp.GetEnumType(), enumWithoutEnumTypeName);
            }
            else
            {
                return ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
            }

            //store of the index of the check above so things like StringValue work as expected
            var names = Enum.GetNames(wp.GetEnumType());
            count = 0;
            foreach (var name in names)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(enumWithoutEnumTypeName, name))
                {
                    StoredDouble = ints[count];
                    break;
                }
                count++;
            }

            return null;
        }

        /// <summary>
        /// Method to return the enumeration value
        /// </summary>
        /// <param name="context">Execution context</param>
        /// <param name="runSpace">Object run space</param>
        /// <returns>Enumeration</returns>
        public Enum GetEnumValue(Calendars.ExecutionContext context, ObjectRunSpace runSpace)
        {
            return GetEnumValueAt(context, runSpace, -1);
        }

        /// <summary>
        /// Method to return the enumeration value at the index specified
        /// </summary>
        /// <param name="context">Execution context</param>
        /// <param name="runSpace">Object run space</param>
        /// <param name="index">Index position of array</param>
        /// <returns>Enumeration</returns>
        public Enum GetEnumValueAt(Calendars.ExecutionContext context, ObjectRunSpace runSpace, int index)
        {
            // A text that compiled to one of the choices is that choice (CompileValue matches the
            // choices before it looks for a property reference), even where it also names a
            // property, as SetRow's choice ObjectOrElement names the step's own reference.
            return StoredDouble >= 0 ? enumValue : (Enum)ResolveObjectValue(context, runSpace, index);
        }

        /// <inheritdoc />
        public override double GetDoubleValue(IExecutionContext context)
        {
            Calendars.ExecutionContext resultToken = null;
            ObjectRunSpace errorToken = null;
            // Minus one is used when no execution context is available, the same as GetEnumValue.
            int index = -1; //Can get called out of context

            //Context can be null
            var casted = context as ExecutionContextBase;
            if (casted != null)
            {
                casted.CheckThreadAffinity();
                resultToken = casted.GetModelEntity();
                errorToken = casted.GetParentComponent();
                casted.GetForeignComponent();
                index = casted.GetScopeDepth();
            }

            var enumerationValue = GetEnumValueAt(resultToken, errorToken, index);

            // A value that cannot be turned into an int is reported as 0 and not thrown, so
            // callers always get a number.
            try
            {
                return Convert.ToInt32(Convert.ChangeType(enumerationValue, typeof(int)));
            }
            catch
            {
                return 0;
            }
        }

        /// <inheritdoc />
        public override void SetCultureInvariantStringValue(string t, PropertyInstance.PropertyKindHelper r)
        {
            //the value needs to support different cultures coming from other sources

            var definition = (EnumProperty)GetDefinition();

            // Only this kind of change passes the text through the definition's conversion; any
            // other kind is stored unchanged.
            if (r.Kind == PropertyInstance.ValueChangeKind.DPC)
            {
                t = definition.ToInvariantText(t, r.Culture);
            }

            base.SetCultureInvariantStringValue(t, r);
        }

        internal override bool IsEquivalentForCopyTo(PropertyInstance t)
        {
            // Two properties with the same text still don't count as equivalent if their enum
            // types differ, because the same name can stand for different choices.
            return base.IsEquivalentForCopyTo(t) && ((EnumProperty)GetDefinition()).GetEnumType() == ((EnumProperty)t.GetDefinition()).GetEnumType();
        }

        // Helper methods
        private string GetRawValue() { return RawValue; }
        private void SetRawValue(string y) { RawValue = y; }
        private string[] GetListValueOptions() { return GetListValues(); }
        /// <summary>
        /// Offers only properties whose definition has the same enum type, so a reference always
        /// resolves to a compatible choice.
        /// </summary>
        private bool HasSameEnumType(PropertyDefinition definition) { return (definition as EnumProperty).GetEnumType() == ((EnumProperty)GetDefinition()).GetEnumType(); }
    }
}
