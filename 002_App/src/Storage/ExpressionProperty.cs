/*
 * Defines a numeric expression property with one extra setting, SupportForeignStates. That setting
 * is shown in the property grid, written to and read from XML, and also exposed as
 * SupportsCandidateReferences. Instances are created as NumericExpression objects bound to a table
 * row.
 */
using System;
using System.Xml;
using Localization;
using ModelElements;
using PropertyGrid;
using Properties2;
using Xml;

namespace Storage
{
	/// <summary>
	/// Implements a custom expression property.
	/// </summary>
	[Dorvetec.Containers.PropertyDefinitionName("ExpressionProperty")]
    class ExpressionProperty : NumericProperty, GalteZa.IExpressionPropertyDefinition, GalteZa.IUnitizedPropertyDefinition, GalteZa.IPropertyDefinition
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ExpressionProperty(string name)
          : base(name, Dorvetec.DorvetecEnums.NumericDataType.Real)
		{
			// set a traditional default value of "0.0"
			this.DefaultString = "0.0";

			// set the default format
			this.DataFormat = Dorvetec.DataFormat.String;
		}

		/// <summary>
		/// Backing field for foreign state support.
		/// </summary>
		private bool supportForeignStates = false;
		[System.Reflection.Obfuscation(Exclude = true)]
		public bool SupportForeignStates
		{
			get { return supportForeignStates; }
			set 
			{ 
				supportForeignStates = value;
                // If there is no group, only the Changed notification fires; otherwise the group's
                // definition-changed event is raised first.
                this.Group?.RaiseDefinitionChanged(this.Group, this);
                Changed("SupportForeignStates", null);

			}
        }

        public override bool CanReferenceInputParameter => true;

        public override PropertyInstance CreateInstance(Bindings.TableRow hostExp)
        {
            // Every instance of this definition is a NumericExpression for the given row.
            return new NumericExpression(this, hostExp);
        }

        public override string GetGridObjectClassName() { return ResourceStrings.ExpressionPropertyClassName(); }
        public override string GetGridObjectDescription() { return ResourceStrings.ExpressionPropertyLongDescription(); }

        public override TreeItemList GetGridPropertyItemList(TreeItemList stub, Bindings.ObjectDefinition tree)
        {
            // The foreign-states toggle goes under the advanced options category, which is found
            // or created on the stub. It comes after the base items and before the unit items.
            BuildGridPropertyItemList(stub, tree);
            var Links = stub.FindOrAdd(ResourceStrings.CategoryName_AdvancedOptions);
            stub.Add(new TreeItem(ResourceStrings.ExpressionPropertyForeignStatesName(), Links, SupportForeignStates, false, Dorvetec.PropertyGridFeel.none, ResourceStrings.ExpressionPropertyForeignStatesDescription(),
            new DelegatedProperty<bool>(
                GetSupportForeignStates,
                this.SetSupportForeignStates,
                null, null, null, null, null, null, null)));
            this.AddUnitPropertyItems(stub, tree);
            return stub;
        }

        protected override void WriteXmlAttributes(XmlWriter writer, ItemsDocumentWriter nodeState, Bindings.ContextFlags flags)
        {
            base.WriteXmlAttributes(writer, nodeState, flags);
           
			// The attribute is written only when true, so a definition left at false carries no
			// SupportForeign attribute.
			if (SupportForeignStates) XmlFormatter.WriteAttribute(writer, "SupportForeign", "True");
        }
        protected override void ReadXmlAttributes(XmlReader reader, XmlReadContext nodeState, Bindings.ContextFlags flags)
        {
            base.ReadXmlAttributes(reader, nodeState, flags);
            // Loading goes through LoadSupportForeignStates, which sets the field directly, so no
            // group or Changed notifications fire while reading.
            XmlFormatter.ReadBoolAttribute(reader, "SupportForeign", this.LoadSupportForeignStates);
        }

        // PropertyDefinitionType members
        public override Type NativeObjectType { get { return typeof(string); } }
		public override bool CanBeReferencedAsSwitchProperty { get { return false; } }

		// IExpressionPropertyDefinition members
		public bool SupportsCandidateReferences { get { return SupportForeignStates; } set { SupportForeignStates = value; } }

        private bool GetSupportForeignStates()
        {
            return SupportForeignStates;
        }
        /// <summary>
        /// Grid edits go through the property setter, so unlike the XML loader they raise both
        /// notifications.
        /// </summary>
        private void SetSupportForeignStates(bool val)
        {
            SupportForeignStates = val;
        }

        private void LoadSupportForeignStates(bool val)// xml loader
        {
            supportForeignStates = val;
        }
    }
}
