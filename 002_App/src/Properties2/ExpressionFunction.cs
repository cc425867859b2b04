using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml;

using Localization;
using PropertyGrid;
using PropertyGrid2;
using Expressions2;
using Xml;
using ComponentExtensions;
using Calendars;
using Schedules;
using App.Experiments;
using Buffers;
using Properties2;

namespace Properties2
{
    /// <summary>
    /// A user defined expression function
    /// </summary>
    class ExpressionFunction : Dorvetec.IItemDescriptor, IOwnedByBag, IGridObject, INotifyPropertyChanged, ISearchableItem
	{
        private const string ObjectOrElementReference = "ObjectOrElementReference";
        private const string ExpressionFunctionElement = "ExpressionFunction";
        private const string ExpressionElement = "Expression";
        private const string DescriptionElement = "Description";

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="model"></param>
		public ExpressionFunction(Storage.ObjectDefinition model)
		{
			myModel = model;
            // A fresh function gets a unique "Function"-based name so it never collides with
            // existing identifiers.
            myName = myModel.GetUniqueName("Function");
		}

        /// <summary>
        /// Model owning this object
        /// </summary>
        /// <returns></returns>
        public Storage.ObjectDefinition GetContext() { return myModel; }
        public void SetContext(Storage.ObjectDefinition val) { myModel = val; }
		private Storage.ObjectDefinition myModel;

		#region PROPERTIES

		/// <summary>
		/// Function name (must be unique)
		/// </summary>
		public string Name
		{
			get { return myName; }
			set
			{
                if (myName == value) return;
				string prevName = myName;
				myName = value;
				// The model is told the old name so that references can follow the rename; the
				// field is updated first so the model sees the new name on this object.
				myModel.AddCounterItem(this, prevName);
                OnPropertyChanged("Name");
			}
		}
        private string myName;

 
        /// <summary>
        /// The expression text
        /// </summary>
        public string GetExpressionText()
        {
            // A successful parse is echoed in its normalized form; otherwise the text as entered
            // is returned, so invalid input is not lost.
            if (myParsedExpression != null)
                return myParsedExpression.ToString();
            return expressionText;
        }
        public void SetExpressionText(string val)
        {
            expressionText = val;
            // The parse and autocomplete list are cleared before compiling, so stale values never
            // outlive a failed compile.
            myParsedExpression = null;
            _autoCompleteList = null;
            // A null result means the text did not compile; the raw text is then kept and returned
            // by GetExpressionText.
            myParsedExpression = ExpressionCompiler.Compile(expressionText, myModel, true, true, true, out _autoCompleteList);
            if (myParsedExpression == null) // compile error
                myModel.SetPropertyError(this, ResourceStrings.ExpressionFunctionExpression());
            else if (myParsedExpression != null)
                   myModel.ClearPropertyError(this, ResourceStrings.ExpressionFunctionExpression());
        }
        private string expressionText;
        private IExpressionNode myParsedExpression;
        private string _autoCompleteList;


        /// <summary>
        /// Type of result
        /// </summary>
        public Dorvetec.ExpressionResultType GetResultType()
        {
            return myReturnType;
        }
        public void SetResultType(Dorvetec.ExpressionResultType val)
        {
            myReturnType = val;
            // Result type changes can affect process ordering, so the model is asked to resort.
            myModel.ScheduleUpdate(this);
        }
        Dorvetec.ExpressionResultType myReturnType = Dorvetec.ExpressionResultType.Any;
        private static string[] _myReturnTypes;
        private string[] returntypes()
        {
            // The choices list is built once per process and shared by all instances;
            // ElementReference is shown under the wider ObjectOrElementReference label.
            if (_myReturnTypes == null)
                _myReturnTypes = Enum.GetValues(typeof(Dorvetec.ExpressionResultType))
                .Cast<Dorvetec.ExpressionResultType>()
                .Select(x => x == Dorvetec.ExpressionResultType.ElementReference ? ObjectOrElementReference : x.ToString())
                .ToArray();
            return _myReturnTypes;
        }
        private string GetResultTypeText()
        {
            return GetResultType() == Dorvetec.ExpressionResultType.ElementReference
                    ? ObjectOrElementReference
                    : GetResultType().ToString();
        }
        private void SetResultTypeText(string val)
        {
            // The display label is mapped back to ElementReference here because Enum.TryParse
            // would not recognise it.
            if (StringExtensions.IsSameIgnoreCase(val, ObjectOrElementReference))
                SetResultType(Dorvetec.ExpressionResultType.ElementReference);

            var ret = Dorvetec.ExpressionResultType.Any;
            // Text that parses as no enum member leaves the result type unchanged.
            if (Enum.TryParse(val, out ret)) SetResultType(ret);
        }


