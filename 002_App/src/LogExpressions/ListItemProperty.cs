/*
 * Holds a property whose text names a day pattern, and resolves that name to a DayPattern2 object.
 * CompileValue clears the cached pattern and checks the trimmed text: blank, a reference to
 * another day-pattern property, or dotted text ends compilation early. Otherwise it searches the
 * owning model's experiment-setup days by name. A match is cached in _dayPattern, which then feeds
 * StringValue and GetObjectValue. Change notifications for the cached pattern either clear the
 * error or trigger a recompile, and the grid edits the raw text through an edit-list editor.
 */
using System.Collections.ObjectModel;
using Bindings;
using Calendars;
using ComponentExtensions;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Dorvetec;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;

namespace LogExpressions
{
    internal class ListItemProperty : PropertyInstance
    {
        /// <summary>
        /// Only a successful name match in CompileValue sets this. It stays null for blank text,
        /// property references and unmatched names, so StringValue then falls back to the raw text
        /// and GetObjectValue returns null.
        /// </summary>
        private DayPattern2 _dayPattern = null;
        public ListItemProperty(DayPatternPropertyDefinition definition, TableRow row) : base(definition, row) { }
        public override string StringValue
        {
            get
            {
                if (_dayPattern != null)
                    return _dayPattern.Name;

                return base.RawValue;
            }
        }

        public override TreeItem GetGridItemProperties(ContextFlags flags)
        {
            return new TreeItem(this.GetDefinition().Name, this.GetDefinition().GetCategory(flags), this.RawValue, this.GetDisplayValue(flags), PropertyGridFeel.editlist, this.GetDefinition().GetDisplayName(flags), this.GetDefinition().GetDescription(flags, false), new ReferenceProperty<string>(this, GetEditText, SetEditText, null, this.GetCandidatePropertyReferences));
        }

        public override string CompileValue()
        {
            this.ClearError();

            _dayPattern = null;
            string text = TrimEnumQualifier(this.StoredText);
            if (this.IsBlank())
            {
                if (GetDefinition().RequiredValue)
                    return ResourceStrings.ErrorPropertyValueIsRequired();

                return null;
            }

            // A reference to another day-pattern property compiles without error and leaves
            // _dayPattern null.
            if (IsPropertyReference<DayPatternPropertyDefinition>(text, PropertyInstance.LookupScope.DPG))
                return null;

            // Any other dotted text is rejected, so only plain names reach the lookup below.
            if (text.Contains("."))
                return ResourceStrings.ErrorInvalidSyntax();

            // The first pattern whose name matches ignoring case wins; for example "weekday"
            // matches a pattern named "Weekday". The cast requires GetDays to return a
            // Collection<DayPattern2>.
            var cursor = CollectionHelper.Wrap<DayPattern2>((Collection<DayPattern2>)GetOwningModel().getExperimentSetup().GetDays()).GetEnumerator();
            try
            {
                while (cursor.MoveNext())
                {
                    DayPattern2 schedule = cursor.Current;
                    if (StringExtensions.IsSameIgnoreCaseAlt(text, schedule.Name))
                    {
                        _dayPattern = schedule;
                        return null;
                    }
                }
            }
            finally
            {
                // The finally block disposes the enumerator even when the loop returns early on a
                // match.
                cursor.Dispose();
            }

            return ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
        }

        public override object GetObjectValue
        {
            get { return _dayPattern; }
        }
		
        public DayPattern2 GetListItem(ExecutionContext context, ObjectRunSpace runSpace, int index)
        {
            return base.ResolveObjectValue(context, runSpace, index) as DayPattern2;
        }


        public override void UpdateForParentObjectDayPatternChange(DayPattern2 parentDayPattern, ChangeScope type)
        {
            // This is a reference comparison, so only a change to the exact pattern this property
            // resolved to is handled here. Other patterns go to the base class.
            if ((object)this._dayPattern == parentDayPattern)
            {
                // Scope0 only clears the error text and Scope1 asks the base class to recompile.
                // Any other scope does nothing.
                if (type == ChangeScope.Scope0)
                {
                    this.SetErrorText(null);
                    return;
                }
                if (type == ChangeScope.Scope1)
                    base.Recompile((PropertyInstance.PropertyKindHelper?)null, null);
            }
            else
                base.UpdateForParentObjectDayPatternChange(parentDayPattern, type);
        }

        private string GetEditText()
        {
            return this.RawValue;
        }

        private void SetEditText(string stringValue)
        {
            this.RawValue = stringValue;
        }
    }
}
