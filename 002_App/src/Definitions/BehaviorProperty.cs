namespace Definitions
{
   /// <summary>
   /// Numeric property whose value is chosen from a referenced object list. The list is tracked
   /// both by reference and by name, so the name still round-trips when the list cannot be
   /// resolved.
   /// </summary>
   [Dorvetec.Containers.PropertyDefinitionName("ListProperty")]
   class BehaviorProperty : ModelElements.NumericProperty, GalteZa.IListReferencePropertyDefinition, GalteZa.IPropertyDefinition
   {
      private ModelElements.ObjectList _referenceToList;
      private string _listName;
      /// <summary>
      /// captions and captionVisible hold one entry per row of the referenced list, or are both
      /// null when there is no list or it has no rows.
      /// </summary>
      public string[] captions;
      public bool[] captionVisible;

      #region Constructors.

      public BehaviorProperty(string name) :
            this(name, null)
      {
      }

      public BehaviorProperty(string name, ModelElements.ObjectList listNameRef) : base(name, Dorvetec.DorvetecEnums.NumericDataType.None)
      {
         DefaultString = NullString;
         DataFormat = Dorvetec.DataFormat.List;
         _referenceToList = listNameRef;
         // The name is kept separately so ListName can still report it if the reference is later
         // lost.
         _listName = _referenceToList == null ? null : _referenceToList.Name;
         // Forced, so the initial captions come straight from the list rows.
         refreshCaptions(true);
      }


      // Reads the captions from the tuple-list into captions and captionVisible.
      private void refreshCaptions(bool forceUpdate)
      {
         // A list with zero rows also falls through to the null reset below, so callers must
         // handle null captions.
         if (_referenceToList != null)
         {
            // Despite the name, this counts rows; there is one caption per row.
            int numberOfTupleColumns = _referenceToList.GetRowTable().Rows.Count;
            if (numberOfTupleColumns > 0)
            {
               // Make a copy of the old arrays so that we can refer to them while creating our new arrays.
               string[] oldCaptions = captions;
               bool[] oldCaptionVisible = captionVisible;

               // Now populate the new arrays.
               captions = new string[numberOfTupleColumns];
               captionVisible = new bool[numberOfTupleColumns];
               for (int i = 0; i < numberOfTupleColumns; ++i)
               {
                  if (forceUpdate // We're forced to do a full update
                      || oldCaptions == null // Or we don't have any information other than what came from the tuple-list
                      || i >= oldCaptions.Length || oldCaptionVisible == null || i >= oldCaptionVisible.Length // Or the old captions apparently didn't come from the previous tuple-list
                      || ((oldCaptions[i] == string.Empty) && oldCaptionVisible[i] == true)) // Or the old captions were derived from the previous tuple-list
                  {
                     // The default caption is the first cell of the row.
                     captions[i] = _referenceToList.GetRowTable().Rows[i][0].StringValue;
                     captionVisible[i] = true;
                  }
                  else // Old info is probably consistent with previous tuple-list, and the update is not forced. So preserve it as best we can.
                  {
                     // Preserved by position, so if rows are reordered a custom caption stays at
                     // its index rather than following its value.
                     captions[i] = oldCaptions[i];
                     captionVisible[i] = oldCaptionVisible[i];
                  }
               }
               return;
            }
         }
         // We don't have a list (which is OK, because it might just not be set yet) so we can't derive captions. So set captions and captionVisible to null.
         captions = null;
         captionVisible = null;
      }

      #endregion

      public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow tuple)
      {
         return new ListPropertyInstance(this, tuple);
      }

      #region List Name, List Reference.

      [System.Reflection.Obfuscation(Exclude = true)]
      public string ListName
      {
         get
         {
            if (_referenceToList != null)
            {
               return _referenceToList.InstanceName;
            }
            if (_listName != null)
               return _listName;
            // The constructor sets DefaultValue to NullString, so an unset list reads as
            // NullString.
            return DefaultString;
         }
         set
         {
            // The name is stored before resolving. Assigning the current value re-runs resolution,
            // which Refresh and the list-change handlers rely on.
            _listName = value;
            updateListReference();
            Changed(global::Localization.ResourceStrings.ListNameProperty(), null);
         }
      }

      public ModelElements.ObjectList ListType()
      {
         return _referenceToList;
      }

      public string GetListError()
      {
         // Only a non-empty name that fails to resolve is an error; an empty name is not.
         if (ListType() == null && !string.IsNullOrEmpty(ListName))
            return global::Localization.ResourceStrings.ErrorBadListReference();
         return null;
      }

      #endregion List Name, List Reference.

      #region Useful helpers

      // Updates the list reference from the current list name and notifies the property bus of the result.
      private void updateListReference()
      {
         if (updateReferenceToListFromListNameIfPossible(_listName ?? DefaultString) != null)
         {
            Group.RaiseDefinitionChanged(Group, this);
         }
         if (OwningModel != null)
         {
            // An unresolved name is reported as OnNameChanging, and OnNameChanged is not raised.
            if (GetListError() != null)
            {
               OwningModel.OnNameChanging(this, global::Localization.ResourceStrings.ListNameProperty());
               return;
            }
            OwningModel.OnNameChanged(this, global::Localization.ResourceStrings.ListNameProperty());
         }
      }

      // Attempt to update _referenceToList to be the list with instance name of listName, and then updates captions. Will return the updated reference of the list (which might be null).
      ModelElements.ObjectList updateReferenceToListFromListNameIfPossible(string listName)
      {
         // The previous reference decides the refresh mode. The same list keeps user captions,
         // while a different list or no list rebuilds them.
         ModelElements.ObjectList newRef = _referenceToList;
         // Cleared first, so a failed lookup leaves the reference null instead of pointing at the
         // old list.
         _referenceToList = null;
         Storage.ObjectDefinition propBus = OwningModel;
         // Without a property bus the reference stays null and captions are left as they were.
         if (propBus != null)
         {
            ModelElements.ObjectList tl = propBus.FindElement(listName, false);
            if(tl != null)
            {
               _referenceToList = tl;
            }
            this.refreshCaptions(_referenceToList != newRef);
         }
         return _referenceToList;
      }

      #endregion Useful helpers.
      #region IGridProvider implementation
      public override string GetGridObjectClassName()
      {
         return global::Localization.ResourceStrings.ListPropertyClassName();
      }
      public override string GetGridObjectDescription()
      {
         return global::Localization.ResourceStrings.ListPropertyLongDescription();
      }

      internal override AllocationModel.IValueLookup ValueProvider
      {
         get
         {
            return new Properties2.ListValueProvider(this);
         }
      }


      #endregion // IGridProvider Implementation

      #region IPropertyDefinition Overrides

      //
      // Purpose:     To return the grid property item list that describes this object to the user
      //
      public override PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList gridItemList, Bindings.ObjectDefinition context)
      {
         BuildGridPropertyItemList(gridItemList, context);

         PropertyGrid.TreeItem dataCat = gridItemList.FindOrAdd(global::Localization.ResourceStrings.CategoryName_Data);

         // Then the actual ListName.
         gridItemList.Add(
            new PropertyGrid.TreeItem(global::Localization.ResourceStrings.ListNameProperty(),
               dataCat,
               ListName,
               string.Empty,
               Dorvetec.PropertyGridFeel.list,
               global::Localization.ResourceStrings.ListNamePropertyDescription(),
               new Properties2.DelegatedProperty<string>(
                  this.getActualListNameValue,
                  this.setActualListNameValue,
                  null,
                  this.getCandidateListNamesValues,
                  this.getConnectionPointDetail,
                  null, null, null, null)));

         // And finally the captions
         PropertyGrid.TreeItem captionsCategory = gridItemList.FindOrAdd(global::Localization.ResourceStrings.CaptionsCategoryName());
         PropertyGrid.TreeItem c = new PropertyGrid.TreeItem(
                     global::Localization.ResourceStrings.ListCaptionsName(),
                     captionsCategory,
                     string.Empty,
                     string.Empty,
                     Dorvetec.PropertyGridFeel.edit,
                     global::Localization.ResourceStrings.ListCaptionsCategoryDescription(),
                     new CaptionItemProvider(this));

         gridItemList.Add(c);

         return gridItemList;
      }

      internal string[] BuildListValues()
      {
         //
         // Purpose:     To get the sorted instance names of the lists that can be referenced
         //

         System.Collections.Generic.List<string> r = new System.Collections.Generic.List<string>();
         Storage.ObjectDefinition propBus = OwningModel;
         if (propBus != null)
         {
            foreach (ModelElements.ObjectList l in propBus.GetProcessHelper())
            {
               r.Add(l.InstanceName);
            }
         }
         // Sorting happens before NullString is inserted, so it always stays first. For example,
         // "B","A" becomes NullString,"A","B".
         r.Sort();
         if (this.NullString != null)
         {
            r.Insert(0, this.NullString);
         }
         return r.ToArray();
      }
      #endregion // Dorvetec Overrides

      #region Overrides of IPropertyDefinition

      //
      // Purpose:     To respond to the refresh
      //
      public override void Refresh(PropertyGrid.RefreshReason reason)
      {
         if (reason == PropertyGrid.RefreshReason.Partial || GetListError() != null)
         {
            // Capturing ListName first picks up the resolved list's current instance name, so a
            // renamed list is followed under its new name.
            _listName = ListName;
            updateListReference();
         }
         base.Refresh(reason);
      }

      public override void UpdateForParentObjectListChange(ModelElements.ObjectList list, PropertyGrid.ChangeScope action)
      {
         // If it came from us, we can't trust the parameter being something we were referencing before and should just force a full update
         if (list == this.ListType() && action == PropertyGrid.ChangeScope.Scope2)
         {
            // Self-assignment re-runs the setter: it re-resolves the list, refreshes captions and
            // updates the grid.
            this.ListName = ListName;
            return;
         }
         base.UpdateForParentObjectListChange(list, action);
      }

      public override void UpdateForParentObjectListTupleChange(ModelElements.ObjectList list, Bindings.TableRow tuple, PropertyGrid.ChangeScope action)
      {
         if (list == this.ListType())
         {
            // Deliberately forcing full update (a) to not have to check what the tuple was before, (b) in case captions and captionVisible
            // are not the correct size compared with the new tuple-list.
            refreshCaptions(true);
            this.ListName = ListName;
            return;
         }
         base.UpdateForParentObjectListTupleChange(list, tuple, action);
      }
      #endregion // IPropertyDefinition Overrides

      #region XML stuff

      protected override void WriteXmlAttributes(System.Xml.XmlWriter writer, global::Xml.ItemsDocumentWriter context, Bindings.ContextFlags flags)
      {
         base.WriteXmlAttributes(writer, context, flags);
         // An empty List attribute is ignored on read, so an unset name loads back as unset.
         global::Xml.XmlFormatter.WriteAttribute(writer, "List", ListName);
      }

      protected override void WriteXmlBody(System.Xml.XmlWriter writer, global::Xml.ItemsDocumentWriter context)
      {
         base.WriteXmlBody(writer, context);

         // Write out the captions.
         if (captions != null && captions.Length > 0 && _referenceToList != null)
         {
            bool startedCaptionsBlock = false;
            for (int i = 0; i < captions.Length; ++i)
            {
               // Captions beyond the current row count have no value to key on and are dropped.
               if (i < _referenceToList.GetRowTable().Rows.Count)
               {
                  string defaultStrValue = _referenceToList.GetRowTable().Rows[i][0].StringValue;

                  // Only write a caption if it differs from the list value or is not visible.
                  if ((captions[i] != defaultStrValue) || (captionVisible[i] == false))
                  {
                     // The Captions element is opened lazily, so no empty element is written when
                     // every caption matches its default.
                     if (startedCaptionsBlock == false)
                     {
                        writer.WriteStartElement("Captions");
                        startedCaptionsBlock = true;
                     }
                     writer.WriteStartElement("Caption");
                     // Value is the row's first cell. On load, captions are matched by this value,
                     // not by position.
                     global::Xml.XmlFormatter.WriteAttribute(writer, "Value", defaultStrValue);
                     if (captions[i] != defaultStrValue)
                     {
                        global::Xml.XmlFormatter.WriteAttribute(writer, "Display", captions[i]);
                     }
                     if (captionVisible[i] == false)
                     {
                        // Written only when hidden; the reader treats a missing attribute as
                        // visible.
                        global::Xml.XmlFormatter.WriteAttribute(writer, "Visible", "False");
                     }
                     writer.WriteEndElement();
                  }
               }
            }
            if (startedCaptionsBlock == true)
            {
               writer.WriteEndElement();
            }
         }
      }

      protected override void ReadXmlAttributes(System.Xml.XmlReader reader, global::Xml.XmlReadContext context, Bindings.ContextFlags flags)
      {
         base.ReadXmlAttributes(reader, context, flags);
         string listName = reader.GetAttribute("List");
         if (!string.IsNullOrEmpty(listName))
         {
            this.ListName = listName;
         }
      }

      void readCaption(System.Xml.XmlReader reader)
      {
         string defaultValue = reader.GetAttribute("Value");
         string displayString = reader.GetAttribute("Display");
         string visibleStr = reader.GetAttribute("Visible");
         bool visibile = true;
         // Only a case-insensitive "False" hides the caption. Any other or missing value means
         // visible.
         if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(visibleStr, "False"))
         {
            visibile = false;
         }
         // The list must already be resolved; otherwise the caption is skipped.
         if (defaultValue != null && !string.IsNullOrEmpty(defaultValue) && _referenceToList != null)
         {
            setCaptionForTupleValue(defaultValue, displayString, visibile);
         }
      }

      // Sets the value for the caption and captionVisible associated with tuple-list value <paramref name="value"/> (if any) to be <paramref name="display"/>.
      //
      // If value is not found in the existing _referenceToList, then none of the fields are modified and false is returned.
      private bool setCaptionForTupleValue(string value, string display, bool visible)
      {
         // Attempt to find the index in _referenceToList's tuple-list.
         int index = -1;
         if (_referenceToList != null)
         {
            for (int i = 0; i < _referenceToList.GetRowTable().Rows.Count; ++i)
            {
               // The comparison is exact and case-sensitive. With duplicate row values, only the
               // first row receives the caption.
               if (_referenceToList.GetRowTable().Rows[i][0].StringValue == value)
               {
                  index = i;
                  break;
               }
            }
         }

         // Guards against caption arrays that are out of step with the current row count.
         if (index != -1 && captions != null && captionVisible != null && index >= 0 && index < captions.Length && index < captionVisible.Length)
         {
            // An empty Display keeps the existing caption, but visibility is still applied.
            if (!string.IsNullOrEmpty(display))
            {
               captions[index] = display;
            }
            captionVisible[index] = visible;
            return true;
         }
         return false;
      }

      protected override bool ReadXmlBody(System.Xml.XmlReader reader, global::Xml.XmlReadContext context, global::Xml.INameValidator flags)
      {
         if (base.ReadXmlBody(reader, context, flags))
         {
            return true;
         }

         // Each Caption child of Captions is handed to readCaption through hasCaption.
         if (global::Xml.XmlFormatter.ReadSimpleElement(reader, "Captions", null, hasCaption))
         {
            return true;
         }
         return false;
      }

      #endregion

      #region Property Accessors

      // Forcing subclasses to only return NativeObjectType of string
      public override System.Type NativeObjectType
      {
         get { return typeof(string); }
      }

      #endregion

      #region IGridItemList Property Providers.
      private string getActualListNameValue()
      {
         return this.ListName;
      }

      private void setActualListNameValue(string value)
      {
         this.ListName = value;
      }

      private string[] getCandidateListNamesValues()
      {
         return this.BuildListValues();
      }

      private string getConnectionPointDetail()
      {
         return this.GetListError();
      }
      #endregion IGridItemList Property Providers.

      #region Editable Caption Nonsense.
      private bool hasCaption(global::System.Xml.XmlReader reader)
      {
         return global::Xml.XmlFormatter.ReadSimpleElement(reader, "Caption", readCaption, null);
      }

      private class CaptionItemProvider : Properties2.DelegatedProperty<string>, PropertyGrid2.IGridPropertyItemProvider
      {
         private BehaviorProperty _parentProperty;

         public CaptionItemProvider(BehaviorProperty parent)
            : base(null, null, null, null, null, null, null, null, null)
         {
            _parentProperty = parent;
         }

         public override System.Type PropertyType
         {
            get
            {
               return null;
            }
         }

         //
         // Purpose:     To return the grid property item list that describes this object to the user
         //
         public PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList gridItemList, Bindings.ObjectDefinition context)
         {
            if (_parentProperty._referenceToList != null)
            {
               for (int i = 0; i < _parentProperty._referenceToList.GetRowTable().Rows.Count; ++i)
               {
                  string defaultValue = _parentProperty._referenceToList.GetRowTable().Rows[i][0].StringValue;
                  // captions[i] relies on captions holding one entry per row, as refreshCaptions
                  // leaves them.
                  gridItemList.Add(new PropertyGrid.TreeItem(defaultValue, null, _parentProperty.captions[i], defaultValue,
                           Dorvetec.PropertyGridFeel.editWithCheckBox, string.Format(global::Localization.ResourceStrings.ListCaptionDescription(), defaultValue),
                            new PropertyGrid.ArrayElementProperty(_parentProperty.captions, _parentProperty.captionVisible, i)
                        ));
               }
            }
            return gridItemList;
         }
      }
      #endregion Editable Caption Nonsense
   }
}
