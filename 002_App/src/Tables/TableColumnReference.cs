/*
 * Holds a property value that names a table column as "Table.Column" text, or as a reference to
 * another property of the same definition type. CompileValue checks the text and, on success,
 * stores the matching table and column. StringValue, GetObjectValue and ResolveValue then build
 * their results from that stored pair. When the bound table or column changes with
 * ChangeScope.Scope0, the text is cleared.
 */
using System;


using GalteZa;
using GalteZa.Extensions;
using Bindings;
using Definitions;
using Descriptors;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Storage;
namespace Tables
{
    internal class TableColumnReference : PropertyInstance
    {
        /// <summary>
        /// Only CompileValue sets this and the column field, and only after a successful lookup;
        /// they stay null otherwise.
        /// </summary>
        private BoundTable table=null;

        private BoundTable GetTable()
        {
            return this.table;
        }

        private PropertyDefinition column=null;
        public TableColumnReference(TableAndColumnPropertyDefinition y, TableRow z) : base(y, z) { }

        public override string StringValue
        {
            get
            {
                if ((this.GetTable() != null) && (this.column != null))
                {
                    // Uses the resolved objects' names, not the raw text. For example, table
                    // "Orders" and column "Qty" give "Orders.Qty".
                    return string.Format("{0}.{1}", (GetTable().Name), this.column.Name);
                }
                return base.stringValue;
            }
            set
            {
                base.stringValue = value;
            }
        }
        public override TreeItem GetGridItemProperties(ContextFlags y)
        {
            // The grid editor reads and writes the raw text through the two private accessors and
            // offers candidate references.
            return new TreeItem(this.GetDefinition().Name, this.GetDefinition().GetCategory(y), base.stringValue, this.GetDisplayValue(y), Dorvetec.PropertyGridFeel.list, this.GetDefinition().GetDisplayName(y), this.GetDefinition().GetDescription(y, false), new ReferenceProperty<string>(this, this.GetStringValue, this.SetStringValue, null, this.GetCandidatePropertyReferences));
        }
        public override string CompileValue()
        {
            // Resetting first means a failed compile leaves no table or column from the previous
            // value.
            this.SetErrorText(null);
            this.table = null;
            this.column = null;
            String y = this.NormalizeValue(base.stringValue);
            if (string.IsNullOrEmpty(y))
            {
                if (GetDefinition().RequiredValue)
                {
                    return ResourceStrings.ErrorPropertyValueIsRequired();
                }
                return null;
            }
            // A reference compiles without setting table or column; ResolveValue follows it later
            // against an object's run space.
            if (this.IsPropertyReference<TableAndColumnPropertyDefinition>(y, PropertyInstance.LookupScope.Owner))
            {
                return null;
            }
            String[] z = y.Split('.');
            // "A.B" gives two parts; both "A" and "A.B.C" fail here as invalid syntax.
            if (z.Length != 2)
            {
                return ResourceStrings.ErrorInvalidSyntax();
            }
            // With no owning model, the lookup yields null and the value is reported as not found.
            BoundTable aa = this.GetOwningModel()?.GetScheduleHelper().FindTable(z[0]);
            if (aa != null)
            {
                PropertyDefinition ab = aa.GetModel().FindProperty(z[1]);
                if (ab != null)
                {
                    this.table = aa;
                    this.column = ab;
                    return null;
                }
            }
            return ResourceStrings.ErrorTheSpecifiedNameWasNotFound();

        }
        public override Object GetObjectValue
        {
            get
            {
                // Either part may be null when compile failed or the text is a reference.
                return new NodeBinding(this.GetTable(), null, this.column);
            }
        }
        public NodeBinding ResolveValue(TokenRunSpace2 y, ObjectRunSpace z)
        {
            if (!this.IsAReference())
            {
                return new NodeBinding(this.GetTable(), z, this.column);
            }
            // The text names a property of the object; that property's table and column are
            // bound for the object's run space. A reference that can't be followed binds nothing.
            TableColumnReference ab = this.ResolveReference(z) as TableColumnReference;
            if (ab == null)
            {
                return new NodeBinding(null, z, null);
            }
            return new NodeBinding(ab.GetTable(), z, ab.column);
        }
        public override void UpdateForParentObjectTableChange(BoundTable y, ChangeScope z)
        {
            // Clears the text only when a Scope0 change hits the bound table; every other case
            // goes to the base class.
            if ((((this.GetTable() != null) && (this.GetTable() == y)) && (z == ChangeScope.Scope0)))
            {
                base.StringValue = string.Empty;
            }
            else
            {
                base.UpdateForParentObjectTableChange(y, z);
            }
        }
        public override void UpdateForParentObjectTableColumnChange(BoundTable y, PropertyDefinition z, ChangeScope aa)
        {
            // Both the table and the column must match the bound pair before the text is cleared.
            if (((((this.GetTable() != null) && (this.GetTable() == y)) && ((this.column != null) && (this.column == z))) && (aa == ChangeScope.Scope0)))
            {
                base.StringValue = string.Empty;
            }
            else
            {
                base.UpdateForParentObjectTableColumnChange(y, z, aa);
            }
        }
        /// <summary>
        /// These work on the raw text, so the grid never sees the formatted name that the
        /// StringValue getter builds.
        /// </summary>
        private string GetStringValue()
        {
            return base.stringValue;
        }
        private void SetStringValue(string y)
        {
            base.stringValue = y;
        }
    }
}
