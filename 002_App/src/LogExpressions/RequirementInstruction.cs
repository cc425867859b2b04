using Dorvetec.Containers.Instructions;
using Dorvetec.DorvetecEnums;

namespace LogExpressions
{
    /// <summary>
    /// Implements an instruction that provides the quantity required by a entity
    /// </summary>.
    /// <remarks>
    /// This instruction returns the quantity required by a demand item.
    /// </remarks>
    [ModelHelpers.Instruction(NamedInstructionNamespace.Stock, new string[] { "Requirement" })]
    class RequirementInstruction : ValueProviders.NamedNode
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RequirementInstruction(int numArgs)
        {
            // Same argument-count encoding as the entity functions.
            SetArgumentCount(10 * numArgs + 9);

            // Pushes one value and pops nothing, so the stack grows by one.
            SetResultCount(1); // we have a return value.
        }

        /// <summary>
        /// Do the actual work
        /// </summary>
        /// <param name="context">Execution context</param>
        public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext context, ElementRunSpace blockRunSpace, ElementRunSpace callerRunSpace, ref int stackIndex, Expressions2.ExpressionValue[] valueStack, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, bool reviewing, Properties.IErrorReporter errorReporter)
        {
            // The run space must be an element run space; the value comes from its run context.
            valueStack[stackIndex++] = new Expressions2.ExpressionValue(((ElementRunSpace)objectRunSpace).GetRunContext().CurrentStockRequest);

            return ModelHelpers.Token2.Zero;
        }

        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }

        /// <summary>
        /// Object scope
        /// </summary>
        public override Expressions2.Operand Scope
        {
            get
            {
                // Members are looked up through the blocked-state operand.
                return Expressions2.Operand.BlockedState;
            }
        }
    }
}
