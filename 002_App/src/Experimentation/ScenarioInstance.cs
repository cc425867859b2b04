/*
 * Holds one scenario of an experiment: its control values, replication counts and results, run
 * status, and its choices of table binding and data connector configuration. The owning
 * Experiment2, passed in as the object definition, supplies name validation, constraints, response
 * statistics and the model. Changes to visible state are reported back through
 * NotifyScenarioChanged. Replication results arrive from runner threads into a sorted map guarded
 * by one lock, while control writes are marshalled onto a captured synchronization context.
 * WriteScenario and ReadScenario/ReadFromXml round-trip the scenario as a Scenario element, and
 * reading prunes bindings and configurations that no longer apply.
 */
using Localization;
using Constraints;
using PropertyGrid2;
using App.Collections;
using App.Experiments;
using AllocationModel;
using Bindings;
using Calendars;
using ComponentExtensions;
using Descriptors;
using Expressions2;
using Licensing;
using LogExpressions;
using ModelElements;
using Properties2;
using PropertyGrid;
using ReplicationRunner;
using Scheduling;
using Storage;
using Support;
using Tables;
using Xml;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using DorvetecReplicationRunnerContracts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Xml;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace Experimentation
{
  /// <summary>
  /// Implements several value interfaces (controls, responses, constraints, table bindings,
  /// connector configurations), each a typed view of this same object. As a collection, it yields
  /// the experiment's statistics summaries that belong to this scenario.
  /// </summary>
  internal class ScenarioInstance : ObjectInstance, IDataErrorInfo, IScenario, INamedEntity, IControlValues, IResponseValues, IConstraintValues, ITableBindingValues, IScenarioResults, IDorvetecCollection<IScenarioResult>, IEnumerable<IScenarioResult>, IEnumerable, IComparable, IDataConnectorConfigurationValues
  {
    /// <summary>
    /// Context that control writes are sent to when they come from another thread; when null,
    /// writes run on the calling thread.
    /// </summary>
    private SynchronizationContext synchronizationContext;
    /// <summary>
    /// Error from IsNameAvailable when the name was last set, or null when the name passed; read
    /// back by IDataErrorInfo and by the grid's name item.
    /// </summary>
    private string nameError;
    private int replicationsRequired;
    /// <summary>
    /// Changed atomically by IncrementReplicationsCompleted and plainly by the private setter.
    /// </summary>
    private int replicationsCompleted;
    /// <summary>
    /// Stored inverted so that the default false leaves a new scenario active.
    /// </summary>
    private bool inactive;
    /// <summary>
    /// UTC time set by MarkRunCompleted and shown in local time by ScenarioEndedTimeStamp.
    /// </summary>
    private DateTime? lastRunCompleted;
    private ExperimentStatus status;
    private const string ScenarioElementName = "Scenario";
    private const string TableBindingsElementName = "TableBindings";
    private const string TableBindingElementName = "TableBinding";
    private const string AddInConfigurationsElementName = "AddInConfigurations";
    private const string AddInConfigurationElementName = "AddInConfiguration";
    /// <summary>
    /// Chosen binding name per table; a table with no entry here has no value, and
    /// GetTableBindingError reports that.
    /// </summary>
    private readonly Dictionary<BoundTable, string> tableBindingValues = new Dictionary<BoundTable, string>();
    /// <summary>
    /// True when the chosen binding name is not among the table's import bindings;
    /// UpdateTableBindingState keeps it in step with tableBindingValues.
    /// </summary>
    private readonly Dictionary<BoundTable, bool> tableBindingMissing = new Dictionary<BoundTable, bool>();
    /// <summary>
    /// Chosen configuration name per data connector, paired with addInConfigurationMissing in the
    /// same way as the table maps.
    /// </summary>
    private readonly Dictionary<GridDataImporter, string> addInConfigurationValues = new Dictionary<GridDataImporter, string>();
    private readonly Dictionary<GridDataImporter, bool> addInConfigurationMissing = new Dictionary<GridDataImporter, bool>();
    /// <summary>
    /// Keyed by 1-based replication number and sorted, so InvokeReplicationResponses walks
    /// replications in ascending order; every access takes replicationResultsLock.
    /// </summary>
    private SortedDictionary<int, ReplicationResult> replicationResults = new SortedDictionary<int, ReplicationResult>();
    private object replicationResultsLock = new object();
    
    public ScenarioInstance(Experiment2 experiment, string name)
      : base((Bindings.ObjectDefinition) experiment, name)
    {
      this.replicationsRequired = experiment.DefaultReplicationsRequired;
      // Prefers the context the experiment keeps in its service slot and falls back to the
      // constructing thread's current context, which may itself be null.
      this.synchronizationContext = experiment.Context.GetSlot<SynchronizationContext>(ServiceContainer.ServiceSlot.Slot46) ?? SynchronizationContext.Current;
    }

    internal SynchronizationContext GetSynchronizationContext()
    {
      return this.synchronizationContext;
    }

    [Category("Scenario")]
    [DisplayName(" ")]
    [Dorvetec.Containers.EnableCheckboxInColumnHeader(true)]
    [Obfuscation(Exclude = true)]
    public bool Active
    {
      get
      {
        return !this.inactive;
      }
      set
      {
        // Each setter that changes visible state calls NotifyScenarioChanged so the experiment can
        // refresh its views.
        this.inactive = !value;
        ((Experiment2) this.definition).NotifyScenarioChanged(this);
      }
    }

    [Category("Scenario")]
    [DisplayName("Name")]
    [Obfuscation(Exclude = true)]
    public override string InstanceName
    {
      get
      {
        return base.InstanceName;
      }
      set
      {
        // The error is cleared and then set again only if the name fails. The name is assigned
        // even when it fails; the error is surfaced through IDataErrorInfo rather than blocking
        // the edit.
        this.nameError = (string) null;
        this.IsNameAvailable(value, ref this.nameError);
        base.InstanceName = value;
        ((Experiment2) this.definition).NotifyScenarioChanged(this);
      }
    }

    [Obfuscation(Exclude = true)]
    [Browsable(false)]
    public override string Description
    {
      get
      {
        return base.Description;
      }
      set
      {
        base.Description = value;
      }
    }

    [Browsable(false)]
    public ExperimentationStatus ExperimentStatus
    {
      get
      {
        // Status is held by the shared status object, which StatusWrapper also hands to the grid.
        return this.status.GetStatus();
      }
      internal set
      {
        this.status.SetStatus(value);
        ((Experiment2) this.definition).NotifyScenarioChanged(this);
      }
    }

    [Browsable(false)]
    public bool IsExperimentLocked
    {
      get
      {
        // Backed by the status object's error flag rather than by a field of this class.
        return this.status.GetHasErrors();
      }
      internal set
      {
        this.status.SetHasErrors(value);
        ((Experiment2) this.definition).NotifyScenarioChanged(this);
      }
    }

    [DisplayName("Status")]
    [Category("Scenario")]
    [Obfuscation(Exclude = true)]
    [Dorvetec.Containers.DynamicDisplayBackgroundColorProperty("StatusWrapperColor")]
    public ExperimentStatus StatusWrapper
    {
      get
      {
        return this.status;
      }
    }

    [Category("Scenario")]
    [DisplayName("Last Run Completed At:")]
    [Obfuscation(Exclude = true)]
    public DateTime? ScenarioEndedTimeStamp
    {
      get
      {
        DateTime? completed = this.lastRunCompleted;
        if (!completed.HasValue)
          return new DateTime?();
        // For example, a run that ended at 12:00 UTC shows as 14:00 on a machine two hours ahead
        // of UTC.
        return new DateTime?(completed.GetValueOrDefault().ToLocalTime());
      }
    }

    public override bool IsOwnedBy(Bindings.ObjectDefinition owner)
    {
      // Compared by reference: the owner must be the very object definition of the experiment's
      // model session.
      return (object) (this.definition as Experiment2).GetModelSession().GetObjectDefinition() == (object) owner;
    }

    public bool IsNameAvailable(string name, ref string error)
    {
      // Keeping the current name, or changing only its case, passes without asking the experiment.
      // For example, renaming "Base" to "BASE" returns true, while renaming it to "Other" calls
      // ValidateScenarioName, which fills error on failure.
      if (!StringExtensions.IsSameIgnoreCaseAlt(name, this.Name) && !(this.definition as Experiment2).ValidateScenarioName(name, ref error))
        return false;
      return true;
    }

    public override string GetGridObjectClassName()
    {
      return ResourceStrings.ExperimentScenarioClassName();
    }

    public bool ShowsProperty(PropertyInstance property)
    {
      return (this.definition as Experiment2).IsVisibleProperty(property.GetDefinition());
    }

    [Browsable(false)]
    public string Name
    {
      get
      {
        return this.InstanceName;
      }
      set
      {
        this.InstanceName = value;
      }
    }

    [Obfuscation(Exclude = true)]
    [DisplayName("Required")]
    [Category("Replications")]
    public int ReplicationsRequired
    {
      get
      {
        return this.replicationsRequired;
      }
      set
      {
        this.replicationsRequired = value;
        ((Experiment2) this.definition).NotifyScenarioChanged(this);
        // Raising the requirement above the completed count puts the status back to its default,
        // because more runs are needed; otherwise the status is kept. For example, with 5
        // completed, setting 8 resets the status and setting 5 keeps it.
        if (this.replicationsRequired <= this.replicationsCompleted)
          return;
        this.ExperimentStatus = default(ExperimentationStatus);
      }
    }

    [Obfuscation(Exclude = true)]
    [SpecialEditor(FactoryCode.Code6, ProgressBarMaximumFieldName = "ReplicationsRequired")]
    [DisplayName("Completed")]
    [Category("Replications")]
    public int ReplicationsCompleted
    {
      get
      {
        return this.replicationsCompleted;
      }
      private set
      {
        this.replicationsCompleted = value;
        ((Experiment2) this.definition).NotifyScenarioChanged(this);
      }
    }

    [Browsable(false)]
    public IExperiment Experiment
    {
      get
      {
        return this.definition as Experiment2;
      }
    }

    public bool SetControlValue(IExperimentControl control, string value)
    {
      ExperimentControl experimentControl = control as ExperimentControl;
      if (experimentControl == null)
        return false;
      try
      {
        // Runs inline when there is no captured context or the caller is already on it. Otherwise
        // Send blocks until ApplyControlValue has run on the context.
        if (this.synchronizationContext == null || this.synchronizationContext == SynchronizationContext.Current)
          this.ApplyControlValue(experimentControl, value);
        else
          this.synchronizationContext.Send(new SendOrPostCallback((object state) => this.ApplyControlValue(experimentControl, value)), (object) null);
      }
      catch (ArgumentException)
      {
        // An ArgumentException from writing the value becomes a false result instead of
        // propagating.
        return false;
      }
      return true;
    }

    private void ApplyControlValue(ExperimentControl control, string value)
    {
      // The control's grid class name picks the target: plain controls write a stored property
      // value, and data connector controls write the configuration map. Any other kind is ignored,
      // and SetControlValue still returns true.
      if (control.GetGridObjectClassName() == ResourceStrings.ExperimentControlName())
        this.SetStoredValue(control.Name, (TextValue) value);
      else if (control.GetGridObjectClassName() == ResourceStrings.ExperimentImportDataConnectorName())
        ((IDataConnectorConfigurationValues) this)[control.Name] = value;
    }

    public bool GetControlValue(IExperimentControl control, out string value)
    {
      // For control kinds that match neither branch, value stays null and the result is still
      // true.
      value = (string) null;
      ExperimentControl experimentControl = control as ExperimentControl;
      if (experimentControl == null)
        return false;
      try
      {
        if (experimentControl.GetGridObjectClassName() == ResourceStrings.ExperimentControlName())
          value = (string) this.GetStoredValue(experimentControl.Name);
        else if (experimentControl.GetGridObjectClassName() == ResourceStrings.ExperimentImportDataConnectorName())
          value = ((IDataConnectorConfigurationValues) this)[experimentControl.Name];
      }
      catch (ArgumentException)
      {
        return false;
      }
      return true;
    }

    public bool GetResponseValue(IExperimentResponse response, out double value)
    {
      ResponseSummaryValue result = this.GetResponseResult(response as ExperimentResponse);
      // A response with no average yet gives 0 and false.
      if (!result.GetAverage().HasValue)
      {
        value = 0.0;
        return false;
      }
      value = result.GetAverage().Value;
      return true;
    }

    public bool GetResponseValueForReplication(
      IExperimentResponse response,
      int replicationNumber,
      out double value)
    {
      // The response must belong to this experiment, and replication numbers start at 1.
      if (response == null)
        throw new ArgumentNullException("iExperimentResponse");
      if (response.Experiment != this.Experiment)
        throw new ArgumentException("Called with wrong IExperimentResponse", "iExperimentResponse");
      if (replicationNumber < 1)
        throw new ArgumentException("Replication number must be 1-based", "replicationNumber");
      // Polls 6000 times at most, sleeping 10 ms after each pass, so the caller waits roughly a
      // minute for the replication to be counted as completed and its result to be stored.
      for (int i = 0; i++ < 6000; Thread.Sleep(10))
      {
        // Both the completed count and the stored result must be present; until they are, the loop
        // keeps polling.
        if (replicationNumber <= this.ReplicationsCompleted)
        {
          ReplicationResult replicationResult = this.GetReplicationResult(replicationNumber);
          if (replicationResult != null)
          {
            // Response names are matched ignoring case.
            RunReplicationResponseResult replicationResponseResult = replicationResult.GetResponseResults().Find((Predicate<RunReplicationResponseResult>) (result => StringExtensions.IsSameIgnoreCaseAlt(result.Name, response.Name)));
            if (replicationResponseResult != null)
            {
              value = replicationResponseResult.Value;
              return true;
            }
            // Once the replication's result exists, a response absent from it ends the wait at
            // once with false instead of polling on.
            value = 0.0;
            return false;
          }
        }
      }
      value = 0.0;
      return false;
    }

    public bool GetConstraintValue(
      IExperimentConstraint constraint,
      out double value)
    {
      ConstraintValue constraintValue = this.GetConstraintResult(constraint.Name);
      // A constraint with no bound value gives 0 and false.
      if (!constraintValue.GetBoundValue().HasValue)
      {
        value = 0.0;
        return false;
      }
      value = constraintValue.GetBoundValue().Value;
      return true;
    }

    [Browsable(false)]
    public IControlValues ControlValues
    {
      get
      {
        return (IControlValues) this;
      }
    }

    [Browsable(false)]
    public IResponseValues ResponseValues
    {
      get
      {
        return (IResponseValues) this;
      }
    }

    [Browsable(false)]
    public IConstraintValues ConstraintValues
    {
      get
      {
        return (IConstraintValues) this;
      }
    }

    [Browsable(false)]
    public ITableBindingValues TableBindingValues
    {
      get
      {
        return (ITableBindingValues) this;
      }
    }

    [Browsable(false)]
    public IDataConnectorConfigurationValues DataConnectorConfigurationValues
    {
      get
      {
        return (IDataConnectorConfigurationValues) this;
      }
    }

    public bool SatisfiesAllConstraints()
    {
      // A constraint with no computed value counts as met; only a value above the upper bound or
      // below the lower bound fails the scenario.
      foreach (ExperimentConstraint constraint in (this.definition as Experiment2).GetConstraints())
      {
        ConstraintValue constraintValue = this.GetConstraintResult(constraint.Name);
        if (constraintValue.GetBoundValue().HasValue && (constraintValue.IsAboveUpperBound() || constraintValue.IsBelowLowerBound()))
          return false;
      }
      return true;
    }

    string IControlValues.this[string controlName]
    {
      get
      {
        return (string) this.GetStoredValue(controlName);
      }
      set
      {
        this.SetStoredValue(controlName, (TextValue) value);
      }
    }

    double IResponseValues.this[string responseName]
    {
      get
      {
        // An unknown response name throws ArgumentException, while a known response with no
        // average yet gives NaN instead of throwing.
        ExperimentResponse response = (this.definition as IExperiment).Responses[responseName] as ExperimentResponse;
        if (response == null)
          throw new ArgumentException((string) null, "responseName");
        ResponseSummaryValue result = this.GetResponseResult(response);
        if (!result.GetAverage().HasValue)
          return Double.NaN;
        return result.GetAverage().Value;
      }
    }

    double IConstraintValues.this[string constraintName]
    {
      get
      {
        // Unknown constraint names throw; a known constraint without a value gives NaN.
        if (!((this.definition as IExperiment).Constraints[constraintName] is ExperimentConstraint))
          throw new ArgumentException((string) null, "constraintName");
        ConstraintValue constraintValue = this.GetConstraintResult(constraintName);
        if (!constraintValue.GetBoundValue().HasValue)
          return Double.NaN;
        return constraintValue.GetBoundValue().Value;
      }
    }

    string ITableBindingValues.this[string tableName]
    {
      get
      {
        // Tables are looked up by name in the model. Reading a known table that has no value gives
        // null, and writing null is rejected.
        BoundTable table = (this.definition as Experiment2).GetModelSession().GetObjectDefinition().GetScheduleHelper().FindTable(tableName);
        if (table == null)
          throw new ArgumentException((string) null, "tableName");
        string str;
        if (this.tableBindingValues.TryGetValue(table, out str))
          return str;
        return (string) null;
      }
      set
      {
        BoundTable table = (this.definition as Experiment2).GetModelSession().GetObjectDefinition().GetScheduleHelper().FindTable(tableName);
        if (table == null)
          throw new ArgumentException((string) null, "tableName");
        if (value == null)
          throw new ArgumentException((string) null, "value");
        this.SetTableBindingValue(table, value, ValueWriteMode.Overwrite);
      }
    }

    string IDataConnectorConfigurationValues.this[string addInName]
    {
        get
        {
            // Data connectors are found by exact name among the model's GridDataImporter items;
            // reading one with no value gives null, and writing null is rejected.
            GridDataImporter importer = (this.definition as Experiment2).GetModelSession().GetObjectDefinition().GetHostHelper().OfType<GridDataImporter>().FirstOrDefault<GridDataImporter>((Func<GridDataImporter, bool>)(item => item.Name == addInName));
            if (importer == null)
              throw new ArgumentException((string) null, "addInName");
            string str;
            if (this.addInConfigurationValues.TryGetValue(importer, out str))
              return str;
            return (string) null;
        }
        set
        {
            GridDataImporter importer = (this.definition as Experiment2).GetModelSession().GetObjectDefinition().GetHostHelper().OfType<GridDataImporter>().FirstOrDefault<GridDataImporter>((Func<GridDataImporter, bool>)(item => item.Name == addInName));
            if (importer == null)
              throw new ArgumentException((string) null, "addInName");
            if (value == null)
              throw new ArgumentException((string) null, "value");
            this.SetAddInConfigurationValue(importer, value, ValueWriteMode.Overwrite);
        }
    }

    public void IncrementReplicationsCompleted()
    {
      // The atomic increment keeps concurrent replication completions from losing counts; the
      // private setter is bypassed, so the notification is made here.
      Interlocked.Increment(ref this.replicationsCompleted);
      ((Experiment2) this.definition).NotifyScenarioChanged(this);
    }

    public void SetReplicationResult(int replicationNumber, ReplicationResult result)
    {
      // Tags the statistics with this scenario so that ScenarioResultEnumerator can later pick
      // them out of the experiment's summaries.
      if (result.GetStatistics() != null)
        result.GetStatistics().SetScenario(this);
      // Only the map write is locked; a later result for the same number replaces the earlier one.
      lock (this.replicationResultsLock)
        this.replicationResults[replicationNumber] = result;
      ((Experiment2) this.definition).AddObservation(result.GetStatistics());
      // After the experiment has taken the statistics as an observation, they are detached, so the
      // stored result no longer holds the archive.
      result.SetStatistics((IStatisticsArchive) null);
      ((Experiment2) this.definition).NotifyScenarioChanged(this);
    }

    public ReplicationResult GetReplicationResult(int replicationNumber)
    {
      lock (this.replicationResultsLock)
      {
        ReplicationResult result;
        if (this.replicationResults.TryGetValue(replicationNumber, out result))
          return result;
      }
      return (ReplicationResult) null;
    }

    internal ReplicationResult GetOrCreateReplicationResult(int replicationNumber)
    {
      ReplicationResult result = (ReplicationResult) null;
      // Lookup and insert happen under one lock, so threads asking for the same number share one
      // result object.
      lock (this.replicationResultsLock)
      {
        if (!this.replicationResults.TryGetValue(replicationNumber, out result))
        {
          result = new ReplicationResult(this.definition.Name, this.InstanceName, replicationNumber);
          this.replicationResults[replicationNumber] = result;
        }
      }
      return result;
    }

    public ResponseSummaryValue GetResponseResult(ExperimentResponse response)
    {
      // Each call wraps the experiment's entry for this scenario and response, which
      // GetOrAddResponse adds if it is absent.
      return new ResponseSummaryValue((this.definition as Experiment2).GetOrAddResponse(this, response.Name));
    }

    public ConstraintValue GetConstraintResult(string constraintName)
    {
      ExperimentConstraint constraint = (this.definition as IExperiment).Constraints[constraintName] as ExperimentConstraint;
      // An unknown constraint, an empty expression or an expression that cannot be made evaluable
      // gives an empty ConstraintValue.
      if (constraint != null && !string.IsNullOrEmpty(constraint.Expression))
      {
        IExpressionNode expression = constraint.GetEvaluableExpression();
        if (expression != null)
        {
          // The expression is evaluated in the run space of the experiment's scratch run.
          ObjectRunSpace runSpace = (this.definition as Experiment2).GetScratchRun().SiteObjectsRunSpace();
          IExportContext2 context = runSpace.ElementDefinition as IExportContext2;
          // Copies each of this scenario's property values into the scratch run's context first,
          // so the expression sees this scenario's controls. A property that the context rejects
          // with ArgumentException is skipped.
          using (IEnumerator<PropertyInstance> enumerator = this.propertyGroup.GetInstances().GetEnumerator())
          {
            while (enumerator.MoveNext())
            {
              PropertyInstance current = enumerator.Current;
              try
              {
                ((ObjectInstance) context).SetStoredValue(current.GetDefinition().Name, (TextValue) current.RawValue);
              }
              catch (ArgumentException)
              {
              }
            }
          }
          try
          {
            // The throwing reporter turns any evaluation problem into ReportFailedException, which
            // is caught below so the empty value is returned.
            ThrowingReporter reporter = new ThrowingReporter();
            return new ConstraintValue(new double?((double) expression.GetExpressionValue(null, runSpace, null, default(UnitType), 0, ((ElementRunSpace) runSpace).GetRunContext().UnitConversions(), false, reporter)), constraint);
          }
          catch (ReportFailedException)
          {
          }
        }
      }
      return new ConstraintValue();
    }

    public string GetTableBindingValue(BoundTable table)
    {
      string str;
      if (this.tableBindingValues.TryGetValue(table, out str))
        return str;
      return (string) null;
    }

    public void SetTableBindingValue(BoundTable table, string bindingName, ValueWriteMode writeMode = ValueWriteMode.Overwrite)
    {
      // KeepExisting leaves a present value untouched, and Overwrite always replaces it; when a
      // value is written, its missing flag is recomputed.
      if (writeMode == ValueWriteMode.KeepExisting && this.tableBindingValues.ContainsKey(table))
        return;
      this.tableBindingValues[table] = bindingName;
      this.UpdateTableBindingState(table, bindingName);
    }

    private void RemoveInvalidTableBindings()
    {
      // Iterates a snapshot array so entries can be removed during the loop; a table for which
      // HasMultipleLevels is false loses both its value and its flag.
      foreach (KeyValuePair<BoundTable, string> keyValuePair in this.tableBindingValues.ToArray<KeyValuePair<BoundTable, string>>())
      {
        if (!Experiment2.HasMultipleLevels(keyValuePair.Key))
        {
          this.tableBindingValues.Remove(keyValuePair.Key);
          this.tableBindingMissing.Remove(keyValuePair.Key);
        }
      }
    }

    internal void RefreshTableBindingStates()
    {
      // Recomputes every missing flag. Only tableBindingMissing is written, so enumerating
      // tableBindingValues here is not disturbed.
      foreach (KeyValuePair<BoundTable, string> keyValuePair in this.tableBindingValues)
        this.UpdateTableBindingState(keyValuePair.Key, keyValuePair.Value);
    }

    private void UpdateTableBindingState(BoundTable table, string bindingName)
    {
      // The name match is exact and case-sensitive. For example, value "Set2" on a table with
      // bindings "Set1" and "set2" is flagged missing.
      this.tableBindingMissing[table] = !table.GetImportBindings().Any<NamedDataBinding>((Func<NamedDataBinding, bool>) (binding => binding.Name == bindingName));
    }

    public string GetTableBindingError(string tableName)
    {
      BoundTable table = (this.definition as Experiment2).GetModelSession().GetObjectDefinition().GetScheduleHelper().FindTable(tableName);
      if (table == null)
        return (string) null;
      bool flag;
      // When the table has no flag entry, flag is false and so is the test. A missing-name error
      // takes priority over a missing-value error.
      if (this.tableBindingMissing.TryGetValue(table, out flag) & flag)
        return "A binding of this name does not exist on this table.";
      if (!this.tableBindingValues.ContainsKey(table))
        return "A binding value must be set.";
      return (string) null;
    }

    internal void RenameTableBindingValue(NamedDataBinding binding, BoundTable table, string oldName)
    {
      // Only a value that still names the old binding follows the rename; the flag is recomputed
      // for the new name either way.
      if (this.tableBindingValues.ContainsKey(table) && this.tableBindingValues[table] == oldName)
        this.tableBindingValues[table] = binding.Name;
      this.UpdateTableBindingState(table, binding.Name);
    }

    public string GetAddInConfigurationValue(GridDataImporter importer)
    {
      string str;
      if (this.addInConfigurationValues.TryGetValue(importer, out str))
        return str;
      return (string) null;
    }

    public void SetAddInConfigurationValue(GridDataImporter importer, string configurationName, ValueWriteMode writeMode = ValueWriteMode.Overwrite)
    {
      if (writeMode == ValueWriteMode.KeepExisting && this.addInConfigurationValues.ContainsKey(importer))
        return;
      this.addInConfigurationValues[importer] = configurationName;
      this.UpdateAddInConfigurationState(importer, configurationName);
    }

    private void RemoveInvalidAddInConfigurations()
    {
      foreach (KeyValuePair<GridDataImporter, string> keyValuePair in this.addInConfigurationValues.ToArray<KeyValuePair<GridDataImporter, string>>())
      {
        // Snapshot iteration as for tables; a connector for which HasValues is false loses both
        // its value and its flag.
        if (!Experiment2.HasValues(keyValuePair.Key))
        {
          this.addInConfigurationValues.Remove(keyValuePair.Key);
          this.addInConfigurationMissing.Remove(keyValuePair.Key);
        }
      }
    }

    internal void RefreshAddInConfigurationStates()
    {
      foreach (KeyValuePair<GridDataImporter, string> keyValuePair in this.addInConfigurationValues)
        this.UpdateAddInConfigurationState(keyValuePair.Key, keyValuePair.Value);
    }

    private void UpdateAddInConfigurationState(GridDataImporter importer, string configurationName)
    {
      // "[Default]" always counts as present, whatever configurations the importer lists.
      if (configurationName == "[Default]")
      {
        this.addInConfigurationMissing[importer] = false;
      }
      else
      {
        // Other names must match one of the importer's configuration names exactly.
        this.addInConfigurationMissing[importer] = !((IEnumerable<ImporterConfiguration>) importer.GetConfigurations()).Any<ImporterConfiguration>((Func<ImporterConfiguration, bool>) (configuration => configuration.GetConfigurationName() == configurationName));
      }
    }

    public string GetAddInConfigurationError(string addInName)
    {
      GridDataImporter importer = (this.definition as Experiment2).GetModelSession().GetObjectDefinition().GetHostHelper().OfType<GridDataImporter>().FirstOrDefault<GridDataImporter>((Func<GridDataImporter, bool>) (item => item.Name == addInName));
      if (importer == null)
        return (string) null;
      bool flag;
      if (this.addInConfigurationMissing.TryGetValue(importer, out flag) & flag)
        return "A configuration of this name does not exist on this data connector.";
      // Checks the value map, because a rename can add a missing-map entry for a connector that
      // has no value.
      if (!this.addInConfigurationValues.ContainsKey(importer))
        return "A configuration value must be set.";
      return (string) null;
    }

    internal void RenameAddInConfigurationValue(ImporterConfiguration configuration, ImporterItem item, string oldName)
    {
      // Only GridDataImporter items hold configurations here, so other items are ignored.
      GridDataImporter importer = item as GridDataImporter;
      if (importer == null)
        return;
      if (this.addInConfigurationValues.ContainsKey(importer) && this.addInConfigurationValues[importer] == oldName)
        this.addInConfigurationValues[importer] = configuration.GetConfigurationName();
      this.UpdateAddInConfigurationState(importer, configuration.GetConfigurationName());
    }

    public void ResetResults()
    {
      // Each setter notifies the experiment, and the stored replication results are dropped last,
      // under the lock.
      this.ReplicationsCompleted = 0;
      this.ExperimentStatus = default(ExperimentationStatus);
      this.lastRunCompleted = new DateTime?();
      this.IsExperimentLocked = false;
      lock (this.replicationResultsLock)
        this.replicationResults.Clear();
    }

    /// <summary>
    /// Empties the response results of every stored replication, keeping the replications and
    /// their other results, so response results read back from a file are not added twice.
    /// </summary>
    internal void ClearResponseResults()
    {
      lock (this.replicationResultsLock)
      {
        // Null results and null lists are skipped.
        foreach (ReplicationResult result in this.replicationResults.Values)
          result?.GetResponseResults()?.Clear();
      }
    }

    /// <summary>
    /// Empties the input parameter results of every stored replication, as ClearResponseResults
    /// does for responses.
    /// </summary>
    internal void ClearInputParameterResults()
    {
      lock (this.replicationResultsLock)
      {
        foreach (ReplicationResult result in this.replicationResults.Values)
          result?.GetInputParameterResults()?.Clear();
      }
    }

    public void MarkRunCompleted()
    {
      // Stored in UTC; ScenarioEndedTimeStamp converts it for display.
      this.lastRunCompleted = new DateTime?(DateTime.UtcNow);
    }

    public void InvokeReplicationResponses(ReplicationResponseAction action)
    {
      // The action runs while the lock is held, so other threads storing or reading results wait
      // until every response has been visited; calls back from the same thread re-enter the lock.
      lock (this.replicationResultsLock)
      {
        if (this.replicationResults == null)
          return;
        foreach (KeyValuePair<int, ReplicationResult> keyValuePair in this.replicationResults)
        {
          KeyValuePair<int, ReplicationResult> entry = keyValuePair;
          // Each response of each replication is passed along with its replication number, in
          // ascending order.
          if (entry.Value != null && entry.Value.GetResponseResults() != null)
            entry.Value.GetResponseResults().ForEach((Action<RunReplicationResponseResult>) (result => action(entry.Value.ReplicationNumber, result)));
        }
      }
    }

    public override bool CanBeReferenceProperty(string propertyName)
    {
      // No property of a scenario can be made a reference property.
      return false;
    }

    public override void NotifyRepeatGroupRowRemoved(RepeatGroup group, TableRow row)
    {
      // After the base handling, row removal, group clearing and group cleared are passed to the
      // model's OnExperimentChanged, OnExperimentStarted and OnExperimentStopped respectively.
      base.NotifyRepeatGroupRowRemoved(group, row);
      (this.definition as Experiment2).GetModelSession().GetObjectDefinition().OnExperimentChanged(row);
    }

    public override void NotifyRepeatGroupClearing(RepeatGroup group)
    {
      base.NotifyRepeatGroupClearing(group);
      (this.definition as Experiment2).GetModelSession().GetObjectDefinition().OnExperimentStarted(group.Rows);
    }

    public override void NotifyRepeatGroupCleared(RepeatGroup group)
    {
      base.NotifyRepeatGroupCleared(group);
      (this.definition as Experiment2).GetModelSession().GetObjectDefinition().OnExperimentStopped(group.Rows);
    }

    public override TreeItemList GetGridPropertyItemList(
      TreeItemList items,
      Bindings.ObjectDefinition owner)
    {
      // The name row is built from delegates, so grid edits go through InstanceName with its
      // validation and error text.
      TreeItem scenarioCategory = items.FindOrAdd(ResourceStrings.CategoryName_General);
      items.Add(new TreeItem(ResourceStrings.ExperimentScenarioNamePropertyName(), scenarioCategory, (object) this.Name, (object) null, PropertyGridFeel.none, ResourceStrings.ExperimentScenarioNamePropertyDescription(), (IGridPropertyItem) new DelegatedProperty<string>(new Func<string>(this.GetName), (Action<string>) (value => this.SetName(value)), new NameValidatorHandler<string>(this.IsNameAvailable), (Func<string[]>) null, new Func<string>(this.GetNameErrorText), (Func<bool>) null, (Func<bool>) null, (Func<IGridObjectCollection>) null, (Func<System.Drawing.Color>) null)));
      TreeItem controlsCategory = items.FindOrAdd(ResourceStrings.CategoryName_Controls);
      // Control categories start hidden.
      controlsCategory.SetVisible(false);
      items.FindOrAdd(ResourceStrings.CategoryName_ControlsGeneral).SetVisible(false);
      // Adds one item per category group, nested under its parent group's item when it has one.
      foreach (PropertyGroup group in this.definition.GetRootPropertyGroup().GetCategories())
      {
        TreeItem parent = (TreeItem) null;
        if (group.ParentGroup() != null)
          parent = items.FindOrAdd(group.ParentGroup().Name);
        items.Add(TreeItem.Create(group.Name, group.DisplayName(), parent, group.Description, group.InitiallyExpanded));
      }
      Experiment2 experiment = this.definition as Experiment2;
      if (this.propertyGroup != null)
      {
        using (IEnumerator<PropertyInstance> enumerator = this.propertyGroup.GetInstances().GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            PropertyInstance property = enumerator.Current;
            // Only properties that the experiment marks visible get grid items.
            if (experiment.IsVisibleProperty(property.GetDefinition()))
            {
              TreeItem gridItemProperties = property.GetGridItemProperties(this.propertyGroup.Accessor);
              if (gridItemProperties != null)
              {
                // A property with a parent property goes under that parent's item, which must
                // already be in the list for Find to match it. Other properties go under
                // "<controls category>/<source key>" and are marked new when that parent exists.
                if (property.GetDefinition().ParentProperty != null)
                {
                  gridItemProperties.SetParent(items.Find((Predicate<TreeItem>) (item => item.Name == property.GetDefinition().ParentProperty.Name)));
                }
                else
                {
                  gridItemProperties.SetParent(items.FindOrAdd(controlsCategory.DisplayName + "/" + gridItemProperties.SourceKey()));
                  gridItemProperties.SetNew(gridItemProperties.Parent() != null);
                }
                // Properties whose definition is locked are shown read-only.
                if (property.GetDefinition().IsLocked())
                  gridItemProperties.SetReadOnly(true);
                items.Add(gridItemProperties);
              }
              else
              {
                // A property that gives no single item fills a list of alternates instead;
                // alternates that have no parent yet are placed by the same rule.
                TreeItemList alternateItems = new TreeItemList();
                property.AlternateGetGridItemProperties(this.propertyGroup.Accessor, alternateItems);
                foreach (TreeItem treeItem in alternateItems)
                {
                  if (treeItem.Parent() == null)
                  {
                    if (property.GetDefinition().ParentProperty != null)
                    {
                      treeItem.SetParent(items.Find((Predicate<TreeItem>) (item => item.Name == property.GetDefinition().ParentProperty.Name)));
                    }
                    else
                    {
                      treeItem.SetParent(items.FindOrAdd(controlsCategory.DisplayName + "/" + treeItem.SourceKey()));
                      treeItem.SetNew(treeItem.Parent() != null);
                    }
                  }
                  items.Add(treeItem);
                }
              }
            }
          }
        }
      }
      return items;
    }

    string IDataErrorInfo.Error
    {
      get
      {
        // No object-level error; errors are reported per column below.
        return (string) null;
      }
    }

    string IDataErrorInfo.this[string columnName]
    {
      get
      {
        // Column names end in a suffix naming the kind of cell. For example,
        // "Speed_ExperimentControl" is cut to "Speed" and that control's error text is returned.
        // If no such control exists, the cut name goes on to the later checks.
        int num = columnName.LastIndexOf("_ExperimentControl");
        if (num >= 0)
        {
          columnName = columnName.Remove(num);
          PropertyDefinition controlProperty = (this.definition as Experiment2).GetRootPropertyGroup().FindProperty(columnName, FactoryFlag.Flag0);
          if (controlProperty != null)
            return this.propertyGroup[controlProperty.PropertyIndex].ErrorText;
        }
        // "_ExperimentTableBinding" and "_ExperimentImporterConfiguration" columns are routed to
        // the binding and configuration checks by the name before the suffix.
        num = columnName.LastIndexOf("_ExperimentTableBinding");
        if (num >= 0)
        {
          columnName = columnName.Remove(num);
          return this.GetTableBindingError(columnName);
        }
        num = columnName.LastIndexOf("_ExperimentImporterConfiguration");
        if (num >= 0)
        {
          columnName = columnName.Remove(num);
          return this.GetAddInConfigurationError(columnName);
        }
        // The InstanceName column reports the error stored when the name was set.
        if (StringExtensions.IsSameIgnoreCaseAlt(columnName, PropertyNames<ScenarioInstance>.GetPropertyName((Expression<Func<ScenarioInstance, string>>) (s => s.InstanceName))))
          return this.nameError;
        return (string) null;
      }
    }

    public bool Validate(
      string propertyName,
      string value,
      ref string errorText,
      ref object promptDecisionCache)
    {
      errorText = (string) null;
      // Name edits are checked with IsNameAvailable and rejected with its error text.
      if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, PropertyNames<ScenarioInstance>.GetPropertyName((Expression<Func<ScenarioInstance, string>>) (s => s.InstanceName))))
      {
        if (!this.IsNameAvailable(value, ref errorText))
          return false;
      }
      else if (propertyName.LastIndexOf("_ExperimentControl") >= 0 && this.ReplicationsCompleted > 0)
      {
        // Editing a control after replications have completed would invalidate the results, so the
        // user is asked through QueryScenarioEnabled unless a decision is already cached. The
        // cache is created from the first answer and passed back in by the caller, so one decision
        // covers later edits.
        Experiment2 experiment = (Experiment2) this.definition;
        NullableBoolHolder decision = promptDecisionCache as NullableBoolHolder;
        if (decision != null && decision.Value.HasValue ? decision.Value.Value : experiment.QueryScenarioEnabled(this))
        {
          // A cache that was passed in is left as it is.
          if (promptDecisionCache == null)
            promptDecisionCache = (object) new NullableBoolHolder(true);
          // Agreeing clears this scenario's results, and the edit is allowed.
          experiment.ClearScenarios((IEnumerable<ScenarioInstance>) new ScenarioInstance[] { this });
        }
        else
        {
          if (promptDecisionCache == null)
            promptDecisionCache = (object) new NullableBoolHolder(false);
          // Declining rejects the edit and keeps the results.
          return false;
        }
      }
      return true;
    }

    [Browsable(false)]
    public int Count
    {
      get
      {
        // Counting walks the whole enumeration, which costs one pass over all of the experiment's
        // summaries plus the processing step in GetEnumerator.
        int num = 0;
        foreach (IScenarioResult scenarioResult in (IEnumerable<IScenarioResult>) this)
          ++num;
        return num;
      }
    }

    public IScenarioResult this[int index]
    {
      get
      {
        // For example, index 2 returns the third summary belonging to this scenario; an index past
        // the end throws.
        foreach (IScenarioResult scenarioResult in (IEnumerable<IScenarioResult>) this)
        {
          if (index-- == 0)
            return scenarioResult;
        }
        throw new ArgumentOutOfRangeException("index");
      }
    }

    IEnumerator<IScenarioResult> IEnumerable<IScenarioResult>.GetEnumerator()
    {
      (this.definition as Experiment2).GetStatisticsCollector().KillAndProcessOutstandingResults(10000);
      return (IEnumerator<IScenarioResult>) new ScenarioResultEnumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return (IEnumerator) new ScenarioResultEnumerator(this);
    }

    public int CompareTo(object obj)
    {
      // Orders by Name; null or any other type throws ArgumentException.
      if (obj is ScenarioInstance scenario)
        return this.Name.CompareTo(scenario.Name);
      throw new ArgumentException("object is not an ExperimentInstance2");
    }

    public override bool FieldIsEditable(string fieldName)
    {
      // Every field is read-only while the experiment has an active run.
      return !(this.definition as Experiment2).HasActiveRun();
    }

    internal void WriteScenario(XmlWriter writer, ItemsDocumentWriter documentWriter)
    {
      writer.WriteStartElement(ScenarioElementName);
      XmlFormatter.WriteAttribute(writer, "Name", this.InstanceName);
      Experiment2 experiment = this.definition as Experiment2;
      // Attributes at their defaults are left out: required only when it differs from the
      // experiment default, completed only when nonzero, and Active only when false.
      if (experiment != null && experiment.DefaultReplicationsRequired != this.ReplicationsRequired)
        XmlFormatter.WriteAttribute(writer, "ReplicationsRequired", this.ReplicationsRequired.ToString());
      if (this.ReplicationsCompleted != 0)
        XmlFormatter.WriteAttribute(writer, "ReplicationsCompleted", this.ReplicationsCompleted.ToString());
      if (!this.Active)
        XmlFormatter.WriteAttribute(writer, "Active", "False");
      // Written in a round-trip format so the UTC value reads back unchanged.
      if (this.lastRunCompleted.HasValue)
        XmlFormatter.WriteRoundTripDateTimeAttribute(writer, "LastRunCompleted", this.lastRunCompleted.Value);
      this.propertyGroup.WriteXml(writer, documentWriter);
      if (this.tableBindingValues.Count > 0)
      {
        writer.WriteStartElement(TableBindingsElementName);
        // Written in table name order so the same values always produce the same output.
        foreach (KeyValuePair<BoundTable, string> keyValuePair in this.tableBindingValues.OrderBy<KeyValuePair<BoundTable, string>, string>((Func<KeyValuePair<BoundTable, string>, string>) (pair => pair.Key.Name)))
        {
          writer.WriteStartElement(TableBindingElementName);
          XmlFormatter.WriteAttributeIfNotEmpty(writer, "TableName", keyValuePair.Key.Name);
          XmlFormatter.WriteAttributeIfNotEmpty(writer, "BindingName", keyValuePair.Value);
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }
      if (this.addInConfigurationValues.Count > 0)
      {
        writer.WriteStartElement(AddInConfigurationsElementName);
        // Written in connector name order, as for table bindings.
        foreach (KeyValuePair<GridDataImporter, string> keyValuePair in this.addInConfigurationValues.OrderBy<KeyValuePair<GridDataImporter, string>, string>((Func<KeyValuePair<GridDataImporter, string>, string>) (pair => pair.Key.Name)))
        {
          writer.WriteStartElement(AddInConfigurationElementName);
          XmlFormatter.WriteAttributeIfNotEmpty(writer, "AddInName", keyValuePair.Key.Name);
          XmlFormatter.WriteAttributeIfNotEmpty(writer, "ConfigurationName", keyValuePair.Value);
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }
      writer.WriteEndElement();
    }

    private bool ReadFromXml(XmlReader reader, XmlReadContext context)
    {
      bool read = XmlFormatter.ReadSimpleElement(reader, ScenarioElementName, (XmlFormatter.ReadAttributesHandler) (attributeReader =>
      {
        string name = attributeReader.GetAttribute("Name");
        // The name is applied only when it differs other than in case, so reading back the current
        // name skips the setter's validation and notification.
        if (!string.IsNullOrEmpty(name) && !StringExtensions.IsSameIgnoreCaseAlt(name, this.InstanceName))
          this.InstanceName = name;
        // The setters are used here, so reading ReplicationsRequired, done before
        // ReplicationsCompleted, may reset the status exactly as the setter does.
        XmlFormatter.ReadBoolAttribute(attributeReader, "ReplicationsRequired", (Action<int>) (value => this.ReplicationsRequired = value));
        XmlFormatter.ReadBoolAttribute(attributeReader, "ReplicationsCompleted", (Action<int>) (value => this.ReplicationsCompleted = value));
        XmlFormatter.ReadBoolAttribute(attributeReader, "Active", (Action<bool>) (value => this.Active = value));
        XmlFormatter.ReadRoundTripDateTimeAttribute(attributeReader, "LastRunCompleted", (Action<DateTime>) (value => this.lastRunCompleted = new DateTime?(value)));
      }), (XmlFormatter.ReadBodyHandler) (childReader =>
      {
        // Each child element is offered in turn to the property group, the table bindings reader
        // and the configurations reader; the first that takes it returns true, and false leaves
        // the element unhandled.
        if (this.propertyGroup.ReadXml(childReader, context))
        {
          // After properties are read, each unitized numeric property whose definition has a fixed
          // unit type (neither property-referenced nor unspecified) has its integer value set to
          // the definition's default unit subtype.
          foreach (UnitizedNumericProperty property in this.propertyGroup.OfType<UnitizedNumericProperty>())
          {
            NumericProperty numericProperty = property.GetDefinition() as NumericProperty;
            if (numericProperty.GetUnitType() != NumericProperty.NumericPropertyUnitType.PropertyReferenced && numericProperty.GetUnitType() != NumericProperty.NumericPropertyUnitType.Unspecified)
              property.SetIntegerValue(numericProperty.GetDefaultUnitSubType());
          }
          return true;
        }
        if (XmlFormatter.ReadSimpleElement(childReader, TableBindingsElementName, (XmlFormatter.ReadAttributesHandler) null, (XmlFormatter.ReadBodyHandler) (bindingsReader => XmlFormatter.ReadSimpleElement(bindingsReader, TableBindingElementName, (XmlFormatter.ReadAttributesHandler) (bindingReader => this.ReadTableBinding(bindingReader)), (XmlFormatter.ReadBodyHandler) null))))
          return true;
        if (XmlFormatter.ReadSimpleElement(childReader, AddInConfigurationsElementName, (XmlFormatter.ReadAttributesHandler) null, (XmlFormatter.ReadBodyHandler) (configurationsReader => XmlFormatter.ReadSimpleElement(configurationsReader, AddInConfigurationElementName, (XmlFormatter.ReadAttributesHandler) (configurationReader => this.ReadAddInConfiguration(configurationReader)), (XmlFormatter.ReadBodyHandler) null))))
          return true;
        return false;
      }));
      if (read)
      {
        // Pruning runs only after a successful read, once every binding and configuration has been
        // loaded.
        this.RemoveInvalidTableBindings();
        this.RemoveInvalidAddInConfigurations();
      }
      return read;
    }

    private void ReadTableBinding(XmlReader reader)
    {
      string tableName = (string) null;
      XmlFormatter.ReadBoolAttribute(reader, "TableName", (Action<string>) (value => tableName = value));
      string bindingName = (string) null;
      XmlFormatter.ReadBoolAttribute(reader, "BindingName", (Action<string>) (value => bindingName = value));
      // An entry that names a table the model no longer has is dropped silently.
      BoundTable table = (this.definition as Experiment2).GetModelSession().GetObjectDefinition().GetScheduleHelper().FindTable(tableName);
      if (table != null)
        this.SetTableBindingValue(table, bindingName, ValueWriteMode.Overwrite);
    }

    private void ReadAddInConfiguration(XmlReader reader)
    {
      string addInName = (string) null;
      XmlFormatter.ReadBoolAttribute(reader, "AddInName", (Action<string>) (value => addInName = value));
      string configurationName = (string) null;
      XmlFormatter.ReadBoolAttribute(reader, "ConfigurationName", (Action<string>) (value => configurationName = value));
      // An entry that names a connector the model no longer has is dropped silently.
      GridDataImporter importer = (this.definition as Experiment2).GetModelSession().GetObjectDefinition().GetHostHelper().OfType<GridDataImporter>().FirstOrDefault<GridDataImporter>((Func<GridDataImporter, bool>) (item => item.Name == addInName));
      if (importer != null)
        this.SetAddInConfigurationValue(importer, configurationName, ValueWriteMode.Overwrite);
    }

    internal static ScenarioInstance ReadScenario(XmlReader reader, XmlReadContext context, Experiment2 experiment)
    {
      if (reader.Name == ScenarioElementName)
      {
        // AddNew on the experiment's binding list creates and adds the scenario before its
        // contents are read. The result is null when the element is not a Scenario or AddNew
        // yields something else.
        ScenarioInstance scenario = ((IBindingList) experiment).AddNew() as ScenarioInstance;
        if (scenario != null)
        {
          scenario.ReadFromXml(reader, context);
          return scenario;
        }
      }
      return (ScenarioInstance) null;
    }

    private string GetName()
    {
      return this.Name;
    }

    private void SetName(string name)
    {
      this.InstanceName = name;
    }

    private string GetNameErrorText()
    {
      return this.nameError;
    }

    /// <summary>
    /// How SetTableBindingValue and SetAddInConfigurationValue treat an existing entry: Overwrite
    /// replaces it and KeepExisting leaves it.
    /// </summary>
    public enum ValueWriteMode
    {
      Overwrite,
      KeepExisting,
    }

    /// <summary>
    /// Called by InvokeReplicationResponses once for each response result, along with its
    /// replication number.
    /// </summary>
    public delegate void ReplicationResponseAction(
      int replicationNumber,
      DorvetecReplicationRunnerContracts.RunReplicationResponseResult result);

    /// <summary>
    /// Filters the experiment-wide statistics summaries down to those whose Scenario is this
    /// instance, the link that SetReplicationResult sets.
    /// </summary>
    private class ScenarioResultEnumerator : IEnumerator<IScenarioResult>, IEnumerator, IDisposable
    {
      private ScenarioInstance scenario;
      private IEnumerator<Dorvetec.Containers.StatisticsReturnValueSummary> summaries;

      internal ScenarioResultEnumerator(ScenarioInstance scenario)
      {
        this.scenario = scenario;
        // The summaries enumerator is taken once, at construction, and disposed with this
        // enumerator.
        this.summaries = (scenario.definition as Experiment2).GetStatisticsSummaries().GetEnumerator();
      }

      public IScenarioResult Current
      {
        get
        {
          return (IScenarioResult) this.summaries.Current;
        }
      }

      public void Dispose()
      {
        this.summaries.Dispose();
      }

      object IEnumerator.Current
      {
        get
        {
          return (object) this.summaries.Current;
        }
      }

      public bool MoveNext()
      {
        while (this.summaries.MoveNext())
        {
          // Compared by reference, so summaries of other scenarios are skipped.
          if (this.summaries.Current.Scenario == this.scenario)
            return true;
        }
        return false;
      }

      public void Reset()
      {
        // Reset is passed to the underlying summaries enumerator.
        this.summaries.Reset();
      }
    }
  }
}
