/*
 * Checks a row's identifier value and returns an error message, or null when the value is
 * accepted, by running the name validator and then looking for the same raw value in the same
 * column of sibling rows.
 */
using System.Linq;
using R = Localization.ResourceStrings;
using Bindings;
using Tables;
using Properties2;
using Xml;

namespace ModelElements
{
    class DuplicateValueCheck : PropertyInstance
    {
        public DuplicateValueCheck(IdentifierProperty y, TableRow z) : base(y, z)
        {

        }

        public override string CompileValue()
        {
            ClearError();
            this.TrimEnumQualifier(StoredText);

            string value = null;

            // When the name check fails, whatever text the validator left in value is returned as
            // the error.
            if (!NameValidator.IsValidName(StoredText, ref value))
            {
                return value;
            }

            RepeatGroup group = OwningRow.ParentGroup;

            // A row with no parent group skips the duplicate check.
            if (group != null && group.Rows.Cast<TableRow>().Where(IsOtherRow).Any(HasSameValue))
            {
                return string.Format(R.ErrorDuplicateIdentifier2(), RawValue);
            }

            return null;
        }

        bool IsOtherRow(TableRow y)
        {
            return !ReferenceEquals(y, OwningRow);
        }

        bool HasSameValue(TableRow y)
        {
            // Exact, case-sensitive string comparison of RawValue at this property's column index.
            return y[GetDefinition().PropertyIndex].RawValue == RawValue;
        }
    }
}
