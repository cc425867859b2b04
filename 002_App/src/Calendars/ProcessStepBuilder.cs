/*
 * Builds the top-level process flow from a fluent chain of steps and then writes the result into a
 * ProcessElement. Four factory methods pick where that element comes from: a new named process on
 * a host, the process at a port of an object class, the token form of that, or an element passed
 * in. Callers start from Begin, queue steps with the same calls BranchBuilder offers, and finish
 * with End. End appends the end label and end step and obtains the element. It then builds every
 * queued step against a fresh MergeLabelResolver rooted at the begin step and finally binds all
 * pending merge connectors.
 */
using App.Experiments;
using LogExpressions;
using System;
using Tables;

namespace Calendars
{
    using Tables;
    using Schedules;
    using Storage;
    using Definitions;
    using System.Dynamic;
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    using Properties2;

    class ProcessStepBuilder : Schedules.ProcessStepBuilder, IBeginStepProvider, IFlowSequenceBuilder
    {
        /// <summary>
        /// Sentinel merge label that End registers right before ProcessEndStep and that
        /// BranchBuilder.End jumps to; a user label with the same text would name the same merge
        /// point.
        /// </summary>
        public static readonly string EndLabel = "____SUPERSECRETENDLABELTHATISUSEDONLYINTERNALLYANDSTUFF___";

        /// <summary>
        /// Object definition that End asks for the process element; it is null when the builder was
        /// made from an existing element.
        /// </summary>
        protected ObjectDefinition host;
        protected string elementName;
        protected ElementScope elementScope;
        /// <summary>
        /// Icon expression, written by End to the element's RunSpaceHost value when not null; only
        /// the ForElement path sets it.
        /// </summary>
        protected string primaryLabel;
        /// <summary>
        /// Process expression, written by End to the element's SourceTable value when not null.
        /// </summary>
        protected string secondaryLabel;

        /// <summary>
        /// Object class whose process element End looks up by port; only the object-class
        /// constructor sets it.
        /// </summary>
        private Dorvetec.ObjectClass _myObjectClass;
        /// <summary>
        /// When set, End uses this element as it is and skips both the host lookup and the label
        /// writes.
        /// </summary>
        private ProcessElement _existingElement;
        /// <summary>
        /// A value of -1 means End adds a new process via AddProcess, and any other value is a port
        /// number passed to GetProcessElement; only the object-class constructor changes it.
        /// </summary>
        readonly int _portOnSpecificObjecToAddOutputTo = -1;

        private ProcessStepBuilder(ObjectDefinition u, string elementType, ElementScope scope, string iconInitializationExpr, string processInitializationExpr)
        {
            host = u;
            elementName = elementType;
            elementScope = scope;
            primaryLabel = iconInitializationExpr;
            secondaryLabel = processInitializationExpr;
        }

        /// <summary>
        /// Leaves elementName empty and primaryLabel null, so End writes no RunSpaceHost value on
        /// this path.
        /// </summary>
        private ProcessStepBuilder(ObjectDefinition u, ObjectClass objectClass, int nextOutputPortNumber, ElementScope scope, string processInitializationExpr)
        {
            host = u;
            _myObjectClass = objectClass;
            _portOnSpecificObjecToAddOutputTo = nextOutputPortNumber;
            elementScope = scope;
            secondaryLabel = processInitializationExpr;
            elementName = String.Empty;
        }

        /// <summary>
        /// Here host stays null, so End can only use this element, and since both label fields stay
        /// null nothing is written to the element before its steps are built.
        /// </summary>
        private ProcessStepBuilder(ProcessElement element)
        {
            _existingElement = element;
            elementName = _existingElement.Name;
        }

        public static IBeginStepProvider ForElement(ObjectDefinition u, string elementType, ElementScope scope, string iconInitializationExpr, string processInitializationExpr)
        {
            return new ProcessStepBuilder(u, elementType, scope, iconInitializationExpr, processInitializationExpr);
        }

