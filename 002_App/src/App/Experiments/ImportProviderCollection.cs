using System;
using GalteZa;
using GalteZa.Extensions;

namespace App.Experiments
{
    /// <summary>
    /// Exposes loaded add-in travel steering behavior definitions through the steering list.
    /// </summary>
    internal class ImportProviderCollection : AddInLoading.AddInLoaderBase<ITravelSteeringBehaviorDefinition>, AddInLoading.ITravelSteeringDefinitions
    {
        public ImportProviderCollection(string[] paths, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings)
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

        public ITravelSteeringBehaviorDefinition this[int index]
        {
            get
            {
                return loadedItems[index].Instance();
            }
        }

        /// <summary>
        /// With no match this returns null, as in the other add-in lists.
        /// </summary>
        public ITravelSteeringBehaviorDefinition GetDefinitionFor(Guid definitionIdentifier)
        {
            return loadedItems.Find(match => match.Instance().UniqueID == definitionIdentifier).Instance();
        }
    }
}
