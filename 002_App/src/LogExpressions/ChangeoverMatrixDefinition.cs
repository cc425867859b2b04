/*
 * Ties a property's text to a changeover matrix in the owning model. CompileValue resolves the
 * text and caches the match in changeoverMatrix, which StringValue, GetNativeObject and
 * GetObjectValue then read. When the text is a reference to another property, nothing is cached
 * and the FindElement overloads resolve the matrix at run time. Editing the raw text does not
 * update the cache; it is refreshed only when CompileValue runs again.
 */
using System;
using System.Collections.ObjectModel;

namespace LogExpressions
{
    internal class ChangeoverMatrixDefinition : Properties2.PropertyInstance, PropertyGrid2.IGridItemPropertySource
    {
        private Recording.ChangeoverMatrix changeoverMatrix;

        public ChangeoverMatrixDefinition(ChangeoverMatrixPropertyDefinition definition, Bindings.TableRow row) : base(definition, row)
        {
        }

        /// <summary>
        /// Resolves through the property reference only; the context argument is not used. Returns
        /// null if nothing resolves or the result is not a ChangeoverMatrix.
        /// </summary>
        public Recording.ChangeoverMatrix FindElement(Calendars.ExecutionContext context, Storage.ObjectRunSpace objectRunSpace)
        {
            return this.ResolveReference(objectRunSpace)?.GetObjectValue as Recording.ChangeoverMatrix;
        }

        public Recording.ChangeoverMatrix FindElement(Calendars.ExecutionContext tokenRunSpace, Storage.ObjectRunSpace objectRunSpace, int index)
        {
            return base.ResolveObjectValue(tokenRunSpace, objectRunSpace, index) as Recording.ChangeoverMatrix;
        }

        /// <summary>
        /// Same as the three-argument overload; tableElementRunSpace is ignored.
        /// </summary>
        public Recording.ChangeoverMatrix FindElement(Calendars.ExecutionContext context, Storage.ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, int index)
        {
            return base.ResolveObjectValue(context, objectRunSpace, index) as Recording.ChangeoverMatrix;
        }

        /// <summary>
        /// Returns null on success or the error text on failure.
        /// </summary>
        public override string CompileValue()
        {
            // Clearing the error and the cached matrix first means a failed or blank compile
            // leaves no earlier match behind.
            this.ClearError();
            this.changeoverMatrix = null;
            string name = this.TrimEnumQualifier(this.StoredText);
            // When this.IsBlank() holds, only a required property yields an error. An optional one
            // compiles with no matrix.
            if (this.IsBlank())
            {
                if (this.GetDefinition().RequiredValue)
                {
                    return Localization.ResourceStrings.ErrorPropertyValueIsRequired();
                }
                return null;
            }
            // A property reference compiles without error but leaves changeoverMatrix null, so
            // resolution happens later through FindElement.
            if (this.IsPropertyReference<ChangeoverMatrixPropertyDefinition>(name, Properties2.PropertyInstance.LookupScope.DPG))
            {
                return null;
            }
            // Scans the run setup's matrices in order and takes the first whose name matches under
            // IsSameIgnoreCaseAlt.
            foreach (Recording.ChangeoverMatrix matrix in ComponentExtensions.CollectionHelper.Wrap<Recording.ChangeoverMatrix>((Collection<Recording.ChangeoverMatrix>)GetOwningModel().getRunSetup()))
            {
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, matrix.Name))
                {
                    this.changeoverMatrix = matrix;
                    return null;
                }
            }
            return Localization.ResourceStrings.CompileErrorInvalidChangeoverMatrixName;
        }

        /// <summary>
        /// Shows the resolved matrix name once compiled, else the stored raw text. The setter
        /// changes only the raw text, so the getter keeps returning the old matrix name until the
        /// next compile.
        /// </summary>
        public override string StringValue
        {
            get
            {
                if (this.changeoverMatrix != null)
                {
                    return this.changeoverMatrix.Name;
                }
                return base.RawValue;
            }
            set
            {
                base.RawValue = value;
            }
        }

        public override object GetNativeObject()
        {
            if (this.changeoverMatrix != null)
            {
                return this.changeoverMatrix.Name;
            }
            return base.RawValue;
        }

        public override object GetObjectValue
        {
            get
            {
                return this.changeoverMatrix;
            }
        }

        /// <summary>
        /// Resets the text to the definition's NullString; the cached matrix stays until the next
        /// compile.
        /// </summary>
        public override void UpdateForNewPropertyDefinition()
        {
            base.RawValue = this.GetDefinition().NullString;
        }

        public override bool ShouldRecompileWhenGivenNewDefinition
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// If the changed matrix is the one held here and the scope is Scope0, only the error is
        /// cleared. This also applies when both are null. Any other case goes to the base handling.
        /// </summary>
        public override void UpdateForParentObjectChangeoverMatrixChange(Recording.ChangeoverMatrix matrix, PropertyGrid.ChangeScope scope)
        {
            if (this.changeoverMatrix == matrix && scope == PropertyGrid.ChangeScope.Scope0)
            {
                this.SetErrorText(null);
                return;
            }
            base.UpdateForParentObjectChangeoverMatrixChange(matrix, scope);
        }

        /// <summary>
        /// The grid editor reads and writes the raw text through GetEditValue and SetEditValue and
        /// offers GetCandidatePropertyReferences as choices; edits do not recompile.
        /// </summary>
        public override PropertyGrid.TreeItem GetGridItemProperties(Bindings.ContextFlags context)
        {
            return new PropertyGrid.TreeItem(this.GetDefinition().Name, this.GetDefinition().GetCategory(context), base.RawValue, this.GetDisplayValue(context), Dorvetec.PropertyGridFeel.editlist, this.GetDefinition().GetDisplayName(context), this.GetDefinition().GetDescription(context, false), new Properties2.ReferenceProperty<string>(this, new Func<string>(this.GetEditValue), new Action<string>(this.SetEditValue), null, new Func<PropertyGrid2.ReferenceValue[]>(this.GetCandidatePropertyReferences)));
        }

        private string GetEditValue()
        {
            return base.RawValue;
        }

        private void SetEditValue(string value)
        {
            base.RawValue = value;
        }
    }
}
