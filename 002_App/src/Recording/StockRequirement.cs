namespace Recording {
    using System;
    using System.Linq;

    using Allocation;
    using Calendars;
    using ComponentExtensions;
    using Expressions2;
    using Localization;
    using LogExpressions;
    using ModelHelpers;
    using Properties;
    using S = Dorvetec.DorvetecEnums;
    using Storage;
    using UnitConversions = Calendars.UnitConversions;

    /// <summary>
    /// Base class for functions that read a value from a referenced stock reservation.
    /// </summary>
    internal abstract class FunctionToken : Operation, IParameterCountable {
        private int parameterCount;

        /// <summary>
        /// Function Name for use in coding.
        /// </summary>
        protected abstract string FunctionName {
            get;
        }

        /// <summary>
        /// Get the value for the function.
        /// </summary>
        protected abstract ExpressionValue GetValue(StockReservation reservation, ExpressionValue[] arguments, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, S.UnitType unitType, int decimals, Calendars.UnitConversions unitConversions, IErrorReporter errorReporter);

        /// <summary>
        /// The number of parameters required by the function.
        /// </summary>
        public abstract int NumberRequiredParameters {
            get;
        }

        public FunctionToken(int index) {
            // Packs the index into the argument count as 10 * index + 9, so index 0 gives 9 and
            // index 2 gives 29.
            this.SetArgumentCount(10 * index + 9);
            // NumberRequiredParameters is virtual and is read here while the base constructor
            // runs, so a subclass override must not depend on its own constructor having run.
            this.SetResultCount(-NumberRequiredParameters);
        }

        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, ElementRunSpace elementRunSpace, ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, S.UnitType unitType, int decimals, Calendars.UnitConversions unitConversions, bool checkOnly, IErrorReporter errorReporter) {
            // The reservation operand sits below the function's own arguments on the stack. With 2
            // required parameters and stackIndex 10, it is read from slot 7 and the arguments from
            // slots 8 and 9.
            StockReservation reservation = valueStack[stackIndex - (NumberRequiredParameters + 1)].GetStorageReservation();
            if (reservation != null) {
                // The argument array is rented from the run context and is handed back after
                // GetValue returns, so GetValue must not keep a reference to it.
                ExpressionValue[] arguments = ((ElementRunSpace)objectRunSpace).GetRunContext().RentExpressionStack(NumberRequiredParameters, context, objectRunSpace, errorReporter);
                for (int i = 0; i < NumberRequiredParameters; i++) {
                    // Copies the arguments in push order, so arguments[0] is the deepest argument
                    // and the last one is at stackIndex.
                    arguments[i] = valueStack[stackIndex - (NumberRequiredParameters - i)];
                }
                // The result overwrites the reservation slot, and stackIndex then drops by the
                // argument count, leaving the result on top.
                valueStack[stackIndex - (NumberRequiredParameters + 1)] = GetValue(reservation, arguments, objectRunSpace, context, unitType, decimals, unitConversions, errorReporter);
                stackIndex = stackIndex - NumberRequiredParameters;
                ((ElementRunSpace)objectRunSpace).GetRunContext().ReleaseExpressionStack(arguments);
            }
            else {
                // On a null reservation only an error is reported. The stack and stackIndex are
                // left unchanged and no arguments are rented.
                errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), context, objectRunSpace, ownerRunSpace);
            }
            // The returned token is Token2.Zero on both paths.
            return Token2.Zero;
        }

        public override bool RequiresRunSpaceToEvaluate() {
            return true;
        }

        public override string ToInfixString(Func<string> popFunc, Operation parent) {
            return this.JoinNames(popFunc, () => {
                // With no parameters counted, the name is printed bare, without parentheses.
                if (ParameterCount == 0)
                    return FunctionName;

                // popFunc yields the arguments last first, so the generated list is reversed to
                // print them in call order.
                return string.Format("{0}({1})", FunctionName,
                    string.Join(",", Enumerable.Reverse(CollectionHelper.Generate<string>(popFunc, ParameterCount))));
            });
        }

        public override ModelHelpers.InstructionClassification Classification {
            get {
                return InstructionClassification.Constant2;
            }
        }

        /// <summary>
        /// Every parameter is counted, even past the limit. An error text is returned once the
        /// count exceeds NumberRequiredParameters, and null means the count is still within range.
        /// </summary>
        public string IncrementParameterCount() {
            int count = ParameterCount;
            this.SetParameterCount(count + 1);
            // With NumberRequiredParameters at 0, as in every function shown here, the first
            // parameter already returns the error.
            if (ParameterCount > NumberRequiredParameters) {
                return ResourceStrings.ErrorInvalidNumberOfParameters();
            }
            return null;
        }

        public int ParameterCount {
            get {
                return parameterCount;
            }
        }

        private void SetParameterCount(int value) {
            parameterCount = value;
        }
    }
}
namespace LogExpressions {
    using System;

