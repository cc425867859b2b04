/*
 * Defines the Assign step, which sets state variables to evaluated expressions. The definition has
 * one top-level state variable and value, plus a repeating Assignments group. Each row of the
 * group carries a variable, a value and a skip condition. Execute performs the top-level
 * assignment first, then each row in order through the shared private Execute, then leaves by the
 * primary exit. While running the rows it warns once if a breakpoint became pending during this
 * step. Static routing reports Primary2 when the step has nothing to assign.
 */
using System;
using Dorvetec.Containers;
using Resources2;
using Constraints;
using Localization;
using ModelElements;
using Properties2;
using LogExpressions;
using Storage;
using Bindings;
using Tables;
using AllocationModel;
using Calendars;
using Descriptors;
using Properties;
using Expressions2;
using StateReferenceProperty = Definitions.StateReferenceProperty;

namespace AddInLoading
{
    #region Definition

    [StepCategory("Common Steps")]
    internal class AssignStep : Definitions.SingletonStepDefinition<AssignStep>
    {
        public AssignStep(ServiceContainer services) : base("Assign", services, default(ValueTuple<string, string, string>?))
        {
            SetDescription(ResourceStrings.StepDescriptionAssign());
			
			// properties
			var stateVariableNameProp = new StateReferenceProperty("StateVariableName")
			{
				DisplayName = ResourceStrings.AssignStateVariableNameDisplayName(),
				Description = ResourceStrings.AssignStateVariableNameDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
			};
			// The variable is marked assignable so it can be the target of the assignment.
			stateVariableNameProp.SetIsAssignable(true);
            
			var newValueProp = new ExpressionProperty("NewValue")
			{
                DisplayName = ResourceStrings.AssignNewValueDisplayName(),
                Description = ResourceStrings.AssignNewValueDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "0.0",
                RequiredValue = false,
			};
			// The new value takes its unit type from the chosen state variable property.
			newValueProp.SetUnitTypeProperty(stateVariableNameProp);

			//Add repeated group assignments
			var assignmentsGroupProp = new RepeatingPropertyDefinition("Assignments", this)
			{
                DisplayName = ResourceStrings.AssignAssignmentsDisplayName(),
                Description = ResourceStrings.AssignAssignmentsDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                RequiredValue = false
			};

			var groupPropDefinition1 = new PropertyGroup() { Name = ResourceStrings.CategoryName_BasicLogic, Description = ResourceStrings.CategoryName_BasicLogic, InitiallyExpanded = true };
			var groupPropDefinition2 = new PropertyGroup() { Name = ResourceStrings.CategoryName_AdvancedOptions, Description = ResourceStrings.CategoryName_AdvancedOptions, InitiallyExpanded = false };

			assignmentsGroupProp.Definitions.AddGroup(groupPropDefinition1);
			assignmentsGroupProp.Definitions.AddGroup(groupPropDefinition2);

			var propassignmentsStateVariableName = new StateReferenceProperty("AssignmentsStateVariableName")
			{
				DisplayName = ResourceStrings.AssignStateVariableNameDisplayName(),
				Description = ResourceStrings.AssignStateVariableNameDescription(),
				CategoryName = groupPropDefinition1.Name,
				DefaultString = string.Empty,
				RequiredValue = false,
			};
			propassignmentsStateVariableName.SetIsAssignable(true);

			var propassignmentsNewValue = new ExpressionProperty("AssignmentsNewValue")
			{
				DisplayName = ResourceStrings.AssignNewValueDisplayName(),
				Description = ResourceStrings.AssignNewValueDescription(),
				CategoryName = groupPropDefinition1.Name,
				DefaultString = "0.0",
				RequiredValue = false,
			};
			propassignmentsNewValue.SetUnitTypeProperty(propassignmentsStateVariableName);

			var propskipAssignmentCondition = new ExpressionProperty("AssignmentsSkipAssignmentCondition")
			{
				DisplayName = ResourceStrings.AssignSkipAssignmentConditionDisplayName(),
				Description = ResourceStrings.AssignSkipAssignmentConditionDescription(),
				CategoryName = groupPropDefinition2.Name,
				DefaultString = string.Empty,
				RequiredValue = false,
			};

			// The private Execute reads row columns by position: 0 is the variable, 1 the value
			// and 2 the skip condition. This Add order must therefore match those CreateHandle
			// indices.
			assignmentsGroupProp.Definitions.Add(propassignmentsStateVariableName);
			assignmentsGroupProp.Definitions.Add(propassignmentsNewValue);
			assignmentsGroupProp.Definitions.Add(propskipAssignmentCondition);

			GetRootPropertyGroup().Add(stateVariableNameProp);
            GetRootPropertyGroup().Add(newValueProp);
			GetRootPropertyGroup().Add(assignmentsGroupProp);
		}

        public override ObjectInstance CreateInstance(string name)
        {
            return new AssignInstance(name, Context);
        }
    }
    #endregion
    #region Step
    internal class AssignInstance : Definitions.SeededDefinitionBase<AssignStep>
    {
        private ConnectionArgument stateVariableNamePropertyInstance;
        private NumericExpression newValuePropertyInstance;
		private RepeatGroup assignmentsPropertyInstance;

		public AssignInstance(string name, ServiceContainer services) : base(name, services)
        {
        }

        protected override void BindToPropertyInstances()
        {
            stateVariableNamePropertyInstance = (object)propertyGroup.Find(pd => pd.Name == "StateVariableName", FactoryFlag.Flag0) as ConnectionArgument;
            newValuePropertyInstance = (object)propertyGroup.Find(pd => pd.Name == "NewValue", FactoryFlag.Flag0) as NumericExpression;
			assignmentsPropertyInstance = (object)propertyGroup.Find(pd => pd.Name == "Assignments", FactoryFlag.Flag0) as RepeatGroup;

			base.BindToPropertyInstances();
        }