        public static IBeginStepProvider ForObjectClass(ObjectDefinition u, ObjectClass objectClass, int nextOutputPortNumber, ElementScope scope, string processInitializationExpr)
        {
            return new ProcessStepBuilder(u, objectClass, nextOutputPortNumber, scope, processInitializationExpr);
        }

        /// <summary>
        /// Port 0 is not -1, so End fetches the Object class's existing process at port 0 instead
        /// of adding one, and it writes "Token" to that process's SourceTable value.
        /// </summary>
        public static IBeginStepProvider ForToken(ModelSession entity)
        {
            return new ProcessStepBuilder(entity.GetObjectDefinition(), ObjectClass.Object, 0, ElementScope.Public, "Token"); 
        }

        public static IBeginStepProvider ForExisting(ProcessElement w)
        {
            return new ProcessStepBuilder(w);
        }

        /// <summary>
        /// Entry point of the chain; it returns this same builder, so every later call appends to
        /// one step list.
        /// </summary>
        public IFlowSequenceBuilder Begin { get { return this; } }    
        public IFlowSequenceBuilder Step<T, V>() where T : SeededDefinitionBase<V> where V : SingletonStepDefinition<V>
        {
            AddStep<T, V>(null);
            return this;
        }
        public IFlowSequenceBuilder Step<T, V>(Action<T> configure) where T : SeededDefinitionBase<V> where V : SingletonStepDefinition<V>
        {
            AddStep<T, V>(configure);
            return this;
        }

        /// <summary>
        /// Queues a nested branch; the inner BranchBuilder builds its own steps when it calls GoTo
        /// or End.
        /// </summary>
        public IFlowSequenceBuilder BranchTo(Action<BranchBuilder> actionOnBuilder)
        {
            AddStep(actionOnBuilder);
            return this;
        }

        public IFlowSequenceBuilder Label(string label)
        {
            AddMergeLabel(label);
            return this;
        }

        public IFlowSequenceBuilder Decide(string condition)
        {
            AddDecide(condition);
            return this;
        }

        public IFlowSequenceBuilder Assign(string destinationVariable, string valueExpression)
        {
            AddAssign(destinationVariable, valueExpression);
            return this;
        }
        public IFlowSequenceBuilder Assign(string destinationVariable, string valueExpression, int plusEquals)
        {
            AddAssignWithValue(destinationVariable, valueExpression, plusEquals);
            return this;
        }

        public IFlowSequenceBuilder Delay(string timeExpression)
        {
            AddDelay(Dorvetec.DorvetecEnums.DelayType.Quantity, timeExpression);
            return this;
        }
        public IFlowSequenceBuilder DelayUntil(string untilExpression)
        {
            AddDelay(Dorvetec.DorvetecEnums.DelayType.Until, untilExpression);
            return this;
        }

        public IFlowSequenceBuilder Create(string entityClass)
        {
            AddCreate(entityClass, 1);
            return this;
        }

        /// <summary>
        /// Only this builder accepts a count; Create(entityClass) is the same call with a count of
        /// 1.
        /// </summary>
        public IFlowSequenceBuilder Create(string entityClass, int numberToCreate)
        {
            AddCreate(entityClass, numberToCreate);
            return this;
        }

        public IFlowSequenceBuilder Destroy()
        {
            AddDestroy(Dorvetec.DorvetecEnums.DestroyType.This, String.Empty);
            return this;
        }
        public IFlowSequenceBuilder Destroy(string destroyEntityExpression)
        {
            AddDestroy(Dorvetec.DorvetecEnums.DestroyType.Expression, destroyEntityExpression);
            return this;
        }
        public IFlowSequenceBuilder DestroyParent()
        {
            AddDestroy(Dorvetec.DorvetecEnums.DestroyType.Parent, String.Empty);
            return this;
        }

