/*
 * Defines a state variable whose values are element references, optionally restricted to one
 * element type held in elementDefinition. On load, ReadXmlAttributes reads a type name and an
 * optional definition hint, and ResolveElementType turns them into a definition. It tries the hint
 * first, then library and name lookups through the owning object definition, then a
 * case-insensitive search of all definitions, and finally CreateDefinition. WriteXmlAttributes
 * writes the same two attributes back. The resolved type drives the grid class name, the icon, the
 * table column list type, auto-complete choices and statistics detection, and CreateInstance
 * produces ElementGridInstance objects for run-time storage.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa.Extensions;
using Bindings;
using ComponentExtensions;
using Expressions2;
using Localization;
using Nodes;
using Properties;
using PropertyGrid;
using Resources2;
using Xml;
using ElementDefinition = Hosting.ElementDefinition;
using TokenDefinition = Definitions.TokenDefinition;

namespace LogExpressions
{
    class ElementTypeGridItem : StateVariableDefinition
    {
        private ElementDefinition elementDefinition;

        public ElementTypeGridItem(string name, bool isDerived, bool isDiscriminator, ElementDefinition definition = null)
            : base(name, isDerived, isDiscriminator, NumericDataType.None)
        {
            elementDefinition = definition;
        }

        public ElementDefinition ElementType()
        {
            return this.elementDefinition;
        }

        /// <summary>
        /// The icon index is derived from the element type, so a change notice for IconIndex is
        /// raised whenever the type changes.
        /// </summary>
        private void SetElementType(ElementDefinition value)
        {
            this.elementDefinition = value;
            RaisePropertyChanged("IconIndex");
        }

        /// <summary>
        /// The owner is taken from the first of these that applies: an object definition that owns
        /// this item directly, the owner of an owning token definition, or the parent of the owning
        /// table. The result is null if none applies.
        /// </summary>
        private Storage.ObjectDefinition GetOwnerDefinition()
        {
            var parent = this.GetOwner() as Storage.ObjectDefinition;
            if (parent != null)
                return parent;
            var token = this.GetOwner() as TokenDefinition;
            if (token != null)
                return token.GetOwner();
            return this.GetOwningTable()?.Parent;
        }

        /// <summary>
        /// A null or blank name with no hint leaves the current type unchanged, and so does a
        /// lookup chain in which every step returns null.
        /// </summary>
        private void ResolveElementType(string elementTypeName, Storage.ObjectDefinition referenceRegister)
        {
            ElementDefinition elementType = null;
            var em = GetOwnerDefinition();
            if (referenceRegister != null)
                elementType = referenceRegister;

            if (elementType == null && !string.IsNullOrWhiteSpace(elementTypeName))
            {
                if (em != null)
                {
                    // A library definition found by name is mapped through the query helper. If
                    // that gives nothing, a plain lookup by name is tried.
                    var register = em.FindLibraryDefinition(elementTypeName, false);
                    if (register != null)
                    {
                        elementType = em.GetQueryHelper().ResolveDefinition(register);
                    }
                    if (elementType == null)
                    {
                        elementType = em.GetQueryHelper().GetDefinitionByName(elementTypeName);
                    }
                }
                if (elementType == null)
                {
                    // Compares names case-insensitively against all definitions in the model
                    // context and uses the matching container's default definition.
                    var containerDefinition = ElementDefinition.GetAllDefinitions(this.GetModelContext()).Find(p => StringExtensions.IsSameIgnoreCaseAlt(p.Name, elementTypeName));
                    if (containerDefinition != null)
                    {
                        elementType = containerDefinition.DefaultDefinition;
                    }
                }
                if (elementType == null)
                {
                    elementType = Properties2.ReferenceResolver.CreateDefinition(elementTypeName, this.GetModelContext());
                }

            }
            if (elementType != null)
                SetElementType(elementType);
        }

        #region Overrides of StateVariableDefinition

        public override string GetGridObjectClassName()
        {
            // A typed reference puts the type's expression identifier into the typed class name
            // format. An untyped reference uses the generic name.
            return this.elementDefinition != null
                        ? string.Format(ResourceStrings.TypedElementReferenceStateClassName(), this.elementDefinition.ExpressionIdentifier)
                        : ResourceStrings.ElementReferenceStateClassName;
        }

        public override string GetGridObjectDescription() => ResourceStrings.ElementReferenceStateClassDescription;

        protected override Boolean SupportsDimensions => true;

        protected override Boolean SupportsUnitType => false;

        protected override bool SupportsDisplayFormat => false;

        /// <summary>
        /// Object definitions show icon 15, add-in element types (Definitions.ElementDefinition) show 22, and any other type
        /// or no type shows 14.
        /// </summary>
        public override int IconIndex
            => this.elementDefinition is Storage.ObjectDefinition ? 15 : (this.elementDefinition is Definitions.ElementDefinition ? 22 : 14);

        public override TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition parameter)
        {
            base.GetGridPropertyItemList(items, parameter);

            // Removes the initial-value row from the grid by matching its display name
            // case-insensitively.
            items.RemoveAll(a => StringExtensions.IsSameIgnoreCaseAlt(a.DisplayName, ResourceStrings.StatePropertyNameInitialStateValue()));
            return items;
        }

        public override StateVariable2 CreateInstance(StateTableList parentStorage) => new ElementGridInstance(this, parentStorage);

        public override Type TableType => typeof(string);

        public override ListType? TableColumnListType
        {
            get
            {
                // The checks run in order and the first matching type wins; anything else falls
                // back to the base list type.
                if (this.elementDefinition is TransporterDefinition)
                    return ListType.Transporter;
                if (this.elementDefinition is NodeObject)
                    return ListType.Node;
                if (this.elementDefinition is Storage.ObjectDefinition)
                    return ListType.Object;
                return base.TableColumnListType;
            }
        }

        public override bool AllowKeepTableValuesBetweenRuns => false;

        protected override bool WriteOutValueInXml => false;

        public override void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions type, Storage.ObjectDefinition element)
        {
            base.GetAutoCompleteChoices(choices, type, element);
            
            // The final flag passed to the completion helper is true only for object and token
            // definitions.
            CompletionHelper.AddChoices(this.elementDefinition, choices, type, element, this.elementDefinition is Storage.ObjectDefinition || this.elementDefinition is TokenDefinition);
        }

        /// <summary>
        /// Falls back to the base provider when the completion helper finds no object.
        /// </summary>
        public override IAutoCompleteProvider GetAutoCompleteObject(string objectInParent, AutoCompleteOptions type, Storage.ObjectDefinition element) => 
            CompletionHelper.FindObject(this.elementDefinition, objectInParent, type, element, this.elementDefinition is Storage.ObjectDefinition || this.elementDefinition is TokenDefinition) ?? base.GetAutoCompleteObject(objectInParent, type, element);

        protected override void WriteXmlAttributes(XmlWriter writer, ItemsDocumentWriter cache)
        {
            // The type name is always written. The definition hint is added only for object
            // definitions with a session (not built in), and it prefers the session's model
            // definition.
            if (this.elementDefinition != null)
            {
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "ElementType", this.elementDefinition.ExpressionIdentifier);
                var reg = this.elementDefinition as Storage.ObjectDefinition;
                if (reg != null && reg.Coordinator != null)
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "ElementTypeDefinitionHint", cache.RegisterDefinition((reg.Coordinator?.GetObjectDefinition() ?? reg)));
            }
            base.WriteXmlAttributes(writer, cache);
        }

        protected override void ReadXmlAttributes(XmlReader reader, XmlReadContext storage)
        {
            string elementTypeName = null;
            Storage.ObjectDefinition refRegister = null;
            // Both attributes are captured before resolution, so the definition hint can take
            // precedence over the type name.
            XmlFormatter.ReadBoolAttribute(reader, "ElementType", value => elementTypeName = value);
            XmlFormatter.ReadBoolAttribute(reader, "ElementTypeDefinitionHint", value => refRegister = storage.FindDefinition(value, storage, null, false, true));
            ResolveElementType(elementTypeName, refRegister);
            base.ReadXmlAttributes(reader, storage);
        }
        #endregion

        internal override bool ColumnCountsForArraySize(Properties2.PropertyDefinition column)
        {
            // Only columns that have an element reference value type count toward the array size.
            return column.ElementReferenceValueType != null;
        }
        public override bool HasStatisticVariablesOrFunctions
        {
            get
            {
                // Reports statistics when the referenced type has statistics or resources;
                // otherwise the base decides.
                if (this.elementDefinition != null && this.elementDefinition.HasStatisticsOrResources())
                    return true;
                return base.HasStatisticVariablesOrFunctions;
            }
        }
    }
}
