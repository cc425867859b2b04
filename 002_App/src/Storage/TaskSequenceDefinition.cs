/*
 * Declares the property schema of a task sequence element and the element object that binds to it.
 * The definition's constructor builds a tree of property definitions: a precedence method
 * selector, a repeating table of tasks, a repeating table of loopback branches, a logging flag and
 * a notification type. Several task and loopback columns are switched by the precedence method,
 * and one by the task's branch type. TaskSequenceElement reads the five root properties back from
 * its property group in that same order, and CreateElementRunSpace hands the element to a new
 * IModelScope for each run. LoadOldDefaultValuesForLoadFrom changes the logging default for older
 * model files before the base loading runs.
 */
#pragma warning disable 1591 
namespace Storage
{
#region Element: TaskSequence

	using global::System;
	using global::Dorvetec.DorvetecEnums;
	using global::Properties2;
	using global::Hosting;
	using global::Bindings;
	using global::Constraints;
	using global::ModelElements;
	using global::DataTable2;
	using global::Experimentation;
	using global::Resources2;
	using global::Localization;
	using global::App.Experiments;
	using global::Xml;
	using ElementReferenceProperty = global::LogExpressions.ElementReferenceProperty;
	using ProcessElement = global::Definitions.ProcessElement;
	using RepeatGroup = global::Tables.RepeatGroup;

