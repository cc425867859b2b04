/*
 * Holds three initially empty property collections, for overall, per-table and per-column
 * properties. The interface properties return the same collection instances as the getter methods.
 * Default is one shared instance, used when an importer has no definition.
 */
using ModelHelpers;

namespace PropertyGrid2
{
    internal class GridDataSchema : GalteZa.Extensions.IGridDataSchema
    {
        private readonly AddInPropertyCollection overallProperties = new AddInPropertyCollection();
        private readonly AddInPropertyCollection perTableProperties = new AddInPropertyCollection();
        private readonly AddInPropertyCollection perColumnProperties = new AddInPropertyCollection();

        /// <summary>
        /// Shared across all callers, so anything added to its collections is seen everywhere
        /// Default is used.
        /// </summary>
        public static readonly GridDataSchema Default = new GridDataSchema();

        public AddInPropertyCollection GetOverallProperties() {
            return overallProperties;
        }

        public AddInPropertyCollection GetPerTableProperties() {
            return perTableProperties;
        }

        public AddInPropertyCollection GetPerColumnProperties() {
            return perColumnProperties;
        }

        public GalteZa.Extensions.IAddInProperties OverallProperties {
            get {
                return GetOverallProperties();
            }
        }
        public GalteZa.Extensions.IAddInProperties PerTableProperties {
            get {
                return GetPerTableProperties();
            }
        }
        public GalteZa.Extensions.IAddInProperties PerColumnProperties {
            get {
                return GetPerColumnProperties();
            }
        }
    }
}
