/*
 * Concrete add-in collections, each scanning the folders for one add-in interface through the base
 * loader during construction and exposing the results through a registration interface. Indexers
 * return entries in load order. Lookups by id or name use List.Find, which returns the first
 * match, or a default entry whose Instance() is null when nothing matches. Only ElementDefinitions
 * passes the enabled flag on; the others hand out instances whether or not their assembly passed
 * the permission check.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace App.Experiments
{
    internal class GridDataProviders : AddInLoading.AddInLoaderBase<IGridDataProvider>, PropertyGrid2.IGridDataProviderList
    {
        public GridDataProviders(string[] paths, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings)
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

        public IGridDataProvider this[int index]
        {
            get
            {
                return loadedItems[index].Instance();
            }
        }

        public IGridDataProvider GetGridDataProviderFor(Guid typeId)
        {
            // Returns null when no provider has this id, because Find yields the default
            // LoadedAddIn; with duplicate ids the first loaded one wins.
            return loadedItems.Find(match => match.Instance().UniqueID == typeId).Instance();
        }
    }

    internal class GridDataImporters : AddInLoading.AddInLoaderBase<IGridDataImporterDefinition>, PropertyGrid2.IGridDataImporterList
    {
        public GridDataImporters(string[] paths, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings)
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

        public IGridDataImporterDefinition this[int index]
        {
            get
            {
                return loadedItems[index].Instance();
            }
        }

        public IGridDataImporterDefinition GetGridDataImporterFor(Guid typeId)
        {
            // As with providers, an unknown id gives null and duplicates resolve to the first
            // loaded.
            return loadedItems.Find(match => match.Instance().UniqueID == typeId).Instance();
        }
    }

    internal class GridDataExporters : AddInLoading.AddInLoaderBase<IGridDataExporterDefinition>, PropertyGrid2.IGridDataExporterList
    {
        public GridDataExporters(string[] paths, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings)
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

        public IGridDataExporterDefinition this[int index]
        {
            get
            {
                return loadedItems[index].Instance();
            }
        }

        public IGridDataExporterDefinition GetGridDataExporterFor(Guid typeId)
        {
            // Null for an unknown id; first loaded match otherwise.
            return loadedItems.Find(match => match.Instance().UniqueID == typeId).Instance();
        }
    }

    internal class ExperimentationAddIns : AddInLoading.AddInLoaderBase<IExperimentationAddInDefinition>, Localization.IDefinitionCollection, IDisposable
    {
        public ExperimentationAddIns(string[] paths, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings, IExperimentationAddInDefinition experimentationAddInDefinition)
            : base(paths, reporter, globalSettings)
        {
            // Runs after the base scan, so the supplied definition is placed last and is always
            // enabled; a null one is simply not added.
            if (experimentationAddInDefinition != null)
                loadedItems.Add(new AddInLoading.LoadedAddIn<IExperimentationAddInDefinition>(experimentationAddInDefinition, true));
        }

        public int Count
        {
            get
            {
                return loadedItems.Count;
            }
        }

        public IExperimentationAddInDefinition this[int index]
        {
            get
            {
                return loadedItems[index].Instance();
            }
        }

        public IExperimentationAddInDefinition this[Guid typeId]
        {
            get
            {
                return loadedItems.Find(addIn => addIn.Instance().UniqueID == typeId).Instance();
            }
        }

        /// <summary>
        /// Disposes every held instance that implements IDisposable, including the supplied
        /// definition. The list is not cleared, so disposed instances stay reachable through the
        /// indexers.
        /// </summary>
        public void Dispose()
        {
            foreach (AddInLoading.LoadedAddIn<IExperimentationAddInDefinition> loadedAddIn in this.loadedItems)
            {
                IDisposable disposable = loadedAddIn.Instance() as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
        }
    }

    internal class ElementDefinitions : AddInLoading.AddInLoaderBase<IElementDefinition>, ModelHelpers.DefinitionLookup
    {
        public ElementDefinitions(string[] paths, Scheduling.ILogSink reporter, Constraints.ServiceContainer globalSettings)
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

        public ModelHelpers.DefinitionResult this[int index]
        {
            get
            {
                AddInLoading.LoadedAddIn<IElementDefinition> loadedAddIn = this.loadedItems[index];
                // Wraps the instance with its enabled flag so callers can tell permitted add-ins
                // from those in unpermitted assemblies.
                return new ModelHelpers.DefinitionResult(loadedAddIn.Instance(), loadedAddIn.IsEnabled());
            }
        }

        public ModelHelpers.DefinitionResult GetDefinitionFor(Guid typeId)
        {
            AddInLoading.LoadedAddIn<IElementDefinition> loadedAddIn = loadedItems.Find(match => match.Instance().UniqueID == typeId);
            // When no id matches, the result wraps a null instance and false.
            return new ModelHelpers.DefinitionResult(loadedAddIn.Instance(), loadedAddIn.IsEnabled());
        }

        public ModelHelpers.DefinitionResult GetDefinitionFor(string name)
        {
            // Name matching goes through the shared string helper instead of exact equality; the
            // first match is returned, and no match gives a null instance with false.
            AddInLoading.LoadedAddIn<IElementDefinition> loadedAddIn = loadedItems.Find(match => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(match.Instance().Name, name));
            return new ModelHelpers.DefinitionResult(loadedAddIn.Instance(), loadedAddIn.IsEnabled());
        }
    }
}
