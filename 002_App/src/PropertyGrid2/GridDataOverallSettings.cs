/*
 * Gathers the values an importer sees when it runs: its property values, the grid data settings
 * and a snapshot of model-level property values, all computed once in the constructor. The
 * property values come either from the owner's user values scoped to a category instance, or from
 * those merged with the values of one configuration. The getters only hand out what was built.
 */
using Schedules;
using Localization;
using Constraints;
using PropertyGrid2;
using App.Collections;
using Descriptors;
using ModelHelpers;
using Properties2;
using Bindings;
using GalteZa;
using GalteZa.Extensions;

namespace PropertyGrid2
{
    internal class GridDataOverallSettings : IGridDataOverallSettings
    {
        private readonly ImporterItem owner;
        private readonly ImporterConfiguration table;
        private readonly INamedDorvetecCollection<IAddInPropertyValue> propertyValues;
        /// <summary>
        /// Filled once in the constructor; later changes to model properties are not reflected
        /// here.
        /// </summary>
        private readonly PropertyValueCollection modelValues = new PropertyValueCollection();

        private readonly GridDataCollection gridDataSettings;

        public ImporterItem GetOwner() {
            return owner;
        }
        
        public ImporterConfiguration GetTable() {
            return table;
        }

        private INamedDorvetecCollection<IAddInPropertyValue> GetPropertyValues() {
            return propertyValues;
        }

        public GridDataOverallSettings( ITableBindingManager io, ImporterItem _view, ImporterConfiguration _tableName = null, TableExportReason? exportReason = null, bool allowProjectRootAsFolderRoot = false, ObjectInstance cat = null) {
            owner = _view;
            table = _tableName;

            // Without a category, the owner context's root instance is used.
            cat ??= _view?.GetContext()?.RootInstance;

            // A given configuration is always used. With allowProjectRootAsFolderRoot set, the
            // configuration is used even when null. Otherwise the owner's active configuration is
            // used. A null lookup result falls back to the user values scoped to cat alone.
            var pr = this.GetOwner().GetConfigurationPropertyValues(this.GetTable() != null || allowProjectRootAsFolderRoot ? this.GetTable() : this.GetOwner().GetActiveConfiguration());
            if ( pr is null) {
                propertyValues = this.GetOwner().GetUserPropertyValues().GetScenarioValues(cat);
            } else {
                propertyValues = new MergedPropertyValues( pr, this.GetOwner().GetUserPropertyValues(), cat );
            }

            gridDataSettings = new GridDataCollection( io, _view, _tableName, exportReason, cat, allowProjectRootAsFolderRoot );

            var modl = cat ?? this.GetOwner().GetContext()?.RootInstance;
            var ch = modl?.propertyGroup;
            if ( null != ch ) {
                foreach ( var m in ch.GetInstances() ) {
                    // Only properties whose definition belongs to the context's root property
                    // group are copied, as name and raw-value pairs.
                    if ( m.GetDefinition().Group == this.GetOwner().GetContext().GetRootPropertyGroup() ) {
                        this.GetModelValues().Add( new PropertyValue( m.Name, m.RawValue ) );
                    }
                }
            }
        }

        public INamedDorvetecCollection<IAddInPropertyValue> Properties {
            get {
                return GetPropertyValues();
            }
        }

        public INamedDorvetecCollection<IGridDataSettings> GridDataSettings {
            get {
                return GetGridDataSettings();
            }
        }

        public PropertyValueCollection GetModelValues() {
            return modelValues;
        }

        public INamedDorvetecCollection<IGridDataModelPropertyValue> GetModelPropertyValues() {
            return GetModelValues();
        }

        public GridDataCollection GetGridDataSettings() {
            return gridDataSettings;
        }
    }
}
