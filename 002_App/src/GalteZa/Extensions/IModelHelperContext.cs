using System.Collections.Generic;

namespace GalteZa.Extensions
{
    public interface IModelHelperContext
    {
        /// <summary>
        /// These events cover plan runs, publishing, saving and table imports. A subscription lasts
        /// until it is removed.
        /// </summary>
        event ModelPlanRunEndedDelegate ModelPlanRunEnded;
        event ModelPlanRunStartingDelegate ModelPlanRunStarting;
        event ModelPublishedDelegate ModelPublished;
        event ModelSavedDelegate ModelSaved;
        event ModelTableImportedDelegate ModelTableImported;
        event ModelTableImportingDelegate ModelTableImporting;
        event ModelTablesImportedDelegate ModelTablesImported;
        event ModelTablesImportingDelegate ModelTablesImporting;
        IDravoTra Project { get; }
        IEnumerable<IAddInPropertyValue> PropertyValues { get; }
        IFileServices FileServices { get; }
        IModel Model { get; }
        ModelAddInEnvironment AddInEnvironment { get; }
        string ProjectFileName { get; }
    }
}