    /// <summary>
    /// Each property definition is created, given localized display text and a category, given a
    /// default as a string, and only then attached to its group, so the schema is complete once the
    /// constructor returns.
    /// </summary>
    internal class TaskSequenceDefinition : ElementDefinition
    {
	    public TaskSequenceDefinition(ServiceContainer services) : base("TaskSequence", services)
        {
            this.SetDescription(ResourceStrings.ElementDescriptionTaskSequence);

            // Declare the element properties for the class, adding to the base class's list.
            // First, the new TaskPrecedence property.
            EnumProperty taskPrecedenceDef = new EnumProperty("TaskPrecedenceMethod", typeof(TaskPrecedenceMethod));
            taskPrecedenceDef.DisplayName = ResourceStrings.TaskSequenceTaskPrecedenceMethodDisplayName();
            taskPrecedenceDef.Description = ResourceStrings.TaskSequenceTaskPrecedenceMethodDescription();
            taskPrecedenceDef.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            // The default is default(TaskPrecedenceMethod).ToString(), the enum's zero value. That
            // is also the value 0 that the switch settings below compare against, so a new element
            // starts in the mode where TaskSequenceNumber applies and TaskIDNumber does not.
            taskPrecedenceDef.DefaultString = default(TaskPrecedenceMethod).ToString();

            // Create the Tasks Repeat Group.
            RepeatingPropertyDefinition tasksRepeatGroup = new RepeatingPropertyDefinition("Tasks", this);
            tasksRepeatGroup.DisplayName = ResourceStrings.TaskSequenceTasksDisplayName();
            tasksRepeatGroup.Description = ResourceStrings.TaskSequenceTasksDescription();
            tasksRepeatGroup.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            // RequiredValue false lets an element have no task rows at all.
            tasksRepeatGroup.RequiredValue = false;
            // The header group starts expanded, and its Name serves as the category for every task
            // column below through tasksRepeatGroupHeader.Name.
            PropertyGroup tasksRepeatGroupHeader = new PropertyGroup { Name = ResourceStrings.CategoryName_TaskInformation, Description = ResourceStrings.CategoryName_TaskInformation, InitiallyExpanded = true };
            tasksRepeatGroup.Definitions.AddGroup(tasksRepeatGroupHeader);

            // Add the members to the repeat group.
            NumericProperty taskID = new NumericProperty("TaskIDNumber", NumericDataType.Integer);
            taskID.DisplayName = ResourceStrings.TaskSequenceTaskIDNumberDisplayName();
            taskID.Description = ResourceStrings.TaskSequenceTaskIDNumberDescription();
            taskID.CategoryName = tasksRepeatGroupHeader.Name;
            taskID.DefaultString = "1";
            // Switched by the precedence method with NotEqual 0, so task ID numbers apply in every
            // precedence mode except the zero value.
            taskID.SwitchProperty = taskPrecedenceDef;
            taskID.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            taskID.SetSwitchValue(0d);
            SequenceNumberPropertyDefinition taskSequence = new SequenceNumberPropertyDefinition("TaskSequenceNumber");
            taskSequence.DisplayName = ResourceStrings.TaskSequenceTaskSequenceNumberDisplayName();
            taskSequence.Description = ResourceStrings.TaskSequenceTaskSequenceNumberDescription();
            taskSequence.CategoryName = tasksRepeatGroupHeader.Name;
            // Sequence numbers default to 10 and use the opposite condition to the ID, Equal 0.
            // For any precedence value, exactly one of TaskIDNumber and TaskSequenceNumber is
            // switched on.
            taskSequence.DefaultString = "10";
            taskSequence.SwitchProperty = taskPrecedenceDef;
            taskSequence.SwitchNumericCondition = SwitchNumericConditions.Equal;
            taskSequence.SetSwitchValue(0d);
            PropertyDefinition taskName = new PropertyDefinition("TaskName");
            taskName.DisplayName = ResourceStrings.TaskSequenceTaskNameDisplayName();
            taskName.Description = ResourceStrings.TaskSequenceTaskNameDescription();
            taskName.CategoryName = tasksRepeatGroupHeader.Name;
            // The task name is optional and starts empty.
            taskName.DefaultString = string.Empty;
            taskName.RequiredValue = false;
            EnumProperty branchType = new EnumProperty("TaskBranchType", typeof(TaskBranchType));
            branchType.DisplayName = ResourceStrings.TaskSequenceTaskBranchTypeDisplayName();
            branchType.Description = ResourceStrings.TaskSequenceTaskBranchTypeDescription();
            branchType.CategoryName = tasksRepeatGroupHeader.Name;
            branchType.DefaultString = default(TaskBranchType).ToString();
            ExpressionProperty branch = new ExpressionProperty("TaskConditionOrProbability");
            branch.DisplayName = ResourceStrings.TaskSequenceTaskConditionOrProbabilityDisplayName();
            branch.Description = ResourceStrings.TaskSequenceTaskConditionOrProbabilityDescription();
            branch.CategoryName = tasksRepeatGroupHeader.Name;
            // The condition-or-probability expression is switched by the task's own branch type
            // and is active only when that type is not its zero value. With the default branch
            // type, default(TaskBranchType), the "0.0" default expression stays switched off.
            branch.SwitchProperty = branchType;
            branch.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            branch.SetSwitchValue(0d);
            branch.DefaultString = "0.0";
            ElementReferenceProperty processDef = new ElementReferenceProperty("TaskProcessName", typeof(ProcessElement));
            processDef.DisplayName = ResourceStrings.TaskSequenceTaskProcessNameDisplayName();
            processDef.Description = ResourceStrings.TaskSequenceTaskProcessNameDescription();
            processDef.CategoryName = tasksRepeatGroupHeader.Name;
            processDef.DefaultString = string.Empty;
            processDef.RequiredValue = false;
            // Only process elements can be referenced, and these two flags keep input arguments
            // and return values off the reference.
            processDef.allowProcessInputArguments = false;
            processDef.allowProcessReturnValues = false;
            TaskDependencyPropertyDefinition taskPredecessors = new TaskDependencyPropertyDefinition("TaskImmediatePredecessors");
            taskPredecessors.DisplayName = ResourceStrings.TaskSequenceTaskImmediatePredecessorsDisplayName();
            taskPredecessors.Description = ResourceStrings.TaskSequenceTaskImmediatePredecessorsDescription();
            taskPredecessors.CategoryName = tasksRepeatGroupHeader.Name;
            taskPredecessors.DefaultString = string.Empty;
            taskPredecessors.RequiredValue = false;
            // Predecessor lists apply only when the precedence method equals 1, and successor
            // lists below only when it equals 2. With value 1, a task carries an ID and a
            // predecessor list; with value 2, it carries an ID and a successor list.
            taskPredecessors.SwitchProperty = taskPrecedenceDef;
            taskPredecessors.SwitchNumericCondition = SwitchNumericConditions.Equal;
            taskPredecessors.SetSwitchValue(1d);
            TaskDependencyPropertyDefinition taskSuccessors = new TaskDependencyPropertyDefinition("TaskImmediateSuccessors");
            taskSuccessors.DisplayName = ResourceStrings.TaskSequenceTaskImmediateSuccessorsDisplayName();
            taskSuccessors.Description = ResourceStrings.TaskSequenceTaskImmediateSuccessorsDescription();
            taskSuccessors.CategoryName = tasksRepeatGroupHeader.Name;
            taskSuccessors.DefaultString = string.Empty;
            taskSuccessors.RequiredValue = false;
            taskSuccessors.SwitchProperty = taskPrecedenceDef;
            taskSuccessors.SwitchNumericCondition = SwitchNumericConditions.Equal;
            taskSuccessors.SetSwitchValue(2d);
            EnumProperty taskAutoCancel = new EnumProperty("TaskAutoCancelTrigger", typeof(TaskAutoCancelTrigger));
            taskAutoCancel.DisplayName = ResourceStrings.TaskSequenceTaskAutoCancelTriggerDisplayName();
            taskAutoCancel.Description = ResourceStrings.TaskSequenceTaskAutoCancelTriggerDescription();
            taskAutoCancel.CategoryName = tasksRepeatGroupHeader.Name;
            // The auto-cancel default names a specific member, AllPredecessorsCancelled, instead
            // of using default(...) as the other enum columns do.
            taskAutoCancel.DefaultString = TaskAutoCancelTrigger.AllPredecessorsCancelled.ToString();

            // Add everything to the repeat group.
            tasksRepeatGroup.Definitions.Add(taskID);
            tasksRepeatGroup.Definitions.Add(taskSequence);
            tasksRepeatGroup.Definitions.Add(taskName);
            tasksRepeatGroup.Definitions.Add(branchType);
            tasksRepeatGroup.Definitions.Add(branch);
            tasksRepeatGroup.Definitions.Add(processDef);
            tasksRepeatGroup.Definitions.Add(taskPredecessors);
            tasksRepeatGroup.Definitions.Add(taskSuccessors);
            tasksRepeatGroup.Definitions.Add(taskAutoCancel);

            // Create loopback group.
            RepeatingPropertyDefinition loopbackRepeatGroup = new RepeatingPropertyDefinition("LoopbackBranches", this);
            loopbackRepeatGroup.DisplayName = ResourceStrings.TaskSequenceLoopbackBranchesDisplayName();
            loopbackRepeatGroup.Description = ResourceStrings.TaskSequenceLoopbackBranchesDescription();
            loopbackRepeatGroup.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            // Like the task table, the loopback table is optional, so an element can have no
            // loopback rows.
            loopbackRepeatGroup.RequiredValue = false;
            PropertyGroup loopbackRepeatGroupHeader = new PropertyGroup { Name = ResourceStrings.CategoryName_LoopbackBranch, Description = ResourceStrings.CategoryName_LoopbackBranch, InitiallyExpanded = true };
            loopbackRepeatGroup.Definitions.AddGroup(loopbackRepeatGroupHeader);

            // Loopback endpoints are identified the same way as tasks. The from and to ID numbers
            // are switched on when the precedence method is not 0, and the sequence numbers below
            // when it is 0. All four are optional, with defaults of 1 and 10.
            NumericProperty lpFromTaskID = new NumericProperty("LoopbackFromTaskIDNumber", NumericDataType.Integer);
            lpFromTaskID.DisplayName = ResourceStrings.TaskSequenceLoopbackFromTaskIDNumberDisplayName();
            lpFromTaskID.Description = ResourceStrings.TaskSequenceLoopbackFromTaskIDNumberDescription();
            lpFromTaskID.CategoryName = loopbackRepeatGroupHeader.Name;
            lpFromTaskID.DefaultString = "1";
            lpFromTaskID.RequiredValue = false;
            lpFromTaskID.SwitchProperty = taskPrecedenceDef;
            lpFromTaskID.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            lpFromTaskID.SetSwitchValue(0d);
            NumericProperty lpToTaskID = new NumericProperty("LoopbackToTaskIDNumber", NumericDataType.Integer);
            lpToTaskID.DisplayName = ResourceStrings.TaskSequenceLoopbackToTaskIDNumberDisplayName();
            lpToTaskID.Description = ResourceStrings.TaskSequenceLoopbackToTaskIDNumberDescription();
            lpToTaskID.CategoryName = loopbackRepeatGroupHeader.Name;
            lpToTaskID.DefaultString = "1";
            lpToTaskID.RequiredValue = false;
            lpToTaskID.SwitchProperty = taskPrecedenceDef;
            lpToTaskID.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            lpToTaskID.SetSwitchValue(0d);
            SequenceNumberPropertyDefinition lpFromTaskSequence = new SequenceNumberPropertyDefinition("LoopbackFromTaskSequenceNumber");
            lpFromTaskSequence.DisplayName = ResourceStrings.TaskSequenceLoopbackFromTaskSequenceNumberDisplayName();
            lpFromTaskSequence.Description = ResourceStrings.TaskSequenceLoopbackFromTaskSequenceNumberDescription();
            lpFromTaskSequence.CategoryName = loopbackRepeatGroupHeader.Name;
            lpFromTaskSequence.DefaultString = "10";
            lpFromTaskSequence.RequiredValue = false;
            lpFromTaskSequence.SwitchProperty = taskPrecedenceDef;
            lpFromTaskSequence.SwitchNumericCondition = SwitchNumericConditions.Equal;
            lpFromTaskSequence.SetSwitchValue(0d);
            SequenceNumberPropertyDefinition lpToTaskSequence = new SequenceNumberPropertyDefinition("LoopbackToTaskSequenceNumber");
            lpToTaskSequence.DisplayName = ResourceStrings.TaskSequenceLoopbackToTaskSequenceNumberDisplayName();
            lpToTaskSequence.Description = ResourceStrings.TaskSequenceLoopbackToTaskSequenceNumberDescription();
            lpToTaskSequence.CategoryName = loopbackRepeatGroupHeader.Name;
            lpToTaskSequence.DefaultString = "10";
            lpToTaskSequence.RequiredValue = false;
            lpToTaskSequence.SwitchProperty = taskPrecedenceDef;
            lpToTaskSequence.SwitchNumericCondition = SwitchNumericConditions.Equal;
            lpToTaskSequence.SetSwitchValue(0d);
            EnumProperty lpBranchTypeDef = new EnumProperty("LoopbackBranchType", typeof(LoopbackBranchType));
            lpBranchTypeDef.DisplayName = ResourceStrings.TaskSequenceLoopbackBranchTypeDisplayName();
            lpBranchTypeDef.Description = ResourceStrings.TaskSequenceLoopbackBranchTypeDescription();
            lpBranchTypeDef.CategoryName = loopbackRepeatGroupHeader.Name;
            lpBranchTypeDef.DefaultString = default(LoopbackBranchType).ToString();
            // Unlike the task branch expression, this one has no switch property, so it stays
            // active whatever LoopbackBranchType is chosen.
            ExpressionProperty lpBranch = new ExpressionProperty("LoopbackConditionOrProbability");
            lpBranch.DisplayName = ResourceStrings.TaskSequenceLoopbackConditionOrProbabilityDisplayName();
            lpBranch.Description = ResourceStrings.TaskSequenceLoopbackConditionOrProbabilityDescription();
            lpBranch.CategoryName = loopbackRepeatGroupHeader.Name;
            lpBranch.DefaultString = "0.0";

            // Add properties to Loopback.
            loopbackRepeatGroup.Definitions.Add(lpFromTaskID);
            loopbackRepeatGroup.Definitions.Add(lpToTaskID);
            loopbackRepeatGroup.Definitions.Add(lpFromTaskSequence);
            loopbackRepeatGroup.Definitions.Add(lpToTaskSequence);
            loopbackRepeatGroup.Definitions.Add(lpBranchTypeDef);
            loopbackRepeatGroup.Definitions.Add(lpBranch);

            // Add logging properties.
            BooleanPropertyDefinition logTasksPropertyDef = new BooleanPropertyDefinition("LogTasks");
            logTasksPropertyDef.DisplayName = ResourceStrings.TaskSequenceLogTasksDisplayName();
            logTasksPropertyDef.Description = ResourceStrings.TaskSequenceLogTasksDescription();
            logTasksPropertyDef.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            // Logging is off by default; TaskSequenceElement.LoadOldDefaultValuesForLoadFrom sets
            // it to True for files older than version 154.
            logTasksPropertyDef.DefaultString = "False";

            EnumProperty errorTaskRef = new EnumProperty("InvalidTaskDependencyNotificationType", typeof(NotificationType));
            errorTaskRef.DisplayName = ResourceStrings.TaskSequenceInvalidTaskDependencyNotificationTypeDisplayName();
            errorTaskRef.Description = ResourceStrings.TaskSequenceInvalidTaskDependencyNotificationTypeDescription();
            errorTaskRef.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            // Invalid task dependencies are reported as errors unless another notification type is
            // chosen.
            errorTaskRef.DefaultString = NotificationType.Error.ToString();

            // Add the new collections to the element property defs.
            GetRootPropertyGroup().Add(taskPrecedenceDef);
            // The root entries added from taskPrecedenceDef through errorTaskRef are the five that
            // TaskSequenceElement.BindPropertyInstanceReferences reads, in this order, after the
            // base class's entries.
            GetRootPropertyGroup().Add(tasksRepeatGroup);
            GetRootPropertyGroup().Add(loopbackRepeatGroup);
            GetRootPropertyGroup().Add(logTasksPropertyDef);
            GetRootPropertyGroup().Add(errorTaskRef);
        }

