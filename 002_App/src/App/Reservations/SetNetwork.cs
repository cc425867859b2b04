/*
 * Defines a step that moves a traveling entity onto another network, or onto none. SetNetworkStep
 * declares the EntityType, EntityObject and NewNetworkName properties and adds no extra exits.
 * SetNetworkInstance binds those properties by name and remaps a legacy property name and value
 * when loading older files. At run time it resolves the entity and the network and hands the
 * network to SetCurrentNetwork. The token always leaves by the primary exit, whether or not an
 * entity was found.
 */
using AllocationModel;
using App.Inventory;
using Bindings;
using ComponentExtensions;
using Constraints;
using Localization;
using LogExpressions;
using Nodes;
using Properties;
using Properties2;
using Resources2;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Storage;
using Xml;

namespace App.Reservations
{
    #region SetNetworkStep

    /// <summary>
    /// Defines the "Set Network" step and its properties.
    /// </summary>
    [StepCategory("Entity")]
    internal class SetNetworkStep : Definitions.SingletonStepDefinition<SetNetworkStep>
    {
        public SetNetworkStep(ServiceContainer services)
            : base("SetNetwork", services, null)
        {
            SetDescription(ResourceStrings.StepDescriptionSetNetwork());

            EnumProperty entityType = new EnumProperty("EntityType", typeof(SetValueObjectType));
            entityType.DisplayName = ResourceStrings.SetNetworkEntityTypeDisplayName();
            entityType.Description = ResourceStrings.SetNetworkEntityTypeDescription();
            entityType.DefaultString = SetValueObjectType.AssociatedObject.ToString();
            entityType.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;

            ElementReferenceProperty entityObject = new ElementReferenceProperty("EntityObject");
            entityObject.DisplayName = ResourceStrings.SetNetworkEntityObjectDisplayName();
            entityObject.Description = ResourceStrings.SetNetworkEntityObjectDescription();
            entityObject.DefaultString = string.Empty;
            entityObject.RequiredValue = false;
            entityObject.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            ((PropertyDefinition)entityObject).SwitchProperty = entityType;
            // Together with the SwitchProperty assignment above, this ties the optional
            // EntityObject to EntityType at switch value 2.
            entityObject.SetSwitchValue(2d);

            // NewNetworkName references NetworkElement items only; both its null text and its
            // default are NoNetworkLabel, and it is optional.
            ElementReferenceProperty newNetworkName = new ElementReferenceProperty("NewNetworkName", typeof(NetworkElement));
            newNetworkName.DisplayName = ResourceStrings.SetNetworkNewNetworkNameDisplayName();
            newNetworkName.Description = ResourceStrings.SetNetworkNewNetworkNameDescription();
            newNetworkName.NullString = NetworkDefinition.NoNetworkLabel;
            newNetworkName.DefaultString = NetworkDefinition.NoNetworkLabel;
            newNetworkName.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            newNetworkName.RequiredValue = false;

            GetRootPropertyGroup().Add(entityType);
            GetRootPropertyGroup().Add(entityObject);
            GetRootPropertyGroup().Add(newNetworkName);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new SetNetworkInstance(name, Context);
        }
    }

    #endregion

    #region SetNetworkInstance

    /// <summary>
    /// Changes the network an entity travels on.
    /// </summary>
    internal class SetNetworkInstance : Definitions.SeededDefinitionBase<SetNetworkStep>
    {
        #region Properties

        /// <summary>
        /// Filled by BindToPropertyInstances; a missing or differently typed property leaves the
        /// field null.
        /// </summary>
        private EnumGridProperty entityType;
        private ElementPropertyInstance entityObject;
        private ElementPropertyInstance newNetworkName;

        public SetNetworkInstance(string name, ServiceContainer services) : base(name, services)
        {
        }

        protected override void BindToPropertyInstances()
        {
            entityType = propertyGroup.Find(property => property.Name == "EntityType", FactoryFlag.Flag0) as EnumGridProperty;
            entityObject = propertyGroup.Find(property => property.Name == "EntityObject", FactoryFlag.Flag0) as ElementPropertyInstance;
            newNetworkName = propertyGroup.Find(property => property.Name == "NewNetworkName", FactoryFlag.Flag0) as ElementPropertyInstance;
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetEntityType()
        {
            return entityType;
        }

        public ElementPropertyInstance GetEntityObject()
        {
            return entityObject;
        }

        public ElementPropertyInstance GetNewNetworkName()
        {
            return newNetworkName;
        }

        #endregion

        #region Step Members

        /// <summary>
        /// Files below version 53 (for example 50) get NewNetworkName set to the expression text
        /// Entity.CurrentNetwork before base loading; version 53 and later are left alone.
        /// </summary>
        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext context)
        {
            if (context.GetFileVersion() < 53)
            {
                GetNewNetworkName().RawValue = "Entity.CurrentNetwork";
            }
            base.LoadOldDefaultValuesForLoadFrom(context);
        }

        /// <summary>
        /// In files below version 78, a property saved as ObjectType (matched ignoring case) loads
        /// into EntityType. Every other name, and ObjectType from version 78 on, goes to the base
        /// lookup.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string propertyName, XmlReadContext context)
        {
            if (context.GetFileVersion() < 78 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "ObjectType"))
            {
                return GetEntityType();
            }

            return base.GetPropertyForLoad(propertyName, context);
        }

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            TravelingEntity entity = ElementResolver.ResolveElementFromPropertyValue<TravelingEntity>(token, GetEntityType(), GetEntityObject(), false, false);

            // Without an entity nothing is changed and nothing is traced, but the token still
            // takes the primary exit below.
            if (entity != null)
            {
                // The network can resolve to null; that null is traced as Nothing and passed to
                // SetCurrentNetwork unchanged.
                NetworkRunSpace newNetwork = ElementResolver.ResolveSpecificElement<NetworkRunSpace>(token, GetNewNetworkName(), false, false);

                if (token.TraceFlag)
                {
                    string msg = string.Format(ResourceStrings.SetNetworkStepAssigningNewNetworkValue(), (entity.GetCurrentNetwork() != null ? entity.GetCurrentNetwork().HierarchicalName : "Nothing"), newNetwork != null ? newNetwork.HierarchicalName : "Nothing");
                    token.traceMethod(token, ScopeKind.Scope0, msg);
                }

                entity.SetCurrentNetwork(newNetwork);
            }

            PrimaryExit.Execute(token, false);
        }

        #endregion
    }

    #endregion
}
