/*
 * Exposes the replenishment policy and identifier of the registrar held by the base editor,
 * passing the editor's property group when the policy is looked up.
 */
using GalteZa.Extensions;
using System;

namespace Visuals
{
    internal class ReplenishmentPolicyAdapter : Tables.RulePropertyEditor
    {
        #region Construction and initialization
        internal ReplenishmentPolicyAdapter(Experimentation.ExportRegistrar y, string z) : base(y, z)
        {

        }
        public IReplenishmentPolicy GetReplenishmentPolicy()
        {
            // If definition is not an ExportRegistrar, the as cast yields null and this call
            // throws NullReferenceException; the same holds in GetIdentifier.
            return ((object)this.definition as Experimentation.ExportRegistrar).GetReplenishmentPolicy(this.propertyGroup);
        }

        public Guid GetIdentifier() => ((object)definition as Experimentation.ExportRegistrar).GetIdentifier();

        #endregion
    }
}