        /// <summary>
        /// Description
        /// </summary>
        public string Description { get { return myDescription; } set { if (myDescription != value) { myDescription = value; OnPropertyChanged("Description"); } } }		
		private string myDescription;

		/// <summary>
        /// True if this function is deprecated
        /// </summary>
        public bool IsDeprecated()
        {
            return myDeprecated;
        }
        /// <summary>
        /// True if this function is deprecated
        /// </summary>
        public void SetDeprecated(bool val)
        {
            myDeprecated = val;
        }
        private bool myDeprecated;


        /// <summary>
        /// return the unit type of the return type
        /// </summary>
        public Dorvetec.DorvetecEnums.UnitType GetUnitType()
        {
            return myUnitType;
        }
        /// <summary>
        /// return the unit type of the return type
        /// </summary>
        public void SetUnitType(Dorvetec.DorvetecEnums.UnitType val) { myUnitType = val; }
        private Dorvetec.DorvetecEnums.UnitType myUnitType;

        /// <summary>
        /// True if this function is public
        /// </summary>
        public bool IsPublic()
        {
            return public_;
        }
        /// <summary>
        /// True if this function is public
        /// </summary>
        public void SetPublic(bool val)
        {
            public_ = val;
            // Visibility affects process ordering as well, so the model resorts here too.
            myModel.ScheduleUpdate(this);
        }
        private bool public_ = true;

        #endregion
        public IExpressionNode GetParsedExpression()
        {
            return myParsedExpression;
        }
        /// <summary>
        /// Creates a listener that recompiles the expression when references change
        /// </summary>
        /// <returns></returns>
        public IParentChangeListener CreateEditor()
        {
            // The listener captures the current parse tree; after a recompile a new listener is
            // needed to track the new tree.
            return ReferenceUpdateFactory.Create(myParsedExpression, this.OnScopeChanged, this.OnRefresh);
        }


