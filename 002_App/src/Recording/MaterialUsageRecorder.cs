/*
 * Turns each Record call into one MaterialUsageRecord, evaluated against the expression collection
 * given at construction, and adds it to the log. Adding through the log makes its InsertItem set
 * the record's owner and raise ListChanged for bound grids.
 */
using System;

namespace Recording
{
	using App.Inventory;
	using Descriptors;
	using LogExpressions;
	using PeriodicStatistics;
	using PropertyGrid;
	using Resources2;
	using Storage;
	using Textures;

	using ComponentExtensions;

	class MaterialUsageRecorder : ISimulationEndListener
	{
		readonly MaterialUsageLog log;
		readonly MaterialUsageLogExpressions expressions;
		readonly IStatisticsSettings settings;

		public MaterialUsageRecorder(MaterialUsageLog log, MaterialUsageLogExpressions expressions, IStatisticsSettings settings)
		{
			this.log = log;
			this.expressions = expressions;
			this.settings = settings;
		}

		/// <summary>
		/// Passes every argument through to the run-time MaterialUsageRecord constructor, which
		/// evaluates all expressions before the row is added.
		/// </summary>
		public void Record(ObjectRunSpace objectRunSpace, DateTime time, Definitions.TokenRunSpace2 tokenRunSpace, ObjectRunSpace associatedObject, InventoryRunSpace inventoryRunSpace, FixedObjectRunSpace siteObjectRunSpace, ElementRunSpace element,
			string lotId, string entityId, string entityName, int taskId, string bomGroupName, string bomName, string componentId, double quantity, double stockLevel, double lotStockLevel, ConversionContext context)
		{
			log.Add(new MaterialUsageRecord(objectRunSpace, time, tokenRunSpace, associatedObject, inventoryRunSpace, siteObjectRunSpace, element,
				lotId, entityId, entityName, taskId, bomGroupName, bomName, componentId, quantity, stockLevel, lotStockLevel,
				expressions, context));
		}

		/// <summary>
		/// Does nothing at simulation end and returns false.
		/// </summary>
		public bool NotifySimulationEnded(DateTime time, ConversionContext context) => false;
	}
}
