/*
 * Bundles a grid data name, its overall settings and its file services into one
 * IGridDataSummaryContext. All three are fixed at construction, and the properties return them
 * unchanged.
 */
using GalteZa;
using GalteZa.Extensions;

namespace App.Collections
{
	internal class GridDataSummaryContext : IGridDataSummaryContext
	{
		public GridDataSummaryContext(string name, IGridDataOverallSettings settings, IFileServices fileServices)
		{
			GridDataSettings = settings;
			gridDataName = name;
			this.fileServices = fileServices;
		}

		public IGridDataOverallSettings Settings
		{
			get { return GridDataSettings; }
		}

		public string GridDataName {
			get { return gridDataName; }
		}

		public IFileServices FileServices {
			get { return fileServices; }
		}
		private readonly IGridDataOverallSettings GridDataSettings;
		private readonly string gridDataName;
		private readonly IFileServices fileServices;
	}
}
