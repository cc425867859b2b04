using AllocationModel;
using Buffers;
using PropertyGrid;
using Dorvetec;
using Storage;
using Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xml;

namespace Bindings {
	/// <summary>
	/// Represents a collection of objects
	/// </summary>
	internal sealed class AllocationDependencyList : BindingList<AllocationDependency>, IBindingSource, IDisposable, ITypedList {

		/// <summary>
		/// Constructor
		/// </summary>
		public AllocationDependencyList(Storage.ObjectDefinition model)
		{
			_model = model;
			this.AllowEdit = true;
			this.AllowNew = true;
			this.AllowRemove = true;
			// Each handler subscribed here has a matching removal in Dispose; keep the two lists
			// in step.
			_model.AddArrived(new EventHandler<Storage.ObjectDefinition.ElementInfoBase>(OnBehaviorClassChanged));
			_model.AddArrived(new EventHandler<Storage.ObjectDefinition.ElementAddedEventArgs>(OnResourceRenamed));
			_model.AddArrived(new EventHandler<Storage.ObjectDefinition.ExperimentRemovedArgs>(OnResourceCreated));
			_model.AddDeparted(new EventHandler<Storage.ObjectDefinition.ElementInfoBase>(OnResourceRemoved));
			_model.AddCountChanged(new EventHandler<Storage.ObjectDefinition.SourceChangedArgs>(OnBehaviorClassMightImport));
			_model.AddAllocationChanged(new Action<Action<IParentChangeListener>>(OnPropertyProviderChanged));
		}

		/// <summary>
		/// Raises the ListChanged event and flags the model definition as changed.
		/// </summary>
		protected override void OnListChanged(ListChangedEventArgs e)
		{
			// Item-level changes and resets flag the model; descriptor changes do not.
			if (e.ListChangedType == ListChangedType.ItemAdded ||
				e.ListChangedType == ListChangedType.Reset ||
				e.ListChangedType == ListChangedType.ItemChanged ||
				e.ListChangedType == ListChangedType.ItemDeleted ||
				e.ListChangedType == ListChangedType.ItemMoved)
			{
				_model.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Entities | Storage.ObjectDefinition.ChangeFlags.NodeLists);
			}

			base.OnListChanged(e);
		}

		/// <summary>
		/// Called after a new item is added to the list by the grid
		/// </summary>
		protected override object AddNewCore()
        {
            // Each new item is bound to this list's model so it resolves names against it.
            AllocationDependency r = new AllocationDependency(_model);
            Add(r);
            return r;
        }

		/// <summary>
		/// Resolves references
		/// </summary>
		public void RefreshAll()
		{
			foreach (var r in this)
			{
				r.Refresh();
			}
		}

		/// <summary>
		/// Iterates over the provided list of candidate entities, removing or decrementing a matching dependency
		/// when one is found, or adding one (or increasing its count) when none is found
		/// </summary>
		/// <param name="followsEntity">The follows entity</param>
		/// <param name="candidateEntities">The list of candidate entities</param>
		/// <param name="resourceOrListName">The name of the resource or list</param>
		/// <param name="seizeLocation">The seize location</param>
		/// <param name="operationType">Determines in which direction the dependencies are matched and added</param>
		public void UpdateDependencies(string followsEntity, IEnumerable<string> candidateEntities, string resourceOrListName, string seizeLocation, FactoryMode operationType)
		{
			// An empty candidate set makes no changes and no reset.
			if (!candidateEntities.Any())
			{
				return;
			}

			// List change events are suppressed for the batch and restored at the end, with a
			// single reset of the bindings instead of one event per edit.
			using (ImmediateScope.Begin(this, false, RaiseListChangedEvents, (list, raise) => list.RaiseListChangedEvents = raise, list => list.ResetBindings()))
			{
				if (operationType == FactoryMode.Mode1)
				{
					// A copy is used so entries can be removed while the original sequence is
					// enumerated; Remove drops only the first equal name, so a duplicate candidate
					// is consumed once per successful match.
					var remain = new List<string>(candidateEntities);
					foreach (var entity in candidateEntities)
					{
						if (TryRemoveFirst(followsEntity, entity, resourceOrListName, seizeLocation))
						{
							remain.Remove(entity);
						}
					}

					foreach (var entity in remain)
					{
						AddOrIncreaseCount(entity, followsEntity, resourceOrListName, seizeLocation);
					}

					return;
				}

				if (operationType == FactoryMode.Mode0)
				{
					var remain = new List<string>(candidateEntities);
					foreach (var entity in candidateEntities)
					{
						// Mode0 swaps the roles: each candidate is matched as the follows entity
						// and the given follows entity as the candidate.
						if (TryRemoveFirst(entity, followsEntity, resourceOrListName, seizeLocation))
						{
							remain.Remove(entity);
						}
					}

					foreach (var entity in remain)
					{
						AddOrIncreaseCount(followsEntity,entity,resourceOrListName, seizeLocation);
					}
					return;
				}
			}
		}

