/*
 * Passes a model add-in manager's notifications on to one helper add-in. The constructor
 * subscribes eight private handlers to the manager. When the manager reports the feature enabled,
 * each handler packs its arguments into a private args object and raises the matching public
 * event. For plan-run-starting and table-importing, a cancellation set by subscribers is copied
 * back into the manager's validation object along with the add-in's name and environment. Dispose
 * passes the same handlers to the manager's unsubscribe calls.
 */
using System;
using System.Collections.Generic;
using GalteZa;
using GalteZa.Extensions;

namespace ModelHelpers;

internal class ModelHelperContext : IModelHelperContext, IDisposable
{
    private readonly ModelHelperAddInManager addInManager;
    private readonly IModelHelperAddIn addIn;
    private readonly ModelAddInEnvironment addInEnvironment;
    private readonly PropertyValueStore propertyValueStore;
    /// <summary>
    /// Taken once in the constructor for the model's root instance. GetPropertyValues and
    /// PropertyValues return this same reference rather than asking the store again.
    /// </summary>
    private readonly INamedDorvetecCollection<IAddInPropertyValue> propertyValues;
    private readonly IFileServices fileServices;

    public ModelHelperContext(ModelHelperAddInManager manager, IModelHelperAddIn helperAddIn, PropertyValueStore valueStore, ModelAddInEnvironment environment)
    {
        addInManager = manager;
        addIn = helperAddIn;
        propertyValueStore = valueStore;
        propertyValues = valueStore.GetScenarioValues(manager.GetModel().RootInstance);
        addInEnvironment = environment;
        // Built from the model as it is at construction, and FileServices returns this one
        // instance for the context's lifetime.
        fileServices = new Constraints.FileServices(manager.GetModel());
        // Subscribe context Action subscribers to their context-specific events
        addInManager.SubscribeMessageRaised(OnModelSaved);
        addInManager.SubscribeMessageRaised(OnModelPublished);
        addInManager.SubscribeMessageRaised(OnModelPlanRunStarting);
        addInManager.SubscribeModelClosing(OnModelPlanRunEnded);
        addInManager.SubscribeMessageRaised(OnModelTablesImporting);
        addInManager.SubscribeMessageRaised(OnModelTableImporting);
        addInManager.SubscribeMessageRaised(OnModelTableImported);
        addInManager.SubscribeMessageRaised(OnModelTablesImported);
    }

    private void OnModelSaved(IDravoTra project, IModel model, string projectFileName)
    {
        // Every handler starts with this check. While the feature is disabled, no event is raised
        // and the validation object of the cancellable notifications is left untouched.
        if (!addInManager.IsFeatureEnabled())
            return;
        ModelSavedArgs argsForEvent = new ModelSavedArgs();
        argsForEvent.Project = project;
        argsForEvent.Model = model;
        argsForEvent.ProjectFileName = projectFileName;
        // The ?.Invoke call does nothing when no subscriber is attached. With several subscribers,
        // all receive this same args instance in subscription order.
        ModelSaved?.Invoke(argsForEvent);
    }

    private void OnModelPublished(IDravoTra project, IModel model)
    {
        if (!addInManager.IsFeatureEnabled())
            return;
        ModelPublishedArgs argsForEvent = new ModelPublishedArgs();
        argsForEvent.Project = project;
        argsForEvent.Model = model;
        ModelPublished?.Invoke(argsForEvent);
    }

    private void OnModelPlanRunStarting(IDravoTra project, IModel model, ModelHelperAddInManager.ValidationEventArgs validation)
    {
        if (!addInManager.IsFeatureEnabled())
            return;
        ModelPlanRunStartingArgs argsForEvent = new ModelPlanRunStartingArgs();
        argsForEvent.Project = project;
        argsForEvent.Model = model;
        // All subscribers share one args object, so the values read below are whatever the last
        // writer left. A subscriber can set Cancelled to true, and a later one can reset it or
        // overwrite CancellationReason.
        ModelPlanRunStarting?.Invoke(argsForEvent);
        // Only a cancellation is passed back. When nobody cancels, the validation object is not
        // written and keeps whatever state it already had. The title set below is the add-in's
        // name, which tells the reader which add-in cancelled.
        if (argsForEvent.Cancelled)
        {
            validation.SetCancelled(true);
            validation.SetMessage(argsForEvent.CancellationReason);
            validation.SetTitle(addIn.Name);
            validation.SetEnvironment(addInEnvironment);
        }
    }

