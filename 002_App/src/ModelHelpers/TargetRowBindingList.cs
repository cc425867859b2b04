/*
 * Exposes the rows of one table, the first in the submodel whose model has at least one target, as
 * a binding list for a target report, and describes its columns through ITypedList. The list
 * follows the table's row collection through its ListChanged event. It switches to another table
 * when targets are added or when the current table loses its last target. GetItemProperties builds
 * the columns each time it is called: the visible category columns first, then value, string,
 * derived and percent columns per target, with comparison columns replacing or joining them when
 * an operational plan comparison is shown.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using App.Experiments;
using Bindings;
using DataTable2;
using ModelElements;
using Storage;
using ValueProviders;
using BoundTable = Tables.BoundTable;
using FormattedDoubleColumn = Tables.FormattedDoubleColumn;
using DifferenceColumn = Tables.DifferenceColumn;
using FormattedStringColumn = Tables.FormattedStringColumn;
using StringChangeColumn = Tables.StringChangeColumn;
using ColorChangeColumn = Tables.ColorChangeColumn;
using DerivedDoubleColumn = Tables.DerivedDoubleColumn;
using RiskDeltaColumn = Tables.RiskDeltaColumn;

namespace ModelHelpers
{
  class TargetRowBindingList : BindingList<TableRow>, ITypedList
  {
    public TargetRowBindingList(Storage.ObjectDefinition submodel)
    {
      _submodel = submodel;
      _submodel.AddResourceAdded(_submodel_TargetAdded);
      _submodel.AddResourceRemoved(_submodel_TargetRemoved);

      // If there are no tables, will be null.
      SetTable(_submodel.GetScheduleHelper().OfType<BoundTable>().FirstOrDefault(t => t.GetModel().GetTargets().Count != 0));

      ReloadRows();
    }

    /// <summary>
    /// Resets bindings only when the value actually changes, so a change that leaves it the same
    /// causes no reset.
    /// </summary>
    private void _table_PropertyDescriptorChanged(PropertyDescriptor sender, bool oldValue, bool newValue)
    {
      if (oldValue != newValue)
        ResetBindings();
    }

    private BoundTable Table { get { return _table; } set { SetTable(value); } }

    /// <summary>
    /// Detaches the row and descriptor handlers from the previous table before attaching them to
    /// the new one, so only the current table drives this list. Null is accepted and leaves nothing
    /// attached.
    /// </summary>
    private void SetTable(BoundTable table)
    {
      if (_table != table)
      {
        if (_table != null)
        {
          _table.GetTableInfo().Rows.ListChanged -= RowCollection_ListChanged;
          _table.GetModel().RemovePropertyDescriptorChangedHandler(_table_PropertyDescriptorChanged);
        }
        _table = table;
        if (_table != null)
        {
          _table.GetTableInfo().Rows.ListChanged += RowCollection_ListChanged;
          _table.GetModel().AddPropertyDescriptorChangedHandler(_table_PropertyDescriptorChanged);
        }
      }
    }

    /// <summary>
    /// Acts only while no table is selected. The first addition that gives some table a target
    /// makes that table the source and loads its rows.
    /// </summary>
    private void _submodel_TargetAdded(TableTarget source)
    {
      if (Table == null)
      {
        SetTable(_submodel.GetScheduleHelper().OfType<BoundTable>().FirstOrDefault(t => t.GetModel().GetTargets().Count != 0));
        if (Table != null)
          ReloadRows();
      }
    }

    /// <summary>
    /// Acts only when the current table has lost its last target. Another table with targets is
    /// chosen, or none, in which case ReloadRows leaves the list empty.
    /// </summary>
    void _submodel_TargetRemoved(TableTarget source)
    {
      if (Table != null && Table.GetModel().GetTargets().Count == 0)
      {
        SetTable(_submodel.GetScheduleHelper().OfType<BoundTable>().FirstOrDefault(t => t.GetModel().GetTargets().Count != 0));
        ReloadRows();
      }
    }

    /// <summary>
    /// Mirrors the source collection's changes. Changes and deletions edit Items directly, which
    /// raises no ListChanged of its own, so a deletion raises ItemDeleted explicitly while a
    /// changed item is replaced silently. An added item is taken from the source at NewIndex and
    /// appended at the end. Moves and descriptor changes are ignored.
    /// </summary>
    private void RowCollection_ListChanged(object sender, ListChangedEventArgs e)
    {
      switch (e.ListChangedType)
      {
      case ListChangedType.ItemAdded:
        base.Add(_table.GetTableInfo().Rows[e.NewIndex]);
        break;
      case ListChangedType.ItemChanged:
        Items[e.NewIndex] = _table.GetTableInfo().Rows[e.NewIndex];
        break;
      case ListChangedType.ItemDeleted:
        Items.RemoveAt(e.NewIndex);
        OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, e.NewIndex));
        break;
      case ListChangedType.Reset:
        ReloadRows();
        break;
      case ListChangedType.ItemMoved:
      case ListChangedType.PropertyDescriptorAdded:
      case ListChangedType.PropertyDescriptorDeleted:
      case ListChangedType.PropertyDescriptorChanged:
        break;
      }

    }

    /// <summary>
    /// ClearItems and base.Add go through BindingList, so listeners see the clear and each added
    /// row.
    /// </summary>
    private void ReloadRows()
    {
      ClearItems();
      if (_table != null)
        foreach (TableRow row in _table.GetTableInfo().Rows)
          base.Add(row);
    }

    public void Refresh()
    {
      ReloadRows();
    }
    public System.ComponentModel.PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
    {
      if (_table == null)
        return PropertyDescriptorCollection.Empty;

      // Comparison columns are possible only when the session shows the operational plan; the
      // compare table and target are then matched by name.
      ModelSession session = _table.Parent.Coordinator;
      ModelSession compareSession = session.GetShowOperationalPlan() ? session.CompareModel : null;

      var descCol = new List<PropertyDescriptor>();

      // Handle categories first: the table's columns marked visible in the target report, in
      // column order
      foreach (var category in _table.GetModel().GetColumnList())
      {
        if (_table.GetModel().IsVisibleInTargetReport(category))
        {
          // Category columns are read-only and come before every target column, in the model's
          // column order.
          var ccpd = new RowPropertyDescriptor(category);
          ccpd.SetReadOnly(true);
          descCol.Add(ccpd);
        }
      }

      // Each value column is followed by a colour column tied to it by name or target. A target
      // with no comparison gets eight descriptors: value, string, derived and percent, each with
      // colour. With a comparison and a current risk result it gets twelve: value, difference,
      // string change, derived, risk delta and delta text, each paired with colour. With a
      // comparison but no current risk result it gets eight.
      foreach (var target in _table.GetModel().GetTargets())
      {
        BoundTable compareTable = null;
        TableTarget compareTarget = null;
        if (compareSession != null)
        {
          compareTable = compareSession.GetObjectDefinition().GetScheduleHelper().FindTable(_table.Name);
          if (compareTable != null)
            compareTarget = compareTable.GetModel().FindTarget(target.Name);
        }

        PropertyDescriptor pd = new FormattedDoubleColumn(target, _table.GetBindingHub());
        descCol.Add(pd);
        descCol.Add(new ColorColumnDescriptor(pd.Name, target, _table.GetBindingHub()));

        if (compareTarget != null)
        {
          pd = new DifferenceColumn(target, _table.GetBindingHub(), compareTarget, compareTable.GetBindingHub());
          descCol.Add(pd);
          descCol.Add(new ColorColumnDescriptor(pd.Name, target, _table.GetBindingHub()));
        }

        if (compareTarget == null)
        {
          pd = new FormattedStringColumn(target, _table.GetBindingHub());
          descCol.Add(pd);
          descCol.Add(new ColorColumnDescriptor(pd.Name, target, _table.GetBindingHub()));
        }
        else
        {
          descCol.Add(new StringChangeColumn(target, _table.GetBindingHub(), compareTarget, compareTable.GetBindingHub()));
          descCol.Add(new ColorChangeColumn(target, _table.GetBindingHub(), compareTarget, compareTable.GetBindingHub()));
        }

        pd = new DerivedDoubleColumn(target, _table.GetBindingHub());
        descCol.Add(pd);
        descCol.Add(new ColorColumnDescriptor(pd.Name, target, _table.GetBindingHub()));

        if (compareTarget != null && compareSession.IsRiskResultCurrent())
        {
          pd = new RiskDeltaColumn(target, _table.GetBindingHub(), compareTarget, compareTable.GetBindingHub());
          descCol.Add(pd);
          descCol.Add(new ColorColumnDescriptor(pd.Name, target, _table.GetBindingHub()));
        }

        if (compareTarget == null)
        {
          descCol.Add(new PercentColumn(target, _table.GetBindingHub()));
          descCol.Add(new ColorColumn(target, _table.GetBindingHub()));
        }
        else if (compareSession.IsRiskResultCurrent())
        {
          descCol.Add(new DeltaTextColumn(target, _table.GetBindingHub(), compareTarget, compareTable.GetBindingHub()));
          descCol.Add(new DeltaColorColumn(target, _table.GetBindingHub(), compareTarget, compareTable.GetBindingHub()));
        }
      }

      return new PropertyDescriptorCollection(descCol.ToArray());
    }

    public string GetListName(PropertyDescriptor[] listAccessors)
    {
      // No list name is provided.
      return null;
    }

    Storage.ObjectDefinition _submodel;
    BoundTable _table = null;

  }
}
