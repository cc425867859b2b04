/*
 * Holds one row's replenishment policy choice. RuleBasedProperty does the element handling. This
 * class only tells it how to get a policy's Guid and which attribute name, "PolicyGuid", holds
 * that Guid.
 */
using System;
using Tables;
using Visuals;
using Experimentation;
using Bindings;
namespace AllocationModel
{
    internal class ReplenishmentPolicyInstance : RuleBasedProperty<ReplenishmentPolicyAdapter, ExportRegistrar, ReplenishmentPolicyDefinition>
    {
        public ReplenishmentPolicyInstance(ReplenishmentPolicyDefinition definition, TableRow row) : base(definition, row)
        {
        }
        public ReplenishmentPolicyAdapter GetReplenishmentPolicy()
        {
            // Returns whatever element the base class currently resolves for this row.
            return GetElement();
        }
        protected override Guid GuidOf(ReplenishmentPolicyAdapter policy)
        {
            return policy.GetIdentifier();
        }
        protected override string RuleGuidAttributeName
        {
            get
            {
                return "PolicyGuid";
            }
        }
    }
}
