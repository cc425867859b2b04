using System;
using System.Collections.Generic;
using System.Reflection;
using Constraints;
using Schedules;
using GalteZa.Extensions;

namespace PropertyGrid2
{
	/// <summary>
	/// Add-In Management - information required to Create a new Import table for the UI to create or process.
	/// This class manages a list of these loaded during initialization (when we don't yet know if they're actually usable).
	/// This holds the add-in instance ready to create an importer (option may or may not be available depending on license).
	/// </summary>
	internal class ImporterDefinitionWrapper
	{
		/// <summary>
		/// Project this importer belongs to.
		/// </summary>
		private readonly ServiceContainer owningProject;

		/// <summary>
		/// Add-In's importer
		/// </summary>
		private readonly IGridDataImporterDefinition importerDefinition;

		/// <summary>
		/// UI columns
		/// </summary>
		private readonly GridDataSchema schema;

		/// <summary>
		/// True if the importer requires local table records.
		/// </summary>
		private readonly bool localRecordsRequired;

		public IGridDataImporterDefinition ImporterDefinition => importerDefinition;

		public GridDataSchema GetSchema() { return schema; }

		/// <summary>
		/// True if this importer requires local table records.
		/// </summary>
		public bool IsLocalRecordsRequired() { return localRecordsRequired; }

		/// <summary>
		/// Create a new add-in ui manager
		/// </summary>
		/// <param name="importerDef">User supplied IGridDataImporterDefinition</param>
		/// <param name="project">The project this will belong to.</param>
		public ImporterDefinitionWrapper(IGridDataImporterDefinition importerDef, ServiceContainer project)
		{
			owningProject = project;
			importerDefinition = importerDef;

			// The attribute is checked on the runtime type of the add-in's definition. A null
			// definition counts as not requiring local records.
			localRecordsRequired = RequiresLocalTableRecords(ImporterDefinition);

			schema = new GridDataSchema();
			// A null definition leaves the schema empty but not null, so GetSchema never returns
			// null.
			ImporterDefinition?.DefineSchema(GetSchema());
		}

		/// <summary>
		/// <see cref="RequiresGetLocalTableRecordsAttribute"/>. Should we get the local license also?
		/// </summary>
		internal static bool RequiresLocalTableRecords(IGridDataImporterDefinition importDef)
		{
			return importDef?.GetType().GetCustomAttribute<RequiresGetLocalTableRecordsAttribute>() is not null;
		}

		/// <summary>
		/// True if this AddIn doesn't require the Local license, or the license allows it.
		/// </summary>
		/// <param name="importDef">Add-In to check.</param>
		/// <param name="project">Project for licensing state.</param>
		public static bool CanImport(IGridDataImporterDefinition importDef, ServiceContainer project)
		{
			// Add-ins without the attribute always pass, whatever the license. Only marked add-ins
			// depend on the license check.
			if (!RequiresLocalTableRecords(importDef))
				return true; // No Local license requirement, so don't fail the load
			else return LicenseManager.Create(project).HasExtendedFeatures();
		}

		/// <summary>
		/// <see cref="IGridDataImporterDefinition.Name"/>
		/// </summary>
		public string DefinitionName()
		{
			return ImporterDefinition?.Name ?? string.Empty;
		}

		/// <summary>
		/// <see cref="IGridDataImporterDefinition.CreateInstance(IGridDataImporterContext)"/>
		/// </summary>
		public IGridDataImporter CreateImporter(IGridDataImporterContext context)
		{
			return ImporterDefinition?.CreateInstance(context);
		}

		/// <summary>
		/// GUID to definition Lookup cache
		/// </summary>
		private static Dictionary<Guid, ImporterDefinitionWrapper> GetImporterCache(ServiceContainer project)
		{
			// The lookup table is built once per project, on first use, and then kept in the
			// project slot. Definitions set after that point are not seen by FindImporter.
			return project.GetOrCreateSlot<Dictionary<Guid, ImporterDefinitionWrapper>>(ServiceContainer.ServiceSlot.Slot34, importerCacheFactory);
		}

		#region Definitions
		/// <summary>
		/// Add-In Import definintion main add-ins we're keeping to extend Dorvetec
		/// </summary>
		private static Dictionary<Guid, ImporterDefinitionWrapper> BuildImporterCache(ServiceContainer project)
		{
			var toret = new Dictionary<Guid, ImporterDefinitionWrapper>();
			var defs = GetImporterDefinitions(project);
			if (defs != null)
			{
				for (int i = 0; i < defs.Count; ++i)
				{
					var def = defs[i];
					// If two definitions share a UniqueID, the later one in the list replaces the
					// earlier one.
					toret[def.UniqueID] = new ImporterDefinitionWrapper(def, project);
				}
			}

			// Each pair maps a new ID to the wrapper already found under its old ID. Projects that
			// store either ID then resolve to the same add-in. If the old ID is not present,
			// nothing is added.
			foreach (var kvp in preservedIds)
			{
				var new_id = kvp.Item1;
				var old_id = kvp.Item2;

				// The alias is only added when the old ID was discovered. Because it is assigned,
				// it replaces any add-in already registered under the new ID.
				if (toret.TryGetValue(old_id, out var preserved))
				{
					// Make the add-in found under the old id available under the new id as well.
					toret[new_id] = preserved;
				}
			}

			return toret;
		}

		/// <summary>
		/// List of all discovered Import Definition managers.
		/// </summary>
		public static IGridDataImporterList GetImporterDefinitions(ServiceContainer project)
		{
			return project.GetSlot<IGridDataImporterList>(ServiceContainer.ServiceSlot.Slot28);
		}

		/// <summary>
		/// Set discovered Import Definition managers.
		/// </summary>
		public static void SetImporterDefinitions(ServiceContainer project, IGridDataImporterList importers)
		{
			project.SetSlot(ServiceContainer.ServiceSlot.Slot28, importers);
		}

		private static readonly Func<ServiceContainer, Dictionary<Guid, ImporterDefinitionWrapper>> importerCacheFactory = project => BuildImporterCache(project);
		#endregion
		/// <summary>
		/// Find an add-in by UID
		/// </summary>
		/// <param name="guid">UID to look for</param>
		/// <param name="project">Project for retrieving discovered addins.</param>
		/// <returns>Add-In information, or null if not found.</returns>
		public static ImporterDefinitionWrapper FindImporter(Guid guid, ServiceContainer project)
		{
			ImporterDefinitionWrapper toret;
			// An unknown ID, including Guid.Empty, gives null, and callers must allow for that.
			if (GetImporterCache(project).TryGetValue(guid, out toret))
				return toret;

			else return null;
		}

		/// <summary>
		/// Pairs of add-in ids. The function <see cref="BuildImporterCache(ServiceContainer)"/> makes the add-in registered with the second
		/// guid also available under the first.
		/// </summary>
		private static (Guid preserve, Guid beforethis)[] preservedIds = {
				(new Guid("8a6cd9fa-ee65-4652-b53d-ce6fd1b6ec83"), new Guid("3A0504CE-FFA9-433B-BF88-9E846093BCFB")),
				(new Guid("9f378ea0-0162-4ebb-9ad1-17dca532ae3e"), new Guid("901AC700-AC54-48DC-A22E-D689396739D9"))
			};
	}
}
