/*
 * Defines two step types for a token-driven model: an unpark step that takes an entity off its
 * station, and a reserve-release step whose definition only builds properties. Each definition
 * builds its property schema once in its constructor from enum selectors, element references and
 * expressions, and links dependent fields to a chosen selector value through switch properties.
 * CreateInstance hands out one instance object per named use. UnParkStepInstance binds to its
 * named property instances, remaps names and defaults from older files during load, and in Execute
 * resolves the entity, detaches it from its station and routes the token through PrimaryExit.
 */
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using System;
namespace Steps2
{
	/// <summary>
	/// Singleton definition of the UnPark step, filed under the "Entity" category. Its constructor
	/// registers three properties on the root group, in this order: EntityType, EntityObject and
	/// TokenWaitAction.
	/// </summary>
	[StepCategory("Entity")]
	class UnParkStep : global::Definitions.SingletonStepDefinition<UnParkStep>
	{
		/// <summary>
		/// Passes a null optional tuple to the base. Each property is fully configured before any
		/// is added to the root group at the end, so the switch link from EntityObject to
		/// EntityType already exists when both are registered.
		/// </summary>
		public UnParkStep(global::Constraints.ServiceContainer services) : base("UnPark", services, default(ValueTuple<string, string, string>?))
		{
			this.SetDescription(global::Localization.ResourceStrings.StepDescriptionUnPark());
			// EntityType is a required enum over ParkUnParkType that defaults to Entity. It is the
			// selector EntityObject switches on, and Execute passes both of them together to the
			// element resolver.
			global::Storage.EnumProperty entityType = new global::Storage.EnumProperty("EntityType", typeof(ParkUnParkType));
			entityType.DisplayName = global::Localization.ResourceStrings.UnParkEntityTypeDisplayName();
			entityType.Description = global::Localization.ResourceStrings.UnParkEntityTypeDescription();
			entityType.DefaultString = ParkUnParkType.Entity.ToString();
			entityType.CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions;
			entityType.RequiredValue = true;
			// EntityObject is optional with an empty default. Its value only matters together with
			// EntityType, since Execute always passes the pair to the resolver.
			global::LogExpressions.ElementReferenceProperty entityObject = new global::LogExpressions.ElementReferenceProperty("EntityObject");
			entityObject.DisplayName = global::Localization.ResourceStrings.UnParkEntityObjectDisplayName();
			entityObject.Description = global::Localization.ResourceStrings.UnParkEntityObjectDescription();
			entityObject.DefaultString = string.Empty;
			entityObject.RequiredValue = false;
			entityObject.CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions;
			((global::Properties2.PropertyDefinition)entityObject).SwitchProperty = (global::ModelElements.NumericProperty)entityType;
			// Ties EntityObject to EntityType value 2 through the switch property assigned on the
			// line above. With the default Entity selection, this link decides whether
			// EntityObject applies.
			entityObject.SetSwitchValue(2.0);
			// Chooses when the token leaves the step relative to the entity's transfer. Execute
			// reads it per token after the entity has exited its station.
			global::Storage.EnumProperty tokenWaitAction = new global::Storage.EnumProperty("TokenWaitAction", typeof(global::Dorvetec.DorvetecEnums.TransferTokenWaitAction));
			tokenWaitAction.DisplayName = global::Localization.ResourceStrings.UnParkTokenWaitActionDisplayName();
			tokenWaitAction.Description = global::Localization.ResourceStrings.UnParkTokenWaitActionDescription();
			// The current default is enum value 2. Files saved before version 28 get value 1
			// instead, through LoadOldDefaultValuesForLoadFrom.
			tokenWaitAction.DefaultString = ((global::Dorvetec.DorvetecEnums.TransferTokenWaitAction)2).ToString();
			// Three flags: the first is false and the last two are true. Values 1 and 2 are the
			// two that Execute's switch acts on and that serve as the current and old defaults.
			tokenWaitAction.SetAllowedValues(new bool[]
			{
				false,
				true,
				true
			});
			tokenWaitAction.CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions;
			// The instance later finds these properties by name, so renaming any of the three name
			// strings also requires a matching change in BindToPropertyInstances.
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)entityType);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)entityObject);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)tokenWaitAction);
		}

		/// <summary>
		/// Creates a new UnParkStepInstance for each named use, passing this definition's Context
		/// as the service container.
		/// </summary>
		public override global::Bindings.ObjectInstance CreateInstance(string name)
		{
			return new global::Steps2.UnParkStepInstance(name, Context);
		}
	}
}
namespace Steps2
{
	/// <summary>
	/// Per-use instance of the UnPark step. It caches typed handles to its three property instances
	/// after binding and uses them during load (name remapping and old defaults) and in Execute.
	/// </summary>
	class UnParkStepInstance : global::Definitions.SeededDefinitionBase<global::Steps2.UnParkStep>
	{

