using System;

using Bindings;
using Experimentation;
using Tables;
using Visuals;

namespace ModelHelpers
{
    #region SteeringBehaviorPropertyInstance

    /// <summary>
    /// Instance of a property for referencing a steering behavior
    /// </summary>
    internal class SteeringBehaviorPropertyInstance
        : RuleBasedProperty<TravelSteeringAdapter, ImportRegistrar, TravelSteeringBehaviorPropertyDefinition>
    {
        #region Public
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="definition">The property definition.</param>
        /// <param name="row">The row.</param>
        public SteeringBehaviorPropertyInstance(
                            TravelSteeringBehaviorPropertyDefinition definition,
                            TableRow row)
                : base(definition, row)
        {
        }

        /// <summary>
        /// Returns the referenced steering behavior
        /// </summary>
        public TravelSteeringAdapter GetBehaviorValue()
        {
            // Returns whatever the rule-based base resolves for this row; callers should allow for
            // no behavior being referenced.
            return GetElement();
        }

        /// <summary>
        /// The property values of the chosen behavior (the rule's own properties, e.g. a
        /// network-following behavior's NetworkName); null while no behavior is chosen.
        /// </summary>
        public TableRow GetNestedValues()
        {
            return GetElement()?.PropertyValues;
        }
        #endregion
      
        #region Internal
        /// <summary>
        /// Returns the guid for a specific Object
        /// </summary>
        protected override Guid GuidOf(TravelSteeringAdapter group)
        {
            // The guid, not the name, identifies the behavior, so a renamed behavior stays
            // referenced.
            return group.GetBehaviorId();
        }
        
        protected override string RuleGuidAttributeName
        {
            // Attribute name under which the referenced guid is stored; changing it would leave
            // previously saved references unread.
            get { return "BehaviorGuid"; }
        }
        #endregion
    }
    #endregion
}