    private void OnModelPlanRunEnded(IDravoTra project, IModel model)
    {
        if (!addInManager.IsFeatureEnabled())
            return;
        ModelPlanRunEndedArgs argsForEvent = new ModelPlanRunEndedArgs();
        argsForEvent.Project = project;
        argsForEvent.Model = model;
        ModelPlanRunEnded?.Invoke(argsForEvent);
    }

    private void OnModelTablesImporting(IDravoTra project, IModel model, ITable[] tables, TableImportReason importReason, ModelHelperAddInManager.ValidationEventArgs validation)
    {
        if (!addInManager.IsFeatureEnabled())
            return;
        ModelTablesImportingArgs argsForEvent = new ModelTablesImportingArgs();
        argsForEvent.Project = project;
        argsForEvent.Model = model;
        // The array is handed over by reference, not copied, so subscribers see and can change the
        // same array the manager supplied.
        argsForEvent.Tables = tables;
        argsForEvent.ImportReason = importReason;
        ModelTablesImporting?.Invoke(argsForEvent);
        // Same write-back as for a plan run: a cancellation left on the shared args fills the
        // validation object, and no cancellation leaves it alone.
        if (argsForEvent.Cancelled)
        {
            validation.SetCancelled(true);
            validation.SetMessage(argsForEvent.CancellationReason);
            validation.SetTitle(addIn.Name);
            validation.SetEnvironment(addInEnvironment);
        }
    }

    private void OnModelTableImporting(IDravoTra project, IModel model, ITable table, TableImportReason importReason, ModelHelperAddInManager.ValidationEventArgs validation)
    {
        if (!addInManager.IsFeatureEnabled())
            return;
        ModelTableImportingArgs argsForEvent = new ModelTableImportingArgs();
        argsForEvent.Project = project;
        argsForEvent.Model = model;
        argsForEvent.Table = table;
        argsForEvent.ImportReason = importReason;
        // One table at a time gets the same cancellation path as the multi-table notification, so
        // a subscriber can reject a single table through the validation object.
        ModelTableImporting?.Invoke(argsForEvent);
        if (argsForEvent.Cancelled)
        {
            validation.SetCancelled(true);
            validation.SetMessage(argsForEvent.CancellationReason);
            validation.SetTitle(addIn.Name);
            validation.SetEnvironment(addInEnvironment);
        }
    }

    private void OnModelTableImported(IDravoTra project, IModel model, ITable table, TableImportReason importReason)
    {
        if (!addInManager.IsFeatureEnabled())
            return;
        ModelTableImportedArgs argsForEvent = new ModelTableImportedArgs();
        argsForEvent.Project = project;
        argsForEvent.Model = model;
        argsForEvent.Table = table;
        argsForEvent.ImportReason = importReason;
        ModelTableImported?.Invoke(argsForEvent);
    }

    private void OnModelTablesImported(IDravoTra project, IModel model, ITable[] tables, TableImportReason importReason)
    {
        if (!addInManager.IsFeatureEnabled())
            return;
        ModelTablesImportedArgs argsForEvent = new ModelTablesImportedArgs();
        argsForEvent.Project = project;
        argsForEvent.Model = model;
        argsForEvent.Tables = tables;
        argsForEvent.ImportReason = importReason;
        ModelTablesImported?.Invoke(argsForEvent);
    }

    /// <summary>
    /// Despite its name, this returns the value store passed to the constructor.
    /// </summary>
    internal PropertyValueStore GetAddInContext() => propertyValueStore;

    internal INamedDorvetecCollection<IAddInPropertyValue> GetPropertyValues() => propertyValues;

    /// <summary>
    /// Each null-conditional step yields null when the manager has no model or the model has no
    /// coordinator or project. The model is fetched again on every read, not cached like the
    /// property values.
    /// </summary>
    public IDravoTra? Project => addInManager.GetModel()?.Coordinator?.Project;

    public IModel? Model => addInManager.GetModel();

    /// <summary>
    /// The property is typed as a non-nullable string, yet the null-conditional chain returns null
    /// whenever any link from model to project is missing.
    /// </summary>
    public string ProjectFileName => addInManager.GetModel()?.Coordinator?.Project?.FileName;

    /// <summary>
    /// Exposes the cached collection as a plain sequence.
    /// </summary>
    public IEnumerable<IAddInPropertyValue> PropertyValues => GetPropertyValues();

