/*
 * Flat list of summary results for every table in the session's schedule helper, rebuilt wholesale
 * by Reload.
 */
using System;
using App.Experiments;
using DataTable2;
using Dorvetec.Containers;
using Support;
using System.ComponentModel;
using BoundTable = Tables.BoundTable;

namespace ModelHelpers
{
  class SummaryBindingList : BindingList<TableTargetPerformanceSummaryResult>
  {
    public SummaryBindingList(ModelSession exp)
    {
      _exp = exp;
    }

    private IDisposable SuspendBindingListChanged()
    {
      // Passes ImmediateScope false, the current RaiseListChangedEvents value, a setter for that
      // flag and a ResetBindings callback; Reload wraps its clear and adds in this scope.
      return ImmediateScope.Begin<SummaryBindingList, bool>(this, false,
          this.RaiseListChangedEvents, (b, r) => b.RaiseListChangedEvents = r, b => b.ResetBindings());
    }

    public void Reload()
    {
      using (SuspendBindingListChanged())
      {
        Clear();
        foreach (BoundTable table in _exp.GetObjectDefinition().GetScheduleHelper())
        {
          var results = table.GetBindingHub().BuildSummaries();
          // Tables whose binding hub returns null add no results.
          if (results != null)
          {
            foreach (var result in results)
              Add(result);
          }
        }
      }
    }

    private readonly ModelSession _exp;
  }
}