        #region IItemDescriptor
        public string GetGridObjectClassName() { return ResourceStrings.ExpressionFunctionClassName(); }
        public string GetGridObjectDescription() { return ResourceStrings.ExpressionFunctionClassDescription(); }
        public string GetGridObjectInstanceName() { return this.Name; }
        public TreeItemList GetGridPropertyItemList(TreeItemList stub, Bindings.ObjectDefinition projContext )
        {
            var GeneralCategory = stub.FindOrAdd(ResourceStrings.CategoryName_General);
            var ExpressionCategory = stub.FindOrAdd(ResourceStrings.CategoryName_AdvancedOptions);
            
            stub.Add(new TreeItem(ResourceStrings.InstanceNamePropertyName(), GeneralCategory, this.Name, string.Empty, Dorvetec.PropertyGridFeel.edit, ResourceStrings.InstanceNamePropertyDescription(),
                new DelegatedProperty<string>(
                             GetNameForGrid,
                             this.SetNameFromGrid,
                            CanRenameTo,
                            null, null, null, null, null, null)));
            stub.Add(new TreeItem(ResourceStrings.ExpressionFunctionDescription(), GeneralCategory, this.Description, string.Empty, Dorvetec.PropertyGridFeel.multilineedit, ResourceStrings.ExpressionFunctionDescriptionDesc(),
                new DelegatedProperty<string>(
                             GetDescriptionForGrid,
                             this.SetDescriptionFromGrid,
                            null, null, null, null, null, null, null)));            
            stub.Add(new TreeItem(ResourceStrings.ExpressionFunctionPublic(), GeneralCategory, this.IsPublic(), true, Dorvetec.PropertyGridFeel.none, ResourceStrings.ExpressionFunctionPublicDesc(),
                new DelegatedProperty<bool>(
                             GetPublicForGrid,
                             this.SetPublicFromGrid,
                            null, null, null, null, null, null, null)));
            
            stub.Add(new TreeItem(ResourceStrings.ExpressionFunctionExpression(), ExpressionCategory, this.GetExpressionText(), string.Empty, Dorvetec.PropertyGridFeel.editWithAutoComplete, ResourceStrings.ExpressionFunctionExpressionDesc(),
                new DelegatedProperty<string>(
                             GetExpressionForGrid,
                             this.SetExpressionFromGrid,
                            null,
                            null,
                             GetAutoCompleteList,
                            null, null, null, null)));
            stub.Add(new TreeItem(ResourceStrings.ExpressionFunctionResultType(), ExpressionCategory, this.GetResultTypeText(), Dorvetec.ExpressionResultType.Any.ToString(), Dorvetec.PropertyGridFeel.list, ResourceStrings.ExpressionFunctionResultTypeDesc(),
                new DelegatedProperty<string>(
                             GetResultTypeForGrid,
                             this.SetResultTypeFromGrid,
                             GetResultTypeChoices)));
            stub.Add(new TreeItem(ResourceStrings.ExpressionFunctionUnitType(), ExpressionCategory, this.GetUnitType(), default(Dorvetec.DorvetecEnums.UnitType), Dorvetec.PropertyGridFeel.list, ResourceStrings.ExpressionFunctionUnitTypeDesc(),
                new DelegatedProperty<Dorvetec.DorvetecEnums.UnitType>(
                             GetUnitTypeForGrid,
                             this.SetUnitTypeFromGrid,
                            null, null, null,
                             IsUnitTypeApplicable,
                            null, null, null)));
            return stub;
        }
		#endregion

		#region IGridProceesor
        /// <summary>
        /// item being described
        /// </summary>
        public object Item { get { return this; } }

		/// <summary>
		/// Category of property.  Maps to top level group of property when view categorized in property grid.
		/// </summary>
		public string Group { get { return "Functions"; } }

		/// <summary>
		/// Importance within the group
		/// </summary>
			public int GroupImportance { get { return 0; } }

		/// <summary>
		/// Short name of object for display in the grid.
		/// </summary>
		public string DisplayName { get { return this.Name; } }


		/// <summary>
		/// Short name of object category type for display in the grid.
		/// </summary>
		public string ObjectType { get { return this.GetGridObjectClassName(); } }

		/// <summary>
		/// Category of the object
		/// </summary>
		public string Category { get { return null; } }

		/// <summary>
		/// image for grid
		/// </summary>
		public int IconIndex { get { return 16; } }

		/// <summary>
		/// state image
		/// </summary>
		public int StateIconIndex { get { return -1; } }

		/// <summary>
		/// actual icon to show for this type of property
		/// </summary>
		public System.Drawing.Image Icon
		{
			get
			{
                return null;
			}
        }

        /// <summary>
        /// Summary info to show in the property grid toolstrip at the bottom
        /// </summary>
        public string Summary { get { return null; } }

		/// <summary>
		/// Renames this function
		/// </summary>
		/// <param name="name"></param>
        public void Rename(string name) { this.Name = name; }

		/// <summary>
		/// Checks whether the function can be renamed to the given name.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="proposedMessageToUser"></param>
		/// <returns></returns>
		public bool CanRenameTo(string name, ref string proposedMessageToUser)
		{
			string segmentError = null;
			// Each dot-separated segment must be a valid name on its own; the first failing
			// segment's message is reported.
			if (name.Split('.').Any(node => !NameValidator.IsValidName(node, ref segmentError)))
			{
				proposedMessageToUser = segmentError;
				return false;
			}

			// A case-only change of the current name skips the identifier check, since otherwise
			// the function would clash with itself.
			if (!StringExtensions.IsSameIgnoreCaseAlt(this.Name, name))
				if (myModel.IsValidIdentifier(name, ref proposedMessageToUser) == false)
					return false;
			return true;
		}

