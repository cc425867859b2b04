using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Bindings;
using Localization;
using Properties2;
using Tables;

namespace Experimentation
{
    /// <summary>
    /// The experiment as a bindable list of its scenarios (the instances of this definition) for
    /// the scenario grid: list access, change notification, add-new with cancel, and the grid's
    /// columns in the order ComputeDisplayIndex describes.
    /// </summary>
    internal sealed partial class Experiment2
    {
        // Index of the scenario made by AddNew until the grid commits or cancels it; -1 when none.
        private int pendingNewIndex = -1;

        #region Change notification
        /// <summary>
        /// With no subscribers the event is simply skipped.
        /// </summary>
        private void RaiseListChanged(ListChangedEventArgs e)
        {
            listChangedHandler?.Invoke(this, e);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            propertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event ListChangedEventHandler ListChanged
        {
            add { listChangedHandler += value; }
            remove { listChangedHandler -= value; }
        }

        /// <summary>
        /// Implemented explicitly, so PropertyChanged is reached only through
        /// INotifyPropertyChanged.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { propertyChangedHandler += value; }
            remove { propertyChangedHandler -= value; }
        }
        #endregion

        #region Grid columns
        /// <summary>
        /// listAccessors is ignored, so every accessor gets the same columns. The order is fixed
        /// columns, visible properties, input tables, output importers, responses, then
        /// constraints.
        /// </summary>
        PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            var columns = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor descriptor in ColumnDescriptors)
            {
                columns.Add(descriptor);
            }
            foreach (PropertyDefinition property in GetRootPropertyGroup())
            {
                if (IsVisibleProperty(property))
                {
                    columns.Add(Visuals.ExperimentControlDescriptor.Create(property));
                }
            }
            foreach (BoundTable table in GetInputControls())
            {
                columns.Add(new TableBindingDescriptor(table, null));
            }
            foreach (ModelElements.GridDataImporter importer in GetOutputItems())
            {
                columns.Add(new ImporterConfigurationDescriptor(importer, null));
            }
            foreach (App.Experiments.ExperimentResponse response in inputs)
            {
                columns.Add(new ResponsePropertyDescriptor(response));
            }
            foreach (App.Experiments.ExperimentConstraint constraint in constraints)
            {
                columns.Add(new ConstraintPropertyDescriptor(constraint));
            }
            return new PropertyDescriptorCollection(columns.ToArray());
        }

        string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
        {
            return Name;
        }
        #endregion

        #region IBindingList
        object IBindingList.AddNew()
        {
            // The instance joins GetInstances() in its constructor.
            ObjectInstance scenario = CreateInstance(null);
            // Recorded so that CancelNew can undo this scenario, and only this one.
            pendingNewIndex = GetInstances().IndexOf(scenario);
            // Raised after the scenario is listed, so the grid finds it at that index.
            RaiseListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, pendingNewIndex));
            return scenario;
        }

        bool IBindingList.AllowEdit => true;

        bool IBindingList.AllowNew => true;

        bool IBindingList.AllowRemove => true;

        bool IBindingList.SupportsChangeNotification => true;

        bool IBindingList.SupportsSearching => false;

        bool IBindingList.SupportsSorting => false;

        bool IBindingList.IsSorted => false;

        PropertyDescriptor IBindingList.SortProperty => null;

        ListSortDirection IBindingList.SortDirection => ListSortDirection.Ascending;

        /// <summary>
        /// Scenarios keep their order and are not indexed; as with BindingList, asking for an
        /// index changes nothing.
        /// </summary>
        void IBindingList.AddIndex(PropertyDescriptor property)
        {
        }

        void IBindingList.RemoveIndex(PropertyDescriptor property)
        {
        }

        /// <summary>
        /// SupportsSorting and SupportsSearching are false, so the grid should not call these.
        /// </summary>
        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            throw new NotSupportedException("Scenarios cannot be sorted.");
        }

        void IBindingList.RemoveSort()
        {
            throw new NotSupportedException("Scenarios cannot be sorted.");
        }

        int IBindingList.Find(PropertyDescriptor property, object key)
        {
            throw new NotSupportedException("Scenarios cannot be searched.");
        }

        void ICancelAddNew.CancelNew(int itemIndex)
        {
            // A grid may call CancelNew for an index that is not the pending one; such a call
            // changes nothing. The index is cleared first, so a ListChanged handler that calls
            // CancelNew again does nothing.
            if (itemIndex >= 0 && itemIndex == pendingNewIndex)
            {
                pendingNewIndex = -1;
                RemoveScenarioAt(itemIndex);
            }
        }

        void ICancelAddNew.EndNew(int itemIndex)
        {
            // Committing only forgets the index; the scenario stays in the list.
            if (itemIndex == pendingNewIndex)
            {
                pendingNewIndex = -1;
            }
        }
        #endregion

        #region IList / ICollection
        int ICollection.Count => GetInstances().Count;

        bool ICollection.IsSynchronized => false;

        /// <summary>
        /// IsSynchronized is false, so callers must lock SyncRoot themselves.
        /// </summary>
        object ICollection.SyncRoot => rowsLock;

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)GetInstances()).CopyTo(array, index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetInstances().GetEnumerator();
        }

        bool IList.IsFixedSize => false;

        bool IList.IsReadOnly => false;

        object IList.this[int index]
        {
            get { return GetInstances()[index]; }
            // Replacing a scenario throws; use AddNew, Add or Insert instead.
            set { throw new NotSupportedException("Scenarios are added with AddNew, not replaced."); }
        }

        /// <summary>
        /// Only a scenario of this experiment can be added; one already listed keeps its place.
        /// </summary>
        int IList.Add(object value)
        {
            // Throws ArgumentException for null, for a non-scenario, or for a scenario of another
            // experiment.
            ScenarioInstance scenario = AsOwnScenario(value);
            int index = GetInstances().IndexOf(scenario);
            // A scenario already listed returns its index and raises no event.
            if (index < 0)
            {
                GetInstances().Add(scenario);
                index = GetInstances().Count - 1;
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
            }
            return index;
        }

        void IList.Insert(int index, object value)
        {
            ScenarioInstance scenario = AsOwnScenario(value);
            int oldIndex = GetInstances().IndexOf(scenario);
            // A scenario already listed is moved rather than added a second time.
            if (oldIndex >= 0)
            {
                GetInstances().RemoveAt(oldIndex);
                // Clamped because Count has dropped by one. Moving the first of 3 scenarios to
                // index 3 puts it last, at index 2.
                GetInstances().Insert(Math.Min(index, GetInstances().Count), scenario);
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.ItemMoved, index, oldIndex));
            }
            else
            {
                GetInstances().Insert(index, scenario);
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
            }
        }

        bool IList.Contains(object value)
        {
            // Values that are not instances give false here and -1 in IndexOf, rather than
            // throwing.
            return value is ObjectInstance instance && GetInstances().Contains(instance);
        }

        int IList.IndexOf(object value)
        {
            return value is ObjectInstance instance ? GetInstances().IndexOf(instance) : -1;
        }

        void IList.Remove(object value)
        {
            int index = ((IList)this).IndexOf(value);
            // A value not in the list is ignored.
            if (index >= 0)
            {
                RemoveScenarioAt(index);
            }
        }

        void IList.RemoveAt(int index)
        {
            RemoveScenarioAt(index);
        }

        void IList.Clear()
        {
            // Walks a copy, since destroying a scenario takes it off the list.
            foreach (ObjectInstance scenario in GetInstances().ToArray())
            {
                scenario.DestroyInstance();
                DestroyInstance(scenario);
            }
            // The pending scenario, if any, is gone too. One Reset replaces a delete event for
            // each scenario.
            pendingNewIndex = -1;
            RaiseListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Destroys the scenario (its property values and its errors) and takes it off the list.
        /// </summary>
        private void RemoveScenarioAt(int index)
        {
            ObjectInstance scenario = GetInstances()[index];
            scenario.DestroyInstance();
            DestroyInstance(scenario);
            // ItemDeleted reports the old index and is raised only after the scenario is gone.
            RaiseListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }

        private ScenarioInstance AsOwnScenario(object value)
        {
            if (!(value is ScenarioInstance scenario) || !scenario.IsOwnedBy(this))
            {
                throw new ArgumentException("Only a scenario of this experiment can be added to it.", "value");
            }
            return scenario;
        }
        #endregion

        #region IItemDescriptor
        object Dorvetec.IItemDescriptor.Item => this;

        /// <summary>
        /// Group, ObjectType and Category all show the same text.
        /// </summary>
        string Dorvetec.IItemDescriptor.Group => ResourceStrings.ExperimentName();

        int Dorvetec.IItemDescriptor.GroupImportance => 0;

        string Dorvetec.IItemDescriptor.DisplayName => Name;

        string Dorvetec.IItemDescriptor.ObjectType => ResourceStrings.ExperimentName();

        string Dorvetec.IItemDescriptor.Category => ResourceStrings.ExperimentName();

        int Dorvetec.IItemDescriptor.IconIndex => 0;

        int Dorvetec.IItemDescriptor.StateIconIndex => 0;

        System.Drawing.Image Dorvetec.IItemDescriptor.Icon => null;

        string Dorvetec.IItemDescriptor.Summary => Description;

        void Dorvetec.IItemDescriptor.Rename(string newName)
        {
            // Renaming also changes the list name that the grid reads.
            Name = newName;
        }
        #endregion
    }
}