    public ModelAddInEnvironment AddInEnvironment => addInEnvironment;

    public IFileServices FileServices => fileServices;

    /// <summary>
    /// Raised only while the feature is enabled, after a save, with the file name the manager
    /// passed in.
    /// </summary>
    public event ModelSavedDelegate? ModelSaved;

    public event ModelPublishedDelegate? ModelPublished;

    /// <summary>
    /// Subscribers stop a plan run by setting Cancelled on the args. CancellationReason becomes the
    /// message shown through the validation object.
    /// </summary>
    public event ModelPlanRunStartingDelegate? ModelPlanRunStarting;

    public event ModelPlanRunEndedDelegate? ModelPlanRunEnded;

    /// <summary>
    /// Cancellable like the plan-run event, but for a whole batch of tables. The args carry the
    /// full array and the import reason.
    /// </summary>
    public event ModelTablesImportingDelegate? ModelTablesImporting;

    public event ModelTableImportingDelegate? ModelTableImporting;

    public event ModelTableImportedDelegate? ModelTableImported;

    public event ModelTablesImportedDelegate? ModelTablesImported;

    /// <summary>
    /// Mirrors the constructor's subscriptions one for one. Dispose does not clear the public
    /// events declared here, so their own subscribers stay attached to this object.
    /// </summary>
    public void Dispose()
    {
        addInManager.UnsubscribeMessageRaised(OnModelSaved);
        addInManager.UnsubscribeMessageRaised(OnModelPublished);
        addInManager.UnsubscribeMessageRaised(OnModelPlanRunStarting);
        addInManager.UnsubscribeModelClosing(OnModelPlanRunEnded);
        addInManager.UnsubscribeMessageRaised(OnModelTablesImporting);
        addInManager.UnsubscribeMessageRaised(OnModelTableImporting);
        addInManager.UnsubscribeMessageRaised(OnModelTableImported);
        addInManager.UnsubscribeMessageRaised(OnModelTablesImported);
    }

    /// <summary>
    /// Private implementations of the args interfaces. Their properties are plain auto-properties
    /// that the handlers fill before raising each event.
    /// </summary>
    private class ModelSavedArgs : IModelSavedArgs
    {
        public IDravoTra Project { get; set; }

        public IModel Model { get; set; }

        public string ProjectFileName { get; set; }
    }

    private class ModelPublishedArgs : IModelPublishedArgs
    {
        public IDravoTra Project { get; set; }

        public IModel Model { get; set; }
    }

    /// <summary>
    /// Cancelled starts false and CancellationReason starts null. A subscriber that cancels without
    /// giving a reason hands null to SetMessage.
    /// </summary>
    private class ModelPlanRunStartingArgs : IModelPlanRunStartingArgs
    {
        public IDravoTra Project { get; set; }

        public IModel Model { get; set; }

        public bool Cancelled { get; set; }

        public string CancellationReason { get; set; }
    }

    private class ModelPlanRunEndedArgs : IModelPlanRunEndedArgs
    {
        public IDravoTra Project { get; set; }

        public IModel Model { get; set; }
    }

    private class ModelTablesImportingArgs : IModelTablesImportingArgs
    {
        public IDravoTra Project { get; set; }

        public IModel Model { get; set; }

        /// <summary>
        /// Holds the array the manager passed in, not a copy.
        /// </summary>
        public ITable[] Tables { get; set; }

        public TableImportReason ImportReason { get; set; }

        public bool Cancelled { get; set; }

        public string CancellationReason { get; set; }
    }

    private class ModelTableImportingArgs : IModelTableImportingArgs
    {
        public IDravoTra Project { get; set; }

        public IModel Model { get; set; }

        public ITable Table { get; set; }

        public TableImportReason ImportReason { get; set; }

        /// <summary>
        /// Defaults to false, so the validation object is touched only when a subscriber sets this
        /// to true.
        /// </summary>
        public bool Cancelled { get; set; }

        public string CancellationReason { get; set; }
    }

    private class ModelTableImportedArgs : IModelTableImportedArgs
    {
        public IDravoTra Project { get; set; }

        public IModel Model { get; set; }

        public ITable Table { get; set; }

        public TableImportReason ImportReason { get; set; }
    }

    private class ModelTablesImportedArgs : IModelTablesImportedArgs
    {
        public IDravoTra Project { get; set; }

        public IModel Model { get; set; }

        public ITable[] Tables { get; set; }

        public TableImportReason ImportReason { get; set; }
    }
}