		private bool TryRemoveFirst(string followsEntity, string candidateEntity, string resourceOrListName, string seizeLocation) {
			// Scanning from the end keeps indices valid after RemoveAt and acts on the last
			// matching entry.
			for (int i = Count - 1; i >= 0; i--) {
				var r = this[i];
				if (r.FollowsEntity == followsEntity && r.CandidateEntity == candidateEntity && r.ResourceOrListName == resourceOrListName && r.SeizeLocation == seizeLocation) {
					// A count above 1 is lowered by one instead of removing the rule; a rule with
					// count 1 is deleted.
					if (r.PriorUsageCount > 1)
					{
						r.PriorUsageCount--;
					}
					else
					{
						RemoveAt(i);
					}
					return true;
				}
			}
			return false;
		}

		private void AddOrIncreaseCount(string followsEntity, string candidateEntity, string resourceOrListName, string seizeLocation) {
			for (int i = Count - 1; i >= 0; i--)
			{
				var r = this[i];
				if (r.FollowsEntity == followsEntity && r.CandidateEntity == candidateEntity && r.ResourceOrListName == resourceOrListName && r.SeizeLocation == seizeLocation)
				{
					r.PriorUsageCount++;
					return;
				}
			}

			// AddNew goes through AddNewCore, so the item starts with count 1; setting the name
			// triggers resolution.
			var newReq = AddNew();
			newReq.FollowsEntity = followsEntity;
			newReq.ResourceOrListName = resourceOrListName;
			newReq.CandidateEntity = candidateEntity;
			newReq.SeizeLocation = seizeLocation;
		}

		/// <summary>
		/// Called when a behavior class changes
		/// </summary>
		private void OnBehaviorClassChanged(object sender, Storage.ObjectDefinition.ElementInfoBase e)
		{
			// Re-resolve unresolved resources.
			foreach (var r in this)
			{
				r.RefreshAfterRename();
			}
		}

		/// <summary>
		/// Called when a resource changes somewhere in the model
		/// </summary>
		private void OnResourceRenamed(object sender, Storage.ObjectDefinition.ElementAddedEventArgs e)
		{
			// Just forward the notification to each dependency.
			foreach (var req in this) {
				req.OnResourceChanged(e.Element());
			}
		}

		/// <summary>
		/// Called when a resource is renamed somewhere in the model
		/// </summary>
		private void OnResourceCreated(object sender, Storage.ObjectDefinition.ExperimentRemovedArgs e)
		{
			// Just forward the notification to each dependency.
			foreach (var r in this) {
				r.OnResourceRenamed(e.Element());
			}
		}

		/// <summary>
		/// Called when a resource or list in the model is added or removed
		/// </summary>
		private void OnResourceRemoved(object sender, Storage.ObjectDefinition.ElementInfoBase e)
		{
			// Just forward the notification to each dependency.
			foreach (var r in this)
			{
				r.OnResourceAdded(e.Element());
			}
		}

