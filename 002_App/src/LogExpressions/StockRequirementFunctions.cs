using Dorvetec.Containers.Instructions;
using Dorvetec.Engine;
using Dorvetec.Engine.Materials.Storage;
using Dorvetec.DorvetecEnums;
using System;
using ElementDefinition = Hosting.ElementDefinition;

namespace LogExpressions
{
    /// <summary>
    /// Implements a unit indexed property that provides the "Id" of the inventory
    /// </summary>
    internal class IdNumberFunction : Recording.EntityArrayFunction
    {
        /// <summary>
        /// Constructs an instruction for returning the IDNumber of the holding unit
        /// </summary>
        /// <param name="numArgs">number of arguments</param>
        public IdNumberFunction(int numArgs)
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
                return "IDNumber";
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
        /// <param name="requirement">stock requirement</param>
        /// <param name="args">arguments</param>
        /// <returns>results</returns>
        protected override Expressions2.ExpressionValue GetValue(Allocation.StockRequirement requirement, Expressions2.ExpressionValue[] args, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter)
        {
            // The value is converted to double so it behaves as a number in expressions.
            return (Expressions2.ExpressionValue)(double)requirement.GetIdNumber();
        }
    }

    /// <summary>
    /// Implements a unit indexed property that provides the material type
    /// </summary>
    internal class MaterialArrayFunction : Recording.EntityArrayFunction
    {
        private readonly Constraints.ServiceContainer services;

        /// <summary>
        /// Constructs an instruction for returning the material property of the holding unit
        /// </summary>
        /// <param name="numArgs">number of arguments</param>
        /// <param name="services">service container</param>
        public MaterialArrayFunction(int numArgs, Constraints.ServiceContainer services)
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
        /// Gets the unit scope
        /// </summary>
        public override Expressions2.Operand Scope
        {
            get
            {
                return Expressions2.Operand.FromSource(ElementDefinition.GetAllDefinitions(services).Find(definition => definition.GetType() == typeof(App.Inventory.MaterialDefinition)));
            }
        }

        /// <summary>
        /// Gets the value of this function.
        /// </summary>
        /// <param name="requirement">stock requirement</param>
        /// <param name="args">arguments</param>
        /// <returns>results</returns>
        protected override Expressions2.ExpressionValue GetValue(Allocation.StockRequirement requirement, Expressions2.ExpressionValue[] args, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter)
        {
            // The requirement's material is returned as an element run space so its members can be
            // read.
            return (Expressions2.ExpressionValue)(ElementRunSpace)requirement.GetMaterial();
        }
    }

    /// <summary>
    /// Implements a unit indexed property that reports the localized lot quantity.
    /// </summary>
    internal class QuantityArrayFunction : Recording.EntityArrayFunction
    {
        /// <summary>
        /// Constructs an instruction for returning the quantity of the localized lot
        /// </summary>
        /// <param name="numArgs">number of arguments</param>
        public QuantityArrayFunction(int numArgs)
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
        /// <param name="requirement">stock requirement</param>
        /// <param name="args">arguments</param>
        /// <returns>results</returns>
        protected override Expressions2.ExpressionValue GetValue(Allocation.StockRequirement requirement, Expressions2.ExpressionValue[] args, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter)
        {
            return (Expressions2.ExpressionValue)requirement.GetQuantity();
        }
    }

    /// <summary>
    /// Implements a unit indexed property that reports the unreserved quantity.
    /// </summary>
    internal class UnreservedQuantityFunction : Recording.EntityArrayFunction
    {
        /// <summary>
        /// Constructs an instruction for returning the unreserved quantity of the unit.
        /// </summary>
        /// <param name="numArgs">number of arguments</param>
        public UnreservedQuantityFunction(int numArgs)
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
                return "UnreservedQuantity";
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
        /// Gets the value of this function.  UNRESERVED.
        /// </summary>
        protected override Expressions2.ExpressionValue GetValue(Allocation.StockRequirement requirement, Expressions2.ExpressionValue[] args, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter)
        {
            return (Expressions2.ExpressionValue)requirement.GetUnreservedQuantity();
        }
    }

    /// <summary>
    /// Implements a unit indexed property that reports the number of times an entity has reserved the block
    /// </summary>
    internal class HitCountFunction : Recording.EntityArrayFunction
    {
        /// <summary>
        /// Constructs an instruction for returning the hit count of an entity
        /// </summary>
        /// <param name="numArgs">number of arguments</param>
        public HitCountFunction(int numArgs)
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
                return "HitCount";
            }
        }

        /// <summary>
        /// Gets the number of required parameters
        /// </summary>
        public override int NumberRequiredParameters
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Gets the value of this function.
        /// </summary>
        /// <param name="requirement">stock requirement</param>
        /// <param name="args">arguments</param>
        /// <returns>results</returns>
        protected override Expressions2.ExpressionValue GetValue(Allocation.StockRequirement requirement, Expressions2.ExpressionValue[] args, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter)
        {
            StockReservationType resType;
            // The first argument is matched to a reservation type by its text form; text that does
            // not parse gives 0.
            if (Enum.TryParse(args[0].ToString(), out resType)) // argument 1 is index (res type)
            {
                // The second argument may be either a storage group or a storage object; the group
                // is tried first.
                object obj = args[1].GetElement();

                var unit = obj as Storage.StorageGroup;
                if (unit != null)
                {
                    return (Expressions2.ExpressionValue)requirement.HitCount(resType, unit); // argument 2 is unit or object.
                }

                var Object = obj as Storage.StorageRunSpaceBase;
                if (Object != null)
                {
                    return (Expressions2.ExpressionValue)requirement.HitCount(resType, Object); // argument 2 is unit or object.
                }
            }

            // An unknown reservation type or an element of neither type gives 0, not an error.
            return (Expressions2.ExpressionValue)0.0;
        }
    }

    /// <summary>
    /// Implements a unit indexed property that provides the entity held by the unit.
    /// </summary>
    internal class EntityArrayStoreFunction : Recording.EntityArrayFunction
    {
        private readonly Constraints.ServiceContainer services;

        /// <summary>
        /// Constructs an instruction that retrieves the entity object of the holding unit
        /// </summary>
        /// <param name="numArgs">number of arguments</param>
        /// <param name="services">service container</param>
        public EntityArrayStoreFunction(int numArgs, Constraints.ServiceContainer services)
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
                return "Entity";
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
        /// Gets the unit that scopes this function.  
        /// </summary>
        public override Expressions2.Operand Scope
        {
            get
            {
                // Scope is the object definition built from the services, so members of the
                // returned entity can be read.
                return Expressions2.Operand.FromSource((ElementDefinition)Storage.ObjectDefinition.GetDefinition(services));
            }
        }

        /// <summary>
        /// Gets the value of this function.
        /// </summary>
        /// <param name="requirement">stock requirement</param>
        /// <param name="args">arguments</param>
        /// <returns>results</returns>
        protected override Expressions2.ExpressionValue GetValue(Allocation.StockRequirement requirement, Expressions2.ExpressionValue[] args, Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, Properties.IErrorReporter errorReporter)
        {
            // The entity is reached in two steps from the requirement and returned as an element
            // run space.
            return (Expressions2.ExpressionValue)(ElementRunSpace)requirement.GetEntity();
        }
    }
}
