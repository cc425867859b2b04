using System.Collections.Generic;

namespace GalteZa
{
    /// <summary>
    /// The plan of a model: running it, its risk analysis and the logs and results they produce.
    /// </summary>
    public interface IPlan
    {
        IConstraintLog ConstraintLog { get; }
        /// <summary>
        /// Every log property below implements IExportableLog; ITaskStateLog does so without being
        /// a record collection like the rest.
        /// </summary>
        IEnumerable<IExportableLog> AllExportableLogs { get; }
        IInventoryReviewLog InventoryReviewLog { get; }
        IMaterialUsageLog MaterialUsageLog { get; }
        IPeriodicOutputStatisticLog PeriodicOutputStatisticLog { get; }
        IPeriodicStateStatisticLog PeriodicStateStatisticLog { get; }
        IPeriodicTallyStatisticLog PeriodicTallyStatisticLog { get; }
        IResourceCapacityLog ResourceCapacityLog { get; }
        IResourceInfoLog ResourceInfoLog { get; }
        IResourceStateLog ResourceStateLog { get; }
        IResourceUsageLog ResourceUsageLog { get; }
        IStateObservationLog StateObservationLog { get; }
        ITallyObservationLog TallyObservationLog { get; }
        ITargetResults TargetResults { get; }
        ITaskLog TaskLog { get; }
        ITaskStateLog TaskStateLog { get; }
        ITransporterUsageLog TransporterUsageLog { get; }
        /// <summary>
        /// RunPlan and RunRiskAnalysis take no arguments and return nothing, so their outcome is
        /// read through the properties above.
        /// </summary>
        void RunPlan();
        void RunRiskAnalysis();
    }
}