    using Allocation;
    using Calendars;
    using Expressions2;
    using Properties;
    using S = Dorvetec.DorvetecEnums;
    using Storage;

    /// <summary>
    /// Returns the ID number of the referenced stock reservation.
    /// </summary>
    internal class IdNumberFunction2 : Recording.FunctionToken {
        public IdNumberFunction2(int index) : base(index) { }
        /// <summary>
        /// Function Name for use in coding.
        /// </summary>
        /// <returns>Name of the function.</returns>
        protected override string FunctionName {
            get {
                return "IDNumber";
            }
        }

        /// <summary>
        /// The number of parameters required by the function.
        /// </summary>
        /// <returns>The number of parameters the function requires, typically 0.</returns>
        public override int NumberRequiredParameters {
            get {
                return 0; 
            }
        }

        /// <summary>
        /// Get the value for the function.
        /// </summary>
        /// <returns>The ID number.</returns>
        protected override ExpressionValue GetValue(StockReservation reservation, ExpressionValue[] arguments, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, S.UnitType unitType, int decimals, UnitConversions unitConversions, IErrorReporter errorReporter) {
            // The ID number is returned as a double expression value.
            return (ExpressionValue)(double)reservation.GetIdNumber();
        }
    }
}
namespace LogExpressions {
    using System;

    using Allocation;
    using Calendars;
    using Expressions2;
    using Properties;
    using S = Dorvetec.DorvetecEnums;
    using Storage;

    /// <summary>
    /// Returns the type number of the referenced stock reservation.
    /// </summary>
    internal class TypeFunction : Recording.FunctionToken {
        public TypeFunction(int index) : base(index) { }
        /// <summary>
        /// Function Name for use in coding.
        /// </summary>
        /// <returns>Name of the function.</returns>
        protected override string FunctionName {
            get {
                return "Type";
            }
        }

        /// <summary>
        /// The number of parameters required by the function.
        /// </summary>
        /// <returns>The number of parameters the function requires, typically 0.</returns>
        public override int NumberRequiredParameters {
            get {
                return 0; 
            }
        }

        /// <summary>
        /// Get the value for the function.
        /// </summary>
        /// <returns>The type number.</returns>
        protected override ExpressionValue GetValue(StockReservation reservation, ExpressionValue[] arguments, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, S.UnitType unitType, int decimals, UnitConversions unitConversions, IErrorReporter errorReporter) {
            // The stock type is cast to int and then to double, so the expression sees its numeric
            // value.
            return (ExpressionValue)(double)(int)reservation.GetStockType();
        }
    }
}
namespace LogExpressions {
    using System;

    using Allocation;
    using Calendars;
    using Expressions2;
    using Properties;
    using S = Dorvetec.DorvetecEnums;
    using Storage;

    /// <summary>
    /// Returns the quantity of the referenced stock reservation.
    /// </summary>
    internal class QuantityFunction : Recording.FunctionToken {
        public QuantityFunction(int index) : base(index) { }
        /// <summary>
        /// Function Name for use in coding.
        /// </summary>
        /// <returns>Name of the function.</returns>
        protected override string FunctionName {
            get {
                return "Quantity";
            }
        }

