/*
 * Turns a stored name into a reference to a neural network model taken from the owning model's
 * facility helper. CompileValue clears the old result, then handles the blank, property-reference
 * and name-match cases in turn, and keeps any match in a field. StringValue, GetObjectValue and
 * the grid editor read that field and fall back to the raw text when nothing was resolved. Edits
 * write the raw text, while resolvedModel is set only inside CompileValue.
 */
using System;

namespace Experimentation
{
    class ObjectReferenceProperty : Properties2.PropertyInstance
    {
        /// <summary>
        /// Stays null when the text is blank, names a property reference, matches no model, or has
        /// not been compiled.
        /// </summary>
        private Recording.NeuralNetworkModel resolvedModel = null;



        public ObjectReferenceProperty(Properties2.PropertyDefinition y, Bindings.TableRow z)
            : base(y, z)
        {
        }

        public Recording.NeuralNetworkModel ResolveItem(Calendars.ExecutionContext y, Storage.ObjectRunSpace z)
        {
            // The as cast gives null, not an exception, when the resolved object is not a
            // NeuralNetworkModel.
            return this.ResolveObjectValue(y, z, -1) as Recording.NeuralNetworkModel;
        }

        public override string CompileValue()
        {
            this.ClearError();
            // Resetting first means a failed compile never keeps a model left over from an earlier
            // value.
            this.resolvedModel = null;
            string t = this.TrimEnumQualifier(StoredText);

            if (this.IsBlank())
            {
                //an empty string
                if (this.GetDefinition().RequiredValue)
                {
                    return global::Localization.ResourceStrings.ErrorPropertyValueIsRequired();
                }
                return null;
            }

            // A reference to a ModelReferenceProperty is accepted with no error and leaves
            // resolvedModel null.
            if (this.IsPropertyReference<ModelReferenceProperty>(t, Properties2.PropertyInstance.LookupScope.DPG))
            {
                return null;
            }

            //look the name up among the neural network models and either set the reference or return an error
            foreach (Recording.NeuralNetworkModel o in this.GetOwningModel().GetFacilityHelper())
            {
                // Both sides are trimmed the same way, and the first match wins, so duplicate
                // names resolve to whichever model the helper lists first.
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(this.TrimEnumQualifier(o.Name), t))
                {
                    this.resolvedModel = o;
                    return null;
                }
            }

            return global::Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
        }

        public override string StringValue
        {
            get
            {
                // Returning the model's current Name means a renamed model shows its new name
                // without a recompile.
                if (this.resolvedModel != null)
                {
                    return this.resolvedModel.Name;
                }
                return this.RawValue;
            }

            set
            {
                this.RawValue = value;
            }
        }

        public override object GetObjectValue
        {
            get { return this.resolvedModel; }
        }

        public override void UpdateForParentObjectNeuralNetworkModelChange(Recording.NeuralNetworkModel y, PropertyGrid.ChangeScope z)
        {
            // Only the removal scope for the model this property points to marks it invalid. Other
            // scopes, or changes to other models, go to the base handling.
            if (this.resolvedModel == y && z == PropertyGrid.ChangeScope.Scope0)
            {
                //the referenced model is being removed, so set property to invalid
                this.SetErrorText(null);
            }
            else
            {
                //the referenced model is renaming, duplicating or exchanging, so update property accordingly
                base.UpdateForParentObjectNeuralNetworkModelChange(y, z);
            }
        }

        public override PropertyGrid.TreeItem GetGridItemProperties(Bindings.ContextFlags y)
        {
            // The grid edits through GetEditValue and SetEditValue, so it shows the resolved name
            // but writes raw text.
            return new PropertyGrid.TreeItem(
                this.GetDefinition().Name,
                this.GetDefinition().GetCategory(y),
                this.RawValue,
                this.GetDisplayValue(y), //Use context sensitive Dorvetec value editor - this determines how the value should be displayed/edited.
                Dorvetec.PropertyGridFeel.editlist,//The way editing this property should "feel" in the grid
                this.GetDefinition().GetDisplayName(y),
                this.GetDefinition().GetDescription(y, false),
                new Properties2.ReferenceProperty<string>(this,
                    new Func<string>(this.GetEditValue),
                    new Action<string>(this.SetEditValue),
                    null,
                    GetCandidatePropertyReferences)
                );
        }

        private string GetEditValue()
        {
            // This mirrors the StringValue getter.
            if (this.resolvedModel != null)
            {
                return this.resolvedModel.Name;
            }
            return this.RawValue;
        }

        private void SetEditValue(string y)
        {
            this.RawValue = y;
        }
    }
}
