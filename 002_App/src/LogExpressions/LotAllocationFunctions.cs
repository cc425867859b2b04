using Dorvetec.DorvetecEnums;
using ElementDefinition = Hosting.ElementDefinition;

namespace LogExpressions
{
    /// <summary>
    /// Implements the reference functionality scope as Material
    /// </summary>
    /// <remarks>
    /// This instruction reports the material of the lot allocation.
    /// </remarks>
    internal class MaterialFunction : Recording.EntityFunction
    {
        private readonly Constraints.ServiceContainer services;

        /// <summary>
        /// Constructs the function.
        /// </summary>
        /// <param name="numArgs">number of arguments</param>
        /// <param name="services">service container</param>
        public MaterialFunction(int numArgs, Constraints.ServiceContainer services)
            : base(numArgs)
        {
            this.services = services;
        }

        /// <summary>
        /// Gets the function name.
        /// </summary>
        protected override string FunctionName
        {
            get
            {
                return "Material";
            }
        }

        /// <summary>
        /// Gets the number of required parameters
        /// </summary>
        public override int NumberRequiredParameters
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the object scope
        /// </summary>
        public override Expressions2.Operand Scope
        {
            get
            {
                // Scope is the first definition whose exact type is the material definition;
                // subclasses do not match.
                return Expressions2.Operand.FromSource(ElementDefinition.GetAllDefinitions(services).Find(definition => definition.GetType() == typeof(App.Inventory.MaterialDefinition)));
            }
        }

        /// <summary>
        /// Gets the value of this function.
        /// </summary>
        /// <param name="allocation">lot allocation</param>
        /// <returns>results</returns>
        protected override Expressions2.ExpressionValue GetValue(Allocation.LotAllocation allocation, Expressions2.ExpressionValue argument, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter)
        {
            // The item of the allocation is reported as the material.
            return new Expressions2.ExpressionValue((ElementRunSpace)allocation.GetItem());
        }
    }

    /// <summary>
    /// Implements the reference functionality scope as SourceInventory
    /// </summary>
    /// <remarks>
    /// This instruction reports the source inventory of the lot allocation.
    /// </remarks>
    internal class SourceInventoryFunction : Recording.EntityFunction
    {
        private readonly Constraints.ServiceContainer services;

        /// <summary>
        /// Constructs the function.
        /// </summary>
        /// <param name="numArgs">number of arguments</param>
        /// <param name="services">service container</param>
        public SourceInventoryFunction(int numArgs, Constraints.ServiceContainer services)
            : base(numArgs)
        {
            this.services = services;
        }

        /// <summary>
        /// Gets the function name.
        /// </summary>
        protected override string FunctionName
        {
            get
            {
                return "SourceInventory";
            }
        }

        /// <summary>
        /// Gets the number of required parameters
        /// </summary>
        public override int NumberRequiredParameters
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the object scope
        /// </summary>
        public override Expressions2.Operand Scope
        {
            get
            {
                // Exact type match only; an inventory subclass would not be found.
                return Expressions2.Operand.FromSource(ElementDefinition.GetAllDefinitions(services).Find(definition => definition.GetType() == typeof(App.Inventory.InventoryDefinition)));
            }
        }

        /// <summary>
        /// Gets the value of this function.
        /// </summary>
        /// <param name="allocation">lot allocation</param>
        /// <returns>results</returns>
        protected override Expressions2.ExpressionValue GetValue(Allocation.LotAllocation allocation, Expressions2.ExpressionValue argument, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter)
        {
            // The group of the allocation is reported as its source inventory.
            return new Expressions2.ExpressionValue((ElementRunSpace)allocation.GetGroup());
        }
    }

    /// <summary>
    /// Implements the dependent property function SourceSiteObject
    /// </summary>
    /// <remarks>
    /// This instruction uses the source inventory to find the source site object
    /// </remarks>
    internal class SourceSiteObjectFunction : Recording.EntityFunction
    {
        private readonly Constraints.ServiceContainer services;

        /// <summary>
        /// Constructs a dependent property.
        /// </summary>
        /// <param name="numArgs">number of arguments</param>
        /// <param name="services">service container</param>
        public SourceSiteObjectFunction(int numArgs, Constraints.ServiceContainer services)
            : base(numArgs)
        {
            this.services = services;
        }

        /// <summary>
        /// Gets the function name.
        /// </summary>
        protected override string FunctionName
        {
            get
            {
                return "SourceSiteObject";
            }
        }

        /// <summary>
        /// Gets the number of required parameters
        /// </summary>
        public override int NumberRequiredParameters
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the object scope
        /// </summary>
        public override Expressions2.Operand Scope
        {
            get
            {
                // Scope is the shared fixed object definition, created on first request.
                return Expressions2.Operand.FromSource((ElementDefinition)Textures.FixedObjectDefinition.GetOrCreate(services));
            }
        }

        /// <summary>
        /// Gets the value of this function.
        /// </summary>
        /// <param name="allocation">lot allocation</param>
        /// <returns>results</returns>
        protected override Expressions2.ExpressionValue GetValue(Allocation.LotAllocation allocation, Expressions2.ExpressionValue argument, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter)
        {
            // The site is reached through the source inventory; a missing inventory gives a null
            // value instead of throwing.
            return new Expressions2.ExpressionValue((ElementRunSpace)allocation.GetGroup()?.Statistics().ObjectSpace);
        }
    }

