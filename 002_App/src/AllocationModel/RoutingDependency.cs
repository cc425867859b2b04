using Properties2;
using PropertyGrid;
using Storage;
using System.ComponentModel;
using Xml;

namespace AllocationModel {

	/// <summary>
	/// One node list routing dependency of the model: a candidate entity may be routed through
	/// the node list only after the entity it follows, up to PriorUsageCount times, optionally
	/// within a routing group. The node list name is resolved like any list reference, so a
	/// renamed list is followed.
	/// </summary>
	internal class RoutingDependency : IDataErrorInfo, INotifyPropertyChanged {

		public RoutingDependency(ObjectDefinition model)
		{
			_model = model;
			_resolver = new ListReferenceNotifier(OnListScopeChanged, OnListRefreshed);
		}

		#region Pub props

		/// <summary>
		/// Listener that follows the referenced node list; it is told of changes in the model.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public ListReferenceNotifier ContainedListener {
			get {
				return _resolver;
			}
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		[System.ComponentModel.DisplayName("Node List Name")]
		public string NodeListName {
			get {
				// A resolved list reports its current name, so a rename shows at once.
				return _resolver.GetSelectionName() ?? _nodeListName;
			}
			set {
				_nodeListName = value;
				ResolveNodeList();
				OnPropertyChanged(nameof(NodeListName));
			}
		}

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
		/// Values below 1 are ignored; the count never drops below 1.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public int PriorUsageCount {
			get {
				return _priorUsageCount;
			}
			set {
				if (value >= 1) {
					_priorUsageCount = value;
				}
				OnPropertyChanged(nameof(PriorUsageCount));
			}
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public string RoutingGroup {
			get {
				return _routingGroup;
			}
			set {
				_routingGroup = value;
				OnPropertyChanged(nameof(RoutingGroup));
			}
		}

		#endregion

		/// <summary>
		/// Resolves the node list again, after lists of the model changed.
		/// </summary>
		public void RefreshState() {
			ResolveNodeList();
			OnPropertyChanged(nameof(NodeListName));
		}

		/// <summary>
		/// A source of the model changed: a dependency whose list was not found tries again.
		/// </summary>
		public void HandleSourceChanged() {
			if (ValidationError != null) {
				ResolveNodeList();
				OnPropertyChanged(nameof(NodeListName));
			}
		}

		#region IDataErrorInfo Members

		[System.ComponentModel.Browsable(false)]
		public string Error {
			get { return null; }
		}

		public string this[string columnName] {
			get {
				if (columnName == nameof(NodeListName)) {
					return ValidationError;
				}
				return null;
			}
		}

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		private void OnPropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#region Serialization

		const string NodeListRoutingDependencyElement = "NodeListRoutingDependency";

		public void WriteXml(System.Xml.XmlWriter xw, ItemsDocumentWriter sd) {
			xw.WriteStartElement(NodeListRoutingDependencyElement);
			XmlFormatter.WriteAttributeIfNotEmpty(xw, "NodeListName", NodeListName);
			XmlFormatter.WriteAttributeIfNotEmpty(xw, "CandidateEntityName", CandidateEntity);
			XmlFormatter.WriteAttributeIfNotEmpty(xw, "DependentEntityName", FollowsEntity);
			XmlFormatter.WriteAttributeIfNotEmpty(xw, "RoutingGroup", RoutingGroup);
			if (PriorUsageCount != 1) {
				XmlFormatter.WriteIntAttributeIfChanged(xw, "DependentEntityNumberVisits", PriorUsageCount, 0);
			}
			xw.WriteEndElement();
		}

		/// <summary>
		/// Null when the reader is not on a dependency element, so the caller can skip it.
		/// </summary>
		internal static RoutingDependency ReadXml(System.Xml.XmlReader xr, XmlReadContext le, ObjectDefinition model)
		{
			if (xr.Name != NodeListRoutingDependencyElement) {
				return null;
			}
			var ret = new RoutingDependency(model);
			XmlFormatter.ReadSimpleElement(xr, NodeListRoutingDependencyElement,
				(r) =>
				{
					XmlFormatter.ReadBoolAttribute(xr, "NodeListName", (string t) => ret.NodeListName = t);
					XmlFormatter.ReadBoolAttribute(xr, "CandidateEntityName", (string t) => ret.CandidateEntity = t);
					XmlFormatter.ReadBoolAttribute(xr, "DependentEntityName", (string t) => ret.FollowsEntity = t);
					XmlFormatter.ReadBoolAttribute(xr, "RoutingGroup", (string t) => ret.RoutingGroup = t);
					XmlFormatter.ReadBoolAttribute(xr, "DependentEntityNumberVisits", (int t) => ret.PriorUsageCount = t);
				}, null);
			return ret;
		}

		#endregion

		/// <summary>
		/// The referenced list changed: its current name is kept (a rename is followed) and the
		/// reference is resolved again.
		/// </summary>
		private void OnListScopeChanged(ChangeScope scope) {
			_nodeListName = NodeListName;
			ResolveNodeList();
			OnPropertyChanged(nameof(NodeListName));
		}

		private void OnListRefreshed(RefreshReason reason) {
			ResolveNodeList();
			OnPropertyChanged(nameof(NodeListName));
		}

		private void ResolveNodeList()
		{
			_resolver.Clear();
			_resolveError = null;
			if (string.IsNullOrWhiteSpace(_nodeListName) || _model == null) {
				return;
			}
			bool tryAsExpression;
			_resolveError = _resolver.Resolve(_nodeListName, _model, Dorvetec.ListType.Node, out tryAsExpression);
		}

		private string ValidationError {
			get {
				if (_resolveError != null) {
					return _resolveError;
				}
				// A blank name is not an error.
				if (!_resolver.HasSelection() && !string.IsNullOrWhiteSpace(_nodeListName)) {
					return $"Cannot find node list with the name '{_nodeListName}'.";
				}
				return null;
			}
		}

		readonly ObjectDefinition _model;

		readonly ListReferenceNotifier _resolver;

		private int _priorUsageCount = 1;

		string _nodeListName;

		string _candidateEntity;

		string _followsEntity;

		string _routingGroup;

		string _resolveError;
	}
}
