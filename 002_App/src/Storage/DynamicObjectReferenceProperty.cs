using System;
using System.Linq;

namespace Storage
{
    using Dorvetec.Containers;
    using System.Xml;
    using GalteZa;
    using Properties2;
    using Bindings;
    using Hosting;
    using Xml;
    using PropertyGrid;
    using Textures;
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    using ModelElements;
    using Localization;

    /// <summary>
    /// Stores a Dynamic Object value
    /// </summary>
    [PropertyDefinitionName("DynamicObjectInstanceProperty")]
    class DynamicObjectReferenceProperty : ObjectReferenceProperty, IEntityInstanceReferencePropertyDefinition
    {
        /// <summary>
        /// Defaults to true through the constructor, which the XML read and write depend on.
        /// </summary>
        private bool useDefaultEntity;

        /// <summary>
        /// Creates an instance
        /// </summary>
        /// <param name="name">The name of the instance</param>
        public DynamicObjectReferenceProperty(string name) : base(name, ValidObjectType.DynamicObject) { UseDefaultEntity = true; }

        /// <summary>
        /// Gets or sets whether the property should use the default dynamic object for the model (or use the expression as the dynamic object)
        /// </summary>
        public bool UseDefaultEntity
        {
            get => useDefaultEntity;
            set => useDefaultEntity = value;
        }

        /// <summary>
        /// Creates an instance of the property.
        /// </summary>
        /// <param name="context">The row that represents the context in which the property is used.</param>
        /// <returns>Returns the instance of the property for the given context.</returns>
        public override PropertyInstance CreateInstance(TableRow context) { return new EntityProperty(this, context); }

        /// <summary>
        /// Returns the wrapper class name for the Dynamic Object type for use in a property grid.
        /// </summary>
        public override string GetGridObjectClassName() { return ResourceStrings.DynamicObjectInstancePropertyClassName; }

        /// <summary>
        /// Returns the description for the Dynamic Object type.
        /// </summary>
        /// <returns>Returns the description.</returns>
        public override string GetGridObjectDescription() { return ResourceStrings.DynamicObjectInstancePropertyClassDescription; }

        #region IEntityInstanceReferencePropertyDefinition Members

        /// <summary>
        /// Gets the value type supported by the property.
        /// </summary>
        protected override ElementDefinition ElementReferenceValueTypeCore { get { return NestedCollection.GetOrAddDefinition(Services); } }

        /// <summary>
        /// Indicates whether the element reference value is indexed.
        /// </summary>
        public override bool ElementReferenceValueIsIndexed
        {
            // Always reports an indexed reference for this property type.
            get { return true; }
        }
        #endregion

        #region IElementPropertyDefinition Members

        /// <summary>
        /// Adds the property's items to the given list of grid items.
        /// </summary>
        /// <param name="parents">The list of grid items.</param>
        /// <param name="context">The definition in which the property is shown.</param>
        /// <returns>Returns the list of grid items.</returns>
        public override TreeItemList GetGridPropertyItemList(TreeItemList parents, Bindings.ObjectDefinition context)
        {
            // Base items are added first so the extra option appears alongside the inherited ones
            // in the same list.
            base.GetGridPropertyItemList(parents, context);

            // The option is placed under the Behavior category, created here if the base call did
            // not already add it.
            var behaviorItem = parents.FindOrAdd(ResourceStrings.CategoryBehavior());
            // The grid item reads and writes UseDefaultEntity through delegates, so edits in the
            // grid update this definition directly.
            parents.Add(new TreeItem(ResourceStrings.DynamicObjectInstancePropertyUseDefaultEntityName, behaviorItem, UseDefaultEntity, true, 
                PropertyGridFeel.list, 
                ResourceStrings.DynamicObjectInstancePropertyUseDefaultEntityDescription, 
                new DelegatedProperty<bool>(() => UseDefaultEntity, (value) => UseDefaultEntity = value, null, null, null, null, null, null, null))); 
            return parents;
        }

        /// <summary>
        /// Writes element property attributes to the xml.
        /// </summary>
        protected override void WriteXmlAttributes(XmlWriter xml, ItemsDocumentWriter dependencies, ContextFlags options)
        {
            // The attribute is written only when it differs from the default of true, so files for
            // the default case stay unchanged and a missing attribute means true.
            if (!UseDefaultEntity)
            {
                XmlFormatter.WriteBoolAttribute(xml, "UseDefaultEntity", UseDefaultEntity);
            }
            // Own attributes go before the base attributes; the read side follows the same order.
            base.WriteXmlAttributes(xml, dependencies, options);
        }

        /// <summary>
        /// Reads element property attributes from the xml.
        /// </summary>
        protected override void ReadXmlAttributes(XmlReader xml, XmlReadContext dependencies, ContextFlags context)
        {
            // Relies on the constructor having set UseDefaultEntity to true: if the attribute is
            // absent the callback is not expected to run, so the default stays in place. Changing
            // the constructor default changes how older files load.
            XmlFormatter.ReadBoolAttribute(xml, "UseDefaultEntity", (value) => UseDefaultEntity = value);
            base.ReadXmlAttributes(xml, dependencies, context);
        }
        #endregion
    }
}
