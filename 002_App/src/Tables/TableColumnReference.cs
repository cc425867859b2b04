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
                // Once resolved, the text is rebuilt from the current names, so a renamed table or
                // column shows its new name.
                if ((this.GetTable() != null) && (this.column != null))
                {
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
            return new TreeItem(this.GetDefinition().Name, this.GetDefinition().GetCategory(y), base.stringValue, this.GetDisplayValue(y), Dorvetec.PropertyGridFeel.list, this.GetDefinition().GetDisplayName(y), this.GetDefinition().GetDescription(y, false), new ReferenceProperty<string>(this, this.GetStringValue, this.SetStringValue, null, this.GetCandidatePropertyReferences));
        }
        public override string CompileValue()
        {
            // Clear the old resolution first, so a failed compile leaves table and column null and
            // StringValue falls back to the raw text.
            this.ClearCompileErrors();
            this.table = null;
            this.column = null;
            String y = this.NormalizeExpression(base.expressionText);
            if (this.IsValueEmpty(null))
            {
                if (GetDefinition().RequiredValue)
                {
                    return ResourceStrings.ErrorPropertyValueIsRequired();
                }
                return null;
            }
            // Text that resolves as a reference to another property of this kind in the owner
            // keeps table and column null; ResolveValue then follows that reference.
            if (this.TryResolveReference<TableAndColumnPropertyDefinition>(y, PropertyInstance.LookupScope.Owner))
            {
                return null;
            }
            String[] z = y.Split('.');
            // Exactly one dot is required, so "Orders" and "A.B.C" are syntax errors.
            if (z.Length != 2)
            {
                return ResourceStrings.ErrorInvalidSyntax();
            }
            BoundTable aa = ElementCollections.GetObjectTables().Find(z[0]);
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
            // A missing table and a known table with a missing column give the same error.
            return ResourceStrings.ErrorTheSpecifiedNameWasNotFound();

        }
        public override Object GetObjectValue
        {
            get
            {
                // No run space here, unlike ResolveValue, which binds to the given object.
                return new NodeBinding(this.GetTable(), null, this.column);
            }
        }
        public NodeBinding ResolveValue(TokenRunSpace2 y, ObjectRunSpace z)
        {
            if (this.referencedProperty == null)
            {
                return new NodeBinding(this.GetTable(), z, this.column);
            }
            ObjectRunSpace aa = null;
            // The run space that owns the referenced property is returned through aa and used in
            // the binding.
            TableColumnReference ab = this.ResolveReferencedProperty(y, z, ref aa, -1) as TableColumnReference;
            return new NodeBinding(ab.GetTable(), aa, ab.column);
        }
        public override void UpdateForParentObjectTableChange(BoundTable y, ChangeScope z)
        {
            // Only removing the exact bound table clears the value; other changes go to the base.
            if ((((this.GetTable() != null) && (this.GetTable() == y)) && (z == ChangeScope.Removed)))
            {
                this.AssignValue(null);
            }
            else
            {
                base.UpdateForParentObjectTableChange(y, z);
            }
        }
        public override void UpdateForParentObjectTableColumnChange(BoundTable y, PropertyDefinition z, ChangeScope aa)
        {
            if (((((this.GetTable() != null) && (this.GetTable() == y)) && ((this.column != null) && (this.column == z))) && (aa == ChangeScope.Removed)))
            {
                this.AssignValue(null);
            }
            else
            {
                base.UpdateForParentObjectTableColumnChange(y, z, aa);
            }
        }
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
