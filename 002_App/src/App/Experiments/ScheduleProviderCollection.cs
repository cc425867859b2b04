using System;
using GalteZa;
using GalteZa.Extensions;

namespace App.Experiments
{
    /// <summary>
    /// Exposes loaded add-in selection rule definitions through the selection rule list.
    /// </summary>
    internal class ScheduleProviderCollection : AddInLoading.AddInLoaderBase<ISelectionRuleDefinition>, AddInLoading.ISelectionRuleDefinitions
    {
        public ScheduleProviderCollection(string[] paths, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings)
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

        public ISelectionRuleDefinition this[int index]
        {
            get
            {
                return loadedItems[index].Instance();
            }
        }

        /// <summary>
        /// With no match this returns null, as in the other add-in lists.
        /// </summary>
        public ISelectionRuleDefinition GetDefinitionFor(Guid definitionIdentifier)
        {
            return loadedItems.Find(match => match.Instance().UniqueID == definitionIdentifier).Instance();
        }
    }
}
