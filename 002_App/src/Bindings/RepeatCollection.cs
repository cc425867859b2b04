/*
 * Presents a RepeatGroup's rows to PropertyGrid2 as an editable collection. Reads and edits go
 * straight to repeatGroup.Rows, and the group's owner is told before and after each insert, remove
 * and swap. The grid events use custom add and remove accessors. These hook the underlying sources
 * only when a subscriber attaches and turn their changes into grid events. The sources are the
 * rows' ListChanged, the definition's and owner's PropertyChanged, and changes to the experiment
 * or object definition. The constructor caches the context chain owner, scenario, experiment and
 * session once, and any link in it may be null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
namespace Bindings
{
    internal class RepeatCollection : PropertyGrid2.IGridObjectCollection, IEnumerable<PropertyGrid2.IGridObject>, IEnumerable, PropertyGrid2.ISchemaNotifier
    {
        private readonly Tables.RepeatGroup repeatGroup;
        private readonly Storage.ObjectDefinition objectDefinition;
        private readonly Experimentation.ScenarioInstance scenario;
        private readonly Experimentation.Experiment2 experiment;
        private readonly App.Experiments.ModelSession session;
        private event EventHandler nameChanged;
        private event EventHandler deleted;
        private event EventHandler<PropertyGrid2.RowInsertedEventArgs> rowInserted;
        private event EventHandler<PropertyGrid2.RowRemovedEventArgs> rowRemoved;
        private event EventHandler schemaChanged;
        private event EventHandler rowsCleared;
        /// <summary>
        /// Every step uses ?. or as, so a group whose owner is not a ScenarioInstance leaves
        /// scenario, experiment and session null. Deleted then watches objectDefinition instead.
        /// </summary>
        public RepeatCollection(Tables.RepeatGroup group)
        {
            repeatGroup = group;
            objectDefinition = repeatGroup.Owner?.Parent;
            scenario = repeatGroup.Owner as Experimentation.ScenarioInstance;
            experiment = scenario?.definition as Experimentation.Experiment2;
            session = experiment?.GetModelSession();
        }
        public PropertyGrid2.IGridObject AddNew()
        {
            return repeatGroup.Rows.AddNew();
        }
        /// <summary>
        /// Only TableRow items are handled; anything else returns null and changes nothing. The
        /// owner sees the removal before it happens, with the caller's state. Then rowRemoved fires
        /// with the item, and the owner's after-notification result goes back to the caller.
        /// </summary>
        public object Remove(PropertyGrid2.IGridObject item, object state)
        {
            if (item is TableRow row)
            {
                var owner = repeatGroup.Owner;
                owner?.NotifyRemovingFromRepeatGroup(repeatGroup, row, state);
                repeatGroup.Rows.Remove(row);
                rowRemoved?.Invoke(this, new PropertyGrid2.RowRemovedEventArgs(item));
                return owner?.NotifyRemovedFromRepeatGroup(repeatGroup);
            }
            return null;
        }
        /// <summary>
        /// Unlike Remove, nothing is raised here directly; grid subscribers learn of the new row
        /// only through the rows' ListChanged handler behind RowInserted.
        /// </summary>
        public object Insert(int index, PropertyGrid2.IGridObject item, object state)
        {
            if (item is TableRow row)
            {
                var owner = repeatGroup.Owner;
                owner?.NotifyInsertingIntoRepeatGroup(repeatGroup, state);
                repeatGroup.Rows.Insert(index, row);
                return owner?.NotifyInsertedIntoRepeatGroup(repeatGroup);
            }
            return null;
        }
        /// <summary>
        /// Indices go to the owner and to SwapRows as given. RowsSwapped fires last, after the
        /// owner has seen both notifications.
        /// </summary>
        public void Swap(int first, int second)
        {
            var owner = repeatGroup.Owner;
            owner?.NotifySwappingInRepeatGroup(repeatGroup, first, second);
            repeatGroup.SwapRows(first, second);
            owner?.NotifySwappedInRepeatGroup(repeatGroup);
            RowsSwapped?.Invoke(this, new PropertyGrid2.RowsSwappedEventArgs(first, second));
        }
        public int Count
        {
            get
            {
                return repeatGroup.Rows.Count;
            }
        }
        /// <summary>
        /// Returns a format string with a literal {0} left for the caller. The doubled braces in
        /// the interpolated string produce that {0}. For example, a ModelStep owner named Pack in
        /// container Line1, with display name Bins, gives "Pack - Bins {0} (Line1)".
        /// </summary>
        public string CollectionNameFormat
        {
            get
            {
                string text = repeatGroup.GetDefinition().GetDisplayName(repeatGroup.GetDefinition().Group);
                if (string.IsNullOrEmpty(text))
                {
                    // An empty display name falls back to the definition's Name.
                    text = repeatGroup.GetDefinition().Name;
                }
                var to = repeatGroup.Owner as Tables.ModelStep;
                if (to != null)
                {
                    return $"{to.InstanceName} - {text} {{0}} ({to.Container.Name})";
                }
                // A group with no owner, or an unnamed one, gets the plain title.
                if (!string.IsNullOrWhiteSpace(repeatGroup.Owner?.InstanceName))
                {
                    return repeatGroup.Owner.InstanceName + " - " + text + " {0}";
                }
                return text + " {0}";
            }
        }
        /// <summary>
        /// Each add hooks the definition's PropertyChanged, and the owner's too if an owner exists
        /// at that moment. Only "Name" changes are forwarded, and remove unhooks the same pair.
        /// </summary>
        public event EventHandler CollectionNameChanged
        {
            add
            {
                repeatGroup.GetDefinition().PropertyChanged += OnDefinitionPropertyChanged;
                if (repeatGroup.Owner != null)
                {
                    repeatGroup.Owner.PropertyChanged += OnOwnerPropertyChanged;
                }
                nameChanged += value;
            }
            remove
            {
                repeatGroup.GetDefinition().PropertyChanged -= OnDefinitionPropertyChanged;
                if (repeatGroup.Owner != null)
                {
                    repeatGroup.Owner.PropertyChanged -= OnOwnerPropertyChanged;
                }
                nameChanged -= value;
            }
        }
        private void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                nameChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        private void OnDefinitionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                nameChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public PropertyGrid2.IGridObject this[int index]
        {
            get
            {
                return repeatGroup.Rows[index];
            }
        }
        /// <summary>
        /// Recomputes the error from the current rows and stores it on the group, so edits made in
        /// the grid are validated once they are finished.
        /// </summary>
        public void FinishEdits()
        {
            repeatGroup.SetError(repeatGroup.GetRowsError());
        }
        /// <summary>
        /// A group that is a reference can be neither added to nor removed from; CanRemove applies
        /// the same test.
        /// </summary>
        public bool CanAdd
        {
            get
            {
                return !repeatGroup.IsAReference();
            }
        }
        public bool CanRemove
        {
            get
            {
                return !repeatGroup.IsAReference();
            }
        }
        /// <summary>
        /// The grid keys this collection by the underlying group, not by this wrapper.
        /// </summary>
        public object KeyObject
        {
            get
            {
                return repeatGroup;
            }
        }
        /// <summary>
        /// Two modes, chosen by the cached context. A scenario inside an experiment is watched
        /// through the experiment's list and the session's experiment-removed handler. Otherwise
        /// arrivals and departures on the object definition are watched, with OnProcessAdded
        /// registered as a departed handler as well. Both modes also watch PropertyRemoved, and the
        /// cast throws if the definition is not a RepeatingPropertyDefinition.
        /// </summary>
        public event EventHandler Deleted
        {
            add
            {
                if (experiment != null)
                {
                    experiment.ListChanged += OnExperimentListChanged;
                    session?.AddExperimentRemovedHandler(OnSessionExperimentChanged);
                }
                else if (objectDefinition != null)
                {
                    objectDefinition.AddArrived(OnElementAdded);
                    objectDefinition.AddDeparted(OnElementRemoved);
                    objectDefinition.AddDeparted(OnProcessAdded);
                }
                ((ModelElements.RepeatingPropertyDefinition)repeatGroup.GetDefinition()).PropertyRemoved += OnPropertyRemoved;
                deleted += value;
            }
            remove
            {
                if (experiment != null)
                {
                    experiment.ListChanged -= OnExperimentListChanged;
                    session?.RemoveExperimentRemovedHandler(OnSessionExperimentChanged);
                }
                else if (objectDefinition != null)
                {
                    objectDefinition.RemoveArrived(OnElementAdded);
                    objectDefinition.RemoveDeparted(OnElementRemoved);
                    objectDefinition.RemoveDeparted(OnProcessAdded);
                }
                ((ModelElements.RepeatingPropertyDefinition)repeatGroup.GetDefinition()).PropertyRemoved -= OnPropertyRemoved;
                deleted -= value;
            }
        }
        /// <summary>
        /// Reacts only when the removed experiment is the one this collection belongs to.
        /// </summary>
        private void OnSessionExperimentChanged(Experimentation.Experiment2 changed)
        {
            if (changed == experiment)
            {
                deleted?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Any deletion in the experiment's list triggers a check. Deleted fires only if this
        /// scenario is no longer among its instances.
        /// </summary>
        private void OnExperimentListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemDeleted && !experiment.GetInstances().Contains(scenario))
            {
                deleted?.Invoke(this, EventArgs.Empty);
            }
        }
        private void OnElementRemoved(object sender, Storage.ObjectDefinition.ElementRemovedEventArgs e)
        {
            NotifyIfOwner(e.Item());
        }
        /// <summary>
        /// The element is cast with as, so a non-ObjectInstance becomes null before the owner
        /// comparison.
        /// </summary>
        private void OnElementAdded(object sender, Storage.ObjectDefinition.ElementAddedEventArgs e)
        {
            NotifyIfOwner(((Storage.ObjectDefinition.ElementInfoBase)e).Element() as ObjectInstance);
        }
        /// <summary>
        /// Fires if the element is the owner itself, and again if it is the container of the owning
        /// step. One event can therefore raise Deleted twice.
        /// </summary>
        private void OnProcessAdded(object sender, Storage.ObjectDefinition.ProcessAddedEventArgs e)
        {
            NotifyIfOwner(e.ModelElement());
            if (repeatGroup.Owner is Tables.ModelStep step && step.Container == e.ModelElement())
            {
                deleted?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// This is a reference comparison, so a null instance matches when the group has no owner.
        /// </summary>
        private void NotifyIfOwner(ObjectInstance instance)
        {
            if (instance == repeatGroup.Owner)
            {
                deleted?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Fires on any property removal from the definition, without checking which property went.
        /// </summary>
        private void OnPropertyRemoved(object sender, EventArgs e)
        {
            deleted?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler<PropertyGrid2.RowInsertedEventArgs> RowInserted
        {
            add
            {
                repeatGroup.Rows.ListChanged += OnRowsListChangedForInsert;
                rowInserted += value;
            }
            remove
            {
                repeatGroup.Rows.ListChanged -= OnRowsListChangedForInsert;
                rowInserted -= value;
            }
        }
        /// <summary>
        /// The new row is read from Rows at e.NewIndex, so the event carries both the row and its
        /// position.
        /// </summary>
        private void OnRowsListChangedForInsert(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                rowInserted?.Invoke(this, new PropertyGrid2.RowInsertedEventArgs(repeatGroup.Rows[e.NewIndex], e.NewIndex));
            }
        }
        public event EventHandler<PropertyGrid2.RowRemovedEventArgs> RowRemoved
        {
            add
            {
                repeatGroup.Rows.ListChanged += OnRowsListChangedForRemove;
                rowRemoved += value;
            }
            remove
            {
                repeatGroup.Rows.ListChanged -= OnRowsListChangedForRemove;
                rowRemoved -= value;
            }
        }
        /// <summary>
        /// Rows reported this way carry no row object, unlike the direct call in Remove.
        /// </summary>
        private void OnRowsListChangedForRemove(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                rowRemoved?.Invoke(this, new PropertyGrid2.RowRemovedEventArgs(null));
            }
        }
        /// <summary>
        /// Plain event, raised only from Swap.
        /// </summary>
        public event EventHandler<PropertyGrid2.RowsSwappedEventArgs> RowsSwapped;
        /// <summary>
        /// Watches the repeating definition's child definitions; both their list changes and their
        /// Changed event count as a schema change.
        /// </summary>
        public event EventHandler SchemaChanged
        {
            add
            {
                ((ModelElements.RepeatingPropertyDefinition)repeatGroup.GetDefinition()).Definitions.ListChanged += OnDefinitionsListChanged;
                ((ModelElements.RepeatingPropertyDefinition)repeatGroup.GetDefinition()).Definitions.Changed += OnDefinitionsSchemaChanged;
                schemaChanged += value;
            }
            remove
            {
                ((ModelElements.RepeatingPropertyDefinition)repeatGroup.GetDefinition()).Definitions.ListChanged -= OnDefinitionsListChanged;
                ((ModelElements.RepeatingPropertyDefinition)repeatGroup.GetDefinition()).Definitions.Changed -= OnDefinitionsSchemaChanged;
                schemaChanged -= value;
            }
        }
        /// <summary>
        /// Only item edits count here; additions and deletions in the list are not forwarded by
        /// this handler.
        /// </summary>
        private void OnDefinitionsListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                schemaChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        private void OnDefinitionsSchemaChanged(object sender, EventArgs e)
        {
            schemaChanged?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler RowsCleared
        {
            add
            {
                repeatGroup.Rows.ListChanged += OnRowsListChangedForClear;
                rowsCleared += value;
            }
            remove
            {
                repeatGroup.Rows.ListChanged -= OnRowsListChangedForClear;
                rowsCleared -= value;
            }
        }
        /// <summary>
        /// A Reset counts as a clear only when no rows remain; a Reset that leaves rows, such as a
        /// reload, is ignored.
        /// </summary>
        private void OnRowsListChangedForClear(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.Reset && repeatGroup.Rows.Count == 0)
            {
                rowsCleared?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Both enumerators wrap the same Rows list, so generic and non-generic enumeration yield
        /// the same rows in order as IGridObject.
        /// </summary>
        public IEnumerator<PropertyGrid2.IGridObject> GetEnumerator()
        {
            return new Expressions2.CastingEnumerator<TableRow, PropertyGrid2.IGridObject>(repeatGroup.Rows);
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Expressions2.CastingEnumerator<TableRow, PropertyGrid2.IGridObject>(repeatGroup.Rows);
        }
    }
}
