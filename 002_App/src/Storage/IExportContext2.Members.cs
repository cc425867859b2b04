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
        private readonly List<IExportContext2> defaultObjects = new List<IExportContext2>();
        private readonly Support.NestingCounter nestingCounter = new Support.NestingCounter();
        private IExportContext2 parentObject;

        /// <summary>
        /// The object's nodes, in the order of its definition's transfer points.
        /// </summary>
        public List<Nodes.FacilityNode> NodeInstances => this.nodeInstances;

        /// <summary>
        /// The objects attached to this one.
        /// </summary>
        public List<IExportContext2> AttachedObjects => this.attachedObjects;

        /// <summary>
        /// The objects this one created for its object reference properties (their default
        /// objects); each of them has this object as its parent object.
        /// </summary>
        public List<IExportContext2> DefaultObjects => this.defaultObjects;

        /// <summary>
        /// The object whose object reference property created this one, or null for an object
        /// placed on its own.
        /// </summary>
        public IExportContext2 GetParentObject() => this.parentObject;

        public void SetParentObject(IExportContext2 parent)
        {
            this.parentObject = parent;
        }

        /// <summary>
        /// The parent object's property value that refers to this object (the value that created
        /// it), or null when there is no parent object or none of its values refers to this one.
        /// </summary>
        public ModelElements.CollectionArgument GetOwnerProperty()
        {
            if (this.parentObject?.propertyGroup == null)
            {
                return null;
            }
            foreach (Properties2.PropertyInstance instance in this.parentObject.propertyGroup.Bq())
            {
                ModelElements.CollectionArgument argument = instance as ModelElements.CollectionArgument;
                if (argument != null && (ReferenceEquals(argument.GetReferencedInstance(), this) || ComponentExtensions.StringExtensions.IsSameIgnoreCase(argument.Value, InstanceName)))
                {
                    return argument;
                }
            }
            return null;
        }

        /// <summary>
        /// The object's node placed for the external node <paramref name="previous"/> of its
        /// definition now stands for <paramref name="replacement"/> (the definition replaced that
        /// external node); objects without such a node are left alone.
        /// </summary>
        public void ReplaceNodeInstance(ModelElements.ExternalNodeElement previous, ModelElements.ExternalNodeElement replacement)
        {
            foreach (Nodes.FacilityNode node in this.nodeInstances)
            {
                if (node != null && node.ReferencedObject == previous)
                {
                    node.ChangeReferencedObject(replacement);
                }
            }
        }

        /// <summary>
        /// The definition moved its external node <paramref name="node"/> to
        /// <paramref name="location"/> (relative to the object): the object's node for it follows,
        /// placed as when it was created (location, plus the offset the model's views ask for,
        /// plus the object's location). The node follows its object, so the move is Off.
        /// </summary>
        public void MoveNodeInstance(ModelElements.ExternalNodeElement node, Schedules.LocationData location)
        {
            ObjectDefinition model = Parent;
            foreach (Nodes.FacilityNode instance in this.nodeInstances)
            {
                if (instance == null || instance.ReferencedObject != node)
                {
                    continue;
                }
                Schedules.LocationData target = location + (model != null ? model.RaiseCapacityChanged(instance) : Expressions2.Direction3D.Zero) + Location;
                instance.MoveTo(target, PropertyGrid.ToggleKind.Off);
            }
        }

        /// <summary>
        /// Takes out the object's node placed for the external node <paramref name="node"/> (its
        /// definition is dropping that external node) and records in <paramref name="removals"/>
        /// how to put it back (ObjectDefinition.InsertNode): with <paramref name="keepLinks"/> a
        /// node that has links stays in the model as a free node, found again by its name;
        /// otherwise it is removed from the model and its removal record kept.
        /// </summary>
        public void RemoveNodeInstances(ModelElements.ExternalNodeElement node, bool keepLinks, List<ObjectDefinition.ConnectionSpec> removals)
        {
            for (int i = this.nodeInstances.Count - 1; i >= 0; i--)
            {
                Nodes.FacilityNode instance = this.nodeInstances[i];
                if (instance == null || instance.ReferencedObject != node)
                {
                    continue;
                }
                this.nodeInstances.RemoveAt(i);
                ObjectDefinition.ConnectionSpec spec = new ObjectDefinition.ConnectionSpec();
                spec.Element = this;
                spec.Index = i;
                ObjectDefinition model = instance.Parent ?? Parent;
                if (keepLinks && instance.CountAllLinks() > 0)
                {
                    spec.DisplayName = instance.InstanceName;
                    spec.Description = instance.InstanceName;
                    instance.ParentObject = null;
                }
                else if (model != null)
                {
                    spec.Completion = model.RemoveObjectInstance(instance);
                }
                removals?.Add(spec);
            }
        }

        /// <summary>
        /// Held while the object is being inserted into or restored to its model.
        /// </summary>
        public Support.NestingCounter GetNestingCounter() => this.nestingCounter;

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
        /// The object's value of its definition's DisplayCategory property (an expression whose
        /// string result groups the resource in the resource logs); null when the definition has
        /// none.
        /// </summary>
        public Properties2.PropertyInstance GetDisplayCategoryProperty()
        {
            return this.propertyGroup?.A("DisplayCategory", true);
        }

        /// <summary>
        /// The object's value of its definition's IncludeInPlanResourceConstraints property
        /// (whether the plan treats the object as a constraining resource); null when the
        /// definition has none.
        /// </summary>
        public BoolExpression GetIncludeInPlanResourceConstraintsProperty()
        {
            return this.propertyGroup?.A("IncludeInPlanResourceConstraints", true) as BoolExpression;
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