		/// <summary>
		/// Is this owned by this proj
		/// </summary>
		/// <param name="owner"></param>
		/// <returns></returns>
		public bool IsOwnedBy(Bindings.ObjectDefinition owner) { return object.ReferenceEquals(myModel, owner); }
        #endregion

        #region xml serialization
        /// <summary>
        /// Write function in XML format.
        /// </summary>
        public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(ExpressionFunctionElement);

			// An empty name writes no Name attribute; on read the existing name is then kept.
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", this.Name);
			XmlFormatter.WriteEnumAttribute<Dorvetec.ExpressionResultType>(writer, "ReturnType", this.GetResultType());


			// unit type
			XmlFormatter.WriteEnumAttribute<Dorvetec.DorvetecEnums.UnitType>(writer, "UnitType", this.GetUnitType());
			XmlFormatter.WriteBoolAttribute(writer, "Public", this.IsPublic());
            XmlFormatter.WriteBoolAttribute(writer, "Deprecated", this.IsDeprecated());

			writer.WriteStartElement(ExpressionElement);
			// The expression is written in its normalized form when it compiled, and as raw text
			// otherwise.
			writer.WriteString( this.GetExpressionText());
			writer.WriteEndElement();


			writer.WriteStartElement(DescriptionElement);
			writer.WriteString(this.Description);
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

			/// <summary>
			/// Parse XML for element
			/// </summary>
			private void ReadXml(XmlReader readGuide, XmlReadContext nodeState)
			{
				XmlFormatter.ReadSimpleElement(readGuide, 
                    ExpressionFunctionElement, 
                    attributeReader =>
							    {
									string nm = string.Empty;
									XmlFormatter.ReadBoolAttribute(attributeReader, @"Name", (name) => nm = name);
									// Only a name that differs, ignoring case, is applied, which
									// avoids a needless rename notification.
									if(!string.IsNullOrEmpty(nm)) 
									if (StringExtensions.IsSameIgnoreCaseAlt(myName, nm) == false)
									{
										// When pasting, the name is made unique so the copy does
										// not clash with the source function.
										if(nodeState.GetImportMode() == XmlReadContext.ImportMode.Paste && myModel != null)
											Name = myModel.GetUniqueName(nm, false);
										else
											Name = nm;
									}
									XmlFormatter.ReadBoolAttribute<Dorvetec.ExpressionResultType>(attributeReader, "ReturnType", this.SetResultType);
									XmlFormatter.ReadBoolAttribute<Dorvetec.DorvetecEnums.UnitType>(attributeReader, "UnitType", this.SetUnitType);
									XmlFormatter.ReadBoolAttribute(attributeReader, "Public", this.SetPublic);
                                    XmlFormatter.ReadBoolAttribute(attributeReader, "Deprecated", this.SetDeprecated);
			                    },
						        bodyReader => 
                                    XmlFormatter.ReadSimpleElement(bodyReader, ExpressionElement, null, r => XmlFormatter.ReadBinaryData(r, a => SetExpressionText(a))) || 
								    XmlFormatter.ReadSimpleElement(bodyReader, DescriptionElement, null, r => XmlFormatter.ReadBinaryData(r, c => Description = c))
                    );
		}
		/// <summary>
		/// Parse XML for a function
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="nodeState"></param>
		/// <param name="model"></param>
		/// <returns></returns>
			public static ExpressionFunction TryReadFunction(XmlReader reader, XmlReadContext nodeState, Storage.ObjectDefinition model)
		{
		  if (reader.Name == ExpressionFunctionElement)
		  {
			// The function is added to the model's list before its XML is read, so renames during
			// reading go through a model that already holds it.
			ExpressionFunction func = model.GetHierarchyHelper().AddNew();
			func.ReadXml(reader, nodeState);
			return func;
		  }

		  return null;
		}
        #endregion

