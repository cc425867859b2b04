/*
 * Defines a step that takes one object out of a queue state, together with the runtime instance
 * that carries out the removal. The step constructor builds the property definitions, and
 * CreateInstance returns a RemoveFromQueueInstance. That instance's BindToPropertyInstances looks
 * the same properties up by name, so the name strings in both classes must match. At run time
 * Execute resolves the queue and removes one item, either a resolved object or the entry at a rank
 * index. It can then write the number removed into a state and, when an item was removed and the
 * alternate exit has a destination, spawn a second token for it. The original token always leaves
 * through the primary exit, whatever happened.
 */
using System;
using AllocationModel;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using DataTable2;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using ReplicationRunner;
using Resources2;
using Storage;
using Xml;
using StateReferenceProperty = Definitions.StateReferenceProperty;
using TokenRunSpace2 = Definitions.TokenRunSpace2;
using ModelStep = Tables.ModelStep;

namespace App.Reservations
{
    /// <summary>
    /// Step modeling element that removes an object from a queue 
    /// </summary>
    [Dorvetec.Containers.StepCategory("Regular")]
    internal class RemoveFromQueueStep : Definitions.SingletonStepDefinition<RemoveFromQueueStep>
    {
        //2) Constructor with provided context
        /// <summary>
        /// Constructor for the Remove Step
        /// </summary>
        public RemoveFromQueueStep(ServiceContainer context)
            : base("Remove", context, ("Removed",
            ResourceStrings.RemoveRemovedExitDisplayName(),
            ResourceStrings.RemoveRemovedExitDescription()))
        {
            // Step Options 
            this.SetDescription(ResourceStrings.StepDescriptionRemove());

            // Original exit  
            this.GetExitConnector().Name = "Original";
            // The inherited exit connector is renamed "Original"; the tuple passed to the base
            // constructor adds the "Removed" exit alongside it.
            this.GetExitConnector().DisplayName = ResourceStrings.RemoveOriginalExitDisplayName();
            this.GetExitConnector().Description = ResourceStrings.RemoveOriginalExitDescription();

            //////////////////
            // Properties In Order  
            //////////////////

            // (1) Queue Name Property ( OPTIONAL )     
            StateReferenceProperty queueStateProperty = new StateReferenceProperty("QueueStateName");
            // The queue reference is an optional, array-typed state reference; when it resolves to
            // null at run time, Execute skips all removal work and only passes the token on.
            queueStateProperty.DisplayName = ResourceStrings.RemoveQueueStateNameDisplayName();
            queueStateProperty.Description = ResourceStrings.RemoveQueueStateNameDescription();
            queueStateProperty.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            queueStateProperty.DefaultString = string.Empty;
            queueStateProperty.SetReferenceType(Dorvetec.DorvetecEnums.StateReferenceType.Array);
            queueStateProperty.RequiredValue = false;
            StateReferenceProperty queueState = queueStateProperty;

            // (2) Remove Object Type
            EnumProperty   objectTypeProperty = new EnumProperty("ObjectType", typeof(Dorvetec.DorvetecEnums.RemoveObjectType));
            // ObjectType defaults to ByForeignObject and is the switch property for both Object
            // (switch value 2) and RankIndex (switch value 3) below, so changing its enum affects
            // how those two are tied to it.
            objectTypeProperty.DisplayName = ResourceStrings.RemoveObjectTypeDisplayName();
            objectTypeProperty.Description = ResourceStrings.RemoveObjectTypeDescription();
            objectTypeProperty.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            objectTypeProperty.DefaultString = Dorvetec.DorvetecEnums.RemoveObjectType.ByForeignObject.ToString();

            // (3) Object to remove ( OPTIONAL )       
            ElementReferenceProperty objectProperty = new ElementReferenceProperty("Object");
            // Execute never reads the object from this property alone; it passes ObjectType and
            // Object together to ResolveElementFromPropertyValue for every type except
            // ByRankIndex.
            objectProperty.DisplayName = ResourceStrings.RemoveObjectDisplayName();
            objectProperty.Description = ResourceStrings.RemoveObjectDescription();
            objectProperty.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            objectProperty.DefaultString = string.Empty;
            objectProperty.RequiredValue = false;
            ((PropertyDefinition)objectProperty).SwitchProperty = objectTypeProperty;
            objectProperty.SetSwitchValue(2d);

            // (4) Rank Index 
            ExpressionProperty integerProperty = new ExpressionProperty("RankIndex");
            // RankIndex defaults to "1". Execute evaluates it as a double and truncates it to int,
            // so a value of 2.7 selects index 2.
            integerProperty.DisplayName = ResourceStrings.RemoveRankIndexDisplayName();
            integerProperty.Description = ResourceStrings.RemoveRankIndexDescription();
            integerProperty.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            integerProperty.DefaultString = "1";
            ((PropertyDefinition)integerProperty).SwitchProperty = objectTypeProperty;
            integerProperty.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            ((PropertyDefinition)integerProperty).SetSwitchValue(3d);
            ExpressionProperty rankIndexProperty = integerProperty;

            // (6) Token Wait Action 
            EnumProperty   tokenWaitActionProperty = new EnumProperty("TokenWaitAction", typeof(Dorvetec.DorvetecEnums.RemoveTokenWaitAction));
            // The wait action decides how the spawned token for the removed object leaves; the
            // default PassWithFlowTime calls AlternateExit.Execute with a second argument of true.
            tokenWaitActionProperty.DisplayName = ResourceStrings.RemoveTokenWaitActionDisplayName();
            tokenWaitActionProperty.Description = ResourceStrings.RemoveTokenWaitActionDescription();
            tokenWaitActionProperty.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            tokenWaitActionProperty.DefaultString = Dorvetec.DorvetecEnums.RemoveTokenWaitAction.PassWithFlowTime.ToString();

            // (5) Number Removed Save Option 
            StateReferenceProperty saveNumberRemovedProperty = new StateReferenceProperty("SaveNumberRemoved");
            // SaveNumberRemoved is an optional, assignable numeric state. Execute writes into it
            // on every run where the queue allows removal, writing 0 when nothing was removed.
            saveNumberRemovedProperty.DisplayName = ResourceStrings.SearchSaveNumberRemovedDisplayName();
            saveNumberRemovedProperty.Description = ResourceStrings.SearchSaveNumberRemovedDescription();
            saveNumberRemovedProperty.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            saveNumberRemovedProperty.DefaultString = string.Empty;
            saveNumberRemovedProperty.SetReferenceType(Dorvetec.DorvetecEnums.StateReferenceType.Numeric);
            saveNumberRemovedProperty.RequiredValue = false;
            saveNumberRemovedProperty.SetIsAssignable(true);

            //////////////////
            // Add them in order as defined above  
            //////////////////
            GetRootPropertyGroup().Add((PropertyDefinition)queueState);
            // BindToPropertyInstances finds these properties by name, so the Add order here only
            // sets their listing order in the root group, not how they bind.
            GetRootPropertyGroup().Add((PropertyDefinition)objectTypeProperty);
            GetRootPropertyGroup().Add((PropertyDefinition)objectProperty);
            GetRootPropertyGroup().Add((PropertyDefinition)rankIndexProperty);
            GetRootPropertyGroup().Add((PropertyDefinition)tokenWaitActionProperty);
            GetRootPropertyGroup().Add((PropertyDefinition)saveNumberRemovedProperty);
            
        } // Constructor 