        public ConnectionArgument GetStateVariableNameProperty()
        {
            return stateVariableNamePropertyInstance;
        }

        public NumericExpression GetNewValueProperty()
        {
            return newValuePropertyInstance;
        }

        /// <summary>
        /// Returns the Assignments repeat group. Execute and GetStaticExitRoutingFor use it for row
        /// counts and row scopes.
        /// </summary>
        public RepeatGroup GetSkipAssignmentConditionProperty()
        {
            return assignmentsPropertyInstance;
        }

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
			// The top-level assignment runs first, with an empty skip handle so it is never
			// skipped, and with index -1 because it is not a row.
			Execute(token, new ElementHandle<ConnectionArgument>(GetStateVariableNameProperty()), new ElementHandle<NumericExpression>(GetNewValueProperty()), ElementHandle<NumericExpression>.Empty, -1);

			var hasWarned = false;
			Calendar modelContext = token.GetModelContext();
			// Captured after the top-level assignment, so a break that was already pending at this
			// point never triggers the warning below.
			var hadPendingBreak = modelContext.HasPendingResult();

            for (int i = GetSkipAssignmentConditionProperty().GetRowCount(token, token.ParentRunSpace, (ElementRunSpace)null), j = 0; j < i; j++) // j is index used in case multiple assignments exists
            {
				// Checked at the start of each row, so a break raised by row j is reported before
				// row j+1 runs. For example, with rows 0, 1 and 2, a break from row 0 is warned at
				// j=1, and hasWarned stops a second warning at j=2. A break from the last row is
				// never reported.
				if (modelContext.HasPendingResult() && !hasWarned && !hadPendingBreak)
				{
					hasWarned = true;
					// The location is "[Unkown]" unless the pending result is a BreakpointItem,
					// whose Location is then used.
					var breakpointLocation = (modelContext.PendingResult as BreakpointItem)?.Location ?? "[Unkown]";
					if (modelContext.PendingResult is ModelStep)
					{
						var processStep = modelContext.PendingResult as ModelStep;
						// For a pending ModelStep, the format puts the container's instance name
						// first and the step name second, giving "Container.Step".
						breakpointLocation = string.Format("{1}.{0}", processStep.InstanceName, processStep.Container.InstanceName);
					}

					((ElementRunSpace)token).GetRunContext().runtimeWarningHandler(token.ParentOverride, new RuntimeWarning("InlineProcessBreakpointProblem"), token, ResourceStrings.WarningBreakpointBeforeLastAssignmentHeading(), string.Format(ResourceStrings.WarningBreakpointBeforeLastAssignmentContent(), InstanceName, token.GetOwner().HierarchicalName, breakpointLocation), (string)null);
				}

                using (ResolutionScope counterpartContext = GetSkipAssignmentConditionProperty().CreateRowScope(j, token, token.ParentRunSpace, (ElementRunSpace)null, StatisticsOption.Option0))
                {
                    // Each row is passed to the shared private Execute with its row index, so row
                    // expressions resolve against that row.
                    Execute(token, counterpartContext.CreateHandle<ConnectionArgument>(0), counterpartContext.CreateHandle<NumericExpression>(1), counterpartContext.CreateHandle<NumericExpression>(2), j);
				}
            }

			PrimaryExit.Execute(token, false);
        }

        /// <summary>
        /// Shared by the top-level assignment and every row. It returns quietly when the row is
        /// skipped or the variable does not resolve.
        /// </summary>
        private void Execute(Definitions.TokenRunSpace2 token, ElementHandle<ConnectionArgument> stateVariableNamePropertyInstance, ElementHandle<NumericExpression> newValuePropertyInstance, ElementHandle<NumericExpression> skipAssignmentConditionPropertyInstance, int index)
        {
            // The skip test only applies when the handle has a target, and then only a value above
            // zero skips.
            if (skipAssignmentConditionPropertyInstance.HasTarget() && (double)skipAssignmentConditionPropertyInstance.Resolve(token, token.ParentRunSpace, index) > 0d)
            {
                return;
            }

            VariableBinding stateVariableNameVal = ElementResolver.ResolveStateByProperty(token, stateVariableNamePropertyInstance, index);
            // Any status other than zero leaves the variable unassigned, with no error raised
            // here.
            if ((int)stateVariableNameVal.GetStatus() != 0)
            {
				return;
            }

            Expressions2.ExpressionValue newValue = newValuePropertyInstance.Resolve(token, token.ParentRunSpace, index);
			// The assignment is delegated to StateAssignmentHelper together with the handle, so
			// the helper can see which property named the variable.
			StateAssignmentHelper.AssignStateVariable(token, stateVariableNamePropertyInstance, stateVariableNameVal, (ExpressionValue)newValue);
        }

		/// <summary>
		/// Reports Primary2 only when the top-level variable is blank for the test entity and there
		/// are no assignment rows. A DorvetecRuntimeException from either check falls through to
		/// the base routing.
		/// </summary>
		protected internal override ModelStep.StaticExitRouting GetStaticExitRoutingFor(ObjectRunSpace testEntity)
		{
			try
			{
				if (((PropertyInstance)GetStateVariableNameProperty()).IsBlank(testEntity)
					&& GetSkipAssignmentConditionProperty().GetRowCount((ExecutionContext)null, testEntity, (ElementRunSpace)null) == 0)
					return ModelStep.StaticExitRouting.Primary2;
			}
			catch (GalteZa.DorvetecRuntimeException)
			{
			}
			return base.GetStaticExitRoutingFor(testEntity);
		}
	}
    #endregion
}