		/// <summary>
		/// Set by BindToPropertyInstances. It stays null before binding, or if the instance found
		/// is not an EnumGridProperty.
		/// </summary>
		private global::Storage.EnumGridProperty entityTypeProperty;


		/// <summary>
		/// Handle to the EntityObject instance. It is null if the lookup or the
		/// ElementPropertyInstance cast fails.
		/// </summary>
		private global::LogExpressions.ElementPropertyInstance entityObjectProperty;


		/// <summary>
		/// Handle to the TokenWaitAction instance. Both LoadOldDefaultValuesForLoadFrom and Execute
		/// dereference it.
		/// </summary>
		private global::Storage.EnumGridProperty tokenWaitActionProperty;

		/// <summary>
		/// Holds no state of its own. The cached property fields stay null until
		/// BindToPropertyInstances runs.
		/// </summary>
		public UnParkStepInstance(string name, global::Constraints.ServiceContainer services) : base(name, services)
		{
		}

		/// <summary>
		/// Looks up each property instance by exact name with Flag0 and converts it with as, so a
		/// missing or differently typed instance leaves the field null rather than throwing. The
		/// base implementation runs only after all three fields are set.
		/// </summary>
		protected override void BindToPropertyInstances()
		{
			this.entityTypeProperty = (this.propertyGroup.Find(delegate (global::Properties2.PropertyInstance property)
			{
				// These names must equal the ones given to the definitions in UnParkStep's
				// constructor, or the handle stays null.
				return property.Name == "EntityType";
			}, global::AllocationModel.FactoryFlag.Flag0) as global::Storage.EnumGridProperty);
			this.entityObjectProperty = (this.propertyGroup.Find(delegate (global::Properties2.PropertyInstance property)
			{
				return property.Name == "EntityObject";
			}, global::AllocationModel.FactoryFlag.Flag0) as global::LogExpressions.ElementPropertyInstance);
			this.tokenWaitActionProperty = (this.propertyGroup.Find(delegate (global::Properties2.PropertyInstance property)
			{
				return property.Name == "TokenWaitAction";
			}, global::AllocationModel.FactoryFlag.Flag0) as global::Storage.EnumGridProperty);
			base.BindToPropertyInstances();
		}
		/// <summary>
		/// Returns the cached handle without looking it up again. The result is null if binding has
		/// not run yet.
		/// </summary>
		public global::Storage.EnumGridProperty GetEntityTypeProperty()
		{
			return this.entityTypeProperty;
		}
		public global::LogExpressions.ElementPropertyInstance GetEntityObjectProperty()
		{
			return this.entityObjectProperty;
		}
		public global::Storage.EnumGridProperty GetTokenWaitActionProperty()
		{
			return this.tokenWaitActionProperty;
		}

		/// <summary>
		/// Maps property names from older saved files onto the current EntityType property, so the
		/// old values load into it. Both checks compare the file version first, so newer files with
		/// those names fall through to the base lookup.
		/// </summary>
		public override global::Properties2.PropertyInstance GetPropertyForLoad(string propertyName, global::Xml.XmlReadContext context)
		{
			// Example: a version-20 file with "UnParkType" loads into EntityType, while a
			// version-30 file with the same name goes to the base lookup.
			if (context.GetFileVersion() < 25 && global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(propertyName, "UnParkType"))
			{
				return this.GetEntityTypeProperty();
			}
			// "ObjectType" is remapped for any file older than version 78. For example, a
			// version-50 file with "ObjectType" loads into EntityType.
			if (context.GetFileVersion() < 78 && global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(propertyName, "ObjectType"))
			{
				return this.GetEntityTypeProperty();
			}
			return base.GetPropertyForLoad(propertyName, context);
		}

		/// <summary>
		/// Runs for files saved before the current defaults existed. It overwrites the
		/// TokenWaitAction raw value with the older default before the base logic runs.
		/// </summary>
		public override void LoadOldDefaultValuesForLoadFrom(global::Xml.XmlReadContext context)
		{
			// Example: a version-27 file starts with wait value 1, while a version-28 or later
			// file keeps value 2, the definition's default.
			if (context.GetFileVersion() < 28)
			{
				this.GetTokenWaitActionProperty().RawValue = ((global::Dorvetec.DorvetecEnums.TransferTokenWaitAction)1).ToString();
			}
			base.LoadOldDefaultValuesForLoadFrom(context);
		}

