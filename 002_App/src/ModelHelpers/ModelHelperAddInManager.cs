/*
 * Manages one model's add-ins: it loads each add-in through a helper found in the service
 * container, caches the helper's schema and property values per add-in id, and stores them in XML.
 * It also relays host events to subscribed add-ins: messages, model preparation, validation,
 * closing and table imports. Reading XML only records entries; an enabled entry stays pending
 * until CheckAddInsForEnvironment loads it, so ReadXml must run before that call. ValidateModel
 * and the import scopes share one cancellation rule: in Simulator a cancellation is reported to
 * validationCancelled, and in ReplicationRunnerSetup it throws
 * DorvetecModelHelperCancellationException.
 */
namespace ModelHelpers
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Xml;
	using Constraints;
	using Localization;
	using GalteZa;
	using GalteZa.Extensions;
	using Xml;

	internal class ModelHelperAddInManager
	{
		const string AddInsElementName = "UserDefinedModelHelperAddIns";
		const string AddInElementName = "UserDefinedModelHelperAddIn";
		private readonly Storage.ObjectDefinition modelDefinition;
		/// <summary>
		/// Holds one entry per add-in id. A read but unloaded entry has a null instance, so holding
		/// a key does not mean the add-in is loaded.
		/// </summary>
		private readonly Dictionary<System.Guid, AddInInstance> instances = new Dictionary<System.Guid, AddInInstance>();
		/// <summary>
		/// Caches each helper's schema by add-in id, so DefineSchema runs at most once per id for
		/// this manager.
		/// </summary>
		private readonly Dictionary<System.Guid, ModelHelperAddIn> schemas = new Dictionary<System.Guid, ModelHelperAddIn>();
		/// <summary>
		/// Caches the property values per add-in id. WriteXml writes them even for add-ins that
		/// never loaded.
		/// </summary>
		private readonly Dictionary<System.Guid, PropertyValueStore> propertyValues = new Dictionary<System.Guid, PropertyValueStore>();
		/// <summary>
		/// Pushed by each TablesImportScope constructor and popped by that scope's Dispose when the
		/// scope is still open.
		/// </summary>
		private readonly Stack<TableImportReason> importReasons = new Stack<TableImportReason>();
		private EventHandler<InstanceRequestEventArgs> instanceRequested;
		private Action<IDravoTra, IModel, string> messageRaised;
		private Action<IDravoTra, IModel> modelPrepared;
		private Action<ValidationEventArgs> validationCancelled;
		private Action<IDravoTra, IModel, ValidationEventArgs> modelValidating;
		private Action<IDravoTra, IModel> modelClosing;
		private Action<IDravoTra, IModel, ITable[], TableImportReason, ValidationEventArgs> tablesImporting;
		private Action<IDravoTra, IModel, ITable[], TableImportReason> tablesImported;
		private Action<IDravoTra, IModel, ITable, TableImportReason, ValidationEventArgs> tableImporting;
		private Action<IDravoTra, IModel, ITable, TableImportReason> tableImported;

		/// <summary>
		/// Stays at the enum's default value until CheckAddInsForEnvironment sets it.
		/// </summary>
		private ModelAddInEnvironment currentEnvironment;

        public ModelHelperAddInManager(Storage.ObjectDefinition definition) => modelDefinition = definition;

		internal Storage.ObjectDefinition GetModel() => modelDefinition;

        /// <summary>
        /// Delegate.Combine appends the handler, so subscribing the same handler twice makes it run
        /// twice.
        /// </summary>
        public void SubscribeInstanceRequested(EventHandler<InstanceRequestEventArgs> handler) => instanceRequested = (EventHandler<InstanceRequestEventArgs>)Delegate.Combine(instanceRequested, handler);

        public void UnsubscribeInstanceRequested(EventHandler<InstanceRequestEventArgs> handler) => instanceRequested = (EventHandler<InstanceRequestEventArgs>)Delegate.Remove(instanceRequested, handler);

		/// <summary>
		/// Lets host subscribers attach disposables to a new add-in by adding them to the event
		/// args' scope list. Returns one group that disposes them all, or null when no subscriber
		/// added any.
		/// </summary>
		private IDisposable CreateInstanceScope(Guid id)
		{
			var args = new InstanceRequestEventArgs();
			args.SetInstanceId(id);
			instanceRequested?.Invoke(this, args);
			if (args.GetScopes().Count > 0)
			{
				return new ComponentExtensions.DisposableGroup(args.GetScopes().ToArray());
			}
			{
				return null;
			}
		}

		/// <summary>
		/// Checks the license anew on each call and caches nothing.
		/// </summary>
		internal bool IsFeatureEnabled() => global::Schedules.LicenseManager.Create(modelDefinition.Context).AllowsModelAddIns();

        public void LoadAddIn(Guid id) => TryLoadAddIn(id, ModelAddInEnvironment.Simulator);

        /// <summary>
        /// Checks are ordered from cheapest to most involved: license, existing live instance,
        /// helper lookup, environment, then property values. A pending entry (null instance) is not
        /// AlreadyLoaded, so it is retried and replaced here.
        /// </summary>
        private AddInLoadResult TryLoadAddIn(Guid id, ModelAddInEnvironment environment)
		{
			if (!global::Schedules.LicenseManager.Create(modelDefinition.Context).AllowsModelAddIns())
			{
				return AddInLoadResult.NotCreated;
			}
			if (instances.ContainsKey(id))
			{
				if (instances[id].GetInstance() != null)
				{
					return AddInLoadResult.AlreadyLoaded;
				}
			}
			var helper = GetModelHelpers()?.GetModelHelperFor(id);
			if (helper == null)
			{
				return AddInLoadResult.NoHelperFound;
			}
			// Environments are treated as bit flags. The load goes ahead when the helper's
			// supported set shares at least one bit with the requested environment.
			if ((helper.AddInEnvironment & environment) == 0)
			{
				return AddInLoadResult.EnvironmentMismatch;
			}
			// Returns null only when no helper defines a schema for this id. That is reported as
			// NoDataCache.
			PropertyValueStore values = GetPropertyValues(id);
			if (values == null)
			{
				return AddInLoadResult.NoDataCache;
			}
			var context = new ModelHelperContext(this, helper, values, environment);
			IDisposable instance = null;
			try
			{
				// The context is created before the instance so the helper can read values and
				// call back into this manager while it builds.
				instance = helper.CreateInstance(context);
			}
			catch (Exception ex)
			{
				// A throwing add-in must not break model loading, so the exception is only traced.
				// The context created for it is disposed here because no AddInInstance will own
				// it.
				Trace.WriteLine("Problem instantiating add-in instance. Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
				instance = null;
				context.Dispose();
			}
			if (instance != null)
			{
				// The host scope is requested only after a successful creation, so subscribers
				// never see ids that failed to load.
				IDisposable hostScope = CreateInstanceScope(id);
				instances[helper.UniqueID] = new AddInInstance(helper.Name, instance, context, hostScope, true);
				return AddInLoadResult.Created;
			}
			{
				return AddInLoadResult.NotCreated;
			}
		}

        public void UnloadAddIn(Guid id)
		{
			if (instances.TryGetValue(id, out var instance))
			{
				DisposeAddIn(instance);
				_ = instances.Remove(id);
			}
		}

		/// <summary>
		/// Disposal order: host scopes first, then the add-in object, then its context. Exceptions
		/// from the add-in's own Dispose are traced and swallowed, so its context is still
		/// disposed.
		/// </summary>
		private void DisposeAddIn(AddInInstance instance)
		{
			instance.GetHostScope()?.Dispose();
			try
			{
				instance.GetInstance()?.Dispose();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Problem disposing add-in instance. Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
			}
			instance.GetContext()?.Dispose();
		}

        /// <summary>
        /// An entry read from XML but not yet loaded counts as not loaded.
        /// </summary>
        public bool IsAddInLoaded(Guid id)
		{
			if (instances.ContainsKey(id))
			{
				return instances[id].GetInstance() != null;
			}
			{
				return false;
			}
		}

		/// <summary>
		/// A missing helper is not cached, so a later call retries the lookup.
		/// </summary>
		private ModelHelperAddIn GetSchema(Guid id)
		{
			if (schemas.TryGetValue(id, out var schema))
			{
				return schema;
			}
			var helper = GetModelHelpers()?.GetModelHelperFor(id);
			if (helper == null)
			{
				return null;
			}
			schema = new ModelHelperAddIn();
			helper.DefineSchema(schema);
			schemas[id] = schema;
			return schema;
		}

		private PropertyValueStore GetPropertyValues(Guid id)
		{
			if (propertyValues.TryGetValue(id, out var values))
			{
				return values;
			}
			ModelHelperAddIn schema = GetSchema(id);
			if (schema == null)
			{
				return null;
			}
			// The store is built from the schema's property definitions and the project's add-in
			// data cache. Each link in the Coordinator/Project chain is null-conditional, so a
			// missing project gives null arguments instead of an exception here.
			var created = new PropertyValueStore(schema?.GetAddInProperties(), modelDefinition?.Coordinator?.Project?.GetAddInDataCache(), modelDefinition, modelDefinition?.Coordinator?.Project, true);
			propertyValues[id] = created;
			return created;
		}

        public void WriteAddInSettings(PropertyGrid.TreeItemList items)
		{
			// Keeps only entries with a live instance whose schema can still be built. Pending or
			// unknown add-ins get no grid items.
			var loaded = (from entry in instances where entry.Value.GetInstance() != null select entry into loadedEntry select PairWithSchema(loadedEntry) into pair where pair.Schema != null select pair).ToArray();
			PropertyGrid.TreeItem root = null;
			foreach (var pair in loaded)
			{
				// The shared add-ins category is created lazily, so the grid gets no empty
				// category when nothing is loaded.
				if (root == null)
				{
					root = items.FindOrAdd(ResourceStrings.CategoryName_AddIns);
				}
				// Each add-in gets its own child item, keyed by category and add-in name, for
				// example "AddIns/MyHelper" if the category string were "AddIns". Two loaded
				// add-ins with the same name therefore share one item.
				PropertyGrid.TreeItem item = items.FindOrAdd(ResourceStrings.CategoryName_AddIns + "/" + pair.Source.Value.GetName());
				pair.Source.Value.GetContext().GetAddInContext().AddGridItems(pair.Schema.GetAddInProperties(), item, items, pair.Source.Value.GetContext().GetPropertyValues(), null, null, null);
			}
		}

        public void SubscribeMessageRaised(Action<IDravoTra, IModel, string> handler) => messageRaised = (Action<IDravoTra, IModel, string>)Delegate.Combine(messageRaised, handler);

        public void UnsubscribeMessageRaised(Action<IDravoTra, IModel, string> handler) => messageRaised = (Action<IDravoTra, IModel, string>)Delegate.Remove(messageRaised, handler);

        public void RaiseMessage(IDravoTra project, IModel model, string message) => messageRaised?.Invoke(project, model, message);

        /// <summary>
        /// These SubscribeMessageRaised overloads each feed a different event field. Overload
        /// resolution picks the field from the handler's delegate type: this one feeds
        /// modelPrepared, not messageRaised.
        /// </summary>
        public void SubscribeMessageRaised(Action<IDravoTra, IModel> handler) => modelPrepared = (Action<IDravoTra, IModel>)Delegate.Combine(modelPrepared, handler);

        public void UnsubscribeMessageRaised(Action<IDravoTra, IModel> handler) => modelPrepared = (Action<IDravoTra, IModel>)Delegate.Remove(modelPrepared, handler);

        public void RaiseModelPrepared(IDravoTra project, IModel model) => modelPrepared?.Invoke(project, model);

        public void SubscribeMessageRaised(Action<ValidationEventArgs> handler) => validationCancelled = (Action<ValidationEventArgs>)Delegate.Combine(validationCancelled, handler);

        public void UnsubscribeMessageRaised(Action<ValidationEventArgs> handler) => validationCancelled = (Action<ValidationEventArgs>)Delegate.Remove(validationCancelled, handler);

        /// <summary>
        /// Returns true when no handler cancels. The args' environment is not preset, so it keeps
        /// the enum default unless a handler sets it. A cancellation whose environment matches
        /// neither case only makes this return false.
        /// </summary>
        public bool ValidateModel(IDravoTra project, IModel model)
		{
			var args = new ValidationEventArgs();
			args.SetCancelled(false);
			args.SetMessage(null);
			args.SetTitle(null);
			args.SetDetails(ResourceStrings.ModelHelperOperationPlanRun());
			modelValidating?.Invoke(project, model, args);
			if (args.IsCancelled())
			{
				switch (args.GetEnvironment())
				{
					case ModelAddInEnvironment.Simulator:
						validationCancelled?.Invoke(args);
						break;
					case ModelAddInEnvironment.ReplicationRunnerSetup:
						throw new GalteZa.DorvetecModelHelperCancellationException(args.GetTitle(), args.GetDetails(), args.GetMessage());
				}
				return false;
			}
			return true;
		}

        public void SubscribeMessageRaised(Action<IDravoTra, IModel, ValidationEventArgs> value) => modelValidating = (Action<IDravoTra, IModel, ValidationEventArgs>)Delegate.Combine(modelValidating, value);

        public void UnsubscribeMessageRaised(Action<IDravoTra, IModel, ValidationEventArgs> value) => modelValidating = (Action<IDravoTra, IModel, ValidationEventArgs>)Delegate.Remove(modelValidating, value);

        public void RaiseModelClosing(IDravoTra project, IModel model) => modelClosing?.Invoke(project, model);

        public void SubscribeModelClosing(Action<IDravoTra, IModel> value) => modelClosing = (Action<IDravoTra, IModel>)Delegate.Combine(modelClosing, value);

        public void UnsubscribeModelClosing(Action<IDravoTra, IModel> value) => modelClosing = (Action<IDravoTra, IModel>)Delegate.Remove(modelClosing, value);

        /// <summary>
        /// The scope's constructor raises tablesImporting first. If a handler cancels, the scope is
        /// already closed and the model's import scripts are skipped. The model must be a
        /// Storage.ObjectDefinition, or the cast throws InvalidCastException.
        /// </summary>
        public TablesImportScope BeginTablesImport(IDravoTra project, IModel model, ITable[] tables, TableImportReason reason, Xml.ScriptRunnerCache pyRunSpace = null)
		{
			var scope = new TablesImportScope(this, project, model, tables, reason);
			if (!scope.IsClosed())
			{
				// The model's import scripts run for all its tables at once (no table name).
				string error = ((Storage.ObjectDefinition)model).GetPropertyBag().ImportAll(null, (Storage.ObjectDefinition)model, reason, null, null, null, pyRunSpace);
				// A non-empty error closes the scope, so disposing it raises no tablesImported
				// event.
				if (!string.IsNullOrEmpty(error))
				{
					scope.SetError(error);
				}
			}
			return scope;
		}

        public void SubscribeMessageRaised(Action<IDravoTra, IModel, ITable[], TableImportReason, ValidationEventArgs> handler) => tablesImporting = (Action<IDravoTra, IModel, ITable[], TableImportReason, ValidationEventArgs>)Delegate.Combine(tablesImporting, handler);

        public void UnsubscribeMessageRaised(Action<IDravoTra, IModel, ITable[], TableImportReason, ValidationEventArgs> handler) => tablesImporting = (Action<IDravoTra, IModel, ITable[], TableImportReason, ValidationEventArgs>)Delegate.Remove(tablesImporting, handler);

        public void SubscribeMessageRaised(Action<IDravoTra, IModel, ITable[], TableImportReason> handler) => tablesImported = (Action<IDravoTra, IModel, ITable[], TableImportReason>)Delegate.Combine(tablesImported, handler);

        public void UnsubscribeMessageRaised(Action<IDravoTra, IModel, ITable[], TableImportReason> handler) => tablesImported = (Action<IDravoTra, IModel, ITable[], TableImportReason>)Delegate.Remove(tablesImported, handler);

        /// <summary>
        /// Same flow as BeginTablesImport for a single table, whose scripts run on its parent's
        /// property bag, filtered by the table name. The table must be a Tables.BoundTable for the
        /// casts to succeed.
        /// </summary>
        public TableImportScope BeginTableImport(IDravoTra project, IModel model, ITable table, TableImportReason reason, Xml.ScriptRunnerCache pyRunSpace = null)
		{
			var scope = new TableImportScope(this, project, model, table, reason);
			if (!scope.IsClosed())
			{
				string error = ((Tables.BoundTable)table).Parent.GetPropertyBag().ImportAll(table.Name, ((Tables.BoundTable)table).Parent, reason, null, null, null, pyRunSpace);
				if (!string.IsNullOrEmpty(error))
				{
					scope.SetError(error);
				}
			}
			return scope;
		}

        public void SubscribeMessageRaised(Action<IDravoTra, IModel, ITable, TableImportReason, ValidationEventArgs> handler) => tableImporting = (Action<IDravoTra, IModel, ITable, TableImportReason, ValidationEventArgs>)Delegate.Combine(tableImporting, handler);

        public void UnsubscribeMessageRaised(Action<IDravoTra, IModel, ITable, TableImportReason, ValidationEventArgs> handler) => tableImporting = (Action<IDravoTra, IModel, ITable, TableImportReason, ValidationEventArgs>)Delegate.Remove(tableImporting, handler);

        public void SubscribeMessageRaised(Action<IDravoTra, IModel, ITable, TableImportReason> handler) => tableImported = (Action<IDravoTra, IModel, ITable, TableImportReason>)Delegate.Combine(tableImported, handler);

        public void UnsubscribeMessageRaised(Action<IDravoTra, IModel, ITable, TableImportReason> handler) => tableImported = (Action<IDravoTra, IModel, ITable, TableImportReason>)Delegate.Remove(tableImported, handler);

        /// <summary>
        /// Every add-in lookup goes through the shared service slot, so StoreModelData must have
        /// run first. Callers use ?. so an empty slot reads as no helper found.
        /// </summary>
        private IModelHelperCollection GetModelHelpers() => ReadModelDataFromStore(modelDefinition.Context);

        public void WriteXml(XmlWriter writer)
		{
			// Ids come from both dictionaries, without duplicates, and are sorted, so the output
			// order is stable. For example, instances {B} and propertyValues {A, B} give A then B.
			// A is written with only its Id and values, because it has no instance entry for Name
			// or Enabled.
			Guid[] ids = instances.Keys.Concat(propertyValues.Keys).Distinct().OrderBy(u => u).ToArray();
			if (ids.Length != 0)
			{
				writer.WriteStartElement(AddInsElementName);
				foreach (Guid id in ids)
				{
					writer.WriteStartElement(AddInElementName);
                    XmlFormatter.WriteGuidAttribute(writer, "Id", id);
                    if (instances.ContainsKey(id))
					{
						if (!string.IsNullOrWhiteSpace(instances[id].GetName()))
						{
                            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", instances[id].GetName());
						}
					}
                    // Enabled is written only when true. When the attribute is absent,
                    // ReadAddInElement falls back to false, so the round trip keeps the flag.
                    XmlFormatter.WriteBoolAttributeIfTrue(writer, "Enabled", instances.ContainsKey(id) && instances[id].IsEnabled());
					if (propertyValues.TryGetValue(id, out PropertyValueStore values))
					{
						values.WriteXml(writer);
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads the whole add-ins element and hands each child element to ReadAddInElement.
		/// </summary>
		public bool ReadXml(XmlReader reader) => XmlFormatter.ReadSimpleElement(reader, AddInsElementName, null, new XmlFormatter.ReadBodyHandler(ReadAddInElement));

		/// <summary>
		/// Gets the current model add-in environment.
		/// </summary>
		public ModelAddInEnvironment GetEnvironment() => currentEnvironment;

		/// <summary>
		/// Sets the current model add-in environment.
		/// </summary>
		/// <param name="environment"></param>
		private void SetEnvironment(ModelAddInEnvironment environment) => currentEnvironment = environment;

		internal void CheckAddInsForEnvironment(ModelAddInEnvironment environment, Xml.XmlReadContext context)
		{
			SetEnvironment(environment);
			// The pending entries are copied to an array first, because TryLoadAddIn writes into
			// instances, and changing a dictionary while it is enumerated throws. The name falls
			// back to empty so the warning can still be formatted.
			foreach (var pending in instances.Where(u => u.Value.IsPendingLoad()).Select(u => new IdNamePair<Guid, string>(u.Key, u.Value.GetName() ?? string.Empty)).ToArray())
			{
				// Only a missing helper produces a warning. Other failures, such as an environment
				// mismatch, leave the entry pending without notice.
				if (TryLoadAddIn(pending.Id, environment) == AddInLoadResult.NoHelperFound)
				{
					context.AddWarning(string.Format(ResourceStrings.LoadWarningModelingAddInNotFound(), pending.Name, pending.Id, GetModel().Name), null);
				}
			}
		}

		internal void UnloadAllAddIns(ModelAddInEnvironment environment)
		{
			// The dictionary is cleared after the loop, not entry by entry, because removing keys
			// during the foreach would throw.
			foreach (var entry in instances)
			{
				DisposeAddIn(entry.Value);
			}
			instances.Clear();
		}

		/// <summary>
		/// The helper collection is shared through a fixed slot of the service container.
		/// StoreModelData writes the slot and this method reads it.
		/// </summary>
		public static IModelHelperCollection ReadModelDataFromStore(ServiceContainer services) => services.GetSlot<IModelHelperCollection>(ServiceContainer.ServiceSlot.Slot32);

        public static void StoreModelData(ServiceContainer services, IModelHelperCollection helpers) => services.SetSlot(ServiceContainer.ServiceSlot.Slot32, helpers);

        /// <summary>
        /// Pairs a dictionary entry with its schema, which may be null, so WriteAddInSettings can
        /// filter out add-ins without one.
        /// </summary>
        private InstanceSchemaPair<KeyValuePair<Guid, AddInInstance>, ModelHelperAddIn> PairWithSchema(KeyValuePair<Guid, AddInInstance> entry) => new InstanceSchemaPair<KeyValuePair<Guid, AddInInstance>, ModelHelperAddIn>(entry, GetSchema(entry.Key));

        private bool ReadAddInElement(XmlReader reader)
        {
            // Defaults used when an attribute is missing: an empty id, no name and disabled.
            Guid id = Guid.Empty;
            string name = null;
            bool enabled = false;
            bool read = XmlFormatter.ReadSimpleElement(reader, AddInElementName,
                attributes =>
                {
                    XmlFormatter.ReadBoolAttribute(attributes, "Id", (Guid value) => id = value);
                    XmlFormatter.ReadBoolAttribute(attributes, "Name", (string value) => name = value);
                    XmlFormatter.ReadBoolAttribute(attributes, "Enabled", (bool value) => enabled = value);
                },
                body =>
                {
                    // The attribute callback has already run, so id holds the parsed value here.
                    // The schema may be null for an unknown add-in, and the values are then read
                    // without property definitions.
                    ModelHelperAddIn schema = GetSchema(id);
                    PropertyValueStore values = PropertyValueStore.FromXml(body, schema?.GetAddInProperties(), true, modelDefinition?.Coordinator?.Project?.GetAddInDataCache(), modelDefinition, modelDefinition?.Coordinator?.Project);
                    if (values != null)
                    {
                        propertyValues[id] = values;
                        return true;
                    }
                    return false;
                });
            if (read)
            {
                // The placeholder has no instance, so an enabled entry becomes pending for
                // CheckAddInsForEnvironment. Any loaded instance previously stored under this id
                // is replaced here without being disposed.
                instances[id] = AddInInstance.CreateWithDefaultName(name, enabled);
            }
            return read;
        }

        /// <summary>
        /// Carries the id of the add-in being loaded to host subscribers. Each subscriber may add
        /// its own disposable scopes to the list that CreateInstanceScope groups.
        /// </summary>
        public class InstanceRequestEventArgs : EventArgs
        {
            private Guid instanceId;

			private readonly List<IDisposable> scopes = new List<IDisposable>();
			public Guid GetInstanceId() => instanceId;

			public void SetInstanceId(Guid id) => instanceId = id;

            public List<IDisposable> GetScopes() => scopes;
		}

        /// <summary>
        /// Immutable record of one add-in entry. It is a struct held by value in the dictionary, so
        /// changing an entry means storing a new value.
        /// </summary>
        private struct AddInInstance
        {
            private readonly String name;
            private readonly IDisposable instance;
            private readonly ModelHelperContext context;
            private readonly IDisposable hostScope;
            private readonly Boolean enabled;

            public AddInInstance(String name, IDisposable instance, ModelHelperContext context, IDisposable hostScope, Boolean enabled)
            {
                this.name = name;
                this.instance = instance;
                this.context = context;
                this.hostScope = hostScope;
                this.enabled = enabled;
            }

            public readonly string GetName() => name;

            public readonly IDisposable GetInstance() => instance;

            public readonly ModelHelperContext GetContext() => context;

            public readonly IDisposable GetHostScope() => hostScope;

            public readonly bool IsEnabled() => enabled;

            /// <summary>
            /// Builds the unloaded form read from XML: no instance, context or host scope, and a
            /// missing name becomes "[Unknown]".
            /// </summary>
            public static AddInInstance CreateWithDefaultName(string name, bool enabled) => new AddInInstance(name ?? "[Unknown]", null, null, null, enabled);

			/// <summary>
			/// True only for enabled entries with no instance yet. Disabled entries are never
			/// loaded automatically.
			/// </summary>
			public bool IsPendingLoad() => (GetInstance() == null) && IsEnabled();
		}

		/// <summary>
		/// Internal outcome of TryLoadAddIn. Callers here act only on NoHelperFound, and LoadAddIn
		/// ignores the result.
		/// </summary>
		private enum AddInLoadResult
        {
            AlreadyLoaded,
            NoHelperFound,
            EnvironmentMismatch,
            NoDataCache,
            Created,
            NotCreated
        }

        /// <summary>
        /// Filled in by event handlers. Cancelled plus the environment set by the handler decide
        /// how the caller reacts, and title, details and message become the exception text in
        /// ReplicationRunnerSetup.
        /// </summary>
        public class ValidationEventArgs
		{
			private bool cancelled;
			private string message;
			private string title;
			private ModelAddInEnvironment environment;
			private string details;

			public bool IsCancelled() => cancelled;

            public void SetCancelled(bool value) => cancelled = value;

            public string GetMessage() => message;

            public void SetMessage(string value) => message = value;

            public string GetTitle() => title;

            public void SetTitle(string value) => title = value;

			public ModelAddInEnvironment GetEnvironment() => environment;

            public void SetEnvironment(ModelAddInEnvironment value) => environment = value;

            public string GetDetails() => details;

            public void SetDetails(string value) => details = value;
		}

		/// <summary>
		/// Brackets an import of several tables: the constructor raises tablesImporting and may
		/// close the scope, and Dispose raises tablesImported only while the scope is still open.
		/// Use it in a using block around the import.
		/// </summary>
		public class TablesImportScope : IDisposable
		{
			private readonly ModelHelperAddInManager manager;
			private readonly IDravoTra project;
			private readonly IModel model;
			private readonly ITable[] tables;
			private readonly TableImportReason reason;
			private bool closed;
			private string errorMessage;

			public bool IsClosed() => closed;

            private void SetClosed(bool value) => closed = value;

            public string ErrorMessage
            {
                get => errorMessage;
                private set => errorMessage = value;
            }

            public TablesImportScope(ModelHelperAddInManager manager, IDravoTra project, IModel model, ITable[] tables, TableImportReason reason)
			{
				this.manager = manager;
				this.project = project;
				this.model = model;
				this.tables = tables;
				this.reason = reason;
				this.manager.importReasons.Push(this.reason);
				var args = new ValidationEventArgs();
				args.SetCancelled(false);
				args.SetMessage(null);
				args.SetTitle(null);
				args.SetDetails(ResourceStrings.ModelHelperOperationImportingTables());
				// With a null or empty table array no handler runs, so the args stay uncancelled
				// and the scope stays open.
				if ((this.tables?.Length ?? 0) > 0)
				{
					this.manager.tablesImporting?.Invoke(this.project, this.model, this.tables, this.reason, args);
				}
				if (args.IsCancelled())
				{
					switch (args.GetEnvironment())
					{
						case ModelAddInEnvironment.Simulator:
							this.manager.validationCancelled?.Invoke(args);
							break;
						case ModelAddInEnvironment.ReplicationRunnerSetup:
							// Throwing from the constructor means the caller gets no scope to
							// dispose. The reason pushed above stays on importReasons.
							throw new GalteZa.DorvetecModelHelperCancellationException(args.GetTitle(), args.GetDetails(), args.GetMessage());
					}
					SetClosed(true);
				}
			}

			public void SetError(string error)
			{
				SetClosed(true);
				ErrorMessage = error;
			}

			/// <summary>
			/// A cancelled or failed import never raises tablesImported. An empty table array skips
			/// the event but still pops the reason.
			/// </summary>
			public void Dispose()
			{
				if (!IsClosed())
				{
					if ((tables?.Length ?? 0) > 0)
					{
						manager.tablesImported?.Invoke(project, model, tables, reason);
					}
					_ = manager.importReasons.Pop();
				}
			}
		}

		/// <summary>
		/// Single-table form of TablesImportScope with the same cancel and error rules. Unlike the
		/// plural scope, it does not touch importReasons and raises its event even when no table is
		/// given.
		/// </summary>
		public class TableImportScope : IDisposable
		{
			private readonly ModelHelperAddInManager manager;
			private readonly IDravoTra project;
			private readonly IModel model;
			private readonly ITable table;
			private readonly TableImportReason reason;
			private bool closed;
			private string errorMessage;

			public bool IsClosed() => closed;

            private void SetClosed(bool value) => closed = value;

            public string ErrorMessage
            {
                get => errorMessage;
                private set => errorMessage = value;
            }

            public TableImportScope(ModelHelperAddInManager manager, IDravoTra project, IModel model, ITable table, TableImportReason reason)
			{
				this.manager = manager;
				this.project = project;
				this.model = model;
				this.table = table;
				this.reason = reason;
				var args = new ValidationEventArgs();
				args.SetCancelled(false);
				args.SetMessage(null);
				args.SetTitle(null);
				args.SetDetails(ResourceStrings.ModelHelperOperationImportingTable());
				this.manager.tableImporting?.Invoke(this.project, this.model, this.table, this.reason, args);
				if (args.IsCancelled())
				{
					switch (args.GetEnvironment())
					{
						case ModelAddInEnvironment.Simulator:
							this.manager.validationCancelled?.Invoke(args);
							break;
						case ModelAddInEnvironment.ReplicationRunnerSetup:
							throw new GalteZa.DorvetecModelHelperCancellationException(args.GetTitle(), args.GetDetails(), args.GetMessage());
					}
					SetClosed(true);
				}
			}

			internal void SetError(string error)
			{
				SetClosed(true);
				ErrorMessage = error;
			}

			public void Dispose()
			{
				if (!IsClosed())
				{
					manager.tableImported?.Invoke(project, model, table, reason);
				}
			}
		}
	}
}
