/*
 * Stores a date-time property as text and compiles it into the nullable DateTime _timeValue.
 * _compiledString caches the text of the last successful compile, so CompileValue skips parsing
 * until SetStringValue receives different text. Parsing tries the round-trip "O" pattern first,
 * then the current culture, then the invariant culture. During evaluation the value becomes hours
 * since the model context's start time, or NaN when there is none, and GetDateTimeValue turns
 * those hours back into a DateTime. Display text depends on whether the property is a key column,
 * while import and culture-invariant exchange go through "O" text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Bindings;
using Calendars;
using ComponentExtensions;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Dorvetec;
using Support;
using ExecutionContext = Calendars.ExecutionContext;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace Storage
{
    /// <summary>
    /// For editing properties of type DateTime.
    /// </summary>
    internal class RealExpression : UnitizedNumericProperty, IGridItemPropertySource
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        public DateTime? TimeValue
        {
            // For a required value that is not yet compiled (null or MinValue), this parses
            // StoredText directly in the TryParseDateTime order without storing the result. If
            // every parse fails, or the value is optional, it returns _timeValue, which may be
            // null.
            get
            {
                if (this.GetDefinition().RequiredValue)
                {
                    if ((this._timeValue == null) || (this._timeValue == DateTime.MinValue))
                    {
                        DateTime dt2 = DateTime.MinValue;
                        // try Roundtrip kind (i.e., "O") first to restore exact UTC value, with fallbacks
                        if (DateTime.TryParseExact(this.StoredText, "O", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.RoundtripKind, out dt2) ||
                            DateTime.TryParse(this.StoredText, out dt2) ||
                            DateTime.TryParse(this.StoredText, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dt2))
                        {
                            return dt2;
                        }
                    }
                }

                return this._timeValue;
            }
        }

        /// <summary>
        /// This holds the compiled value, with Kind set to Unspecified and truncated to a date when
        /// time is not shown. It is null for blank, "NaN" or referencing text.
        /// </summary>
        private DateTime? _timeValue;

        /// <summary>
        /// When this is non-null, CompileValue returns early. It is set by a successful compile and
        /// by SetCultureInvariantStringValue, and cleared by SetStringValue when the text changes.
        /// </summary>
        private string _compiledString;

        public RealExpression(DateTimePropertyDefinition definition, TableRow row) : base(definition, row) { }

        public override object GetNativeObject()
        {
            return this.TimeValue;
        }

        public DateTime? GetDateTimeValue(ExecutionContext context, ObjectRunSpace runSpace, ElementRunSpace elementRunSpace, int index)
        {
            // Evaluate yields an hour offset from the model start, and HoursToDateTime maps it
            // back to an absolute time.
            ExpressionValue expressionValue = Evaluate(context, runSpace, (ElementRunSpace)null, elementRunSpace, true, index);
            return runSpace.GetModelContext().HoursToDateTime(expressionValue.GetNumber());
        }

        protected override ExpressionValue GetValueCore(ExecutionContext context, ObjectRunSpace runSpace, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, bool flag)
        {
            if (this._timeValue == null)
            {
                // NaN stands for no value in the numeric evaluation.
                return (ExpressionValue)double.NaN;
            }

            // For example, with a start of 08:00 and a value of 14:30 on the same day, this gives
            // 6.5 hours.
            return (ExpressionValue)TimeConversion.TimeSpanToHours(this._timeValue.Value - runSpace.GetModelContext().StartTime());
        }

        [MemberNotNullWhen(true, nameof(_timeValue))]
        private bool HasTimeValue => this.GetDefinition().RequiredValue ? this._timeValue != null && this._timeValue != DateTime.MinValue : this._timeValue != null;

        /// <summary>
        /// This is null when the definition is not a DateTimePropertyDefinition or has no format.
        /// </summary>
        private string ImportFormat => (this.GetDefinition() as DateTimePropertyDefinition)?.DateTimeFormat?.Trim();

        public override string StringValue
        {
            get
            {
                // Key columns use the definition's FormatDateTime and all other properties use
                // FormatDateTimeSimple. Either way, without a value the raw text is shown.
                if ((this.GetDefinition() != null) && this.GetDefinition().IsKeyColumn())
                {
                    if (this.HasTimeValue)
                    {
                        return (this.GetDefinition() as DateTimePropertyDefinition).FormatDateTime(this._timeValue.Value);
                    }
                }
                else
                {
                    if (this.HasTimeValue)
                    {
                        return this.FormatSimple(this._timeValue.Value);
                    }
                }

                return base.RawValue;
            }
            set { base.RawValue = value; }
        }

        private string FormatSimple(DateTime value) { return (this.GetDefinition() as DateTimePropertyDefinition).FormatDateTimeSimple(value); }

        public override object SetStringValue(string value, object source, PropertyInstance.PropertyKindHelper mode)
        {
            // Clearing the cache only when the text differs forces the next CompileValue to
            // reparse. Resubmitting identical text keeps the existing _timeValue.
            if ((this._compiledString != null) && (value != this._compiledString))
            {
                //	When changing from one time to another, we want to regenerate the internal DateTime value, but when just changing time zones we want to leave the DateTime alone
                _compiledString = null;
            }

            return base.SetStringValue(value, source, mode);
        }
		
        public override void SetImportValue(string value, bool useDefault = false)
        {
            // With no import format, or when useDefault is set, the base import handles the value
            // unchanged.
            if (string.IsNullOrWhiteSpace(this.ImportFormat) || useDefault)
            {
                base.SetImportValue(value, useDefault);
                return;
            }

            //	If it has the time zone, it wants a parsed time OR  possible column time separators will get mixed up as a time zone; but try to preserve the seconds
            if (DateTime.TryParseExact(value, this.ImportFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out var dt))
            {
                this.RawValue = dt.ToString("O");       //	always preserve seconds, at least
            }
            else
            {
                // Unparsable input is kept inside the stored text instead of being dropped.
                this.RawValue = "CantImport(" + value + ")";
            }
        }

        public override bool HasEquivalentStringValueToDefaultString(string value)
        {
            // Parseable text counts as equivalent when RawValue equals its simple-formatted form.
            // Text that does not parse falls back to the base comparison.
            if (RealExpression.TryParseDateTime(value, out var parsed))
            {
                return this.RawValue == this.FormatSimple(parsed);
            }
            else
            {
                return base.HasEquivalentStringValueToDefaultString(value);
            }
        }

        //	Same precedence used when importing
        internal static bool TryParseDateTime(string value, out DateTime result) => DateTime.TryParseExact(value, "O", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.RoundtripKind, out result) || DateTime.TryParse(value, out result) || DateTime.TryParse(value, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out result);

        public override string CompileValue()
        {
            this.ClearError();

            // A non-empty cached string means the text already parsed, so only the required check
            // is repeated here.
            if (this._compiledString != null)
            {
                //	Already compiled; but it could have gone from nullable to non-nullable, so check that
                if (this.GetDefinition().RequiredValue && string.IsNullOrEmpty(this._compiledString))
                {
                    return ResourceStrings.ErrorPropertyValueIsRequired();
                }

                return null;
            }

            // The value is reset before parsing so that a failed compile leaves no stale value.
            this._timeValue = null;

            string text = this.TrimEnumQualifier(this.StoredText);
            // Empty trimmed text for a required property is an error. For an optional property it
            // falls through to the blank handling below.
            if ((text == "") & this.GetDefinition().RequiredValue)
            {
                return ResourceStrings.ErrorPropertyValueIsRequired();
            }
            if (this.IsPropertyReference<DateTimePropertyDefinition>(text, PropertyInstance.LookupScope.DPG))
            {
                return null;
            }
            // Blank text or "NaN" in any case gives no value for an optional property. This check
            // uses the untrimmed StoredText.
            if ((string.IsNullOrEmpty(this.StoredText) || StringExtensions.IsSameIgnoreCase(this.StoredText, "NaN")) && !this.GetDefinition().RequiredValue)
            {
                this._timeValue = null;
            }
            else if (this.StoredText != null)
            {
                if (!RealExpression.TryParseDateTime(this.StoredText, out DateTime dt2))
                {
                    return ResourceStrings.ErrorInvalidSyntax();
                }

                this._timeValue = dt2;
            }

            if (this._timeValue != null)
            {
                // SpecifyKind drops the UTC or local kind without shifting the clock time; for
                // example "T10:00:00Z" stays 10:00.
                this._timeValue = DateTime.SpecifyKind(this._timeValue.Value, DateTimeKind.Unspecified);
            }

            var definition = (DateTimePropertyDefinition)this.GetDefinition();
            if (this._timeValue != null)
            {
                // The value returned by IsInfinityAllowed() acts as a lower bound here and is
                // included in the error message.
                if (this._timeValue < definition.IsInfinityAllowed())
                {
                    return string.Format(ResourceStrings.CompileErrorTimeMustBeLaterThan, definition.IsInfinityAllowed());
                }
            }

            if ((this._timeValue != null) && !definition.GetShowTime())
            {
                //	Inputs can only be DateTime; it is rounded to a date for dates-only inputs
                this._timeValue = this._timeValue.Value.Date;
            }

            // Only a successful compile reaches this point, so every error path leaves the cache
            // empty and the next compile tries again.
            this._compiledString = this.StoredText;
            return null;
        }

        public override TreeItem GetGridItemProperties(ContextFlags flags)
        {
            // Definitions that show time get a date-time editor, others a date-only editor.
            PropertyGridFeel feel = (this.GetDefinition() as DateTimePropertyDefinition).GetShowTime() ? PropertyGridFeel.dateTime : PropertyGridFeel.date;
            return new TreeItem(this.GetDefinition().Name, this.GetDefinition().GetCategory(flags), this.RawValue, this.GetDisplayValue(flags), feel, this.GetDefinition().GetDisplayName(flags), this.GetDefinition().GetDescription(flags, false), new ReferenceProperty<string>(this, this.GetEditText, this.SetEditText, null, this.GetCandidatePropertyReferences));
        }

        public override string GetCultureInvariantStringValue()
        {
            if (this.HasTimeValue)
            {
                // "O" keeps full tick precision. After compilation the Kind is Unspecified, so no
                // offset is written.
                return this._timeValue.Value.ToString("O", CultureInfo.InvariantCulture);
            }
            return base.GetCultureInvariantStringValue();
        }

        public override void SetCultureInvariantStringValue(string value, PropertyInstance.PropertyKindHelper mode)
        {
            // handle string formatted with full seconds value by converting to Dorvetec format
            string tempValue = value; // preserve input in case of failure, so we store the invariant value anyway
            // On a successful parse, the parsed value and the cache are set directly. That makes
            // later CompileValue calls skip parsing, along with the SpecifyKind and date-only
            // steps.
            if (DateTime.TryParseExact(value, "O", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime invariantValue) ||
                DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out invariantValue))
            {
                // ToString() uses the current culture's default pattern. When parsing fails, the
                // original text is passed to the base class unchanged.
                tempValue = invariantValue.ToString(); // Dorvetec format
                this._timeValue = invariantValue;
                this._compiledString = tempValue;
            }
            base.SetCultureInvariantStringValue(tempValue, mode);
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
