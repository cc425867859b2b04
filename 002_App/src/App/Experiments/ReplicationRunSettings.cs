/*
 * Wraps a replication run request together with the model session, export workspace, user state,
 * message handler and report callback, and exposes them through IReplicationContext. Most members
 * read a field of the request. The model-backed members (name, unit conversions, warning
 * suppression) return null or false when no model session was given. The confidence level is
 * turned from a numeric percentage into an enum value. All fields are readonly and set once in the
 * constructor.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Storage;
using GalteZa;
using System;

using System.Data.Odbc;

using DorvetecReplicationRunnerContracts;
using Localization;
using ReplicationRunner;

namespace App.Experiments
{
    internal class ReplicationRunSettings : IReplicationContext
    {
        /// <summary>
        /// Source of almost every value below; it stays private so callers only reach it through
        /// the accessors.
        /// </summary>
        private readonly RunReplicationRequest request;

        public readonly ModelSession Model;
        public readonly IExportContext2 Workspace;
        public readonly object UserState;
        public readonly ReplicationMessageHandler Host;
        public readonly Action<ModelRun, WarningEventArgs> ReportCallback;

        /// <summary>
        /// No argument is checked here: a null request makes every request-backed member throw on
        /// first use, while a null model is handled by the members that read it.
        /// </summary>
        public ReplicationRunSettings(RunReplicationRequest request, ModelSession model, IExportContext2 workspace, object userState, ReplicationMessageHandler host, Action<ModelRun, WarningEventArgs> reportCallback)
        {
            this.request = request;
            Model = model;
            Workspace = workspace;
            UserState = userState;
            this.Host = host;
            this.ReportCallback = reportCallback;
        }

        public RunReplicationResponseRequest[] GetResponses() { return request.Responses; }

        public RunReplicationRequestInputParameterSamples[] GetInputParameterSamples() { return request.InputParameterSamples; }
        public int GetInputParameterSamplesIndex() { return request.InputParameterSamplesIndex; }

        public bool GetSendWarnings() { return request.SendWarnings; }

        public DateTime StartingTime { get { return request.StartingTime; } }
        public double EndingTimeHours { get { return request.EndingTimeHours; } }

        public double GetWarmupTimeInHours() { return request.WarmupTimeInHours; }

        public string ProjectName { get { return request.ProjectName; } }
        /// <summary>
        /// Returns the request's ProjectPath, so this is whatever path the request carries under a
        /// different name.
        /// </summary>
        public string ProjectFolder { get { return request.ProjectPath; } }
        public string ModelName { get { return Model == null ? null : Model.Name; } }
        public string ExperimentName { get { return request.ExperimentName; } }
        public string ScenarioName { get { return request.ScenarioName; } }
        public int ReplicationNumber { get { return request.ReplicationNumber; } }
        public int ReplicationsRequired { get { return request.ReplicationsRequired; } }
        public System.Guid ResultSetId { get { return request.ResultSetId; } }
        public System.DateTime ResultSetTimeStampUtc { get { return request.ResultSetTimeStampUtc; } }

        public StatisticConfidenceIntervalType ConfidenceLevel { get 
            {
                // Only the exact values 90, 95, 98 and 99 are recognised; any other value, such as
                // 97 or 0, yields Unspecified.
                if (request.ConfidenceInterval == 90)
                    return StatisticConfidenceIntervalType.NinetyPercent;
                else if (request.ConfidenceInterval == 95)
                    return StatisticConfidenceIntervalType.NinetyFivePercent;
                else if (request.ConfidenceInterval == 98)
                    return StatisticConfidenceIntervalType.NinetyEightPercent;
                else if (request.ConfidenceInterval == 99)
                    return StatisticConfidenceIntervalType.NinetyNinePercent;
                else
                    return StatisticConfidenceIntervalType.Unspecified;
            } 
        }
        public int UpperPercentile { get { return request.UpperPercentile; } }
        public int LowerPercentile { get { return request.LowerPercentile; } }

        public bool IsWarningSuppressed(RuntimeWarning warning)
        {
            // With no model session, no warning counts as suppressed, so every warning goes on to
            // be reported.
            if (Model == null) return false;
            return Model.HasSuppressedWarning(warning);
        }
        
        /// <summary>
        /// Same value as GetWarmupTimeInHours, offered as a property so both forms give one answer.
        /// </summary>
        public double WarmUpPeriod { get { return GetWarmupTimeInHours(); } }
        public double UpdateIntervalHours { get { return request.UpdateIntervalInHours; } }

        public bool GetDisableRandomness() { return request.DisableRandomness; }

        public bool GetGenerateStandardData() { return request.GenerateStandardData; }
        public bool GetGeneratePlanData() { return request.GeneratePlanData; }
        public bool GetGenerateTableTargetData() { return request.GenerateTableTargetData; }

        public bool GetAllowExportAtEndOfReplicationForRiskAnalysis() { return request.AllowExportAtEndOfReplicationForRiskAnalysis; }
        /// <summary>
        /// Reads ExportScriptDataFolder from the request; the differing name is a mapping, not a
        /// separate setting.
        /// </summary>
        public string ExportScriptFolder { get { return request.ExportScriptDataFolder; } }

        public Calendars.UnitConversions UnitConversions { get
            {
                // Null when no model session was supplied, so callers must handle a missing
                // conversion table.
                return Model == null ? null : Model.UnitConversions;
            } }
    }
}
