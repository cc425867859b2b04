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
        private ObjectDefinition reallyDisplayedNode;
        private bool nodeDisplayResolved;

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
            foreach (Properties2.PropertyInstance instance in this.parentObject.propertyGroup.GetInstances())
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
        /// True while the object is being inserted into or restored to its model (its nesting
        /// counter is held): its nodes are placed or restored with their own positions then, so
        /// turning the object does not turn them again.
        /// </summary>
        public bool IsBeingPlaced() => this.nestingCounter.IsActive;

        /// <summary>
        /// The object's value of its definition's ParentCostCenter property (the cost center
        /// its costs roll up to), or null when the object has none.
        /// </summary>
        public LogExpressions.ElementPropertyInstance GetParentCostCenterProperty()
        {
            return this.propertyGroup?.FindProperty("ParentCostCenter", true) as LogExpressions.ElementPropertyInstance;
        }

        /// <summary>
        /// The object's value of its definition's InitialCost property.
        /// </summary>
        public Properties2.PropertyInstance GetInitialCostProperty()
        {
            return this.propertyGroup?.FindProperty("InitialCost", true);
        }

        /// <summary>
        /// The object's value of its definition's InitialCostRate property.
        /// </summary>
        public Properties2.PropertyInstance GetInitialCostRateProperty()
        {
            return this.propertyGroup?.FindProperty("InitialCostRate", true);
        }

        /// <summary>
        /// The object's value of its definition's DisplayName property (an expression whose
        /// string result is shown as the object's name in a run); null when the definition has
        /// none.
        /// </summary>
        public NumericExpression GetDisplayNameProperty()
        {
            return this.propertyGroup?.FindProperty("DisplayName", true) as NumericExpression;
        }

        /// <summary>
        /// The object's value of its definition's LogResourceUsage property; null when the
        /// definition has none.
        /// </summary>
        public BoolExpression GetLogResourceUsageProperty()
        {
            return this.propertyGroup?.FindProperty("LogResourceUsage", true) as BoolExpression;
        }

        /// <summary>
        /// The object's value of its definition's DisplayCategory property (an expression whose
        /// string result groups the resource in the resource logs); null when the definition has
        /// none.
        /// </summary>
        public Properties2.PropertyInstance GetDisplayCategoryProperty()
        {
            return this.propertyGroup?.FindProperty("DisplayCategory", true);
        }

        /// <summary>
        /// The object's value of its definition's IncludeInPlanResourceConstraints property
        /// (whether the plan treats the object as a constraining resource); null when the
        /// definition has none.
        /// </summary>
        public BoolExpression GetIncludeInPlanResourceConstraintsProperty()
        {
            return this.propertyGroup?.FindProperty("IncludeInPlanResourceConstraints", true) as BoolExpression;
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

        /// <summary>
        /// The definition shown for the object's type: the one its type name resolves to, by
        /// name, in the model it is placed in (built-in types first, then the project's models
        /// and the model's references and aliases); null while the name resolves to nothing. The
        /// answer is kept until UpdateIsNodeReallyDisplayed, which a rename of a definition of
        /// that name calls, so the model can tell when the shown definition appears or goes.
        /// </summary>
        public ObjectDefinition NodeReallyDisplayed()
        {
            if (!this.nodeDisplayResolved)
            {
                UpdateIsNodeReallyDisplayed();
            }
            return this.reallyDisplayedNode;
        }

        public void UpdateIsNodeReallyDisplayed()
        {
            ObjectDefinition typeDefinition = this.definition as ObjectDefinition;
            ObjectDefinition model = Parent;
            this.reallyDisplayedNode = typeDefinition == null || model == null ? null : model.GetQueryHelper().GetDefinitionByName(typeDefinition.Name);
            this.nodeDisplayResolved = true;
        }

        /// <summary>
        /// Run once the model's objects are read: the facility nodes saved for this object's
        /// external nodes (named "node@object", as PlaceNode names them) are joined to it again,
        /// in the order of its definition's external nodes. Nodes already joined are kept; an
        /// external node without a saved facility node is left without one.
        /// </summary>
        public void LinkNodeInstances()
        {
            ObjectDefinition typeDefinition = this.definition as ObjectDefinition;
            ObjectDefinition model = Parent;
            if (typeDefinition == null || model == null || this is Nodes.FacilityNode)
            {
                return;
            }
            int position = 0;
            foreach (ModelElements.ExternalNodeElement node in typeDefinition.Nodes)
            {
                Nodes.FacilityNode linked = this.nodeInstances.Find(existing => ReferenceEquals(existing.ReferencedObject, node));
                if (linked == null)
                {
                    string key = node.InstanceName + "@" + InstanceName;
                    linked = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Concat(model.FacilityNodes, System.Linq.Enumerable.OfType<Nodes.FacilityNode>(model.ModelObjects)),
                        candidate => candidate.ParentObject == null && ComponentExtensions.StringExtensions.IsSameIgnoreCase(candidate.InstanceName, key));
                    if (linked == null)
                    {
                        continue;
                    }
                    linked.ReferencedObject = node;
                    linked.ParentObject = this;
                    this.nodeInstances.Insert(System.Math.Min(position, this.nodeInstances.Count), linked);
                }
                position++;
            }
        }

        /// <summary>
        /// The object becomes an instance of <paramref name="newDefinition"/> (its model's
        /// reference to the definition was replaced by another version of it): it leaves the old
        /// definition's instance list for the new one's, and its property values move by name to
        /// a row of the new definition; values the new definition has no property for are dropped.
        /// </summary>
        public void ChangeDefinition(ObjectDefinition newDefinition)
        {
            Bindings.ObjectDefinition oldDefinition = this.definition;
            if (newDefinition == null || ReferenceEquals(oldDefinition, newDefinition))
            {
                return;
            }
            Bindings.TableRow newValues = new Bindings.TableRow(newDefinition.GetRootPropertyGroup(), this, null, 0);
            this.propertyGroup?.CopyValuesTo(newValues, 0, true, null);
            oldDefinition?.GetInstances().Remove(this);
            this.definition = newDefinition;
            this.propertyGroup = newValues;
            if (!newDefinition.IsJustAFactory)
            {
                newDefinition.GetInstances().Add(this);
            }
            // Derived objects keep the property instances they use; they are taken again from
            // the new row.
            BindPropertyInstanceReferences(0);
            RaisePropertyChanged(null);
        }

        /// <summary>
        /// The status shown over the object's symbol: the text of the first error the model's
        /// error list holds for the object (one line, with the property it concerns), or null
        /// when the object has none.
        /// </summary>
        public string GetStatusText()
        {
            Expressions2.GridErrorList errors = Parent?.Coordinator?.ObjectErrors();
            if (errors == null || !errors.HasErrors(this))
            {
                return null;
            }
            foreach (Expressions2.GridError error in errors.GetItems())
            {
                if (ReferenceEquals(error.GetObject(), this) || ReferenceEquals(error.ResolvedObject, this))
                {
                    return string.IsNullOrEmpty(error.PropertyName) ? error.ErrorText : error.PropertyName + ": " + error.ErrorText;
                }
            }
            return null;
        }
    }
}
