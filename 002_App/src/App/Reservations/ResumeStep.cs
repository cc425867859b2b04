/*
 * Defines the property layout of the Resume step; its instances are ResumeStep2 objects made by
 * CreateInstance. A top-level ResumeType enum selects which target properties apply: ProcessName
 * and TokenMatchCondition at value 0, ObjectType at 1, FlowRegulatorName at 2 and BatchLogicName
 * at 3. Object is switched in turn on ObjectType value 2. The repeating ResumeActions property
 * repeats the same choice per row, plus a skip condition in an advanced group, so each row can
 * name its own target.
 */
namespace App.Reservations
{
	using App.Inventory;
	using Bindings;
	using Constraints;
	using Definitions;
	using Localization;
	using LogExpressions;
	using ModelElements;
	using Properties2;
	using Storage;
	using Dorvetec.Containers;
	using Dorvetec.DorvetecEnums;
	using RegulatorElement2 = Resources2.RegulatorElement2;

	[StepCategory("Regular")]
	internal class ResumeStep : SingletonStepDefinition<ResumeStep>
	{
		/// <summary>
		/// Registers the step as Resume, with no exit tuple passed to the base.
		/// </summary>
		public ResumeStep(ServiceContainer div) : base("Resume", div, null)
		{
			SetDescription(ResourceStrings.StepDescriptionResume());
			// ResumeType is required and defaults to ProcessActions. The switches below compare
			// its numeric value against 0, 1, 2 and 3.
			EnumProperty resumeType = new EnumProperty("ResumeType", typeof(SuspendResumeType))
			{
				DisplayName = ResourceStrings.Resume_ResumeType_DisplayName,
				Description = ResourceStrings.Resume_ResumeType_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = SuspendResumeType.ProcessActions.ToString(),
				RequiredValue = true
			};
			// ProcessName applies only when ResumeType equals 0. Its value list is unfiltered, and
			// input arguments and return values are turned off on the reference. The casts to
			// PropertyDefinition set the filter and switch through the base type.
			ElementReferenceProperty processNameSetup = new ElementReferenceProperty("ProcessName", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.Resume_ProcessName_DisplayName,
				Description = ResourceStrings.Resume_ProcessName_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((PropertyDefinition)processNameSetup).ValueListFilterType = PropertyValueListFilterType.None;
			((PropertyDefinition)processNameSetup).SwitchProperty = resumeType;
			processNameSetup.SwitchNumericCondition = SwitchNumericConditions.Equal;
			processNameSetup.SetSwitchValue(0);
			processNameSetup.allowProcessInputArguments = false;
			processNameSetup.allowProcessReturnValues = false;
			ElementReferenceProperty processName = processNameSetup;
			// Uses the same switch as ProcessName, so the token match condition applies in the
			// same case as the process reference.
			ExpressionProperty tokenMatchConditionSetup = new ExpressionProperty("TokenMatchCondition")
			{
				DisplayName = ResourceStrings.Resume_TokenMatchCondition_DisplayName,
				Description = ResourceStrings.Resume_TokenMatchCondition_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false,
				SupportForeignStates = true
			};
			tokenMatchConditionSetup.SwitchProperty = resumeType;
			tokenMatchConditionSetup.SwitchNumericCondition = SwitchNumericConditions.Equal;
			tokenMatchConditionSetup.SetSwitchValue(0);
			ExpressionProperty tokenMatchCondition = tokenMatchConditionSetup;
			// ObjectType applies at ResumeType 1 and defaults to FlowRegulator. It is itself the
			// switch for Object below.
			EnumProperty objectTypeSetup = new EnumProperty("ObjectType", typeof(SuspendResumeObjectType))
			{
				DisplayName = ResourceStrings.Resume_ObjectType_DisplayName,
				Description = ResourceStrings.Resume_ObjectType_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = SuspendResumeObjectType.FlowRegulator.ToString()
			};
			objectTypeSetup.SwitchProperty = resumeType;
			objectTypeSetup.SwitchNumericCondition = SwitchNumericConditions.Equal;
			objectTypeSetup.SetSwitchValue(1);
			EnumProperty objectType = objectTypeSetup;
			// Object depends on ObjectType value 2 rather than on ResumeType directly, which makes
			// a two-level switch. It applies only when ResumeType selects ObjectType and
			// ObjectType has value 2.
			ElementReferenceProperty resumeObjectSetup = new ElementReferenceProperty("Object")
			{
				DisplayName = ResourceStrings.Resume_Object_DisplayName,
				Description = ResourceStrings.Resume_Object_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			resumeObjectSetup.SwitchProperty = objectType;
			resumeObjectSetup.SetSwitchValue(2);
			ElementReferenceProperty resumeObject = resumeObjectSetup;
			// FlowRegulatorName applies at ResumeType 2, and its references are limited to the
			// RegulatorElement2 type aliased above.
			ElementReferenceProperty flowRegulatorNameSetup = new ElementReferenceProperty("FlowRegulatorName", typeof(RegulatorElement2))
			{
				DisplayName = ResourceStrings.Resume_FlowRegulatorName_DisplayName,
				Description = ResourceStrings.Resume_FlowRegulatorName_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			flowRegulatorNameSetup.SwitchProperty = resumeType;
			flowRegulatorNameSetup.SwitchNumericCondition = SwitchNumericConditions.Equal;
			flowRegulatorNameSetup.SetSwitchValue(2);
			ElementReferenceProperty flowRegulatorName = flowRegulatorNameSetup;
			// BatchLogicName applies at ResumeType 3 and references QueueBlockElement.
			ElementReferenceProperty batchLogicNameSetup = new ElementReferenceProperty("BatchLogicName", typeof(QueueBlockElement))
			{
				DisplayName = ResourceStrings.Resume_BatchLogicName_DisplayName,
				Description = ResourceStrings.Resume_BatchLogicName_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			batchLogicNameSetup.SwitchProperty = resumeType;
			batchLogicNameSetup.SwitchNumericCondition = SwitchNumericConditions.Equal;
			batchLogicNameSetup.SetSwitchValue(3);
			ElementReferenceProperty batchLogicName = batchLogicNameSetup;
			// ResumeActions is optional and may hold any number of rows, each carrying its own
			// copy of the target choice above.
			RepeatingPropertyDefinition resumeActions = new RepeatingPropertyDefinition("ResumeActions", this)
			{
				DisplayName = ResourceStrings.Resume_ResumeActions_DisplayName,
				Description = ResourceStrings.Resume_ResumeActions_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				RequiredValue = false
			};
			// Row properties join these groups through CategoryName. The basic group starts
			// expanded and the advanced group starts collapsed.
			PropertyGroup basicGroupSetup = new PropertyGroup();
			basicGroupSetup.Name = ResourceStrings.CategoryName_BasicLogic;
			basicGroupSetup.Description = ResourceStrings.CategoryName_BasicLogic;
			basicGroupSetup.InitiallyExpanded = true;
			PropertyGroup basicGroup = basicGroupSetup;
			PropertyGroup advancedGroupSetup = new PropertyGroup();
			advancedGroupSetup.Name = ResourceStrings.CategoryName_AdvancedOptions;
			advancedGroupSetup.Description = ResourceStrings.CategoryName_AdvancedOptions;
			advancedGroupSetup.InitiallyExpanded = false;
			PropertyGroup advancedGroup = advancedGroupSetup;
			resumeActions.Definitions.AddGroup(basicGroup);
			resumeActions.Definitions.AddGroup(advancedGroup);
			// Row properties reuse the top-level display strings and defaults. Their switches
			// point at actionResumeType and actionObjectType, so each row switches on its own
			// values, independent of the top-level choice.
			EnumProperty actionResumeType = new EnumProperty("ResumeActionsResumeType", typeof(SuspendResumeType))
			{
				DisplayName = ResourceStrings.Resume_ResumeType_DisplayName,
				Description = ResourceStrings.Resume_ResumeType_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = SuspendResumeType.ProcessActions.ToString(),
				RequiredValue = true
			};
			// Same settings as ProcessName, switched on the row's ResumeType equal to 0.
			ElementReferenceProperty actionProcessNameSetup = new ElementReferenceProperty("ResumeActionsProcessName", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.Resume_ProcessName_DisplayName,
				Description = ResourceStrings.Resume_ProcessName_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((PropertyDefinition)actionProcessNameSetup).ValueListFilterType = PropertyValueListFilterType.None;
			((PropertyDefinition)actionProcessNameSetup).SwitchProperty = actionResumeType;
			actionProcessNameSetup.SwitchNumericCondition = SwitchNumericConditions.Equal;
			actionProcessNameSetup.SetSwitchValue(0);
			actionProcessNameSetup.allowProcessInputArguments = false;
			actionProcessNameSetup.allowProcessReturnValues = false;
			ElementReferenceProperty actionProcessName = actionProcessNameSetup;
			// Shares the row's process switch value 0, like its top-level counterpart.
			ExpressionProperty actionTokenMatchConditionSetup = new ExpressionProperty("ResumeActionsTokenMatchCondition")
			{
				DisplayName = ResourceStrings.Resume_TokenMatchCondition_DisplayName,
				Description = ResourceStrings.Resume_TokenMatchCondition_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false,
				SupportForeignStates = true
			};
			actionTokenMatchConditionSetup.SwitchProperty = actionResumeType;
			actionTokenMatchConditionSetup.SwitchNumericCondition = SwitchNumericConditions.Equal;
			actionTokenMatchConditionSetup.SetSwitchValue(0);
			ExpressionProperty actionTokenMatchCondition = actionTokenMatchConditionSetup;
			// Applies at the row's ResumeType 1, defaults to FlowRegulator and is the switch for
			// the row's Object.
			EnumProperty actionObjectTypeSetup = new EnumProperty("ResumeActionsObjectType", typeof(SuspendResumeObjectType))
			{
				DisplayName = ResourceStrings.Resume_ObjectType_DisplayName,
				Description = ResourceStrings.Resume_ObjectType_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = SuspendResumeObjectType.FlowRegulator.ToString()
			};
			actionObjectTypeSetup.SwitchProperty = actionResumeType;
			actionObjectTypeSetup.SwitchNumericCondition = SwitchNumericConditions.Equal;
			actionObjectTypeSetup.SetSwitchValue(1);
			EnumProperty actionObjectType = actionObjectTypeSetup;
			// Switched on the row's ObjectType value 2.
			ElementReferenceProperty actionObjectSetup = new ElementReferenceProperty("ResumeActionsObject")
			{
				DisplayName = ResourceStrings.Resume_Object_DisplayName,
				Description = ResourceStrings.Resume_Object_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			actionObjectSetup.SwitchProperty = actionObjectType;
			actionObjectSetup.SetSwitchValue(2);
			ElementReferenceProperty actionObject = actionObjectSetup;
			// Applies at the row's ResumeType 2.
			ElementReferenceProperty actionFlowRegulatorNameSetup = new ElementReferenceProperty("ResumeActionsFlowRegulatorName", typeof(RegulatorElement2))
			{
				DisplayName = ResourceStrings.Resume_FlowRegulatorName_DisplayName,
				Description = ResourceStrings.Resume_FlowRegulatorName_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			actionFlowRegulatorNameSetup.SwitchProperty = actionResumeType;
			actionFlowRegulatorNameSetup.SwitchNumericCondition = SwitchNumericConditions.Equal;
			actionFlowRegulatorNameSetup.SetSwitchValue(2);
			ElementReferenceProperty actionFlowRegulatorName = actionFlowRegulatorNameSetup;
			// Applies at the row's ResumeType 3. Unlike the other row properties, its name has no
			// ResumeActions prefix, so it shares the name BatchLogicName with the top-level
			// property.
			ElementReferenceProperty actionBatchLogicNameSetup = new ElementReferenceProperty("BatchLogicName", typeof(QueueBlockElement))
			{
				DisplayName = ResourceStrings.Resume_BatchLogicName_DisplayName,
				Description = ResourceStrings.Resume_BatchLogicName_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			actionBatchLogicNameSetup.SwitchProperty = actionResumeType;
			actionBatchLogicNameSetup.SwitchNumericCondition = SwitchNumericConditions.Equal;
			actionBatchLogicNameSetup.SetSwitchValue(3);
			ElementReferenceProperty actionBatchLogicName = actionBatchLogicNameSetup;
			// The only row property with no top-level counterpart. It is placed in the collapsed
			// advanced group.
			ExpressionProperty actionSkipResumeCondition = new ExpressionProperty("ResumeActionsSkipResumeCondition")
			{
				DisplayName = ResourceStrings.Resume_SkipResumeCondition_DisplayName,
				Description = ResourceStrings.Resume_SkipResumeCondition_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// Each row gets eight properties, all created and switched before they are added.
			resumeActions.Definitions.Add(actionResumeType);
			resumeActions.Definitions.Add(actionProcessName);
			resumeActions.Definitions.Add(actionTokenMatchCondition);
			resumeActions.Definitions.Add(actionObjectType);
			resumeActions.Definitions.Add(actionObject);
			resumeActions.Definitions.Add(actionFlowRegulatorName);
			resumeActions.Definitions.Add(actionBatchLogicName);
			resumeActions.Definitions.Add(actionSkipResumeCondition);
			// The root holds seven single-target properties, followed by the ResumeActions rows.
			GetRootPropertyGroup().Add(resumeType);
			GetRootPropertyGroup().Add(processName);
			GetRootPropertyGroup().Add(tokenMatchCondition);
			GetRootPropertyGroup().Add(objectType);
			GetRootPropertyGroup().Add(resumeObject);
			GetRootPropertyGroup().Add(flowRegulatorName);
			GetRootPropertyGroup().Add(batchLogicName);
			GetRootPropertyGroup().Add(resumeActions);
		}

		public override ObjectInstance CreateInstance(string instanceName)
		{
			// Instances are built as ResumeStep2 with this definition's Context.
			return new ResumeStep2(instanceName, Context);
		}
	}
}