		/// <summary>
		/// Called when a source of the model changes
		/// </summary>
		private void OnBehaviorClassMightImport(object sender, Storage.ObjectDefinition.SourceChangedArgs e)
		{
			foreach (var r in this) {
				r.RefreshAfterRemoval();
			}
		}

		/// <summary>
		/// Called when the object property provider changes for any behavior
		/// </summary>
		private void OnPropertyProviderChanged(Action<IParentChangeListener> invoke) {
			foreach (var req in this) {
				invoke(req.Resolver);
				// The resolver is notified first, then every listener it exposes.
				IListenerSource source = req.Resolver;
				if (source != null) {
					foreach (IParentChangeListener r in source.Listeners) {
						invoke(r);
					}
				}
			}
		}

		/// <summary>
		/// Returns a collection of values for the specified data member name and filter.
		/// </summary>
		public System.Collections.IList GetValuesFor(string memberName, object value)
		{
			// Offers valid resources and object-compatible lists together, sorted by name, for the
			// grid's editor.
			if (PropertyResourceOrListName == memberName) {
				// Get names of all valid resources and object lists.
				return Enumerable.Concat(
					_model.EnumerateModelObjects().Where(r => r.GetIncludeInPlanResourceConstraintsProperty()?.HasTrueValue() == true).Select(r => r.InstanceName), 
					_model.GetProcessHelper().Where<ModelElements.ObjectList>(t => ListTypeExtensions.IsCompatibleWith(t.ListType, ListType.Object)).Select(t => t.InstanceName))
					.OrderBy(t => t)
					.ToList();
			}
			return null;
		}

		/// <summary>
		/// Disposes of this collection
		/// </summary>
		public void Dispose()
		{
			_model.RemoveArrived(new EventHandler<Storage.ObjectDefinition.ElementInfoBase>(OnBehaviorClassChanged));
			_model.RemoveArrived(new EventHandler<Storage.ObjectDefinition.ElementAddedEventArgs>(OnResourceRenamed));
			_model.RemoveArrived(new EventHandler<Storage.ObjectDefinition.ExperimentRemovedArgs>(OnResourceCreated));
			_model.RemoveDeparted(new EventHandler<Storage.ObjectDefinition.ElementInfoBase>(OnResourceRemoved));
			_model.RemoveCountChanged(new EventHandler<Storage.ObjectDefinition.SourceChangedArgs>(OnBehaviorClassMightImport));
			_model.RemoveAllocationChanged(new Action<Action<IParentChangeListener>>(OnPropertyProviderChanged));
		}

        #region ITypedList

		/// <summary>
		/// Descriptors are computed once per type and shared by all lists.
		/// </summary>
		private static PropertyDescriptorCollection _properties = TypeDescriptor.GetProperties(typeof(AllocationDependency));

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return _properties;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        #endregion
		#region Deserialization

		const string ResourceAllocationDependencyCollection = "ResourceAllocationDependencies";

		public void WriteXml(XmlWriter xw, ItemsDocumentWriter sd)
		{
			xw.WriteStartElement(ResourceAllocationDependencyCollection);
			// For each child node...
			foreach( var  r in this) {
				// Write its element.
				r.WriteXml(xw,sd);
			}

			xw.WriteEndElement();
		}

		public bool ReadXml(XmlReader xr, XmlReadContext le)
		{
			return XmlFormatter.ReadSimpleElement(xr, ResourceAllocationDependencyCollection, null, (r) =>
			{
				// Non-dependency children make FromXml return null and are reported as unread.
				var t = AllocationDependency.FromXml(r, le, _model);
				if (t != null) {
					Add(t);
					return true;
				}
				return false;
			});
		}

		#endregion

		#region Members
		
		private const string PropertyResourceOrListName = nameof(AllocationDependency.ResourceOrListName);

		readonly Storage.ObjectDefinition _model;

        #endregion

    }

}
