/*
 * Builds localized status text for data export and import, and posts import status to an object
 * definition. The export formatters use a scenario-specific resource format when a replication
 * context is given and a general format otherwise. The script formatters make the same choice from
 * a scenario name and a replication number. The export type is inserted as its enum name in lower
 * case. The import helpers pick one of four formats, depending on whether the context is an
 * IScenario and whether a table name was given, and post the result through PostMessage.
 */
namespace Localization
{
    internal static class Messages
    {
        internal static class GridExportMessages
        {
            /// <summary>
            /// In the scenario format, the scenario name and replication number take indices 0 and
            /// 1, followed by type, table, destination and file at 2 to 5. Without a context, the
            /// type starts at index 0.
            /// </summary>
            internal static string FormatExportMessage(GalteZa.Extensions.GridDataExportType exportType, string tableName, string destinationName, string fileName, GalteZa.Extensions.IGridDataOpenExportReplicationContext replicationContext)
            {
                if (replicationContext != null)
                {
                    // ToString().ToLower() turns an enum value named CSV into "csv"; ToLower uses
                    // the current culture.
                    return string.Format(ResourceStrings.OutputMessageDataExportExportingDataScenario(), (object)replicationContext.ScenarioName, (object)replicationContext.ReplicationNumber, (object)exportType.ToString().ToLower(), (object)tableName, (object)destinationName, (object)fileName);
                }
                return string.Format(ResourceStrings.OutputMessageDataExportExportingData(), (object)exportType.ToString().ToLower(), (object)tableName, (object)destinationName, (object)fileName);
            }

            internal static string FormatExportSummary(GalteZa.Extensions.GridDataExportType exportType, string tableName, string destinationName, string fileName, GalteZa.Extensions.IGridDataOpenExportReplicationContext replicationContext)
            {
                if (replicationContext != null)
                {
                    // The exported summary uses the same argument order as the exporting message,
                    // with the scenario values first.
                    return string.Format(ResourceStrings.OutputMessageDataExportExportedDataScenario(), (object)replicationContext.ScenarioName, (object)replicationContext.ReplicationNumber, (object)exportType.ToString().ToLower(), (object)tableName, (object)destinationName, (object)fileName);
                }
                return string.Format(ResourceStrings.OutputMessageDataExportExportedData(), (object)exportType.ToString().ToLower(), (object)tableName, (object)destinationName, (object)fileName);
            }

            /// <summary>
            /// In the cancellation format, the scenario name and replication number come after the
            /// file name, at indices 4 and 5, not first as in the two formatters above. The
            /// resource string must use this order.
            /// </summary>
            internal static string FormatExportDetails(GalteZa.Extensions.GridDataExportType exportType, string tableName, string destinationName, string fileName, GalteZa.Extensions.IGridDataOpenExportReplicationContext replicationContext)
            {
                if (replicationContext != null)
                {
                    return string.Format(ResourceStrings.OutputMessageDataExportExportCancelledScenario(), (object)exportType.ToString().ToLower(), (object)tableName, (object)destinationName, (object)fileName, (object)replicationContext.ScenarioName, (object)replicationContext.ReplicationNumber);
                }
                return string.Format(ResourceStrings.OutputMessageDataExportExportCancelled(), (object)exportType.ToString().ToLower(), (object)tableName, (object)destinationName, (object)fileName);
            }

            /// <summary>
            /// The error text is always the last argument: index 6 in the scenario format and index
            /// 4 in the general one.
            /// </summary>
            internal static string FormatExportMessageWithExtra(GalteZa.Extensions.GridDataExportType exportType, string tableName, string destinationName, string fileName, GalteZa.Extensions.IGridDataOpenExportReplicationContext replicationContext, string errorMessage)
            {
                if (replicationContext != null)
                {
                    return string.Format(ResourceStrings.OutputMessageDataExportErrorExportingDataScenario(), (object)exportType.ToString().ToLower(), (object)tableName, (object)destinationName, (object)fileName, (object)replicationContext.ScenarioName, (object)replicationContext.ReplicationNumber, (object)errorMessage);
                }
                return string.Format(ResourceStrings.OutputMessageDataExportErrorExportingData(), (object)exportType.ToString().ToLower(), (object)tableName, (object)destinationName, (object)fileName, (object)errorMessage);
            }

            /// <summary>
            /// The scenario format needs both a non-empty scenario name and a replication number. A
            /// name of "" with replication 2, or a name with a null number, falls back to the
            /// general format. The script must be non-null because its Name is always read.
            /// </summary>
            internal static string FormatScriptMessage(Experimentation.ExportScript script, string scenarioName, System.Nullable<int> replicationNumber)
            {
                if (!string.IsNullOrEmpty(scenarioName) && replicationNumber.HasValue)
                    return string.Format(ResourceStrings.OutputMessageDataExportRunningExportScriptScenario(), (object)script.Name, (object)scenarioName, (object)replicationNumber);
                return string.Format(ResourceStrings.OutputMessageDataExportRunningExportScript(), (object)script.Name);
            }