        // 6 ) Create an instance of this step 
        public override ObjectInstance CreateInstance(string name)
        {
            // Each instance is built with the caller's name and this definition's Context.
            return new RemoveFromQueueInstance(name, Context);
        }
    } // Remove Step 

    /// <summary>
    /// Runtime side of the Remove step: binds the definition's properties by name and performs the
    /// removal for each token that reaches it.
    /// </summary>
    internal class RemoveFromQueueInstance : Definitions.SeededDefinitionBase<RemoveFromQueueStep>
    {
        public RemoveFromQueueInstance(string name, ServiceContainer context)
            : base(name, context)
        {
        }

        //3) Bind properties - assigns properties to the pointers 
        protected override void BindToPropertyInstances()
        {
            // Each lookup uses the same name string the step constructor gave its property; a
            // result that fails the as-cast leaves that accessor null.
            this.QueueStateProperty = (object)propertyGroup.Find(p => p.Name == "QueueStateName", FactoryFlag.Flag0) as ConnectionArgument;            
            this.ObjectTypeProperty = (object)propertyGroup.Find(p => p.Name == "ObjectType", FactoryFlag.Flag0) as EnumGridProperty;
            this.ObjectProperty = (object)propertyGroup.Find(p => p.Name == "Object", FactoryFlag.Flag0) as ElementPropertyInstance;
            this.RankIndexProperty = (object)propertyGroup.Find(p => p.Name == "RankIndex", FactoryFlag.Flag0) as NumericExpression;
            this.TokenWaitActionProperty = (object)propertyGroup.Find(p => p.Name == "TokenWaitAction", FactoryFlag.Flag0) as EnumGridProperty;
            this.SaveNumberRemovedProperty = (object)propertyGroup.Find(p => p.Name == "SaveNumberRemoved", FactoryFlag.Flag0) as ConnectionArgument;

            base.BindToPropertyInstances();
        }
        #region Properties

