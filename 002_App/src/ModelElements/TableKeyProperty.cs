/*
 * Defines a table column whose values refer to rows of another table, named by "Table.Column" key
 * text. Resolution, validation, choices, refresh handling and XML storage follow
 * TableIndexProperty. The differences are these: resolution uses the owning model and owner table,
 * and this property registers as an ordinary column on the key table. The owner table also resets
 * its row states when the key changes. Value choices come from a TableKeyValueProvider over the
 * resolved table and column.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa.Extensions;
using GalteZa;

namespace ModelElements {
[global::Dorvetec.Containers.PropertyDefinitionName("ForeignKeyProperty")]
internal class TableKeyProperty : global::Properties2.PropertyDefinition {
private string tableKeyText;
private global::Tables.BoundTable keyTable;
private global::Properties2.PropertyDefinition keyColumn;
public TableKeyProperty(string name) : base(name) {
this.DataFormat = global::Dorvetec.DataFormat.List;
}
public override global::Properties2.PropertyInstance CreateInstance(global::Bindings.TableRow row) {
return new global::ModelElements.IReferenceSupport(this, row);
}
public global::Tables.BoundTable KeyTable {
get { return this.keyTable; }
}
public global::Properties2.PropertyDefinition KeyColumn {
get { return this.keyColumn; }
}
public String TableKey {
get {
if (this.keyTable != null && this.keyColumn != null)
{
return String.Format("{0}.{1}", this.keyTable.Name, this.keyColumn.Name);
}
else
{
return this.tableKeyText;
}
}
set {
this.tableKeyText = value;
Tuple<global::Tables.BoundTable, global::Properties2.PropertyDefinition> resolved = global::Tables.BoundTable.ResolveTableReference(this.tableKeyText, this.OwningModel, this.OwnerTable);
// Registrations change only when resolution yields a different table or column by reference.
if (!ReferenceEquals(resolved.Item1, this.keyTable) || !ReferenceEquals(resolved.Item2, this.keyColumn))
{
global::Tables.BoundTable previousTable = this.keyTable;
this.keyTable = resolved.Item1;
this.keyColumn = resolved.Item2;
if (this.OwnerTable != null)
{
// Row states are reset before the old table drops this column; the new table adds it only when
// both table and column resolved.
this.OwnerTable.ResetRowStates(this);
}
if (previousTable != null)
{
previousTable.RemoveColumn(this);
}
if (this.keyTable != null && this.keyColumn != null)
{
this.keyTable.AddColumn(this);
}
}
// The error state follows GetTableKeyError after every assignment, including ones that leave the
// key unchanged.
if (this.OwningModel != null)
{
if (this.GetTableKeyError() != null) {
this.OwningModel.SetPropertyError(this, global::Localization.ResourceStrings.TableKeyProperty());
}
else
{
this.OwningModel.ClearPropertyError(this, global::Localization.ResourceStrings.TableKeyProperty());
}
}
}
}
/// <summary>
/// An error arises only for key text that was entered but did not resolve to a table and column.
/// </summary>
private String GetTableKeyError() {
if (!String.IsNullOrEmpty(this.tableKeyText))
{
if (this.keyTable == null || this.keyColumn == null)
{
return global::Localization.ResourceStrings.InvalidTableKey();
}
}
return null;
}
/// <summary>
/// Offers "Table.Column" for key properties of tables in the owning model, skipping tables that
/// depend on this property's owner table.
/// </summary>
private String[] GetTableKeyChoices() {
List<string> choices = new List<string>();
global::Storage.ObjectDefinition parent = this.OwningModel;
if (parent != null)
{
foreach (global::Tables.BoundTable table in parent.GetScheduleHelper())
{
if (!table.DependsOn(this.OwnerTable))
{
table.GetModel().ForEachProperty((global::Properties2.PropertyDefinition column) => {
if (table.GetModel().IsKeyProperty(column))
{
choices.Add(String.Format("{0}.{1}", table.Name, column.Name));
}
});
}
}
}
return choices.ToArray();
}
public override global::PropertyGrid.TreeItemList GetGridPropertyItemList(global::PropertyGrid.TreeItemList items, global::Bindings.ObjectDefinition definition) {
// The base rows come from BuildGridPropertyItemList; the key row is then added with TableKey as
// both getter and setter.
this.BuildGridPropertyItemList(items, definition);
global::PropertyGrid.TreeItem category = items.FindOrAdd(global::Localization.ResourceStrings.CategoryName_Value);
items.Add(new global::PropertyGrid.TreeItem(global::Localization.ResourceStrings.TableKeyProperty(), category, this.TableKey, global::System.String.Empty, global::Dorvetec.PropertyGridFeel.editlist, global::Localization.ResourceStrings.TableKeyPropertyDesc(), new global::Properties2.DelegatedProperty<string>(() => {
return this.TableKey;
}, (string newKey) => {
this.TableKey = newKey;
}, null, GetTableKeyChoices, GetTableKeyError)));
return items;
}
public override String GetGridObjectClassName() {
return global::Localization.ResourceStrings.ForeignKeyPropName();
}
public override String GetGridObjectDescription() {
return global::Localization.ResourceStrings.ForeignKeyPropDescription();
}
internal override global::AllocationModel.IValueLookup ValueProvider {
// A new provider is built on each read from the current table and column, so it follows key
// changes, and it yields no values while either is unresolved.
get { return new global::Properties2.TableKeyValueProvider(this.keyTable, this.keyColumn); }
}
/// <summary>
/// Column registration on the key table follows insertion and removal of the property, ahead of the
/// base notification.
/// </summary>
public override void NotifyPropertyInserted() {
this.keyTable?.AddColumn(this);
base.NotifyPropertyInserted();
}
public override void NotifyPropertyRemoved() {
this.keyTable?.RemoveColumn(this);
base.NotifyPropertyRemoved();
}
public override void Refresh(global::PropertyGrid.RefreshReason reason) {
// On a partial refresh, or while the key is in error, self-assignment resolves it again.
if (reason == global::PropertyGrid.RefreshReason.Partial || this.GetTableKeyError() != null)
{
this.TableKey = this.TableKey;
}
base.Refresh(reason);
}
public override void UpdateForParentObjectTableChange(global::Tables.BoundTable table, global::PropertyGrid.ChangeScope scope) {
if (ReferenceEquals(this.keyTable, table) && scope == default(global::PropertyGrid.ChangeScope))
{
this.TableKey = this.TableKey;
}
base.UpdateForParentObjectTableChange(table, scope);
}
public override void UpdateForParentObjectTableColumnChange(global::Tables.BoundTable table, global::Properties2.PropertyDefinition column, global::PropertyGrid.ChangeScope scope) {
// Column changes matter only for the exact referenced table and column, in the default scope or
// Scope2.
if (ReferenceEquals(this.keyTable, table) && ReferenceEquals(this.keyColumn, column))
{
if (scope == default(global::PropertyGrid.ChangeScope) || scope == global::PropertyGrid.ChangeScope.Scope2)
{
this.TableKey = this.TableKey;
}
}
base.UpdateForParentObjectTableColumnChange(table, column, scope);
}
protected override void WriteXmlAttributes(XmlWriter writer, global::Xml.ItemsDocumentWriter document, global::Bindings.ContextFlags flags) {
base.WriteXmlAttributes(writer, document, flags);
// Writes the resolved form if available, otherwise the raw text, and nothing when the key is
// empty.
if (!String.IsNullOrEmpty(this.TableKey))
{
global::Xml.XmlFormatter.WriteAttribute(writer, "TableKey", this.TableKey);
}
}
protected override void ReadXmlAttributes(XmlReader reader, global::Xml.XmlReadContext context, global::Bindings.ContextFlags flags) {
base.ReadXmlAttributes(reader, context, flags);
string tableKey = reader.GetAttribute("TableKey");
if (!String.IsNullOrEmpty(tableKey))
{
this.TableKey = tableKey;
}
}
/// <summary>
/// When resolved, the reference value type comes from the key column, so both report the same type;
/// otherwise the base answer is used.
/// </summary>
public override global::Hosting.ElementDefinition ElementReferenceValueType {
get {
if (this.keyColumn != null)
{
return this.keyColumn.ElementReferenceValueType;
}
return base.ElementReferenceValueType;
}
}
}
}