        #region INotifyPropertyCHanged

        /// <summary>
        /// property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// raises the property changed event
        /// </summary>
        /// <param name="name"></param>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region Grid Search

        /// <summary>
        /// Returns the name of the project owning this item
        /// </summary>
        public string ProjectItemName() { return myModel.Coordinator?.Project.Name; }

        /// <summary>
        /// Returns the name of the item as it would be shown to the user in the property editor
        /// </summary>
        public string ItemName() { return this.Name; }

        /// <summary>
        /// Returns the type name of the item as it would be shown to the user in the property editor
        /// </summary>
        public string ItemTypeName() { return this.GetGridObjectClassName(); }

        /// <summary>
        /// Returns the name for the given key
        /// </summary>
        /// <param name="infoKey">Key identifying the property for which you want the property name</param>
        /// <returns>A string representing the name of the property</returns>
        public string GetNameForKey(object infoKey)
        {
            if (infoKey == SearchResultSet.NameKey)
                return "Name";
            if (infoKey == SearchResultSet.DescriptionKey)
                return DescriptionElement;
            if (infoKey == ExpressionSearchKey)
                return ExpressionElement;
            return null;
        }

        /// <summary>
        /// Returns the display name for the given key
        /// </summary>
        public string GetDisplayNameForKey(object infoKey)
        {
            if (infoKey == SearchResultSet.NameKey)
                return "Name";
            if (infoKey == SearchResultSet.DescriptionKey)
                return DescriptionElement;
            if (infoKey == ExpressionSearchKey)
                return ExpressionElement;
            return null;
        }

        /// <summary>
        /// Returns the value for the given key
        /// </summary>
        /// <param name="infoKey">Key identifying the property for which you want the value</param>
        /// <returns>A string representing the value of the property as shown to the user in the property grid</returns>
        public string SearchableValueFor(object infoKey)
        {
            if (infoKey == SearchResultSet.NameKey) return this.Name;
            if (infoKey == SearchResultSet.DescriptionKey) return this.Description;
            if (infoKey == ExpressionSearchKey) return this.GetExpressionText();
            return null;
        }

        /// <summary>
        /// Submit the searchable items for this object
        /// </summary>
        /// <param name="searchObject">the search object to submit the items to</param>
        /// <param name="submitionModifier">the session the search runs in</param>
        public void SubmitToSearch(ISearchItemReceiver searchObject, ModelSession submitionModifier)
        {
            searchObject.SetSearchItem(this, SearchResultSet.NameKey, submitionModifier);
            // The description is searchable only within the owning model; name and expression are
            // submitted from every session.
            if (this.IsOwnedBy(submitionModifier.GetObjectDefinition()) == true)
                searchObject.SetSearchItem(this, SearchResultSet.DescriptionKey, submitionModifier);
            searchObject.SetSearchItem(this, ExpressionSearchKey, submitionModifier);
        }
        static object ExpressionSearchKey = "Expression";
        #endregion

        #region reference change handling
        private void OnScopeChanged(ChangeScope scope)
        {
            // Recompiling its own text rebinds the expression after references change; a renamed
            // reference shows up in the normalized text.
            this.SetExpressionText(GetExpressionText());
        }
        private void OnRefresh(RefreshReason reason)
        {
            this.SetExpressionText(GetExpressionText());
        }
        #endregion