        //4) Property accessors 
        public ConnectionArgument QueueStateProperty { get; private set; }
        public EnumGridProperty ObjectTypeProperty { get; private set; }
        public ElementPropertyInstance ObjectProperty { get; private set; }
        public NumericExpression RankIndexProperty { get; private set; }
        public EnumGridProperty TokenWaitActionProperty { get; private set; }
        public ConnectionArgument SaveNumberRemovedProperty { get; private set; }
        #endregion

        /// <summary>
        /// Redirects a legacy property name during loading; every other name goes to the base
        /// lookup.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string name, XmlReadContext context)
        {
            // For files older than version 78, a value saved under the name "RemovalType" is
            // loaded into ObjectTypeProperty; newer files never take this branch.
            if (context.GetFileVersion() < 78 && StringExtensions.IsSameIgnoreCaseAlt(name, "RemovalType"))  
                return this.ObjectTypeProperty;
            
            return base.GetPropertyForLoad(name, context);
        }


        //4) Run Time execution Method for the Step
        public override void Execute(Definitions.TokenRunSpace2 c)
        {
            // At most one removal is attempted per run, so this count is 0 or 1 when it is saved.
            int removedToken = 0;

            // A null queue skips every branch below, and no error is reported from this method;
            // the token goes straight to the primary exit.
            EntityKind queue = ElementResolver.ResolveTyped((ExecutionContext)c, this.QueueStateProperty);
            if (queue != null) 
            {
                // When CanRemove is false, the else branch reports a property error, and neither
                // the state save nor the second token happens.
                if (queue.CanRemove)
                {
                    var type = (Dorvetec.DorvetecEnums.RemoveObjectType)this.ObjectTypeProperty.GetEnumValue((ExecutionContext)c, c.ParentRunSpace);
                    ObjectRunSpace queueItem = null; 
                    // Every type other than ByRankIndex resolves one specific object; ByRankIndex
                    // removes by position instead.
                    if (type != Dorvetec.DorvetecEnums.RemoveObjectType.ByRankIndex)
                    {
                        // Get the runtime object to remove 
                        ObjectRunSpace t = ElementResolver.ResolveElementFromPropertyValue<ObjectRunSpace>((ExecutionContext)c, this.ObjectTypeProperty, (PropertyInstance)this.ObjectProperty, false, false);
                        // A null object means nothing is removed and nothing is traced; queueItem
                        // stays null, so no second token is spawned later.
                        if (t != null)
                        {
                            if (c.TraceFlag)
                                c.traceMethod(c, ScopeKind.Scope0, string.Format(ResourceStrings.RemoveStepRemovingObjectFromQueue(), (object)t.HierarchicalName, (object)queue.GetHierarchicalName()));

                            // The object overload returns whether the removal succeeded; only a
                            // true result records queueItem and raises the count.
                            if (!queue.RemoveQueueItem((ExecutionContext)c, t, true))
                            {
                                if (c.TraceFlag)
                                    c.traceMethod(c, ScopeKind.Scope0, string.Format(ResourceStrings.RemoveStepObjectNotFoundInQueue(), (object)t.HierarchicalName, (object)queue.GetHierarchicalName()));
                            }
                            else
                            {
                                queueItem = t;
                                removedToken++;
                            }
                        }
                    }
                    else
                    {
                        // Remove the object based on the rank index 
                        var rankIndex = (int)(double)this.RankIndexProperty.Evaluate(c, c.ParentRunSpace);
                        // The trace shows the index after truncation, that is, the value actually
                        // passed to RemoveQueueItem.
                        if (c.TraceFlag)
                            c.traceMethod(c, ScopeKind.Scope0, string.Format(ResourceStrings.RemoveStepRemovingObjectAtRankIndexFromQueue(), (object)rankIndex.ToString(), (object)queue.GetHierarchicalName()));

                        // The index overload returns the removed item, or null when nothing was
                        // removed at that index; null leads to a range error on RankIndex.
                        queueItem = queue.RemoveQueueItem((ExecutionContext)c, rankIndex, true); // Removes the entry at index 
                        if (queueItem == null)
                        {
                            // The message is chosen by queue size: a non-empty queue gets a
                            // message that includes NumberInQueue, and an empty queue gets a
                            // separate message without a count.
                            if (queue.NumberInQueue > 0)
                                ErrorReporter.ReportPropertyError((ExecutionContext)c, (PropertyInstance)this.RankIndexProperty, string.Format(ResourceStrings.ErrorRemoveStepRankIndexIsNotInValidRange(), (object)rankIndex.ToString(), (object)queue.GetHierarchicalName(), (object)queue.NumberInQueue));
                            else
                                ErrorReporter.ReportPropertyError((ExecutionContext)c, (PropertyInstance)this.RankIndexProperty, string.Format(ResourceStrings.ErrorRemoveStepRankIndexIsNotInValidRangeEmptyQueue(), (object)rankIndex.ToString(), (object)queue.GetHierarchicalName()));
                        }
                        else
                        {
                            removedToken++;
                        }
                    }

                    // The state is resolved as a unitless number, and the assignment happens only
                    // when its status compares equal to 0; the count is passed as a double.
                    VariableBinding stateValueData = 
                        ElementResolver.ResolveStateOfType((ExecutionContext)c, this.SaveNumberRemovedProperty, ElementResolver.StateValueDataType.UnitlessNumber);
                    if ((int)stateValueData.GetStatus() == 0)
                        StateAssignmentHelper.AssignStateVariable(c, new ElementHandle<ConnectionArgument>(this.SaveNumberRemovedProperty), stateValueData, (ExpressionValue)(double)removedToken);

                    // A second token is created only when an object was actually removed and the
                    // AlternateExit.HasDestination() check passes.
                    if (queueItem != null && AlternateExit.HasDestination())
                    {
                        // Schedule a token for the removed object at the removed exit            
                        var WaitForRemoved = (Dorvetec.DorvetecEnums.RemoveTokenWaitAction)this.TokenWaitActionProperty.GetEnumValue((ExecutionContext)c, c.ParentRunSpace);
                        // The spawned token carries queueItem, plus the current token's parent
                        // override, pending transfer, allocation and table row references.
                        TokenRunSpace2 waitForTokenExitProc = c.GetOwner().SpawnToken(c, (ModelStep)this, queueItem, c.ParentOverride, c.GetPendingTransfer(), c.Allocation, c.tableRowReferences);
                        switch (WaitForRemoved)
                        {
                            // PassWithoutFlowTime is the only case that traces the new token, and
                            // the only one that uses the single-argument Execute.
                            case Dorvetec.DorvetecEnums.RemoveTokenWaitAction.PassWithoutFlowTime:
                                if (c.TraceFlag)
                                {
                                    string traceMsg = string.Format(ResourceStrings.RemoveStepSchedulingExecutionOfNewToken(), (object)waitForTokenExitProc.HierarchicalName, (object)queueItem.HierarchicalName);
                                    c.traceMethod(c, ScopeKind.Scope0, traceMsg);
                                }                                
                                AlternateExit.Execute(waitForTokenExitProc);
                                break;
                            case Dorvetec.DorvetecEnums.RemoveTokenWaitAction.PassWithFlowTime:  
                                AlternateExit.Execute(waitForTokenExitProc, true);
                                break;
                            // The cancel variant first registers the new token as a waiter on the
                            // current token, with a null handler, and only then sends it out as
                            // PassWithFlowTime does.
                            case Dorvetec.DorvetecEnums.RemoveTokenWaitAction.PassWithFlowTimeCancelQueueWait:
                                c.AddWaiter(waitForTokenExitProc, (EventHandler<RunSpaceEventArgs>)null);
                                AlternateExit.Execute(waitForTokenExitProc, true);
                                break;
                        }
                    }
                }
                else
                {
                    // The error names the queue, but the token still leaves through the primary
                    // exit below.
                    ErrorReporter.ReportPropertyError((ExecutionContext)c, (PropertyInstance)this.QueueStateProperty, string.Format(ResourceStrings.ErrorRemoveStepCannotRemoveFromNonRemoveableQueue(), (object)queue.GetHierarchicalName()));
                }
            } // Queue is not null 

            //// Yield to the next step in the activity logic            
            PrimaryExit.Execute(c, false);
        } // Execute Method 

    } // Step Behavior Class 
} // Namespace 
