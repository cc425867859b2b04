/*
 * Defines the design-time shape of the Insert step: a queue state reference, an object type
 * choice, an object element reference and a rank placement expression, added to the root property
 * group in that order. Run-time behaviour lives in QueueInsertStep, which CreateInstance returns
 * for each named use of the step.
 */
using LogExpressions;
namespace Steps
{
	using System;
	using Bindings;
	using Constraints;
	using Definitions;
	using Hosting;
	using Localization;
	using Dorvetec.Containers;
	using Storage;

	[StepCategory("Regular")]
	internal class InsertStep : SingletonStepDefinition<InsertStep>
	{
		public InsertStep(ServiceContainer container) : base("Insert", container, default(ValueTuple<string, string, string>?))
		{
			this.SetDescription(ResourceStrings.StepDescriptionInsert());
			StateReferenceProperty t1 = new StateReferenceProperty("QueueStateName")
			{
				DisplayName = ResourceStrings.InsertQueueStateNameDisplayName(),
				Description = ResourceStrings.InsertQueueStateNameDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic
			};
			// The Queue reference type narrows this property to queue states. It defaults to empty
			// and is optional.
			t1.SetReferenceType(Dorvetec.DorvetecEnums.StateReferenceType.Queue);
			t1.DefaultString = string.Empty;
			t1.RequiredValue = false;
			StateReferenceProperty queueState = t1;
			EnumProperty t2 = new EnumProperty("ObjectType", typeof(Dorvetec.DorvetecEnums.InsertObjectType))
			{
				DisplayName = ResourceStrings.InsertObjectTypeDisplayName(),
				Description = ResourceStrings.InsertObjectTypeDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = Dorvetec.DorvetecEnums.InsertObjectType.Entity.ToString()
			};
			ElementReferenceProperty t3 = new ElementReferenceProperty("Object")
			{
				DisplayName = ResourceStrings.InsertObjectDisplayName(),
				Description = ResourceStrings.InsertObjectDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// Object is linked to ObjectType as its switch property with a switch value of 2,
			// tying this property to the ObjectType setting.
			t3.SwitchProperty = t2;
			t3.SetSwitchValue(2d);
			ElementReferenceProperty objectProperty = t3;
			// RankPlacement defaults to empty, so no rank expression applies unless the user
			// supplies one.
			ExpressionProperty t4 = new ExpressionProperty("RankPlacement")
			{
				DisplayName = ResourceStrings.InsertRankPlacementDisplayName(),
				Description = ResourceStrings.InsertRankPlacementDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			this.GetRootPropertyGroup().Add(queueState);
			this.GetRootPropertyGroup().Add(t2);
			this.GetRootPropertyGroup().Add(objectProperty);
			this.GetRootPropertyGroup().Add(t4);
		}

		/// <summary>
		/// Instances are QueueInsertStep rather than a class named after this definition.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			return new QueueInsertStep(name, this.Context);
		}
	}
}
