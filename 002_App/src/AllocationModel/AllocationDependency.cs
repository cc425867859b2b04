using Properties2;
using PropertyGrid;
using Dorvetec;
using Storage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using Textures;
using Xml;

namespace AllocationModel {

	/// <summary>
	/// Represents a resource allocation dependency
	/// </summary>
	internal class AllocationDependency : IDataErrorInfo, INotifyPropertyChanged {

		/// <summary>
		/// Constructor
		/// </summary>
		public AllocationDependency(ObjectDefinition model)
		{
			_model = model;
			_scopeChangedHandler = OnPropertyProviderChanged;
			_refreshHandler = OnPropertyProviderChanged;
			_resolver = new ListReferenceNotifier(_scopeChangedHandler, _refreshHandler);
		}

		#region Pub props

		/// <summary>
		/// Gets the object that holds properties and events for this resource allocation dependency
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public ListReferenceNotifier Resolver {
			get {
				return _resolver;
			}
		}

		/// <summary>
		/// Gets or sets the name of the resource
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		[System.ComponentModel.DisplayName("Resource/List Name")]
		[Dorvetec.Containers.SpecialEditor(FactoryCode.Code0)]
		public string ResourceOrListName {
			get {
				if (_resource != null) {
					// A resolved resource wins over the stored text, so after a rename the name
					// follows the resource; any index suffix such as "[2]" kept from resolution is
					// appended back.
					return _resource.InstanceName + _listPropExpress;
				}

				// Not an internal resource.  Try an external list.
				return _resolver.GetSelectionName() ?? _resourceOrListName;
			}
			set {
				_resourceOrListName = value;
				// Resolution runs before the change notification so listeners reading the name or
				// the validation error see the new state.
				ResolveResource();
				OnPropertyChanged(nameof(ResourceOrListName));
			}

		}


		/// <summary>
		/// Gets or sets the name of the entity to check the availability of resource
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public string CandidateEntity {
			get {
				return _candidateEntity;
			}
			set {
				_candidateEntity = value;
				OnPropertyChanged(nameof(CandidateEntity));
			}
		}

		/// <summary>
		/// Gets or sets the dependent entity. This entity's behavior is allowed to proceed after this entity has finished its allocation
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public string FollowsEntity {
			get {
				return _followsEntity;
			}
			set {
				_followsEntity = value;
				OnPropertyChanged(nameof(FollowsEntity));
			}
		}

		/// <summary>
		/// Gets or sets the location from which the candidate entity must have seized the resource for the payment to be relevant.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public string SeizeLocation {
			get {
				return _seizeLocation;
			}
			set
			{
				_seizeLocation = value;
				OnPropertyChanged("SeizeLocation");
			}
		}


		/// <summary>
		/// Gets or sets the number of instances of the follows entity that must have completed its follows payment before the candidate
		/// entity can complete its payment associated with this dependency
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public int PriorUsageCount {
			get {
				return _priorUsageCount;
			}
			set {
				// Values below 1 are ignored but the change is still raised, so a grid shows the
				// old value again; the count never drops below 1.
				if (value >= 1) {
					_priorUsageCount = value;
				}
				OnPropertyChanged(nameof(PriorUsageCount));
			}
		}

        #endregion

		/// <summary>
		/// Used when loading from an external file to force the resolution of the resource
		/// once all resources have been loaded.
		/// </summary>
		public void Refresh() {
			ResolveResource();
		}

		/// <summary>
		/// Re-resolves the resource if it currently cannot be found
		/// </summary>
		public void RefreshAfterRename() {
			// Only a dependency that currently reports an error is re-resolved; a resolved one is
			// left as it is.
			if (ValidationError != null && ResolveResource())
            {
				OnPropertyChanged(nameof(ResourceOrListName));
			}
		}

		/// <summary>
		/// Notifies this dependency that the specified resource has changed.
		/// </summary>
		/// <param name="r">The resource that changed</param>
		public void OnResourceChanged(IExportContext2 r) {
			if (_resource != null && object.ReferenceEquals(_resource, r)) {
				// ResolveResource returns false when nothing matched, so the name is re-announced
				// only in that case, letting the grid show the new error.
				if (!ResolveResource())
                {
					OnPropertyChanged(nameof(ResourceOrListName));
				}
			}
		}

