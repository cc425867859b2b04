namespace Storage
{
    using System.Collections.Generic;

    /// <summary>
    /// What a placed object holds besides its own location and size: the nodes placed with it
    /// (one per transfer point of its definition) and the objects attached to it, which move,
    /// turn and resize with it.
    /// </summary>
    internal partial class IExportContext2
    {
        private readonly List<Nodes.FacilityNode> nodeInstances = new List<Nodes.FacilityNode>();
        private readonly List<IExportContext2> attachedObjects = new List<IExportContext2>();

        /// <summary>
        /// The object's nodes, in the order of its definition's transfer points.
        /// </summary>
        public List<Nodes.FacilityNode> NodeInstances => this.nodeInstances;

        /// <summary>
        /// The objects attached to this one.
        /// </summary>
        public List<IExportContext2> AttachedObjects => this.attachedObjects;

        /// <summary>
        /// The object's value of its definition's ParentCostCenter property (the cost center
        /// its costs roll up to), or null when the object has none.
        /// </summary>
        public LogExpressions.ElementPropertyInstance GetParentCostCenterProperty()
        {
            return this.propertyGroup?.A("ParentCostCenter", true) as LogExpressions.ElementPropertyInstance;
        }

        /// <summary>
        /// The object's value of its definition's InitialCost property.
        /// </summary>
        public Properties2.PropertyInstance GetInitialCostProperty()
        {
            return this.propertyGroup?.A("InitialCost", true);
        }

        /// <summary>
        /// The object's value of its definition's InitialCostRate property.
        /// </summary>
        public Properties2.PropertyInstance GetInitialCostRateProperty()
        {
            return this.propertyGroup?.A("InitialCostRate", true);
        }

        /// <summary>
        /// The object's value of its definition's DisplayName property (an expression whose
        /// string result is shown as the object's name in a run); null when the definition has
        /// none.
        /// </summary>
        public NumericExpression GetDisplayNameProperty()
        {
            return this.propertyGroup?.A("DisplayName", true) as NumericExpression;
        }

        /// <summary>
        /// The object's value of its definition's LogResourceUsage property; null when the
        /// definition has none.
        /// </summary>
        public BoolExpression GetLogResourceUsageProperty()
        {
            return this.propertyGroup?.A("LogResourceUsage", true) as BoolExpression;
        }

        /// <summary>
        /// Whether the other placed object is of the same object type (the same definition id,
        /// whatever its revision), as aligning objects across versions of a base needs.
        /// </summary>
        public bool IsSameTypeAs(IExportContext2 other)
        {
            if (other == null)
            {
                return false;
            }
            ObjectDefinition mine = this.definition as ObjectDefinition;
            ObjectDefinition theirs = other.definition as ObjectDefinition;
            if (mine == null || theirs == null)
            {
                return ReferenceEquals(this.definition, other.definition);
            }
            return mine.HasSameTypeId(theirs);
        }
    }
}
