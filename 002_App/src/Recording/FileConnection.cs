/*
 * Describes one configured file connection: its name, its description, the connector definition it
 * uses and the property values that configure that connector. The constructor resolves the
 * definition from the id through a registry kept in the service container, falling back to the
 * shared FileConnectorCollection. It then lets the definition fill the property schema and starts
 * a fresh value store. The property grid shows the name, the description and the definition's
 * properties, and CreateConnector turns the current values into a file store. When reading XML,
 * ReadFromXml constructs the item from DefinitionID before ReadAttributes and ReadProperties fill
 * it in, and WriteXml writes the same attributes and values back.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml;
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;

namespace Recording
{
    class FileConnectionItem : IItemDescriptor, PropertyGrid2.IGridObject
    {
        #region Private fields

        /// <summary>
        /// Connector definition id used for the lookup; it is written back as DefinitionID when no
        /// definition resolves.
        /// </summary>
        private readonly Guid id;
        /// <summary>
        /// Set only from XML and written back when the definition does not resolve, so the name
        /// survives a load and save.
        /// </summary>
        private string definitionName;
        private string name;
        /// <summary>
        /// Stays null when no connector is registered for the id, which is why callers go through
        /// ConnectorDefinition?.
        /// </summary>
        private readonly PeriodicStatistics.IFileConnectorDefinition definition;
        private readonly Storage.ObjectDefinition model;
        /// <summary>
        /// Filled by the definition through DefineSchema, and left empty when there is no
        /// definition.
        /// </summary>
        private readonly ModelHelpers.AddInPropertyCollection schema;
        private ModelHelpers.PropertyValueStore propertyBagImpl;

        private const string ConnectionName = "FileConnection";
        private string description = String.Empty;
        #endregion

        #region Constructor

        public FileConnectionItem(Guid id, Storage.ObjectDefinition model, Constraints.ServiceContainer schemaLoadContext)
        {
            this.id = id;
            this.model = model;
            this.name = String.Empty;

            // A registry placed in the container by SetConnectorRegistry takes precedence over the
            // shared instance.
            var definitionOrNull = (GetConnectorRegistry(schemaLoadContext) ?? FileConnectorCollection.Instance)
                .GetFileConnectorFor(id);

            if (definitionOrNull != null)
            {
                definition = definitionOrNull;
            }

            schema = new ModelHelpers.AddInPropertyCollection();
            // The schema has to be defined before the value store below is built on it.
            ConnectorDefinition?.DefineSchema(new FileConnectionSchema(Schema));

            // Default value store with its own empty data cache; ReadProperties replaces it when
            // XML supplies values.
            SetPropertyValues(new ModelHelpers.PropertyValueStore(Schema, new Constraints.AddInDataCache(), model, model.Coordinator?.Project, true));
        }

        public static PeriodicStatistics.IFileConnectorCollection GetConnectorRegistry(Constraints.ServiceContainer schemaLoadContext)
        {
            return schemaLoadContext.GetSlot<PeriodicStatistics.IFileConnectorCollection>(Constraints.ServiceContainer.ServiceSlot.Slot37);
        }

        /// <summary>
        /// Installing a registry here changes which definitions are resolved by items constructed
        /// later with the same container.
        /// </summary>
        public static void SetConnectorRegistry(Constraints.ServiceContainer schemaLoadContext, PeriodicStatistics.IFileConnectorCollection context)
        {
            schemaLoadContext.SetSlot(Constraints.ServiceContainer.ServiceSlot.Slot37, context);
        }

        #endregion

        #region IFileConnector Implementation

        /// <summary>
        /// Returns null when there is no definition; otherwise the definition builds the store from
        /// the values returned for a null scenario, wrapped in AddInPropertyBag.
        /// </summary>
        public PeriodicStatistics.IFileStore CreateConnector()
        {
            return ConnectorDefinition?.CreateInstance(new AddInPropertyBag(this.GetPropertyValues().GetScenarioValues(null)));
        }
        #endregion

        #region Public fields / properties / methods

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public PeriodicStatistics.IFileConnectorDefinition ConnectorDefinition => definition;
        #endregion

        #region Private fields / properties / methods

        public Storage.ObjectDefinition GetModelHost()
        {
            return model;
        }

        private ModelHelpers.AddInPropertyCollection Schema => schema;

        public ModelHelpers.PropertyValueStore GetPropertyValues()
        {
            return propertyBagImpl;
        }

        public void SetPropertyValues(ModelHelpers.PropertyValueStore propertyBag)
        {
            propertyBagImpl = propertyBag;
        }

        #endregion

        #region IItemDescriptor Members

        public object Item => this;

        public string Group
        {
            get { return Localization.ResourceStrings.FileStoreDescriptorGroup(); }
        }

        public int GroupImportance
        {
            get { return 0; }
        }

        public string DisplayName => Name;

        public string ObjectType
        {
            get { return Localization.ResourceStrings.FileStoreDescriptorObjectType(); }
        }

        public string Category => String.Empty;

        public int IconIndex => -1;

        public int StateIconIndex => -1;

        public Image Icon => null;

        public string Summary => String.Empty;

        public void Rename(string newName)
        {
            Name = newName;
        }

        /// <summary>
        /// A change only in letter case, such as "conn" to "Conn", is accepted without checks. Any
        /// other name must be valid and must not match, ignoring case, an entry from the model's
        /// collection helper.
        /// </summary>
        public bool CanRenameTo(string newName, ref string errorMessage)
        {
            if (!ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(Name, newName))
            {
                if (!Xml.NameValidator.IsValidName(newName, ref errorMessage))
                {
                    return false;
                }

                if (!Xml.NameValidator.IsValidIdentifier(newName, ref errorMessage, candidate => GetModelHost().GetCollectionHelper()
                        .FirstOrDefault(x => x.Name.Equals(newName, StringComparison.OrdinalIgnoreCase))))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region IGridObject / IGridPropertyItemList

        public string GetGridObjectClassName()
        {
            return "File Store Connection";
        }

        public string GetGridObjectDescription()
        {
            return String.Empty;
        }

        public string GetGridObjectInstanceName()
        {
            return Name;
        }

        /// <summary>
        /// Fills the caller's list and returns it. General holds the editable name, validated
        /// through CanRenameTo, and the description; Options receives the definition's add-in
        /// properties from the value store.
        /// </summary>
        public PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList propertyItemListToBuild, Bindings.ObjectDefinition propertyBagDefinition)
        {
            var generalCategory = PropertyGrid.TreeItem.Create(Localization.ResourceStrings.CategoryName_General, null, null, null, true);
            propertyItemListToBuild.Add(generalCategory);

            var addinCategory = PropertyGrid.TreeItem.Create(Localization.ResourceStrings.CategoryName_Options, null, null, null, true);
            propertyItemListToBuild.Add(addinCategory);

            propertyItemListToBuild.Add(new PropertyGrid.TreeItem(
                                            Localization.ResourceStrings.FileConnectionNameProperty(), generalCategory, Name, Name, PropertyGridFeel.edit,
                                            Localization.ResourceStrings.FileConnectionNamePropertyDesc(), new Properties2.DelegatedProperty<string>(

                                                Get,

                                                Set,

                                                CanRenameTo
                                            )));
            propertyItemListToBuild.Add(new PropertyGrid.TreeItem(
                                            Localization.ResourceStrings.FileConnectionDescriptionProperty(), generalCategory, description, String.Empty, PropertyGridFeel.multilineedit,
                                            Localization.ResourceStrings.FileConnectionDescriptionPropertyDesc(), new Properties2.DelegatedProperty<string>(GetDescription, SetDescription)));

            GetPropertyValues().AddGridItems(Schema, addinCategory, propertyItemListToBuild,
                GetPropertyValues().GetScenarioValues(null), null, null, null);

            return propertyItemListToBuild;
        }
        private GalteZa.Extensions.IAddInDataCache GetDataCache()
        {
            // Falls back to an empty cache when the model provides none.
            GalteZa.Extensions.IAddInDataCache cache = GetModelHost()?.Coordinator?.Project?.GetAddInDataCache();
            return cache ?? new Constraints.AddInDataCache();
        }

        #endregion

        #region IPersistXML

        public void WriteXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(ConnectionName);

            Xml.XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "Name", Name);
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "Description", Description);

            // Prefer the connector definition's name and ID when available.
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "DefinitionName", ConnectorDefinition?.Name ?? definitionName);
            Xml.XmlFormatter.WriteGuidAttribute(xmlWriter, "DefinitionID", ConnectorDefinition?.UniqueID ?? id);

            // Property values are written inside the FileConnection element, after its attributes.
            GetPropertyValues().WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// ReadSimpleElement is given ReadAttributes for the element's attributes and
        /// ReadProperties for its content.
        /// </summary>
        private bool ReadXml(XmlReader xmlReader)
        {
            return Xml.XmlFormatter.ReadSimpleElement(xmlReader, ConnectionName, ReadAttributes, ReadProperties);
        }

        public static FileConnectionItem ReadFromXml(
            XmlReader reader, Xml.XmlReadContext readContext, Storage.ObjectDefinition model)
        {
            // Any other element yields null, which the list's read callback reports as not read.
            if (reader.Name == ConnectionName)
            {
                var definitionId = Guid.Empty;
                // DefinitionID is read before construction because the constructor needs it to
                // resolve the definition and its schema; when it is absent, Guid.Empty is used.
                Xml.XmlFormatter.ReadBoolAttribute(reader, "DefinitionID", (Guid value) => definitionId = value);

                var fileConnection = new FileConnectionItem(definitionId, model, model.Context);
                fileConnection.ReadXml(reader);
                return fileConnection;
            }
            return null;
        }
        void ReadAttributes(XmlReader reader)
        {
            Xml.XmlFormatter.ReadBoolAttribute(reader, "Name", (string s) => Name = s);
            Xml.XmlFormatter.ReadBoolAttribute(reader, "Description", (string s) => Description = s);
            // Kept so the definition name can be written back if the definition does not resolve.
            Xml.XmlFormatter.ReadBoolAttribute(reader, "DefinitionName", (string s) => definitionName = s);
        }
        /// <summary>
        /// Values are parsed against the schema the definition built in the constructor, using the
        /// project's data cache when there is one.
        /// </summary>
        private bool ReadProperties(XmlReader xmlReader)
        {
            var result = ModelHelpers.PropertyValueStore.FromXml(
                xmlReader, this.Schema, true, GetDataCache(),
                GetModelHost(), GetModelHost().Coordinator?.Project);

            // On failure the constructor's default store stays in place and false is returned.
            if (result != null)
            {
                SetPropertyValues(result);
                return true;
            }
            return false;
        }
        #endregion


        #region Refactored properties and event handlers

        /// <summary>
        /// Getter and setter delegates for the name row in the property grid.
        /// </summary>
        private string Get()
        {
            return Name;
        }

        private void Set(string newName)
        {
            Name = newName;
        }

        private string GetDescription()
        {
            return Description;
        }

        private void SetDescription(string newDescription)
        {
            Description = newDescription;
        }

        #endregion
    }

    /// <summary>
    /// Passes a connection's property values to a connector definition's CreateInstance through
    /// IPropertyHolder.
    /// </summary>
    class AddInPropertyBag : PeriodicStatistics.IPropertyHolder
    {
        private readonly INamedDorvetecCollection<IAddInPropertyValue> properties;

        public AddInPropertyBag(INamedDorvetecCollection<IAddInPropertyValue> properties)
        {
            this.properties = properties;
        }
        public INamedDorvetecCollection<IAddInPropertyValue> Properties
        {
            get { return properties; }
        }
    }
}
