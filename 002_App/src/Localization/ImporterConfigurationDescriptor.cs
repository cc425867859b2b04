/*
 * Exposes one grid data importer's configuration as an editable string property of a
 * ScenarioInstance, shown with a special editor under the "Importer Configurations" category.
 * Reads and writes go through the scenario's add-in configuration values. Components that are not
 * a ScenarioInstance read as null, and writes to them are ignored.
 */
using System;
using System.ComponentModel;

using Dorvetec.Containers;
using AllocationModel;
using Experimentation;
using ModelElements;
using Scheduling;

namespace Localization
{
    class ImporterConfigurationDescriptor : DescriptorBase<ScenarioInstance, string>
    {
        private readonly GridDataImporter _importerConfiguration;

        /// <summary>
        /// An importer named "Orders" gives the property name
        /// "Orders_ExperimentImporterConfiguration" and the display name "Orders", unless a name is
        /// passed in.
        /// </summary>
        public ImporterConfigurationDescriptor(GridDataImporter importerConfiguration, string name = null) :
            base((name ?? importerConfiguration.Name) + "_ExperimentImporterConfiguration",
                new Attribute[] { 
                    new SpecialEditorAttribute(FactoryCode.Code0), 
                    new DisplayNameAttribute(name ?? importerConfiguration.Name),
                    new CategoryAttribute("Importer Configurations")
                }
            )
        {
            _importerConfiguration = importerConfiguration;
        }

        public override bool IsReadOnly => false;

        public override object GetValue(object component)
        {
            return (component as ScenarioInstance)?.GetAddInConfigurationValue(_importerConfiguration);
        }

        /// <summary>
        /// The value is converted with ToString, and null is passed on as null. Overwrite mode
        /// replaces any existing value.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            (component as ScenarioInstance)?.SetAddInConfigurationValue(_importerConfiguration, value?.ToString(), ScenarioInstance.ValueWriteMode.Overwrite);
        }
    }
}
