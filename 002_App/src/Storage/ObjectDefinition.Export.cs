using System;
using System.Collections.Generic;
using System.Text;
using Constraints;
using GalteZa.Extensions;
using ModelElements;
using Properties2;
using PropertyGrid;
using Tables;

namespace Storage
{
    /// <summary>
    /// Export of the definition's run results for one reason (end of a replication, end of a plan
    /// run): every table and export log whose export binding takes the reason, then the export
    /// scripts over the sources that were exported.
    /// </summary>
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// The transforms hand each table or log to its exporter as the caller's read model of the
        /// run (null keeps the table or log itself). A replication number builds the replication
        /// context the exporters receive; without one the export carries none. The first cancelled
        /// export stops the pass and is returned. Messages of the exports and of the export scripts
        /// are joined into the returned result, which is complete otherwise.
        /// </summary>
        internal DataExportResult ProcessTableData(TableExportReason reason, Func<BoundTable, ITableBindingManager> tableTransform, Func<ExportLogBase, ITableBindingManager> logTransform, IExportContext2 exportContext, int? replicationNumber, string experimentName, string scenarioName, ReplicationRunner.IReplicationContext replication, Action<string> progressAction, Action<string, DataExportResult> exportFinishedAction, string exportScriptFolder, Action<string> diagnosticsAction)
        {
            IGridDataOpenExportReplicationContext replicationContext = null;
            if (replicationNumber.HasValue)
            {
                replicationContext = new PropertyGrid2.ReplicationContext(replicationNumber.Value, scenarioName, experimentName);
            }

            List<string> exportedSources = new List<string>();
            StringBuilder messages = new StringBuilder();
            using (AddInDataCache dataCache = new AddInDataCache())
            {
                foreach (BoundTable table in GetScheduleHelper())
                {
                    if (!table.IsExportCandidate(reason))
                    {
                        continue;
                    }
                    DataExportResult tableResult = table.ExportTable(reason, tableTransform, dataCache, exportContext, replicationContext, replication, progressAction, exportFinishedAction, exportScriptFolder, diagnosticsAction);
                    if (tableResult.Cancelled)
                    {
                        return tableResult;
                    }
                    AppendExportMessage(messages, tableResult.Message);
                    exportedSources.Add(table.Name);
                }

                foreach (ExportLogBase exportLog in EnumerateStateTables())
                {
                    if (!exportLog.IsExportCandidate(reason))
                    {
                        continue;
                    }
                    DataExportResult logResult = exportLog.ExportBound(reason, logTransform, dataCache, exportContext, replicationContext, replication, progressAction, exportFinishedAction, exportScriptFolder, diagnosticsAction);
                    if (logResult.Cancelled)
                    {
                        return logResult;
                    }
                    AppendExportMessage(messages, logResult.Message);
                    exportedSources.Add(exportLog.Name);
                }
            }

            // The scripts run after every source is written, so they see the whole export.
            AppendExportMessage(messages, GetExportScripts().ExportAll(reason, exportedSources.ToArray(), exportScriptFolder, null, replicationNumber, progressAction));
            return new DataExportResult(true, messages.Length == 0 ? null : messages.ToString(), null, false, false);
        }

        private static void AppendExportMessage(StringBuilder messages, string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }
            if (messages.Length > 0)
            {
                messages.AppendLine();
            }
            messages.Append(message);
        }
    }
}
