using System;
using GalteZa;
using GalteZa.Extensions;

namespace App.Experiments
{
    /// <summary>
    /// Exposes loaded model helper add-ins through the model helper list.
    /// </summary>
    internal class ReportProviderCollection : AddInLoading.AddInLoaderBase<IModelHelperAddIn>, ModelHelpers.IModelHelperCollection
    {
        public ReportProviderCollection(string[] paths, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings)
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

        public IModelHelperAddIn this[int index]
        {
            get
            {
                return loadedItems[index].Instance();
            }
        }

        /// <summary>
        /// With no match this returns null, as in the other add-in lists.
        /// </summary>
        public IModelHelperAddIn GetModelHelperFor(Guid definitionIdentifier)
        {
            return loadedItems.Find(match => match.Instance().UniqueID == definitionIdentifier).Instance();
        }
    }
}