    /// <summary>
    /// Implements the dependent property function DestinationInventory
    /// </summary>
    /// <remarks>
    /// This instruction reports the destination inventory of the lot allocation.
    /// </remarks>
    internal class DestinationInventoryFunction : Recording.EntityFunction
    {
        private readonly Constraints.ServiceContainer services;

        /// <summary>
        /// Constructs the function.
        /// </summary>
        /// <param name="numArgs">number of arguments</param>
        /// <param name="services">service container</param>
        public DestinationInventoryFunction(int numArgs, Constraints.ServiceContainer services)
            : base(numArgs)
        {
            this.services = services;
        }

        /// <summary>
        /// Gets the function name.
        /// </summary>
        protected override string FunctionName
        {
            get
            {
                return "DestinationInventory";
            }
        }

        /// <summary>
        /// Gets the number of required parameters
        /// </summary>
        public override int NumberRequiredParameters
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the object scope
        /// </summary>
        public override Expressions2.Operand Scope
        {
            get
            {
                // Same exact-type lookup as SourceInventory, so both functions share one scope.
                return Expressions2.Operand.FromSource(ElementDefinition.GetAllDefinitions(services).Find(definition => definition.GetType() == typeof(App.Inventory.InventoryDefinition)));
            }
        }

        /// <summary>
        /// Gets the value of this function.
        /// </summary>
        /// <param name="allocation">lot allocation</param>
        /// <returns>results</returns>
        protected override Expressions2.ExpressionValue GetValue(Allocation.LotAllocation allocation, Expressions2.ExpressionValue argument, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter)
        {
            // The destination inventory is read from the allocation's materials member.
            return new Expressions2.ExpressionValue((ElementRunSpace)allocation.GetMaterials());
        }
    }

    /// <summary>
    /// Implements the dependent property function DestinationSiteObject
    /// </summary>
    /// <remarks>
    /// This instruction uses the destination inventory to find the destination site object
    /// </remarks>
    internal class DestinationSiteObjectFunction : Recording.EntityFunction
    {
        private readonly Constraints.ServiceContainer services;

        /// <summary>
        /// Constructs a dependent property.
        /// </summary>
        /// <param name="numArgs">number of arguments</param>
        /// <param name="services">service container</param>
        public DestinationSiteObjectFunction(int numArgs, Constraints.ServiceContainer services)
            : base(numArgs)
        {
            this.services = services;
        }

        /// <summary>
        /// Gets the function name.
        /// </summary>
        protected override string FunctionName
        {
            get
            {
                return "DestinationSiteObject";
            }
        }

        /// <summary>
        /// Gets the number of required parameters
        /// </summary>
        public override int NumberRequiredParameters
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the object scope
        /// </summary>
        public override Expressions2.Operand Scope
        {
            get
            {
                // Same scope as SourceSiteObject.
                return Expressions2.Operand.FromSource((ElementDefinition)Textures.FixedObjectDefinition.GetOrCreate(services));
            }
        }

        /// <summary>
        /// Gets the value of this function.
        /// </summary>
        /// <param name="allocation">lot allocation</param>
        /// <returns>results</returns>
        protected override Expressions2.ExpressionValue GetValue(Allocation.LotAllocation allocation, Expressions2.ExpressionValue argument, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter)
        {
            // A missing destination inventory gives a null value instead of throwing.
            return new Expressions2.ExpressionValue((ElementRunSpace)allocation.GetMaterials()?.Statistics().ObjectSpace);
        }
    }

    /// <summary>
    /// Implements the quantity of the lot allocation
    /// </summary>
    internal class QuantityFunction2 : Recording.EntityFunction
    {
        /// <summary>
        /// Constructs a quantity.
        /// </summary>
        /// <param name="numArgs">number of arguments</param>
        public QuantityFunction2(int numArgs)
            : base(numArgs)
        {
        }

        /// <summary>
        /// Gets the function name.
        /// </summary>
        protected override string FunctionName
        {
            get
            {
                return "Quantity";
            }
        }

        /// <summary>
        /// Gets the number of required parameters
        /// </summary>
        public override int NumberRequiredParameters
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the value of this function.
        /// </summary>
        /// <param name="allocation">lot allocation</param>
        /// <returns>results</returns>
        protected override Expressions2.ExpressionValue GetValue(Allocation.LotAllocation allocation, Expressions2.ExpressionValue argument, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter)
        {
            // No Scope override: the result is a plain number, not an object whose members can be
            // read.
            return (Expressions2.ExpressionValue)allocation.GetQuantity();
        }
    }

    /// <summary>
    /// Implements Lot ID
    /// </summary>
    internal class LotIdFunction : Recording.EntityFunction
    {
        /// <summary>
        /// Constructs a lot ID function.
        /// </summary>
        /// <param name="numArgs">number of arguments</param>
        public LotIdFunction(int numArgs)
            : base(numArgs)
        {
        }

        /// <summary>
        /// Gets the function name.
        /// </summary>
        protected override string FunctionName
        {
            get
            {
                return "LotID";
            }
        }

        /// <summary>
        /// Gets the number of required parameters
        /// </summary>
        public override int NumberRequiredParameters
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the value of this function.
        /// </summary>
        /// <param name="allocation">lot allocation</param>
        /// <returns>results</returns>
        protected override Expressions2.ExpressionValue GetValue(Allocation.LotAllocation allocation, Expressions2.ExpressionValue argument, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter)
        {
            // The lot ID is wrapped as it stands.
            return new Expressions2.ExpressionValue(allocation.LotId);
        }
    }
}
