/*
 * Defines the design-time inventory element, which holds 24 configured property handles, and its
 * InventoryRunSpace counterpart that reads them during a run. BindPropertyInstanceReferences fills
 * the handles from the shared property group by position, continuing from where the base class
 * stopped. CreateElementRunSpace creates one runtime object per call, tied back to this
 * definition. When an older file is loaded, one default is set first and then the base class loads
 * the rest.
 */
using Dorvetec.DorvetecEnums;
using AllocationModel;
using App.Experiments;
using LogExpressions;
using ModelElements;
using Storage;
using Tables;
using Xml;

namespace App.Inventory
{
    #region Element Definitions
    /// <summary>
    /// Definition of the inventory element and the properties it is configured with.
    /// </summary>
    internal class InventoryElement2 : ModelElement
    {
        /// <summary>
        /// The base class stores the definition, name and scope. Every property below stays null
        /// until BindPropertyInstanceReferences has run.
        /// </summary>
        public InventoryElement2(MaterialDefinition definition, string name, ElementScope scope)
            : base(definition, name, scope)
        {
        }

        /// <summary>
        /// Only the binding method sets these properties, so each one's position there is the slot
        /// it reads from the property group.
        /// </summary>
        public BoolExpression ReviewEnabled { get; private set; }
        public NumericExpression InitialOnHand { get; private set; }
        public RepeatGroup InitialInventoryTable { get; private set; }
        public EnumGridProperty ReviewPeriod { get; private set; }
        public ElementPropertyInstance ReplenishmentSource { get; private set; }
        public ReplenishmentPolicyInstance ShipmentSource { get; private set; }
        public BoolExpression AllowBackorder { get; private set; }
        public ElementPropertyInstance QueueNode { get; private set; }
        public RepeatGroup ReplenishmentTable { get; private set; }
        public UnitizedNumericProperty MinimumLevel { get; private set; }
        public UnitizedNumericProperty ReorderPoint { get; private set; }
        public UnitizedNumericProperty MaximumLevel { get; private set; }
        public NumericExpression ArrivalRate { get; private set; }
        public EnumGridProperty QueueRanking { get; private set; }
        public NumericExpression LeadTime { get; private set; }
        public NumericExpression ReorderQuantity { get; private set; }
        public NumericExpression ReviewCycle { get; private set; }
        public EnumGridProperty AllowBackorderPolicy { get; private set; }
        public NumericExpression PurchaseCost { get; private set; }
        public ElementPropertyInstance ReplenishmentDestination { get; private set; }
        public NumericExpression HoldingCost { get; private set; }
        public ElementPropertyInstance ReportingSink { get; private set; }
        public BoolExpression UseReviewCycle { get; private set; }
        public IPartColorSource InitialOrderRule { get; private set; }

        /// <summary>
        /// The base class binds its own entries first and returns the next free slot. Each property
        /// then takes one slot in declaration order, and the index after the last is returned so a
        /// subclass could continue. Example: if the base returns 5, ReviewEnabled reads slot 5,
        /// InitialOrderRule reads slot 28, and 29 is returned. Reordering these lines, or a slot
        /// holding a different type, makes a cast throw InvalidCastException.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int bindingInstanceIndex)
        {
            bindingInstanceIndex = base.BindPropertyInstanceReferences(bindingInstanceIndex);
            ReviewEnabled = (BoolExpression)propertyGroup[bindingInstanceIndex++];
            InitialOnHand = (NumericExpression)propertyGroup[bindingInstanceIndex++];
            InitialInventoryTable = (RepeatGroup)propertyGroup[bindingInstanceIndex++];
            ReviewPeriod = (EnumGridProperty)propertyGroup[bindingInstanceIndex++];
            ReplenishmentSource = (ElementPropertyInstance)propertyGroup[bindingInstanceIndex++];
            ShipmentSource = (ReplenishmentPolicyInstance)propertyGroup[bindingInstanceIndex++];
            AllowBackorder = (BoolExpression)propertyGroup[bindingInstanceIndex++];
            QueueNode = (ElementPropertyInstance)propertyGroup[bindingInstanceIndex++];
            ReplenishmentTable = (RepeatGroup)propertyGroup[bindingInstanceIndex++];
            MinimumLevel = (UnitizedNumericProperty)propertyGroup[bindingInstanceIndex++];
            ReorderPoint = (UnitizedNumericProperty)propertyGroup[bindingInstanceIndex++];
            MaximumLevel = (UnitizedNumericProperty)propertyGroup[bindingInstanceIndex++];
            ArrivalRate = (NumericExpression)propertyGroup[bindingInstanceIndex++];
            QueueRanking = (EnumGridProperty)propertyGroup[bindingInstanceIndex++];
            LeadTime = (NumericExpression)propertyGroup[bindingInstanceIndex++];
            ReorderQuantity = (NumericExpression)propertyGroup[bindingInstanceIndex++];
            ReviewCycle = (NumericExpression)propertyGroup[bindingInstanceIndex++];
            AllowBackorderPolicy = (EnumGridProperty)propertyGroup[bindingInstanceIndex++];
            PurchaseCost = (NumericExpression)propertyGroup[bindingInstanceIndex++];
            ReplenishmentDestination = (ElementPropertyInstance)propertyGroup[bindingInstanceIndex++];
            HoldingCost = (NumericExpression)propertyGroup[bindingInstanceIndex++];
            ReportingSink = (ElementPropertyInstance)propertyGroup[bindingInstanceIndex++];
            UseReviewCycle = (BoolExpression)propertyGroup[bindingInstanceIndex++];
            InitialOrderRule = (IPartColorSource)propertyGroup[bindingInstanceIndex++];
            return bindingInstanceIndex;

        }

        /// <summary>
        /// Factory method for creating a new runtime instance of the element given a run space.
        /// </summary>
        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace objectRunSpace, ModelRun modelRun)
        {
            // Each call builds a new runtime object. Its constructor casts this definition back to
            // InventoryElement2, so it only works with this class.
            return new InventoryRunSpace(objectRunSpace, modelRun, this);
        }

        public override int IconIndex => 3;
        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext reader)
        {
            // For files with a version below 184, ReviewCycle's default text is replaced before
            // the base class loads the defaults, so the base loading sees the replaced default.
            // ReviewCycle must already be bound, or this line throws.
            if (reader.GetFileVersion() < 184)
            {
                ReviewCycle.DefaultValue = BooleanType.True.ToString();
            }
            base.LoadOldDefaultValuesForLoadFrom(reader);
        }
    }


    #endregion
}
