namespace Definitions
{
   /// <summary>
   /// The value is compiled into a row index of the definition's list, matched first against
   /// captions and then against row values.
   /// </summary>
   class ListPropertyInstance : ModelElements.UnitizedNumericProperty, PropertyGrid2.IGridItemPropertySource
   {
      /// <summary>
      /// This is -1 when the last compile did not resolve to a row.
      /// </summary>
      private int mTupleIndex;

      #region Constructors.

      public ListPropertyInstance(BehaviorProperty pd, Bindings.TableRow tuple) : base(pd, tuple)
      {
      }

      #endregion

      #region IGridProvider Overrides

      //
      // Purpose:     To return the grid item properties so that the user can edit the object
      //
      public override PropertyGrid.TreeItem GetGridItemProperties(Bindings.ContextFlags flags)
      {
         return new PropertyGrid.TreeItem(
            base.PropertyDefinition.Name,
            base.PropertyDefinition.GetCategory(flags),
            StringValue,
            getListValueText(flags),
            Dorvetec.PropertyGridFeel.list,
            PropertyDefinition.GetDisplayName(flags),
            PropertyDefinition.GetDescription(flags, false),
            new Properties2.ReferenceProperty<string>(
               this,
               this.getGridItemPropertyValueWesternPage,
               this.setGridItemPropertyValueWesternPage,
               () => this.GetListValues(),
               this.GetCandidatePropertyReferences));
      }

      // The text shown for the value: the caption of the row it resolved to when the list has
      // captions, otherwise the value as typed.
      private string getListValueText(Bindings.ContextFlags flags)
      {
         BehaviorProperty pd = PropertyDefinition as BehaviorProperty;
         if (pd != null && pd.captions != null && mTupleIndex >= 0 && mTupleIndex < pd.captions.Length)
            return pd.captions[mTupleIndex];
         return StringValue;
      }

      // The default may name a row of another list now: a value still at the default (or at the
      // previous default given) takes the current default and is compiled against the list again.
      private void onDefaultValueChange(string previousDefault)
      {
         if (previousDefault != null && string.Equals(StringValue, previousDefault, System.StringComparison.Ordinal))
            SetStringValue(DefaultString, null, Properties2.PropertyInstance.PropertyKindHelper.Automatic());
         ClearError();
         SetError(CompileValue());
      }

      private string getGridItemPropertyValueWesternPage()
      {
         return StringValue;
      }

      private void setGridItemPropertyValueWesternPage(string value)
      {
         StringValue = value;
      }
      #endregion // IGridProvider Overrides

      #region ActualObjectProperty Overrides

      //
      // Purpose:     To return the value of the property as an object
      //
      public override object GetNativeObject()
      {
         return StringValue;
      }

      //
      // Purpose:     To update the property for a new property definition
      //
      public override void UpdateForNewPropertyDefinition()
      {
         // A new definition may point at a different list, so the default value is re-applied.
         onDefaultValueChange(null);
      }

      //
      // Purpose:     To signal whether a compile is needed to set the right value due to a property definition change
      //
      public override bool ShouldRecompileWhenGivenNewDefinition
      {
         // Always true, because the stored index depends on the definition's list and captions.
         get { return true; }
      }

      public override bool CanChangeValueDueToDefaultChange { get { return true; } }

      #endregion // ActualObjectProperty Overrides

      #region Expression Methods

      //
      // Purpose:     To return the list of candidate expressions
      //
      public override PropertyGrid2.ReferenceValue[] GetCandidatePropertyReferences()
      {
         return GetCandidatePropertyReferences(typeof(BehaviorProperty), predicate);
      }

      private bool predicate(Properties2.PropertyDefinition p)
      {
         BehaviorProperty pp = p as BehaviorProperty;
         BehaviorProperty pc = PropertyDefinition as BehaviorProperty;
         // Two properties match when both are unlinked, or when both are linked to lists of the
         // same ListType. One linked and one unlinked never match.
         if (pp.ListType() == null && pc.ListType() == null)
         {
            return true;
         }
         if (pp.ListType() != null && pc.ListType() != null  // Certainly if both are linked to lists we want to compare whether the lists are consistent
            && pp.ListType().ListType == pc.ListType().ListType)
         {
               return true;
         }

         return false;
      }

      //
      // Purpose:     Compiles the specified datatypes for this expression (see CompileValue).
      //
      public override string CompileValue()
      {
         ClearError();
         // Reset first, so any failing path below leaves the index at -1.
         mTupleIndex = -1;

         // See if we have captions.
         BehaviorProperty pd = (BehaviorProperty)PropertyDefinition;

         if (pd.captions != null)
         {
            // Go through the set of captions, if we have any, and see if they match our value; if so, use that index.
            int i = 0;
            // Captions take precedence over row values and are compared case-insensitively; the
            // first match wins. For example, with captions "Low","High", the expression "high"
            // gives index 1.
            foreach (string item in pd.captions)
            {
               if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(item, StoredText))
               {
                  // The row index itself becomes the numeric value.
                  StoredDouble = i;
                  mTupleIndex = i;
                  return null;
               }
               ++i;
            }
         }

         // We didn't see a caption representation, so just access the string value itself.

         // Verify the format of the string specified by the value
         string compileString = TrimEnumQualifier(StoredText);

         // An empty value is an error only when the definition requires one.
         if (this.expectRequiredValueThatIsEmpty(null))
         {
            if (PropertyDefinition.RequiredValue)
            {
               // A value is required for this property but wasn't specified
               return global::Localization.ResourceStrings.ErrorPropertyValueIsRequired();
            }
            return null;
         }
         else if (this.IsPropertyReference<BehaviorProperty>(compileString, Properties2.PropertyInstance.LookupScope.DisallowSubScripts))
         {
            return null;
         }

         // Attempt to look up the string directly in the list.
         int index = 0;
         if (pd.ListType() != null)
         {
            // Rows are searched in order by their first cell, case-insensitively; the first match
            // gives the index.
            foreach (Bindings.TableRow value in pd.ListType().GetRowTable().Rows)
            {
               if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(value[0].StringValue, StoredText))
               {
                  mTupleIndex = index;
                  StoredDouble = index;
                  return null;
               }
               index++;
            }
         }

         // No existing value (either in captions nor listnames), so report that the name was not found.
         return global::Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
      }

      #endregion // Expression Property Methods
   }
}