        #region grid wrappers
        private string GetNameForGrid() { return this.Name; }
        private void SetNameFromGrid(string val) { this.Name = val; }
        private string GetDescriptionForGrid() { return this.Description; }
        private void SetDescriptionFromGrid(string val) { this.Description = val; }
        private bool GetPublicForGrid() { return this.IsPublic(); }
        private void SetPublicFromGrid(bool val) { this.SetPublic(val); }
        private string GetExpressionForGrid() { return this.GetExpressionText(); }
        private void SetExpressionFromGrid(string val) { this.SetExpressionText(val); }
        private string GetAutoCompleteList() { return _autoCompleteList; }
        private string GetResultTypeForGrid() { return this.GetResultTypeText(); }
        private void SetResultTypeFromGrid(string val) { this.SetResultTypeText(val); }
        private string[] GetResultTypeChoices() { return returntypes(); }
        private Dorvetec.DorvetecEnums.UnitType GetUnitTypeForGrid() { return this.GetUnitType(); }
        private void SetUnitTypeFromGrid(Dorvetec.DorvetecEnums.UnitType val) { this.SetUnitType(val); }
        /// <summary>
        /// Unit type applies only to untyped results; for typed results the grid disables it.
        /// </summary>
        private bool IsUnitTypeApplicable() { return GetResultType() == default(Dorvetec.ExpressionResultType) || GetResultType() == Dorvetec.ExpressionResultType.Any; }
        #endregion
    }
}

namespace App.Collections
{
    /// <summary>
    /// List of expression functions
    /// </summary>
    class ExpressionFunctionList : System.ComponentModel.BindingList<ExpressionFunction>
    {
        #region CONSTRUCT
        /// <summary>
        /// Constructor
        /// </summary>
        public ExpressionFunctionList(Storage.ObjectDefinition notifyContainer)
        {
            myModel = notifyContainer;
        }
        private readonly Storage.ObjectDefinition myModel;
        #endregion
        #region ADD/REMOVE/INSERT
        /// <summary>
        /// Creates a new function owned by the model
        /// </summary>
        protected override object AddNewCore()
        {
            ExpressionFunction result = new ExpressionFunction(myModel);
            this.Add(result);
            return result;
        }

        protected override void InsertItem(int index, ExpressionFunction item)
        {
            base.InsertItem(index, item);
            // The model is notified after the base insert, so the item is already at its index.
            myModel.InsertExpressionFunction(item, index);
        }

        protected override void RemoveItem(int index)
        {
            var val = this[index];
            // The row-changed notification goes out while the item is still in the list, so
            // listeners can still read it at its index.
            this.OnListChanged(new RowChangedArgs(val, index));
            base.RemoveItem(index);
            // The model is notified only after removal completes.
            myModel.RemoveExpressionFunction(val);
        }
        #endregion
        #region UPDATE
        /// <summary>
        /// Replaces the item at the index and notifies the model
        /// </summary>
        /// <param name="index"></param>
        /// <param name="childVal"></param>
        public void ReplaceItem(int index, ExpressionFunction childVal)
        {
            ExpressionFunction parValue = this[index];
            // Replacing an item with itself is a no-op and sends no notification.
            if (object.ReferenceEquals(parValue, childVal) == false)
            {
                this[index] = childVal;
                myModel.ReplaceExpressionFunction(index, parValue, childVal);
            }
        }
        #endregion
        #region acc
        /// <summary>
        /// IF not found, null
        /// </summary>
        internal ExpressionFunction FindByName(string name) { return Items.FirstOrDefault(a => StringExtensions.IsSameIgnoreCaseAlt(a.Name, name)); }

        #endregion

        #region XML
        private const string ExpressionFunctions = "ExpressionFunctions";

        /// <summary>
        /// Writes the functions owned by the model
        /// </summary>
        /// <returns></returns>
        internal void WriteXml(XmlWriter writer, ItemsDocumentWriter nodeState)
        {
            // An empty list writes no wrapper element at all.
            if ( this.Count > 0)
            {
                writer.WriteStartElement(ExpressionFunctions);

                // Only functions owned by this model are written; others in the list belong to
                // other models.
                foreach (ExpressionFunction cu in this.Items)
                    if (cu.IsOwnedBy(myModel))
                        cu.WriteXml(writer);

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Deserialize XML into container
        /// </summary>
        public bool ReadXml(XmlReader reader, XmlReadContext nodeState)
        {
            // Each child element is read as a function; anything that is not a function element
            // ends the read.
            return XmlFormatter.ReadSimpleElement(reader, ExpressionFunctions, null, r => ExpressionFunction.TryReadFunction(reader, nodeState, myModel) != null);
        }
        #endregion
    }
}
