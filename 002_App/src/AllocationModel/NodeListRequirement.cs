using System.ComponentModel;

namespace AllocationModel
{
    /// <summary>
    /// A routing rule of the model: an entity routed by a node list (in a routing group) must go
    /// to the required node. The routing counterpart of ResourceListRequirement.
    /// </summary>
    internal class NodeListRequirement : INotifyPropertyChanged
    {
        /// <summary>
        /// Fixed at construction and never replaced.
        /// </summary>
        private readonly Storage.ObjectDefinition objectDefinition;
        private string candidateEntity;
        private string nodeListName;
        private string requiredNode;
        private string routingGroup;
        /// <summary>
        /// Backing delegate for the explicit event accessors below.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        public NodeListRequirement(Storage.ObjectDefinition definition)
        {
            objectDefinition = definition;
        }

        /// <summary>
        /// The model the rule belongs to.
        /// </summary>
        internal Storage.ObjectDefinition GetObjectDefinition()
        {
            return objectDefinition;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string CandidateEntity
        {
            get { return candidateEntity; }
            set
            {
                // The change is raised on every set, even when the value is the same.
                candidateEntity = value;
                // The event name must equal the property name, or bound views miss the change.
                OnPropertyChanged("CandidateEntity");
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string NodeListName
        {
            get { return nodeListName; }
            set
            {
                nodeListName = value;
                OnPropertyChanged("NodeListName");
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string RequiredNode
        {
            get { return requiredNode; }
            set
            {
                requiredNode = value;
                OnPropertyChanged("RequiredNode");
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string RoutingGroup
        {
            get { return routingGroup; }
            set
            {
                routingGroup = value;
                OnPropertyChanged("RoutingGroup");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }

        private void OnPropertyChanged(string name)
        {
            // With no handlers attached, nothing is raised.
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
