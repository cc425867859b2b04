/*
 * Reads a property value from the element or row on the value stack, optionally followed by one
 * index that picks an agent from a population. Evaluate resolves the base value to a row and run
 * space through an ArgumentScope and evaluates the property instance at the property's index in
 * that row. It then checks element references against the property's object type, converts numbers
 * to the target unit and applies the index. The parameter count is raised during parsing through
 * IncrementParameterCount, which also sets the stack result count. Evaluate, the scope and the
 * infix text all depend on that count.
 */
using System;
using AllocationModel;
using Calendars;
using Expressions2;
using Hosting;
using Localization;
using ModelHelpers;
using Properties;
using Properties2;
using Storage;
using Textures;
using UnitProperties;
using Xml;
using NumericProperty = ModelElements.NumericProperty;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Expressions
{
    internal class PropertyReferenceExpression : Operation, IParameterCountable
    {
        private readonly PropertyDefinition property;

        /// <summary>
        /// Null when the property is not numeric, so only numeric properties are considered for
        /// unit conversion.
        /// </summary>
        private readonly NumericProperty numericProperty;

        private int parameterCount;

        public PropertyDefinition GetProperty() { return this.property; }

        public PropertyReferenceExpression(PropertyDefinition property, int level)
        {
            this.property = property;
            this.numericProperty = this.property as NumericProperty;
            this.SetArgumentCount(10 * level + 9);
            this.SetResultCount(0);
        }

        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace entityRunSpace, LogExpressions.ElementRunSpace callerRunSpace, ref int stackSize, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnitType, int targetUnit, UnitConversions unitConversions, bool evaluationFlag, IErrorReporter errorReporter)
        {
            int top = stackSize - 1;
            // With no index the base value is the top slot; with one index it is one slot below,
            // so stackSize 4 puts the base at index 2 and the agent number at 3.
            int baseIndex = top - this.parameterCount;
            int resultIndex = top;
            ElementRunSpace valueElement = null;
            Bindings.TableRow row = null;
            ObjectRunSpace rowRunSpace = null;

            ExpressionValue baseValue = valueStack[baseIndex];
            int rowIndex = -1;

            if (baseValue.ResultType == Dorvetec.ExpressionResultType.ElementReference)
            {
                valueElement = baseValue.GetElement();
            }

            // The scope is disposed when the using block ends, after the result has been written,
            // so the row and run space are used only inside it.
            using (ArgumentScope scope = baseValue.ResolveRowRun(context, objectRunSpace, entityRunSpace, this.property.PropertyIndex, errorReporter))
            {
                row = scope.PropertyGroup;
                rowRunSpace = scope.PropertyParentRunSpace;
                rowIndex = scope.RGRowIndex;

                if (row != null)
                {
                    PropertyInstance instance = row[this.property.PropertyIndex];

                    // A run space that has a parent is replaced by that parent. A null one takes
                    // the element from the base value, which is itself null when the base is not
                    // an element reference.
                    if (entityRunSpace != null && entityRunSpace.ParentRunSpace != null)
                    {
                        entityRunSpace = entityRunSpace.ParentRunSpace;
                    }
                    else if (entityRunSpace == null)
                    {
                        entityRunSpace = valueElement;
                    }

                    // Row references evaluate with no entity run space at all, overriding the
                    // choices above.
                    if (baseValue.IsRowReference())
                    {
                        entityRunSpace = null;
                    }

                    ExpressionValue value = (ExpressionValue)instance.Evaluate(context, rowRunSpace, entityRunSpace, callerRunSpace, evaluationFlag, rowIndex);

                    // Additional correctness check on dynamic objects types
                    if (this.property.ElementReferenceValueType is ObjectDefinition && value.ResultType == Dorvetec.ExpressionResultType.ElementReference)
                    {
                        // The check applies only when the property is typed to an object
                        // definition and the value is an element. Any inheritance relation other
                        // than Gamma is reported, but the value is still used.
                        ObjectDefinition propertyDefinition = this.property.ElementReferenceValueType as ObjectDefinition;
                        ObjectDefinition valueDefinition = value.GetElement()?.ElementDefinition.Definition as ObjectDefinition;

                        // A value element without an object definition skips the check.
                        if (valueDefinition != null && valueDefinition.GetInheritanceRelation(propertyDefinition) != ObjectDefinition.DefinitionRelation.Gamma)
                        {
                            errorReporter.ReportError(
                                String.Format(
                                    ResourceStrings.ErrorDifferentTypeFromProperty(),
                                    propertyDefinition?.Name,
                                    valueDefinition.Name),
                                context,
                                objectRunSpace,
                                callerRunSpace);
                        }
                    }

                    // The unit type is resolved against the instance's owning row, so the same
                    // property can be converted in one row and not in another.
                    if (value.ResultType == Dorvetec.ExpressionResultType.Number && this.numericProperty != null && this.numericProperty.ResolveUnitType(instance.OwningRow) != Dorvetec.DorvetecEnums.UnitType.None)
                    {
                        value = new ExpressionValue(ComponentExtensions.UnitConversions.FromBaseUnits(targetUnitType, targetUnit, unitConversions, value.GetNumber()));
                    }

                    // One index means one extra slot: the agent number is popped and the result
                    // moves down into the base slot.
                    if (this.parameterCount == 1)
                    {
                        int agentNumber = (int)valueStack[stackSize - 1].GetNumber();
                        --stackSize;
                        --resultIndex;
                        PopulationAgent agent = null;
                        if (value.ResultType == Dorvetec.ExpressionResultType.ElementReference)
                        {
                            agent = value.GetElement() as PopulationAgent;
                            if (agent != null)
                            {
                                // Agent numbers are 1-based. With three agents, 1 to 3 pick
                                // Agents[0] to Agents[2], while 0 or 4 are reported; for 4 the
                                // message gives the number and the count 3.
                                int agentIndex = agentNumber - 1;
                                // Only a static parent of an agent population has agents here; any
                                // other agent counts as zero and gets the no-agents message.
                                int agentCount = agent.IsAgentPopulationStaticParent ? agent.GetDisplayPath().Agents.Count : 0;
                                if (agentIndex >= 0 && agentIndex < agentCount)
                                {
                                    value = (ExpressionValue)agent.GetDisplayPath().Agents[agentIndex];
                                }
                                else
                                {
                                    if (agentCount == 0)
                                    {
                                        errorReporter.ReportError(String.Format(ResourceStrings.ErrorInvalidIndexIntoAgentsNoAgents(), agentNumber), context, objectRunSpace, callerRunSpace);
                                    }
                                    else
                                    {
                                        errorReporter.ReportError(String.Format(ResourceStrings.ErrorInvalidIndexIntoAgentsIndexInvalid(), agentNumber, agentCount), context, objectRunSpace, callerRunSpace);
                                    }
                                }
                            }
                        }
                        // This covers both a value that is not an element and an element that is
                        // not a PopulationAgent. In every failing case the unindexed value is
                        // still written below.
                        if (agent == null)
                        {
                            errorReporter.ReportError(ResourceStrings.ErrorInvalidIndexIntoAgentsNotAnAgent(), context, objectRunSpace, callerRunSpace);
                        }
                    }
                    valueStack[resultIndex] = value;
                }
                else
                {
                    // With no row, nothing is written and the index is not popped.
                    errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), context, objectRunSpace, callerRunSpace);
                }

                return Token2.Zero;
            }
        }

        public override bool MakesPropertyReference(PropertyDefinition otherProperty)
        {
            return this.property == otherProperty;
        }

        public override bool MakesPropertyReference(string name, Type type)
        {
            // A match needs both a case-insensitive name match and the exact runtime type of the
            // property, so subclasses do not match.
            return this.property != null && ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, this.property.Name) && this.property.GetType() == type;
        }

        public override Operand Scope
        {
            get
            {
                // The scope is chosen in this order: an explicit expression scope, then Unassigned
                // for properties that accept any element, then the referenced element type, then
                // the base scope.
                if (this.property.ExpressionScope != null)
                {
                    return (Operand)this.property.ExpressionScope;
                }

                if (this.property.ElementReferenceValueIsAnyElement)
                {
                    return Operand.Unassigned();
                }

                ElementDefinition definition = this.property.ElementReferenceValueType;

                if (definition != null)
                {
                    return Operand.FromSource(definition);
                }
                return base.Scope;
            }
        }
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            return JoinNames(popFunc, () =>
            { 
                string name = this.property.Name;
                string error = string.Empty;
                // Names that are not valid once spaces are stripped are wrapped in backticks, and
                // an indexed reference renders as name[index] using the next popped operand.
                if (!NameValidator.IsValidName(SpaceStripper.StripSpaces(name), false, ref error, false))
                {
                    name = Support.StringExtensions.WrapInBackticks(name);
                }
                return parameterCount == 1 ? string.Format("{0}[{1}]", name, popFunc()) : name;
            });
        }

        /// <summary>
        /// One index is allowed only when the property's type reaches the context's definition from
        /// GetDefinition().
        /// </summary>
        private int AllowedIndexCount()
        {
            ObjectDefinition definition = this.property.ElementReferenceValueType as ObjectDefinition;
            if (definition != null && definition.Context != null && definition.GetInheritanceRelation(ObjectDefinition.GetDefinition(definition.Context)) == ObjectDefinition.DefinitionRelation.Gamma)
            {
                return 1;
            }

            return 0;
        }

        public string IncrementParameterCount()
        {
            this.parameterCount++;
            // Each index slot adds one pop, so the result count is set to -1 on every call,
            // including a call that returns an error.
            this.SetResultCount(-1);
            // With one allowed index, the first call returns null and the second returns the
            // error; with none allowed, the first call already returns it.
            return this.parameterCount > this.AllowedIndexCount() ? ResourceStrings.ErrorInvalidNumberOfParameters() : null;
        }

        public int ParameterCount => this.parameterCount;
        public int NumberRequiredParameters => 0;
    }
}
