/*
 * Keeps a model's importer entries in a bindable list and mirrors every insert and removal to the
 * owning object definition. It also creates entries with unique names, finds them by name, and
 * reads or writes them as one XML element. Add, CreateImporter and ReadXml all go through
 * InsertItem, so the owner is notified for each.
 */
using Schedules;
using PropertyGrid2;
using ModelHelpers;
using ModelElements;
using GalteZa;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Xml;

namespace PropertyGrid2
{
    /// <summary>
    /// Per model list of data importers
    /// </summary>
    internal class ImporterCollection : BindingList<GridDataImporter>, IImportDataConnectors
    {
        private readonly Storage.ObjectDefinition owner;

        private const string ElementName = "GridDataImporters";

        public ImporterCollection( Storage.ObjectDefinition context ) {
            owner = context;
        }

        /// <summary>
        /// Names start from the definition name, or "Importer" when there is no definition.
        /// GetUniqueName then checks the candidate with NameExists, so a second entry from the same
        /// definition is not given the same name.
        /// </summary>
        public GridDataImporter CreateImporter( System.Guid importerDefinitionID ) {
            var importer = new GridDataImporter( importerDefinitionID, owner, owner.Context );
            string name = importer.Definition()?.DefinitionName() ?? "Importer";
            name = NameValidator.GetUniqueName( name, NameExists );
            importer.Name = name;
            this.Add( importer );
            return importer;
        }

        /// <summary>
        /// The owner is notified after the item is already in the list.
        /// </summary>
        protected override void InsertItem( int index, GridDataImporter item ) {
            base.InsertItem( index, item );
            owner?.AddGridDataImporter( item );
        }

        /// <summary>
        /// The item is fetched first because the index no longer refers to it once removed. Its
        /// property values are committed before the owner is told.
        /// </summary>
        protected override void RemoveItem( int index ) {
            // get item before it's removed
            GridDataImporter item = this[ index ];
            base.RemoveItem( index );
            item.CommitPropertyValues();

            owner?.RemoveGridDataImporter( item );
        }

        IImportDataConnector IDorvetecCollection<IImportDataConnector>.this[ int index ] {
            get {
                return this[ index ];
            }
        }

        /// <summary>
        /// Throws on null or empty names. The lookup ignores case and returns the first match, or
        /// null; NameExists, by contrast, compares names exactly.
        /// </summary>
        public IImportDataConnector this[ string name ] {
            get {
                if ( null == name ) {
                    throw new ArgumentNullException( "name" );
                }
                if ( string.IsNullOrEmpty( name ) ) {
                    throw new ArgumentException( "name" );
                }
                return this.FirstOrDefault<GridDataImporter>( mapper => 0 == string.Compare( mapper.Name, name, true ) );
            }
        }

        IEnumerator<IImportDataConnector> IEnumerable<IImportDataConnector>.GetEnumerator() {
            foreach ( GridDataImporter item in this ) {
                yield return item;
            }
        }

        /// <summary>
        /// No element is written for an empty collection.
        /// </summary>
        internal void WriteXml( XmlWriter xs, ItemsDocumentWriter io ) {
            if ( this.Count > 0 ) {
                xs.WriteStartElement( ElementName );
                foreach ( GridDataImporter item in this.Items ) {
                    item.WriteXml( xs );
                }
                xs.WriteEndElement();
            }
        }

        /// <summary>
        /// Each child that ReadImporter recognizes is added; any other child makes the callback
        /// return false.
        /// </summary>
        public bool ReadXml( XmlReader xr, XmlReadContext io ) {
            return XmlFormatter.ReadSimpleElement( xr, ElementName, null, ( rdr ) => {
                var item = GridDataImporter.ReadImporter( xr, io, owner );
                if ( item != null ) {
                    this.Add( item );
                    return true;
                }
                return false;
            } );
        }

        private bool NameExists( string name ) {
            return this.Any<GridDataImporter>( mdl => mdl.Name == name );
        }
    }
}
