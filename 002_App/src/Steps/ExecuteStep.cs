/*
 * Defines the Execute step. It declares a process reference, a TokenWaitAction defaulting to
 * WaitUntilCompleted, and a flag for copying table row references from the created token, which
 * defaults to true. The flag depends on TokenWaitAction. CreateInstance builds a RunProcessStep
 * for each element.
 */
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using Bindings;
using Constraints;
using Hosting;
using Localization;
using Properties2;
using Resources2;
using Storage;
using Definitions;
using LogExpressions;

namespace Steps
{
    /// <summary>
    /// Represents an execute step, which starts a process for a new token.
    /// The parent token can wait until the started process has completed or continue right away.
    /// </summary>
    [StepCategory("Common Steps")]
    internal class ExecuteStep : Definitions.SingletonStepDefinition<ExecuteStep>
    {
        public ExecuteStep(ServiceContainer services) : base("Execute", services, null)
        {
            SetDescription(ResourceStrings.StepDescriptionExecute());

            // The process reference is typed to ProcessElement, defaults to empty and is marked as
            // not required.
            var process = new ElementReferenceProperty("ProcessName", typeof(ProcessElement))
            {
                DisplayName = ResourceStrings.ExecuteProcessNameDisplayName(),
                Description = ResourceStrings.ExecuteProcessNameDescription(),
                CategoryName = ResourceStrings.CategoryName_ProcessLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            var newTokenWaitAction = new EnumProperty("TokenWaitAction", typeof(ExecuteStepAction))
            {
                DisplayName = ResourceStrings.ExecuteTokenWaitActionDisplayName(),
                Description = ResourceStrings.ExecuteTokenWaitActionDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = ExecuteStepAction.WaitUntilCompleted.ToString()
            };

            // The copy flag has TokenWaitAction as its required property. The EqualTo condition
            // together with a required value of 0 ties the flag to TokenWaitAction having the
            // numeric value 0.
            var copyRows = new BooleanPropertyDefinition("CopyTableRowReferencesFromCreatedToken")
            {
                DisplayName = ResourceStrings.ExecuteCopyCreatedTokensTableRowReferencesDisplayName(),
                Description = ResourceStrings.ExecuteCopyCreatedTokensTableRowReferencesDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultBooleanValue = true
            };
            ((PropertyDefinition)copyRows).RequiredProperty = newTokenWaitAction;
            copyRows.SwitchNumericCondition = SwitchNumericConditions.EqualTo;
            ((PropertyDefinition)copyRows).SetRequiredPropertyValue(0d);

            // The properties are added in this order: process, wait action, copy flag.
            GetRootPropertyGroup().Add(process);
            GetRootPropertyGroup().Add(newTokenWaitAction);
            GetRootPropertyGroup().Add(copyRows);
        }

        public override ObjectInstance CreateInstance(string elementName)
        {
            // The instance type differs from the definition's name, RunProcessStep rather than an
            // ExecuteInstance.
            return new RunProcessStep(elementName, Context);
        }
    }
}
