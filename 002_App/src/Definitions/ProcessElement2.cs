/*
 * Defines the Process element type. Its constructor registers the editable properties, including
 * two repeating groups for input arguments and return values, and three state variables. Instances
 * are ProcessElement objects whose run spaces are StepSequence objects. GetPropertyForLoad maps
 * property names found in older files to their current names before falling back to the base
 * lookup. The static methods marked as element functions let expressions query the run space's
 * token list: counts, first and last tokens, 1-based indexed access, searches by associated object
 * and pending task, and a few deprecated counters.
 */
using AddInLoading;
using AllocationModel;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using Properties2;
using Recording;
using Dorvetec.Containers;
using Storage;
using Tables;
using Xml;
using System;
using System.Collections.Generic;
using ExecutionContext = Calendars.ExecutionContext;

namespace Definitions
{
    class ProcessElement2 : Hosting.ElementDefinition
    {
        /// <summary>
        /// Name of the state reference property inside each input-argument entry. The constructor
        /// uses it, and it is visible to the rest of the assembly.
        /// </summary>
        internal const string InputArgumentStateVariableKey = "InputArgumentStateVariableName";
        public static ProcessElement2 GetDefinition(ServiceContainer model) => ElementDefinition.GetDefinition<ProcessElement2>(model);

        /// <summary>
        /// Registers the element under the name Process. Properties are built first, then added to
        /// the root group, and the state variables are appended last.
        /// </summary>
        public ProcessElement2(ServiceContainer model) : base("Process", model)
        {
            SetDescription(ResourceStrings.ElementDescriptionProcess);

            var triggeringEvent = new LogExpressions.StringProperty("TriggeringEventName")
            {
                DisplayName = ResourceStrings.ProcessTriggeringEventNameDisplayName(),
                Description = ResourceStrings.ProcessTriggeringEventNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                RequiredValue = false,
            };
            // The triggering event name is marked as naming an event and defaults to empty, which means
            // no triggering event.
            triggeringEvent.SetIsEventReference(true);
            triggeringEvent.DefaultString = string.Empty;

            var triggeringEventCondition = new ExpressionProperty("TriggeringEventCondition")
            {
                DisplayName = ResourceStrings.ProcessTriggeringEventConditionDisplayName(),
                Description = ResourceStrings.ProcessTriggeringEventConditionDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };


            var tokenClassName = new DataTable2.TokenClassPropertyDefinition("TokenClassName")
            {
                DisplayName = ResourceStrings.ProcessTokenClassNameDisplayName(),
                Description = ResourceStrings.ProcessTokenClassNameDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = "Token",
            };

            // Each entry of this repeating group is made of the name, description and state
            // reference properties added to its Definitions below. Expansion is turned off for the
            // group and for every child.
            var inputArgument = new RepeatingPropertyDefinition("InputArguments", this)
            {
                DisplayName = ResourceStrings.ProcessInputArgumentsDisplayName(),
                Description = ResourceStrings.ProcessInputArgumentsDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                RequiredValue = false,
            };
            inputArgument.SetSupportsExpansion(false);

            // Only the name is required within an entry; description and state reference may be
            // left empty.
            var inputArgumentName = new IdentifierProperty("InputArgumentName")
            {
                DisplayName = ResourceStrings.ProcessInputArgumentNameDisplayName(),
                Description = ResourceStrings.ProcessInputArgumentNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = true,
            };
            inputArgumentName.SetSupportsExpansion(false);

            var inputArgumentDescription = new PropertyDefinition("InputArgumentDescription")
            {
                DisplayName = ResourceStrings.ProcessInputArgumentDescriptionDisplayName(),
                Description = ResourceStrings.ProcessInputArgumentDescriptionDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            inputArgumentDescription.SetSupportsExpansion(false);

            // Of all the properties defined here, only this one is made assignable and set to use
            // index defaults.
            var inputArgumentStateVariableName = new StateReferenceProperty(InputArgumentStateVariableKey)
            {
                DisplayName = ResourceStrings.ProcessInputArgumentStateVariableNameDisplayName(),
                Description = ResourceStrings.ProcessInputArgumentStateVariableNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            inputArgumentStateVariableName.SetIsAssignable(true);
            inputArgumentStateVariableName.SetSupportsExpansion(false);
            inputArgumentStateVariableName.SetUsesIndexDefaults(true);

            // Children are attached only after each one is configured, and the entry lists them in
            // this order.
            inputArgument.Definitions.Add(inputArgumentName);
            inputArgument.Definitions.Add(inputArgumentDescription);
            inputArgument.Definitions.Add(inputArgumentStateVariableName);

            // Mirrors the input-argument group, except that the third child is an expression whose
            // default text is 0.0 instead of a state reference.
            var returnValues = new RepeatingPropertyDefinition("ReturnValues", this)
            {
                DisplayName = ResourceStrings.ProcessReturnValuesDisplayName(),
                Description = ResourceStrings.ProcessReturnValuesDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                RequiredValue = false,
            };
            returnValues.SetSupportsExpansion(false);

            var returnValueName = new IdentifierProperty("ReturnValueName")
            {
                DisplayName = ResourceStrings.ProcessReturnValueNameDisplayName(),
                Description = ResourceStrings.ProcessReturnValueNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = true,
            };
            returnValueName.SetSupportsExpansion(false);

            var returnValueDescription = new PropertyDefinition("ReturnValueDescription")
            {
                DisplayName = ResourceStrings.ProcessReturnValueDescriptionDisplayName(),
                Description = ResourceStrings.ProcessReturnValueDescriptionDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            returnValueDescription.SetSupportsExpansion(false);

            var returnValueExpression = new ExpressionProperty("ReturnValueExpression")
            {
                DisplayName = ResourceStrings.ProcessReturnValueExpressionDisplayName(),
                Description = ResourceStrings.ProcessReturnValueExpressionDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "0.0",
                RequiredValue = false,
            };
            returnValueExpression.SetSupportsExpansion(false);

            returnValues.Definitions.Add(returnValueName);
            returnValues.Definitions.Add(returnValueDescription);
            returnValues.Definitions.Add(returnValueExpression);

            // default(T) gives the enum's zero value, and ToString turns it into that member's
            // name, or into 0 if no member has that value. Both token-action properties start from
            // that text.
            var tokenActionOnAssociatedObjectDestroyed = new EnumProperty("TokenActionOnAssociatedObjectDestroyed", typeof(Dorvetec.DorvetecEnums.TokenProcessingAction))
            {
                DisplayName = ResourceStrings.ProcessTokenActionOnAssociatedObjectDestroyedDisplayName(),
                Description = ResourceStrings.ProcessTokenActionOnAssociatedObjectDestroyedDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = default(Dorvetec.DorvetecEnums.TokenProcessingAction).ToString()
            };

            var tokenActionOnAssociatedObjectTransferRequested = new EnumProperty("TokenActionOnAssociatedObjectTransferRequested", typeof(Dorvetec.DorvetecEnums.TokenProcessingAction))
            {
                DisplayName = ResourceStrings.ProcessTokenActionOnAssociatedObjectTransferRequestedDisplayName(),
                Description = ResourceStrings.ProcessTokenActionOnAssociatedObjectTransferRequestedDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = default(Dorvetec.DorvetecEnums.TokenProcessingAction).ToString()
            };

            // InitiallyEnabled is an enum over BooleanType, while AllowStepTrace is a plain
            // boolean property. Both default to the text True.
            var initiallyEnabled = new EnumProperty("InitiallyEnabled", typeof(Dorvetec.DorvetecEnums.BooleanType))
            {
                DisplayName = ResourceStrings.ProcessInitiallyEnabledDisplayName(),
                Description = ResourceStrings.ProcessInitiallyEnabledDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = "True",
            };

            var allowStepTrace = new BooleanPropertyDefinition("AllowStepTrace")
            {
                DisplayName = ResourceStrings.ProcessAllowStepTraceDisplayName(),
                Description = ResourceStrings.ProcessAllowStepTraceDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = "True"
            };

            // The root group receives properties in this order. The children of the two repeating
            // groups are reached through their parent and are not added here.
            GetRootPropertyGroup().Add(triggeringEvent);
            GetRootPropertyGroup().Add(triggeringEventCondition);
            GetRootPropertyGroup().Add(tokenClassName);
            GetRootPropertyGroup().Add(inputArgument);
            GetRootPropertyGroup().Add(returnValues);
            GetRootPropertyGroup().Add(tokenActionOnAssociatedObjectDestroyed);
            GetRootPropertyGroup().Add(tokenActionOnAssociatedObjectTransferRequested);
            GetRootPropertyGroup().Add(initiallyEnabled);
            GetRootPropertyGroup().Add(allowStepTrace);

            // TraceFlag and ReturnValue start at 1 through CurrentValue, while Enabled keeps the
            // definition's own initial value. TraceFlag differs from the other two in its third
            // constructor argument, and ReturnValue gets no explicit data type.
            var traceFlag = new StateVariableDefinition("TraceFlag", false, true, Dorvetec.DorvetecEnums.NumericDataType.Boolean) { CurrentValue = 1D };
            var stateVariableEnabled = new StateVariableDefinition("Enabled", false, false, Dorvetec.DorvetecEnums.NumericDataType.Boolean) { Description = ResourceStrings.ProcessEnabledDescription() };
            var stateVariableReturnValue = new StateVariableDefinition("ReturnValue", false, false) { Description = ResourceStrings.ProcessReturnValueDescription(), CurrentValue = 1D };

            // States are appended in the relative order TraceFlag, Enabled, ReturnValue.
            GetStates().AppendState(traceFlag);
            GetStates().AppendState(stateVariableEnabled);
            GetStates().AppendState(stateVariableReturnValue);
        }

        /// <summary>
        /// Every instance this definition creates is private and bound to the definition's Context.
        /// </summary>
        public override ObjectInstance CreateInstance(string name) => new ProcessElement(name, Dorvetec.DorvetecEnums.ElementScope.Private, Context);

        /// <summary>
        /// Despite the name, this calls CreateInstance on the cached ProcessElement2 definition. As
        /// shown above, that builds a new private ProcessElement with the given name rather than
        /// finding an existing one.
        /// </summary>
        public static ProcessElement FindDefinition(string name, ServiceContainer model) => (ProcessElement)ElementDefinition.GetCachedDefinition(typeof(ProcessElement2), model).CreateInstance(name);

        public override Type ElementType => typeof(ProcessElement);

        /// <summary>
        /// The token functions below treat their element argument as a StepSequence, matching this
        /// run-space type.
        /// </summary>
        public override Type RunSpaceType => typeof(StepSequence);

        protected override Type AdditionalPropertiesForSpreadsheetInstanceType => typeof(ProcessElement);

        /// <summary>
        /// Renames legacy schema names by file version, checking the oldest threshold first; the
        /// first match wins. For example, a version 10 file naming
        /// TokenAssociatedObjectDestroyedAction and a version 50 file naming
        /// OnAssociatedObjectDestroyed both resolve to TokenActionOnAssociatedObjectDestroyed. A
        /// version 80 file falls through to the base lookup for every old name.
        /// </summary>
        public override PropertyDefinition GetPropertyForLoad(string schemaName, XmlReadContext readContext)
        {
            if (readContext.GetFileVersion() < 15 && StringExtensions.IsSameIgnoreCaseAlt(schemaName, "TokenAssociatedObjectDestroyedAction"))
                return GetRootPropertyGroup().FindProperty("TokenActionOnAssociatedObjectDestroyed", FactoryFlag.Flag0);

            // Below version 77, the two older OnAssociatedObject names map onto the current
            // token-action properties.
            if (readContext.GetFileVersion() < 77)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(schemaName, "OnAssociatedObjectDestroyed"))
                    return GetRootPropertyGroup().FindProperty("TokenActionOnAssociatedObjectDestroyed", FactoryFlag.Flag0);
                if (StringExtensions.IsSameIgnoreCaseAlt(schemaName, "OnAssociatedObjectTransferRequested"))
                    return GetRootPropertyGroup().FindProperty("TokenActionOnAssociatedObjectTransferRequested", FactoryFlag.Flag0);
            }

            // TriggeringEvent maps to TriggeringEventName only for files below version 79.
            if (readContext.GetFileVersion() < 79)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(schemaName, "TriggeringEvent"))
                    return GetRootPropertyGroup().FindProperty("TriggeringEventName", FactoryFlag.Flag0);
            }

