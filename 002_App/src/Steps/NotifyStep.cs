/*
 * Defines a step that emits a user message at run time as a trace line, a runtime warning or a
 * runtime error, depending on its notification type. The definition declares four properties, and
 * each step instance binds them by name. Execute then checks the optional condition and evaluates
 * the heading and the content. GetStaticExitRoutingFor reports Primary2 routing ahead of time in
 * three cases: both messages are blank, warnings are switched off in the run settings, or a text
 * message would be shown in experiment mode.
 */
using System;

using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;

using App.Experiments;
using AllocationModel;
using Bindings;
using ComponentExtensions;
using Constraints;
using Expressions2;
using Localization;
using Properties2;
using Resources2;
using Storage;
using Tables;
using LogExpressions;

namespace Steps
{
    [StepCategory("Regular")]
    class NotifyDefinition : Definitions.SingletonStepDefinition<NotifyDefinition>
    {
        /// <summary>
        /// A null third base argument gives this step only its primary exit, which Execute always
        /// takes whether or not a message was sent.
        /// </summary>
        public NotifyDefinition(ServiceContainer p_Factory)
            : base("Notify", p_Factory, null)
        {
            this.SetDescription(ResourceStrings.StepDescriptionNotify());

            // Notify for runtime messages and errors.
            EnumProperty failure = new EnumProperty("NotificationType", typeof(NotificationType))
            {
                Description = ResourceStrings.NotifyNotificationTypeDescription(),
                DisplayName = ResourceStrings.NotifyNotificationTypeDisplayName(),
                DefaultString = NotificationType.Text.ToString(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic
            };

            // Heading and content are optional string-format expressions with empty defaults; when
            // both are blank, static routing returns Primary2.
            ExpressionProperty messageHeading = new ExpressionProperty("MessageHeading")
            {
                Description = ResourceStrings.NotifyMessageHeadingDescription(),
                DisplayName = ResourceStrings.NotifyMessageHeadingDisplayName(),
                DataFormat = Dorvetec.DataFormat.String,
                DefaultString = string.Empty,
                RequiredValue = false,
                CategoryName = ResourceStrings.CategoryName_BasicLogic
            };

            ExpressionProperty messageContent = new ExpressionProperty("MessageContent")
            {
                Description = ResourceStrings.NotifyMessageContentDescription(),
                DisplayName = ResourceStrings.NotifyMessageContentDisplayName(),
                DataFormat = Dorvetec.DataFormat.String,
                DefaultString = string.Empty,
                RequiredValue = false,
                CategoryName = ResourceStrings.CategoryName_BasicLogic
            };

            // NotifyCondition has no data format and an empty default, and Execute treats a
            // missing value as permission to notify.
            ExpressionProperty notifyCondition = new ExpressionProperty("NotifyCondition")
            {
                Description = ResourceStrings.NotifyNotifyConditionDescription(),
                DisplayName = ResourceStrings.NotifyNotifyConditionDisplayName(),
                RequiredValue = false,
                DefaultString = string.Empty,
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions

            };

            GetRootPropertyGroup().Add(failure);
            GetRootPropertyGroup().Add(messageHeading);
            GetRootPropertyGroup().Add(messageContent);
            GetRootPropertyGroup().Add(notifyCondition);
        }

        public override ObjectInstance CreateInstance(string p_Name)
        {
            return new NotifyStep(p_Name, Context);
        }
    }

    class NotifyStep : Definitions.SeededDefinitionBase<NotifyDefinition>
    {
        EnumGridProperty failure;
        NumericExpression messageHeading;
        NumericExpression messageContent;
        NumericExpression notifyCondition;

        public NotifyStep(string p_Name, ServiceContainer p_Factory) : base(p_Name, p_Factory)
        {
        }

        protected override StepTraceLevel DefaultStepTraceLevel
        {
            get { return StepTraceLevel.Always; }
        }

        /// <summary>
        /// Fields are matched to the definition's property names; the field called failure holds
        /// the NotificationType property.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            failure = propertyGroup.Find(item => item.Name == "NotificationType", FactoryFlag.Flag0) as EnumGridProperty;
            messageHeading = propertyGroup.Find(item => item.Name == "MessageHeading", FactoryFlag.Flag0) as NumericExpression;
            messageContent = propertyGroup.Find(item => item.Name == "MessageContent", FactoryFlag.Flag0) as NumericExpression;
            notifyCondition = propertyGroup.Find(item => item.Name == "NotifyCondition", FactoryFlag.Flag0) as NumericExpression;
            
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetNotificationType()
        {
            return failure;
        }

        public NumericExpression GetMessageHeading()
        {
            return messageHeading;
        }

        public NumericExpression GetMessageContent()
        {
            return messageContent;
        }

        public NumericExpression GetNotifyCondition()
        {
            return notifyCondition;
        }