		/// <summary>
		/// Notifies this behavior that an resource has been renamed
		/// </summary>
		/// <param name="r">The resource that was renamed</param>
		public void OnResourceRenamed(IExportContext2 r)
        {
			if (object.ReferenceEquals(_resource, r)) {
				// The current name is read through the getter, which follows the renamed resource,
				// and stored so the new name persists even if resolution later fails.
				_resourceOrListName = ResourceOrListName;
				OnPropertyChanged(nameof(ResourceOrListName));
			}
		}

		/// <summary>
		/// Notifies this dependency that the specified resource or list may have been added or removed.
		/// </summary>
		/// <param name="r">The resource or list concerned</param>
		public void OnResourceAdded(IExportContext2 r) {
			if (r == null) { return; }

			// Two cases: the bound resource has stopped passing its validity check, or an unbound
			// name now matches a newly valid resource.
			if (_resource != null && object.ReferenceEquals(_resource, r) && r.GetIncludeInPlanResourceConstraintsProperty()?.HasTrueValue() != true) {
				// The resolved resource is no longer valid.
				if (!ResolveResource()) {
					OnPropertyChanged(nameof(ResourceOrListName));
				}
			} else if (_resource == null && _resourceOrListName == r.InstanceName && r.GetIncludeInPlanResourceConstraintsProperty()?.HasTrueValue() == true && ResolveResource()) {
				// The named resource is valid now.  If a match was made, update.
				OnPropertyChanged(nameof(ResourceOrListName));
			}

		}

		/// <summary>
		/// Re-resolves the resource if it currently cannot be found
		/// </summary>
		public void RefreshAfterRemoval() {
			if (ValidationError != null && ResolveResource())
            {
				OnPropertyChanged(nameof(ResourceOrListName));
			}
		}

		#region IDataErrorInfo Members

		/// <summary>
		/// Gets an error message indicating what is wrong with this object
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public string Error {
			// Errors are reported per property through the indexer only.
			get { return null; }
		}

		/// <summary>
		/// Gets the error message for the property with the given name
		/// </summary>
		/// <param name="columnName">The property name</param>
		/// <returns>The validation error message for the property</returns>
		public string this[string columnName] {
			get {
				if (columnName == nameof(ResourceOrListName)) {
					// Only the resource name column carries a validation error.
					return ValidationError;
				}
				return null;
			}
		}

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised when a property value has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void OnPropertyChanged(string propertyName) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        #region Serialization

		/// <summary>
		/// Represents the resource dependency XML element
		/// </summary>
		const string ResourceAllocationDependencyElement = "ResourceAllocationDependency";

        /// <summary>
        /// Writes the object to an XML document.
        /// </summary>
        /// <param name="xw">The XML writer to save the object to</param>
        /// <param name="sd">Save related data</param>
		public void WriteXml(System.Xml.XmlWriter xw, ItemsDocumentWriter sd) {
			xw.WriteStartElement(ResourceAllocationDependencyElement);
			XmlFormatter.WriteAttributeIfNotEmpty(xw, "ResourceOrListName", ResourceOrListName);
			XmlFormatter.WriteAttributeIfNotEmpty(xw, "CandidateEntityName", CandidateEntity);
			XmlFormatter.WriteAttributeIfNotEmpty(xw, "DependentEntityName", FollowsEntity);
			XmlFormatter.WriteAttributeIfNotEmpty(xw, "SeizeLocation", SeizeLocation);
			// A count of 1 is the default and is not written; a missing attribute on load leaves
			// the field at 1.
			if (PriorUsageCount != 1) {
				XmlFormatter.WriteIntAttributeIfChanged(xw, "DependentEntityNumberSeizes", PriorUsageCount, 0);
			}
			xw.WriteEndElement();
		}

		/// <summary>
		/// Constructs an Resource dependency from an XmlReader
		/// </summary>
		/// <param name="xr">The XmlReader to read from</param>
		/// <param name="le">Settings used when loading</param>
		/// <returns>True if it was successful in reading from the XmlReader</returns>
		public bool ReadXml(System.Xml.XmlReader xr, XmlReadContext le) {
			return XmlFormatter.ReadSimpleElement(xr, ResourceAllocationDependencyElement,
				(r) =>
				{
					// Setting ResourceOrListName through the property triggers resolution, which
					// can fail if resources load later; Refresh re-resolves afterwards.
					XmlFormatter.ReadBoolAttribute(xr, "ResourceOrListName", (string t) => ResourceOrListName = t);
					XmlFormatter.ReadBoolAttribute(xr, "CandidateEntityName", (string t) => CandidateEntity = t);
					XmlFormatter.ReadBoolAttribute(xr, "DependentEntityName", (string t) => FollowsEntity = t);
					XmlFormatter.ReadBoolAttribute(xr, "SeizeLocation", (string t) => SeizeLocation = t);
					// PriorUsageCount is set through the property, so a stored value below 1 is
					// ignored and the default 1 stays.
					XmlFormatter.ReadBoolAttribute(xr, "DependentEntityNumberSeizes", (int t) => PriorUsageCount = t);
				}, null);
		}