            return base.GetPropertyForLoad(schemaName, readContext);
        }
        /// <summary>
        /// Published under the bare TokensInProcess name; it returns the same count as NumberItems.
        /// </summary>
        [FunctionNamespace("TokensInProcess", 16)]
        [ElementFunction("TokensInProcess")]
        public static double GetTokensInProcess(LogExpressions.ElementRunSpace element, ExecutionContext generalInfo) => GetNumberItems(element, generalInfo);
        /// <summary>
        /// Number of tokens currently held by the process's StepSequence.
        /// </summary>
        [ElementFunction("TokensInProcess.NumberItems")]
        public static double GetNumberItems(LogExpressions.ElementRunSpace element, ExecutionContext generalInfo) => (element as StepSequence).TokenCount();
        /// <summary>
        /// The token is first viewed as an ElementRunSpace so that the conversion to
        /// ExpressionValue defined for run spaces applies.
        /// </summary>
        [ElementFunction("TokensInProcess.FirstItem", ElementReferenceReturnType = typeof(TokenDefinition))]
        public static ExpressionValue GetFirstItem(LogExpressions.ElementRunSpace element, ExecutionContext generalInfo) => (ExpressionValue)(LogExpressions.ElementRunSpace)(element as StepSequence).FirstToken();
        [ElementFunction("TokensInProcess.LastItem", ElementReferenceReturnType = typeof(TokenDefinition))]
        public static ExpressionValue GetLastItem(LogExpressions.ElementRunSpace element, ExecutionContext generalInfo) => (ExpressionValue)(LogExpressions.ElementRunSpace)(element as StepSequence).LastToken();
        [ElementFunction("TokensInProcess.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(TokenDefinition))]
        public static ExpressionValue GetItemAtIndex(LogExpressions.ElementRunSpace element, ExecutionContext generalInfo, ExpressionValue[] parameters)
        {
            var list = element as StepSequence;
            // The index is 1-based, and the int cast truncates toward zero, so an argument of 2.9
            // reads as 2.
            int num = (int)parameters[0].GetNumber();

            // The valid range is 1 to TokenCount; with 3 tokens, index 0 or 4 is out of range. The
            // run context decides whether that returns ExpressionValue.ElementValue or raises a
            // failure report naming the full function path.
            if (list.TokenCount() < num || num < 1)
            {
                if (!(list as LogExpressions.ElementRunSpace).GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
                    return ExpressionValue.ElementValue;

                throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), list.HierarchicalName + ".TokensInProcess.ItemAtIndex"));
            }

            // Converts the 1-based index to the list's 0-based position, so index 1 fetches
            // GetTokenAt(0).
            return (ExpressionValue)(LogExpressions.ElementRunSpace)list.GetTokenAt(num - 1);
        }
        [ElementFunction("TokensInProcess.IndexOfItem", new string[] { "token" })]
        public static double GetIndexOfItem(LogExpressions.ElementRunSpace element, ExecutionContext generalInfo, ExpressionValue[] parameters)
        {
            // Any argument that is not a TokenRunSpace2 becomes null here.
            var token = parameters[0].GetElement() as TokenRunSpace2;

            // Gives the 1-based position, or 0 when the argument is not a token. A token absent
            // from this process gives IndexOfToken plus one, which is also 0 if absence is
            // reported as -1.
            return token != null ? (element as StepSequence).IndexOfToken(token) + 1 : 0;
        }
        [ElementFunction("TokensInProcess.Contains", new string[] { "token" })]
        public static double ContainsToken(LogExpressions.ElementRunSpace element, ExecutionContext generalInfo, ExpressionValue[] parameters)
        {
            var token = parameters[0].GetElement() as TokenRunSpace2;

            // Returns 1 when the token is found and 0 when the argument is not a token or
            // IndexOfToken returns a negative index.
            return token == null || (element as StepSequence).IndexOfToken(token) < 0 ? 0 : 1;
        }
        /// <summary>
        /// Counts tokens whose Waiters collection is non-empty. Each token counts once, however
        /// many waiters it has.
        /// </summary>
        [ElementFunction("TokensInProcess.NumberBlocked")]
        public static double GetNumberBlocked(LogExpressions.ElementRunSpace element, ExecutionContext generalInfo)
        {
            var list = element as StepSequence;
            int num = 0;
            // The using block disposes the enumerator even if the loop throws.
            using (StepSequence.TokenEnumerator enumerator = list.GetTokenEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Waiters.Count > 0)
                        num++;
                }
            }

            return num;
        }
        /// <summary>
        /// Scans forward from the 1-based startIndex for the first token whose ParentOverride is
        /// the given object and whose pending transfer is the given task.
        /// </summary>
        [ElementFunction("TokensInProcess.FirstItemFor", new string[] { "object", "task", "startIndex" }, ElementReferenceReturnType = typeof(TokenDefinition))]
        public static ExpressionValue GetFirstItemFor(LogExpressions.ElementRunSpace element, ExecutionContext generalInfo, ExpressionValue[] parameters)
        {
            var list = element as StepSequence;
            var itemToMatch = parameters[0].GetElement() as ObjectRunSpace;
            var taskToMatch = parameters[1].GetTask();
            // startIndex is truncated by the int cast like the index in ItemAtIndex.
            int startIndex = (int)parameters[2].GetNumber();

            // Unlike ItemAtIndex, an out-of-range startIndex raises the failure report regardless
            // of the run-context setting.
            if (list.TokenCount() < startIndex || startIndex < 1)
                throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), list.HierarchicalName + ".TokensInProcess.FirstItemFor"));

            var token = list.GetTokenAt(startIndex - 1);

            // Follows NextToken until both fields match or the chain ends. An object argument that
            // is not an ObjectRunSpace becomes null and so matches tokens whose ParentOverride is
            // null.
            while (token != null && (token.ParentOverride != itemToMatch || token.GetPendingTransfer() != taskToMatch))
            {
                token = token.NextToken();
            }

            // When the scan runs past the last token, the null token is what gets converted and
            // returned.
            return (ExpressionValue)(LogExpressions.ElementRunSpace)token;
        }
        /// <summary>
        /// Same match as FirstItemFor but walks backward with PreviousToken, so startIndex is the
        /// last position considered. With startIndex 3, positions 3, 2 and 1 are checked in that
        /// order.
        /// </summary>
        [ElementFunction("TokensInProcess.LastItemFor", new string[] { "object", "task", "startIndex" }, ElementReferenceReturnType = typeof(TokenDefinition))]
        public static ExpressionValue GetLastItemFor(LogExpressions.ElementRunSpace element, ExecutionContext generalInfo, ExpressionValue[] parameters)
        {
            var list = element as StepSequence;
            var itemToMatch = parameters[0].GetElement() as ObjectRunSpace;
            var taskToMatch = parameters[1].GetTask();
            int startIndex = (int)parameters[2].GetNumber();

            if (list.TokenCount() < startIndex || startIndex < 1)
                throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), list.HierarchicalName + ".TokensInProcess.LastItemFor"));

            var token = list.GetTokenAt(startIndex - 1);

            while (token != null && (token.ParentOverride != itemToMatch || token.GetPendingTransfer() != taskToMatch))
            {
                token = token.PreviousToken();
            }

            return (ExpressionValue)(LogExpressions.ElementRunSpace)token;
        }

        /// <summary>
        /// Supplies a single TokenItemProvider as this element's table source for expression result
        /// collections.
        /// </summary>
        protected override IEnumerable<ITableSource> BuildExpressionResultCollectionProviders()
        {
            yield return new TokenItemProvider();
        }

        /// <summary>
        /// Deprecated name that returns the same count as TokensInProcess.NumberItems.
        /// </summary>
        [DeprecatedElementFunction("NumberTokensInProcess")]
        public static double CountTokensInProcess(LogExpressions.ElementRunSpace element, ExecutionContext generalInfo) => (element as StepSequence).TokenCount();
        /// <summary>
        /// Counts tokens whose pending transfer equals the given task, whatever object they belong
        /// to.
        /// </summary>
        [DeprecatedElementFunction("TokensInProcess.NumberLinkedToTask", new string[] { "task" })]
        public static double CountLinkedToTask(LogExpressions.ElementRunSpace element, ExecutionContext generalInfo, ExpressionValue[] parameters)
        {
            var list = element as StepSequence;
            var taskToMatch = parameters[0].GetTask();
            int result = 0;
            using (StepSequence.TokenEnumerator enumerator = list.GetTokenEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.GetPendingTransfer() == taskToMatch)
                        result++;
                }
            }

            return result;
        }
        [DeprecatedElementFunction("TokensInProcess.NumberLinkedToObject", new string[] { "object", "includeTasks" })]
        public static double CountLinkedToObject(LogExpressions.ElementRunSpace element, ExecutionContext generalInfo, ExpressionValue[] parameters)
        {
            var list = element as StepSequence;
            var itemToMatch = parameters[0].GetElement() as ObjectRunSpace;
            // includeTasks counts as true only when strictly above 0. So 0 or a negative value
            // restricts the count to tokens with no pending transfer.
            bool flag = parameters[1].GetNumber() > 0;
            int num = 0;
            using (StepSequence.TokenEnumerator enumerator = list.GetTokenEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TokenRunSpace2 current = enumerator.Current;
                    // A token counts when it belongs to the given object and either includeTasks
                    // is on or it has no pending transfer.
                    if (current.ParentOverride == itemToMatch && (flag || current.GetPendingTransfer() == null))
                        num++;
                }
            }

            return num;
        }

        /// <summary>
        /// Carries a single string. The value passed to the constructor is returned unchanged by
        /// GetEventName.
        /// </summary>
        public class ProcessEventArgs : EventArgs
        {
            readonly string _eventName;
            public ProcessEventArgs(string changeTraceFlagTo) => _eventName = changeTraceFlagTo;

            public string GetEventName() => _eventName;
        }
    }
}