        /// <summary>
        /// When NotifyCondition has no value, HasValueFor returns 0.0 and the message is always
        /// sent. Otherwise it is sent only when the condition evaluates above 0: a condition of 0
        /// or -1 suppresses it, and 1 allows it.
        /// </summary>
        public override void Execute(Definitions.TokenRunSpace2 executionContext)
        {
            // We support optional condition of notification because of composite steps that call this step and need
            // to only notifiy under specific circumstances.
            if (notifyCondition.HasValueFor(executionContext, executionContext.ParentRunSpace) == 0.0
                || (double)notifyCondition.EvaluateValue(executionContext, executionContext.ParentRunSpace, true) > 0)
            {
                var probSeverity = (NotificationType)failure.GetEnumValue(executionContext, executionContext.ParentRunSpace);

                // Get the expressions.
                ExpressionValue result = (ExpressionValue)messageHeading.EvaluateValue(executionContext, executionContext.ParentRunSpace, true);
                // A message is kept only when it evaluates to a string; any other result type
                // becomes null, which the Text case skips and the Error case treats as empty.
                string heading = (result.ResultType == Dorvetec.ExpressionResultType.String) ? result.GetString() : null;

                result = (ExpressionValue)messageContent.EvaluateValue(executionContext, executionContext.ParentRunSpace, true);
                string content = (result.ResultType == Dorvetec.ExpressionResultType.String) ? result.GetString() : null;

                switch (probSeverity)
                {
                    // Text messages go only to the trace, and only when tracing is on; an empty
                    // heading or content is not traced.
                    case NotificationType.Text:
                        {
                            if (executionContext.TraceFlag)
                            {
                                if (!String.IsNullOrEmpty(heading)) executionContext.traceMethod(executionContext, ScopeKind.Scope0, heading);
                                if (!String.IsNullOrEmpty(content)) executionContext.traceMethod(executionContext, ScopeKind.Scope0, content);
                            }
                        }
                        break;

                    case NotificationType.Warning:
                        {
                            // The warning is keyed by the owner's hierarchical name joined to this
                            // step's instance name with a dot, so steps with the same instance
                            // name under different owners get distinct warning names.
                            RuntimeWarning name = new RuntimeWarning(executionContext.GetOwner().HierarchicalName + "." + this.InstanceName);
                            executionContext.runtimeWarningHandler(executionContext.ParentRunSpace, name, executionContext, heading, content, null);
                        }
                        break;

                    case NotificationType.Error:
                        {
                            // Heading and content are separated by two new lines only when both
                            // are non-empty. A heading of A with content B gives A, a blank line,
                            // then B. A null heading with content B gives just B, because
                            // appending a string to null in C# yields that string.
                            string txt = heading;
                            if (!String.IsNullOrEmpty(heading) && !String.IsNullOrEmpty(content)) txt += System.Environment.NewLine + System.Environment.NewLine;
                            txt += content;
                            // The error is attributed to the token's element definition rather
                            // than to a named warning.
                            executionContext.runtimeErrorHandler(executionContext, (ObjectInstance)executionContext.ElementDefinition, null, txt, null);
                        }
                        break;
                }
            }

            PrimaryExit.Execute(executionContext, false);
        }

        /// <summary>
        /// The checks compare the notification type's expression text with enum names, ignoring
        /// case, rather than an evaluated value. An expression that only yields Warning at run time
        /// therefore does not match here. Only DorvetecRuntimeException is caught; it falls back to
        /// base routing.
        /// </summary>
        protected internal override ModelStep.StaticExitRouting GetStaticExitRoutingFor(ObjectRunSpace runSpace)
        {
            try
            {
                if (messageHeading.IsBlank(runSpace) && messageContent.IsBlank(runSpace))
                    return ModelStep.StaticExitRouting.Primary2;

                var str = failure.GetExpressionText(null, runSpace);

                // A warning notification level of 0 in the model's run settings makes a Warning
                // step route as Primary2; the Model() null check keeps the settings lookup from
                // running when there is no model.
                if (StringExtensions.IsSameIgnoreCase(str, NotificationType.Warning.ToString()) && ((ElementRunSpace)runSpace).GetRunContext().Model() != null
                    && ((ElementRunSpace)runSpace).GetRunContext().Model().GetRunSettings().GetWarningNotificationLevel() == 0)
                {
                    return ModelStep.StaticExitRouting.Primary2;
                }

                // In experiment mode a Text step routes as Primary2, while Warning and Error types
                // fall through to base routing here.
                if (((ElementRunSpace)runSpace).GetRunContext().RunMode() == ModelSession.RunMode.ExperimentMode)
                {
                    if (StringExtensions.IsSameIgnoreCase(str, NotificationType.Text.ToString()))
                    {
                        return ModelStep.StaticExitRouting.Primary2;
                    }
                }
            }
            catch (GalteZa.DorvetecRuntimeException)
            {
            }
            return base.GetStaticExitRoutingFor(runSpace);
        }
    }
}