	    /// <summary>
	    /// New instances are always created with private scope.
	    /// </summary>
	    public override ObjectInstance CreateInstance(string name)
        {
            return new TaskSequenceElement(this, name, ElementScope.Private);
        }

        /// <summary>
        /// Takes the cached definition registered for TaskSequenceDefinition in the given services
        /// container and returns a newly created element with that name, not the definition itself.
        /// The cast relies on that cached definition's CreateInstance returning a
        /// TaskSequenceElement, as the override above does.
        /// </summary>
        public static TaskSequenceElement FindDefinition(string name, ServiceContainer services)
        {
            return (TaskSequenceElement)GetCachedDefinition(typeof(TaskSequenceDefinition), services).CreateInstance(name);
        }

        public override Type ElementType
        {
            get { return typeof(TaskSequenceElement); }
        }

        /// <summary>
        /// Matches TaskSequenceElement.CreateElementRunSpace, which builds an IModelScope.
        /// </summary>
        public override Type RunSpaceType
        {
            get { return typeof(IModelScope); }
        }
	}

    internal class TaskSequenceElement : LogExpressions.ModelElement
    {
	    /// <summary>
	    /// Bound to the TaskPrecedenceMethod property, the first root entry the definition adds.
	    /// </summary>
	    private EnumGridProperty m_unitTypeProp;
	    /// <summary>
	    /// Rows of the Tasks repeating group.
	    /// </summary>
	    private Tables.RepeatGroup m_tasksProp;
	    /// <summary>
	    /// Rows of the LoopbackBranches repeating group.
	    /// </summary>
	    private Tables.RepeatGroup m_loopbackBranchesProp;
	    /// <summary>
	    /// Bound to the LogTasks boolean; LoadOldDefaultValuesForLoadFrom writes its raw value.
	    /// </summary>
	    private BoolExpression m_traceProp;
	    /// <summary>
	    /// Bound to the InvalidTaskDependencyNotificationType property.
	    /// </summary>
	    private EnumGridProperty m_taskNotificationTypeProp;