            /// <summary>
            /// The error text follows the script name and scenario values: it is index 3 in the
            /// scenario format and index 1 in the general one.
            /// </summary>
            internal static string FormatScriptMessageWithDetail(Experimentation.ExportScript script, string scenarioName, System.Nullable<int> replicationNumber, string errorMessage)
            {
                if (!string.IsNullOrEmpty(scenarioName) && replicationNumber.HasValue)
                    return string.Format(ResourceStrings.OutputMessageExportScriptErrorScenario(), (object)script.Name, (object)scenarioName, (object)replicationNumber, (object)errorMessage);
                return string.Format(ResourceStrings.OutputMessageExportScriptError(), (object)script.Name, (object)errorMessage);
            }

            /// <summary>
            /// Uses the same scenario test as FormatScriptMessage, but with the finished-script
            /// formats.
            /// </summary>
            internal static string FormatScriptNotice(Experimentation.ExportScript script, string scenarioName, System.Nullable<int> replicationNumber)
            {
                if (!string.IsNullOrEmpty(scenarioName) && replicationNumber.HasValue)
                    return string.Format(ResourceStrings.OutputMessageDataExportFinishedExportScriptScenario(), (object)script.Name, (object)scenarioName, (object)replicationNumber);
                return string.Format(ResourceStrings.OutputMessageDataExportFinishedExportScript(), (object)script.Name);
            }
        }

        internal static class ImportMessages
        {
            /// <summary>
            /// Posts one of the running-import formats. A null context or one that is not an
            /// IScenario takes the non-scenario branch, and a null or empty table name selects the
            /// all-tables format instead of the single-table one. The scenario name always precedes
            /// the script name.
            /// </summary>
            internal static void SendImportMessage(Experimentation.ImportScript importScript, string tableName, Bindings.ObjectInstance context)
            {
                if (context is GalteZa.IScenario scenario)
                {
                    if (string.IsNullOrEmpty(tableName))
                    {
                        PostMessage(importScript.ParentObjDef, string.Format(ResourceStrings.OutputMessageDataImportRunningTablesImportingScenario(), (object)scenario.Name, (object)importScript.Name));
                        return;
                    }
                    PostMessage(importScript.ParentObjDef, string.Format(ResourceStrings.OutputMessageDataImportRunningTableImportingScenario(), (object)scenario.Name, (object)importScript.Name, (object)tableName));
                }
                else
                {
                    if (string.IsNullOrEmpty(tableName))
                    {
                        PostMessage(importScript.ParentObjDef, string.Format(ResourceStrings.OutputMessageDataImportRunningTablesImporting(), (object)importScript.Name));
                        return;
                    }
                    PostMessage(importScript.ParentObjDef, string.Format(ResourceStrings.OutputMessageDataImportRunningTableImporting(), (object)importScript.Name, (object)tableName));
                }
            }

            /// <summary>
            /// Uses the same four-way choice as SendImportMessage, but with the finished-import
            /// formats.
            /// </summary>
            internal static void SendImportWarning(Experimentation.ImportScript importScript, string tableName, Bindings.ObjectInstance context)
            {
                if (context is GalteZa.IScenario scenario)
                {
                    if (string.IsNullOrEmpty(tableName))
                    {
                        PostMessage(importScript.ParentObjDef, string.Format(ResourceStrings.OutputMessageDataImportFinishedTablesImportingScenario(), (object)scenario.Name, (object)importScript.Name));
                        return;
                    }
                    PostMessage(importScript.ParentObjDef, string.Format(ResourceStrings.OutputMessageDataImportFinishedTableImportingScenario(), (object)scenario.Name, (object)importScript.Name, (object)tableName));
                }
                else
                {
                    if (string.IsNullOrEmpty(tableName))
                    {
                        PostMessage(importScript.ParentObjDef, string.Format(ResourceStrings.OutputMessageDataImportFinishedTablesImporting(), (object)importScript.Name));
                        return;
                    }
                    PostMessage(importScript.ParentObjDef, string.Format(ResourceStrings.OutputMessageDataImportFinishedTableImporting(), (object)importScript.Name, (object)tableName));
                }
            }

            /// <summary>
            /// PostMessage always uses SortDirection.Direction1, while PostMessageWithCategory lets
            /// the caller supply the category.
            /// </summary>
            internal static void PostMessage(Storage.ObjectDefinition definition, string message) => definition.SetStatusMessage(message, SortDirection.Direction1);

            internal static void PostMessageWithCategory(Storage.ObjectDefinition definition, string message, SortDirection category) => definition.SetStatusMessage(message, category);
        }
    }
}