        public IFlowSequenceBuilder SetNode(string pathNodeDestinationExpression)
        {
            AddSetValue(Dorvetec.DorvetecEnums.SetValueObjectType.PathNode, String.Empty, Dorvetec.DorvetecEnums.DestinationModes.Specific, pathNodeDestinationExpression);
            return this;
        }
        public IFlowSequenceBuilder SetNode(string pathElementName, string pathNodeDestinationExpression)
        {
            AddSetValue(Dorvetec.DorvetecEnums.SetValueObjectType.PathElement, pathElementName, Dorvetec.DorvetecEnums.DestinationModes.Specific, pathNodeDestinationExpression);
            return this;
        }
        public IFlowSequenceBuilder SetNodeById(string pathNodeIdDestinationExpression)
        {
            AddSetValue(Dorvetec.DorvetecEnums.SetValueObjectType.PathNode, String.Empty, Dorvetec.DorvetecEnums.DestinationModes.ById, pathNodeIdDestinationExpression);
            return this;
        }
        public IFlowSequenceBuilder SetNodeByCondition(string nodeConditionExpression)
        {
            AddSetValue(Dorvetec.DorvetecEnums.SetValueObjectType.PathNode, String.Empty, Dorvetec.DorvetecEnums.DestinationModes.ByCondition, nodeConditionExpression);
            return this;
        }
        public IFlowSequenceBuilder SetNodeBySequence()
        {
            AddSetValue(Dorvetec.DorvetecEnums.SetValueObjectType.PathNode, String.Empty, Dorvetec.DorvetecEnums.DestinationModes.BySequence, String.Empty);
            return this;
        }

        public IFlowSequenceBuilder AddRow(string rowDataVariableName, Dorvetec.DorvetecEnums.SetTableObjectType tableObjectType = Dorvetec.DorvetecEnums.SetTableObjectType.ThisObject, string objectOrElementName = null, string keyColumnExpressionValue = null)
        {
            AddSetTable(rowDataVariableName, tableObjectType, objectOrElementName, keyColumnExpressionValue);
            return this;
        }
        public IFlowSequenceBuilder SetRow(string rowDataVariableName, string tableRowExpression, Dorvetec.DorvetecEnums.SetTableObjectType tableObjectType = Dorvetec.DorvetecEnums.SetTableObjectType.ThisObject, string objectOrElementName = null)
        {
            AddSetRow(rowDataVariableName, tableRowExpression, tableObjectType, objectOrElementName);
            return this;
        }
        public IFlowSequenceBuilder RemoveRows(string tableRowExpression, Dorvetec.DorvetecEnums.RemoveRowsType removeRowsType = Dorvetec.DorvetecEnums.RemoveRowsType.SpecificRow, Dorvetec.DorvetecEnums.RemoveRowsObjectType tableObjectType = Dorvetec.DorvetecEnums.RemoveRowsObjectType.ThisObject, string objectOrElementName = null)
        {
            AddRemoveRows(tableRowExpression, removeRowsType, tableObjectType, objectOrElementName);
            return this;
        }

        public IFlowSequenceBuilder EndTransfer()
        {
            AddEndTransfer();
            return this;
        }
        /// <summary>
        /// Only null becomes String.Empty here, so unlike BranchBuilder.Transfer a whitespace-only
        /// name is passed on as given.
        /// </summary>
        public IFlowSequenceBuilder Transfer(Dorvetec.DorvetecEnums.TransferFromType fromType, Dorvetec.DorvetecEnums.TransferToType toType, string toName = null)
        {
            AddTransfer(fromType, toType, toName ?? string.Empty, null);
            return this;
        }
        /// <summary>
        /// Forwards both target names unchanged, including null.
        /// </summary>
        public IFlowSequenceBuilder Transfer(Dorvetec.DorvetecEnums.TransferFromType fromType, Dorvetec.DorvetecEnums.TransferToType toType, string toElementNameOrObject, string toObject)
        {
            AddTransfer(fromType, toType, toElementNameOrObject, toObject);
            return this;
        }