	    public EnumGridProperty UnitsProperty
	    {
		    get
		    {
			    return m_unitTypeProp;
	        }
		    private set
		    {
			    m_unitTypeProp = value;
	        }
	    }

	    public Tables.RepeatGroup TasksTable
	    {
		    get
            {
				return m_tasksProp;
	        }
		    private set
		    {
			    m_tasksProp = value;
	        }
        }

	    public Tables.RepeatGroup BranchesTable
	    {
		    get
            {
				return m_loopbackBranchesProp;
	        }
		    private set
		    {
			    m_loopbackBranchesProp = value;
	        }
        }

	    public BoolExpression StartScopeProperty
	    {
		    get
		    {
			    return m_traceProp;
	        }
		    private set
		    {
			    m_traceProp = value;
	        }
	    }

	    public EnumGridProperty EntryUnitsProperty
	    {
		    get
		    {
				return m_taskNotificationTypeProp;
			}
		    private set
		    {
			    m_taskNotificationTypeProp = value;
	        }
	    }

	    public TaskSequenceElement(TaskSequenceDefinition definition, string Name, ElementScope scope)
			: base(definition, Name, scope)
	    {
	    }

	    /// <summary>
	    /// Reads five consecutive slots right after the base class's slots, matching the five root
	    /// properties the definition adds in its constructor. Reordering either side makes a cast
	    /// throw or binds the wrong property. Returns the index past the last slot read, e.g. a
	    /// base returning 6 makes this return 11.
	    /// </summary>
	    protected override int BindPropertyInstanceReferences(int index)
	    {
		    index = base.BindPropertyInstanceReferences(index);
		    this.UnitsProperty = (EnumGridProperty)propertyGroup[index++];
		    this.TasksTable = (RepeatGroup)propertyGroup[index++];
		    this.BranchesTable = (RepeatGroup)propertyGroup[index++];
		    this.StartScopeProperty = (BoolExpression)propertyGroup[index++];
		    this.EntryUnitsProperty = (EnumGridProperty)propertyGroup[index++];
		    return index;
	    }

	    /// <summary>
	    /// A new IModelScope is built for each run, with this element supplying its configuration.
	    /// </summary>
	    public override LogExpressions.ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, ModelRun run)
	    {
		    return new IModelScope(parent, run, this);
	    }

        public override int IconIndex
	    {
		    get { return 20; }
	    }

	    /// <summary>
	    /// A file at version 153 gets LogTasks set to True here; a file at version 154 or later
	    /// skips this and is left to the base method.
	    /// </summary>
	    public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext context)
	    {
		    // For models read from versions below 154, RawValue on the LogTasks property is set to True
		    // before the base class loads its own old defaults.
		    if (context.GetFileVersion() < 154)
		    {
			    StartScopeProperty.RawValue = BooleanType.True.ToString();
		    }
		    base.LoadOldDefaultValuesForLoadFrom(context);
	    }
    }
#endregion
}
#pragma warning restore 1591
