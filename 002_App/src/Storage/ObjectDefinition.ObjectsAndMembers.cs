/*
 * Carries edits of a model definition to its listeners, its instances and each model that depends
 * on it. The edits include moves, rotations, removals, connector and node changes, renames, and
 * inserting or removing named tables, matrices, schedules and log expressions. Most paths follow
 * one order. They store their arguments in a small helper object, call
 * ApplyChanges(ChangeFlags.All), raise the matching event, then pass the helper's Apply to
 * ForEachDependentModel so each dependent model replays the same change. Paths that insert or
 * remove named members also keep the name registry in step through RegisterName and RemoveName,
 * and some call UpdateAll with the helper's NotifyParentChange. The file also builds the
 * property-grid item list, copies every member collection from another definition, and compares
 * versions by model id and nesting depth.
 */
using App.Inventory;
using Bindings;
using Calendars;
using ComponentExtensions;
using Experimentation;
using Expressions2;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using Schedules;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using DorvetecTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tables;
using Textures;
using Xml;
using ElementDefinition = Hosting.ElementDefinition;
using ResourceInfoLogExpression = DataTable2.ResourceInfoLogExpression;

namespace Storage {
    internal partial class ObjectDefinition : ElementDefinition, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>,
    IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, IEnumerable,
    IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>,
    IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>,
    IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>,
    IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery {

        /// <summary>
        /// Checks whether this definition refers to the given definition before and after the
        /// parent-change pass, and re-registers defaults unless that pass made a new reference
        /// appear.
        /// </summary>
        public void ApplyChangeAndRefresh(ObjectDefinition definition) {
            // The notifier holds the definition so that its NotifyParentChange can be handed to
            // UpdateAll as a plain delegate.
            var notifier = new LibraryDefinitionNotifier2();
            notifier.Owner = definition;
            var hadReferenceBefore = GetQueryHelper().HasInternalReferenceTo(notifier.Owner);
            UpdateAll(new Action<IParentChangeListener>(notifier.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            var hasReferenceAfter = GetQueryHelper().HasInternalReferenceTo(notifier.Owner);
            // Truth table: before=true gives RegisterDefaults; before=false and after=false gives
            // RegisterDefaults; only before=false and after=true skips it.
            if (hadReferenceBefore || !hasReferenceAfter)
                RegisterDefaults();
        }
        /// <summary>
        /// The definition argument is not read; the refresh is the same whatever is passed.
        /// </summary>
        public void RefreshLayout(ObjectDefinition definition) {
            RefreshAndUpdate();
        }
        /// <summary>
        /// Defaults are re-registered only when this definition holds an internal reference to the
        /// given one; otherwise nothing happens.
        /// </summary>
        public void RefreshIfMatched(ObjectDefinition definition) {
            if (GetQueryHelper().HasInternalReferenceTo(definition))
                RegisterDefaults();
        }

        /// <summary>
        /// Swaps oldDefinition for newDefinition in this model. The steps run in this order: the
        /// explicit selection set, facility query helpers (only when updateFacilities is true),
        /// defaults, the parent-change pass, then the layout and configuration refresh.
        /// </summary>
        public void ReplaceModelReference(ObjectDefinition oldDefinition, ObjectDefinition newDefinition, bool updateFacilities) {
            var notifier = new LibraryDefinitionNotifierAlt();
            notifier.Owner = oldDefinition;
            // The old definition is replaced only if it was explicitly selected; an unselected old
            // definition leaves the set untouched.
            if (explicitlySelectedObjects.Contains(notifier.Owner)) {
                explicitlySelectedObjects.Remove(notifier.Owner);
                explicitlySelectedObjects.Add(newDefinition);
            }
            if (updateFacilities)
                foreach (var facility in EnumerateFacilities()) {
                    var resolver = facility.GetQueryHelper();
                    // A facility whose GetQueryHelper returns null is skipped through the
                    // null-conditional call.
                    resolver?.UpdateReference(notifier.Owner, newDefinition);
                }
            // Defaults are re-registered only when the two definitions differ by
            // HasSameDefinition; a same-definition swap keeps the current defaults.
            if (!notifier.Owner.HasSameDefinition(newDefinition)) {
                RegisterDefaults();
            }
            UpdateAll(new Action<IParentChangeListener>(notifier.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
            // Passing null to Refresh runs the configuration refresh with no specific item.
            GetConfiguration().Refresh(null);
        }

        /// <summary>
        /// Only the default (zero-valued) ValidObjectType is accepted here; every other value
        /// returns false. The method is virtual, so derived definitions can accept more.
        /// </summary>
        public virtual bool IsValidObjectType(ValidObjectType objectType) {
            switch (objectType) {
                case default(ValidObjectType):
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Fills the given list in two passes and returns the same list. The first pass adds one
        /// tree item per property category, under its parent group when it has one. The second pass
        /// adds one grid item per visible property, placed under its parent property or its source
        /// category.
        /// </summary>
        public override TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition) {
            foreach (var group in propertyGroup.GetCategories()) {
                TreeItem parent = null;
                // FindOrAdd looks up the parent group by name and adds it if absent, so a child
                // category gets a parent even when that group has not been listed yet.
                if (group.ParentGroup() != null)
                    parent = items.FindOrAdd(group.ParentGroup().Name);
                items.Add(TreeItem.Create(group.Name, group.DisplayName(), parent,
                    group.Description, group.InitiallyExpanded));
            }
            using (var enumerator = propertyGroup.GetDefinitionCursor()) {
                while (enumerator.MoveNext()) {
                    // A fresh matcher is made for each property because its MatchesPropertyName
                    // predicate is bound to that property when it is passed to items.Find below.
                    var matcher = new PropertyNameMatcher();
                    matcher.Property = enumerator.Current;
                    // Properties not visible in this property group get no grid item at all, which
                    // differs from the item's own Visible flag applied later.
                    if (!matcher.Property.IsVisibleIn(propertyGroup))
                        continue;
                    // LogResourceUsage is hidden while a project is loaded whose usage logs are
                    // off (the resource usage log's gate). It is shown when no project is loaded.
                    if (StringExtensions.IsSameIgnoreCaseAlt(matcher.Property.Name, "LogResourceUsage") && Coordinator.Project != null &&
                    !(Coordinator.Project.GetLicenseManager().AllowsUsageLogs() || Coordinator.Project.IsSavedUnderPaidLicense()))
                        continue;
                    // The grid item is built from the property's settings relative to the owning
                    // group.
                    var item = matcher.Property.GetGridItemProperties(propertyGroup);
                    item.SetVisible(matcher.Property.Visible);
                    if (matcher.Property.ParentProperty != null) {
                        // A nested property is placed under the item that the matcher's predicate
                        // finds for it.
                        item.SetParent(items.Find(new Predicate<TreeItem>(matcher.MatchesPropertyName)));
                    }
                    else {
                        // A top-level property goes under the category named by its source key,
                        // which is created if the first pass did not add it.
                        item.SetParent(items.FindOrAdd(item.SourceKey()));
                        // The item is marked new exactly when a parent was set for it.
                        item.SetNew(item.Parent() != null);
                    }
                    item.SetLocked(matcher.Property.IsLocked());
                    items.Add(item);
                }
            }
            // The caller's list is changed in place and handed back, so callers may chain on the
            // return value.
            return items;
        }

        /// <summary>
        /// Only a root-level definition (no parent facility, or a parent that is the root) stores
        /// this flag in isRunning. A nested definition reads its parent's value, and writes to it
        /// are ignored.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public bool ResourceLogic {
            get {
                // Root case: the stored flag is returned directly.
                if (ParentFacility == null || ParentFacility.IsRoot())
                    return isRunning;
                return ParentFacility != null && ParentFacility.ResourceLogic;
            }
            set {
                // Writes on a nested definition return here before anything changes, so neither
                // columns nor events are touched.
                if (ParentFacility != null && !ParentFacility.IsRoot())
                    return;
                // The change is measured before assignment so that events fire only on a real
                // flip; setting true twice raises them once.
                var changed = isRunning != value;
                isRunning = value;
                // Column visibility is applied on every accepted write, even when the value did
                // not change, so it is re-synced each time.
                if (isRunning) {
                    SetResourceColumnsVisible();
                }
                else {
                    SetResourceColumnsHidden();
                }
                if (changed) {
                    // Listeners are told about element changes before the full change flags are
                    // applied.
                    RaiseElementsChanged();
                    ApplyChanges(ChangeFlags.All);
                }
            }
        }

        /// <summary>
        /// The change is recorded with ChangeFlags.None before the base class handles the new
        /// description.
        /// </summary>
        protected override void OnDescriptionChanged() {
            ApplyChangesInternal(ChangeFlags.None, false);
            base.OnDescriptionChanged();
        }

        /// <summary>
        /// A new license manager is created from Context on each call; nothing is cached.
        /// </summary>
        private LicenseManager ResolveDefaultAuthor() { return LicenseManager.Create(Context); }

        /// <summary>
        /// A null or empty stored author falls back to the user name from the license manager, so
        /// assigning an empty string restores that fallback.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public string Author { get { return string.IsNullOrEmpty(author) ? ResolveDefaultAuthor().GetUserName() : author; }
            // Each set records a change with ChangeFlags.None, even when the value is unchanged.
            set { author = value; ApplyChangesInternal(ChangeFlags.None, false); } }

        /// <summary>
        /// Version is stored in and read from the modelTime field; each set records a change the
        /// same way Author does.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public double Version { get { return modelTime; } set { modelTime = value; ApplyChangesInternal(ChangeFlags.None, false); } }

        /// <summary>
        /// Moves an object and the parts that travel with it. ModelChanged is raised first, then
        /// anchor names are set on the object's node instances and attached objects. After that the
        /// project is flagged modified, the nesting level is raised, and the move is applied and
        /// announced.
        /// </summary>
        public void MoveObjectWithScope(IExportContext2 obj, LocationData location, Direction3D direction, ToggleKind kind) {
            var anchorSetter = new AnchorNameSetter();
            // The helper carries the direction so its two anchor-setting methods can be passed as
            // delegates to ForEach.
            anchorSetter.Anchor = direction;
            RaiseModelChanged(obj, location, anchorSetter.Anchor);
            obj.NodeInstances.ForEach(new Action<FacilityNode>(anchorSetter.SetAnchorName));
            obj.AttachedObjects.ForEach(new Action<IExportContext2>(anchorSetter.SetElementAnchorName));
            if (Coordinator != null && Coordinator.Project != null)
                Coordinator.Project.RaiseModified();
            // The nesting level is raised before MoveObjectAndNotify runs, so the notification and
            // dependent models see the raised level.
            IncrementNestingLevel();
            MoveObjectAndNotify(obj, location, anchorSetter.Anchor, kind);
        }

        private void RaiseModelChanged(IExportContext2 obj, LocationData location, Direction3D direction) {
            // The event is raised only when at least one handler is attached.
            if (ModelChanged != null)
                ModelChanged(this, new IntelligentObjectArgs(obj, location, direction));
        }

        /// <summary>
        /// Applies a move and spreads it out. It marks changes, announces a placed fixed object,
        /// raises NodeChanged, informs collection arguments that track the moved element or its
        /// node, then replays the move in dependent models.
        /// </summary>
        private void MoveObjectAndNotify(IExportContext2 obj, LocationData location, Direction3D direction, ToggleKind kind) {
            var linker = new ElementLinker();
            linker.Element = obj;
            linker.Link = location;
            linker.Anchor = direction;
            linker.Kind = kind;
            // A zero direction skips ApplyChanges, yet the events and dependent updates below
            // still run.
            if (linker.Anchor != Direction3D.Zero)
                ApplyChanges(ChangeFlags.All);
            var fixedObject = linker.Element as FixedObjectInstance;
            // Only a FixedObjectInstance is reported as an added model item; other element kinds
            // skip this.
            if (fixedObject != null)
                NotifyModelItemAdded(fixedObject);
            if (NodeChanged != null)
                NodeChanged(this, new IntelligentObjectArgs(linker.Element, linker.Link, linker.Anchor));
            // When the element belongs to an owner property, each collection argument among that
            // row's instances is told the object moved; instances of other types are skipped by
            // the as-cast.
            if (linker.Element.GetOwnerProperty() != null) {
                foreach (var property in linker.Element.GetOwnerProperty().OwningRow.GetInstances())
                    (property as CollectionArgument)?.OnReferencedObjectMoved(linker.Element);
            }
            else if (linker.Element is FacilityNode node) {
                // A node is reported to its parent's collection arguments only when the parent has
                // an owner property and the move was not made with ToggleKind.On.
                if (node.ParentObject?.GetOwnerProperty() != null && linker.Kind != ToggleKind.On) {
                    foreach (var property in node.ParentObject.GetOwnerProperty().OwningRow.GetInstances())
                        (property as CollectionArgument)?.OnAssociatedNodeMoved(node);
                }
            }

            // Dependent models replay the move with the same element, location, direction and kind
            // held by the linker.
            ForEachDependentModel(new Action<ObjectDefinition>(linker.Apply));
        }

        /// <summary>
        /// obj is not consulted. Only the node's RotationChangesLocation flag decides whether it follows
        /// the rotation.
        /// </summary>
        public static bool ShouldRotateNode(IExportContext2 obj, FacilityNode node) {
            return node.GetRotationChangesLocation();
        }

        /// <summary>
        /// Rotates an object group by angle degrees about the vertical axis through the object's
        /// location. Attached objects are turned first, then qualifying nodes, and then the object
        /// itself is rotated and announced.
        /// </summary>
        public void RotateObjectGroup(IExportContext2 obj, double angle) {
            if (Coordinator != null && Coordinator.Project != null)
                Coordinator.Project.RaiseModified();
            // Degrees are converted to radians for the quaternion: 90 becomes PI/2, about 1.5708.
            // The axis is the negative Y unit vector.
            var rotation = new Quaternion(angle * Math.PI / 180.0, Vector3.NEGATIVE_UNIT_Y);
            foreach (var child in obj.AttachedObjects)
                RotateChildObject(obj, child, angle, rotation, ToggleKind.Off);
            // Children always turn, with ToggleKind.Off. Nodes turn only when the object is not
            // being placed (obj.IsBeingPlaced()) and the node has transfer-in constraints, and
            // they use ToggleKind.On.
            if (!obj.IsBeingPlaced()) {
                foreach (var node in obj.NodeInstances) {
                    // Whether a node turns rests only on ShouldRotateNode, which reads the node's
                    // RotationChangesLocation flag and ignores obj.
                    if (ShouldRotateNode(obj, node))
                        RotateChildObject(obj, node, angle, rotation, ToggleKind.On);
                }
            }
            // The nesting level is raised after the children have moved and before the object's
            // rotation is announced.
            IncrementNestingLevel();
            RotateObjectAndNotify(obj, angle);
        }

        /// <summary>
        /// Turns one child about the parent: the child's yaw grows by the angle, and its offset
        /// from the parent is rotated and added back to the parent's location. Yaw 30 with angle 90
        /// gives 120. A child at distance 1 from the parent stays at distance 1; only the direction
        /// of its offset turns.
        /// </summary>
        private void RotateChildObject(IExportContext2 obj, IExportContext2 child, double angle, Quaternion rotation, ToggleKind kind) {
            child.Yaw = child.Yaw + angle;
            // The offset is taken from obj.Location, so the pivot is the parent's location and not
            // the child's.
            var offset = child.Location - obj.Location;
            var vector = global::App.Geometry.PointFormatter.ToVector(obj.Location) + rotation * new Vector3(offset.X, offset.Y, offset.Z);
            // The rotated vector is turned back into a location, and the given kind is passed
            // through to MoveTo.
            child.MoveTo(global::App.Geometry.PointFormatter.ToLocation(vector), kind);
        }

        /// <summary>
        /// Announces a rotation. It marks changes for a non-zero angle, raises ValueChanged with
        /// the element and angle, tells owner-row collection arguments, then replays the rotation
        /// in dependent models.
        /// </summary>
        private void RotateObjectAndNotify(IExportContext2 obj, double angle) {
            var setter = new ElementValueSetter();
            setter.Element = obj;
            setter.Value = angle;
            // An angle of 0.0 skips ApplyChanges, but the event and the dependent updates still
            // run.
            if (setter.Value != 0.0)
                ApplyChanges(ChangeFlags.All);
            ValueChanged?.Invoke(this, new ExperimentAddedArgs(setter.Element, setter.Value));
            if (setter.Element.GetOwnerProperty() != null) {
                foreach (var property in setter.Element.GetOwnerProperty().OwningRow.GetInstances())
                    (property as CollectionArgument)?.OnReferencedObjectRotated(setter.Element);
            }

            ForEachDependentModel(new Action<ObjectDefinition>(setter.Apply));
        }

        /// <summary>
        /// The removal is announced to listeners first. While BusyGuard is active the method stops
        /// there, so the parent-change pass and dependent-model updates are skipped.
        /// </summary>
        public void RemoveObject(IExportContext2 obj) {
            var updater = new MemberElementUpdater();
            updater.Element = obj;
            NotifyObjectRemoved(updater.Element);
            if (BusyGuard.IsActive)
                return;
            UpdateAll(new Action<IParentChangeListener>(updater.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            ForEachDependentModel(new Action<ObjectDefinition>(updater.Apply));
        }

        private void NotifyObjectRemoved(IExportContext2 obj) {
            NodeAdded?.Invoke(this, new ExperimentChangedArgs(obj));
        }

        private void NotifyObjectAdded(IExportContext2 obj) {
            NodeRemoved?.Invoke(this, new ElementInfoBase(obj));
        }

        /// <summary>
        /// Adds a connector. The project is flagged modified, the connector itself is announced,
        /// then each network it belongs to is announced in turn; a null network list announces
        /// nothing more.
        /// </summary>
        public void AddResource(RouteLink link) {
            if (Coordinator != null && Coordinator.Project != null)
                Coordinator.Project.RaiseModified();
            NotifyResourceAdded(link);
            var list = link.GetNetworks(true);
            if (list != null) {
                foreach (var element in list)
                    NotifyConnectorAdded(element);
            }
        }

        /// <summary>
        /// Vehicle spacing is refreshed against this definition before the change flags are applied
        /// and ObjectAdded is raised.
        /// </summary>
        private void NotifyResourceAdded(RouteLink link) {
            var adder = new ConnectorAdder();
            adder.Connector = link;
            adder.Connector.RefreshVehicleSpacing(this);
            ApplyChanges(ChangeFlags.All);
            ObjectAdded?.Invoke(this, new ElementInfoBase(adder.Connector));
            ForEachDependentModel(new Action<ObjectDefinition>(adder.Apply));
        }

        /// <summary>
        /// Like NotifyResourceAdded, it refreshes spacing and applies changes, but it raises no
        /// event; only dependent models are updated.
        /// </summary>
        private void NotifyResourceRemoved(RouteLink link) {
            var remover = new ConnectorRemover();
            remover.Connector = link;
            remover.Connector.RefreshVehicleSpacing(this);
            ApplyChanges(ChangeFlags.All);
            ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
        }

        public void RemoveResource(RouteLink link) {
            // Removal is handled by NotifyResourceChanged, which raises ObjectRemoved.
            NotifyResourceChanged(link);
        }

        private void NotifyResourceChanged(RouteLink link) {
            var replacer = new ConnectorReplacer();
            replacer.Connector = link;
            ApplyChanges(ChangeFlags.All);
            ObjectRemoved?.Invoke(this, new ElementInfoBase(replacer.Connector));
            ForEachDependentModel(new Action<ObjectDefinition>(replacer.Apply));
        }

        /// <summary>
        /// The project is flagged modified, when one is loaded, before the node move is applied.
        /// </summary>
        public void MoveNode(ExternalNodeElement node, LocationData location) {
            if (Coordinator != null && Coordinator.Project != null)
                Coordinator.Project.RaiseModified();
            NotifyNodeMoved(node, location);
        }

        /// <summary>
        /// Applies a node move. Change flags and the LinkRemoved event come first, then each
        /// instance of this definition moves its copy of the node, and then dependent models replay
        /// the move.
        /// </summary>
        private void NotifyNodeMoved(ExternalNodeElement node, LocationData location) {
            var setter = new TransferPointSetter();
            setter.TransferPoint = node;
            setter.Link = location;
            ApplyChanges(ChangeFlags.All);
            LinkRemoved?.Invoke(this, new ResetArgs(setter.TransferPoint));
            // The foreach casts each instance to IExportContext2; an instance of another type
            // would throw InvalidCastException here.
            foreach (ObjectInstance instance in GetInstances())
                ((IExportContext2)instance).MoveNodeInstance(setter.TransferPoint, setter.Link);
            ForEachDependentModel(new Action<ObjectDefinition>(setter.Apply));
        }

        /// <summary>
        /// Change flags, the LinkAdded event and a layout refresh all happen before dependent
        /// models see the node.
        /// </summary>
        private void NotifyNodeAdded(ExternalNodeElement node) {
            var remover = new TransferPointRemover();
            remover.TransferPoint = node;
            ApplyChanges(ChangeFlags.All);
            LinkAdded?.Invoke(this, new ResetArgs(remover.TransferPoint));
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
        }

        /// <summary>
        /// The parent-change pass runs after LinkInserted is raised and before dependent models are
        /// updated.
        /// </summary>
        private void NotifyNodeRemoved(ExternalNodeElement node) {
            var updater = new TransferPointUpdater();
            updater.TransferPoint = node;
            ApplyChanges(ChangeFlags.All);
            LinkInserted?.Invoke(this, new ResetArgs(updater.TransferPoint));
            UpdateAll(new Action<IParentChangeListener>(updater.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            ForEachDependentModel(new Action<ObjectDefinition>(updater.Apply));
        }

        public void RemoveNode(ExternalNodeElement node) {
            // Node removal is applied through NotifyNodeDeleted, which raises LinkReplaced and
            // updates dependent models.
            NotifyNodeDeleted(node);
        }

        private void NotifyNodeDeleted(ExternalNodeElement node) {
            var replacer = new TransferPointReplacer();
            replacer.TransferPoint = node;
            ApplyChanges(ChangeFlags.All);
            LinkReplaced?.Invoke(this, new ResetArgs(replacer.TransferPoint));
            ForEachDependentModel(new Action<ObjectDefinition>(replacer.Apply));
        }

        private void AddObjectWithoutQuery(IExportContext2 obj) {
            // Passing null means the created-object event carries no queried data.
            NotifyObjectCreated(obj, null);
        }

        /// <summary>
        /// Announces a created object with optional data keyed by Guid, in the form QueryObjectData
        /// returns. This path calls no ApplyChanges.
        /// </summary>
        private void NotifyObjectCreated(IExportContext2 obj, Dictionary<Guid, List<object>> dictionary) {
            var setter = new ElementLinkSetter();
            setter.Element = obj;
            if (ElementAdded != null)
                ElementAdded(this, new ElementInsertedEventArgs(setter.Element, dictionary));
            ForEachDependentModel(new Action<ObjectDefinition>(setter.Apply));
        }

        /// <summary>
        /// After change flags, the ElementRemoved event and the dependent models, the element is
        /// also handed to deferredBinding when that object exists.
        /// </summary>
        private void NotifyObjectDeleted(IExportContext2 obj) {
            var disposer = new ElementDisposer();
            disposer.Element = obj;
            ApplyChanges(ChangeFlags.All);
            ElementRemoved?.Invoke(this, new ElementInfoBase(disposer.Element));
            ForEachDependentModel(new Action<ObjectDefinition>(disposer.Apply));
            deferredBinding?.AddItem(disposer.Element);
        }

        /// <summary>
        /// This path raises ElementMoved and updates dependent models without calling ApplyChanges.
        /// </summary>
        private void NotifyObjectUpdated(IExportContext2 obj) {
            var deleter = new ElementDeleter();
            deleter.Element = obj;
            if (ElementMoved != null)
                ElementMoved(this, new ElementInfoBase(deleter.Element));
            ForEachDependentModel(new Action<ObjectDefinition>(deleter.Apply));
        }

        private Dictionary<Guid, List<object>> QueryObjectData(IExportContext2 obj) {
            // ToggleState.Disabled is the state used when no other one is given.
            return QueryObjectDataWithFilter(obj, ToggleState.Disabled);
        }

        /// <summary>
        /// Asks ObjectsQueried handlers for stored data about the object. The result is non-null
        /// only if a handler stored at least one entry. An empty dictionary comes back as null, and
        /// with no handlers the result is null too.
        /// </summary>
        private Dictionary<Guid, List<object>> QueryObjectDataWithFilter(IExportContext2 obj, ToggleState state) {
            var setter = new ElementBindingSetter();
            setter.Element = obj;
            setter.Binding = state;
            ApplyChanges(ChangeFlags.All);
            Dictionary<Guid, List<object>> result = null;
            if (ObjectsQueried != null) {
                var args = new ElementAddedEventArgs(setter.Element, setter.Binding);
                ObjectsQueried(this, args);
                if (args.StoredData() != null && args.StoredData().Count > 0)
                    result = args.StoredData();
            }
            // Dependent models are updated even when no data was found, and they run after the
            // handlers.
            ForEachDependentModel(new Action<ObjectDefinition>(setter.Apply));
            return result;
        }

        /// <summary>
        /// The connected pair and the flag travel together in one helper, so dependent models
        /// replay the same connection.
        /// </summary>
        private void NotifyObjectConnection(IExportContext2 first, IExportContext2 second, bool flag) {
            var setter = new ElementPairSetter();
            setter.First = first;
            setter.Second = second;
            setter.Flag = flag;
            if (ObjectConnected != null) {
                var args = new IntelligentObjectAddedArgs(setter.First, setter.Second, setter.Flag);
                ObjectConnected(this, args);
            }
            ForEachDependentModel(new Action<ObjectDefinition>(setter.Apply));
        }

        /// <summary>
        /// The project is flagged modified, when one is loaded, before the rename is announced.
        /// </summary>
        public void RenameObject(IExportContext2 obj, string oldName) {
            if (Coordinator != null && Coordinator.Project != null)
                Coordinator.Project.RaiseModified();
            NotifyObjectRenamed(obj, oldName);
        }

        /// <summary>
        /// The event reports oldName next to the element's current InstanceName, so the new name
        /// must already be set on the element when this runs.
        /// </summary>
        private void NotifyObjectRenamed(IExportContext2 obj, string oldName) {
            var setter = new ElementNameSetter();
            setter.Element = obj;
            setter.OldName = oldName;
            ApplyChanges(ChangeFlags.All);
            objectRenamedHandlers?.Invoke(this, new ExperimentRemovedArgs(setter.Element, setter.OldName, setter.Element.InstanceName));
            ForEachDependentModel(new Action<ObjectDefinition>(setter.Apply));
        }

        public ModelElement FindElement(string elementName, Type elementType) {
            // Guid.Empty is passed as the guid, and the first match or the default value is
            // returned.
            return FindElementOfType(elementName, elementType, Guid.Empty);
        }

        public ModelElement FindElementOfType(string elementName, Type elementType, Guid elementGuid) {
            // FirstOrDefault stops at the first element the filtered sequence yields.
            return EnumerateElements(elementName, elementType, elementGuid).FirstOrDefault();
        }

        public IEnumerable<ModelElement> FindElementsByName(string elementName) {
            // Passes a null type and Guid.Empty, so only the name is given as a criterion.
            return EnumerateElements(elementName, null, Guid.Empty);
        }

        public IEnumerable<ModelElement> EnumerateElements(string elementName, Type elementType,
        Guid elementGuid) {
            // Nothing is searched here. The returned object holds the criteria and this definition
            // as owner, and does its filtering when it is enumerated; each enumeration walks it
            // again.
            return new FilteredElementEnumerable(-2) {
                Owner = this,
                ElementName = elementName,
                ElementType = elementType,
                ElementGuid = elementGuid
            };
        }

        public void RemoveFromParent() {
            // With no parent facility the call does nothing.
            ParentFacility?.Children.Remove(this);
        }

        public override ObjectInstance CreateInstance(string name) {
            // Each new instance gets the given name and private scope.
            return new IExportContext2(this, name, ElementScope.Private);
        }

        public override string GetGridObjectClassName() {
            return Name + " Object Definition";
        }

        /// <summary>
        /// Counts the nodes whose input logic type differs from the default value. Exactly one such
        /// node gives true; zero or two give false.
        /// </summary>
        public bool HasSingleActiveNode() {
            var count = 0;
            foreach (var node in Nodes) {
                if (node.GetInputLogicType() != default(NodeInputLogicType))
                    count++;
            }
            if (count == 1) return true;
            return false;
        }

        /// <summary>
        /// Fills this definition with the source's members. Each item from the source is passed to
        /// the matching Add, AddGroup, AddItem, AddEvent, InsertTransporter or AddNode of this
        /// definition, one collection after another. Nothing from this definition is cleared first,
        /// so items are added on top of what is already here.
        /// </summary>
        public virtual void CopyFrom(ObjectDefinition source) {
            var properties = GetRootPropertyGroup();
            var states = GetStates();
            var events = GetEvents();
            // Property definitions are added before the property categories are copied.
            using (var enumerator = source.GetRootPropertyGroup().GetDefinitionCursor()) {
                while (enumerator.MoveNext()) {
                    var property = enumerator.Current;
                    properties.Add(property);
                }
            }
            foreach (var group in source.GetRootPropertyGroup().GetCategories())
                properties.AddGroup(group);
            foreach (var state in source.GetStates())
                states.AddItem(state);
            foreach (var definition in source.GetEvents())
                events.AddEvent(definition);
            foreach (var element in source.Elements)
                AddElementSilently(element);
            foreach (var objectList in source.GetProcessHelper())
                GetProcessHelper().Add(objectList);
            foreach (var table in source.GetScheduleHelper())
                GetScheduleHelper().Add(table);
            foreach (var connection in source.GetCollectionHelper())
                GetCollectionHelper().Add(connection);
            foreach (var matrix in source.getRunSetup())
                getRunSetup().Add(matrix);
            foreach (var pattern in source.getExperimentSetup().GetDays())
                getExperimentSetup().GetDays().Add(pattern);
            foreach (var schedule in source.getExperimentSetup().GetSchedules())
                getExperimentSetup().GetSchedules().Add(schedule);
            foreach (var tableSchedule in source.getExperimentSetup().GetExceptions())
                getExperimentSetup().GetExceptions().Add(tableSchedule);
            foreach (var function in source.GetHierarchyHelper())
                GetHierarchyHelper().Add(function);
            foreach (var parameter in source.GetIndexHelper())
                GetIndexHelper().Add(parameter);
            foreach (var rateTable in source.GetBehaviorHelper())
                GetBehaviorHelper().Add(rateTable);
            foreach (var network in source.GetFacilityHelper())
                GetFacilityHelper().Add(network);
            foreach (var resourceLog in source.getAnimationSettings())
                getAnimationSettings().Add(resourceLog);
            foreach (var stateLog in source.getTagCollection())
                getTagCollection().Add(stateLog);
            foreach (var capacityLog in source.getDataCollection())
                getDataCollection().Add(capacityLog);
            foreach (var taskLog in source.getStateCollection())
                getStateCollection().Add(taskLog);
            foreach (var column in source.getStatisticsSettings())
                getStatisticsSettings().Add(column);
            foreach (var infoLog in source.getSourceCollection())
                getSourceCollection().Add(infoLog);
            foreach (var constraint in source.getExpressionStore())
                getExpressionStore().Add(constraint);
            foreach (var transporterLog in source.getResourceSettings())
                getResourceSettings().Add(transporterLog);
            foreach (var materialLog in source.getViewSettings())
                getViewSettings().Add(materialLog);
            foreach (var inventoryLog in source.getTaskSettings())
                getTaskSettings().Add(inventoryLog);
            foreach (var observation in source.GetResourceCollection())
                GetResourceCollection().Add(observation);
            foreach (var tally in source.GetNodeCollection())
                GetNodeCollection().Add(tally);
            foreach (var outputStatistic in source.GetLinkCollection())
                GetLinkCollection().Add(outputStatistic);
            foreach (var stateStatistic in source.GetRouteCollection())
                GetRouteCollection().Add(stateStatistic);
            foreach (var periodicTally in source.GetPathCollection())
                GetPathCollection().Add(periodicTally);
            // Processes are inserted by position, so source index 0 lands at index 0 and their
            // order is kept.
            for (var i = 0; i < source.Processes.Count; i++)
                InsertTransporter(source.Processes[i], i);
            foreach (var node in source.Nodes)
                AddNode(node);
            foreach (var lookupTable in source.getObjectCollection())
                getObjectCollection().Add(lookupTable);
            foreach (var token in source.GetTokenDefinitions())
                GetTokenDefinitions().Add(token);
            // A RouteLink element is also added to RouteLinks, so it is listed both as an element and
            // as a node.
            foreach (var element in source.elementsList()) {
                // Each element of the raw list is added here as well as any RouteLink role below,
                // apart from the earlier AddElementSilently pass over source.Elements.
                elementsList().Add(element);
                if (element is RouteLink link) {
                    RouteLinks.Add(link);
                }
            }
            foreach (var facilityNode in source.objectsList())
                objectsList().Add(facilityNode);
        }

        public bool IsNewerVersion(ObjectDefinition other, ArchiveMode mode = ArchiveMode.Mode0) {
            // Null and this same instance both give false; otherwise the other definition's model
            // id and nesting depth are compared by the overload below.
            return other != null && !ReferenceEquals(other, this) && IsNewerVersion(other.GetModelId(), other.GetNestingDepth(), mode);
        }

        /// <summary>
        /// A different model id gives false in every mode. With matching ids, Mode0 asks whether
        /// version is greater than this definition's nesting depth: with depth 3, version 4 gives
        /// true and version 3 gives false. Mode1 gives true, and any other mode gives false.
        /// </summary>
        public bool IsNewerVersion(Guid modelId, int version, ArchiveMode mode = ArchiveMode.Mode0) {
            if (modelId != GetModelId())
                return false;
            if (mode == ArchiveMode.Mode0) {
                return version > GetNestingDepth();
            }
            if (mode == ArchiveMode.Mode1)
                return true;
            return false;
        }

        public LookupTable AddObject() {
            // The new table is created by the object collection itself; this method only returns
            // it.
            return getObjectCollection().AddNew();
        }

        public void RemoveLookupTable(LookupTable table) {
            // A table owned by another definition is left alone; only tables whose owner is this
            // definition are removed.
            if (table.GetOwner() == this)
                getObjectCollection().Remove(table);
        }

        /// <summary>
        /// Handles a lookup table inserted at index. The name is registered first, then dependent
        /// models receive the insert, then layout is refreshed and changes applied.
        /// </summary>
        internal void InsertObjectAt(LookupTable table, int index) {
            var inserter = new LookupTableInserter();
            inserter.Index = index;
            inserter.Table = table;
            RegisterName(inserter.Table.Name, inserter.Table);
            ForEachDependentModel(new Action<ObjectDefinition>(inserter.Apply));
            RefreshAndUpdate();
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// Reverses an insert. The table's name is removed before the parent-change pass and the
        /// dependent updates, and change flags are applied last.
        /// </summary>
        internal void NotifyObjectRemovedFromModel(LookupTable table) {
            var remover = new LookupTableRemover();
            remover.Table = table;
            RemoveName(remover.Table.Name, remover.Table);
            UpdateAll(new Action<IParentChangeListener>(remover.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// Swaps the table at index. The old name is removed before the new one is registered, so a
        /// replacement under the same name ends up registered to the new table.
        /// </summary>
        internal void ReplaceObject(int index, LookupTable oldTable, LookupTable newTable) {
            var replacer = new LookupTableReplacer();
            replacer.OldTable = oldTable;
            replacer.Index = index;
            replacer.NewTable = newTable;
            RemoveName(replacer.OldTable.Name, replacer.OldTable);
            RegisterName(replacer.NewTable.Name, replacer.NewTable);
            UpdateAll(new Action<IParentChangeListener>(replacer.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(replacer.Apply));
        }

        public ChangeoverMatrix AddPlacement() {
            // The new changeover matrix is created by the run setup collection.
            return getRunSetup().AddNew();
        }

        public void RemoveChangeoverMatrix(ChangeoverMatrix matrix) {
            // Removes the matrix only when this definition owns it.
            if (matrix.GetOwner() == this)
                getRunSetup().Remove(matrix);
        }

        /// <summary>
        /// Like InsertObjectAt, but run-state listeners also hear about the matrix, and only when
        /// this definition owns it.
        /// </summary>
        internal void InsertPlacementAt(ChangeoverMatrix matrix, int index) {
            var inserter = new ChangeoverMatrixInserter();
            inserter.Index = index;
            inserter.Matrix = matrix;
            RegisterName(inserter.Matrix.Name, inserter.Matrix);
            ForEachDependentModel(new Action<ObjectDefinition>(inserter.Apply));
            if (inserter.Matrix.IsOwnedBy(this)) {
                RaiseRunStateChanged((IGridObject)inserter.Matrix);
            }
            RefreshAndUpdate();
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// Besides removing the name and running the parent-change pass, it raises the run-state
        /// update and clears the error entries the coordinator holds for the matrix.
        /// </summary>
        internal void NotifyPlacementRemoved(ChangeoverMatrix matrix) {
            var remover = new ChangeoverMatrixRemover();
            remover.Matrix = matrix;
            RemoveName(remover.Matrix.Name, remover.Matrix);
            RaiseRunStateUpdated((IGridObject)remover.Matrix);
            UpdateAll(new Action<IParentChangeListener>(remover.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
            // Coordinator is read without a null check here, so this path needs an attached
            // coordinator.
            Coordinator.ObjectErrors().RemoveObjectErrors((IGridObject)remover.Matrix);
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// Same sequence as ReplaceObject, applied to changeover matrices.
        /// </summary>
        internal void ReplacePlacement(int index, ChangeoverMatrix oldMatrix, ChangeoverMatrix newMatrix) {
            var replacer = new ChangeoverMatrixReplacer();
            replacer.OldMatrix = oldMatrix;
            replacer.Index = index;
            replacer.NewMatrix = newMatrix;
            RemoveName(replacer.OldMatrix.Name, replacer.OldMatrix);
            RegisterName(replacer.NewMatrix.Name, replacer.NewMatrix);
            UpdateAll(new Action<IParentChangeListener>(replacer.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(replacer.Apply));
        }

        /// <summary>
        /// Each Add method from here on returns a new item created by one member collection, and
        /// its paired Remove works on that same collection.
        /// </summary>
        public ResourceLogExpression AddTimeRecord() {
            return getAnimationSettings().AddNew();
        }

        public void RemoveResourceLogExpression(ResourceLogExpression expression) {
            // The expression is removed only when its definition is this one; expressions of other
            // definitions are ignored.
            if (expression.GetDefinition() == this)
                getAnimationSettings().Remove(expression);
        }

        public ResourceStateLogExpression AddRecordFilter() {
            return getTagCollection().AddNew();
        }

        public void RemoveResourceStateLogExpression(ResourceStateLogExpression expression) {
            if (expression.GetDefinition() == this)
                getTagCollection().Remove(expression);
        }

        public ResourceCapacityLogExpression AddRecordSet() {
            return getDataCollection().AddNew();
        }

        public void RemoveResourceCapacityLogExpression(ResourceCapacityLogExpression expression) {
            if (expression.GetDefinition() == this)
                getDataCollection().Remove(expression);
        }

        public TaskLogExpression AddSeries() {
            return getStateCollection().AddNew();
        }

        public void RemoveTaskLogExpression(TaskLogExpression expression) {
            if (expression.GetDefinition() == this)
                getStateCollection().Remove(expression);
        }

        /// <summary>
        /// The new expression column comes from the statistics settings collection.
        /// </summary>
        public IExpressionColumn AddSeriesPoint() {
            return getStatisticsSettings().AddNew();
        }

        public void RemoveExpressionColumn(IExpressionColumn expression) {
            if (expression.GetDefinition() == this)
                getStatisticsSettings().Remove(expression);
        }

        public ResourceInfoLogExpression AddQueue() {
            return getSourceCollection().AddNew();
        }

        public void RemoveResourceInfoLogExpression(ResourceInfoLogExpression expression) {
            if (expression.GetDefinition() == this)
                getSourceCollection().Remove(expression);
        }

        /// <summary>
        /// Constraint expressions live in the expression store.
        /// </summary>
        public ConstraintExpression AddSchedule() {
            return getExpressionStore().AddNew();
        }

        public void RemoveConstraintExpression(ConstraintExpression expression) {
            if (expression.GetDefinition() == this)
                getExpressionStore().Remove(expression);
        }

        public TransporterLogExpression AddStatistic() {
            return getResourceSettings().AddNew();
        }

        public void RemoveTransporterLogExpression(TransporterLogExpression expression) {
            if (expression.GetDefinition() == this)
                getResourceSettings().Remove(expression);
        }

        /// <summary>
        /// Material usage log expressions live in the view settings collection.
        /// </summary>
        public MaterialUsageLogExpression AddTable() {
            return getViewSettings().AddNew();
        }

        public void RemoveMaterialUsageLogExpression(MaterialUsageLogExpression expression) {
            if (expression.GetDefinition() == this)
                getViewSettings().Remove(expression);
        }

        public InventoryReviewLogExpression AddTableRow() {
            return getTaskSettings().AddNew();
        }

        public void RemoveInventoryReviewLogExpression(InventoryReviewLogExpression expression) {
            if (expression.GetDefinition() == this)
                getTaskSettings().Remove(expression);
        }

        /// <summary>
        /// State observation expressions live in the resource collection.
        /// </summary>
        public StateObservationExpression AddTrigger() {
            return GetResourceCollection().AddNew();
        }

        public void RemoveStateObservationExpression(StateObservationExpression expression) {
            if (expression.GetDefinition() == this)
                GetResourceCollection().Remove(expression);
        }

        public TallyLogExpression AddVariable() {
            return GetNodeCollection().AddNew();
        }

        public void RemoveTallyLogExpression(TallyLogExpression expression) {
            if (expression.GetDefinition() == this)
                GetNodeCollection().Remove(expression);
        }

        /// <summary>
        /// Periodic output statistic log expressions live in the link collection.
        /// </summary>
        public PeriodicOutputStatisticLogExpression AddWorkPlan() {
            return GetLinkCollection().AddNew();
        }

        public void RemovePeriodicOutputStatisticLogExpression(PeriodicOutputStatisticLogExpression expression) {
            if (expression.GetDefinition() == this)
                GetLinkCollection().Remove(expression);
        }

        public PeriodicStateStatisticLogExpression AddWorkTask() {
            return GetRouteCollection().AddNew();
        }

        public void RemovePeriodicStateStatisticLogExpression(PeriodicStateStatisticLogExpression expression) {
            if (expression.GetDefinition() == this)
                GetRouteCollection().Remove(expression);
        }

        /// <summary>
        /// Periodic tally log expressions live in the path collection.
        /// </summary>
        public PeriodicTallyLogExpression AddWorkSchedule() {
            return GetPathCollection().AddNew();
        }

        public void RemovePeriodicTallyLogExpression(PeriodicTallyLogExpression expression) {
            if (expression.GetDefinition() == this)
                GetPathCollection().Remove(expression);
        }

        /// <summary>
        /// Registers the schedule's name, updates dependent models and refreshes layout. Run-state
        /// listeners and the change flags are reached only when this definition owns the schedule.
        /// </summary>
        internal void InsertSeriesAt(WorkSchedule schedule, int index) {
            var inserter = new WorkScheduleInserter();
            inserter.Index = index;
            inserter.Schedule = schedule;
            RegisterName(inserter.Schedule.Name, inserter.Schedule);
            ForEachDependentModel(new Action<ObjectDefinition>(inserter.Apply));
            RefreshAndUpdate();
            if (inserter.Schedule.IsOwnedBy(this)) {
                RaiseRunStateChanged((IGridObject)inserter.Schedule);
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// The name is removed and dependents are updated in any case. Coordinator errors for the
        /// schedule are cleared, and changes are applied only for an owned schedule.
        /// </summary>
        internal void NotifySeriesRemoved(WorkSchedule schedule) {
            var remover = new WorkScheduleRemover();
            remover.Schedule = schedule;
            RemoveName(remover.Schedule.Name, remover.Schedule);
            UpdateAll(new Action<IParentChangeListener>(remover.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
            Coordinator.ObjectErrors().RemoveObjectErrors((IGridObject)remover.Schedule);
            if (remover.Schedule.IsOwnedBy(this)) {
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// Errors of the old schedule are cleared before the parent-change pass, so that pass does
        /// not see them.
        /// </summary>
        internal void ReplaceSeries(int index, WorkSchedule oldSchedule, WorkSchedule newSchedule) {
            var replacer = new WorkScheduleReplacer();
            replacer.OldSchedule = oldSchedule;
            replacer.Index = index;
            replacer.NewSchedule = newSchedule;
            RemoveName(replacer.OldSchedule.Name, replacer.OldSchedule);
            RegisterName(replacer.NewSchedule.Name, replacer.NewSchedule);
            Coordinator.ObjectErrors().RemoveObjectErrors((IGridObject)replacer.OldSchedule);
            UpdateAll(new Action<IParentChangeListener>(replacer.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(replacer.Apply));
        }

        /// <summary>
        /// Run-state listeners hear about an owned pattern and then each of its work periods, one
        /// call per period, before changes are applied.
        /// </summary>
        internal void InsertScheduleAt(DayPattern2 pattern, int index) {
            var inserter = new DayPatternInserter();
            inserter.Index = index;
            inserter.Pattern = pattern;
            RegisterName(inserter.Pattern.Name, inserter.Pattern);
            ForEachDependentModel(new Action<ObjectDefinition>(inserter.Apply));
            RefreshAndUpdate();
            if (inserter.Pattern.IsOwnedBy(this)) {
                RaiseRunStateChanged((IGridObject)inserter.Pattern);
                foreach (var period in inserter.Pattern.WorkPeriods)
                    RaiseRunStateChanged((IGridObject)period);
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// Error entries are cleared for the pattern and then for each of its work periods; a
        /// pattern with no periods clears only its own entries.
        /// </summary>
        internal void NotifyScheduleRemoved(DayPattern2 pattern) {
            var remover = new DayPatternRemover();
            remover.Pattern = pattern;
            RemoveName(remover.Pattern.Name, remover.Pattern);
            UpdateAll(new Action<IParentChangeListener>(remover.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            ForEachDependentModel(new Action<ObjectDefinition>(remover.Apply));
            Coordinator.ObjectErrors().RemoveObjectErrors((IGridObject)remover.Pattern);
            foreach (var period in remover.Pattern.WorkPeriods)
                Coordinator.ObjectErrors().RemoveObjectErrors((IGridObject)period);
            // Change flags are applied only when this definition owns the removed pattern.
            if (remover.Pattern.IsOwnedBy(this)) {
                ApplyChanges(ChangeFlags.All);
            }
        }
    }
}
