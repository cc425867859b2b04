using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using App.Experiments;
using Bindings;
using ComponentExtensions;
using Constraints;
using Localization;
using ModelElements;
using Nodes;
using Storage;
using Support;
using Textures;
using Xml;
using ObjectDefinition = Storage.ObjectDefinition;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace Properties2
{
    internal class ReferenceResolver : IDefinitionLookup
    {
        private readonly ObjectDefinition owner;
        private ProjectInfo project;
        private bool internalIndexValid;
        private bool externalIndexValid;
        private bool sessionIndexValid;
        private bool isRestoring;
        private readonly List<ReferenceEntry> internalReferences = new List<ReferenceEntry>();
        private readonly Dictionary<string, ReferenceEntry> internalIndex = new Dictionary<string, ReferenceEntry>(StringExtensions.IgnoreCaseComparer());
        private readonly List<ReferenceEntry> externalReferences = new List<ReferenceEntry>();
        private readonly Dictionary<string, ReferenceEntry> externalIndex = new Dictionary<string, ReferenceEntry>(StringExtensions.IgnoreCaseComparer());
        private readonly Dictionary<string, ModelSession> sessionIndex = new Dictionary<string, ModelSession>(StringExtensions.IgnoreCaseComparer());
        private static readonly Dictionary<string, Func<ServiceContainer, ObjectDefinition>> DefinitionFactories = new Dictionary<string, Func<ServiceContainer, ObjectDefinition>>();
        private readonly NestingCounter updateCounter;
        private readonly HashSet<Tuple<ObjectDefinition, ObjectDefinition>> pendingUpdates = new HashSet<Tuple<ObjectDefinition, ObjectDefinition>>();
        private const string InternalReferencesElement = "InternalReferences";
        private const string InternalReferenceElement = "InternalReference";
        /// <summary>
        /// Creates a resolver for the references of the given definition.
        /// </summary>
        /// <param name="item">Definition that owns these references.</param>
        public ReferenceResolver(ObjectDefinition item)
        {
            owner = item;
            project = owner.Coordinator != null ? owner.Coordinator.Project : null;
            if (project != null)
            {
                project.AddRunStartedHandler(new EventHandler<RunStartedEventArgs2>(OnRunStarted));
                project.AddModelAddedHandler(new Action<ModelSession>(OnSessionAdded));
                project.AddModelRemovedHandler(new Action<ModelSession>(OnSessionRemoved));
                project.AddModelRenamedHandler(new Action<ModelSession, string>(OnSessionRenamed));
            }
            updateCounter = new NestingCounter(ApplyPendingUpdates);
        }
        static ReferenceResolver()
        {
            DefinitionFactories = new Dictionary<string, Func<ServiceContainer, ObjectDefinition>>()
            {
                { "Object", ObjectDefinition.GetDefinition },
                { NestedCollection.DefinitionName, NestedCollection.GetOrAddDefinition },
                { EntityDefinition.DefinitionName, EntityDefinition.GetOrAddDefinition },
                { FixedObjectDefinition.FixedClassName, FixedObjectDefinition.GetOrCreate },
                { LinkElement.DefaultName, LinkElement.GetOrCreate },
                { NodeObject.NodeName, NodeObject.GetOrCreate },
                { TransporterDefinition.TransporterClassName, TransporterDefinition.GetOrAddDefinition },
            };
        }
        private void RefreshProject()
        {
            ProjectInfo current = owner.Coordinator != null ? owner.Coordinator.Project : null;
            // Handlers are moved from the old project to the new one so events from a project the
            // owner has left no longer reach this resolver, and the session index is rebuilt
            // against the new project.
            if (current != project)
            {
                if (project != null)
                {
                    project.RemoveRunStartedHandler(new EventHandler<RunStartedEventArgs2>(OnRunStarted));
                    project.RemoveModelAddedHandler(new Action<ModelSession>(OnSessionAdded));
                    project.RemoveModelRemovedHandler(new Action<ModelSession>(OnSessionRemoved));
                    project.RemoveModelRenamedHandler(new Action<ModelSession, string>(OnSessionRenamed));
                }
                project = current;
                if (project != null)
                {
                    project.AddRunStartedHandler(new EventHandler<RunStartedEventArgs2>(OnRunStarted));
                    project.AddModelAddedHandler(new Action<ModelSession>(OnSessionAdded));
                    project.AddModelRemovedHandler(new Action<ModelSession>(OnSessionRemoved));
                    project.AddModelRenamedHandler(new Action<ModelSession, string>(OnSessionRenamed));
                }
                sessionIndexValid = false;
            }
        }
        public ObjectDefinition Owner()
        {
            return owner;
        }
        private ServiceContainer ServiceContext => owner.Context;
        private ReferenceEntry FindInternalByName(string name)
        {
            if (!internalIndexValid)
            {
                RebuildInternalIndex();
            }
            if (internalIndex.TryGetValue(name, out var value))
            {
                return value;
            }
            return null;
        }
        private void RebuildInternalIndex()
        {
            internalIndex.Clear();
            var cursor = CollectionHelper.Wrap(internalReferences).GetEnumerator();
            try
            {
                while (cursor.MoveNext())
                {
                    ReferenceEntry entry = cursor.Current;
                    // Later entries overwrite earlier ones with the same name ignoring case, so
                    // lookups return the last such entry.
                    internalIndex[entry.GetName()] = entry;
                }
            }
            finally
            {
                cursor.Dispose();
            }
            internalIndexValid = true;
        }
        private ReferenceEntry FindExternalByName(string name)
        {
            if (!externalIndexValid)
            {
                RebuildExternalIndex();
            }
            if (externalIndex.TryGetValue(name, out var value))
            {
                return value;
            }
            return null;
        }
        private void RebuildExternalIndex()
        {
            externalIndex.Clear();
            var cursor = CollectionHelper.Wrap(externalReferences).GetEnumerator();
            try
            {
                while (cursor.MoveNext())
                {
                    ReferenceEntry entry = cursor.Current;
                    externalIndex[entry.GetName()] = entry;
                }
            }
            finally
            {
                cursor.Dispose();
            }
            externalIndexValid = true;
        }
        /// <summary>
        /// Returns the internal references of the owner definition.
        /// </summary>
        public IEnumerable<ReferenceEntry> InternalReferences()
        {
            return internalReferences;
        }
        /// <summary>
        /// Returns the references associated with nodes.
        /// </summary>
        public IEnumerable<ReferenceEntry> ExternalReferences()
        {
            return externalReferences;
        }
        /// <summary>
        /// Returns the internal and the node associated references.
        /// </summary>
        public IEnumerable<ReferenceEntry> AllReferences()
        {
            return internalReferences.Concat(externalReferences);
        }
        /// <summary>
        /// Returns all references together with the built-in definitions.
        /// </summary>
        public IEnumerable<ReferenceEntry> AllReferencesWithSources()
        {
            return AllReferences().Concat(EnumerateStandardDefinitions().Select((ObjectDefinition f) => new ReferenceEntry(f, f.Name)));
        }
        /// <summary>
        /// Determines if the provided definition appears as a direct reference
        /// in the containing model.
        /// </summary>
        /// <param name="item">Definition that may or may not be directly referenced in the model.</param>
        /// <returns>True if the item is directly referenced in the model, false otherwise.</returns>
        public bool HasReferenceTo(ObjectDefinition item)
        {
            return ModelReferences().Any((ReferenceEntry r) => r.Definition() == item);
        }
        /// <summary>
        /// Returns entries for the definitions of the model's sessions, including the owner.
        /// </summary>
        public IEnumerable<ReferenceEntry> ModelReferences()
        {
            List<ModelSession> list = ModelSessions();
            if (list != null)
            {
                IEnumerable<ObjectDefinition> enumerable = list.Select((ModelSession session) => session.GetObjectDefinition());
                if (!enumerable.Contains(owner))
                {
                    return enumerable.Concat(Enumerable.Repeat(owner, 1)).Select((ObjectDefinition definition) => new ReferenceEntry(definition, definition.Name));
                }
                return enumerable.Select((ObjectDefinition definition) => new ReferenceEntry(definition, definition.Name));
            }
            return Enumerable.Empty<ReferenceEntry>();
        }
        /// <summary>
        /// Returns the sessions of the project when the owner is the model's own definition.
        /// </summary>
        private List<ModelSession> ModelSessions()
        {
            // Sessions are only exposed when the owner is the model's own definition; for any
            // other definition there are no model references.
            if (owner.Coordinator != null && !owner.Coordinator.HasNoObjectDefinition() && owner.Coordinator.GetObjectDefinition() == owner && owner.Coordinator.Project != null)
            {
                return owner.Coordinator.Project.Sessions;
            }
            return null;
        }
        private ModelSession FindSession(string name)
        {
            RefreshProject();
            if (!sessionIndexValid)
            {
                RebuildSessionIndex();
            }
            if (sessionIndex.TryGetValue(name, out var value))
            {
                return value;
            }
            return null;
        }
        private void RebuildSessionIndex()
        {
            sessionIndex.Clear();
            if (ModelSessions() != null)
            {
                var cursor = CollectionHelper.Wrap(ModelSessions()).GetEnumerator();
                try
                {
                    while (cursor.MoveNext())
                    {
                        ModelSession session = cursor.Current;
                        sessionIndex[session.GetObjectDefinition().Name] = session;
                    }
                }
                finally
                {
                    cursor.Dispose();
                }
            }
            sessionIndexValid = true;
        }
        private void OnSessionRemoved(ModelSession session)
        {
            sessionIndexValid = false;
        }
        private void OnSessionRenamed(ModelSession session, string oldName)
        {
            // The owner is told about the rename before the index is cleared, with the old name
            // still available.
            owner?.NotifyModelRenamed(session.GetObjectDefinition(), oldName);
            sessionIndexValid = false;
        }
        private void OnSessionAdded(ModelSession session)
        {
            sessionIndexValid = false;
        }
        private void OnRunStarted(object sender, RunStartedEventArgs2 e)
        {
            sessionIndexValid = false;
        }
        /// <summary>
        /// Returns the matching definition already referenced, or adds the provided one.
        /// Can only be one instance of a given definition.
        /// </summary>
        /// <param name="def">Definition to add/update in this resolver.</param>
        public ObjectDefinition ResolveDefinition(ObjectDefinition def)
        {
            if (def == null)
            {
                return null;
            }
            ObjectDefinition resolved = null;
            ReferenceEntry match = null;
            foreach (ReferenceEntry item in internalReferences)
            {
                if (item.Definition().HasSameTypeId(def))
                {
                    match = item;
                    break;
                }
            }
            if (match != null)
            {
                resolved = match.Definition();
            }
            if (resolved == null)
            {
                ObjectDefinition standard = EnumerateStandardDefinitions().FirstOrDefault((ObjectDefinition f) => f.HasSameTypeId(def));
                if (standard != null)
                {
                    ObjectDefinition created = standard.CreateNewBaseClassDefinition();
                    // CreateNewBaseClassDefinition may return null; a plain ObjectDefinition base
                    // then gets a fresh unnamed definition in the same context, other types stay
                    // null.
                    if (created == null && standard.GetType() == typeof(ObjectDefinition))
                    {
                        created = new ObjectDefinition(null, standard.Context);
                    }
                    if (created != null)
                    {
                        AddInternalReference(created, null, record: false);
                    }
                    resolved = created;
                }
                else
                {
                    ObjectDefinition definition = null;
                    // The lookup by name is case sensitive, unlike the name index; a same-named
                    // older reference is detached after the new one is added.
                    ReferenceEntry sameName = internalReferences.Find((ReferenceEntry r) => r.GetName() == def.Name);
                    if (sameName != null)
                    {
                        definition = sameName.Definition();
                    }
                    // The restore action runs inside AddInternalReference after the new entry
                    // exists, so the replaced definition is detached only once the replacement is
                    // registered.
                    Action action = CreateRestoreAction(definition);
                    AddInternalReference(def, action, record: false);
                    resolved = def;
                }
            }
            return resolved;
        }
        /// <summary>
        /// Adds or renames the reference associated with a node and records the name
        /// of the definition that refers to it.
        /// </summary>
        public void AddExternalReference(NodeObject comp, ObjectDefinition referencedBy, string alias = null)
        {
            ObjectDefinition existing = null;
            ReferenceEntry entry = null;
            entry = externalReferences.Find((ReferenceEntry r) => r.Definition().HasSameDefinition(comp));
            if (entry != null)
            {
                existing = entry.Definition();
            }
            if (existing == null)
            {
                entry = new ReferenceEntry(comp, comp.Name);
                externalReferences.Add(entry);
                externalIndexValid = false;
            }
            if (referencedBy != null)
            {
                // Referencing names are created lazily, so ReferencingNames() is null on entries
                // that no definition has referred to yet.
                if (entry.ReferencingNames() == null)
                {
                    entry.SetReferencingNames(new HashSet<string>());
                }
                entry.ReferencingNames().Add(referencedBy.Name);
            }
            if (alias != null)
            {
                entry.SetName(alias);
                externalIndexValid = false;
            }
            // A node now tracked as external is dropped from the internal list, unless that
            // internal entry is the owner's own definition.
            entry = internalReferences.Find((ReferenceEntry r) => r.Definition().HasSameDefinition(comp));
            if (entry != null && !entry.Definition().HasSameDefinition(owner))
            {
                internalReferences.Remove(entry);
                internalIndexValid = false;
            }
        }
        private Action CreateRestoreAction(ObjectDefinition definition)
        {
            Action action = null;
            if (definition != null && !definition.HasSameDefinition(owner))
            {
                action = delegate
                {
                    isRestoring = true;
                    DetachDefinition(definition);
                    isRestoring = false;
                };
            }
            return action;
        }
        /// <summary>
        /// Adds the definition as an internal reference unless it is already present.
        /// Pass record as false to skip notifying the owner about the new reference.
        /// </summary>
        private void AddInternalReference(ObjectDefinition item, Action cancel, bool record = true)
        {
            // Duplicates are detected by instance, so a distinct object with the same identifier
            // is still added.
            if (internalReferences.Any((ReferenceEntry r) => r.Definition() == item))
            {
                return;
            }
            internalReferences.Add(new ReferenceEntry(item, item.Name));
            internalIndexValid = false;
            item.NameChanged += new EventHandler<ObjectDefinition.NameChangedArgs>(OnDefinitionNameChanged);
            item.ModelDestroyed += new EventHandler(OnDefinitionChanged);
            if (cancel != null)
            {
                cancel();
            }
            // The non-short-circuit & evaluates both sides, which is harmless here since both are
            // plain reads.
            if (owner != null & record)
            {
                owner.ScheduleModelAdd(item);
            }
        }
        private void DetachDefinition(ObjectDefinition other)
        {
            other.NameChanged -= new EventHandler<ObjectDefinition.NameChangedArgs>(OnDefinitionNameChanged);
            other.ModelDestroyed -= new EventHandler(OnDefinitionChanged);
            foreach (ReferenceEntry item in internalReferences.Where((ReferenceEntry r) => r.Definition() == other).ToArray())
            {
                internalReferences.Remove(item);
            }
            internalIndexValid = false;
            if (owner != null)
            {
                owner.ScheduleModelRemoval(other, other.Name);
            }
        }
        private void OnDefinitionNameChanged(object sender, ObjectDefinition.NameChangedArgs args)
        {
            ReferenceEntry entry = internalReferences.Find((ReferenceEntry r) => r.Definition() == args.Definition);
            if (entry != null)
            {
                entry.SetName(args.Definition.Name);
                internalIndexValid = false;
            }
            if (owner != null)
            {
                owner.NotifyModelRenamed(args.Definition, args.OldName);
            }
        }
        private void OnDefinitionChanged(object sender, EventArgs e)
        {
            if (sender is ObjectDefinition definition)
            {
                ReleaseDefinition(definition);
            }
        }
        /// <summary>
        /// The definition is detached only when no node element of the owner still refers to it
        /// and the owner does not hold it as a sub-model.
        /// </summary>
        public void ReleaseDefinition(ObjectDefinition definition)
        {
            if (owner.Nodes.Any((ExternalNodeElement r) => r.NodeReference == definition) || owner.ContainsSubModel(definition))
            {
                return;
            }
            DetachDefinition(definition);
        }
        /// <summary>
        /// Returns the built-in type definition for the provided name.
        /// </summary>
        /// <param name="name">Name of the type definition.</param>
        /// <param name="p">Context used to create the built-in definition.</param>
        /// <returns>Definition matching name, null if no match found.</returns>
        public static ObjectDefinition CreateDefinition(string name, ServiceContainer p)
        {
            Func<ServiceContainer, ObjectDefinition> value = null;
            DefinitionFactories.TryGetValue(name, out value);
            if (value != null)
            {
                return value(p);
            }
            return null;
        }
        /// <summary>
        /// Returns every built-in type definition for the given context.
        /// </summary>
        /// <param name="p">Context used to create the built-in definitions.</param>
        public static List<ObjectDefinition> CreateAllDefinitions(ServiceContainer p)
        {
            List<ObjectDefinition> list = new List<ObjectDefinition>();
            foreach (KeyValuePair<string, Func<ServiceContainer, ObjectDefinition>> item in DefinitionFactories)
            {
                list.Add(item.Value?.Invoke(p));
            }
            return list;
        }
        /// <summary>
        /// Returns the name under which the definition is referenced.
        /// </summary>
        /// <param name="item">Definition to find its reference name.</param>
        /// <returns>Name of reference associated with this definition, or the definition's own name if none found.</returns>
        public string GetReferenceNameForDefinition(ObjectDefinition item)
        {
            if (item.IsRoot())
            {
                return item.ExpressionIdentifier;
            }
            ReferenceEntry internalEntry = internalReferences.Find((ReferenceEntry r) => r.Definition().GetModelId() == item.GetModelId());
            if (internalEntry != null)
            {
                return internalEntry.GetName();
            }
            ReferenceEntry externalEntry = externalReferences.Find((ReferenceEntry r) => r.Definition().HasSameDefinition(item));
            if (externalEntry != null)
            {
                return externalEntry.GetName();
            }
            return item.Name;
        }
        /// <summary>
        /// Returns a definition by name.
        /// Returns null if no definition found.
        /// </summary>
        /// <param name="name">Name of definition to find.</param>
        /// <returns> Type definition (can be null). </returns>
        public ObjectDefinition GetDefinitionByName(string name)
        {
            // Built-in names are checked first, so a reference or session named like a built-in
            // type is never found by name.
            ObjectDefinition builtIn = CreateDefinition(name, ServiceContext);
            if (builtIn != null)
            {
                return builtIn;
            }
            if (owner != null && StringExtensions.IsSameIgnoreCaseAlt(owner.Name, name))
            {
                return owner;
            }
            ObjectDefinition sessionDefinition = null;
            ReferenceEntry sessionEntry = null;
            ModelSession session = FindSession(name);
            if (session != null)
            {
                sessionEntry = new ReferenceEntry(session.GetObjectDefinition(), session.GetObjectDefinition().Name);
            }
            if (sessionEntry != null)
            {
                sessionDefinition = sessionEntry.Definition();
            }
            ObjectDefinition referenced = null;
            ReferenceEntry entry = FindInternalByName(name);
            if (entry != null)
            {
                referenced = entry.Definition();
            }
            if (referenced == null)
            {
                entry = FindExternalByName(name);
                if (entry != null)
                {
                    referenced = entry.Definition();
                }
            }
            // During a restore only the resolver's own entries are returned, so DetachDefinition
            // cannot trigger ResolveDefinition and re-add the definition being removed.
            if (isRestoring)
            {
                return referenced;
            }
            // A model session of the same name wins over a reference unless the reference is the
            // owner's own definition.
            if (sessionDefinition != null && (referenced == null || (referenced != null && !referenced.HasSameDefinition(owner))))
            {
                return ResolveDefinition(sessionDefinition);
            }
            if (owner.ParentFacility?.IsRoot() == false)
            {
                ObjectDefinition definitionByName = owner.ParentFacility?.GetQueryHelper()?.GetDefinitionByName(name);
                if (definitionByName != null)
                {
                    return ResolveDefinition(definitionByName);
                }
            }
            return referenced;
        }
        /// <summary>
        /// Determines if the definition provided is among the internal references.
        /// </summary>
        /// <param name="item">Definition to check for its existence in this resolver.</param>
        /// <returns>True if item is in the resolver, false otherwise.</returns>
        public bool HasInternalReferenceTo(ObjectDefinition item)
        {
            foreach (ReferenceEntry entry in internalReferences)
            {
                if (entry.Definition().HasSameTypeId(item))
                {
                    return true;
                }
            }
            return false;
        }
        internal void RemoveInternalReference(ObjectDefinition def)
        {
            sessionIndexValid = false;
            int num = internalReferences.FindIndex((ReferenceEntry r) => r.Definition().HasSameTypeId(def));
            if (num == -1 || !internalReferences[num].Definition().HasSameDefinition(owner))
            {
                if (num != -1)
                {
                    internalReferences.RemoveAt(num);
                    internalIndexValid = false;
                }
                if (owner != null)
                {
                    owner.ScheduleModelRemoval(def, def.Name);
                }
            }
        }
        private ObjectDefinition FindByGuid(Guid from_guid)
        {
            ReferenceEntry entry = internalReferences.FirstOrDefault((ReferenceEntry r) => r.Definition().GetModelId() == from_guid);
            if (entry != null)
            {
                return entry.Definition();
            }
            return null;
        }
        private ObjectDefinition FindMatching(ObjectDefinition definition)
        {
            return FindByGuid(definition.GetModelId());
        }
        /// <summary>
        /// Determines if the provided item is equal to an item already in the model.
        /// </summary>
        /// <param name="item">Item to compare against item in the model.</param>
        /// <param name="comparisonOptions">Options for how to compare definitions.</param>
        /// <returns></returns>
        public bool TryUpdateDefinition(ObjectDefinition item, ArchiveMode comparisonOptions = ArchiveMode.Mode0)
        {
            if (item == null)
            {
                return false;
            }
            ObjectDefinition existing = FindMatching(item);
            if (existing != null)
            {
                return existing.IsNewerVersion(item, comparisonOptions);
            }
            return false;
        }
        /// <summary>
        /// Returns the definition matching the given definition's GUID key and version, or null if not found.
        /// </summary>
        /// <param name="item">Reference definition to extract Guid from to find the matching one in the model.</param>
        /// <returns>Matching definition in the model from the given definition.</returns>
        public ObjectDefinition FindDefinitionFor(ObjectDefinition item)
        {
            return FindVersionedDefinition(item.GetModelId(), item.GetNestingDepth(), ArchiveMode.Mode0);
        }
        /// <summary>
        /// Returns a reference definition from the model (by key),
        /// if versions match.
        /// </summary>
        /// <param name="from_guid">Guid key for the definition to find.</param>
        /// <param name="from_version">Version the item must be.</param>
        /// <param name="comparisonOptions">Options for how to compare definitions.</param>
        public ObjectDefinition FindVersionedDefinition(Guid from_guid, int from_version, ArchiveMode comparisonOptions = ArchiveMode.Mode0)
        {
            ObjectDefinition existing = FindByGuid(from_guid);
            if (existing != null && existing.IsNewerVersion(from_guid, from_version, comparisonOptions))
            {
                return existing;
            }
            return null;
        }
        /// <summary>
        /// Updates all references to the given reference definition.
        /// </summary>
        /// <param name="Item">Item to update (matched by GUID).</param>
        /// <param name="comparisonOptions">Options for how to compare definitions.</param>
        /// <exception cref="T:System.ArgumentException">Argument exception is thrown if 'Item' does not match the definition in the model.</exception>
        public void ReplaceDefinition(ObjectDefinition Item, ArchiveMode comparisonOptions = ArchiveMode.Mode0)
        {
            ObjectDefinition existing = FindMatching(Item);
            if (existing == null || existing == Item)
            {
                return;
            }
            if (!TryUpdateDefinition(Item, comparisonOptions))
            {
                throw new ArgumentException("The definition passed in cannot be updated to");
            }
            // The instance list is copied first because repointing instances to Item below may
            // change the collection that existing.GetInstances() returns.
            List<ObjectInstance> list = new List<ObjectInstance>(existing.GetInstances());
            ReferenceEntry entry = internalReferences.FirstOrDefault((ReferenceEntry r) => r.Definition().GetModelId() == Item.GetModelId());
            if (entry != null)
            {
                // The entry is renamed only when it carried no alias (name equal to the definition
                // name); a user alias survives the replacement.
                if (entry.GetName() == entry.Definition().Name && entry.Definition().Name != Item.Name)
                {
                    entry.SetName(Item.Name);
                    internalIndexValid = false;
                    entry.Definition().Name = Item.Name;
                }
                entry.SetDefinition(Item);
            }
            // Only instances owned by this model are repointed: facility nodes placed directly in
            // the owner, nodes whose referenced object lives in the owner, and other instances
            // whose parent is the owner.
            foreach (IExportContext2 item in from r in list
                                             where r is FacilityNode node && ((node.ReferencedObject == null && node.Parent == owner) || (node.ReferencedObject != null && node.Parent != owner && node.ReferencedObject.Parent == owner)) || (!(r is FacilityNode) && r.Parent == owner)
                                             select r)
            {
                if (item != existing.RootInstance)
                {
                    item.ChangeDefinition(Item);
                }
            }
            owner.ReplaceModelReference(existing, Item, true);
        }
        private HashSet<Tuple<ObjectDefinition, ObjectDefinition>> PendingUpdates()
        {
            return pendingUpdates;
        }
        private NestingCounter UpdateCounter()
        {
            return updateCounter;
        }
        /// <summary>
        /// Opens a scope in which reference updates are queued instead of applied.
        /// </summary>
        public NestingCounter.CounterScope DeferUpdates()
        {
            return UpdateCounter().CreateScope();
        }
        /// <summary>
        /// Indicates that the second definition replaces the first definition provided.
        /// </summary>
        internal void UpdateReference(ObjectDefinition references_from, ObjectDefinition references_to)
        {
            // While a DeferUpdates scope is open the pair is queued; the HashSet drops duplicate
            // from/to pairs, and ApplyPendingUpdates replays them when the counter closes.
            if (UpdateCounter().IsActive)
            {
                PendingUpdates().Add(Tuple.Create(references_from, references_to));
                return;
            }
            if (references_from is NodeObject)
            {
                ReferenceEntry entry = externalReferences.FirstOrDefault((ReferenceEntry r) => r.Definition().HasSameDefinition(references_from));
                if (entry != null)
                {
                    // When the old node definition holds instances of the owner, the new node is
                    // added as a fresh entry under the old alias; otherwise the entry is repointed and
                    // any other entry already pointing at the new node is removed so it appears once.
                    if (entry.Definition().ContainsModel(owner))
                    {
                        AddExternalReference(references_to as NodeObject, null, entry.GetName());
                    }
                    else
                    {
                        entry.SetDefinition(references_to);
                        externalReferences.RemoveAll((ReferenceEntry r) => r.Definition().HasSameDefinition(references_to) && r != entry);
                        externalIndexValid = false;
                    }
                    owner.ReplaceModelReference(references_from, references_to, false);
                }
            }
        }
        /// <summary>
        /// Runs as the NestingCounter callback; the set is cleared only after all replays, so
        /// UpdateReference must not be inside an active scope here or it would add to the set being
        /// enumerated.
        /// </summary>
        private void ApplyPendingUpdates()
        {
            foreach (Tuple<ObjectDefinition, ObjectDefinition> item in PendingUpdates())
            {
                UpdateReference(item.Item1, item.Item2);
            }
            PendingUpdates().Clear();
        }
        /// <summary>
        /// Enumerates the built-in types.
        /// </summary>
        internal IEnumerable<ObjectDefinition> EnumerateStandardDefinitions()
        {
            yield return ObjectDefinition.GetDefinition(ServiceContext);
            yield return NestedCollection.GetOrAddDefinition(ServiceContext);
            yield return EntityDefinition.GetOrAddDefinition(ServiceContext);
            yield return TransporterDefinition.GetOrAddDefinition(ServiceContext);
            yield return LinkElement.GetOrCreate(ServiceContext);
            yield return FixedObjectDefinition.GetOrCreate(ServiceContext);
            yield return NodeObject.GetOrCreate(ServiceContext);
        }
        /// <summary>
        /// Returns the name for a given guid, or null if none found.
        /// </summary>
        /// <param name="id">Guid's name to find.</param>
        /// <returns></returns>
        public string GetNameById(Guid id)
        {
            ReferenceEntry entry = internalReferences.Find((ReferenceEntry r) => r.Definition().GetModelId() == id);
            if (entry != null)
            {
                return entry.GetName();
            }
            return null;
        }
        /// <summary>
        /// Sets the specified alias for a given reference. Returns true if the alias
        /// was set, false if the alias is empty, the definition belongs to the model
        /// or the guid doesn't have a matching item.
        /// </summary>
        /// <param name="id">Definition ID to alias.</param>
        /// <param name="version">Version of the item to check (that matches the id).</param>
        /// <param name="alias">Alias to apply</param>
        /// <returns>True if the item is aliased, false otherwise.</returns>
        public bool RenameElement(Guid id, int version, string alias)
        {
            if (string.IsNullOrWhiteSpace(alias))
            {
                return false;
            }
            // Definitions of the model's own sessions cannot be aliased.
            if (ModelReferences().Any((ReferenceEntry r) => r.Definition().GetModelId() == id))
            {
                return false;
            }
            IEnumerable<ReferenceEntry> enumerable = internalReferences.Concat(externalReferences);
            bool result = false;
            ReferenceEntry[] array = (from r in enumerable
                                      where r.Definition().GetModelId() == id && r.Definition().GetNestingDepth() == version
                                      select r).ToArray();
            // Every internal and external entry with the matching id and version is renamed; for
            // each, other entries already using the alias are reported to the owner as clashes.
            foreach (ReferenceEntry reference in array)
            {
                string oldName = reference.GetName();
                reference.SetName(alias);
                result = true;
                internalIndexValid = false;
                externalIndexValid = false;
                if (owner != null)
                {
                    owner.NotifyModelRenamed(reference.Definition(), oldName);
                }
                foreach (ReferenceEntry other in enumerable.Where((ReferenceEntry r) => r != reference && StringExtensions.IsSameIgnoreCaseAlt(r.GetName(), alias)))
                {
                    if (owner != null)
                    {
                        owner.ScheduleModelAdd(other.Definition());
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the reference version for a ref by guid, or 0 if no reference
        /// matches the guid.
        /// </summary>
        /// <param name="id">Reference to test by id.</param>
        /// <returns>Reference version number.</returns>
        public int GetVersionById(Guid id)
        {
            ReferenceEntry entry = internalReferences.Find((ReferenceEntry r) => r.Definition().GetModelId() == id);
            if (entry != null)
            {
                return entry.Definition().GetNestingDepth();
            }
            return 0;
        }
        public void SetVersionById(Guid id, int version)
        {
            // Entries that are also model definitions are skipped so the model's own version is
            // never overwritten.
            ReferenceEntry entry = internalReferences.Find((ReferenceEntry r) => r.Definition().GetModelId() == id && !ModelReferences().Any((ReferenceEntry m) => m.Definition().HasSameDefinition(r.Definition())));
            if (entry != null)
            {
                entry.Definition().SetNestingDepth(version);
            }
        }
        /// <summary>
        /// Points internal references to the model's definitions where the model holds
        /// the same or a newer version.
        /// </summary>
        public void SynchronizeReferences()
        {
            foreach (ReferenceEntry item in ModelReferences())
            {
                ReferenceEntry[] array = Array.Empty<ReferenceEntry>();
                // Repeats the scan until a pass leaves the list unchanged, because owner.A can add
                // or replace internal references while the array is being walked.
                while (!internalReferences.SequenceEqual(array))
                {
                    array = internalReferences.ToArray();
                    foreach (ReferenceEntry entry in array)
                    {
                        // Only swaps when the model definition is at least as new as the
                        // referenced one and is a different instance, so an equal version still
                        // redirects to the model's copy.
                        if (item.Definition().HasSameTypeId(entry.Definition()) && item.Definition().GetNestingDepth() >= entry.Definition().GetNestingDepth() && item.Definition() != entry.Definition())
                        {
                            ObjectDefinition previous = entry.Definition();
                            entry.SetDefinition(item.Definition());
                            entry.SetName(item.GetName());
                            internalIndexValid = false;
                            owner.ReplaceModelReference(previous, entry.Definition(), true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns a warning when the instance's definition is shadowed by a model object
        /// of the same name, or null otherwise.
        /// </summary>
        /// <param name="item"></param>
        public string GetInstanceReference(IExportContext2 item)
        {
            ObjectDefinition definition = item.Definition as ObjectDefinition;
            ModelSession session = FindSession(definition.Name);
            if (session == null)
            {
                return null;
            }
            ObjectDefinition definitionByName = GetDefinitionByName(session.Name);
            if (session.GetObjectDefinition() != definitionByName && item.Definition == definitionByName)
            {
                return string.Format(ResourceStrings.WarningProjectSameNameObject, item.InstanceName, definition.Name);
            }
            return null;
        }
        public void WriteInternalReferences(XmlWriter writer, ItemsDocumentWriter profiler)
        {
            // Only entries whose name differs from their definition's name are saved; unrenamed
            // references are rebuilt from definitions on load. Type 0 marks internal, 1 external.
            IEnumerable<ReferenceEntry> renamedInternal = internalReferences.Where((ReferenceEntry entry) => entry.GetName() != entry.Definition().Name);
            IEnumerable<ReferenceEntry> renamedExternal = externalReferences.Where((ReferenceEntry entry) => entry.GetName() != entry.Definition().Name);
            IEnumerable<(ReferenceEntry Entry, int Type)> enumerable = renamedInternal.Select((ReferenceEntry entry) => (Entry: entry, Type: 0))
                .Concat(renamedExternal.Select((ReferenceEntry entry) => (Entry: entry, Type: 1)));
            if (enumerable.Any())
            {
                writer.WriteStartElement(InternalReferencesElement);
                foreach ((ReferenceEntry Entry, int Type) ite in enumerable)
                {
                    writer.WriteStartElement(InternalReferenceElement);
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "Id", profiler.RegisterDefinition(ite.Entry.Definition()));
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", ite.Entry.GetName());
                    if (ite.Type == 1)
                    {
                        XmlFormatter.WriteAttributeIfNotEmpty(writer, "Type", "AssociatedReference");
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
        public bool ReadInternalReferences(XmlReader reader, XmlReadContext loader)
        {
            return XmlFormatter.ReadSimpleElement(reader, InternalReferencesElement, null, delegate (XmlReader creader)
            {
                return XmlFormatter.ReadSimpleElement(creader, InternalReferenceElement, delegate (XmlReader areader)
                {
                    string result = null;
                    string result2 = null;
                    string result3 = null;
                    // Attributes are read from the outer reader, which sits on the same element as
                    // areader.
                    XmlFormatter.ReadBoolAttribute(reader, "Id", delegate (string v) { result = v; });
                    XmlFormatter.ReadBoolAttribute(reader, "Name", delegate (string v) { result2 = v; });
                    XmlFormatter.ReadBoolAttribute(reader, "Type", delegate (string v) { result3 = v; });
                    // Elements missing an id or name, or whose id cannot be resolved, are skipped
                    // without error.
                    if (!string.IsNullOrWhiteSpace(result) && !string.IsNullOrWhiteSpace(result2))
                    {
                        ObjectDefinition definition = loader.FindDefinition(result, loader, owner.Coordinator != null ? owner.Coordinator.Project : null, false, false);
                        if (definition != null)
                        {
                            if (result3 == "AssociatedReference")
                            {
                                externalReferences.Add(new ReferenceEntry(definition, result2));
                                externalIndexValid = false;
                            }
                            else
                            {
                                internalReferences.Add(new ReferenceEntry(definition, result2));
                                internalIndexValid = false;
                            }
                        }
                    }
                }, null);
            });
        }
        /// <summary>
        /// Represents the alias of a given reference for the project in memory.
        /// These are called 'internal references' in the XML document.
        /// </summary>
        public class ReferenceEntry
        {
            private string name;
            private ObjectDefinition definition;
            private HashSet<string> referencingNames;
            public ReferenceEntry(ObjectDefinition reference, string alias)
            {
                definition = reference;
                name = alias;
            }
            public string GetName()
            {
                return name;
            }
            public void SetName(string value)
            {
                name = value;
            }
            public ObjectDefinition Definition()
            {
                return definition;
            }
            public void SetDefinition(ObjectDefinition value)
            {
                definition = value;
            }
            public HashSet<string> ReferencingNames()
            {
                return referencingNames;
            }
            public void SetReferencingNames(HashSet<string> value)
            {
                referencingNames = value;
            }
        }
    }
}
