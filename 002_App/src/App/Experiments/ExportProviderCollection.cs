using System;
using GalteZa;
using GalteZa.Extensions;

namespace App.Experiments
{
    /// <summary>
    /// Exposes loaded add-in replenishment policy definitions through the policy list.
    /// </summary>
    internal class ExportProviderCollection : AddInLoading.AddInLoaderBase<IReplenishmentPolicyDefinition>, AddInLoading.IReplenishmentPolicyDefinitions
    {
        public ExportProviderCollection(string[] paths, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings)
            : base(paths, reporter, globalSettings)
        {
        }

        public int Count
        {
            get
            {
                return loadedItems.Count;
            }
        }

        public IReplenishmentPolicyDefinition this[int index]
        {
            get
            {
                return loadedItems[index].Instance();
            }
        }

        /// <summary>
        /// With no match this returns null, as in the other add-in lists.
        /// </summary>
        public IReplenishmentPolicyDefinition GetDefinitionFor(Guid definitionIdentifier)
        {
            return loadedItems.Find(match => match.Instance().UniqueID == definitionIdentifier).Instance();
        }
    }
}