		/// <summary>
		/// Unparks the resolved entity and decides how the token continues. When no entity
		/// resolves, the token goes straight out through PrimaryExit. Otherwise the token either
		/// stays with the entity's current node or is attached to the entity with an optional
		/// completion on PrimaryExit.
		/// </summary>
		public override void Execute(global::Definitions.TokenRunSpace2 token)
		{
			// Resolves the target from the EntityType and EntityObject pair in the token's
			// context, with both flags false. A null result skips all entity handling.
			global::Nodes.TravelingEntity entity = global::Properties.ElementResolver.ResolveElementFromPropertyValue<global::Nodes.TravelingEntity>(token, this.GetEntityTypeProperty(), this.GetEntityObjectProperty(), false, false);
			if (entity != null)
			{
				// Both checks only report an error in the token's context and do not return, so
				// execution still continues to the token and station handling below.
				if (!entity.IsAtStation())
				{
					global::Properties.ErrorReporter.ReportErrorInContext(token, string.Format(global::Localization.ResourceStrings.ErrorUnParkStepEntityIsNotParked(), entity.HierarchicalName));
				}
				else if (entity.GetTransitionState() != 0)
				{
					// This check runs only when the entity is at a station. The current transition
					// state is the second format argument of the message.
					global::Properties.ErrorReporter.ReportErrorInContext(token, string.Format(global::Localization.ResourceStrings.ErrorUnParkStepInvalidEntityCurrentLocationTransitionState(), entity.HierarchicalName, entity.GetTransitionState()));
				}
				// When CurrentNode.AddToken returns true, the method returns at once. The entity
				// is not given the token, does not exit its station, and PrimaryExit is not
				// touched.
				if (entity.CurrentNode.AddToken(token))
				{
					return;
				}
				// The token is attached to the entity before the entity leaves its station. The
				// completion registered below and the move started by CurrentNode.AcceptEntity can then find
				// the token on the entity.
				entity.AddToken(token);
				// The station exit comes after the token is attached and before the wait action is
				// read or any completion is registered.
				entity.GetStationRef().ExitStation(entity);
				// Evaluated for this token, with the token's parent run space as the evaluation
				// scope, so the value can differ from token to token.
				global::Dorvetec.DorvetecEnums.TransferTokenWaitAction tokenWaitAction = (global::Dorvetec.DorvetecEnums.TransferTokenWaitAction)this.GetTokenWaitActionProperty().GetEnumValue(token, token.ParentRunSpace);
				// Only wait values 1 and 2 register a completion here. Any other value registers
				// none, and the token's continuation is left to whatever CurrentNode.AcceptEntity does.
				switch (tokenWaitAction)
				{
					case (global::Dorvetec.DorvetecEnums.TransferTokenWaitAction)1:
						// Value 1 ties the token's completion on PrimaryExit to the entity's
						// transferring event.
						this.PrimaryExit.Complete(token, entity.GetTransferringEvent());
						break;
					case (global::Dorvetec.DorvetecEnums.TransferTokenWaitAction)2:
						// Value 2, the current default, ties the completion to the entity's
						// transferred event instead.
						this.PrimaryExit.Complete(token, entity.GetTransferredEvent());
						break;
				}
				// Handing the entity to its current node comes last, so any completion is already
				// registered before the node starts processing the entity.
				entity.CurrentNode.AcceptEntity(entity, token);
				// PrimaryExit.Execute is never called on this path. The token moves on only
				// through a registered completion or through the node.
				return;
			}
			// Reached only when no entity was resolved. The token passes through without any
			// reported error.
			PrimaryExit.Execute(token, false);
		}
	}
}
namespace Steps2
{
	/// <summary>
	/// Singleton definition of the UnReserve step, filed under the "Regular" category. It only
	/// builds the property schema, and its instances are ReserveUnReserveElement objects.
	/// </summary>
	[StepCategory("Regular")]
	class UnReserveStep : global::Definitions.SingletonStepDefinition<UnReserveStep>
	{
		/// <summary>
		/// Builds a top-level set of fields plus a repeating "Reservations" row that mirrors them.
		/// The switch chains are wired before anything is added to the root group.
		/// </summary>
		public UnReserveStep(global::Constraints.ServiceContainer services) : base("UnReserve", services, default(ValueTuple<string, string, string>?))
		{
			this.SetDescription(global::Localization.ResourceStrings.StepDescriptionUnReserve());
			global::Storage.EnumProperty ownerTypeDefinition = new global::Storage.EnumProperty("OwnerType", typeof(OwnerType))
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveOwnerTypeDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveOwnerTypeDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions
			};
			// OwnerType defaults to AssociatedObject, and OwnerObject is tied to value 2 of this
			// selector.
			OwnerType ownerType = OwnerType.AssociatedObject;
			ownerTypeDefinition.DefaultString = ownerType.ToString();
			global::Storage.EnumProperty ownerTypeProperty = ownerTypeDefinition;
			global::LogExpressions.ElementReferenceProperty ownerObjectDefinition = new global::LogExpressions.ElementReferenceProperty("OwnerObject")
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveOwnerObjectDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveOwnerObjectDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((global::Properties2.PropertyDefinition)ownerObjectDefinition).SwitchProperty = (global::ModelElements.NumericProperty)ownerTypeProperty;
			// As in UnParkStep, the object reference is tied to selector value 2 with the default
			// switch condition.
			ownerObjectDefinition.SetSwitchValue(2.0);
			global::LogExpressions.ElementReferenceProperty ownerObjectProperty = ownerObjectDefinition;
			// ReservationType drives the top-level fields. ResourceName and NumberCapacityUnits
			// are tied to value 0, MaterialConsumptionType to value 1 with Equal, and
			// MaterialQuantity and MaterialLotID to any value NotEqual to 0.
			global::Storage.EnumProperty reservationTypeDefinition = new global::Storage.EnumProperty("ReservationType", typeof(global::Dorvetec.DorvetecEnums.ReserveUnReserveReservationType));
			reservationTypeDefinition.DisplayName = global::Localization.ResourceStrings.UnReserveReservationTypeDisplayName();
			reservationTypeDefinition.Description = global::Localization.ResourceStrings.UnReserveReservationTypeDescription();
			reservationTypeDefinition.CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic;
			// With the default value 0, ResourceName and NumberCapacityUnits match their switch,
			// while MaterialQuantity and MaterialLotID do not match their NotEqual 0 condition.
			reservationTypeDefinition.DefaultString = ((global::Dorvetec.DorvetecEnums.ReserveUnReserveReservationType)0).ToString();
			// Three flags: the third is false and the first two true. The same array is used for
			// the row copy of this selector.
			reservationTypeDefinition.SetAllowedValues(new bool[]
			{
				true,
				true,
				false
			});
			global::Storage.EnumProperty reservationTypeProperty = reservationTypeDefinition;
			// FilterToResources is set only on the two ResourceName references, not on the other
			// object references in this step.
			global::ModelElements.ObjectReferenceProperty resourceNameDefinition = new global::ModelElements.ObjectReferenceProperty("ResourceName")
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveResourceNameDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveResourceNameDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false,
				FilterToResources = true
			};
			((global::Properties2.PropertyDefinition)resourceNameDefinition).SwitchProperty = (global::ModelElements.NumericProperty)reservationTypeProperty;
			// No SwitchNumericCondition is set here, so the framework's default condition applies,
			// as it does for NumberCapacityUnits.
			resourceNameDefinition.SetSwitchValue(0.0);
			global::ModelElements.ObjectReferenceProperty resourceNameProperty = resourceNameDefinition;
			// An expression with default "1". Its default has no decimal point, unlike
			// MaterialQuantity's "1.0".
			global::Storage.ExpressionProperty numberCapacityUnitsDefinition = new global::Storage.ExpressionProperty("NumberCapacityUnits")
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveNumberCapacityUnitsDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveNumberCapacityUnitsDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "1"
			};
			((global::Properties2.PropertyDefinition)numberCapacityUnitsDefinition).SwitchProperty = (global::ModelElements.NumericProperty)reservationTypeProperty;
			((global::Properties2.PropertyDefinition)numberCapacityUnitsDefinition).SetSwitchValue(0.0);
			global::Storage.ExpressionProperty numberCapacityUnitsProperty = numberCapacityUnitsDefinition;
			// A second-level selector that applies only when ReservationType equals 1. Its own
			// value then picks among the material, site and BOM fields.
			global::Storage.EnumProperty materialConsumptionTypeDefinition = new global::Storage.EnumProperty("MaterialConsumptionType", typeof(global::Dorvetec.DorvetecEnums.BOMActionRules));
			materialConsumptionTypeDefinition.DisplayName = global::Localization.ResourceStrings.UnReserveMaterialConsumptionTypeDisplayName();
			materialConsumptionTypeDefinition.Description = global::Localization.ResourceStrings.UnReserveMaterialConsumptionTypeDescription();
			materialConsumptionTypeDefinition.CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic;
			materialConsumptionTypeDefinition.DefaultString = ((global::Dorvetec.DorvetecEnums.BOMActionRules)0).ToString();
			// Four flags: the third is false and the rest true. The row copy uses the same
			// pattern.
			materialConsumptionTypeDefinition.SetAllowedValues(new bool[]
			{
				true,
				true,
				false,
				true
			});
			((global::Properties2.PropertyDefinition)materialConsumptionTypeDefinition).SwitchProperty = (global::ModelElements.NumericProperty)reservationTypeProperty;
			// Equal to 1 means that ReservationType values 0 and 2 leave this field and everything
			// switched on it out of play.
			materialConsumptionTypeDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			((global::Properties2.PropertyDefinition)materialConsumptionTypeDefinition).SetSwitchValue(1.0);
			global::Storage.EnumProperty materialConsumptionTypeProperty = materialConsumptionTypeDefinition;
			// Restricted to InventoryElement2 elements.
			global::LogExpressions.ElementReferenceProperty materialNameDefinition = new global::LogExpressions.ElementReferenceProperty("MaterialName", typeof(global::App.Inventory.InventoryElement2))
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveMaterialNameDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveMaterialNameDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((global::Properties2.PropertyDefinition)materialNameDefinition).SwitchProperty = (global::ModelElements.NumericProperty)materialConsumptionTypeProperty;
			materialNameDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			// The switch value is set as the enum name string through SwitchValue, not as a number
			// through SetSwitchValue as elsewhere. InventorySiteType uses the same form.
			materialNameDefinition.SwitchValue = ((global::Dorvetec.DorvetecEnums.BOMActionRules)0).ToString();
			global::LogExpressions.ElementReferenceProperty materialNameProperty = materialNameDefinition;
			// A third-level selector, active when MaterialConsumptionType equals value 0, with its
			// own default of value 0.
			global::Storage.EnumProperty inventorySiteTypeDefinition = new global::Storage.EnumProperty("InventorySiteType", typeof(global::Dorvetec.DorvetecEnums.InventorySiteType))
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveInventorySiteTypeDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveInventorySiteTypeDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = ((global::Dorvetec.DorvetecEnums.InventorySiteType)0).ToString()
			};
			((global::Properties2.PropertyDefinition)inventorySiteTypeDefinition).SwitchProperty = (global::ModelElements.NumericProperty)materialConsumptionTypeProperty;
			inventorySiteTypeDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			inventorySiteTypeDefinition.SwitchValue = ((global::Dorvetec.DorvetecEnums.BOMActionRules)0).ToString();
			global::Storage.EnumProperty inventorySiteTypeProperty = inventorySiteTypeDefinition;
			// The deepest link in the chain. A full trace: ReservationType 1 enables
			// MaterialConsumptionType, its value 0 enables InventorySiteType, and that value 3
			// enables this field.
			global::ModelElements.ObjectReferenceProperty inventorySiteObjectNameDefinition = new global::ModelElements.ObjectReferenceProperty("InventorySiteObjectName")
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveInventorySiteObjectNameDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveInventorySiteObjectNameDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((global::Properties2.PropertyDefinition)inventorySiteObjectNameDefinition).SwitchProperty = (global::ModelElements.NumericProperty)inventorySiteTypeProperty;
			inventorySiteObjectNameDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			// Tied to InventorySiteType value 3. With the site type default of 0 it does not
			// match.
			inventorySiteObjectNameDefinition.SetSwitchValue(3.0);
			global::ModelElements.ObjectReferenceProperty inventorySiteObjectNameProperty = inventorySiteObjectNameDefinition;
			// Restricted to BillOfMaterialsElement and tied to MaterialConsumptionType value 1.
			global::LogExpressions.ElementReferenceProperty bomNameDefinition = new global::LogExpressions.ElementReferenceProperty("BOMName", typeof(global::App.Inventory.BillOfMaterialsElement))
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveBOMNameDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveBOMNameDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((global::Properties2.PropertyDefinition)bomNameDefinition).SwitchProperty = (global::ModelElements.NumericProperty)materialConsumptionTypeProperty;
			bomNameDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			bomNameDefinition.SetSwitchValue(1.0);
			global::LogExpressions.ElementReferenceProperty bomNameProperty = bomNameDefinition;
			// Restricted to BillOfMaterialsGroupElement and tied to MaterialConsumptionType value
			// 3, so it never matches together with BOMName or MaterialName.
			global::LogExpressions.ElementReferenceProperty bomGroupNameDefinition = new global::LogExpressions.ElementReferenceProperty("BOMGroupName", typeof(global::App.Inventory.BillOfMaterialsGroupElement))
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveBOMGroupNameDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveBOMGroupNameDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((global::Properties2.PropertyDefinition)bomGroupNameDefinition).SwitchProperty = (global::ModelElements.NumericProperty)materialConsumptionTypeProperty;
			bomGroupNameDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			bomGroupNameDefinition.SetSwitchValue(3.0);
			global::LogExpressions.ElementReferenceProperty bomGroupNameProperty = bomGroupNameDefinition;
			// Default "1.0". It switches directly on ReservationType, not on the consumption
			// selector.
			global::Storage.ExpressionProperty materialQuantityDefinition = new global::Storage.ExpressionProperty("MaterialQuantity")
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveMaterialQuantityDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveMaterialQuantityDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "1.0"
			};
			((global::Properties2.PropertyDefinition)materialQuantityDefinition).SwitchProperty = (global::ModelElements.NumericProperty)reservationTypeProperty;
			// NotEqual 0 means that ReservationType 1 or 2 both enable this field. For example,
			// choosing 1 enables it together with MaterialConsumptionType.
			materialQuantityDefinition.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			((global::Properties2.PropertyDefinition)materialQuantityDefinition).SetSwitchValue(0.0);
			global::Storage.ExpressionProperty materialQuantityProperty = materialQuantityDefinition;
			// Optional with an empty default, and wired to the same NotEqual 0 condition as
			// MaterialQuantity.
			global::Storage.ExpressionProperty materialLotIdDefinition = new global::Storage.ExpressionProperty("MaterialLotID")
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveMaterialLotIDDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveMaterialLotIDDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((global::Properties2.PropertyDefinition)materialLotIdDefinition).SwitchProperty = (global::ModelElements.NumericProperty)reservationTypeProperty;
			materialLotIdDefinition.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			((global::Properties2.PropertyDefinition)materialLotIdDefinition).SetSwitchValue(0.0);
			global::Storage.ExpressionProperty materialLotIdProperty = materialLotIdDefinition;
			// Repeating row definition owned by this step. Each row carries its own copy of the
			// top-level fields under names prefixed "Reservations". The switch wiring is the same,
			// but it points at the row's own selectors rather than the top-level ones.
			global::ModelElements.RepeatingPropertyDefinition reservations = new global::ModelElements.RepeatingPropertyDefinition("Reservations", this)
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveReservationsDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveReservationsDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				RequiredValue = false
			};
			// The first of two groups for the row definition, named after the BasicLogic category
			// and expanded initially.
			global::Properties2.PropertyGroup primaryGroupDefinition = new global::Properties2.PropertyGroup();
			primaryGroupDefinition.Name = global::Localization.ResourceStrings.CategoryName_BasicLogic;
			primaryGroupDefinition.Description = global::Localization.ResourceStrings.CategoryName_BasicLogic;
			primaryGroupDefinition.InitiallyExpanded = true;
			global::Properties2.PropertyGroup primaryGroup = primaryGroupDefinition;
			// Second group, named after the AdvancedOptions category and collapsed initially.
			global::Properties2.PropertyGroup secondaryGroupDefinition = new global::Properties2.PropertyGroup();
			secondaryGroupDefinition.Name = global::Localization.ResourceStrings.CategoryName_AdvancedOptions;
			secondaryGroupDefinition.Description = global::Localization.ResourceStrings.CategoryName_AdvancedOptions;
			secondaryGroupDefinition.InitiallyExpanded = false;
			global::Properties2.PropertyGroup secondaryGroup = secondaryGroupDefinition;
			// The groups are registered on the row definition before any row property is added.
			reservations.Definitions.AddGroup(primaryGroup);
			reservations.Definitions.AddGroup(secondaryGroup);
			// The row's own reservation type selector. Every row switch below refers to it or to
			// the row consumption selector, never to the top-level properties.
			global::Storage.EnumProperty rowReservationTypeDefinition = new global::Storage.EnumProperty("ReservationsReservationType", typeof(global::Dorvetec.DorvetecEnums.ReserveUnReserveReservationType))
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveReservationTypeDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveReservationTypeDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = ((global::Dorvetec.DorvetecEnums.ReserveUnReserveReservationType)0).ToString()
			};
			// The same three flags as the top-level ReservationType: the third value is disabled.
			rowReservationTypeDefinition.SetAllowedValues(new bool[]
			{
				true,
				true,
				false
			});
			global::Storage.EnumProperty rowReservationTypeProperty = rowReservationTypeDefinition;
			// Row copy of ResourceName, also filtered to resources and tied to row type value 0.
			global::ModelElements.ObjectReferenceProperty rowResourceNameDefinition = new global::ModelElements.ObjectReferenceProperty("ReservationsResourceName")
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveResourceNameDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveResourceNameDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false,
				FilterToResources = true
			};
			((global::Properties2.PropertyDefinition)rowResourceNameDefinition).SwitchProperty = (global::ModelElements.NumericProperty)rowReservationTypeProperty;
			// Like the top-level field, this sets no condition, so the default condition applies.
			rowResourceNameDefinition.SetSwitchValue(0.0);
			global::ModelElements.ObjectReferenceProperty rowResourceNameProperty = rowResourceNameDefinition;
			// Row copy of NumberCapacityUnits with default "1", also tied to row type value 0.
			global::Storage.ExpressionProperty rowNumberCapacityUnitsDefinition = new global::Storage.ExpressionProperty("ReservationsNumberCapacityUnits")
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveNumberCapacityUnitsDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveNumberCapacityUnitsDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "1"
			};
			((global::Properties2.PropertyDefinition)rowNumberCapacityUnitsDefinition).SwitchProperty = (global::ModelElements.NumericProperty)rowReservationTypeProperty;
			((global::Properties2.PropertyDefinition)rowNumberCapacityUnitsDefinition).SetSwitchValue(0.0);
			global::Storage.ExpressionProperty rowNumberCapacityUnitsProperty = rowNumberCapacityUnitsDefinition;
			// Row consumption selector, active when the row type equals 1, with the same four
			// allowed-value flags.
			global::Storage.EnumProperty rowMaterialConsumptionTypeDefinition = new global::Storage.EnumProperty("ReservationsMaterialConsumptionType", typeof(global::Dorvetec.DorvetecEnums.BOMActionRules));
			rowMaterialConsumptionTypeDefinition.DisplayName = global::Localization.ResourceStrings.UnReserveMaterialConsumptionTypeDisplayName();
			rowMaterialConsumptionTypeDefinition.Description = global::Localization.ResourceStrings.UnReserveMaterialConsumptionTypeDescription();
			rowMaterialConsumptionTypeDefinition.CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic;
			rowMaterialConsumptionTypeDefinition.DefaultString = ((global::Dorvetec.DorvetecEnums.BOMActionRules)0).ToString();
			rowMaterialConsumptionTypeDefinition.SetAllowedValues(new bool[]
			{
				true,
				true,
				false,
				true
			});
			((global::Properties2.PropertyDefinition)rowMaterialConsumptionTypeDefinition).SwitchProperty = (global::ModelElements.NumericProperty)rowReservationTypeProperty;
			rowMaterialConsumptionTypeDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			((global::Properties2.PropertyDefinition)rowMaterialConsumptionTypeDefinition).SetSwitchValue(1.0);
			global::Storage.EnumProperty rowMaterialConsumptionTypeProperty = rowMaterialConsumptionTypeDefinition;
			// Row copy of MaterialName, restricted to InventoryElement2 and tied by enum name to
			// row consumption value 0.
			global::LogExpressions.ElementReferenceProperty rowMaterialNameDefinition = new global::LogExpressions.ElementReferenceProperty("ReservationsMaterialName", typeof(global::App.Inventory.InventoryElement2))
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveMaterialNameDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveMaterialNameDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((global::Properties2.PropertyDefinition)rowMaterialNameDefinition).SwitchProperty = (global::ModelElements.NumericProperty)rowMaterialConsumptionTypeProperty;
			rowMaterialNameDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			// The switch value is again given as an enum name string, matching the top-level form.
			rowMaterialNameDefinition.SwitchValue = ((global::Dorvetec.DorvetecEnums.BOMActionRules)0).ToString();
			global::LogExpressions.ElementReferenceProperty rowMaterialNameProperty = rowMaterialNameDefinition;
			// Row site type selector, active when the row consumption selector equals value 0.
			global::Storage.EnumProperty rowInventorySiteTypeDefinition = new global::Storage.EnumProperty("ReservationsInventorySiteType", typeof(global::Dorvetec.DorvetecEnums.InventorySiteType))
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveInventorySiteTypeDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveInventorySiteTypeDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = ((global::Dorvetec.DorvetecEnums.InventorySiteType)0).ToString()
			};
			((global::Properties2.PropertyDefinition)rowInventorySiteTypeDefinition).SwitchProperty = (global::ModelElements.NumericProperty)rowMaterialConsumptionTypeProperty;
			rowInventorySiteTypeDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			rowInventorySiteTypeDefinition.SwitchValue = ((global::Dorvetec.DorvetecEnums.BOMActionRules)0).ToString();
			global::Storage.EnumProperty rowInventorySiteTypeProperty = rowInventorySiteTypeDefinition;
			// Tied to row site type value 3, completing the row copy of the three-level chain.
			global::ModelElements.ObjectReferenceProperty rowInventorySiteObjectNameDefinition = new global::ModelElements.ObjectReferenceProperty("ReservationsInventorySiteObjectName")
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveInventorySiteObjectNameDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveInventorySiteObjectNameDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((global::Properties2.PropertyDefinition)rowInventorySiteObjectNameDefinition).SwitchProperty = (global::ModelElements.NumericProperty)rowInventorySiteTypeProperty;
			rowInventorySiteObjectNameDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			rowInventorySiteObjectNameDefinition.SetSwitchValue(3.0);
			global::ModelElements.ObjectReferenceProperty rowInventorySiteObjectNameProperty = rowInventorySiteObjectNameDefinition;
			// Row copy of BOMName, tied to row consumption value 1.
			global::LogExpressions.ElementReferenceProperty rowBomNameDefinition = new global::LogExpressions.ElementReferenceProperty("ReservationsBOMName", typeof(global::App.Inventory.BillOfMaterialsElement))
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveBOMNameDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveBOMNameDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((global::Properties2.PropertyDefinition)rowBomNameDefinition).SwitchProperty = (global::ModelElements.NumericProperty)rowMaterialConsumptionTypeProperty;
			rowBomNameDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			rowBomNameDefinition.SetSwitchValue(1.0);
			global::LogExpressions.ElementReferenceProperty rowBomNameProperty = rowBomNameDefinition;
			// Row copy of BOMGroupName, tied to row consumption value 3.
			global::LogExpressions.ElementReferenceProperty rowBomGroupNameDefinition = new global::LogExpressions.ElementReferenceProperty("ReservationsBOMGroupName", typeof(global::App.Inventory.BillOfMaterialsGroupElement))
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveBOMGroupNameDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveBOMGroupNameDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((global::Properties2.PropertyDefinition)rowBomGroupNameDefinition).SwitchProperty = (global::ModelElements.NumericProperty)rowMaterialConsumptionTypeProperty;
			rowBomGroupNameDefinition.SwitchNumericCondition = SwitchNumericConditions.Equal;
			rowBomGroupNameDefinition.SetSwitchValue(3.0);
			global::LogExpressions.ElementReferenceProperty rowBomGroupNameProperty = rowBomGroupNameDefinition;
			// Row copy of MaterialQuantity with default "1.0", active when the row type is not 0.
			global::Storage.ExpressionProperty rowMaterialQuantityDefinition = new global::Storage.ExpressionProperty("ReservationsMaterialQuantity")
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveMaterialQuantityDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveMaterialQuantityDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "1.0"
			};
			((global::Properties2.PropertyDefinition)rowMaterialQuantityDefinition).SwitchProperty = (global::ModelElements.NumericProperty)rowReservationTypeProperty;
			rowMaterialQuantityDefinition.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			((global::Properties2.PropertyDefinition)rowMaterialQuantityDefinition).SetSwitchValue(0.0);
			global::Storage.ExpressionProperty rowMaterialQuantityProperty = rowMaterialQuantityDefinition;
			// Row copy of MaterialLotID, optional, with the same NotEqual 0 condition.
			global::Storage.ExpressionProperty rowMaterialLotIdDefinition = new global::Storage.ExpressionProperty("ReservationsMaterialLotID")
			{
				DisplayName = global::Localization.ResourceStrings.UnReserveMaterialLotIDDisplayName(),
				Description = global::Localization.ResourceStrings.UnReserveMaterialLotIDDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((global::Properties2.PropertyDefinition)rowMaterialLotIdDefinition).SwitchProperty = (global::ModelElements.NumericProperty)rowReservationTypeProperty;
			rowMaterialLotIdDefinition.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			((global::Properties2.PropertyDefinition)rowMaterialLotIdDefinition).SetSwitchValue(0.0);
			global::Storage.ExpressionProperty rowMaterialLotIdProperty = rowMaterialLotIdDefinition;
			// The row properties are added in the same order as their top-level counterparts.
			reservations.Definitions.Add((global::Properties2.PropertyDefinition)rowReservationTypeProperty);
			reservations.Definitions.Add((global::Properties2.PropertyDefinition)rowResourceNameProperty);
			reservations.Definitions.Add((global::Properties2.PropertyDefinition)rowNumberCapacityUnitsProperty);
			reservations.Definitions.Add((global::Properties2.PropertyDefinition)rowMaterialConsumptionTypeProperty);
			reservations.Definitions.Add((global::Properties2.PropertyDefinition)rowMaterialNameProperty);
			reservations.Definitions.Add((global::Properties2.PropertyDefinition)rowInventorySiteTypeProperty);
			reservations.Definitions.Add((global::Properties2.PropertyDefinition)rowInventorySiteObjectNameProperty);
			reservations.Definitions.Add((global::Properties2.PropertyDefinition)rowBomNameProperty);
			reservations.Definitions.Add((global::Properties2.PropertyDefinition)rowBomGroupNameProperty);
			reservations.Definitions.Add((global::Properties2.PropertyDefinition)rowMaterialQuantityProperty);
			reservations.Definitions.Add((global::Properties2.PropertyDefinition)rowMaterialLotIdProperty);
			// The top-level fields are registered in build order, with the Reservations row
			// definition added last.
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)ownerTypeProperty);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)ownerObjectProperty);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)reservationTypeProperty);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)resourceNameProperty);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)numberCapacityUnitsProperty);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)materialConsumptionTypeProperty);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)materialNameProperty);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)inventorySiteTypeProperty);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)inventorySiteObjectNameProperty);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)bomNameProperty);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)bomGroupNameProperty);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)materialQuantityProperty);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)materialLotIdProperty);
			this.GetRootPropertyGroup().Add((global::Properties2.PropertyDefinition)reservations);
		}

		/// <summary>
		/// Instances are ReserveUnReserveElement objects built from the name and this definition's
		/// Context, not an UnReserve-specific class.
		/// </summary>
		public override global::Bindings.ObjectInstance CreateInstance(string name)
		{
			return new global::Steps2.ReserveUnReserveElement(name, Context);
		}
	}
}
