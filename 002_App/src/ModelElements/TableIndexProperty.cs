/*
 * Defines an integer state variable whose value is a row index into another table, with that table
 * named by "Table.Column" key text. Setting TableKey resolves the text against the parent object
 * and owning table. It then re-registers this as a pair column on the resolved table and sets or
 * clears an error on the parent. Refresh and the table-change callbacks repeat that resolution by
 * assigning TableKey to itself, and XML read and write store the key as a TableKey attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa.Extensions;

namespace ModelElements {
internal class TableIndexProperty : global::Bindings.StateVariableDefinition {
private string tableKeyText;
private global::Tables.BoundTable keyTable;
private global::Properties2.PropertyDefinition keyColumn;
public TableIndexProperty(string name, bool flag) : base(name, true, flag, global::Dorvetec.DorvetecEnums.NumericDataType.Integer) {
}
/// <summary>
/// The initial value is -1, and ConvertToDisplay and FindMatchingColumn treat it as no row because
/// they accept only indexes of 0 or more.
/// </summary>
protected override double DefaultInitialValue {
get { return -1; }
}
protected override bool SupportsDimensions {
get { return false; }
}
protected override bool SupportsUnitType {
get { return false; }
}
public override Type TableType {
get { return typeof(int); }
}
public override Type ExportTableType {
get { return typeof(global::App.Collections.TableRowKey); }
}
public override global::Bindings.StateVariable2 CreateInstance(global::Properties.StateTableList list) {
return new global::ModelElements.TableLookupDefinition(this, list);
}
internal global::Tables.BoundTable KeyTable {
get { return this.keyTable; }
}
internal global::Properties2.PropertyDefinition KeyColumn {
get { return this.keyColumn; }
}
/// <summary>
/// A double, int or TableRowKey is reduced to an index, and a double is truncated, so 2.7 becomes
/// 2; any other type keeps -1. Without a resolved table and column, a valid index shows one-based,
/// so 0 displays as "1". With both resolved, an in-range index shows that row's key column text.
/// Every other case falls back to value.ToString().
/// </summary>
public Object ConvertToDisplay(Object value) {
if (value != null)
{
int index = -1;
if (value is double)
{
index = (int)(double)value;
}
else if (value is int)
{
index = (int)value;
}
else if (value is global::App.Collections.TableRowKey)
{
index = ((global::App.Collections.TableRowKey)value).GetIndex();
}
if (this.KeyTable == null || this.KeyColumn == null)
{
if (index >= 0)
return (index+1).ToString();
}
if (this.KeyTable != null && this.KeyColumn != null && index >= 0 && index < this.KeyTable.GetTableInfo().Rows.Count)
{
try {
return ((string)this.KeyTable.GetTableInfo().Rows[index].GetStringValue(this.KeyColumn.Name));
}
catch (ArgumentException)
{
// A lookup that throws ArgumentException shows "(Unknown)" instead of failing the display.
return "(Unknown)";
}
}
else
{
return value.ToString();
}
}
else
{
return value;
}
}
/// <summary>
/// Returns the instance in that row whose name equals the key column's name. It returns null when
/// there is no key table, when the index is out of range, or when the lookup throws
/// ArgumentException.
/// </summary>
public global::Properties2.PropertyInstance FindMatchingColumn(int index) {
if (this.KeyTable != null && index >= 0 && index < this.KeyTable.GetTableInfo().Rows.Count)
{
try
{
return this.KeyTable.GetTableInfo().Rows[index].Find((global::Properties2.PropertyInstance instance) => { return instance.Name == this.KeyColumn.Name; }, global::AllocationModel.FactoryFlag.Flag0);
}
catch (ArgumentException)
{
return null;
}
}
else
{
return null;
}
}
/// <summary>
/// Pair-column registration follows insertion and removal of the state and happens before the base
/// notification; an unresolved key table skips it.
/// </summary>
public override void NotifyStateInserted() {
this.keyTable?.AddPairColumn(this);
base.NotifyStateInserted();
}
public override void NotifyStateRemoved() {
this.keyTable?.RemovePairColumn(this);
base.NotifyStateRemoved();
}
public String TableKey {
get {
// Once resolved, the key is rebuilt from the current table and column names, so renames appear;
// while unresolved, the raw entered text is returned.
if (this.keyTable != null && this.keyColumn != null)
{
return string.Format("{0}.{1}", this.keyTable.Name, this.keyColumn.Name);
}
else
{
return this.tableKeyText;
}
}
set {
this.tableKeyText = value;
// The resolved pair is compared by reference, so assigning the same key again changes no
// registration.
Tuple<global::Tables.BoundTable, global::Properties2.PropertyDefinition> resolved = global::Tables.BoundTable.ResolveTableReference(this.tableKeyText, this.GetParentObject(), this.GetOwner());
if (!ReferenceEquals(resolved.Item1, this.keyTable) || !ReferenceEquals(resolved.Item2, this.keyColumn))
{
// The old registration is dropped before the fields change, the owner is notified, and only a
// fully resolved table and column gets the new pair-column registration.
if (!ReferenceEquals(this.keyTable, null))
{
this.keyTable.RemovePairColumn(this);
}
this.keyTable = resolved.Item1;
this.keyColumn = resolved.Item2;
if (!ReferenceEquals(this.GetOwner(), null))
{
this.GetOwner().OnRowRemoved(this);
}
if (this.keyTable != null && this.keyColumn != null)
{
this.keyTable.AddPairColumn(this);
}
}
// The error state is updated on every assignment, even an unchanged one, so self-assignment during
// a refresh can clear or raise the error.
if (this.GetParentObject() != null)
{
if (this.GetTableKeyError() != null) {
this.GetParentObject().SetPropertyError(this, global::Localization.ResourceStrings.TableKeyProperty());
}
else
{
this.GetParentObject().ClearPropertyError(this, global::Localization.ResourceStrings.TableKeyProperty());
}
}
}
}
private global::Storage.ObjectDefinition GetParentObject() {
if (this.GetOwner() == null) return null;
return this.GetOwner().Parent;
}
/// <summary>
/// The owner is the output table of the parent element of the TableStateDefinition behind
/// OwnerReference; any missing link gives null.
/// </summary>
public global::Tables.BoundTable GetOwner() {
if(this.OwnerReference != null)
{
global::Definitions.TableStateDefinition tableState = this.OwnerReference.Model as global::Definitions.TableStateDefinition;
if (tableState != null && tableState.GetParentElement() != null)
{
return tableState.GetParentElement().GetOutputTable();
}
}
return null;
}
/// <summary>
/// Only key text that was entered but did not resolve counts as an error; null or empty text does
/// not.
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
/// Offers "Table.Column" for each key property of every table under the parent, skipping tables
/// that depend on this state's owner table.
/// </summary>
private String[] GetTableKeyChoices() {
List<string> choices = new List<string>();
global::Storage.ObjectDefinition parent = this.GetParentObject();
if (parent != null)
{
foreach (global::Tables.BoundTable table in parent.GetScheduleHelper())
{
if (!table.DependsOn(this.GetOwner()))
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
protected override int LastPropertyNumber {
get { return base.LastPropertyNumber - 1; }
}
public override global::PropertyGrid.TreeItemList GetGridPropertyItemList(global::PropertyGrid.TreeItemList items, global::Bindings.ObjectDefinition definition) {
base.GetGridPropertyItemList(items, definition);
global::PropertyGrid.TreeItem category = items.FindOrAdd(global::Localization.ResourceStrings.CategoryName_Value);
// Adds an editable list row under the Value category that reads and writes TableKey, takes its
// choices from GetTableKeyChoices and is validated by GetTableKeyError.
items.Add(new global::PropertyGrid.TreeItem(global::Localization.ResourceStrings.TableKeyProperty(), category, this.TableKey, global::System.String.Empty, global::Dorvetec.PropertyGridFeel.editlist, global::Localization.ResourceStrings.TableKeyPropertyDesc(), new global::Properties2.DelegatedProperty<string>(() => {
return this.TableKey;
}, (string newKey) => {
this.TableKey = newKey;
}, null, GetTableKeyChoices, GetTableKeyError)));
return items;
}
public override String GetGridObjectClassName() {
return global::Localization.ResourceStrings.ForeignKeyStateClassName();
}
public override String GetGridObjectDescription() {
return global::Localization.ResourceStrings.ForeignKeyStateClassDescription();
}
public override void Refresh(global::PropertyGrid.RefreshReason reason) {
// Partial refreshes, and any refresh while the key is in error, reassign TableKey to resolve it
// again before the base refresh.
if (reason == global::PropertyGrid.RefreshReason.Partial || this.GetTableKeyError() != null)
{
this.TableKey = this.TableKey;
}
base.Refresh(reason);
}
public override void UpdateForParentObjectTableChange(global::Tables.BoundTable table, global::PropertyGrid.ChangeScope scope) {
// Only a default-scope change to the referenced table triggers resolution again.
if (ReferenceEquals(this.keyTable, table) && scope == default(global::PropertyGrid.ChangeScope))
{
this.TableKey = this.TableKey;
}
base.UpdateForParentObjectTableChange(table, scope);
}
public override void UpdateForParentObjectTableColumnChange(global::Tables.BoundTable table, global::Properties2.PropertyDefinition column, global::PropertyGrid.ChangeScope scope) {
// Column changes trigger resolution again only for the exact referenced table and column, and only
// in the default scope or Scope2.
if (ReferenceEquals(this.keyTable, table) && ReferenceEquals(this.keyColumn, column))
{
if (scope == default(global::PropertyGrid.ChangeScope) || scope == global::PropertyGrid.ChangeScope.Scope2)
{
this.TableKey = this.TableKey;
}
}
base.UpdateForParentObjectTableColumnChange(table, column, scope);
}
protected override void WriteXmlAttributes(global::System.Xml.XmlWriter writer, global::Xml.ItemsDocumentWriter document) {
base.WriteXmlAttributes(writer, document);
// Writes the resolved form when there is one, otherwise the raw text; an empty key writes no
// attribute.
if (!String.IsNullOrEmpty(this.TableKey))
{
global::Xml.XmlFormatter.WriteAttribute(writer, "TableKey", this.TableKey);
}
}
protected override void ReadXmlAttributes(XmlReader reader, global::Xml.XmlReadContext context) {
base.ReadXmlAttributes(reader, context);
String tableKey = reader.GetAttribute("TableKey");
// A missing or empty attribute leaves the key unassigned, so the setter's resolution and error
// update do not run.
if (!String.IsNullOrEmpty(tableKey))
{
this.TableKey = tableKey;
}
}
}
}
