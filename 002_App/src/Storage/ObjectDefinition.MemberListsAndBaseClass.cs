using System;
using System.Collections.Generic;
using System.Linq;
using Allocation;
using App.Collections;
using App.Experiments;
using Bindings;
using Calendars;
using ComponentExtensions;
using Experimentation;
using LogExpressions;
using ModelElements;
using PeriodicStatistics;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using Resources2;
using Schedules;
using Scheduling;
using Tables;
using Visuals;
using Xml;
using StateCollection = Bindings.StateCollection;
using ElementDefinition = Hosting.ElementDefinition;
using TableColumnValue = UnitProperties.TableColumnValue;
using ExpressionElement = UnitProperties.ExpressionElement;
using EventDefinition = Recording.EventDefinition;

namespace Storage
{
    internal partial class ObjectDefinition : ElementDefinition, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, System.Collections.Generic.IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, System.Collections.Generic.IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, System.Collections.Generic.IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
    {
        /// <summary>
        /// Replaces the day pattern at index: the old name is dropped and the new one registered
        /// before anything else, errors recorded against the old pattern and each of its work
        /// periods are cleared, listeners are notified, the local state is refreshed, and only then
        /// does every dependent model receive the same replacement through replacer.Apply.
        /// </summary>
        internal void ReplaceDayPattern(int index, DayPattern2 oldPattern, DayPattern2 newPattern)
        {
            // The replacer bundles the index and both patterns so that the same data reaches the
            // listener callback and the per-dependent callback.
            DayPatternReplacer replacer = new DayPatternReplacer();
            replacer.OldPattern = oldPattern;
            replacer.Index = index;
            replacer.NewPattern = newPattern;
            RemoveName(replacer.OldPattern.Name, replacer.OldPattern);
            RegisterName(replacer.NewPattern.Name, replacer.NewPattern);
            Coordinator.ObjectErrors().RemoveObjectErrors(replacer.OldPattern);
            // Each work period has its own error entries keyed by the period object, so clearing
            // only the pattern's entries would leave the periods' errors behind.
            foreach (WorkPeriod period in replacer.OldPattern.WorkPeriods)
            {
                Coordinator.ObjectErrors().RemoveObjectErrors(period);
            }
            UpdateAll(new Action<IParentChangeListener>(replacer.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(replacer.Apply));
        }

        /// <summary>
        /// A refresh happens for every added period, but the run-state event and the full
        /// ApplyChanges happen only when the period is owned by this definition; a period owned by
        /// another definition only triggers the refresh.
        /// </summary>
        internal void OnWorkPeriodAdded(WorkPeriod period)
        {
            RefreshAndUpdate();
            if (period.IsOwnedBy(this))
            {
                RaiseRunStateChanged(period);
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// Errors are cleared for every removed period, whoever owns it, while ApplyChanges runs
        /// only for periods owned by this definition; unlike the add path there is no
        /// RefreshAndUpdate here.
        /// </summary>
        internal void OnWorkPeriodRemoved(WorkPeriod period)
        {
            Coordinator.ObjectErrors().RemoveObjectErrors(period);
            if (period.IsOwnedBy(this))
            {
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// Same ownership rule as OnWorkPeriodAdded, applied to work-day exceptions.
        /// </summary>
        internal void OnWorkDayExceptionAdded(WorkDayException exception)
        {
            RefreshAndUpdate();
            if (exception.IsOwnedBy(this))
            {
                RaiseRunStateChanged(exception);
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// Same as OnWorkPeriodRemoved for work-day exceptions: errors are cleared unconditionally,
        /// changes applied only when owned.
        /// </summary>
        internal void OnWorkDayExceptionRemoved(WorkDayException exception)
        {
            Coordinator.ObjectErrors().RemoveObjectErrors(exception);
            if (exception.IsOwnedBy(this))
            {
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// Same ownership rule as OnWorkPeriodAdded, applied to work-period exceptions.
        /// </summary>
        internal void OnWorkPeriodExceptionAdded(WorkPeriodException exception)
        {
            RefreshAndUpdate();
            if (exception.IsOwnedBy(this))
            {
                RaiseRunStateChanged(exception);
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// Errors for the removed work-period exception are cleared unconditionally; ApplyChanges
        /// runs only when this definition owns it.
        /// </summary>
        internal void OnWorkPeriodExceptionRemoved(WorkPeriodException exception)
        {
            Coordinator.ObjectErrors().RemoveObjectErrors(exception);
            if (exception.IsOwnedBy(this))
            {
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// The name is registered and every dependent model receives the new shift at the same
        /// index before the local refresh; the run-state event and ApplyChanges follow only when
        /// this definition owns the schedule.
        /// </summary>
        internal void InsertShift(TableSchedule schedule, int index)
        {
            ShiftInserter inserter = new ShiftInserter();
            inserter.Index = index;
            inserter.Shift = schedule;
            RegisterName(inserter.Shift.Name, inserter.Shift);
            ForEachDependentModel(new Action<ObjectDefinition>(inserter.Apply));
            RefreshAndUpdate();
            if (inserter.Shift.IsOwnedBy(this))
            {
                RaiseRunStateChanged(inserter.Shift);
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// Removal runs in reverse of insertion: the name goes first so lookups stop finding the
        /// schedule, listeners are told, dependents drop it, and its errors are cleared last;
        /// ApplyChanges runs only when this definition owns the schedule.
        /// </summary>
        internal void RemoveShift(TableSchedule schedule)
        {
            ShiftRemover remover = new ShiftRemover();
            remover.Shift = schedule;
            RemoveName(remover.Shift.Name, remover.Shift);
            UpdateAll(new Action<IParentChangeListener>(remover.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
            Coordinator.ObjectErrors().RemoveObjectErrors(remover.Shift);
            if (remover.Shift.IsOwnedBy(this))
            {
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// Unlike ReplaceDayPattern, only the old shift's own errors are cleared here; dependents
        /// receive the replacement after the local refresh.
        /// </summary>
        internal void ReplaceShift(int index, TableSchedule oldShift, TableSchedule newShift)
        {
            ShiftReplacer replacer = new ShiftReplacer();
            replacer.OldShift = oldShift;
            replacer.Index = index;
            replacer.NewShift = newShift;
            RemoveName(replacer.OldShift.Name, replacer.OldShift);
            RegisterName(replacer.NewShift.Name, replacer.NewShift);
            Coordinator.ObjectErrors().RemoveObjectErrors(replacer.OldShift);
            UpdateAll(new Action<IParentChangeListener>(replacer.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(replacer.Apply));
        }

        /// <summary>
        /// There is no ownership check for rate tables, so every insert ends with
        /// ApplyChanges(ChangeFlags.All).
        /// </summary>
        internal void InsertRateTable(RateTable table, int index)
        {
            RateTableInserter inserter = new RateTableInserter();
            inserter.Index = index;
            inserter.Table = table;
            RegisterName(inserter.Table.Name, inserter.Table);
            ForEachDependentModel(new Action<ObjectDefinition>(inserter.Apply));
            RefreshAndUpdate();
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// The rate table's name is removed and listeners and dependents are updated; this removal
        /// clears no recorded errors.
        /// </summary>
        internal void RemoveRateTable(RateTable table)
        {
            RateTableRemover remover = new RateTableRemover();
            remover.Table = table;
            RemoveName(remover.Table.Name, remover.Table);
            UpdateAll(new Action<IParentChangeListener>(remover.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// Name swap, listener notice and refresh happen locally before replacer.Apply carries the
        /// same index and tables to each dependent model.
        /// </summary>
        internal void ReplaceRateTable(int index, RateTable oldTable, RateTable newTable)
        {
            RateTableReplacer replacer = new RateTableReplacer();
            replacer.OldTable = oldTable;
            replacer.Index = index;
            replacer.NewTable = newTable;
            RemoveName(replacer.OldTable.Name, replacer.OldTable);
            RegisterName(replacer.NewTable.Name, replacer.NewTable);
            UpdateAll(new Action<IParentChangeListener>(replacer.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(replacer.Apply));
        }

        /// <summary>
        /// Same insert sequence as InsertRateTable: register the name, push to dependents, refresh,
        /// then apply all changes unconditionally.
        /// </summary>
        internal void InsertNeuralNetwork(NeuralNetworkModel model, int index)
        {
            NeuralNetworkInserter inserter = new NeuralNetworkInserter();
            inserter.Index = index;
            inserter.Model = model;
            RegisterName(inserter.Model.Name, inserter.Model);
            ForEachDependentModel(new Action<ObjectDefinition>(inserter.Apply));
            RefreshAndUpdate();
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// After dependents drop the model, its recorded errors are cleared and all changes
        /// applied, with no ownership check.
        /// </summary>
        internal void RemoveNeuralNetwork(NeuralNetworkModel model)
        {
            NeuralNetworkRemover remover = new NeuralNetworkRemover();
            remover.Model = model;
            RemoveName(remover.Model.Name, remover.Model);
            UpdateAll(new Action<IParentChangeListener>(remover.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
            Coordinator.ObjectErrors().RemoveObjectErrors(remover.Model);
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// Same replace sequence as ReplaceRateTable, applied to neural network models.
        /// </summary>
        internal void ReplaceNeuralNetwork(int index, NeuralNetworkModel oldModel, NeuralNetworkModel newModel)
        {
            NeuralNetworkReplacer replacer = new NeuralNetworkReplacer();
            replacer.OldModel = oldModel;
            replacer.Index = index;
            replacer.NewModel = newModel;
            RemoveName(replacer.OldModel.Name, replacer.OldModel);
            RegisterName(replacer.NewModel.Name, replacer.NewModel);
            UpdateAll(new Action<IParentChangeListener>(replacer.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(replacer.Apply));
        }

        /// <summary>
        /// Creation is delegated to the ExpressionFunctionList returned by GetHierarchyHelper, the
        /// same list SyncExpressionFunctions aligns; this method does not itself register the name
        /// or touch dependents.
        /// </summary>
        public ExpressionFunction AddExpressionFunction()
        {
            return GetHierarchyHelper().AddNew();
        }

        /// <summary>
        /// Same insert sequence as the other member lists: register the name, push to dependents at
        /// the same index, refresh, apply all changes.
        /// </summary>
        internal void InsertExpressionFunction(ExpressionFunction function, int index)
        {
            FunctionInserter inserter = new FunctionInserter();
            inserter.Index = index;
            inserter.Function = function;
            RegisterName(inserter.Function.Name, inserter.Function);
            ForEachDependentModel(new Action<ObjectDefinition>(inserter.Apply));
            RefreshAndUpdate();
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// Errors for the function are cleared only after every dependent model has removed it.
        /// </summary>
        internal void RemoveExpressionFunction(ExpressionFunction function)
        {
            FunctionRemover remover = new FunctionRemover();
            remover.Function = function;
            RemoveName(remover.Function.Name, remover.Function);
            UpdateAll(new Action<IParentChangeListener>(remover.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
            Coordinator.ObjectErrors().RemoveObjectErrors(remover.Function);
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// Old name removed and new one registered before listeners see the replacement; dependents
        /// are updated last.
        /// </summary>
        internal void ReplaceExpressionFunction(int index, ExpressionFunction oldFunction, ExpressionFunction newFunction)
        {
            FunctionReplacer replacer = new FunctionReplacer();
            replacer.OldFunction = oldFunction;
            replacer.Index = index;
            replacer.NewFunction = newFunction;
            RemoveName(replacer.OldFunction.Name, replacer.OldFunction);
            RegisterName(replacer.NewFunction.Name, replacer.NewFunction);
            UpdateAll(new Action<IParentChangeListener>(replacer.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(replacer.Apply));
        }

        /// <summary>
        /// The element is built with this definition as its owner and appended to the
        /// InputParameterList from GetIndexHelper; any name registration or dependent propagation
        /// is left to that list.
        /// </summary>
        public ExpressionElement AddExpressionElement()
        {
            ExpressionElement element = new ExpressionElement(this);
            GetIndexHelper().Add(element);
            return element;
        }

        /// <summary>
        /// Same pattern as AddExpressionElement, for distribution parameters added to the input
        /// parameter list.
        /// </summary>
        public DistributionParameter AddDistributionParameter()
        {
            DistributionParameter parameter = new DistributionParameter(this);
            GetIndexHelper().Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Same pattern as AddExpressionElement, for table column values added to the input
        /// parameter list.
        /// </summary>
        public TableColumnValue AddTableColumnValue()
        {
            TableColumnValue value = new TableColumnValue(this);
            GetIndexHelper().Add(value);
            return value;
        }

        /// <summary>
        /// Registers the parameter and pushes it to dependents; a TableColumnValue additionally
        /// needs its column binding refreshed, and that happens after dependents have it and before
        /// the local refresh.
        /// </summary>
        internal void InsertInputParameter(InputParameter parameter, int index)
        {
            InputParameterInserter inserter = new InputParameterInserter();
            inserter.Index = index;
            inserter.Parameter = parameter;
            RegisterName(inserter.Parameter.Name, inserter.Parameter);
            ForEachDependentModel(new Action<ObjectDefinition>(inserter.Apply));
            // The as-cast yields null for any other InputParameter subtype, so the binding update
            // is skipped for them.
            TableColumnValue column = inserter.Parameter as TableColumnValue;
            if (column != null)
            {
                column.UpdateColumnBinding();
            }
            RefreshAndUpdate();
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// The run-state update is raised right after the name is removed and before listeners and
        /// dependents are told, so handlers run while the parameter is still in the dependents'
        /// lists.
        /// </summary>
        internal void RemoveInputParameter(InputParameter parameter)
        {
            InputParameterRemover remover = new InputParameterRemover();
            remover.Parameter = parameter;
            RemoveName(remover.Parameter.Name, remover.Parameter);
            RaiseRunStateUpdated(remover.Parameter);
            UpdateAll(new Action<IParentChangeListener>(remover.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// Same replace sequence as the other lists; no errors are cleared for the old parameter.
        /// </summary>
        internal void ReplaceInputParameter(int index, InputParameter oldParameter, InputParameter newParameter)
        {
            InputParameterReplacer replacer = new InputParameterReplacer();
            replacer.OldParameter = oldParameter;
            replacer.Index = index;
            replacer.NewParameter = newParameter;
            RemoveName(replacer.OldParameter.Name, replacer.OldParameter);
            RegisterName(replacer.NewParameter.Name, replacer.NewParameter);
            UpdateAll(new Action<IParentChangeListener>(replacer.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(replacer.Apply));
        }

        /// <summary>
        /// Forwards the configuration, item and status text unchanged to the status-changed event.
        /// </summary>
        internal void NotifyImporterStatusChanged(ImporterConfiguration configuration, ImporterItem item, string status)
        {
            RaiseStatusChanged(configuration, item, status);
        }

        /// <summary>
        /// ApplyChanges runs only when the importer's context is this exact instance (reference
        /// equality); the name registration and entry-started event happen in every case.
        /// </summary>
        internal void AddGridDataImporter(GridDataImporter importer)
        {
            if (ReferenceEquals(importer.GetContext(), this))
            {
                ApplyChanges(ChangeFlags.All);
            }
            RegisterName(importer.Name, importer);
            RaiseEntryStarted(importer);
        }

        /// <summary>
        /// Besides the name and event cleanup, each BoundTable from GetScheduleHelper drops any
        /// import binding to this importer, so no table keeps pointing at a removed importer.
        /// </summary>
        internal void RemoveGridDataImporter(GridDataImporter importer)
        {
            if (ReferenceEquals(importer.GetContext(), this))
            {
                ApplyChanges(ChangeFlags.All);
            }
            RaiseEntryCompleted(importer);
            RemoveName(importer.Name, importer);
            foreach (BoundTable table in GetScheduleHelper())
            {
                table.RemoveImportBinding(importer);
            }
        }

        /// <summary>
        /// The registry is given both the previous and the current name for the same importer, and
        /// the reported-quantity event receives the old name.
        /// </summary>
        internal void RenameGridDataImporter(GridDataImporter importer, string oldName)
        {
            if (ReferenceEquals(importer.GetContext(), this))
            {
                ApplyChanges(ChangeFlags.All);
            }
            RegisterNameAlias(oldName, importer.Name, importer);
            RaiseReportedQuantity(importer, oldName);
        }

        /// <summary>
        /// Same context rule as AddGridDataImporter: ApplyChanges only for an exporter whose
        /// context is this instance; the name is always registered.
        /// </summary>
        internal void AddGridDataExporter(GridDataExporter exporter)
        {
            if (ReferenceEquals(exporter.GetContext(), this))
            {
                ApplyChanges(ChangeFlags.All);
            }
            RegisterName(exporter.Name, exporter);
        }

        /// <summary>
        /// The foreach casts every element from EnumerateElements to ITableBindingManager, so each
        /// one must implement it or an InvalidCastException is thrown partway through.
        /// </summary>
        internal void RemoveGridDataExporter(GridDataExporter exporter)
        {
            if (ReferenceEquals(exporter.GetContext(), this))
            {
                ApplyChanges(ChangeFlags.All);
            }
            RemoveName(exporter.Name, exporter);
            foreach (ITableBindingManager manager in EnumerateElements())
            {
                manager.NotifyGridDataExporterRemoved(exporter);
            }
        }

        /// <summary>
        /// Renames reuse RegisterNameAlias with the old and current name, as RenameGridDataImporter
        /// does, but raise no event.
        /// </summary>
        internal void RenameGridDataExporter(GridDataExporter exporter, string oldName)
        {
            if (ReferenceEquals(exporter.GetContext(), this))
            {
                ApplyChanges(ChangeFlags.All);
            }
            RegisterNameAlias(oldName, exporter.Name, exporter);
        }

        /// <summary>
        /// Same insert sequence as the other member lists, for token definitions, with ApplyChanges
        /// unconditional.
        /// </summary>
        internal void InsertTokenDefinition(Definitions.TokenDefinition definition, int index)
        {
            TokenDefinitionInserter inserter = new TokenDefinitionInserter();
            inserter.Index = index;
            inserter.Definition = definition;
            RegisterName(inserter.Definition.Name, inserter.Definition);
            ForEachDependentModel(new Action<ObjectDefinition>(inserter.Apply));
            RefreshAndUpdate();
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// Name removed, listeners and dependents updated, then all changes applied; no error
        /// cleanup.
        /// </summary>
        internal void RemoveTokenDefinition(Definitions.TokenDefinition definition)
        {
            TokenDefinitionRemover remover = new TokenDefinitionRemover();
            remover.Definition = definition;
            RemoveName(remover.Definition.Name, remover.Definition);
            UpdateAll(new Action<IParentChangeListener>(remover.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// Same replace sequence as ReplaceRateTable, for token definitions.
        /// </summary>
        internal void ReplaceTokenDefinition(int index, Definitions.TokenDefinition oldDefinition, Definitions.TokenDefinition newDefinition)
        {
            TokenDefinitionReplacer replacer = new TokenDefinitionReplacer();
            replacer.OldDefinition = oldDefinition;
            replacer.Index = index;
            replacer.NewDefinition = newDefinition;
            RemoveName(replacer.OldDefinition.Name, replacer.OldDefinition);
            RegisterName(replacer.NewDefinition.Name, replacer.NewDefinition);
            UpdateAll(new Action<IParentChangeListener>(replacer.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(replacer.Apply));
        }

        /// <summary>
        /// Unlike the other removals, no name is removed from the registry here; only listeners and
        /// dependents are updated before changes are applied.
        /// </summary>
        internal void RemoveStateVariable(StateVariableDefinition state)
        {
            StateRemover remover = new StateRemover();
            remover.State = state;
            UpdateAll(new Action<IParentChangeListener>(remover.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// The refresh runs for every state change, but ApplyChanges only when a state collection
        /// is given and its Model is the very definition passed in.
        /// </summary>
        internal void OnTokenDefinitionStateChanged(Definitions.TokenDefinition definition, StateCollection states, StateVariableDefinition state)
        {
            RefreshAndUpdate();
            if (states != null && ReferenceEquals(states.Model, definition))
            {
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// An inserted script item triggers a refresh and full change application; removal below
        /// only applies changes.
        /// </summary>
        internal void OnScriptItemInserted(ScriptItem item, int index)
        {
            RefreshAndUpdate();
            ApplyChanges(ChangeFlags.All);
        }

        internal void OnScriptItemRemoved(ScriptItem item)
        {
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// After the base removes the instance, Emptied fires only when exactly one instance
        /// remains and it is the ActiveElement. For example, with two instances, destroying the
        /// non-active one leaves one, the active one, so the event fires; if none remain, it does
        /// not.
        /// </summary>
        public override void DestroyInstance(ObjectInstance instance)
        {
            base.DestroyInstance(instance);
            if (this.GetInstances().Count == 1 && ReferenceEquals(this.GetInstances()[0], this.ActiveElement))
            {
                this.RaiseEmptied();
            }
        }

        /// <summary>
        /// ModelDestroyed has no field of its own; it adds and removes handlers on the Emptied
        /// delegate field, so RaiseEmptied reaches ModelDestroyed subscribers.
        /// </summary>
        public event System.EventHandler ModelDestroyed
        {
            add
            {
                // Compare-exchange loop: read the current delegate, build the combined one, and
                // store it only if the field still holds what was read; otherwise retry with the
                // value another thread stored.
                System.EventHandler eventHandler = this.Emptied;
                System.EventHandler eventHandler2 = default;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.Emptied, value2, eventHandler2);
                }
                while (!ReferenceEquals(eventHandler, eventHandler2));
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove; removing a handler that was never
                // added leaves the chain unchanged.
                System.EventHandler eventHandler = this.Emptied;
                System.EventHandler eventHandler2 = default;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.Emptied, value2, eventHandler2);
                }
                while (!ReferenceEquals(eventHandler, eventHandler2));
            }
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        private void RaiseEmptied()
        {
            if (this.Emptied != null)
            {
                this.Emptied(this, System.EventArgs.Empty);
            }
        }

        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // The old name is captured before the base setter so NameChanged can report it.
                string text = Name;
                base.Name = value;
                IExportContext2 mdlNode = this.ActiveElement;
                if (mdlNode is not null)
                {
                    // The active element's InstanceName is copied from the Name getter rather than
                    // from value, so it matches whatever the base stored.
                    mdlNode.InstanceName = Name;
                }
                RaiseNameChanged(text);
                // ApplyChanges is called with ChangeFlags.None for a rename, unlike the
                // member-list edits, which pass ChangeFlags.All.
                ApplyChanges(ChangeFlags.None);
            }
        }

        /// <summary>
        /// Same compare-exchange add and remove loops as ModelDestroyed, on the nameChangedHandler
        /// field.
        /// </summary>
        public event System.EventHandler<NameChangedArgs> NameChanged
        {
            add
            {
                System.EventHandler<NameChangedArgs> eventHandler = nameChangedHandler;
                System.EventHandler<NameChangedArgs> eventHandler2 = default;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler<NameChangedArgs> value2 = (System.EventHandler<NameChangedArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref nameChangedHandler, value2, eventHandler2);
                }
                while (!ReferenceEquals(eventHandler, eventHandler2));
            }
            remove
            {
                System.EventHandler<NameChangedArgs> eventHandler = nameChangedHandler;
                System.EventHandler<NameChangedArgs> eventHandler2 = default;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler<NameChangedArgs> value2 = (System.EventHandler<NameChangedArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref nameChangedHandler, value2, eventHandler2);
                }
                while (!ReferenceEquals(eventHandler, eventHandler2));
            }
        }

        /// <summary>
        /// The event arguments carry this definition and the previous name passed as S.
        /// </summary>
        private void RaiseNameChanged(string S)
        {
            if (this.nameChangedHandler != null)
            {
                this.nameChangedHandler(this, new NameChangedArgs(this, S));
            }
        }

        public override string ExpressionIdentifier
        {
            get
            {
                // The comparison ignores case, so a name differing from ReservedName only in
                // letter case still yields ObjectIdentifier instead of the base identifier.
                if (string.Equals(this.Name, ReservedName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return ObjectIdentifier;
                }
                return base.ExpressionIdentifier;
            }
        }

        /// <summary>
        /// Moves a definition under a new base. Both bases must be non-root, and the new base must
        /// have the definition's exact runtime type. Nesting depths are captured first, assignments
        /// are copied from the new base, children lists are updated and ParentFacility is
        /// reassigned, then every list is aligned while updates are suspended. Update state is
        /// processed after the scope closes, and depths are set or restored last.
        /// </summary>
        private static void ChangeBaseClass(ObjectDefinition definition, ObjectDefinition newBase)
        {
            ObjectDefinition oldBase = definition.ParentFacility;
            if (oldBase == null || oldBase.IsRoot())
            {
                throw new System.InvalidOperationException("Cannot change the base class of an object deriving from a primary type");
            }
            if (newBase == null || newBase.IsRoot())
            {
                throw new System.InvalidOperationException("Cannot change to a base class deriving from a primary type");
            }
            // GetType compares exact runtime types, so a new base of a derived or sibling class is
            // rejected even if it shares a common ancestor.
            if (definition.GetType() != newBase.GetType())
            {
                throw new System.InvalidOperationException("Cannot update to a base class of a different primary type");
            }
            // Both bases' depths are captured before any change so they can be put back after
            // EndInitialization runs on each base.
            int oldBaseDepth = oldBase.GetNestingDepth();
            int newBaseDepth = newBase.GetNestingDepth();
            definition.ApplyAssignmentsFrom(newBase);
            // The definition's depth is read after ApplyAssignmentsFrom and later set to that
            // value plus one; a depth of 2 read here ends as 3.
            int depth = definition.GetNestingDepth();
            oldBase.Children.Remove(definition);
            newBase.Children.Add(definition);
            definition.ParentFacility = newBase;
            // Every reconcile and sync step runs inside one suspended-update scope in the order
            // listed; ProcessUpdateState(false) runs only after that scope has been disposed.
            using (definition.SuspendUpdates())
            {
                ReconcileChildren(definition, newBase, oldBase);
                ReconcileAssociations(definition, newBase, oldBase);
                ReconcileTerms(definition, newBase, oldBase);
                SyncStateVariables(definition, newBase, oldBase);
                SyncEvents(definition, newBase, oldBase);
                SyncExpressionFunctions(definition, newBase, oldBase);
                SyncInputParameters(definition, newBase, oldBase);
                SyncRateTables(definition, newBase, oldBase);
                SyncNeuralNetworks(definition, newBase, oldBase);
                SyncTokenDefinitions(definition, newBase, oldBase);
                SyncElementLists(definition, newBase, oldBase);
                SyncInstanceLists(definition, newBase, oldBase);
                SyncChildLists(definition, newBase, oldBase);
                SyncCollectionLists(definition, newBase, oldBase);
                SyncProcessLists(definition, newBase, oldBase);
                SyncOutputLists(definition, newBase, oldBase);
                SyncInputLists(definition, newBase, oldBase);
                SyncPropertyLists(definition, newBase, oldBase);
                SyncTaskLists(definition, newBase, oldBase);
                SyncResourceLists(definition, newBase, oldBase);
                SyncStateLists(definition, newBase, oldBase);
                SyncReferences(definition, newBase, oldBase);
            }
            definition.ProcessUpdateState(false);
            definition.SetNestingDepth(depth + 1);
            oldBase.EndInitialization();
            newBase.EndInitialization();
            oldBase.SetNestingDepth(oldBaseDepth);
            newBase.SetNestingDepth(newBaseDepth);
            definition.RaiseChanged(oldBase, newBase);
        }

        /// <summary>
        /// Aligns the old base's root category list against the new base's, matching categories by
        /// name; the editor's move, swap and remove callbacks apply the resulting edits to the
        /// definition being moved.
        /// </summary>
        private static void ReconcileChildren(ObjectDefinition definition, ObjectDefinition newBase, ObjectDefinition oldBase)
        {
            PartListEditor editor = new PartListEditor();
            editor.Owner = definition;
            SequenceAligner.Align<PropertyGroup, List<PropertyGroup>>(oldBase.GetRootPropertyGroup().GetCategories(), newBase.GetRootPropertyGroup().GetCategories(), DelegateCache.Instance.CountCategories, DelegateCache.Instance.GetCategoryAt, editor.MovePartTo, editor.SwapParts, DelegateCache.Instance.CompareCategoriesByName, editor.RemovePartAt, editor.MovePartFrom, DelegateCache.Instance.OnCategoriesAligned);
        }

        /// <summary>
        /// Adds the scope this factory creates for this definition to the shared list, then hands
        /// each dependent model to registrar.Apply, which holds the same list and factory.
        /// </summary>
        private void TrackDisposable(List<IDisposable> disposables, Func<ObjectDefinition, IDisposable> factory)
        {
            DisposableRegistrar registrar = new DisposableRegistrar();
            registrar.Disposables = disposables;
            registrar.Factory = factory;
            registrar.Disposables.Add(registrar.Factory(this));
            ForEachDependentModel(new Action<ObjectDefinition>(registrar.Apply));
        }

        /// <summary>
        /// Wraps everything TrackDisposable collected in one DisposableGroup, so a single using
        /// block covers this definition's scope together with those the registrar added for
        /// dependents.
        /// </summary>
        private IDisposable CreateDisposableScope(Func<ObjectDefinition, IDisposable> factory)
        {
            List<IDisposable> list = new List<IDisposable>();
            TrackDisposable(list, factory);
            return new DisposableGroup(list.ToArray());
        }

        /// <summary>
        /// The editor's Target is the old base and its Source the new base, and property
        /// definitions in their root groups are matched by name, with the editor inserting, moving,
        /// removing or replacing properties on the definition.
        /// </summary>
        private static void ReconcileAssociations(ObjectDefinition definition, ObjectDefinition newBase, ObjectDefinition oldBase)
        {
            PropertyListEditor editor = new PropertyListEditor();
            editor.Owner = definition;
            editor.Source = newBase;
            editor.Target = oldBase;
            // Two nested scopes: the disposable group from BeginPropertyGroupUpdate is outer and InheritedValueScope is
            // inner. They are disposed in reverse, so InheritedValueScope ends before the group does.
            using (editor.Owner.CreateDisposableScope(DelegateCache.Instance.BeginPropertyGroupUpdate))
            {
                // Enumerable.Cast converts the associated instances to IExportContext2 lazily; an
                // element that does not implement it throws InvalidCastException when it is
                // enumerated.
                using (new InheritedValueScope(editor.Target, editor.Source, Enumerable.Cast<IExportContext2>(editor.Owner.AllAssociatedInstancesOfThisPropertyBagList)))
                {
                    SequenceAligner.Align<PropertyDefinition, ContextFlags>(editor.Target.GetRootPropertyGroup(), editor.Source.GetRootPropertyGroup(), DelegateCache.Instance.CountProperties, DelegateCache.Instance.GetPropertyAt, editor.InsertProperty, editor.MoveProperty, DelegateCache.Instance.ComparePropertiesByName, editor.RemovePropertyAt, editor.ReplaceProperty, DelegateCache.Instance.ClearProperties);
                }
            }
        }

        /// <summary>
        /// Aligns the object lists from each base's GetProcessHelper, matching by instance name,
        /// with the adapter applying inserts, moves, removals and replacements to the definition.
        /// </summary>
        private static void ReconcileTerms(ObjectDefinition definition, ObjectDefinition newBase, ObjectDefinition oldBase)
        {
            ObjectRemovalAdapter adapter = new ObjectRemovalAdapter();
            adapter.Owner = definition;
            SequenceAligner.Align<ObjectList, NamedListCollection>(oldBase.GetProcessHelper(), newBase.GetProcessHelper(), DelegateCache.Instance.CountObjectLists, DelegateCache.Instance.GetObjectListAt, adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareInstanceNames, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.OnObjectListsAligned);
        }

        /// <summary>
        /// State variables are aligned by name inside a scope opened on this definition and its
        /// dependents, and RenumberStates is passed as the final callback of the alignment.
        /// </summary>
        private static void SyncStateVariables(ObjectDefinition definition, ObjectDefinition newBase, ObjectDefinition oldBase)
        {
            StateListAdapter adapter = new StateListAdapter();
            adapter.Owner = definition;
            using (adapter.Owner.CreateDisposableScope(DelegateCache.Instance.BeginStateUpdate))
            {
                SequenceAligner.Align<StateVariableDefinition, StateCollection>(oldBase.GetStates(), newBase.GetStates(), DelegateCache.Instance.CountStates, DelegateCache.Instance.GetStateAt, adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareStatesByName, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.RenumberStates);
            }
        }

        /// <summary>
        /// Events are aligned by name inside a scope opened on this definition and its dependents,
        /// with ClearEvents as the final callback.
        /// </summary>
        private static void SyncEvents(ObjectDefinition definition, ObjectDefinition newBase, ObjectDefinition oldBase)
        {
            EventListAdapter adapter = new EventListAdapter();
            adapter.Owner = definition;
            using (adapter.Owner.CreateDisposableScope(DelegateCache.Instance.BeginEventUpdate))
            {
                SequenceAligner.Align<EventDefinition, EventCollection>(oldBase.GetEvents(), newBase.GetEvents(), DelegateCache.Instance.CountEvents, DelegateCache.Instance.GetEventAt, adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareEventsByName, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.ClearEvents);
            }
        }

        /// <summary>
        /// Expression functions from each base's GetHierarchyHelper are aligned by name; unlike
        /// states and events, no update scope is opened here.
        /// </summary>
        private static void SyncExpressionFunctions(ObjectDefinition definition, ObjectDefinition newBase, ObjectDefinition oldBase)
        {
            FunctionListAdapter adapter = new FunctionListAdapter();
            adapter.Owner = definition;
            SequenceAligner.Align<ExpressionFunction, ExpressionFunctionList>(oldBase.GetHierarchyHelper(), newBase.GetHierarchyHelper(), DelegateCache.Instance.CountFunctions, DelegateCache.Instance.GetFunctionAt, adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareFunctionsByName, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.OnFunctionsAligned);
        }

        /// <summary>
        /// Input parameters from each base's GetIndexHelper are aligned by name, with
        /// UpdateParameterIndices passed as the final callback.
        /// </summary>
        private static void SyncInputParameters(ObjectDefinition definition, ObjectDefinition newBase, ObjectDefinition oldBase)
        {
            InputParameterListAdapter adapter = new InputParameterListAdapter();
            adapter.Owner = definition;
            SequenceAligner.Align<InputParameter, InputParameterList>(oldBase.GetIndexHelper(), newBase.GetIndexHelper(), DelegateCache.Instance.CountParameters, DelegateCache.Instance.GetParameterAt, adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareParametersByName, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.UpdateParameterIndices);
        }

        /// <summary>
        /// Rate tables from each base's GetBehaviorHelper are aligned by name through the rate
        /// table adapter.
        /// </summary>
        private static void SyncRateTables(ObjectDefinition definition, ObjectDefinition newBase, ObjectDefinition oldBase)
        {
            RateTableListAdapter adapter = new RateTableListAdapter();
            adapter.Owner = definition;
            SequenceAligner.Align<RateTable, RateTableCollection>(oldBase.GetBehaviorHelper(), newBase.GetBehaviorHelper(), DelegateCache.Instance.CountRateTables, DelegateCache.Instance.GetRateTableAt, adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareRateTablesByName, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.OnRateTablesAligned);
        }

        /// <summary>
        /// Neural network models from each base's GetFacilityHelper are aligned by name through the
        /// neural network adapter.
        /// </summary>
        private static void SyncNeuralNetworks(ObjectDefinition definition, ObjectDefinition newBase, ObjectDefinition oldBase)
        {
            NeuralNetworkListAdapter adapter = new NeuralNetworkListAdapter();
            adapter.Owner = definition;
            SequenceAligner.Align<NeuralNetworkModel, NeuralNetworkModelCollection>(oldBase.GetFacilityHelper(), newBase.GetFacilityHelper(), DelegateCache.Instance.CountNeuralNetworks, DelegateCache.Instance.GetNeuralNetworkAt, adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareNeuralNetworksByName, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.OnNeuralNetworksAligned);
        }

        /// <summary>
        /// Token definitions of the two bases are aligned by name, with the adapter applying each
        /// edit to the definition being moved.
        /// </summary>
        private static void SyncTokenDefinitions(ObjectDefinition definition, ObjectDefinition newBase, ObjectDefinition oldBase)
        {
            TokenDefinitionListAdapter adapter = new TokenDefinitionListAdapter();
            adapter.Owner = definition;
            SequenceAligner.Align<Definitions.TokenDefinition, global::App.Collections.TokenDefinitionCollection>(oldBase.GetTokenDefinitions(), newBase.GetTokenDefinitions(), DelegateCache.Instance.CountTokenDefinitions, DelegateCache.Instance.GetTokenDefinitionAt, adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareTokenDefinitionsByName, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.OnTokenDefinitionsAligned);
        }
    }
}
