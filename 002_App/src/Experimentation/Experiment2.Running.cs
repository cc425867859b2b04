/*
 * Runs an experiment's scenarios and keeps their run state. PrepareRun builds an ExperimentSession
 * and attaches handlers, then the synchronous or task-based path calls Execute, and FinishRun
 * detaches those handlers, disposes the session and stores the final nesting depth. Runner events
 * are matched to scenarios by instance name and update status, replication counts and results,
 * while scenario edits are queued under rowsLock and flushed as list-change notifications. A
 * second mode, input uncertainty, is chosen by a non-null currentView: it draws bootstrap samples
 * for one scenario and runs them. The same class also finds controls, responses and constraints by
 * name, creates and initializes the add-in, reports progress and ranks scenarios per response
 * objective.
 */
using App.Experiments;
using Bindings;
using Buffers;
using ComponentExtensions;
using Descriptors;
using Expressions2;
using Localization;
using ModelElements;
using Properties2;
using ReplicationRunner;
using Routing;
using Dorvetec;
using GalteZa;
using Support;
using Tables;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Experimentation
{
    /// <summary>
    /// Manages the experiment and its model.
    /// </summary>
    internal sealed partial class Experiment2 : ObjectDefinition, IBindingList, ICollection, IEnumerable, IList, ITypedList, ICancelAddNew, IItemDescriptor, INotifyPropertyChanged, IBindingSource, IExperiment, IRunSetup, IExperimentControls, INamedDorvetecCollection<IExperimentControl>, IDorvetecCollection<IExperimentControl>, IEnumerable<IExperimentControl>, IExperimentResponses, INamedDorvetecCollection<IExperimentResponse>, IDorvetecCollection<IExperimentResponse>, IEnumerable<IExperimentResponse>, INamedMutableDorvetecCollection<IExperimentResponse>, IMutableDorvetecCollection<IExperimentResponse>, IExperimentConstraints, INamedDorvetecCollection<IExperimentConstraint>, IDorvetecCollection<IExperimentConstraint>, IEnumerable<IExperimentConstraint>, IScenarios, INamedDorvetecCollection<IScenario>, IDorvetecCollection<IScenario>, IEnumerable<IScenario>, INamedMutableDorvetecCollection<IScenario>, IMutableDorvetecCollection<IScenario>, IExperimentParameters, INamedDorvetecCollection<IExperimentParameter>, IDorvetecCollection<IExperimentParameter>, IEnumerable<IExperimentParameter>, IStatisticsSettings, IDisposable, ICollectionProvider, IEditableObject
    {
        /// <summary>
        /// Rejects the name only when a constraint with that name already exists, looked up through
        /// the constraints facet of this same object. On rejection the formatted message goes into
        /// error and false is returned. Unlike ValidateScenarioName, an empty or whitespace name is
        /// not rejected here.
        /// </summary>
        internal bool ValidateConstraintName(string name, ref string error)
        {
            if (((INamedDorvetecCollection<IExperimentConstraint>)((IExperiment)this).Constraints)[name] != null)
            {
                error = string.Format(ResourceStrings.ErrorRenamingConstraintToExistingName(), name);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts a position in the constraints list into its position in the full descriptor
        /// list. Constraints come after the column descriptors, the visible root properties, the
        /// input controls, the output items and the responses. For example, 3 columns, 2 visible
        /// properties, 1 input control, 1 output item and 2 responses put constraint 0 at 9.
        /// </summary>
        private int GetConstraintDescriptorIndex(int index)
        {
            index += ColumnDescriptors.Count;
            using (List<PropertyDefinition>.Enumerator enumerator = GetRootPropertyGroup().GetDefinitionEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    PropertyDefinition property = enumerator.Current;
                    // Only visible properties take a descriptor slot, so hidden ones are skipped
                    // to keep the offset in step with the descriptor list.
                    if (this.IsVisibleProperty(property))
                    {
                        index++;
                    }
                }
            }
            index += GetInputControls().Count();
            index += GetOutputItems().Count();
            index += GetExperimentResponses().Count;
            return index;
        }

        /// <summary>
        /// Returns the position of the root property at index among visible properties only, or -1
        /// when the index is out of range or the property is hidden. For example, with [A visible,
        /// B hidden, C visible], index 2 gives 1. A forcedProperty is given a position even when
        /// hidden, but earlier hidden properties are still not counted.
        /// </summary>
        private int GetVisiblePropertyIndex(int index, PropertyDefinition forcedProperty = null)
        {
            int result = -1;
            if (index < GetRootPropertyGroup().Count)
            {
                var property = GetRootPropertyGroup()[index];
                if (this.IsVisibleProperty(property) || (object)forcedProperty == property)
                {
                    result = 0;
                    for (int i = 0; i < index; i++)
                    {
                        property = GetRootPropertyGroup()[i];
                        if (this.IsVisibleProperty(property))
                        {
                            result++;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves a name to a control. Root properties are checked first, so a property wins over
        /// an output item with the same name. A property match returns an existing or new property
        /// control, and an output item match returns an importer control. Returns null for a blank
        /// name or when nothing matches.
        /// </summary>
        public ExperimentControl FindControl(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            // LastIndexOf finds the last occurrence, and the name is cut there only when that
            // position is above 0. A name that starts with the prefix is kept whole, so a match
            // always leaves at least one character.
            int suffixIndex = name.LastIndexOf(ExperimentControlPrefix);
            if (suffixIndex > 0)
            {
                name = name.Remove(suffixIndex);
            }

            // The importer suffix is stripped after the control prefix. Both may be present, and
            // each is cut at its own last occurrence.
            suffixIndex = name.LastIndexOf(ExperimentImporterSuffix);
            if (suffixIndex > 0)
            {
                name = name.Remove(suffixIndex);
            }

            PropertyDefinition property = GetRootPropertyGroup().FindProperty(name, AllocationModel.FactoryFlag.Flag0);
            if (property != null)
            {
                return this.GetOrCreatePropertyControl(property);
            }

            // Output items are compared by exact, case-sensitive name equality, and the first
            // match wins.
            foreach (var importer in GetOutputItems())
            {
                if (importer.Name == name)
                {
                    return this.GetOrCreateImporterControl(importer);
                }
            }

            return null;
        }

        /// <summary>
        /// Strips the response prefix the same way FindControl does, then returns the first entry
        /// in inputs whose Name equals the result exactly, or null.
        /// </summary>
        public ExperimentResponse FindResponse(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            int suffixIndex = name.LastIndexOf(ExperimentResponsePrefix);
            if (suffixIndex > 0)
            {
                name = name.Remove(suffixIndex);
            }

            return inputs.FirstOrDefault(response => response.Name == name);
        }

        /// <summary>
        /// Same stripping rule as FindResponse, applied to the constraints list.
        /// </summary>
        public ExperimentConstraint FindConstraint(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            int suffixIndex = name.LastIndexOf(ExperimentConstraintPrefix);
            if (suffixIndex > 0)
            {
                name = name.Remove(suffixIndex);
            }

            return constraints.FirstOrDefault(constraint => constraint.Name == name);
        }

        internal bool IsVisibleProperty(PropertyDefinition property)
        {
            if (!property.IsVisibleIn(GetRootPropertyGroup()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the removed constraint's former index, or -1 when it is not in the list. In that
        /// case no event is raised.
        /// </summary>
        public int RemoveConstraint(ExperimentConstraint constraint)
        {
            int index = constraints.IndexOf(constraint);
            if (index >= 0)
            {
                // removedConstraint is set only while the PropertyDescriptorDeleted event runs, so
                // handlers can still reach the constraint after it has left the list. It is
                // cleared once they return.
                removedConstraint = constraint;
                constraints.RemoveAt(index);
                // The descriptor index is computed from the index the constraint held before
                // removal, so listeners receive the slot that has just gone.
                this.RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, GetConstraintDescriptorIndex(index), new ConstraintPropertyDescriptor(constraint)));
                removedConstraint = null;
            }

            return index;
        }

        /// <summary>
        /// While this counter is active, NotifyScenarioChanged ignores scenario changes.
        /// </summary>
        public NestingCounter GetRefreshAction()
        {
            return refreshAction;
        }

        /// <summary>
        /// Queues a scenario for a row refresh. Changes are dropped while a refresh or idle action
        /// is active, and also when the scenario is not among this experiment's instances. Queued
        /// scenarios are flushed later by ProcessPendingScenarioRefreshes.
        /// </summary>
        internal void NotifyScenarioChanged(ScenarioInstance scenario)
        {
            if (refreshAction.IsActive)
            {
                return;
            }

            if (idleAction.IsActive)
            {
                return;
            }

            if (!GetInstances().Contains(scenario))
            {
                return;
            }

            bool isFirst = false;
            lock (rowsLock)
            {
                // isFirst is read and the scenario added inside one lock, so exactly one caller
                // sees the empty-to-non-empty step.
                isFirst = activeViews.Count == 0;
                activeViews.Add(scenario);
            }

            // On the scenario's own synchronization context the refresh timer is triggered
            // directly. This branch does not depend on isFirst.
            if (scenario.GetSynchronizationContext() == SynchronizationContext.Current)
            {
                refreshTimer.Trigger();
                return;
            }

            if (scenario.GetSynchronizationContext() != null)
            {
                // From another thread only the first queued change posts OnPropertyRefresh, so a
                // burst of changes becomes one posted callback. When the scenario has no
                // synchronization context, it simply stays queued.
                if (isFirst)
                {
                    scenario.GetSynchronizationContext().Post(OnPropertyRefresh, null);
                }
            }
        }

        /// <summary>
        /// Refreshes every queued scenario and empties the queue under rowsLock. Because the lock
        /// is held for the whole loop, a concurrent NotifyScenarioChanged waits, and its Add then
        /// sees an empty queue and reports isFirst.
        /// </summary>
        private void ProcessPendingScenarioRefreshes()
        {
            lock (rowsLock)
            {
                foreach (var scenario in activeViews)
                {
                    this.RefreshScenario(scenario);
                }

                activeViews.Clear();
            }
        }

        /// <summary>
        /// Raises ItemChanged at the scenario's current list position and revalidates it. A
        /// scenario that has since left the instances list is skipped.
        /// </summary>
        private void RefreshScenario(ScenarioInstance scenario)
        {
            int index = GetInstances().IndexOf(scenario);
            if (index != -1)
            {
                this.RaiseListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
                experimentSettings.ObjectErrors().ValidateObject((PropertyGrid2.IGridObject)scenario, true, true);
            }
        }

        /// <summary>
        /// Rejects a blank name, and also a name already used by another scenario. The message
        /// shows the existing scenario's Name as stored, not the name passed in.
        /// </summary>
        internal bool ValidateScenarioName(string name, ref string error)
        { 
            if (string.IsNullOrWhiteSpace(name))
            {
                error = ResourceStrings.ErrorEmptyIdentifier();
                return false;
            }

            var existing = ((INamedDorvetecCollection<IScenario>)((IExperiment)this).Scenarios)[name];
            if (existing != null)
            {
                error = string.Format(ResourceStrings.ErrorRenamingScenarioToExistingName(), existing.Name);
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when the model is runnable, has no object errors, and either has no project or
        /// is within the project's runtime limits.
        /// </summary>
        public bool CanRun()
        {
            return experimentSettings.IsRunnable() && experimentSettings.ObjectErrors().Count == 0 && (experimentSettings.Project == null || experimentSettings.Project.IsWithinRuntimeLimits());
        }

        /// <summary>
        /// Checks the same three conditions as CanRun, in the same order, and returns a message for
        /// the first that fails. Returns null when CanRun would be true.
        /// </summary>
        private string GetCannotRunReason()
        {
            if (!experimentSettings.IsRunnable())
            {
                return ("Associated model not marked as Runnable.");
            }
            if (experimentSettings.ObjectErrors().Count != 0)
            {
                return ("Associated model has one or more errors.");
            }
            if (experimentSettings.Project != null && !experimentSettings.Project.IsWithinRuntimeLimits())
            {
                return ("Runtime limits exceeded on one more models in the experiment's parent project.");
            }
            return null;
        }

        /// <summary>
        /// True from PrepareRun until FinishRun, for synchronous, task-based and input uncertainty
        /// runs alike.
        /// </summary>
        public bool HasActiveRun()
        {
            return experimentRunner != null;
        }

        public ModelSession GetModelSession()
        {
            return experimentSettings;
        }

        public Guid GetExperimentId()
        {
            return experimentId;
        }

        internal void SetExperimentId(Guid id)
        {
            experimentId = id;
        }

        public DateTime GetCreatedAt()
        {
            return createdAt;
        }

        internal void SetCreatedAt(DateTime value)
        {
            createdAt = value;
        }

        /// <summary>
        /// Returns completed over needed replications, as a fraction from 0 to 1. In input
        /// uncertainty mode, needed is replications per bootstrap times the bootstrap entry count,
        /// for example 5 × 31 = 155. Otherwise only active scenarios count: requirements 10 and 20
        /// with 5 and 10 done give 15/30 = 0.5.
        /// </summary>
        public float GetProgress()
        {
            int totalNeeded = 0;
            int totalCompleted = 0;

            if (currentView != null)
            {
                InputUncertainty uncertainty = this.GetOrAddCache(currentView);
                if (uncertainty != null)
                {
                    totalNeeded = uncertainty.GetReplicationsPerBootstrap() * uncertainty.GetBootstrapEntries().Count;
                    totalCompleted = uncertainty.GetBootstrapEntries().Sum(entry => entry.GetObservationCount());
                }
            }
            else
            {
                foreach (ScenarioInstance scenario in GetInstances())
                {
                    if (scenario.Active)
                    {
                        totalNeeded += scenario.ReplicationsRequired;
                        totalCompleted += scenario.ReplicationsCompleted;
                    }
                }
            }

            // With nothing needed this returns 0, rather than the NaN that 0/0.0f would give.
            if (totalNeeded == 0)
            {
                return 0;
            }

            return totalCompleted / (float)totalNeeded;
        }

        public bool IsAnyScenarioRunning()
        {
            return GetInstances().Any(instance => ((ScenarioInstance)instance).ExperimentStatus == ExperimentationStatus.Running);
        }

        /// <summary>
        /// Lazily builds one ModelRun over a new instance named after the experiment with the
        /// _SCRATCH_RUNSPACE suffix, then returns the same cached run on every later call.
        /// </summary>
        internal ModelRun GetScratchRun()
        {
            if (pendingRunSetup == null)
            {
                // The as cast leaves runSpace null if the created instance does not implement
                // IExportContext2.
                Storage.IExportContext2 runSpace = GetModelSession().GetObjectDefinition().CreateInstance(Name + "_SCRATCH_RUNSPACE") as Storage.IExportContext2;
                pendingRunSetup = new ModelRun(GetModelSession(), (RunSetup3)null, 1, runSpace, (IReplicationContext)null, 1, ModelSession.RunMode.InteractiveMode, false, true);
            }

            return pendingRunSetup;
        }

        public AddInRegistration GetAddInRegistration()
        {
            return addInReference;
        }

        public bool HasAddIn()
        {
            return addInReference != null;
        }

        /// <summary>
        /// Terminates any live add-in, stores the new registration and loads its add-in at once
        /// through GetAddIn. Returns the registration that was replaced.
        /// </summary>
        public AddInRegistration SetAddInRegistration(AddInRegistration registration)
        {
            var previous = addInReference;
            if (addIn != null)
            {
                addIn.Terminate();
            }

            addIn = null;
            addInReference = registration;
            // Resetting isRunning lets GetAddIn try creation again for the new registration.
            isRunning = false;
            GetAddIn();

            return previous;
        }

        /// <summary>
        /// Returns the cached add-in, or resolves one from the registration. Each time the cache
        /// goes from null to an add-in, InitializeAddIn runs.
        /// </summary>
        public GalteZa.Extensions.IExperimentationAddIn GetAddIn()
        {
            if (addIn == null && addInReference != null)
            {
                // Creation is tried at most once per registration, because isRunning stays true
                // after the attempt until SetAddInRegistration resets it. The definition is looked
                // up by the registration's unique id in session data.
                if (addInReference.GetAddIn() == null && isRunning == false)
                {
                    isRunning = true;
                    GalteZa.Extensions.IExperimentationAddInDefinition definition = null;
                    var definitions = SessionStateAccessor.ReadSessionData(Context);
                    if (definitions != null)
                    {
                        definition = definitions[addInReference.GetUniqueId()];
                    }

                    if (definition != null)
                    {
                        addInReference.SetAddIn(definition.CreateExperimentationAddIn(this));
                        addInReference.SetDisplayName(definition.Name);
                    }
                }

                // The add-in may have been set on the registration earlier or by the step above.
                // It is cached either way.
                addIn = addInReference.GetAddIn();
                if (addIn != null)
                {
                    InitializeAddIn();
                }
            }

            return addIn;
        }

        /// <summary>
        /// Returns the display name of the registration's definition from session data, or an empty
        /// string when there is no registration or no such definition.
        /// </summary>
        internal string GetAddInName()
        {
            if (addInReference != null)
            {
                var definition = SessionStateAccessor.ReadSessionData(Context)[addInReference.GetUniqueId()];
                if (definition != null)
                {
                    return definition.Name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Needs addIn to be set. Runs the add-in's initialization, then syncs parameters for every
        /// experiment control and then for every response.
        /// </summary>
        public void InitializeAddIn()
        {
            var initialization = new AddInInitializationContext(addIn, this);
            initialization.Initialize();

            var controlParameters = new ControlParametersContext(addIn);
            foreach (var control in ((IExperiment)this).Controls)
            {
                controlParameters.SyncControlParameters(control as ExperimentControl);
            }

            var responseParameters = new ResponseParametersContext(addIn);
            foreach (var response in GetExperimentResponses())
            {
                responseParameters.SyncResponseParameters(response);
            }
        }

        /// <summary>
        /// Adds the handler without a lock. The loop retries the compare-exchange until no other
        /// thread changed the delegate between the read and the swap.
        /// </summary>
        public void AddEnabledCheckHandler(EventHandler<EnabledEventArgs> handler)
        {
            EventHandler<EnabledEventArgs> current, previous;
            current = runStateChanged;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange(ref runStateChanged, previous + handler, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Same retry loop as AddEnabledCheckHandler, this time removing the handler.
        /// </summary>
        public void RemoveEnabledCheckHandler(EventHandler<EnabledEventArgs> handler)
        {
            EventHandler<EnabledEventArgs> current, previous;
            current = runStateChanged;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange(ref runStateChanged, previous - handler, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Every handler sees the same args object, so the result is whatever Enabled holds after
        /// the last handler returns. With no handlers it is EnabledEventArgs' default. The scenario
        /// argument is not used.
        /// </summary>
        internal bool QueryScenarioEnabled(ScenarioInstance scenario)
        {
            EnabledEventArgs args = new EnabledEventArgs();
            runStateChanged?.Invoke(this, args);
            return args.Enabled;
        }

        /// <summary>
        /// Returns the model associated with the experiment.
        /// </summary>
        public IModel Model
        {
            get { return experimentSettings.GetObjectDefinition(); }
        }

        /// <summary>
        /// Each facet of IExperiment returns this object, so controls, responses, constraints,
        /// scenarios, parameters and run setup all share one state.
        /// </summary>
        IRunSetup IExperiment.RunSetup
        {
            get { return this; }
        }

        IExperimentControls IExperiment.Controls
        {
            get { return this; }
        }

        IExperimentResponses IExperiment.Responses
        {
            get { return this; }
        }

        IExperimentConstraints IExperiment.Constraints
        {
            get { return this; }
        }

        IScenarios IExperiment.Scenarios
        {
            get { return this; }
        }

        IExperimentParameters IExperiment.Parameters
        {
            get { return this; }
        }

        /// <summary>
        /// Throws with the specific reason from GetCannotRunReason before any run state is created,
        /// then runs synchronously.
        /// </summary>
        void IExperiment.Run()
        {
            if (!CanRun())
            {
                throw new InvalidOperationException(GetCannotRunReason() ?? ("Can not run experiment"));
            }

            RunExperiment(null, true);
        }

        /// <summary>
        /// Runs every scenario on the calling thread and blocks until done. It then waits for
        /// outstanding statistics and tears the run down.
        /// </summary>
        public void RunExperiment(Action<string> reportWarning = null, bool fromApi = false)
        {
            PrepareRun(null, reportWarning, fromApi);
            // isCancelling stays true while the synchronous Execute runs, which keeps
            // IsAsyncRunActive false during it.
            isCancelling = true;
            experimentRunner.Execute(CancellationToken.None, null, null, 0);
            isCancelling = false;

            // Gives the statistics collector 10000 to finish pending results; false means that
            // limit ran out.
            bool statisticsReceived = GetStatisticsCollector().KillAndProcessOutstandingResults(10000);
            // FinishRun comes before the timeout check, so the runner is released and a later run
            // can start even when the call then throws.
            FinishRun();

            if (!statisticsReceived)
            {
                throw new InvalidOperationException("Time expired waiting for statistics to be returned from background thread.");
            }
        }

        /// <summary>
        /// The returned task is discarded. Callers of this interface method observe completion or
        /// failure only through events and state.
        /// </summary>
        void IExperiment.RunAsync()
        {
            if (!CanRun())
            {
                throw new InvalidOperationException(GetCannotRunReason() ?? ("Can not run experiment"));
            }

            RunExperimentAsync(null, true);
        }

        /// <summary>
        /// Refuses to start while a cancellation source exists, and PrepareRun separately refuses
        /// while a runner exists.
        /// </summary>
        public Task RunExperimentAsync(Action<string> reportWarning = null, bool fromApi = false)
        {
            if (cancellation != null)
            {
                throw new InvalidOperationException("The experiment is already running");
            }

            PrepareRun(null, reportWarning, fromApi);

            // RunAsyncCore sets cancellation before its first await, so cancellation is already
            // set when this method returns. RunAsyncCancel therefore works at once.
            return RunAsyncCore();
        }

        private async Task RunAsyncCore()
        {
            cancellation = new CancellationTokenSource();
            try
            {
                // Execute runs on a thread-pool thread, so runner events reach the handlers off
                // the caller's thread.
                await Task.Run(() => experimentRunner.Execute(cancellation.Token, null, null, 0));
            }
            finally
            {
                // Cleanup runs on success, cancellation or failure. The source is disposed and
                // cleared last, which reopens RunExperimentAsync.
                FinishRun();

                cancellation.Dispose();
                cancellation = null;
            }
        }

        /// <summary>
        /// Does nothing when no task-based run is active. Otherwise it signals the token passed to
        /// Execute.
        /// </summary>
        public void RunAsyncCancel()
        {
            if (cancellation != null)
            {
                cancellation.Cancel();
            }
        }

        /// <summary>
        /// Level4 when no task-based run is active, Level1 while one is.
        /// </summary>
        public PropertyKind GetRunStateKind()
        {
            if (cancellation == null)
            {
                return PropertyKind.Level4;
            }

            return PropertyKind.Level1;
        }

        internal bool IsAsyncRunActive()
        {
            return (cancellation != null && !isCancelling);
        }

        /// <summary>
        /// Lazy: each enumeration filters the model's parameters again with CanBootstrap for this
        /// scenario.
        /// </summary>
        private IEnumerable<InputParameter> GetBootstrapParameters(ObjectInstance scenario)
        {
            return experimentSettings.GetObjectDefinition().GetIndexHelper().Where(parameter => parameter.CanBootstrap(scenario));
        }

        public int GetReplicationsPerBootstrap()
        {
            return nextId;
        }

        /// <summary>
        /// Clamps to at least 1, so 0 or a negative value stores 1.
        /// </summary>
        public void SetReplicationsPerBootstrap(int value)
        {
            nextId = Math.Max(1, value);
        }

        /// <summary>
        /// For n bootstrappable parameters this returns 2n + 2 + ceil(sqrt((2n + 2) / 0.01)). For n
        /// = 2: 6 + ceil(sqrt(600)) = 6 + 25 = 31. The result is always at least 2n + 3, the
        /// minimum that ValidateInputUncertainty checks.
        /// </summary>
        public int GetRecommendedBootstrapCount(ObjectInstance scenario)
        {
            double delta = 0.01;
            double numFiniteHorizonDataSeries = GetBootstrapParameters(scenario).Count();
            return (int)(2.0 * numFiniteHorizonDataSeries + 2.0 + Math.Ceiling(Math.Sqrt((2.0 * numFiniteHorizonDataSeries + 2.0) / delta)));
        }

        /// <summary>
        /// Runs input uncertainty for one scenario. Old results for it are dropped, a scenario-mode
        /// run is prepared, and the recommended number of bootstrap samples is drawn. The
        /// per-bootstrap replication count and per-parameter sample sizes and moments are recorded,
        /// then each entry's primary samples are run.
        /// </summary>
        public Task RunInputUncertaintyAsync(ScenarioInstance scenario)
        {
            uncertaintyResults.RemoveAll(uncertainty => uncertainty.Scenario == scenario);
            // Passing the scenario sets currentView, which selects the uncertainty handlers here
            // and the bootstrap-index step in FinishRun.
            PrepareRun(scenario, null, false);
            var uncertainty = this.GetOrAddCache(scenario);
            // Throws InvalidOperationException when validation fails, for example when no
            // parameter can be bootstrapped.
            GenerateBootstrapSamples(scenario, uncertainty, this.GetRecommendedBootstrapCount(scenario));

            uncertainty.SetReplicationsPerBootstrap(GetReplicationsPerBootstrap());
            uncertainty.SetInputParameterInfos(GetBootstrapParameters(scenario).Select(parameter => new InputParameterInfo(parameter.Name, parameter.GetNumberOfDataSamplesForBootstrap(scenario), parameter.CalculateMoments(scenario))).ToArray());

            return RunBootstrapReplicationsAsync(uncertainty.GetBootstrapEntries().Select(entry => entry.GetPrimaryResponse()).ToArray(), scenario, GetReplicationsPerBootstrap());
        }

        /// <summary>
        /// Same shape as RunAsyncCore, but Execute receives one sample collection per bootstrap
        /// entry, plus the scenario and the replications per bootstrap.
        /// </summary>
        private async Task RunBootstrapReplicationsAsync(InputSampleCollection[] samples, ScenarioInstance scenario, int replicationsPerBootstrap)
        {
            cancellation = new CancellationTokenSource();
            try
            {
                await Task.Run(() => experimentRunner.Execute(cancellation.Token, samples, scenario, replicationsPerBootstrap));
            }
            finally
            {
                FinishRun();

                cancellation.Dispose();
                cancellation = null;
            }
        }

        /// <summary>
        /// Returns an error message or null. It needs at least one bootstrappable parameter, a
        /// bootstrap count of at least 2n + 3, and a selected response name.
        /// </summary>
        public string ValidateInputUncertainty(ObjectInstance scenario, int bootstrapCount)
        {
            var parameters = GetBootstrapParameters(scenario);
            if (parameters.Count() == 0)
            {
                return ResourceStrings.ErrorInputUncertaintyNoInputParameters();
            }

            // For example, 2 parameters give a minimum of 7 bootstraps.
            var minimumBootstraps = parameters.Count() * 2 + 3;
            if (bootstrapCount < minimumBootstraps)
            {
                return string.Format(ResourceStrings.ErrorInputUncertaintyNumberOfBootstraps(), minimumBootstraps);
            }

            if (SelectedResponseName == null)
            {
                return ResourceStrings.ErrorInputUncertaintyPrimaryResponse();
            }

            return null;
        }

        /// <summary>
        /// Appends bootstrapCount entries to the uncertainty cache. For each bootstrappable
        /// parameter, every entry stores the drawn samples with the sum and sum of squares of their
        /// addends.
        /// </summary>
        private void GenerateBootstrapSamples(ObjectInstance scenario, InputUncertainty uncertainty, int bootstrapCount)
        {
            string error = this.ValidateInputUncertainty(scenario, bootstrapCount);
            if (error != null)
            {
                throw new InvalidOperationException(error);
            }

            var generator = new RecordTable();

            // One stream feeds every draw for every bootstrap and parameter, so all samples come
            // from a single sequence.
            var stream = generator.GetStream(MaxReplicationCount);

            for (int bootstrap = 0; bootstrap < bootstrapCount; bootstrap++)
            {
                var entry = new BootstrapEntry();
                uncertainty.GetBootstrapEntries().Add(entry);
                foreach (InputParameter parameter in GetBootstrapParameters(scenario))
                {
                    double total = 0;
                    double totalSquares = 0;
                    var list = new List<double>();
                    for (int sampleIndex = 0; sampleIndex < parameter.GetNumberOfDataSamplesForBootstrap(scenario); sampleIndex++)
                    {
                        var sample = (double)parameter.GetBootstrapSample(scenario, stream);
                        var addend = parameter.GetSumOfSamplesAddend(sample);
                        list.Add(sample);
                        total += addend;
                        // For example, addends 1, 2 and 3 give total 6 and totalSquares 1 + 4 + 9
                        // = 14.
                        totalSquares += addend * addend;
                    }

                    entry.GetPrimaryResponse().Set(parameter.Name, list.ToArray(), total, totalSquares);
                }
            }
        }

        /// <summary>
        /// Creates a fresh license manager on each call, for the current context.
        /// </summary>
        private Schedules.LicenseManager GetLicenseManager()
        {
            return Schedules.LicenseManager.Create(Context);
        }

        /// <summary>
        /// True only for a table with auto import active and the UpdateAppend import type.
        /// </summary>
        private static bool IsUpdateAppendImport(BoundTable table)
        {
            return table.GetAutoImportActive() && table.ImportType == BoundTable.TableImportType.UpdateAppend;
        }

        public bool GetIsDirty()
        {
            return isDirty;
        }

        /// <summary>
        /// The flag is read in PrepareRun and passed to the replication runner, so its value at run
        /// start is what counts.
        /// </summary>
        public void SetIsDirty(bool value)
        {
            isDirty = value;
        }

        /// <summary>
        /// Builds run state for a full run (scenario null) or an input uncertainty run for one
        /// scenario. It throws when the model has errors or a runner already exists. Otherwise it
        /// applies the run start time, logs or reports advisory conditions, creates the run control
        /// and session, and attaches the handlers for the chosen mode.
        /// </summary>
        private void PrepareRun(ScenarioInstance scenario = null, Action<string> reportWarning = null, bool fromApi = false)
        {
            if (experimentSettings.ObjectErrors().Count > 0)
            {
                throw new InvalidOperationException("Cannot run experiment while model contains errors.");
            }

            if (experimentRunner != null)
            {
                throw new InvalidOperationException("Experiment is already running.");
            }

            experimentSettings.GetRunSettings().ApplyStartTime();

            // Stop-on-target without run distribution only logs a message, and the run continues.
            if (GetStopOnTarget())
            {
                if (!GetLicenseManager().CanDistributeRuns())
                {
                    RaiseLog(ResourceStrings.ExperimentRunMessageNoRunDistribution());
                }
            }

            // UpdateAppend auto-import bindings only produce a warning, and only when a
            // reportWarning callback was supplied.
            if (GetInputControls().Any(IsUpdateAppendImport) || GetResponseControls().Any(IsUpdateAppendImport)) 
            {
                if (reportWarning != null)
                {
                    reportWarning(ResourceStrings.WarningRunExperimentWithUpdateAndAppendTableBindings);
                }
            }

            runControl = ReplicationRunner2.Create(Context, GetReplicationRunType(), GetStopOnTarget(), GetStatisticsResults(), GetReplicationCount(), false, null, ReplicationState.Idle, GetIsDirty(), Array.Empty<IReplicationDiscovererFactory>());

            experimentRunner = new ExperimentSession(this, runControl, fromApi);
            // currentView is set after the session exists and stays set until the end of
            // FinishRun, because both methods branch on it to pick the same set of handlers.
            currentView = scenario;

            if (!experimentRunner.ExportEnabled)
            {
                RaiseLog(ResourceStrings.ExperimentRunMessageWarningsDisabled());
            }

            experimentRunner.ExportCompleted += OnExportCompleted;
            experimentRunner.FileWritten += OnFileWritten;

            // Full runs track scenario status and replication results, and the statistics
            // collector's calculations start here. They end in FinishRun.
            if (currentView == null)
            {
                experimentRunner.ScenarioStarting += OnScenarioPending;
                experimentRunner.ScenarioStatusChanged += OnReplicationStarted;
                experimentRunner.RunResultAvailable += OnScenarioCancelled;

                experimentRunner.ReplicationResultAvailable += OnReplicationCompleted;
                experimentRunner.ReplicationFinished += OnReplicationWarning;

                experimentRunner.MessageAvailable += OnRunnerMessage;

                experimentRunner.RunStarted += OnRunStarted;
                experimentRunner.RunCompleted += HandleRunCompleted;

                GetStatisticsCollector().StartCalculations();
            }
            else
            {
                // Uncertainty runs only gather replication results for the bootstrap cache, plus
                // run-completion cleanup.
                experimentRunner.ReplicationResultAvailable += OnUncertaintyReplicationCompleted;
                experimentRunner.RunCompleted += CleanupAfterRun;
            }
        }

        /// <summary>
        /// Tears down what PrepareRun built. Written files are merged while the session is still
        /// alive, the same handler set is detached, and the session and run control are disposed.
        /// Then the nesting depth is recorded, for the experiment or the scenario's bootstrap
        /// cache.
        /// </summary>
        private void FinishRun()
        {
            // Files are merged before Dispose, which requires the session to still exist.
            experimentRunner.MergeWrittenFiles();

            experimentRunner.ExportCompleted -= OnExportCompleted;

            if (currentView == null)
            {
                experimentRunner.ScenarioStarting -= OnScenarioPending;
                experimentRunner.ScenarioStatusChanged -= OnReplicationStarted;
                experimentRunner.RunResultAvailable -= OnScenarioCancelled;

                experimentRunner.ReplicationResultAvailable -= OnReplicationCompleted;
                experimentRunner.ReplicationFinished -= OnReplicationWarning;

                experimentRunner.MessageAvailable -= OnRunnerMessage;

                experimentRunner.RunStarted -= OnRunStarted;
                experimentRunner.RunCompleted -= HandleRunCompleted;
            }
            else
            {
                experimentRunner.ReplicationResultAvailable -= OnUncertaintyReplicationCompleted;
                experimentRunner.RunCompleted -= CleanupAfterRun;
            }

            // Clearing experimentRunner lets PrepareRun accept the next run.
            experimentRunner.Dispose();
            experimentRunner = null;

            if (runControl != null)
            {
                runControl.Dispose();
            }

            runControl = null;

            // currentView is read before being cleared below, so the branch matches the mode
            // PrepareRun chose.
            if (currentView == null)
            {
                GetStatisticsCollector().EndCalculations();
                activeRunId = GetModelSession().GetObjectDefinition().GetNestingDepth();
            }
            else
            {
                var uncertainty = this.GetOrAddCache(currentView);
                if (uncertainty != null)
                {
                    uncertainty.SetBootstrapIndex(GetModelSession().GetObjectDefinition().GetNestingDepth());
                }
            }

            currentView = null;
        }

        /// <summary>
        /// Finds the scenario whose InstanceName equals args.Text and marks it Pending. Unknown
        /// names are ignored.
        /// </summary>
        private void OnScenarioPending(object sender, ExperimentProgressEventArgs args)
        {
            var scenario = (ScenarioInstance)GetInstances().Find(instance => instance.InstanceName == args.Text);
            if (scenario != null)
            {
                scenario.ExperimentStatus = ExperimentationStatus.Pending;
            }
        }

        /// <summary>
        /// Marks the named scenario Running and reports the replication start with
        /// args.CompletedReplications.
        /// </summary>
        private void OnReplicationStarted(object sender, ExperimentProgressEventArgs args)
        {
            var scenario = (ScenarioInstance)GetInstances().Find(instance => instance.InstanceName == args.Text);
            if (scenario != null)
            {
                // ScenarioStarted is raised only on the step from Pending to Running, so later
                // replications of the same scenario do not raise it again.
                if (scenario.ExperimentStatus == ExperimentationStatus.Pending)
                {
                    this.RaiseScenarioStarted(scenario);
                }

                scenario.ExperimentStatus = ExperimentationStatus.Running;

                RaiseReplicationStarted(scenario, args.CompletedReplications);
            }
        }

        /// <summary>
        /// Sets the named scenario's status to Cancelled when the runner reports a run result.
        /// </summary>
        private void OnScenarioCancelled(object sender, ExperimentProgressEventArgs args)
        {
            var scenario = (ScenarioInstance)GetInstances().Find(instance => instance.InstanceName == args.Text);
            if (scenario != null)
            {
                scenario.ExperimentStatus = ExperimentationStatus.Cancelled;
            }
        }

        /// <summary>
        /// Forwards a warning carried by a DistributedReplicationResult, tagged with the scenario
        /// name and completed count. It does nothing when the state is of another type or has no
        /// response or warning.
        /// </summary>
        private void OnReplicationWarning(object sender, ExperimentProgressEventArgs args)
        {
            var scenario = (ScenarioInstance)GetInstances().Find(instance => instance.InstanceName == args.Text);
            if (scenario != null)
            {
                var state = args.UserState as DistributedReplicationResult;
                if (state != null
                    && state.Response != null
                    && state.Response.GetWarning() != null)
                {
                    RaiseMessage(scenario.Name, args.CompletedReplications, state.Response.GetWarning());
                }
            }
        }

        private void OnRunnerMessage(object sender, ReplicationRunner.MessageEventArgs args)
        {
            RaiseLog(args.Message);
        }

        /// <summary>
        /// Handles one finished replication in a full run. The replication count is always raised,
        /// and the status is updated. The result is stored and applied to responses and inputs,
        /// then ReplicationEnded is raised with the elapsed wall time in seconds.
        /// </summary>
        private void OnReplicationCompleted(object sender, ReplicationResultEventArgs args)
        {
            var results = args.Results;
            var scenario = (ScenarioInstance)GetInstances().Find(instance => instance.InstanceName == results.ScenarioName);
            ExperimentationStatus status = ExperimentationStatus.Completed;

            // A non-null Label means the replication failed and takes priority over IsFinal, which
            // means cancelled. Otherwise the replication counts as Completed.
            if (args.Label != null)
            {
                status = ExperimentationStatus.Failed;
            }
            else if (args.IsFinal)
            {
                status = ExperimentationStatus.Cancelled;
            }

            scenario.IncrementReplicationsCompleted();

            // A failed replication also locks the scenario. For a Completed replication the
            // scenario's status only becomes Completed once the required count is reached. For
            // example, with 5 required and 4 done, this replication makes 5 and completes it.
            if (status == ExperimentationStatus.Failed)
            {
                scenario.ExperimentStatus = ExperimentationStatus.Failed;
                scenario.IsExperimentLocked = true;
            }
            else if (status == ExperimentationStatus.Cancelled)
            {
                scenario.ExperimentStatus = ExperimentationStatus.Cancelled;
            }
            else if (scenario.ReplicationsCompleted >= scenario.ReplicationsRequired)
            {
                scenario.ExperimentStatus = ExperimentationStatus.Completed;
            }

            scenario.SetReplicationResult(results.ReplicationNumber, results);
            ApplyResponseResults(results, scenario);
            ApplyInputResults(results, scenario);
            RaiseReplicationEnded(scenario, results.ReplicationNumber, (results.GetEndTime() - results.GetStartTime()).TotalSeconds, results.GetEndSimulationTime(), status, args.Label);

            // ScenarioEnded follows the counts alone, so it is also raised when the replication
            // that reaches the required count failed or was cancelled.
            if (scenario.ReplicationsCompleted >= scenario.ReplicationsRequired)
            {
                RaiseScenarioEnded(scenario);
            }
        }

        /// <summary>
        /// In uncertainty runs only replications with no Label and not marked IsFinal feed the
        /// bootstrap results.
        /// </summary>
        private void OnUncertaintyReplicationCompleted(object sender, ReplicationResultEventArgs args)
        {
            var results = args.Results;
            var scenario = (ScenarioInstance)GetInstances().Find(instance => instance.InstanceName == results.ScenarioName);
            if (!args.IsFinal && args.Label == null)
            {
                ApplyReplicationResults(results, scenario);
            }
        }

        /// <summary>
        /// Passes the session's ExportCompleted arguments on through ControlAdded.
        /// </summary>
        private void OnExportCompleted(object sender, ImportEventArgs args)
        {
            ControlAdded?.Invoke(this, args);
        }

        /// <summary>
        /// Passes the session's FileWritten arguments on through ControlRemoved.
        /// </summary>
        private void OnFileWritten(object sender, ImportEventArgs args)
        {
            ControlRemoved?.Invoke(this, args);
        }

        /// <summary>
        /// Ranking needs at least one response with an objective and at least two active scenarios,
        /// each with at least 2 completed replications. Any active scenario below 2 replications
        /// makes this false at once.
        /// </summary>
        public bool CanRankResponses()
        {
            int objectiveCount = 0;
            foreach (var response in GetExperimentResponses())
            {
                if (response.Objective != ResponseObjective.None)
                {
                    ++objectiveCount;
                }
            }

            if (objectiveCount == 0)
            {
                return false;
            }

            // replicationCount counts active scenarios, not replications.
            int replicationCount = 0;
            foreach (ScenarioInstance scenario in GetInstances())
            {
                if (scenario.Active)
                {
                    ++replicationCount;
                    if (scenario.ReplicationsCompleted < 2)
                    {
                        return false;
                    }
                }
            }

            return (replicationCount >= 2);
        }

        /// <summary>
        /// For each response with an objective, gathers every scenario's statistics that have a
        /// numeric average. They are compared only when at least two remain and each has at least 2
        /// observations, which Student t needs for its degrees of freedom.
        /// </summary>
        public void RankResponses()
        {
            foreach (var response in GetExperimentResponses())
            {
                if (response.Objective != ResponseObjective.None)
                {
                    var statistics = new List<ResponseStatistics>(GetInstances().Count);
                    foreach (ScenarioInstance scenario in GetInstances())
                    {
                        var scenarioStatistics = GetOrAddResponse(scenario, response.Name);
                        // A NaN average marks a scenario with no usable result for this response,
                        // so it is left out of the comparison.
                        if (!Double.IsNaN(scenarioStatistics.Average))
                        {
                            statistics.Add(scenarioStatistics);
                        }
                    }

                    if (statistics.Count > 1)
                    {
                        bool enoughObservations = true;
                        foreach (var item in statistics)
                        {
                            if (item.DoubleObservations.Count < 2)
                            {
                                enoughObservations = false;
                            }
                        }

                        if (enoughObservations)
                        {
                            CompareScenarioResponses(response, statistics);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flags scenarios that are clearly beaten on this response. A pairwise confidence
        /// half-width is built for each pair, and a scenario is marked bad when any other scenario
        /// beats it by more than that width.
        /// </summary>
        private void CompareScenarioResponses(ExperimentResponse response, List<ResponseStatistics> statistics)
        {
            int count = statistics.Count;
            double confidenceLevel;
            // Unknown confidence types fall back to 0.95.
            switch (this.ConfidenceLevel)
            {
            case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.NinetyPercent:
                confidenceLevel = 0.90;
                break;
            case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.NinetyEightPercent:
                confidenceLevel = 0.98;
                break;
            case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.NinetyNinePercent:
                confidenceLevel = 0.99;
                break;
            default:
                confidenceLevel = 0.95;
                break;
            }
            var confidenceIntervals = new double[count, count];
            for (int first = 0; first < count; ++first)
            {
                for (int second = 0; second < count; ++second)
                {
                    if (first != second)
                    {
                        var firstStatistics = statistics[first];
                        var secondStatistics = statistics[second];

                        // The overall confidence is split over the k - 1 comparisons each scenario
                        // takes part in. For 0.95 and k = 3: 0.95^(1/2) ≈ 0.9747, so alpha ≈
                        // 0.0253.
                        double alpha = 1 - Math.Pow(confidenceLevel, 1.0 / (statistics.Count - 1));

                        var tcondae = ConfidenceStatistics.InverseStudentT(alpha, firstStatistics.DoubleObservations.Count - 1);
                        double va = tcondae * tcondae * firstStatistics.Variance / ((double)firstStatistics.DoubleObservations.Count);

                        var tcondaf = ConfidenceStatistics.InverseStudentT(alpha, secondStatistics.DoubleObservations.Count - 1);
                        double vb = tcondaf * tcondaf * secondStatistics.Variance / ((double)secondStatistics.DoubleObservations.Count);

                        // The half-width is sqrt(t_a²·var_a/n_a + t_b²·var_b/n_b). The formula is
                        // symmetric, so [a, b] and [b, a] hold the same value.
                        confidenceIntervals[first, second] = Math.Sqrt(va + vb);
                    }
                }
            }

            for (int current = 0; current < count; ++current)
            {
                var currentStatistics = statistics[current];
                bool isGood = true;
                for (int other = 0; other < count; ++other)
                {
                    if (current != other)
                    {
                        var otherStatistics = statistics[other];
                        if (response.Objective == ResponseObjective.Maximize)
                        {
                            // For a maximised response, this scenario is bad when the other's mean
                            // exceeds it by more than the half-width. For example, current 10,
                            // other 14, half-width 3: 10 - 14 + 3 = -1, which is below 0, so the
                            // current scenario is flagged bad.
                            if (currentStatistics.Average - otherStatistics.Average + confidenceIntervals[current, other] < 0)
                            {
                                isGood = false;
                            }
                        }
                        else if (response.Objective == ResponseObjective.Minimize)
                        {
                            // For a minimised response the test is mirrored. With current 14,
                            // other 10 and half-width 3: -14 + 10 + 3 = -1, which is below 0, so
                            // the current scenario is flagged bad.
                            if (-currentStatistics.Average + otherStatistics.Average + confidenceIntervals[current, other] < 0)
                            {
                                isGood = false;
                            }
                        }
                    }
                }

                // This is written for every compared scenario, so a flag from an earlier ranking
                // is cleared when the scenario is no longer beaten.
                statistics[current].IsBadResponse = !isGood;
            }
        }

        /// <summary>
        /// Forwards the session's RunStarted event through RaiseRunStarted, only during full runs.
        /// </summary>
        private void OnRunStarted(object sender, RunStartedEventArgs args)
        {
            RaiseRunStarted();
        }
    }
}
