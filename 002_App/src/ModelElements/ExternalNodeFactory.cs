/*
 * Defines what every external node shares. Its constructor builds five property definitions and
 * adds them in the order ExternalNodeElement's constructor reads them by index. The referenced
 * node, station and container each depend on the input logic property, with switch values 1, 2 and
 * 3. CreateInstance produces ExternalNodeElement objects, and GetFactory keeps one factory per
 * ServiceContainer in a slot, creating it through Creator on first request.
 */
using System;
using Bindings;
using Constraints;
using Definitions;
using Localization;
using LogExpressions;
using Nodes;
using Properties2;
using Dorvetec.DorvetecEnums;
using Storage;
using Tables;

namespace ModelElements
{
    #region ExternalNodeFactory Class

    /// <summary>
    /// Definition class for the ExternalNode element.  The definition stores the properties
    /// that apply to all instances of an external node.
    /// </summary>
    internal class ExternalNodeFactory : Bindings.ObjectDefinition
    {
        #region Construction

        protected ExternalNodeFactory(ServiceContainer context) : base("ExternalNode", context)
        {
            // properties
            NodeClassPropertyDefinition pNodeClass = new NodeClassPropertyDefinition("NodeClassName");
            pNodeClass.DisplayName = ResourceStrings.ExternalNodeNodeClassNameDisplayName();
            pNodeClass.Description = ResourceStrings.ExternalNodeNodeClassNameDescription();
            pNodeClass.CategoryName = ResourceStrings.CategoryName_General;
            // Both the null string and the default name the context's base NodeObject, the same
            // class CreateInitialValues falls back to when no class is set.
            pNodeClass.NullString = NodeObject.GetOrCreate(Context).Name;
            pNodeClass.DefaultString = NodeObject.GetOrCreate(Context).Name;
            pNodeClass.RequiredValue = false;

            EnumProperty pInputLogic = new EnumProperty("InputLocationType", typeof(NodeInputLogicType));
            pInputLogic.DisplayName = ResourceStrings.ExternalNodeInputLocationTypeDisplayName();
            pInputLogic.Description = ResourceStrings.ExternalNodeInputLocationTypeDescription();
            pInputLogic.CategoryName = ResourceStrings.CategoryName_General;
            // The default is the name of the enum's zero value.
            pInputLogic.DefaultString = default(NodeInputLogicType).ToString();

            DestinationPropertyDefinition pReferencedNode = new DestinationPropertyDefinition("NodeName");
            pReferencedNode.DisplayName = ResourceStrings.ExternalNodeNodeNameDisplayName();
            pReferencedNode.Description = ResourceStrings.ExternalNodeNodeNameDescription();
            pReferencedNode.CategoryName = ResourceStrings.CategoryName_General;
            pReferencedNode.DefaultString = string.Empty;
            pReferencedNode.DependsOnProperty = pInputLogic;
            // With DependsOnProperty this ties the referenced node to input logic switch value 1;
            // the station uses 2 and the container 3.
            pReferencedNode.SetSwitchValue(1);
            pReferencedNode.RequiredValue = false;

            ElementReferenceProperty pReferencedStation = new ElementReferenceProperty("StationName", typeof(StationElement));
            // The RequiredValue left after construction is false, because it is assigned again
            // below through the PropertyDefinition cast.
            pReferencedStation.RequiredValue = true;
            pReferencedStation.DisplayName = ResourceStrings.ExternalNodeStationNameDisplayName();
            pReferencedStation.Description = ResourceStrings.ExternalNodeStationNameDescription();
            pReferencedStation.CategoryName = ResourceStrings.CategoryName_General;
            pReferencedStation.DefaultString = string.Empty;
            ((PropertyDefinition)pReferencedStation).DependsOnProperty = pInputLogic;
            pReferencedStation.SetSwitchValue(2);
            ((PropertyDefinition)pReferencedStation).RequiredValue = false;

            ElementReferenceProperty pContainer = new ElementReferenceProperty("ContainerName", typeof(ContainerDefinition));
            // As with the station, the later assignment through the PropertyDefinition cast leaves
            // RequiredValue false.
            pContainer.RequiredValue = true;
            pContainer.DisplayName = ResourceStrings.ExternalNodeContainerNameDisplayName();
            pContainer.Description = ResourceStrings.ExternalNodeContainerNameDescription();
            pContainer.CategoryName = ResourceStrings.CategoryName_General;
            pContainer.DefaultString = string.Empty;
            ((PropertyDefinition)pContainer).DependsOnProperty = pInputLogic;
            pContainer.SetSwitchValue(3);
            ((PropertyDefinition)pContainer).RequiredValue = false;

            // add all property definitions to the property group
            propertyGroup.Add(pNodeClass);
            // The positions 0 to 4 given here are the indexes ExternalNodeElement casts from, so
            // the order must not change.
            propertyGroup.Add(pInputLogic);
            propertyGroup.Add(pReferencedNode);
            propertyGroup.Add(pReferencedStation);
            propertyGroup.Add(pContainer);
        }

        #endregion Construction

        #region Definition Overrides

        public override bool IsJustAFactory
        {
            get { return true; } // Factory only - CANNOT have instances in a model
        }

        public override ObjectInstance CreateInstance(string name)
        {
            // Each call returns a new element with its own GUID ID and a SortOrder of -1.
            return new ExternalNodeElement(this, name);
        }

        #endregion Definition Overrides

        #region Class Helper Functions

        /// <summary>
        /// Gets the factory held by the passed in context, creating it on first use.
        /// </summary>
        /// <param name="context">The context holding the factory.</param>
        /// <returns>The external node factory of the context.</returns>
        public static ExternalNodeFactory GetFactory(ServiceContainer context)
        {
            // The first call for a context creates the factory in Slot9; later calls with the same
            // context return that same factory.
            return context.GetOrCreateSlot<ExternalNodeFactory>(ServiceContainer.ServiceSlot.Slot9, Creator);
        }

        /// <summary>
        /// Held in a static field, so every call to GetFactory reuses one delegate.
        /// </summary>
        private static readonly Func<ServiceContainer, ExternalNodeFactory> Creator = delegate(ServiceContainer context) { return new ExternalNodeFactory(context); };

        #endregion Class Helper Functions
    }

    #endregion ExternalNodeFactory Class
}