        public IFlowSequenceBuilder Execute(string pythonMethodWithParameters)
        {
            AddExecuteStart(pythonMethodWithParameters);
            return this;
        }
        public IFlowSequenceBuilder ExecuteWithoutWait(string pythonMethodWithParameters)
        {
            AddExecuteEnd(pythonMethodWithParameters);
            return this;
        }

        public IFlowSequenceBuilder Fire(string triggerName)
        {
            AddFire(triggerName);
            return this;
        }

        public IFlowSequenceBuilder Wait(string delayTimeExpression)
        {
            AddWait(delayTimeExpression);
            return this;
        }

        public IFlowSequenceBuilder Seize(Dorvetec.DorvetecEnums.OwnerType ownerType, Dorvetec.DorvetecEnums.ObjectSeizeType objectType, string objectExpression)
        {
            AddSeize(ownerType, objectType, objectExpression);
            return this;
        }
        public IFlowSequenceBuilder Release(Dorvetec.DorvetecEnums.OwnerType ownerType, Dorvetec.DorvetecEnums.ObjectSeizeType objectType, string objectExpression)
        {
            AddRelease(ownerType, objectType, objectExpression);
            return this;
        }

        public IFlowSequenceBuilder Tally(string tallyName, string observationValueExpression, int? tallyOption = null, string numberOfObservations = null)
        {
            AddTally(tallyName, Dorvetec.DorvetecEnums.TallyValueType.Observation, observationValueExpression, tallyOption, numberOfObservations);
            return this;
        }
        public IFlowSequenceBuilder TallyTimeBetween(string tallyName, string numberOfObservations = null)
        {
            AddTally(tallyName, Dorvetec.DorvetecEnums.TallyValueType.Between, null, null, numberOfObservations);
            return this;
        }

        /// <summary>
        /// Finishes the sequence and returns the filled process element, so it is meant to be
        /// called after all other steps. Each call adds another EndLabel and ProcessEndStep. The
        /// label is placed before the end step so that jumps to EndLabel land on that end step.
        /// </summary>
        public ProcessElement End()
        {
            var notTS = ((IFlowSequenceBuilder)this);
            notTS.Label(EndLabel);
            steps.Add(new ProcessEndStep());

            // An element passed to ForExisting takes precedence; otherwise the host supplies one.
            var el = _existingElement;
            if (el == null)
            {
                if (host != null)
                {
                    // For example, ForElement leaves the port at -1, so a new process named
                    // elementName is added with the stored scope, while ForToken passes 0 and
                    // takes the existing port-0 process.
                    if (_portOnSpecificObjecToAddOutputTo == -1)
                    {
                        el = host.AddProcess(elementName, elementScope, false);
                    }
                    else
                    {
                        el = host.GetProcessElement(_myObjectClass, _portOnSpecificObjecToAddOutputTo);
                    }

                    // The label writes happen only on the host path, so an element from
                    // ForExisting keeps its current values.
                    if (primaryLabel != null)
                    {
                        el.GetRunSpaceHost().RawValue = primaryLabel;
                    }
                    if (secondaryLabel != null)
                    {
                        el.GetSourceTable().RawValue = secondaryLabel;
                    }
                }
            }
            // Reached when no element was obtained, for example for a builder with neither an
            // existing element nor a host.
            if (el == null)
            {
                throw new InvalidOperationException();
            }

            // The begin step's primary exit becomes the origin of the root frame, so the steps
            // built in this frame start from the begin step.
            var n = el.GetBeginStep().PrimaryExit; // get start node
            MergeLabelResolver bh = new MergeLabelResolver(el);
            bh.PushFrame(new StepEndpoints() { Origin = n });

            // Builds all queued steps, nested branches included, against the shared resolver, with
            // the root using SeizeMode.Mode0.
            this.CreateSteps(bh, SeizeMode.Mode0);

            // The root frame is popped before binding because BindConnectors does not read frames.
            bh.PopFrame();
            // Binding runs only after every step exists, so a connector queued for a label defined
            // later can still be matched; an unknown label throws here.
            bh.BindConnectors();

            return el;
        }
    }
}