		/// <summary>
		/// Constructs an Resource allocation dependency from an XmlReader
		/// </summary>
		/// <param name="xr">The XmlReader to read from</param>
		/// <param name="le">The load context</param>
		/// <param name="model">The model</param>
		/// <returns>A resource assignment dependency that was loaded from the specified reader</returns>
		internal static AllocationDependency FromXml(System.Xml.XmlReader xr, XmlReadContext le, ObjectDefinition model)
		{
			// Returns null when the reader is not on a dependency element, letting the caller skip
			// unknown elements.
			if (xr.Name == ResourceAllocationDependencyElement)
			{
				var ret = new AllocationDependency(model);
				ret.ReadXml(xr, le);
				return ret;
			}
			return null;
		}

        #endregion

		private void OnPropertyProviderChanged(ChangeScope propertyName) {
			if (propertyName == ChangeScope.Scope0 || propertyName == ChangeScope.Scope2) {
				if (!ResolveResource())
				{
					OnPropertyChanged(nameof(ResourceOrListName));
				}
			} else if (propertyName == ChangeScope.Scope1) {
				// Stores what the getter now reports, so a name the provider changed is kept in
				// the raw field.
				_resourceOrListName = ResourceOrListName;
				OnPropertyChanged(nameof(ResourceOrListName));
			}
		}

		private void OnPropertyProviderChanged(RefreshReason obj) {
			// Re-resolve the resource.
			ResolveResource();
			OnPropertyChanged(nameof(ResourceOrListName));
		}

		/// <summary>
		/// Resolves the resource
		/// </summary>
		private bool ResolveResource()
		{
			// All previous resolution state is cleared first so a failed match never leaves a
			// stale resource or index suffix.
			_resource = null;
			_listPropExpress = null;
			_resolver.Clear();

			var res = _model.FindFirstModelObject(_resourceOrListName);
			if (res != null && res.GetIncludeInPlanResourceConstraintsProperty()?.HasTrueValue() == true) {
				_resource = res;
				return true;
			}
			else
			{
				// Check if the name has an expression [xx] at end (e.g., SalesPeople[2])
				var m = Regex.Match(_resourceOrListName ?? string.Empty, @"(\w+)(\[\d+\])", RegexOptions.None, TimeSpan.FromSeconds(5));
				if (m.Success && m.Groups.Count >= 3) {
					string rn = m.Groups[1].Value;
					var r = _model.FindFirstModelObject(rn);
					// Only an element-based object may be indexed this way.
					if (r != null && r is ElementBase && r.GetIncludeInPlanResourceConstraintsProperty()?.HasTrueValue() == true)
					{
						_resource = r;
						_listPropExpress = m.Groups[2].Value;
						return true;
					}
				}
			}

			// Check the external list reference.
			bool resolved;
			var method = _resolver.Resolve(_resourceOrListName, _model, Dorvetec.ListType.Object, out resolved);
			// Resolve returns an error text, or null; null without the hint to try an expression
			// means the list reference matched.
			if (method == null && !resolved) { return true; }
			return false;
		}

		#region Members

		/// <summary>
		/// Gets the current validation error message.  Null if none.
		/// </summary>
		private string ValidationError {
			get {
				// A blank name is not an error; an error needs no resource, no list selection and
				// some text.
				if (_resource == null && !_resolver.HasSelection() && !string.IsNullOrWhiteSpace(_resourceOrListName)) {
					return $"Cannot find resource or list with the name '{_resourceOrListName}'.";
				}
				return null;
			}
		}

		readonly ObjectDefinition _model;

		private int _priorUsageCount = 1;

		IExportContext2 _resource = null;

		string _resourceOrListName;

		string _candidateEntity;

		string _followsEntity;

		string _seizeLocation;

		string _listPropExpress;

		readonly Action<ChangeScope> _scopeChangedHandler;

		readonly Action<RefreshReason> _refreshHandler;

		readonly ListReferenceNotifier _resolver;

        #endregion

    }


}
