/*
 * Assigns an expression value to a state variable, but only after two checks pass. The value's
 * result type must convert to the variable's type, and an element reference must match the
 * variable's state definition. On a mismatch it reports a property error and returns without
 * assigning. Otherwise it writes a trace line if tracing is on, warns when the owning population
 * agent is a static parent, and then sets the value.
 */
using Dorvetec;
using AllocationModel;
using Calendars;
using Definitions;
using Expressions2;
using Localization;
using LogExpressions;
using ModelHelpers;
using Properties2;
using Textures;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Properties
{
    /// <summary>
    /// Provides methods to assign an expression value to a state variable, checking that the value
    /// is compatible with the state variable and tracing the assignment.
    /// </summary>
    static class StateAssignmentHelper
    {
        /// <summary>
        /// Assigns the given value to the given state variable.
        /// </summary>
        /// <param name="token">the token performing the assignment</param>
        /// <param name="statePropertyInstance">the property that references the state variable</param>
        /// <param name="variable">the state variable being assigned</param>
        /// <param name="value">the value being assigned</param>
        public static void AssignStateVariable(
            TokenRunSpace2 token,
            ElementHandle<ModelElements.ConnectionArgument> statePropertyInstance,
            VariableBinding variable,
            ExpressionValue value)
        {
            // A variable whose status is not the default is skipped silently, with no error, trace
            // or assignment.
            if (variable.GetStatus() != default)
                return;
            if (!ExpressionValue.CanConvert(value.ResultType, variable.ResultType))
            {
                TokenRunSpace2 errorToken = token;
                PropertyInstance property = statePropertyInstance.GetTarget();
                string format = ResourceStrings.ErrorRuntimeStateAssignmentDataTypeMismatchException();
                object[] args = new object[] {
                    variable.QualifiedName((ExecutionContext)token),
                    variable.ResultType.ToString(),
                    value.ToString(),
                    value.ResultType.ToString() };
                ErrorReporter.ReportPropertyError((ExecutionContext)errorToken, property, string.Format(format, args));
                return;
            }
            if (variable.ResultType == ExpressionResultType.ElementReference)
            {
                ElementRunSpace elementInstance = value.GetElement();
                // The definition check runs only when both the element and StateDefinition are
                // non-null, so a null element reference passes through to assignment.
                if (elementInstance != null && variable.StateDefinition != null && !DefinitionMatcher.IsDefinitionMatch(elementInstance, variable.StateDefinition))
                {
                    TokenRunSpace2 errorToken = token;
                    PropertyInstance property = statePropertyInstance.GetTarget();
                    string format = ResourceStrings.ErrorRuntimeStateAssignmentDataTypeMismatchException();
                    object[] args = new object[] {
                        variable.QualifiedName((ExecutionContext)token),
                        variable.StateDefinition.Name,
                        value.ToString(),
                        elementInstance.ElementDefinition.definition.Name };
                    ErrorReporter.ReportPropertyError((ExecutionContext)errorToken, property, string.Format(format, args));
                    return;
                }
            }

            // The trace runs before SetTypedValue, so rhsLabel shows the old value while
            // newUnitsLabel shows the new one.
            if (token.TraceFlag)
            {
                string newUnitsLabel, rhsLabel;
                string unitsLabel = null;
                // For the default result type, both values are scaled to display units. A unit
                // suffix is added only when the variable's unit is not the default, and unitsLabel
                // stays null otherwise.
                if (value.ResultType == default(ExpressionResultType))
                {
                    Dorvetec.DorvetecEnums.UnitType type = variable.Unit;
                    newUnitsLabel = ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(value.GetNumber(), type).ToString();
                    rhsLabel = ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(variable.TypedValue.GetNumber(), type).ToString();
                    if (type != default(Dorvetec.DorvetecEnums.UnitType))
                        unitsLabel = " " + ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(type);
                }
                else
                {
                    newUnitsLabel = value.ToString();
                    rhsLabel = variable.TypedValue.ToString();
                }
                string newValueLabel = string.Format(
                               ResourceStrings.RuntimeStateAssignmentAssigningValue(),
                               variable.QualifiedName((ExecutionContext)token),
                               newUnitsLabel,
                               rhsLabel,
                               unitsLabel);
                token.traceMethod(token, ScopeKind.Scope0, newValueLabel);
            }
            PopulationAgent agent = variable.Variable.GetRunSpace() as PopulationAgent;
            // The warning does not stop the assignment. Its key embeds the agent's
            // HierarchicalName, so each agent gets a distinct warning identity.
            if (agent != null && agent.IsAgentPopulationStaticParent)
                ((ElementRunSpace)token).GetRunContext().runtimeWarningHandler(
                    token.ParentRunSpace,
                    new RuntimeWarning("RuntimeStateAssignment_StateVariableParentIsEntityTypeInstance_" + agent.HierarchicalName),
                    token,
                    ResourceStrings.Warning_RuntimeStateAssignment_StateVariableParentIsEntityTypeInstance_Heading,
                    string.Format(ResourceStrings.Warning_RuntimeStateAssignment_StateVariableParentIsEntityTypeInstance_Content, agent.HierarchicalName, variable.QualifiedName((ExecutionContext)token)),
                    null);
            // This is reached only after every check has passed.
            variable.SetTypedValue(value);
        }
    }
}
