using System;

namespace GalteZa.Extensions
{
    public interface IExperimentationAddInDefinition
    {
        /// <summary>
        /// A factory that yields an add-in tied to the given experiment.
        /// </summary>
        IExperimentationAddIn CreateExperimentationAddIn(IExperiment experiment);
        string Name { get; }
        Guid UniqueID { get; }
        string Description { get; }
    }
}
