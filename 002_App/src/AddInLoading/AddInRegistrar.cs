/*
 * Builds each add-in collection from the same folder list and stores each one in the shared
 * settings container. Each collection scans all the paths again in its own constructor, so a DLL
 * that holds several kinds of add-in is read once per kind. Each collection is registered
 * immediately after it is built, before the next scan starts.
 */
using GalteZa;
using GalteZa.Extensions;
namespace AddInLoading
{
    internal class AddInRegistrar
    {
        /// <summary>
        /// The caller-supplied experimentation definition, when non-null, is added after the
        /// scanned experimentation add-ins and always counts as enabled.
        /// </summary>
        public static void RegisterAll(string[] paths, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings, IExperimentationAddInDefinition experimentationAddInDefinition)
        {
            App.Experiments.GridProviderCollection gridProviders = new App.Experiments.GridProviderCollection(paths, reporter, globalSettings);
            Resources2.StepDefinition.WriteStepData(globalSettings, gridProviders);
            App.Experiments.ElementDefinitions elementDefinitions = new App.Experiments.ElementDefinitions(paths, reporter, globalSettings);
            // The casts to the registration interfaces are explicit, so a collection that does not
            // implement its target interface throws InvalidCastException at that point.
            Definitions.ElementDefinition.SetDefinitionLoader(globalSettings, (ModelHelpers.DefinitionLookup)elementDefinitions);
            App.Experiments.ScheduleProviderCollection scheduleProviders = new App.Experiments.ScheduleProviderCollection(paths, reporter, globalSettings);
            Experimentation.ScheduleRegistrar.Register(globalSettings, (ISelectionRuleDefinitions)scheduleProviders);
            App.Experiments.ImportProviderCollection importProviders = new App.Experiments.ImportProviderCollection(paths, reporter, globalSettings);
            Experimentation.ImportRegistrar.Register(globalSettings, (ITravelSteeringDefinitions)importProviders);
            App.Experiments.ExportProviderCollection exportProviders = new App.Experiments.ExportProviderCollection(paths, reporter, globalSettings);
            Experimentation.ExportRegistrar.Register(globalSettings, (IReplenishmentPolicyDefinitions)exportProviders);
            App.Experiments.ExperimentationAddIns experimentationAddIns = new App.Experiments.ExperimentationAddIns(paths, reporter, globalSettings, experimentationAddInDefinition);
            Localization.SessionStateAccessor.WriteSessionData(globalSettings, (Localization.IDefinitionCollection)experimentationAddIns);
            App.Experiments.GridDataProviders gridDataProviders = new App.Experiments.GridDataProviders(paths, reporter, globalSettings);
            PropertyGrid2.ImporterStorage.SetStoredSchema(globalSettings, (PropertyGrid2.IGridDataProviderList)gridDataProviders);
            App.Experiments.GridDataImporters gridDataImporters = new App.Experiments.GridDataImporters(paths, reporter, globalSettings);
            PropertyGrid2.ImporterDefinitionWrapper.SetImporterDefinitions(globalSettings, (PropertyGrid2.IGridDataImporterList)gridDataImporters);
            App.Experiments.GridDataExporters gridDataExporters = new App.Experiments.GridDataExporters(paths, reporter, globalSettings);
            PropertyGrid2.GridDataExporterEntry.SetDefinitionList(globalSettings, (PropertyGrid2.IGridDataExporterList)gridDataExporters);
            App.Experiments.ReportProviderCollection reportProviders = new App.Experiments.ReportProviderCollection(paths, reporter, globalSettings);
            ModelHelpers.ModelHelperAddInManager.StoreModelData(globalSettings, (ModelHelpers.IModelHelperCollection)reportProviders);
            // Unlike the others, the file connector registry is a shared singleton rather than a
            // collection scanned from the paths.
            Recording.FileConnectionItem.SetConnectorRegistry(globalSettings, Recording.FileConnectorCollection.Instance);
        }
    }
}
