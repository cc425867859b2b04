/*
 * Caches per-row, per-target evaluation results for one table and derives cell text, staleness
 * messages, summaries and XML from them. Rows sit in a list indexed like the table's rows. Each
 * row holds a dictionary from target to result, and updates replace a result with the value
 * returned by its With or Without methods. UpdateRows fills one of three result kinds for every
 * row and target and records the index it was given. The Refresh methods strip one kind and clear
 * an index, and ValidateTarget compares the recorded indexes with the parent's counts to flag
 * out-of-date columns. Insert, remove and reset keep the list aligned with the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Bindings;
using ComponentExtensions;
using DataTable2;
using Localization;
using Dorvetec.Containers;
using Storage;
using ValueProviders;
using Xml;
using BoundTable = Tables.BoundTable;

namespace ModelHelpers
{
  internal class PerformanceRowCache
  {
    /// <summary>
    /// Value of each index field when no update of that kind has been recorded; ValidateTarget
    /// skips the staleness check for an index holding it.
    /// </summary>
    private const int NoIndex = -1;
    internal const string ElementName = "TargetResults";

    private BoundTable _table;
    private object _syncRoot = new object();
    /// <summary>
    /// Entry i holds results for table row i. A row may have no entry for a target, which readers
    /// treat as no result.
    /// </summary>
    private List<RowResults> _rows = new List<RowResults>();
    /// <summary>
    /// Each of these holds the index last passed to UpdateRows for its kind.
    /// </summary>
    private int _aboveIndex = NoIndex;
    private int _withinIndex = NoIndex;
    private int _belowIndex = NoIndex;

    internal PerformanceRowCache(BoundTable table)
    {
      _table = table;
    }

    public TargetResult GetResult(int rowIndex, TableTarget target)
    {
      // Out-of-range row indexes and targets without an entry both fall through to
      // TargetResult.Empty.
      lock (_syncRoot)
      {
        TargetResult result;
        if (rowIndex >= 0 && rowIndex < _rows.Count && _rows[rowIndex].results.TryGetValue(target, out result))
          return result;
      }
      return TargetResult.Empty;
    }

    public void ClearRows()
    {
      _rows.Clear();
    }

    /// <summary>
    /// Removes the plan value from every cached result and unsets the within index, so
    /// ValidateTarget stops checking plan columns until the next within update.
    /// </summary>
    public void RefreshWithinRows()
    {
      foreach (RowResults row in _rows)
        row.RefreshAbove();
      _withinIndex = NoIndex;
    }

    /// <summary>
    /// Removes observations from every cached result and unsets the below index, which turns off
    /// the risk-column staleness check.
    /// </summary>
    public void RefreshBelowRows()
    {
      foreach (RowResults row in _rows)
        row.RefreshWithin();
      _belowIndex = NoIndex;
    }

    /// <summary>
    /// Removes interactive values from every cached result and unsets the above index, which turns
    /// off the value and status staleness check.
    /// </summary>
    public void RefreshAboveRows()
    {
      foreach (RowResults row in _rows)
        row.RefreshBelow();
      _aboveIndex = NoIndex;
    }

    private void SetIndex(ResultKind kind, int index)
    {
      switch (kind)
      {
        case ResultKind.Above:
          _aboveIndex = index;
          break;
        case ResultKind.Within:
          _withinIndex = index;
          break;
        case ResultKind.Below:
          _belowIndex = index;
          break;
      }
    }

    public int AboveIndex
    {
      get { return _aboveIndex; }
    }

    public int WithinIndex
    {
      get { return _withinIndex; }
    }

    public int BelowIndex
    {
      get { return _belowIndex; }
    }

    /// <summary>
    /// Gives UpdateRows a bounds calculation per target and row, plus a dynamic row count read from
    /// the run space's behaviors for the table's build state. A null run space or a null behaviors
    /// collection gives a count of zero.
    /// </summary>
    public bool UpdateTarget(ObjectRunSpace runSpace, ResultKind kind, int index)
    {
      return UpdateRows(kind, index,
          (target, rowIndex) => target.ComputeResult(_table, rowIndex, runSpace),
          table =>
          {
            int? count = runSpace?.Behaviors?[table.GetBuildState()].GetCount();
            return count.GetValueOrDefault();
          });
    }

    /// <summary>
    /// Records the index for this kind, then walks max(table rows, dynamic rows) rows; the dynamic
    /// count is consulted only when the model is editable. For example, 10 table rows and a dynamic
    /// count of 12 process 12 rows and append two new cache rows. An existing result keeps its
    /// other kinds and has only this kind's fields replaced, while a target seen for the first time
    /// starts from an empty result bound to it. The method returns true once any row and target is
    /// processed.
    /// </summary>
    public bool UpdateRows(ResultKind kind, int index, Func<TableTarget, int, BoundsValue> boundsFunc, Func<BoundTable, int> getDynamicRowCount)
    {
      bool changed = false;
      lock (_syncRoot)
      {
        SetIndex(kind, index);
        int rowCount = _table.GetTableInfo().Rows.Count;
        int dynamicRowCount = 0;
        if (_table.IsModelEditable())
          dynamicRowCount = getDynamicRowCount != null ? getDynamicRowCount(_table) : 0;
        int count = Math.Max(rowCount, dynamicRowCount);

        for (int rowIndex = 0; rowIndex < count; rowIndex++)
        {
          RowResults row;
          if (rowIndex < _rows.Count)
          {
            row = _rows[rowIndex];
          }
          else
          {
            row = new RowResults();
            _rows.Add(row);
          }

          _table.GetModel().ForEachTarget(target =>
          {
            TargetResult result;
            if (!row.results.TryGetValue(target, out result))
              result = TargetResult.Empty.WithTarget(target);

            BoundsValue bounds = boundsFunc(target, rowIndex);
            // Above stores the lower value and label as interactive data. Within stores the full
            // plan, including bounds type, upper value and margin. Below stores the lower value
            // with the bounds type as an observation.
            switch (kind)
            {
              case ResultKind.Above:
                result = result.WithInteractive(bounds.Lower, bounds.Label);
                break;
              case ResultKind.Within:
                result = result.WithPlan(bounds.Lower, bounds.Label, bounds.BoundsType, bounds.Upper, bounds.Margin);
                break;
              case ResultKind.Below:
                result = result.WithObservation(bounds.Lower, bounds.BoundsType);
                break;
            }
            row.results[target] = result;
            changed = true;
          });
        }
      }
      return changed;
    }

    internal string ValidateTarget(TableRow row, string propertyName)
    {
      if (_table?.Parent == null)
        return null;

      // A column is stale when the index recorded for its kind differs from the parent's matching
      // count: created count for value or status columns, started count for plan columns, stopped
      // count for risk columns. For example, AboveIndex 3 with a created count of 5 makes value
      // columns return the out-of-date message. An unset index never triggers.
      if (AboveIndex != NoIndex && _table.Parent.GetCreatedCount() != AboveIndex && ColumnSuffixes.IsValueOrStatus(propertyName)
          || WithinIndex != NoIndex && _table.Parent.GetStartedCount() != WithinIndex && ColumnSuffixes.IsPlanValueOrStatus(propertyName)
          || BelowIndex != NoIndex && _table.Parent.GetStoppedCount() != BelowIndex && ColumnSuffixes.IsRiskColumn(propertyName))
        return ResourceStrings.TableResultsOutOfDate();

      return null;
    }

    internal object GetCellValue(TableRow row, string propertyName)
    {
      bool isConfidence = false;
      // The risk-average suffix is tried first; only if it does not match is the risk-probability
      // suffix tried, and a match there selects the confidence format. A name that matches neither
      // leaves targetName null, and the method returns null.
      string targetName = ColumnSuffixes.TrimRiskAverage(propertyName);
      if (targetName == null)
      {
        targetName = ColumnSuffixes.TrimRiskProbability(propertyName);
        isConfidence = true;
      }

      if (targetName != null && row.RowIndex < _rows.Count)
      {
        RowResults rowResults = _rows[row.RowIndex];
        TableTarget target = _table.GetModel().FindTarget(targetName);
        if (target != null)
        {
          TargetResult result;
          if (rowResults.results.TryGetValue(target, out result))
          {
            // Both formats take the confidence interval type from the coordinator's run settings;
            // the summary also uses its units provider and the target.
            if (isConfidence)
              return result.FormatConfidence(_table.Parent.Coordinator.GetRunSettings().GetConfidenceIntervalType());
            return result.FormatSummary(_table.Parent.Coordinator.GetRunSettings().GetConfidenceIntervalType(), _table.Parent.Coordinator.GetRunSettings().GetUnitsProvider(), target);
          }
        }
      }
      return null;
    }

    internal bool IsIndexSet(int aboveIndex, int withinIndex, int belowIndex)
    {
      // True when any one of the three indexes matches, not all of them. For example, stored
      // indexes (3, 1, 1) against arguments (3, 0, 0) return true.
      return AboveIndex == aboveIndex || WithinIndex == withinIndex || BelowIndex == belowIndex;
    }

    internal void ResetListBindings()
    {
      _table.GetTableInfo().Rows.ResetBindings();
    }

    /// <summary>
    /// Grows the cache with empty rows up to the table's row count and never shrinks it. The count
    /// is checked before locking, so the lock is taken only when growth is needed.
    /// </summary>
    private void EnsureRows()
    {
      int count = _table.GetTableInfo().Rows.Count;
      if (_rows.Count < count)
      {
        lock (_syncRoot)
        {
          _rows.Capacity = count;
          while (_rows.Count < count)
            _rows.Add(new RowResults());
        }
      }
    }

    /// <summary>
    /// Both arguments are ignored; any row change only makes sure the cache is at least as long as
    /// the table.
    /// </summary>
    internal void OnRowsChanged(TableTarget target, int index)
    {
      EnsureRows();
    }

    internal void InsertRow(TableRow row)
    {
      if (_table.GetModel().GetTargets().Count == 0)
        return;

      int index = row.RowIndex;
      lock (_syncRoot)
      {
        // An index equal to the current count appends. Any index outside 0..count is ignored and
        // leaves later entries where they are.
        if (index >= 0 && index <= _rows.Count)
          _rows.Insert(index, new RowResults());
      }
    }

    internal void RemoveRow(TableRow row)
    {
      int index = row.RowIndex;
      lock (_syncRoot)
      {
        // Removing shifts every later entry down by one, so entries keep matching table row
        // positions.
        if (index >= 0 && index < _rows.Count)
          _rows.RemoveAt(index);
      }
    }

    internal void ResetRows()
    {
      lock (_syncRoot)
      {
        _rows.Clear();
      }
    }

    internal IEnumerable<TableTargetPerformanceSummaryResult> BuildSummaries()
    {
      // Produces eight results per target, a total and a percentage for each of the four bounds
      // categories, counted from each row's plan bounds. The percentage divides by the number of
      // cached rows, not by the rows that had a result. With 12 cached rows and 3 above bounds,
      // Above gives a total of 3 and a percentage of 25.
      var summaries = new List<TableTargetPerformanceSummaryResult>();
      _table.GetModel().ForEachTarget(target =>
      {
        Tuple<int, int, int, int> counts = _rows.Aggregate(new Tuple<int, int, int, int>(0, 0, 0, 0), (total, row) => CountRow(total, row, target));
        summaries.Add(new TableTargetPerformanceSummaryResult(_table, target, BoundsType.AboveBounds, TableTargetPerformanceSummaryStatistics.Total, counts.Item1));
        summaries.Add(new TableTargetPerformanceSummaryResult(_table, target, BoundsType.AboveBounds, TableTargetPerformanceSummaryStatistics.Percent, (double)counts.Item1 / _rows.Count * 100d));
        summaries.Add(new TableTargetPerformanceSummaryResult(_table, target, BoundsType.WithinBounds, TableTargetPerformanceSummaryStatistics.Total, counts.Item2));
        summaries.Add(new TableTargetPerformanceSummaryResult(_table, target, BoundsType.WithinBounds, TableTargetPerformanceSummaryStatistics.Percent, (double)counts.Item2 / _rows.Count * 100d));
        summaries.Add(new TableTargetPerformanceSummaryResult(_table, target, BoundsType.BelowBounds, TableTargetPerformanceSummaryStatistics.Total, counts.Item3));
        summaries.Add(new TableTargetPerformanceSummaryResult(_table, target, BoundsType.BelowBounds, TableTargetPerformanceSummaryStatistics.Percent, (double)counts.Item3 / _rows.Count * 100d));
        summaries.Add(new TableTargetPerformanceSummaryResult(_table, target, BoundsType.NoValue, TableTargetPerformanceSummaryStatistics.Total, counts.Item4));
        summaries.Add(new TableTargetPerformanceSummaryResult(_table, target, BoundsType.NoValue, TableTargetPerformanceSummaryStatistics.Percent, (double)counts.Item4 / _rows.Count * 100d));
      });
      return summaries;
    }

    /// <summary>
    /// Folds one row into the running counts for a target. A row with no entry for the target, or
    /// with a plan bounds outside the four categories, adds nothing, so the four counts can sum to
    /// less than the row count.
    /// </summary>
    private static Tuple<int, int, int, int> CountRow(Tuple<int, int, int, int> counts, RowResults row, TableTarget target)
    {
      int above = counts.Item1;
      int within = counts.Item2;
      int below = counts.Item3;
      int noValue = counts.Item4;

      TargetResult result;
      if (row.results.TryGetValue(target, out result))
      {
        switch (result.PlanBounds)
        {
          case BoundsType.AboveBounds:
            above++;
            break;
          case BoundsType.WithinBounds:
            within++;
            break;
          case BoundsType.BelowBounds:
            below++;
            break;
          case BoundsType.NoValue:
            noValue++;
            break;
        }
      }
      return new Tuple<int, int, int, int>(above, within, below, noValue);
    }

    /// <summary>
    /// Opens the wrapper element only when the first result with plan data or a modification is
    /// found, so rows with nothing to save produce no element. Targets are visited in the source
    /// table's model order, and rows beyond the cache or without results write nothing.
    /// </summary>
    internal void WriteRowXml(XmlWriter writer, BoundTable sourceTable, int rowIndex)
    {
      if (rowIndex >= _rows.Count)
        return;

      RowResults row = _rows[rowIndex];
      if (row == null || row.results.Count == 0)
        return;

      bool started = false;
      foreach (TableTarget target in sourceTable.GetModel().GetTargets())
      {
        TargetResult result;
        if (row.results.TryGetValue(target, out result))
        {
          if (result.HasPlanData || result.IsModified)
          {
            if (!started)
            {
              writer.WriteStartElement(ElementName);
              started = true;
            }
            result.WriteXml(writer, target);
          }
        }
      }

      if (started)
        writer.WriteEndElement();
    }

    internal bool ReadRowXml(XmlReader reader, XmlReadContext readContext, BoundTable sourceTable, int rowIndex)
    {
      // Each body item is read as a target result for the source table. A non-empty result is
      // stored under its subject target, and the cache first grows with empty rows until rowIndex
      // exists. The callback returns whether the item was stored.
      return XmlFormatter.ReadSimpleElement(reader, ElementName, null, bodyReader =>
      {
        TargetResult result = TargetResult.ReadXml(reader, readContext, sourceTable);
        if (!result.IsEmpty())
        {
          while (_rows.Count < rowIndex + 1)
            _rows.Add(new RowResults());
          _rows[rowIndex].results[result.Subject] = result;
          return true;
        }
        return false;
      });
    }

    /// <summary>
    /// Result map for one table row, keyed by target.
    /// </summary>
    private class RowResults
    {
      public readonly Dictionary<TableTarget, TargetResult> results = new Dictionary<TableTarget, TargetResult>();

      public void RefreshAbove()
      {
        // Iterates a copied snapshot of the entries so that each value can be reassigned in the
        // dictionary during the loop.
        foreach (KeyValuePair<TableTarget, TargetResult> entry in new List<KeyValuePair<TableTarget, TargetResult>>(results))
          results[entry.Key] = entry.Value.WithoutPlanValue();
      }

      public void RefreshWithin()
      {
        foreach (KeyValuePair<TableTarget, TargetResult> entry in new List<KeyValuePair<TableTarget, TargetResult>>(results))
          results[entry.Key] = entry.Value.WithoutObservations();
      }

      public void RefreshBelow()
      {
        foreach (KeyValuePair<TableTarget, TargetResult> entry in new List<KeyValuePair<TableTarget, TargetResult>>(results))
          results[entry.Key] = entry.Value.WithoutInteractive();
      }
    }

    /// <summary>
    /// Selects which part of a result UpdateRows fills and which index field it records.
    /// </summary>
    public enum ResultKind
    {
      Above = 0,
      Within = 1,
      Below = 2,
    }
  }
}
