using System;
using GalteZa;
using GalteZa.Extensions;

namespace App.Experiments
{
    /// <summary>
    /// Exposes loaded add-in step definitions through the step definition list.
    /// </summary>
    internal class GridProviderCollection : AddInLoading.AddInLoaderBase<IStepDefinition>, ModelHelpers.IStepDefinitionCollection
    {
        public GridProviderCollection(string[] paths, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings)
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

        public IStepDefinition this[int index]
        {
            get
            {
                return loadedItems[index].Instance();
            }
        }

        /// <summary>
        /// With no match this returns null, as in the other add-in lists.
        /// </summary>
        public IStepDefinition GetDefinitionFor(Guid definitionIdentifier)
        {
            return loadedItems.Find(match => match.Instance().UniqueID == definitionIdentifier).Instance();
        }
    }
}