        /// <summary>
        /// The number of parameters required by the function.
        /// </summary>
        /// <returns>The number of parameters the function requires, typically 0.</returns>
        public override int NumberRequiredParameters {
            get {
                return 0; 
            }
        }

        /// <summary>
        /// Get the value for the function.
        /// </summary>
        /// <returns>The quantity.</returns>
        protected override ExpressionValue GetValue(StockReservation reservation, ExpressionValue[] arguments, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, S.UnitType unitType, int decimals, UnitConversions unitConversions, IErrorReporter errorReporter) {
            return (ExpressionValue)reservation.GetQuantity();
        }
    }
}
namespace LogExpressions {
    using System;

    using Allocation;
    using Calendars;
    using Constraints;
    using Expressions2;
    using Properties;
    using S = Dorvetec.DorvetecEnums;
    using Storage;
    using Visuals;

    /// <summary>
    /// Returns the stock quant of the referenced stock reservation.
    /// </summary>
    internal class StockQuantFunction : Recording.FunctionToken {
        private readonly ServiceContainer services;

        /// <summary>Initializes a new instance.</summary>
        /// <param name="services">The service container.</param>
        public StockQuantFunction(int index, ServiceContainer services) : base(index) { this.services = services; }
        /// <summary>
        /// Function Name for use in coding.
        /// </summary>
        /// <returns>Name of the function.</returns>
        protected override string FunctionName {
            get {
                return "StockQuant";
            }
        }

        /// <summary>
        /// The number of parameters required by the function.
        /// </summary>
        /// <returns>The number of parameters the function requires, typically 0.</returns>
        public override int NumberRequiredParameters {
            get {
                return 0; 
            }
        }

        /// <summary>Gets the scope in which the function executes.</summary>
        public override Operand Scope {
            get {
                // The scope is the first registered definition whose exact runtime type is
                // StockQuantDefinition. Subclasses do not match.
                return Operand.FromSource(Hosting.ElementDefinition.GetAllDefinitions(this.services).Find(x => x.GetType() == typeof(Allocation.StockQuantDefinition)));
            }
        }

        /// <summary>
        /// Get the value for the function.
        /// </summary>
        /// <returns>The stock quant.</returns>
        protected override ExpressionValue GetValue(StockReservation reservation, ExpressionValue[] arguments, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, S.UnitType unitType, int decimals, UnitConversions unitConversions, IErrorReporter errorReporter) {
            // The stock quant is cast to ElementRunSpace before it is wrapped as an expression
            // value.
            return (ExpressionValue)(ElementRunSpace)reservation.GetStockQuant();
        }
    }
}
namespace LogExpressions {
    using System;

    using Allocation;
    using Calendars;
    using Expressions2;
    using Properties;
    using S = Dorvetec.DorvetecEnums;
    using Storage;

    /// <summary>
    /// Returns the stock requirement of the referenced stock reservation.
    /// </summary>
    internal class StockRequirementFunction : Recording.FunctionToken {
        public StockRequirementFunction(int index) : base(index) { }
        /// <summary>
        /// Function Name for use in coding.
        /// </summary>
        /// <returns>Name of the function.</returns>
        protected override string FunctionName {
            get {
                return "StockRequirement";
            }
        }

        /// <summary>
        /// The number of parameters required by the function.
        /// </summary>
        /// <returns>The number of parameters the function requires, typically 0.</returns>
        public override int NumberRequiredParameters {
            get {
                return 0; 
            }
        }

        /// <summary>Gets the scope in which the function executes.</summary>
        public override Operand Scope {
            get {
                return Operand.BlockedState;
            }
        }

        /// <summary>
        /// Get the value for the function.
        /// </summary>
        /// <returns>The stock requirement.</returns>
        protected override ExpressionValue GetValue(StockReservation reservation, ExpressionValue[] arguments, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, S.UnitType unitType, int decimals, UnitConversions unitConversions, IErrorReporter errorReporter) {
            return (ExpressionValue)reservation.GetStockRequirement();
        }
    }
}
