/*
 * Keeps one process of an object definition as a list of steps wired together by connectors. Each
 * step has a primary exit, optional alternate exits and a routing entry that lists its incoming
 * connectors, and a begin step and an end step are always among them. The class binds its typed
 * properties from the inherited property group and creates or removes per-owner run spaces. It
 * edits the step graph (insert, splice, remove, move, replace) and returns handle objects that the
 * matching Restore methods use to undo those edits. It writes and reads the process as XML, and
 * pasting also settles name clashes and interface-process links. Most edits end in NotifyChanged,
 * which calls the registered handlers and asks the parent to revalidate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;

using AddInLoading;
using App.Experiments;
using Bindings;
using ComponentExtensions;
using Constraints;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using PropertyGrid;
using Steps;
using Storage;
using Tables;
using Visuals;
using Xml;

namespace Definitions
{
    internal class ProcessElement : ModelElement
    {
        /// <summary>
        /// Set only by BindPropertyInstanceReferences through the private setter; the same holds
        /// for every typed property field down to pathProperty.
        /// </summary>
        private LogExpressions.EventDefinition runSpaceHost;
        public LogExpressions.EventDefinition GetRunSpaceHost()
        {
            return this.runSpaceHost;
        }
        private void SetRunSpaceHost(LogExpressions.EventDefinition value)
        {
            this.runSpaceHost = value;
        }

        private NumericExpression inputCollection;
        public NumericExpression GetInputCollection()
        {
            return this.inputCollection;
        }
        private void SetInputCollection(NumericExpression value)
        {
            this.inputCollection = value;
        }

        /// <summary>
        /// Its referenced definition gives the token template in GetTokenTemplate and the cached
        /// token definition in PropertyUpdated.
        /// </summary>
        private DataTable2.TokenDefinitionProperty sourceTable;
        public DataTable2.TokenDefinitionProperty GetSourceTable()
        {
            return this.sourceTable;
        }
        private void SetSourceTable(DataTable2.TokenDefinitionProperty value)
        {
            this.sourceTable = value;
        }

        /// <summary>
        /// The Notify*RepeatGroup overrides compare a group against this reference and
        /// secondRepeatGroup to decide which handler gets the row change: first goes to
        /// stateVariableHandler, second to repeatGroupHandler.
        /// </summary>
        private RepeatGroup firstRepeatGroup;
        public RepeatGroup GetFirstRepeatGroup()
        {
            return this.firstRepeatGroup;
        }
        private void SetFirstRepeatGroup(RepeatGroup value)
        {
            this.firstRepeatGroup = value;
        }

        private RepeatGroup secondRepeatGroup;
        public RepeatGroup GetSecondRepeatGroup()
        {
            return this.secondRepeatGroup;
        }
        private void SetSecondRepeatGroup(RepeatGroup value)
        {
            this.secondRepeatGroup = value;
        }

        /// <summary>
        /// LoadOldDefaultValuesForLoadFrom overwrites this property's raw value when loading files
        /// with a low version number.
        /// </summary>
        private EnumGridProperty primaryProperty;
        public EnumGridProperty GetPrimaryProperty()
        {
            return this.primaryProperty;
        }
        private void SetPrimaryProperty(EnumGridProperty value)
        {
            this.primaryProperty = value;
        }

        private EnumGridProperty secondaryProperty;
        public EnumGridProperty GetSecondaryProperty()
        {
            return this.secondaryProperty;
        }
        private void SetSecondaryProperty(EnumGridProperty value)
        {
            this.secondaryProperty = value;
        }

        private EnumGridProperty tertiaryProperty;
        public EnumGridProperty GetTertiaryProperty()
        {
            return this.tertiaryProperty;
        }
        private void SetTertiaryProperty(EnumGridProperty value)
        {
            this.tertiaryProperty = value;
        }

        private BoolExpression pathProperty;
        public BoolExpression GetPathProperty()
        {
            return this.pathProperty;
        }
        private void SetPathProperty(BoolExpression value)
        {
            this.pathProperty = value;
        }

        /// <summary>
        /// Set as a pair in PropertyUpdated: built when the source table gets a non-empty value,
        /// and destroyed through the same definition and cleared when it is emptied.
        /// </summary>
        private TokenDefinition cachedTokenDefinition;
        private TokenInstance cachedTokenInstance;

        /// <summary>
        /// The conditional chain turns into null when Parent, Coordinator or currentRun is null,
        /// and then 0 is returned. Otherwise the owner's ProcessRunSpaces array is indexed by
        /// RunSpaceIndex, so that slot must already hold this process's StepSequence.
        /// </summary>
        public Int32 GetActiveRunSpaceCount()
        {
            StepSequence runSpace = this.Parent?.Coordinator?.currentRun?.SiteObjectsRunSpace().ProcessRunSpaces[this.RunSpaceIndex];
            if (runSpace != null)
            {
                return runSpace.TokenCount();
            }
            return 0;
        }

        // defaults to "Object class is not connected to this process"
        public Int32 interfaceProcessIndex = -1;

        /// <summary>
        /// Starts at Int32.MaxValue, the same value as UnsetIndex, which RestoreCategoryState also
        /// uses when a category is set without an earlier state.
        /// </summary>
        private Int32 beginStepIndex = Int32.MaxValue;

        /// <summary>
        /// Cached positions in steps of the begin and end steps. -1 means not looked up, and
        /// GetBeginStep/GetEndStep then search again. Only ResetStepIndices sets them back to -1.
        /// </summary>
        private Int32 beginStepCacheIndex = -1;
        private Int32 endStepCacheIndex = -1;

        /// <summary>
        /// True by default. WriteProcessXml writes the ShowAsUserExecutableProcess attribute only
        /// when this is false, and PasteReader sets it from that attribute.
        /// </summary>
        private Boolean isUserExecutable = true;
        public Boolean GetIsUserExecutable()
        {
            return this.isUserExecutable;
        }
        public void SetIsUserExecutable(Boolean value)
        {
            this.isUserExecutable = value;
        }

        /// Constructor for an element already part of a model (has a name and a scope)
        public ProcessElement(String name, Dorvetec.DorvetecEnums.ElementScope scope, ServiceContainer services) : base(ProcessElement2.GetDefinition(services), name, scope)
        {
            this.steps = new List<ModelStep>(4);
            this.isOverride = false;
            // Both handlers get this process and the repeat-group reference that the getter
            // returns at this moment of construction.
            this.stateVariableHandler = new ReferenceDefinitionFactory(this, this.GetFirstRepeatGroup(), services);
            this.repeatGroupHandler = new TextDefinitionFactory(this, this.GetSecondRepeatGroup());
        }

        /// <summary>
        /// Reads the slots of propertyGroup that follow the base class's slots, in a fixed order:
        /// event definition, numeric expression, source table, two repeat groups, three enum
        /// properties and a bool expression. The order must match the group's layout, otherwise the
        /// casts throw InvalidCastException. Example: if the base returns 5, slots 5 to 13 are read
        /// and 14 is returned for any further binding.
        /// </summary>
        protected override Int32 BindPropertyInstanceReferences(Int32 index)
        {
            index = base.BindPropertyInstanceReferences(index);

            this.SetRunSpaceHost((LogExpressions.EventDefinition)this.propertyGroup[index++]);
            this.SetInputCollection((NumericExpression)this.propertyGroup[index++]);
            this.SetSourceTable((DataTable2.TokenDefinitionProperty)this.propertyGroup[index++]);
            this.SetFirstRepeatGroup((RepeatGroup)this.propertyGroup[index++]);
            this.SetSecondRepeatGroup((RepeatGroup)this.propertyGroup[index++]);

            this.SetPrimaryProperty((EnumGridProperty)this.propertyGroup[index++]);
            this.SetSecondaryProperty((EnumGridProperty)this.propertyGroup[index++]);
            this.SetTertiaryProperty((EnumGridProperty)this.propertyGroup[index++]);

            this.SetPathProperty((BoolExpression)this.propertyGroup[index++]);
            return index;
        }

        /// <summary>
        /// Creates the run space of this process for the given owner run space.
        /// </summary>
        public override LogExpressions.ElementRunSpace CreateElementRunSpace(ObjectRunSpace owner, ModelRun run)
        {
            return new StepSequence(owner, run, this);
        }

        /// <summary>
        /// Uses the definition referenced by the source table when it is a TokenDefinition. If it
        /// is none, or of another type, the as-cast gives null and the default definition for the
        /// parent's context is used.
        /// </summary>
        public TokenDefinition GetTokenTemplate()
        {
            var tokenDefinition = this.GetSourceTable().GetReferencedDefinition() as TokenDefinition;
            if (tokenDefinition == null)
            {
                tokenDefinition = TokenDefinition.GetDefinition(this.Parent.Context);
            }
            return tokenDefinition;
        }

        /// <summary>
        /// Holds every step, including the begin and end steps. List positions are what the cached
        /// begin/end indices, the reachability array, the BeginStepID attribute and StepReader's
        /// IndexMap values point into.
        /// </summary>
        private readonly List<ModelStep> steps;
        public List<ModelStep> GetSteps()
        {
            return this.steps;
        }

        /// <summary>
        /// Written as the IsOverride attribute; it is also read by IsDescendantOfRoot and
        /// IsBaseProcessInUse.
        /// </summary>
        public Boolean isOverride;
        public Dorvetec.ObjectClass objectClass;
        public const Int32 UnsetIndex = Int32.MaxValue;

        public Int32 GetBeginStepIndex()
        {
            return this.beginStepIndex;
        }

        /// <summary>
        /// Unlike most setters here, this one also raises NotifyChanged, so category undo through
        /// SetCategoryState notifies listeners.
        /// </summary>
        public void SetBeginStepIndex(int value)
        {
            this.beginStepIndex = value;
            this.NotifyChanged();
        }

        #region Steps

        /// <summary>
        /// Mirrors the rows of the first repeat group and also gets InputArgumentStateVariableName
        /// values from PropertyUpdated and PostCompileCheck.
        /// </summary>
        private readonly ReferenceDefinitionFactory stateVariableHandler;
        internal ReferenceDefinitionFactory GetStateVariableHandler()
        {
            return this.stateVariableHandler;
        }

        private readonly TextDefinitionFactory repeatGroupHandler;
        internal TextDefinitionFactory GetRepeatGroupHandler()
        {
            return this.repeatGroupHandler;
        }

        /// <summary>
        /// Cleared by AddElement and RemoveStepInternal. ReadProcessXml sets it from the file only
        /// after unreachable steps have been removed, because those removals would otherwise clear
        /// it again.
        /// </summary>
        private Boolean excludedFromLimits;
        public Boolean IsExcludedFromLimits()
        {
            return this.excludedFromLimits;
        }
        public void SetExcludedFromLimits(Boolean value)
        {
            this.excludedFromLimits = value;
        }

        public void ResetStepIndices()
        {
            this.beginStepCacheIndex = -1;
            this.endStepCacheIndex = -1;
        }

        /// <summary>
        /// Multicast delegate that holds the handlers called by NotifyChanged; the add and remove
        /// methods below change it without locks.
        /// </summary>
        private Action<ProcessElement> stepsChanged;
        /// <summary>
        /// Compare-and-swap loop: it combines the handler into a snapshot of the field and tries
        /// again if another thread changed the field meanwhile, so concurrent adds and removes are
        /// not lost.
        /// </summary>
        public void AddStepsChangedHandler(Action<ProcessElement> value)
        {
            var current = this.stepsChanged;
            Action<ProcessElement> comparedValue;
            do
            {
                comparedValue = current;
                var newValue = (Action<ProcessElement>)Delegate.Combine(comparedValue, value);
                current = Interlocked.CompareExchange(ref this.stepsChanged, newValue, comparedValue);
            } while (current != comparedValue);
        }
        /// <summary>
        /// Same retry loop as the add method. Delegate.Remove takes out the last matching entry,
        /// and removing a handler that is not registered leaves the list as it was.
        /// </summary>
        public void RemoveStepsChangedHandler(Action<ProcessElement> value)
        {
            var current = this.stepsChanged;
            Action<ProcessElement> comparedValue;
            do
            {
                comparedValue = current;
                var newValue = (Action<ProcessElement>)Delegate.Remove(comparedValue, value);
                current = Interlocked.CompareExchange(ref this.stepsChanged, newValue, comparedValue);
            } while (current != comparedValue);
        }

        // Notify when steps are updated
        public void NotifyChanged()
        {
            if (this.stepsChanged != null)
            {
                this.stepsChanged(this);
            }
            if (this.Parent != null)
            {
                this.Parent.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Validation);
            }
        }

        #endregion Steps

        /// <summary>
        /// Refuses a new name that equals the name of one of the parent's interface processes,
        /// unless this process is connected to that same interface process. Example: the parent
        /// lists "Load" at Index 2; renaming to "Load" passes only when interfaceProcessIndex is 2,
        /// not when it is -1 or 3. The name test uses == and so is case-sensitive.
        /// </summary>
        protected override Boolean InstanceNameChanging(string instanceName, string value)
        {
            var filter = new InstanceNameFilter();
            filter.Name = value;
            if (this.Parent != null)
            {
                // Check for duplicate Interface Processes
                var ipList = new List<INamedIndexed>();
                this.Parent.GetInterfaceProcessInformation(ipList);
                var existingIpInfo = ipList.Find(new Predicate<INamedIndexed>(filter.HasInterfaceName));

                if (existingIpInfo != null)
                {
                    // Don't allow changing name if another Interface Process with the same name is already connected.
                    if (this.interfaceProcessIndex == -1 || existingIpInfo.Index != this.interfaceProcessIndex)
                    {
                        return false;
                    }
                }
            }

            return base.InstanceNameChanging(instanceName, filter.Name);
        }

        /// <summary>
        /// Overridden only so that a description change also raises NotifyChanged.
        /// </summary>
        public override String Description
        {
            get
            {
                return base.Description;
            }
            set
            {
                base.Description = value;
                this.NotifyChanged();
            }
        }

        /// <summary>
        /// The owner's array is indexed by RunSpaceIndex, so it must hold this process's run space
        /// at that slot.
        /// </summary>
        protected override LogExpressions.ElementRunSpace GetRunSpaceOutOfParent(ObjectRunSpace owner)
        {
            return owner.ProcessRunSpaces[this.RunSpaceIndex];
        }

        //
        // Removes the associated element runSpace from the elementSpace
        //
        public override void RemoveExistingRunSpace(ObjectRunSpace owner)
        {
            // Rebuilds the owner's array without the run space found for this owner, one shorter
            // than before. Example: [a, b, c] with b found gives lastIndex 2 and the new array [a,
            // c]. With a single entry (lastIndex 0) the array becomes null, not empty.
            var runSpace = base.FindRunSpace(owner);
            var lastIndex = owner.ProcessRunSpaces.Length - 1;
            if (lastIndex > 0)
            {
                var remaining = new List<StepSequence>(lastIndex);
                for (var i = 0; i <= lastIndex; i++)
                {
                    var candidate = owner.ProcessRunSpaces[i];
                    if (candidate != runSpace)
                    {
                        remaining.Add(candidate);
                    }
                }
                owner.ProcessRunSpaces = new StepSequence[lastIndex];
                remaining.CopyTo(owner.ProcessRunSpaces);
                return;
            }
            owner.ProcessRunSpaces = null;
        }

        /// <summary>
        /// Create a runSpace for this element in the given elementSpace
        /// </summary>
        public override void AddNewRunSpace(ObjectRunSpace owner)
        {
            // The run context comes from the owner seen as an ElementRunSpace. The new run space
            // is inserted at RunSpaceIndex when an array exists, or else becomes a one-element
            // array. Initialize runs only after it has been placed in the array.
            var runSpace = (StepSequence)this.CreateElementRunSpace(owner, ((LogExpressions.ElementRunSpace)owner).GetRunContext());
            if (owner.ProcessRunSpaces != null)
            {
                owner.ProcessRunSpaces = ModelElement.Insert<StepSequence>(owner.ProcessRunSpaces, runSpace, this.RunSpaceIndex);
            }
            else
            {
                owner.ProcessRunSpaces = new StepSequence[1];
                owner.ProcessRunSpaces[0] = runSpace;
            }
            runSpace.Initialize(true, true);
        }

        /// <summary>
        /// Adds a step named instanceName made from the shared definition V and returns it as its
        /// instance type T.
        /// </summary>
        public T CreateStep<T, V>(String instanceName) where T : SeededDefinitionBase<V> where V : SingletonStepDefinition<V>
        {
            // The cast goes through object so the generic cast compiles; it throws
            // InvalidCastException at run time when the created step is not a T.
            return (T)(object)this.AddElementOfType<V>(instanceName);
        }

        /// <summary>
        /// Gets V's shared step definition for the parent's context, so Parent must be set before
        /// steps are added this way.
        /// </summary>
        public ModelStep AddElementOfType<T>(String instanceName) where T : SingletonStepDefinition<T>
        {
            return this.AddElement((StepDefinition)SingletonStepDefinition<T>.LoadStepList(this.Parent.Context), instanceName);
        }

        /// <summary>
        /// Order of work: create the named step, append it to steps, give it this process's parent
        /// object (not the process) as Parent, compile its properties, then raise ItemAdded.
        /// Appending at the end does not move the begin and end steps, so their cached indices stay
        /// valid.
        /// </summary>
        public ModelStep AddElement(StepDefinition definition, String instanceName)
        {
            this.SetExcludedFromLimits(false);

            ModelStep step = definition.CreateNamedStep(instanceName, this);

            this.GetSteps().Add(step);

            ((ObjectInstance)step).Parent = this.Parent;

            step.propertyGroup.CompileAll();

            // Notify server of new object instance
            if (this.Parent != null)
            {
                this.Parent.RaiseItemAdded(step);
            }

            return step;
        }

        #region Access common stepObjects

        /// <summary>
        /// Finds the first step whose exact run-time type is ProcessTokenHandler, so subclasses do
        /// not match, and caches its position. When none is found the cache stays -1 and every call
        /// searches again. The predicate is made once and kept in a static field.
        /// </summary>
        public ProcessTokenHandler GetBeginStep()
        {
            if (this.beginStepCacheIndex == -1)
            {
                this.beginStepCacheIndex = this.GetSteps().FindIndex(DelegateCache.BeginStepPredicate ?? (DelegateCache.BeginStepPredicate = new Predicate<ModelStep>(DelegateCache.Instance.IsBeginStep)));
            }
            if (this.beginStepCacheIndex != -1)
            {
                return (ProcessTokenHandler)this.GetSteps()[this.beginStepCacheIndex];
            }
            return null;
        }

        /// <summary>
        /// Same cached lookup as GetBeginStep, but for the exact type EndInstance.
        /// </summary>
        public EndInstance GetEndStep()
        {
            if (this.endStepCacheIndex == -1)
            {
                this.endStepCacheIndex = this.GetSteps().FindIndex(DelegateCache.EndStepPredicate ?? (DelegateCache.EndStepPredicate = new Predicate<ModelStep>(DelegateCache.Instance.IsEndStep)));
            }
            if (this.endStepCacheIndex != -1)
            {
                return (EndInstance)this.GetSteps()[this.endStepCacheIndex];
            }
            return null;
        }

        #endregion Access common stepObjects

        #region Add/Insert Steps

        /// <summary>
        /// Wraps each connector in an ExitSourceAdapter so ExitSelector can rank them, then unwraps
        /// the winner; the cast needs PickBestExit to return one of the segments passed in.
        /// </summary>
        private Connector SelectBestExit(List<Connector> exits)
        {
            var segments = exits.ConvertAll(DelegateCache.ExitConverter ?? (DelegateCache.ExitConverter = new Converter<Connector, IFlowSegment>(DelegateCache.Instance.WrapExit)));
            return ((ExitSourceAdapter)ExitSelector.PickBestExit(segments)).GetExitElement();
        }

        /// <summary>
        /// Connects the chosen exit of afterStep to newStep. The returned connection records only
        /// Exit; Step stays null. Only Main, Alternate and SecondAlternate select an exit.
        /// </summary>
        public ExitConnection ConnectStepExit(ModelStep newStep,
                                              ModelStep afterStep,
                                              Dorvetec.Containers.StepExitType exitType)
        {
            ExitConnection connection = default(ExitConnection);

            switch (exitType)
            {
                case Dorvetec.Containers.StepExitType.Main:
                    connection.Exit = afterStep.PrimaryExit;
                    break;
                case Dorvetec.Containers.StepExitType.Alternate:
                    connection.Exit = afterStep.AlternateExit;
                    break;
                case Dorvetec.Containers.StepExitType.SecondAlternate:
                    connection.Exit = afterStep.SecondAlternateExit;
                    break;
            }

            connection.Exit.Connect(newStep);

            this.NotifyChanged();
            return connection;
        }

        /// <summary>
        /// Puts newStep in front of beforeStep. One connector entering beforeStep, picked by
        /// SelectBestExit before anything changes, is connected to newStep, and newStep's primary
        /// exit is connected to beforeStep's routing. The returned pair (that connector,
        /// beforeStep's routing) is what RestoreConnectionHandle uses to reconnect the old
        /// structure.
        /// </summary>
        public ExitConnection ConnectStepSequence(ModelStep newStep,
                                                  ModelStep beforeStep)
        {
            ExitConnection connection = default(ExitConnection);

            connection.Exit = this.SelectBestExit(beforeStep.Routing.entries);

            // make the new step exit to the selected (before) step
            connection.Exit.Connect(newStep);

            // Make the input of the next step equal to the output of the new step
            connection.Step = beforeStep.Routing;

            // make the normal exit of the new step be the input to the next step
            newStep.PrimaryExit.Connect(connection.Step);

            this.NotifyChanged();
            return connection;
        }

        /// <summary>
        /// Connects the exit of beforeStep chosen by exitType to newStep. Any other exit type
        /// throws ArgumentException before anything is connected. The ExitConnection comes back
        /// boxed as Object, with Step left null.
        /// </summary>
        public Object ConnectStepsFromExit(IEnumerable<ModelStep> initialSteps,
                                           ModelStep newStep,
                                           ModelStep afterStep,
                                           ModelStep beforeStep,
                                           Dorvetec.Containers.StepExitType exitType)
        {
            ExitConnection connection = default(ExitConnection);

            Connector exit;
            switch (exitType)
            {
                case Dorvetec.Containers.StepExitType.Main:
                    exit = beforeStep.PrimaryExit;
                    break;
                case Dorvetec.Containers.StepExitType.Alternate:
                    exit = beforeStep.AlternateExit;
                    break;
                case Dorvetec.Containers.StepExitType.SecondAlternate:
                    exit = beforeStep.SecondAlternateExit;
                    break;
                default:
                    throw new ArgumentException();
            }

            connection.Exit = exit;
            connection.Exit.Connect(newStep);

            this.NotifyChanged();
            return connection;
        }

        /// <summary>
        /// Works like ConnectStepSequence, except that afterStep's exit chosen by exitType, not
        /// newStep's primary exit, is connected to beforeStep's routing. The exit-type switch runs
        /// after the first Connect, so the ArgumentException for an unknown type comes once newStep
        /// has already been connected.
        /// </summary>
        public Object ConnectStepsToExit(IEnumerable<ModelStep> initialSteps,
                                         ModelStep newStep,
                                         ModelStep afterStep,
                                         Dorvetec.Containers.StepExitType exitType,
                                         ModelStep beforeStep)
        {
            ExitConnection connection = default(ExitConnection);

            connection.Exit = this.SelectBestExit(beforeStep.Routing.entries);

            // make the new step exit to the selected (before) step
            connection.Exit.Connect(newStep);

            // Make the input of the next step equal to the output of the new step
            connection.Step = beforeStep.Routing;

            // make the selected exit of the inserted step exit to the specified step
            Connector exit;
            switch (exitType)
            {
                case Dorvetec.Containers.StepExitType.Main:
                    exit = afterStep.PrimaryExit;
                    break;
                case Dorvetec.Containers.StepExitType.Alternate:
                    exit = afterStep.AlternateExit;
                    break;
                case Dorvetec.Containers.StepExitType.SecondAlternate:
                    exit = afterStep.SecondAlternateExit;
                    break;
                default:
                    throw new ArgumentException();
            }

            exit.Connect(connection.Step);

            this.NotifyChanged();
            return connection;
        }

        #endregion Add/Insert Steps

        #region Move Step

        /// <summary>
        /// Splices the step out of its chain by editing Target and entries directly. Its primary
        /// exit leaves the successor's entry list, each incoming connector is pointed at that
        /// successor (or at null when there was none) and added to its entries, and the step's own
        /// entry list is emptied. Example: A→S→B becomes A→B. Alternate exits stay attached, and
        /// NotifyChanged is not raised here.
        /// </summary>
        public void DetachStepConnections(ModelStep step)
        {
            var next = step.PrimaryExit.Target;
            if (next != null)
            {
                next.entries.Remove(step.PrimaryExit);
                step.PrimaryExit.Target = null;
            }

            foreach (var input in step.Routing.entries)
            {
                input.Target = next;
                if (next != null)
                {
                    next.entries.Add(input);
                }
            }

            step.Routing.entries.Clear();
        }

        #endregion Move Step

        #region Delete Step

        /// <summary>
        /// Removes exit from its target's entry list and then clears Target. With cascade, a target
        /// left with no entries first has its own step removed by recursion, which adds more
        /// snapshots to the same list.
        /// </summary>
        private void DisconnectExit(Connector exit, Boolean cascade, ConnectionMode mode, List<StepSnapshot> snapshots)
        {
            if (exit != null && exit.Target != null)
            {
                exit.Target.entries.Remove(exit); // remove incoming connection from step that inputs to this step
                if (cascade && exit.Target.entries.Count == 0)
                {
                    this.RemoveStepInternal(exit.Target.entryPoint, cascade, mode, snapshots);
                }
                exit.Target = null;
            }
        }

        /// <summary>
        /// The snapshot is taken before any link changes, so StepSnapshot can put back the exact
        /// targets and inputs. Any mode other than Detached, Reserved included, sets the primary
        /// successor aside and reroutes the step's inputs to it: A→S→B becomes A→B. A self-loop
        /// successor is dropped, which leaves the inputs with null targets. Detached mode
        /// disconnects the primary exit, cascading if asked, and the inputs get null targets.
        /// Alternate exits are always disconnected in Detached mode. NotifyChanged is left to
        /// callers.
        /// </summary>
        private void RemoveStepInternal(ModelStep step, Boolean cascade, ConnectionMode mode, List<StepSnapshot> snapshots)
        {
            snapshots.Add(new StepSnapshot(step, this));

            EntryPointPropertyInstance tempOutput = null;

            if (mode == ConnectionMode.Detached)
            {
                this.DisconnectExit(step.PrimaryExit, cascade, mode, snapshots);
            }
            else
            {
                // keep the output of this step, store it aside
                tempOutput = step.PrimaryExit.Target;
                if (tempOutput != null)
                {
                    tempOutput.entries.Remove(step.PrimaryExit);
                    step.PrimaryExit.Target = null;
                    if (tempOutput.entryPoint == step)
                    {
                        tempOutput = null;
                    }
                }
            }

            foreach (Connector input in step.Routing.entries)
            {
                input.Target = tempOutput;
                if (tempOutput != null)
                {
                    tempOutput.entries.Add(input);
                }
            }

            step.Routing.entries.Clear();

            this.DisconnectExit(step.AlternateExit, cascade, ConnectionMode.Detached, snapshots);
            this.DisconnectExit(step.SecondAlternateExit, cascade, ConnectionMode.Detached, snapshots);

            this.GetSteps().Remove(step);

            if (this.Parent != null)
            {
                this.Parent.RaiseItemRemoved(step);
            }

            this.SetExcludedFromLimits(false);
        }

        /// <summary>
        /// Removes the step from the process. Returns a handle that can be used to restore the step.
        /// </summary>
        public Object RemoveStep(ModelStep step,
                                 Boolean disconnect)
        {
            // Throws ArgumentException for null, for the begin or end step, and for a step that is
            // not in this process's list. disconnect is passed on as cascade, so when it is true,
            // steps reached through the removed step's alternate exits that are left with no
            // inputs are removed too, recursively. The returned snapshot list is the handle for
            // RestoreRemovedSteps.
            if (step == null ||
                step == this.GetBeginStep() ||
                step == this.GetEndStep() || // Cannot remove begin or finish
                !this.GetSteps().Contains(step)) // Cannot remove a step not owned by this process
            {
                throw new System.ArgumentException();
            }

            var list = new List<StepSnapshot>();
            this.RemoveStepInternal(step, disconnect, ConnectionMode.Normal, list);

            this.NotifyChanged();
            return list;
        }

        /// <summary>
        /// Snapshots are restored newest first, so steps removed by a cascade come back before the
        /// step whose removal caused them. List.Reverse works in place and changes the handle's
        /// order, and each snapshot throws InvalidOperationException if restored twice.
        /// </summary>
        public void RestoreRemovedSteps(Object handle)
        {
            var list = (List<StepSnapshot>)handle;
            list.Reverse();
            foreach (var element in list)
            {
                element.RestoreSnapshot();
            }
            this.NotifyChanged();
        }

        /// <summary>
        /// Removes a group of steps and bridges the gap. When seedSuccessor is given, its exit of
        /// type seedExitType is cleared and its old target kept as successorStep. Then the first
        /// connector entering seedStep whose owner is not being removed is redirected to
        /// successorStep, and it must have pointed at seedStep, or InvalidOperationException
        /// follows. The steps are then removed without cascade. Enumerable.First throws when every
        /// input of seedStep comes from a removed step.
        /// </summary>
        public Object MoveSteps(IEnumerable<ModelStep> stepsToRemove,
                                ModelStep seedStep,
                                ModelStep seedSuccessor,
                                Dorvetec.Containers.StepExitType seedExitType)
        {
            var filter = new StepExclusionFilter();
            filter.Excluded = stepsToRemove;
            // get successor step
            ModelStep successorStep = null;
            if (seedSuccessor != null)
            {
                successorStep = this.ConnectExitToStep(seedSuccessor, seedExitType, null);
            }

            Connector nextSuccessorChoice = System.Linq.Enumerable.First(seedStep.Routing.entries, new Func<Connector, bool>(filter.IsNotExcluded));
            ModelStep candidate = nextSuccessorChoice.Owner;
            var successorStep2 = this.ConnectExitToStepWith(candidate, nextSuccessorChoice, successorStep);

            if (successorStep2 != seedStep)
            {
                throw new System.InvalidOperationException();
            }

            var list = new List<StepSnapshot>();
            // remove the steps
            foreach (ModelStep i in filter.Excluded)
            {
                this.RemoveStepInternal(i, false, ConnectionMode.Normal, list);
            }

            this.NotifyChanged();

            // restore data that can be used in restoreSteps to reconnect original structure
            return new RestoreStepsHandle(this, list, seedStep, seedSuccessor, seedExitType, candidate, candidate.GetExitType(nextSuccessorChoice), successorStep);
        }

        /// <summary>
        /// Takes either a RestoreStepsHandle from MoveSteps or a plain snapshot sequence, which is
        /// what RestoreStepsHandle.RestoreSteps passes back in. The handle branch returns without
        /// its own NotifyChanged, because this nested call and ConnectExitToStep already raise it.
        /// Enumerable.Reverse leaves the sequence unchanged, unlike RestoreRemovedSteps. Any other
        /// object throws ArgumentException.
        /// </summary>
        public void RestoreMovedSteps(Object handle)
        {
            if (handle is RestoreStepsHandle p)
            {
                p.RestoreSteps();
                return;
            }

            if (!(handle is IEnumerable<StepSnapshot> list))
            {
                throw new System.ArgumentException();
            }

            foreach (var element in System.Linq.Enumerable.Reverse(list))
            {
                element.RestoreSnapshot();
            }

            this.NotifyChanged();
        }

        #endregion Delete Step

        /// <summary>
        /// Unlinks step2Remove from its primary successor and connects one of its incoming
        /// connectors, picked by SelectBestExit, straight to that successor. The successor is read
        /// before Disconnect so it is still known afterwards. The returned pair (that connector,
        /// the old successor) lets RestoreConnectionHandle put the step back. NotifyChanged is not
        /// raised here.
        /// </summary>
        private ExitConnection DetachStep(ModelStep step2Remove)
        {
            ExitConnection connection = default(ExitConnection);

            // keep track of inputs to remove instance
            connection.Step = step2Remove.PrimaryExit.Target;

            // remove the step
            step2Remove.PrimaryExit.Disconnect();

            connection.Exit = this.SelectBestExit(step2Remove.Routing.entries);
            connection.Exit.Connect(connection.Step);

            return connection;
        }

        /// <summary>
        /// Moves step2Remove: DetachStep bridges its old place, then ConnectStepSequence inserts it
        /// in front of successorStep, which also raises NotifyChanged. Both connection records go
        /// into the handle for RestoreReplacedStep.
        /// </summary>
        public Object ReplaceStep(ModelStep step2Remove,
                                  ModelStep successorStep)
        {
            var removeHandle = this.DetachStep(step2Remove);
            var insertHandle = this.ConnectStepSequence(step2Remove, successorStep);
            return new RestoreConnectionHandle(step2Remove, this, removeHandle, insertHandle);
        }

        /// <summary>
        /// Same as ReplaceStep, but the step is put behind the chosen exit of multipleSuccStep.
        /// ConnectStepExit leaves insertConnection.Step null, so undo reconnects that exit to null.
        /// </summary>
        public Object ReplaceStepAtExit(ModelStep step2Remove,
                                        ModelStep multipleSuccStep,
                                        Dorvetec.Containers.StepExitType exitType)
        {
            var removeHandle = this.DetachStep(step2Remove);
            var insertHandle = this.ConnectStepExit(step2Remove, multipleSuccStep, exitType);
            return new RestoreConnectionHandle(step2Remove, this, removeHandle, insertHandle);
        }

        // restore steps changed using restore methods
        public void RestoreReplacedStep(Object handle)
        {
            ((RestoreConnectionHandle)handle).RestoreConnection();
            // RestoreConnection throws InvalidOperationException when the same handle is used a
            // second time.
            this.NotifyChanged();
        }

        //
        // Connects the given exit of thisStep to alternativeSuccessor and returns the step it was connected to before.
        //
        public ModelStep ConnectExitToStep(ModelStep thisStep,
                                           Dorvetec.Containers.StepExitType successorSlot,
                                           ModelStep alternativeSuccessor)
        {
            // For an exit type other than the three named ones, slot stays null;
            // ConnectExitToStepWith then changes nothing but still raises NotifyChanged and
            // returns null.
            Connector slot = null;
            switch (successorSlot)
            {
                case Dorvetec.Containers.StepExitType.Main:
                    slot = thisStep.PrimaryExit;
                    break;
                case Dorvetec.Containers.StepExitType.Alternate:
                    slot = thisStep.AlternateExit;
                    break;
                case Dorvetec.Containers.StepExitType.SecondAlternate:
                    slot = thisStep.SecondAlternateExit;
                    break;
            }
            return this.ConnectExitToStepWith(thisStep, slot, alternativeSuccessor);
        }

        /// <summary>
        /// Returns the step that owned the slot's old target entry (null when the slot was
        /// unconnected), then connects the slot to alternativeSuccessorStep. MoveSteps passes null
        /// here to clear an exit. Example: slot S→B with alternative C returns B and leaves S→C.
        /// </summary>
        public ModelStep ConnectExitToStepWith(ModelStep thisStep,
                                               Connector successorSlot,
                                               ModelStep alternativeSuccessorStep)
        {
            ModelStep successorStep = null;

            if (successorSlot != null)
            {
                if (successorSlot.Target != null)
                {
                    successorStep = successorSlot.Target.entryPoint;
                }

                successorSlot.Connect(alternativeSuccessorStep);
            }

            this.NotifyChanged();
            return successorStep;
        }

        protected override void InstanceNameChanged(String instanceName, String value)
        {
            base.InstanceNameChanged(instanceName, value);
            this.NotifyChanged();
        }

        /// <summary>
        /// Remembers the property under update so PostCompileCheck can tell a compile inside an
        /// update from one outside it; PropertyUpdated clears the field again.
        /// </summary>
        public override void PropertyUpdating(PropertyInstance property)
        {
            this.updatingProperty = property;
            base.PropertyUpdating(property);
        }

        private PropertyInstance updatingProperty;

        public override Object PropertyUpdated(PropertyInstance property,
                                               Boolean ignoreDefault,
                                               Object value)
        {
            if (this.updatingProperty == property)
            {
                this.updatingProperty = null;
            }
            // Runs only for the source table and only when ignoreDefault is false. A non-empty raw
            // value rebuilds the cached token definition and a new TokenInstance from it. A null
            // or empty value destroys the old instance through its own definition and clears both
            // fields.
            if (!ignoreDefault && property == this.GetSourceTable())
            {
                if (property.RawValue != null && property.RawValue != "")
                {
                    this.cachedTokenDefinition = (TokenDefinition)this.GetSourceTable().GetReferencedDefinition();
                    this.cachedTokenInstance = this.cachedTokenDefinition.CreateInstance(TokenInstanceName) as TokenInstance;
                }
                else
                {
                    if (this.cachedTokenInstance != null && this.cachedTokenDefinition != null)
                    {
                        this.cachedTokenDefinition.DestroyInstance(this.cachedTokenInstance);
                    }
                    this.cachedTokenDefinition = null;
                    this.cachedTokenInstance = null;
                }
            }
            // Only duplicate-checked cells that sit in a table row take part; the cleanup works on
            // the row's parent group.
            if (property is ModelElements.DuplicateValueCheck && property.OwningRow != null)
            {
                var repeatGroup = property.OwningRow.ParentGroup;
                // When a name is set, the duplicate-name error of the same column is cleared in
                // every other row, so a clash reported against the old name does not linger.
                ClearOtherRowReferences(property, repeatGroup);
            }
            this.NotifyChanged();
            var baseResult = base.PropertyUpdated(property, ignoreDefault, value);
            // Only when the base class gives no result, an InputArgumentStateVariableName cell
            // hands the new value to the state-variable handler for its row, and the handler's
            // result becomes the return value.
            if (baseResult == null && property.GetDefinition().Name == "InputArgumentStateVariableName")
            {
                int outputIndex = property.OwningRow.RowIndex;
                baseResult = this.GetStateVariableHandler().ReplaceValue(outputIndex, value);
            }
            return baseResult;
        }

        public override void PostCompileCheck(PropertyInstance property, String expression, ref String error)
        {
            // When no update is in progress (updatingProperty null), a compile of an
            // InputArgumentStateVariableName cell clears that row's value in the handler; during
            // an update PropertyUpdated passes the value instead.
            if (this.updatingProperty == null && property.GetDefinition().Name == "InputArgumentStateVariableName")
            {
                int outputIndex = property.OwningRow.RowIndex;
                ((ListDefinitionSynchronizer)this.GetStateVariableHandler()).ReplaceValue(outputIndex, null);
            }
            base.PostCompileCheck(property, expression, ref error);
        }

        /// <summary>
        /// Clears the error text of the same column's DuplicateValueCheck cell in every row except
        /// the given property. A null group does nothing, and cells of other types are skipped by
        /// the as-cast.
        /// </summary>
        private static void ClearOtherRowReferences(PropertyInstance property, RepeatGroup repeatGroup)
        {
            if (repeatGroup != null)
            {
                var columnIndex = property.GetDefinition().PropertyIndex;
                foreach (TableRow row in repeatGroup.Rows)
                {
                    var reference = row[columnIndex] as ModelElements.DuplicateValueCheck;
                    if (reference != null && reference != property)
                    {
                        reference.SetErrorText(null);
                    }
                }
            }
        }

        /// <summary>
        /// This callback and the four that follow only raise NotifyChanged.
        /// </summary>
        internal void OnStepNameChanged(ModelStep step, String name)
        {
            this.NotifyChanged();
        }

        internal void OnStepChanged(ModelStep step)
        {
            this.NotifyChanged();
        }

        internal void OnStepAdded(ModelStep step)
        {
            this.NotifyChanged();
        }

        internal void OnStepRemoved(ModelStep step)
        {
            this.NotifyChanged();
        }

        internal void OnElementChanged(StepDefinition definition)
        {
            this.NotifyChanged();
        }

        /// <summary>
        /// IsLocalOverride is set when this process belongs to owner, is an override, and the base
        /// process at the same run-space index is not in use. IsOtherObject is set whenever it
        /// belongs to another object. An owned process that does not qualify gets neither flag.
        /// HasInterfaceProcess is set whenever interfaceProcessIndex is not -1. Example: owned
        /// override whose base is in use → all false unless connected.
        /// </summary>
        public ConnectionFlags IsDescendantOfRoot(Storage.ObjectDefinition owner)
        {
            ConnectionFlags flags = default(ConnectionFlags);

            if (this.Parent == owner && this.isOverride && !this.IsBaseProcessInUse())
            {
                flags.IsLocalOverride = true;
            }
            else if (this.Parent != owner)
            {
                flags.IsOtherObject = true;
            }

            if (this.interfaceProcessIndex != -1)
            {
                flags.HasInterfaceProcess = true;
            }

            return flags;
        }

        public override Int32 IconIndex
        {
            get
            {
                return 13;
            }
        }

        public override Dorvetec.AutoCompleteChoiceType AutoCompleteChoiceType
        {
            get
            {
                return Dorvetec.AutoCompleteChoiceType.Process;
            }
        }

        public override ValueKind AutoCompleteChoiceIconIndex
        {
            get
            {
                return ValueKind.Value6;
            }
        }

        /// <summary>
        /// Files of version 8 or lower get Defer; versions 9 to 76 get Repeat; version 77 and later
        /// keep the value already held. Both run before the base class applies its own old
        /// defaults.
        /// </summary>
        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext context)
        {
            if (context.GetFileVersion() <= 8)
            {
                this.GetPrimaryProperty().RawValue = Dorvetec.DorvetecEnums.TokenProcessingAction.Defer.ToString();
            }

            if (context.GetFileVersion() > 8 && context.GetFileVersion() < 77)
            {
                this.GetPrimaryProperty().RawValue = Dorvetec.DorvetecEnums.TokenProcessingAction.Repeat.ToString();
            }

            base.LoadOldDefaultValuesForLoadFrom(context);
        }

        public void WriteProcessXml(XmlWriter writer,
                                    ItemsDocumentWriter documentWriter)
        {
            // Attributes are written before WriteXml and the Steps element, because an XML writer
            // accepts attributes only before child content.
            writer.WriteStartElement(ProcessElementName); // "Process"

            XmlFormatter.WriteAttribute(writer, NameAttribute, this.InstanceName);

            if (this.isOverride)
            {
                XmlFormatter.WriteAttribute(writer, "IsOverride", "True");
            }

            // Do not write out the setting if Process was not user executable
            if (!this.GetIsUserExecutable())
            {
                XmlFormatter.WriteAttribute(writer, "ShowAsUserExecutableProcess", "False");
            }

            // Written as "ObjectClass.ProcessName" only when a parent exists and the name lookup
            // gives a non-empty name. PasteProcessXml splits on '.' and accepts exactly two parts.
            if (this.interfaceProcessIndex != -1)
            {
                string ipName = null;
                if (this.Parent != null)
                {
                    ipName = Storage.ObjectDefinition.GetProcessName(this.objectClass, this.interfaceProcessIndex);
                }

                // Only write out the setting if we are connected to a valid process
                if (!string.IsNullOrEmpty(ipName))
                {
                    string val = this.objectClass.ToString() + "." + ipName;
                    XmlFormatter.WriteAttribute(writer, "InterfaceProcessID", val);
                }
            }

            // Needs a begin step. The value is the list position of the step that the begin step's
            // primary exit leads to. On read it is queued as a pending connection and matched
            // against the step ids recorded while the Steps element loads.
            if (this.GetBeginStep().PrimaryExit.Target != null)
            {
                XmlFormatter.WriteAttribute(writer, "BeginStepID", this.GetSteps().IndexOf(this.GetBeginStep().PrimaryExit.Target.entryPoint).ToString());
            }

            if (this.GetScope() == Dorvetec.DorvetecEnums.ElementScope.Public)
            {
                XmlFormatter.WriteAttribute(writer, "Scope", "Public");
            }

            if (!string.IsNullOrEmpty(this.ProcessCategory))
            {
                XmlFormatter.WriteAttribute(writer, "Category", this.ProcessCategory);
            }

            if (!string.IsNullOrEmpty(this.Description))
            {
                XmlFormatter.WriteAttribute(writer, "Description", this.Description);
            }

            // The outer test already ensures true, so the helper always writes the attribute here.
            if (this.IsExcludedFromLimits())
            {
                XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExcludedFromLimits", this.IsExcludedFromLimits());
            }

            // Save properties
            this.WriteXml(writer, documentWriter);

            writer.WriteStartElement("Steps");

            for (int i = 0; i < this.GetSteps().Count; i++)
            {
                var step = this.GetSteps()[i];
                // Don't write out the pre-defined steps, which don't include an XML element in the file
                if (!(step is ProcessTokenHandler) && !(step is EndInstance))
                {
                    step.WriteXml(writer, documentWriter, ModelStep.XmlWriteMode.Full, null);
                }
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// A PasteReader carries state between the attribute and body callbacks. Attributes set
        /// scope, category, description and flags and queue the begin-step link. Each child element
        /// is offered first to the process's property reader, then to ReadStepsXml. Afterwards,
        /// unresolved links produce a warning, unreachable steps are removed, and only then
        /// ExcludedFromLimits is applied, since those removals clear it.
        /// </summary>
        internal void ReadProcessXml(XmlReader reader,
                                     XmlReadContext context)
        {
            var pasteReader = new PasteReader();
            pasteReader.Process = this;
            pasteReader.Reader = reader;
            pasteReader.Context = context;

            pasteReader.Reader.MoveToContent();
            pasteReader.PendingConnections = new List<PendingConnection>();
            pasteReader.BeginStepIndex = -1;
            pasteReader.ExcludedFromLimits = false;
            pasteReader.HasUnresolvedConnections = false;

            XmlFormatter.ReadSimpleElement(pasteReader.Reader, ProcessElementName, new XmlFormatter.ReadAttributesHandler(pasteReader.ReadProcessAttributes), new XmlFormatter.ReadBodyHandler(pasteReader.ReadStepElement));

            if (pasteReader.HasUnresolvedConnections)
            {
                // The warning uses Parent.Name, so a process read this way must have a parent.
                pasteReader.Context.AddWarning(String.Format("Process '{0}' of object '{1}' had step connections that could not be resolved.", this.InstanceName, this.Parent.Name),
                    null);
            }

            this.RemoveUnreachableSteps();

            this.SetExcludedFromLimits(pasteReader.ExcludedFromLimits);
        }

        /// <summary>
        /// Reads one Steps element. The pending list is shared with the caller, so the begin-step
        /// link queued from the process attributes is resolved here too, once the Steps body has
        /// ended. firstStep and lastStep are found through IndexMap from FirstStepID and
        /// LastStepID; ids missing from the map leave them null. A false return leaves seedSteps
        /// empty and the other outputs at their reset values.
        /// </summary>
        public Boolean ReadStepsXml(XmlReader reader,
                                    XmlReadContext context,
                                    List<PendingConnection> beginFinishConnections,
                                    ref Boolean undefinedFinishStep,
                                    out IEnumerable<ModelStep> seedSteps,
                                    out ModelStep firstStep,
                                    out ModelStep lastStep,
                                    out Dorvetec.Containers.StepExitType lastStepExitType)
        {
            var stepReader = new StepReader();
            stepReader.Reader = reader;
            stepReader.Context = context;
            stepReader.Process = this;
            stepReader.PendingConnections = beginFinishConnections;
            stepReader.IndexMap = new Dictionary<Int32, Int32>();
            // The caller passes its own flag by ref, so it is reset here and afterwards reflects
            // only this Steps element.
            undefinedFinishStep = false;
            firstStep = null;
            lastStep = null;
            lastStepExitType = Dorvetec.Containers.StepExitType.None;

            stepReader.LoadedSteps = new List<ModelStep>();
            stepReader.HasUnresolvedConnections = false;
            stepReader.FirstStepId = -1;
            stepReader.LastStepId = -1;
            stepReader.LastStepExitType = Dorvetec.Containers.StepExitType.None;

            if (XmlFormatter.ReadElementWithoutEmptyBody(stepReader.Reader, "Steps", new XmlFormatter.ReadAttributesHandler(stepReader.ReadStepAttributes), null, new XmlFormatter.ReadBodyHandler(stepReader.ReadStepNode), new XmlFormatter.ReadEndBodyHandler(stepReader.ResolveStepConnections)))
            {
                seedSteps = stepReader.LoadedSteps;
                undefinedFinishStep = stepReader.HasUnresolvedConnections;
                Int32 index;
                if (stepReader.IndexMap.TryGetValue(stepReader.FirstStepId, out index))
                {
                    // IndexMap turns a file step id into a list position; the step was appended
                    // while loading, so the position is valid at this point.
                    firstStep = this.GetSteps()[index];
                }
                if (stepReader.IndexMap.TryGetValue(stepReader.LastStepId, out index))
                {
                    lastStep = this.GetSteps()[index];
                }
                lastStepExitType = stepReader.LastStepExitType;
                return true;
            }
            seedSteps = Array.Empty<ModelStep>();
            return false;
        }

        //
        // Removes the steps that cannot be reached from the begin step
        //
        private void RemoveUnreachableSteps()
        {
            // Marks the steps reachable from the begin step, then walks positions from last to
            // first, so removing a step shifts only positions already checked. Begin and end are
            // kept even when unreachable. RemoveStep without cascade reroutes each removed step's
            // inputs to its successor.
            var reachability = new StepReachability();
            reachability.Process = this;

            // Mark reachable steps
            reachability.Reachable = new Boolean[this.GetSteps().Count];
            // The array is sized before the walk, one flag per current step, and MarkReachableStep
            // sets the flag at the step's list position.
            this.VisitReachableSteps(new Action<ModelStep>(reachability.MarkReachableStep));

            // Delete all that were not reachable
            for (var i = reachability.Reachable.Length - 1; i >= 0; i--)
            {
                if (!reachability.Reachable[i])
                {
                    var step = this.GetSteps()[i];
                    if (step != this.GetBeginStep()
                        && step != this.GetEndStep())
                    {
                        this.RemoveStep(step, false);
                    }
                }
            }
        }

        private void VisitReachableSteps(Action<ModelStep> visitor)
        {
            this.VisitReachableStepsFrom(this.GetBeginStep(), visitor, new List<ModelStep>());
        }

        /// <summary>
        /// Depth-first over primary and alternate exits; SecondAlternateExit targets are not
        /// followed from here. A step already in visited is skipped, so loops in the graph end the
        /// recursion.
        /// </summary>
        private void VisitReachableStepsFrom(ModelStep step, Action<ModelStep> visitor, List<ModelStep> visited)
        {
            if (!visited.Contains(step))
            {
                visitor(step);
                visited.Add(step);
                if (step.PrimaryExit != null && step.PrimaryExit.Target != null)
                {
                    this.VisitReachableStepsFrom(step.PrimaryExit.Target.entryPoint, visitor, visited);
                }
                if (step.AlternateExit != null && step.AlternateExit.Target != null)
                {
                    this.VisitReachableStepsFrom(step.AlternateExit.Target.entryPoint, visitor, visited);
                }
            }
        }

        /// <summary>
        /// Adds "_1", "_2" and so on to the original name, never stacked, until no process in the
        /// space has that Name. Example: "Load" and "Load_1" taken gives "Load_2". The comparison
        /// is exact and case-sensitive.
        /// </summary>
        private static String GetUniqueName(String name,
                                            Storage.ObjectDefinition processSpace)
        {
            var filter = new NameFilter();
            filter.Name = name;
            var suffix = 1;
            while (processSpace.Processes.Find(new System.Predicate<ProcessElement>(filter.HasName)) != null)
            {
                filter.Name = name + "_" + suffix.ToString();
                suffix++;
            }
            return filter.Name;
        }

        /// <summary>
        /// Creates or reuses a process for one Process element. In Standard mode an IsOverride
        /// process replaces an existing process with the same instance name, which is detached and
        /// later routed to the new one. Otherwise a valid InterfaceProcessID selects an existing
        /// process of that class. If neither applies a default process is added. The name is made
        /// unique only when it differs, ignoring case, from the chosen process's name.
        /// </summary>
        public static ProcessElement PasteProcessXml(XmlReader reader,
                                                     XmlReadContext context,
                                                     Storage.ObjectDefinition processSpace,
                                                     PasteMode mode)
        {
            ProcessElement process = null;
            ProcessElement replacedProcess = null;

            // The space's BeginSuspension() scope stays open for the whole paste, including rollback.
            using (processSpace.BeginSuspension())
            {
                try
                {
                    if (reader.Name == ProcessElementName)
                    {
                        var filter = new ProcessIdFilter();
                        filter.Name = reader.GetAttribute(NameAttribute);
                        var interfaceProcessId = reader.GetAttribute("InterfaceProcessID");

                        // The space may change both the name and the interface id before they are
                        // used, which is why both are passed by ref.
                        processSpace.DoInterfaceProcessNameFixup(context, ref filter.Name, ref interfaceProcessId);

                        if (mode == PasteMode.Standard)
                        {
                            var overrideFlag = new OverrideFlag();
                            overrideFlag.Value = false;
                            XmlFormatter.ReadBoolAttribute(reader, "IsOverride", new Action<Boolean>(overrideFlag.SetOverrideFlag));
                            if (overrideFlag.Value)
                            {
                                var existingProcess = processSpace.Processes.Find(new Predicate<ProcessElement>(filter.HasInstanceName));
                                if (existingProcess != null)
                                {
                                    process = processSpace.DetachProcess(existingProcess, false);
                                    replacedProcess = existingProcess;
                                }
                            }

                            if (!string.IsNullOrEmpty(interfaceProcessId) && process == null)
                            {
                                string[] splitName = interfaceProcessId.Split('.');
                                if (splitName.Length == 2)
                                {
                                    Dorvetec.ObjectClass processObjectClass;
                                    // Enum.TryParse matches the class part case-sensitively; a
                                    // failed parse or an unknown process name leaves process null,
                                    // and a default process is added below.
                                    if (Enum.TryParse(splitName[0], out processObjectClass))
                                    {
                                        var processIndex = Storage.ObjectDefinition.GetProcessIndex(processObjectClass, splitName[1]);
                                        if (processIndex != -1)
                                        {
                                            process = processSpace.GetProcessElement(processObjectClass, processIndex);
                                        }
                                    }
                                }
                            }
                        }

                        if (process == null)
                        {
                            process = processSpace.AddDefaultProcess();
                        }

                        if (filter.Name != null && !StringExtensions.IsSameIgnoreCaseAlt(process.InstanceName, filter.Name))
                        {
                            process.InstanceName = GetUniqueName(filter.Name, processSpace);
                        }
                        process.ReadProcessXml(reader, context); // load contents
                        if (replacedProcess != null)
                        {
                            processSpace.RaiseRouted(replacedProcess, process);
                        }
                    }
                }
                catch (ProbeException)
                {
                    throw;
                }
                catch (Exception exc) when (context.IsFragmentMode())
                {
                    System.Diagnostics.Trace.TraceError("Problem pasting process. Message: " + exc.Message);
                    if (process != null)
                    {
                        processSpace.DestroyNode(process);
                        process = null;
                    }
                }
            }

            // Raised after the suspension scope has been disposed, and only for a process that
            // survived the paste.
            if (process != null)
            {
                process.NotifyChanged();
            }
            return process;
        }

        #region PropertyGrid Stuff

        private const string ProcessElementName = "Process";
        private static readonly String TokenInstanceName = "TokenInstance";
        public static readonly String DeprecatedProcessesCategory = "Deprecated Processes";
        private String processCategory;

        public override TreeItemList GetGridPropertyItemList(TreeItemList items,
                                                             Bindings.ObjectDefinition definition)
        {
            // Adds an editable-list Category row whose choices come from GetProcessCategories and
            // whose undo goes through RestoreCategoryState.
            var category = items.FindOrAdd(ResourceStrings.CategoryName_General);
            items.Add(new TreeItem("Category", category, this.ProcessCategory, String.Empty, Dorvetec.PropertyGridFeel.editlist, "Category of the process",
                new RestorableProperty<String>(new Func<String>(this.GetProcessCategory), new Action<String>(this.SetProcessCategory), null, new Func<String[]>(this.GetProcessCategories), null, null, null, null, null, new Func<Object, Object, Object>(this.RestoreCategoryState))));

            return base.GetGridPropertyItemList(items, definition);
        }

        /// <summary>
        /// ProcessCategory determines in which category the process goes in propertygrid
        /// </summary>
        [Dorvetec.Containers.AdditionalPropertyBagInstanceTypeListProperty]
        [DisplayName("Category")]
        [Obfuscation(Exclude = true)]
        [Category("General")]
        public String ProcessCategory
        {
            // For an auto-created process the getter returns the stored category set inside the
            // auto-created group label, with an empty string in place of null. The setter raises
            // categoryChanged with the old value even when the value did not change.
            get
            {
                if (this.AutoCreated)
                {
                    return String.Format(ResourceStrings.AutoCreatedElementGroupLabel(), this.processCategory ?? String.Empty);
                }

                return this.processCategory;
            }
            set
            {
                var oldValue = this.processCategory;
                this.processCategory = value;
                this.OnProcessCategoryChanged(oldValue);
            }
        }

        private String GetProcessCategory()
        {
            return this.ProcessCategory;
        }

        private void SetProcessCategory(String value)
        {
            this.ProcessCategory = value;
        }

        /// <summary>
        /// Collects the distinct non-empty categories of all processes of the parent, with
        /// dictionary keys serving as a set, and sorts them by default string ordering. Example:
        /// "B", "A", "B", "" gives ["A", "B"].
        /// </summary>
        private String[] GetProcessCategories()
        {
            var categories = new Dictionary<string, string>();
            foreach (ProcessElement process in this.Parent.Processes)
            {
                if (!string.IsNullOrEmpty(process.ProcessCategory))
                {
                    categories[process.ProcessCategory] = string.Empty;
                }
            }

            return new List<string>(categories.Keys).OrderBy(DelegateCache.IdentitySelector ?? (DelegateCache.IdentitySelector = new Func<string, string>(DelegateCache.Instance.IdentityName))).ToArray();
        }

        /// <summary>
        /// A CategoryState handle restores both the category and the begin index it recorded. A
        /// plain string sets that category and resets the begin index to UnsetIndex. Either way the
        /// CategoryState returned holds the values before the change, ready for the next undo. Any
        /// other input returns null.
        /// </summary>
        private Object RestoreCategoryState(Object value, Object restoreHandle)
        {
            if (restoreHandle is CategoryState)
            {
                var other = (CategoryState)restoreHandle;
                return this.SetCategoryState(other.PreviousCategory, other.PreviousBeginIndex);
            }

            if (value is String)
            {
                return this.SetCategoryState((String)value, UnsetIndex);
            }

            return null;
        }

        /// <summary>
        /// Goes through the ProcessCategory setter and SetBeginStepIndex, so both categoryChanged
        /// and NotifyChanged fire.
        /// </summary>
        private object SetCategoryState(string category, int beginIndex)
        {
            var previousCategory = this.ProcessCategory;
            var previousBeginIndex = this.GetBeginStepIndex();
            this.ProcessCategory = category;
            this.SetBeginStepIndex(beginIndex);
            return new CategoryState() { PreviousCategory = previousCategory, PreviousBeginIndex = previousBeginIndex };
        }

        #endregion PropertyGrid Stuff

        #region Events for ProcessCategory

        private EventHandler<ProcessElement2.ProcessEventArgs> categoryChanged;

        /// <summary>
        /// Same lock-free compare-and-swap pattern as AddStepsChangedHandler, for category
        /// listeners.
        /// </summary>
        public void AddCategoryChangedHandler(EventHandler<ProcessElement2.ProcessEventArgs> value)
        {
            var current = this.categoryChanged;
            EventHandler<ProcessElement2.ProcessEventArgs> comparedValue;
            do
            {
                comparedValue = current;
                var newValue = (EventHandler<ProcessElement2.ProcessEventArgs>)Delegate.Combine(comparedValue, value);
                current = Interlocked.CompareExchange(ref this.categoryChanged, newValue, comparedValue);
            } while (current != comparedValue);
        }

        public void RemoveCategoryChangedHandler(EventHandler<ProcessElement2.ProcessEventArgs> value)
        {
            var current = this.categoryChanged;
            EventHandler<ProcessElement2.ProcessEventArgs> comparedValue;
            do
            {
                comparedValue = current;
                var newValue = (EventHandler<ProcessElement2.ProcessEventArgs>)Delegate.Remove(comparedValue, value);
                current = Interlocked.CompareExchange(ref this.categoryChanged, newValue, comparedValue);
            } while (current != comparedValue);
        }

        /// <summary>
        /// Listeners get the category before the change in the event arguments; the new value is on
        /// this process.
        /// </summary>
        private void OnProcessCategoryChanged(String previousCategory)
        {
            if (this.categoryChanged != null)
            {
                this.categoryChanged(this, new ProcessElement2.ProcessEventArgs(previousCategory));
            }
        }

        #endregion Events for ProcessCategory

        /// <summary>
        /// Used to determine if the Process is being executed
        /// </summary>
        /// <returns>True if the process is being executed. False otherwise.</returns>
        public Boolean IsInUse()
        {
            // True exactly when the parent object definition reports itself as the root; Parent
            // must be set.
            return this.Parent.IsRoot();
        }

        /// <summary>
        /// Looks up the process at this process's RunSpaceIndex in the parent facility; without an
        /// override flag or a facility the answer is false.
        /// </summary>
        private Boolean IsBaseProcessInUse()
        {
            if (this.isOverride
                && this.Parent.ParentFacility != null
                && this.Parent.ParentFacility.Processes[this.RunSpaceIndex].IsInUse())
            {
                return true;
            }
            return false;
        }

        #region AdditionalPropertyBagInstance

        /// <summary>
        /// The repeat-group hooks below send changes of the first group to stateVariableHandler and
        /// of the second to repeatGroupHandler, leaving any other group to the base class alone.
        /// Changes come in two phases: the "-ing" hook stages the change in the handler, and the
        /// matching "-ed" hook commits it.
        /// </summary>
        internal override void NotifyInsertingIntoRepeatGroup(RepeatGroup repeatGroup,
                                                              Object row)
        {
            if (repeatGroup == this.GetFirstRepeatGroup())
            {
                this.GetStateVariableHandler().RestoreSnapshot(row);
            }
            else if (repeatGroup == this.GetSecondRepeatGroup())
            {
                this.GetRepeatGroupHandler().RestoreSnapshot(row);
            }
            base.NotifyInsertingIntoRepeatGroup(repeatGroup, row);
        }

        /// <summary>
        /// For the two known groups the base class is not called, and the handler's commit result
        /// is returned in its place.
        /// </summary>
        internal override Object NotifyInsertedIntoRepeatGroup(RepeatGroup repeatGroup)
        {
            if (repeatGroup == this.GetFirstRepeatGroup())
            {
                return this.GetStateVariableHandler().CommitAdd();
            }
            else if (repeatGroup == this.GetSecondRepeatGroup())
            {
                return this.GetRepeatGroupHandler().CommitAdd();
            }

            return base.NotifyInsertedIntoRepeatGroup(repeatGroup);
        }

        /// <summary>
        /// The row index is staged together with restoreHandle before the base class removes the
        /// row, while the index is still valid.
        /// </summary>
        internal override void NotifyRemovingFromRepeatGroup(RepeatGroup repeatGroup,
                                                             TableRow row,
                                                             Object restoreHandle)
        {
            if (repeatGroup == this.GetFirstRepeatGroup())
            {
                this.GetStateVariableHandler().StageSnapshot(restoreHandle, row.RowIndex);
            }
            else if (repeatGroup == this.GetSecondRepeatGroup())
            {
                this.GetRepeatGroupHandler().StageSnapshot(restoreHandle, row.RowIndex);
            }
            base.NotifyRemovingFromRepeatGroup(repeatGroup, row, restoreHandle);
        }

        /// <summary>
        /// Hands back the snapshot staged by the removing hook; for the two known groups this
        /// replaces the base result.
        /// </summary>
        internal override Object NotifyRemovedFromRepeatGroup(RepeatGroup repeatGroup)
        {
            if (repeatGroup == this.GetFirstRepeatGroup())
            {
                return this.GetStateVariableHandler().TakePendingSnapshot();
            }
            else if (repeatGroup == this.GetSecondRepeatGroup())
            {
                return this.GetRepeatGroupHandler().TakePendingSnapshot();
            }

            return base.NotifyRemovedFromRepeatGroup(repeatGroup);
        }

        /// <summary>
        /// The move is passed to the handler before the base class swaps the rows and is committed
        /// in NotifySwappedInRepeatGroup.
        /// </summary>
        internal override void NotifySwappingInRepeatGroup(RepeatGroup repeatGroup,
                                                           Int32 fromIndex,
                                                           Int32 toIndex)
        {
            if (repeatGroup == this.GetFirstRepeatGroup())
            {
                this.GetStateVariableHandler().MoveDefinition(fromIndex, toIndex);
            }
            else if (repeatGroup == this.GetSecondRepeatGroup())
            {
                this.GetRepeatGroupHandler().MoveDefinition(fromIndex, toIndex);
            }
            base.NotifySwappingInRepeatGroup(repeatGroup, fromIndex, toIndex);
        }

        internal override void NotifySwappedInRepeatGroup(RepeatGroup repeatGroup)
        {
            if (repeatGroup == this.GetFirstRepeatGroup())
            {
                this.GetStateVariableHandler().CommitMove();
            }
            else if (repeatGroup == this.GetSecondRepeatGroup())
            {
                this.GetRepeatGroupHandler().CommitMove();
            }
            base.NotifySwappedInRepeatGroup(repeatGroup);
        }

        /// <summary>
        /// After a row leaves either group, duplicate-name errors in the column of the row's first
        /// cell are cleared in the remaining rows.
        /// </summary>
        public override void NotifyRepeatGroupRowRemoved(RepeatGroup repeatGroup,
                                                         TableRow removed)
        {
            if (repeatGroup == this.GetFirstRepeatGroup())
            {
                ClearOtherRowReferences(removed[0], this.GetFirstRepeatGroup());
            }
            else if (repeatGroup == this.GetSecondRepeatGroup())
            {
                ClearOtherRowReferences(removed[0], this.GetSecondRepeatGroup());
            }
            base.NotifyRepeatGroupRowRemoved(repeatGroup, removed);
        }

        /// <summary>
        /// An inserted row likewise clears duplicate-name errors in the other rows of its group,
        /// again using the column of its first cell.
        /// </summary>
        public override void NotifyRepeatGroupRowInserted(RepeatGroup repeatGroup,
                                                          TableRow rowInserted,
                                                          Int32 index,
                                                          Object restoreHandle)
        {
            if (repeatGroup == this.GetFirstRepeatGroup())
            {
                ClearOtherRowReferences(rowInserted[0], this.GetFirstRepeatGroup());
            }
            else if (repeatGroup == this.GetSecondRepeatGroup())
            {
                ClearOtherRowReferences(rowInserted[0], this.GetSecondRepeatGroup());
            }
            base.NotifyRepeatGroupRowInserted(repeatGroup, rowInserted, index, restoreHandle);
        }

        #endregion AdditionalPropertyBagInstance

        /// <summary>
        /// Presents one connector to ExitSelector as a flow segment, answering questions about the
        /// step that owns it. IsAlternateExit covers both alternate exits. SourceIsBegin checks the
        /// exact type ProcessTokenHandler. LoopsToSource is true when the connector enters its own
        /// owner. ExitsIntoSource wraps every connector entering the owner.
        /// </summary>
        private class ExitSourceAdapter : IFlowSegment
        {
            private readonly Connector exit;
            public ExitSourceAdapter(Connector exit)
            {
                this.exit = exit;
            }

            public Connector GetExitElement()
            {
                return this.exit;
            }

            public bool IsAlternateExit
            {
                get
                {
                    return (this.GetExitElement().Owner.AlternateExit == this.GetExitElement()) ||
                           (this.GetExitElement().Owner.SecondAlternateExit == this.GetExitElement());
                }
            }

            public bool HasSource
            {
                get
                {
                    return true;
                }
            }

            public int SourceIncomingCount
            {
                get
                {
                    return this.GetExitElement().Owner.Routing.entries.Count;
                }
            }

            public bool SourceIsBegin
            {
                get
                {
                    return this.GetExitElement().Owner.GetType() == typeof(ProcessTokenHandler);
                }
            }

            public bool LoopsToSource
            {
                get
                {
                    return this.GetExitElement().Owner.Routing.entries.Contains(this.GetExitElement());
                }
            }

            public IList<IFlowSegment> ExitsIntoSource
            {
                get
                {
                    return this.GetExitElement().Owner.Routing.entries.ConvertAll(ConverterCache.Converter ?? (ConverterCache.Converter = new Converter<Connector, IFlowSegment>(ConverterCache.Instance.CreateAdapter)));
                }
            }

            public Object ActualObject
            {
                get
                {
                    return this.GetExitElement();
                }
            }

            [Serializable]
            private sealed class ConverterCache
            {
                /// <summary>
                /// Made once on first use and then reused for every ExitsIntoSource call.
                /// </summary>
                public static Converter<Connector, IFlowSegment> Converter;
                public static readonly ConverterCache Instance = new ConverterCache();

                internal IFlowSegment CreateAdapter(Connector exit)
                {
                    return new ExitSourceAdapter(exit);
                }
            }
        }

        /// <summary>
        /// Records a step's three exit targets and a copy of its incoming connector list at removal
        /// time. RestoreSnapshot reconnects them, appends the step at the end of the list rather
        /// than its old position, raises ItemAdded, and throws on a second call.
        /// </summary>
        private class StepSnapshot
        {
            private ModelStep step;
            private EntryPointPropertyInstance primaryTarget;
            private EntryPointPropertyInstance alternateTarget;
            private EntryPointPropertyInstance secondAlternateTarget;
            private List<Connector> inputs;
            private ProcessElement process;
            private Boolean restored;

            public StepSnapshot(ModelStep step,
                                ProcessElement process)
            {
                this.step = step;
                this.process = process;
                this.primaryTarget = this.step.PrimaryExit.Target;
                if (this.step.AlternateExit != null)
                {
                    this.alternateTarget = this.step.AlternateExit.Target;
                }
                if (this.step.SecondAlternateExit != null)
                {
                    this.secondAlternateTarget = this.step.SecondAlternateExit.Target;
                }
                this.inputs = new List<Connector>(this.step.Routing.entries);
            }

            public void RestoreSnapshot()
            {
                if (this.restored)
                {
                    throw new InvalidOperationException("Can't restore more than once!");
                }

                this.restored = true;
                // The primary exit is always reconnected, to null too if it had no target;
                // alternate exits only when a target was recorded.
                this.step.PrimaryExit.Connect(this.primaryTarget); // reconnect step to after step

                if (this.alternateTarget != null)
                {
                    this.step.AlternateExit.Connect(this.alternateTarget); // reconnect step to alternative after step
                }

                if (this.secondAlternateTarget != null)
                {
                    this.step.SecondAlternateExit.Connect(this.secondAlternateTarget); // reconnect step to second alternative after step
                }

                foreach (var i in this.inputs)
                {
                    i.Connect(this.step.Routing); // reconnect step input to before step
                }

                // re-add to step collection
                this.process.GetSteps().Add(this.step);

                // Notify server of new object instance
                if (this.process.Parent != null)
                {
                    this.process.Parent.RaiseItemAdded(this.step);
                }
            }
        }

        /// <summary>
        /// Undoes MoveSteps in reverse order: it restores the removed steps, points the candidate's
        /// exit back at seedStep, then gives seedSuccessor's exit its old successor again. It
        /// throws when used a second time.
        /// </summary>
        private class RestoreStepsHandle
        {
            readonly ProcessElement process;
            readonly IEnumerable<StepSnapshot> snapshots;
            readonly ModelStep seedStep;
            readonly ModelStep seedSuccessor;
            readonly Dorvetec.Containers.StepExitType seedExitType;
            readonly ModelStep candidate;
            readonly Dorvetec.Containers.StepExitType candidateExitType;
            readonly ModelStep successorStep;
            Boolean restored;

            public RestoreStepsHandle(ProcessElement process,
                                      IEnumerable<StepSnapshot> snapshots,
                                      ModelStep seedStep,
                                      ModelStep seedSuccessor,
                                      Dorvetec.Containers.StepExitType seedExitType,
                                      ModelStep candidate,
                                      Dorvetec.Containers.StepExitType candidateExitType,
                                      ModelStep successorStep)
            {
                this.process = process;
                this.snapshots = snapshots;
                this.seedStep = seedStep;
                this.seedSuccessor = seedSuccessor;
                this.seedExitType = seedExitType;
                this.candidate = candidate;
                this.candidateExitType = candidateExitType;
                this.successorStep = successorStep;
            }

            public void RestoreSteps()
            {
                if (this.restored)
                {
                    throw new InvalidOperationException("RestoreStepsHandle has already been restored");
                }
                this.restored = true;

                this.process.RestoreMovedSteps(this.snapshots);
                this.process.ConnectExitToStep(this.candidate, this.candidateExitType, this.seedStep);

                if (this.seedSuccessor != null)
                {
                    this.process.ConnectExitToStep(this.seedSuccessor, this.seedExitType, this.successorStep);
                }
            }
        }

        /// <summary>
        /// Undoes a replace: it first reconnects the insertion exit to its old target, then the
        /// detach connector back to the moved step, and finally the step's primary exit to its old
        /// successor.
        /// </summary>
        private class RestoreConnectionHandle
        {
            private ProcessElement process;
            private ModelStep step;
            private ExitConnection removeConnection;
            private ExitConnection insertConnection;
            Boolean restored;

            public RestoreConnectionHandle(ModelStep step,
                                           ProcessElement process,
                                           ExitConnection removeConnection,
                                           ExitConnection insertConnection)
            {
                this.process = process;
                this.step = step;
                this.removeConnection = removeConnection;
                this.insertConnection = insertConnection;
            }

            public void RestoreConnection()
            {
                if (this.restored)
                {
                    throw new InvalidOperationException();
                }

                this.restored = true;
                this.insertConnection.Exit.Connect(this.insertConnection.Step); // reconnect the old structure as it was before the first remove
                this.removeConnection.Exit.Connect(this.step);

                // Restore inputs to beginning of removed action
                this.step.PrimaryExit.Connect(this.removeConnection.Step);
            }
        }

        /// <summary>
        /// Each static delegate is created the first time it is needed through the ?? pattern and
        /// then reused; the single Instance supplies the methods they point to.
        /// </summary>
        [Serializable]
        private sealed class DelegateCache
        {
            public static Predicate<ModelStep> BeginStepPredicate;
            public static Predicate<ModelStep> EndStepPredicate;
            public static Converter<Connector, IFlowSegment> ExitConverter;
            public static Func<string, string> IdentitySelector;
            public static readonly DelegateCache Instance = new DelegateCache();

            internal bool IsBeginStep(ModelStep step)
            {
                return step.GetType() == typeof(ProcessTokenHandler);
            }

            internal bool IsEndStep(ModelStep step)
            {
                return step.GetType() == typeof(EndInstance);
            }

            internal IFlowSegment WrapExit(Connector exit)
            {
                return new ExitSourceAdapter(exit);
            }

            internal string IdentityName(string name)
            {
                return name;
            }
        }

        private sealed class StepExclusionFilter
        {
            public IEnumerable<ModelStep> Excluded;

            /// <summary>
            /// Contains is evaluated against the Excluded sequence each time, so a lazy sequence is
            /// enumerated again for every connector tested.
            /// </summary>
            internal bool IsNotExcluded(Connector candidateChoice)
            {
                return !System.Linq.Enumerable.Contains(this.Excluded, candidateChoice.Owner);
            }
        }

        private sealed class PasteReader
        {
            public ProcessElement Process;
            public XmlReader Reader;
            public bool ExcludedFromLimits;
            public int BeginStepIndex;
            public List<PendingConnection> PendingConnections;
            public XmlReadContext Context;
            public bool HasUnresolvedConnections;
            public Action<bool> excludedHandler;
            public Action<bool> userExecutableHandler;

            /// <summary>
            /// Scope is compared ignoring case, and category and description are applied only when
            /// present and non-empty. Int32.TryParse writes 0 on failure, so an unparsable
            /// BeginStepID queues a link to step id 0.
            /// </summary>
            internal void ReadProcessAttributes(XmlReader reader)
            {
                if (StringExtensions.IsSameIgnoreCase(reader.GetAttribute("Scope"), "Public"))
                {
                    this.Process.SetScope(Dorvetec.DorvetecEnums.ElementScope.Public);
                }

                var category = reader.GetAttribute("Category");
                if (!String.IsNullOrEmpty(category))
                {
                    this.Process.ProcessCategory = category;
                }

                var description = reader.GetAttribute("Description");
                if (!String.IsNullOrEmpty(description))
                {
                    this.Process.Description = description;
                }

                XmlFormatter.ReadBoolAttribute(this.Reader, "ExcludedFromLimits", this.excludedHandler ?? (this.excludedHandler = new Action<Boolean>(this.SetExcludedFlag)));
                XmlFormatter.ReadBoolAttribute(this.Reader, "ShowAsUserExecutableProcess", this.userExecutableHandler ?? (this.userExecutableHandler = new Action<Boolean>(this.SetUserExecutableFlag)));

                var beginStep = reader.GetAttribute("BeginStepID");
                if (!String.IsNullOrEmpty(beginStep))
                {
                    Int32.TryParse(beginStep, out this.BeginStepIndex);
                }

                // Defer the step fix up in case of forward connections
                if (this.BeginStepIndex != -1)
                {
                    // The queued link is resolved in StepReader.ResolveStepConnections, against
                    // the ids recorded while the Steps element loads.
                    this.PendingConnections.Add(new PendingConnection()
                    {
                        Connection = this.Process.GetBeginStep().PrimaryExit,
                        StepIndex = this.BeginStepIndex,
                    });
                }
            }

            internal void SetExcludedFlag(Boolean value)
            {
                this.ExcludedFromLimits = value;
            }

            internal void SetUserExecutableFlag(Boolean value)
            {
                this.Process.SetIsUserExecutable(value);
            }

            /// <summary>
            /// True means the element was consumed as process properties or as a Steps element;
            /// false means neither reader took it. The outputs of ReadStepsXml are not used here.
            /// </summary>
            internal Boolean ReadStepElement(XmlReader reader)
            {
                if (this.Process.ReadXml(this.Reader, this.Context))
                {
                    return true;
                }

                IEnumerable<ModelStep> seedSteps;
                ModelStep firstStep, lastStep;
                Dorvetec.Containers.StepExitType lastStepExitType;
                if (this.Process.ReadStepsXml(this.Reader, this.Context, this.PendingConnections, ref this.HasUnresolvedConnections, out seedSteps, out firstStep, out lastStep, out lastStepExitType))
                {
                    return true;
                }
                return false;
            }
        }

        private sealed class StepReader
        {
            public int FirstStepId;
            public int LastStepId;
            public Dorvetec.Containers.StepExitType LastStepExitType;
            public XmlReader Reader;
            public XmlReadContext Context;
            public ProcessElement Process;
            public List<PendingConnection> PendingConnections;
            public Dictionary<int, int> IndexMap;
            public List<ModelStep> LoadedSteps;
            public bool HasUnresolvedConnections;
            public Action<Dorvetec.Containers.StepExitType> exitTypeHandler;
            public Action<int> indexHandler;

            internal void ReadStepAttributes(XmlReader reader)
            {
                var id = reader.GetAttribute("FirstStepID");
                if (!String.IsNullOrEmpty(id))
                {
                    Int32.TryParse(id, out this.FirstStepId);
                }

                id = reader.GetAttribute("LastStepID");
                if (!String.IsNullOrEmpty(id))
                {
                    Int32.TryParse(id, out this.LastStepId);
                }

                XmlFormatter.ReadBoolAttribute<Dorvetec.Containers.StepExitType>(reader, "LastStepExitType", this.exitTypeHandler ?? (this.exitTypeHandler = new Action<Dorvetec.Containers.StepExitType>(this.SetLastStepExitType)));
            }

            internal void SetLastStepExitType(Dorvetec.Containers.StepExitType value)
            {
                this.LastStepExitType = value;
            }

            internal bool ReadStepNode(XmlReader reader)
            {
                // The index callback fires while the step loads, so IndexMap is filled before this
                // returns.
                var step = ModelStep.LoadStep(this.Reader, this.Context, this.Process, this.PendingConnections, this.indexHandler ?? (this.indexHandler = new Action<Int32>(this.RecordStepIndex)));

                if (step != null)
                {
                    this.LoadedSteps.Add(step);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Maps the file id to the last list position, which needs the loader to have just
            /// appended the step. Example: with begin and end already in the list, a step with id 7
            /// maps 7→2.
            /// </summary>
            internal void RecordStepIndex(Int32 index)
            {
                // Record index relationship. Used for deferred connections after all steps are loaded
                this.IndexMap[index] = this.Process.GetSteps().Count - 1;
            }

            /// <summary>
            /// Runs when the Steps body ends, after every id is known, so forward references
            /// resolve. An id missing from the map sets HasUnresolvedConnections. A mapped position
            /// outside the list, or a null step there, is skipped.
            /// </summary>
            internal void ResolveStepConnections(XmlReader reader)
            {
                foreach (var pending in this.PendingConnections)
                {
                    Int32 index = -1;
                    if (this.IndexMap.TryGetValue(pending.StepIndex, out index))
                    {
                        if (index >= 0
                            && index < this.Process.GetSteps().Count)
                        {
                            ModelStep step = this.Process.GetSteps()[index];
                            if (step != null)
                            {
                                pending.Connection.Connect(step);
                            }
                        }
                    }
                    else
                    {
                        this.HasUnresolvedConnections = true;
                    }
                }
            }
        }

        private sealed class StepReachability
        {
            public ProcessElement Process;
            public Boolean[] Reachable;

            internal void MarkReachableStep(ModelStep step)
            {
                // The step must be in the list; its position indexes the array sized in
                // RemoveUnreachableSteps.
                var stepIndex = this.Process.GetSteps().IndexOf(step);

                this.Reachable[stepIndex] = true;
            }
        }

        private sealed class NameFilter
        {
            public string Name;

            internal bool HasName(ProcessElement process)
            {
                // Compares Name exactly; PasteProcessXml matches overrides on InstanceName through
                // ProcessIdFilter instead.
                return process.Name == this.Name;
            }
        }

        private sealed class ProcessIdFilter
        {
            public string Name;

            internal bool HasInstanceName(ProcessElement process)
            {
                return process.InstanceName == this.Name;
            }
        }

        private sealed class OverrideFlag
        {
            public bool Value;

            internal void SetOverrideFlag(bool value)
            {
                this.Value = value;
            }
        }

        private sealed class InstanceNameFilter
        {
            public string Name;

            internal bool HasInterfaceName(INamedIndexed item)
            {
                // Exact, case-sensitive match of the interface process name used by
                // InstanceNameChanging.
                return item.Name == this.Name;
            }
        }

        private enum ConnectionMode
        {
            /// <summary>
            /// RemoveStepInternal tests only for Detached; Normal and Reserved both take the
            /// rerouting path.
            /// </summary>
            Normal = 0,
            Reserved = 1,
            Detached = 2,
        };

        public struct ConnectionFlags
        {
            /// <summary>
            /// Filled by IsDescendantOfRoot; IsOtherObject and IsLocalOverride are never both set.
            /// </summary>
            public Boolean IsOtherObject;
            public Boolean IsLocalOverride;
            public Boolean HasInterfaceProcess;
        }

        /// <summary>
        /// This asserts that the user should/should not be prompted about overriding the Interface Process
        /// </summary>
        public enum PasteMode
        {
            /// <summary>
            /// Only Standard allows override replacement and interface-process lookup in
            /// PasteProcessXml; Override always adds a default process.
            /// </summary>
            Standard = 0,
            Override = 1,
        };

        /// <summary>
        /// Represents step removal handle
        /// </summary>
        public struct ExitConnection
        {
            /// <summary>
            /// Exit is the connector that was redirected. Step is the entry it led to, or null when
            /// the operation records none, as in ConnectStepExit and ConnectStepsFromExit.
            /// </summary>
            public Connector Exit;

            public EntryPointPropertyInstance Step;
        }

        public struct PendingConnection
        {
            public Connector Connection;
            /// <summary>
            /// A step id from the file, turned into a list position through StepReader's IndexMap,
            /// not used as a position directly.
            /// </summary>
            public Int32 StepIndex;
        }

        private struct CategoryState
        {
            /// <summary>
            /// Undo record returned by SetCategoryState: the category and begin index in force
            /// before the change.
            /// </summary>
            public string PreviousCategory;
            public int PreviousBeginIndex;
        }
    }
}
