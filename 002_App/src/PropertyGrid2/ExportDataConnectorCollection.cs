namespace PropertyGrid2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalteZa;
using ModelElements;

internal class ExportDataConnectorCollection : BindingList<GridDataExporter>, IExportDataConnectors, INamedDorvetecCollection<IExportDataConnector>, IDorvetecCollection<IExportDataConnector>, IEnumerable<IExportDataConnector>, IEnumerable
{
   private readonly global::Storage.ObjectDefinition _owner;
   private const string ElementName = "GridDataExporters";

   /// <summary>
   /// Creates a collection for the given owner
   /// </summary>
   /// <param name="project">The owning definition</param>
   public ExportDataConnectorCollection( global::Storage.ObjectDefinition project )
   {
      _owner = project;
   }
   /// <summary>
   /// Creates a connector and adds it to the collection
   /// </summary>
   /// <param name="uniqueId">UniqueID of the backing exporter definition</param>
   /// <returns>The new connector</returns>
   public GridDataExporter CreateConnector( Guid uniqueId )
   {
      GridDataExporter exporter = new GridDataExporter( uniqueId,this._owner,this._owner.Context );
      // The definition name is the base for the unique name, falling back to "Exporter" when the
      // definition cannot be found; NameExists is the collision check.
      string name = global::Xml.NameValidator.GetUniqueName( exporter.GetDefinition()?.ExporterName ?? "Exporter",( string candidate ) => this.NameExists( candidate ) );
      exporter.Name = name;
      // Goes through InsertItem, so the owner is notified.
      base.Add( exporter );
      return exporter;
   }
   /// <summary>
   /// Notify project of an insert
   /// </summary>
   /// <param name="index">insert position</param>
   /// <param name="item">inserted item</param>
   protected override void InsertItem( int index,GridDataExporter item )
   {
      base.InsertItem( index,item );
      // Owner notification runs after the item is in the list.
      this._owner?.AddGridDataExporter( item );
   }
   /// <summary>
   /// Override for notification with item has been removed
   /// </summary>
   /// <param name="index">removed index</param>
   protected override void RemoveItem( int index )
   {
      // The item is captured before removal because the index is no longer valid afterwards.
      GridDataExporter exporter = base[ index ];
      base.RemoveItem( index );
      exporter.CommitPropertyValues();
      this._owner?.RemoveGridDataExporter( exporter );
   }
   /// <summary>
   /// Counts the number of objects contained in the collection.
   /// </summary>
   int GalteZa.IDorvetecCollection<GalteZa.IExportDataConnector>.Count
   {
      get
      {
         return this.Count;
      }
   }
   /// <summary>
   /// Returns the object for the specified index
   /// </summary>
   /// <param name="index">The index to the item</param>
   /// <returns>Returns the object specified</returns>
   GalteZa.IExportDataConnector GalteZa.IDorvetecCollection<GalteZa.IExportDataConnector>.this[ int index ]
   {
      get
      {
         return base[ index ];
      }
   }
   /// <summary>
   /// Returns the object for the specified name
   /// </summary>
   /// <param name="name">The name of the item</param>
   /// <returns>Returns the object specified</returns>
   GalteZa.IExportDataConnector GalteZa.INamedDorvetecCollection<GalteZa.IExportDataConnector>.this[ string name ]
   {
      get
      {
         // A null name gives ArgumentNullException and an empty one ArgumentException, checked in
         // that order.
         if( name == null )
         {
            throw new System.ArgumentNullException( nameof(name) );
         }

         if( string.IsNullOrEmpty( name ) )
         {
            throw new System.ArgumentException( nameof(name) );
         }

         // Lookup ignores case and returns the first match or null; NameExists compares
         // case-sensitively, so names differing only in case can both exist.
         return this.FirstOrDefault<GridDataExporter>( ( GridDataExporter item ) => string.Compare( item.Name,name,true ) == 0 );
      }
   }
   /// <summary>
   /// Returns an enumerator that iterates through the given collection 
   /// </summary>
   /// <returns>IEnumerator of IExportDataConnector</returns>
   System.Collections.Generic.IEnumerator<GalteZa.IExportDataConnector> System.Collections.Generic.IEnumerable<GalteZa.IExportDataConnector>.GetEnumerator()
   {
      // Re-yields the typed enumerator as the interface type.
      using( IEnumerator<GridDataExporter> enumerator = this.GetEnumerator() )
      {
         while( enumerator.MoveNext() )
         {
            GridDataExporter exporter = enumerator.Current;
            yield return exporter;
         }
      }
   }
   /// <summary>
   /// Save to XML.
   /// </summary>
   /// <param name="writer">The XmlWriter in use.</param>
   /// <param name="documentWriter">The document writer in use.</param>
   internal void WriteXml( System.Xml.XmlWriter writer,global::Xml.ItemsDocumentWriter documentWriter )
   {
      // With no connectors the element is left out entirely, and ReadXml then adds nothing.
      if( this.Count > 0 )
      {
         writer.WriteStartElement( ElementName );
         // Writes in list order, so reloading keeps the order.
         foreach( GridDataExporter exporter in base.Items )
         {
            exporter.WriteXml( writer );
         }

         writer.WriteEndElement();
      }
   }
   /// <summary>
   /// Restore from XML
   /// </summary>
   /// <param name="reader">Reader from which to restore</param>
   /// <param name="context">Read context in use</param>
   /// <returns>true if restored, false otherwise.</returns>
   public bool ReadXml( System.Xml.XmlReader reader,global::Xml.XmlReadContext context )
   {
      return global::Xml.XmlFormatter.ReadSimpleElement( reader,ElementName,null,delegate( System.Xml.XmlReader elementReader )
      {
         // Reads from the outer reader, not elementReader.
         GridDataExporter exporter = GridDataExporter.ReadFrom( reader,context,this._owner );
         if( exporter != null )
         {
            // Loaded names are kept as read, without uniqueness checks; Add still notifies the
            // owner through InsertItem.
            this.Add( exporter );
            return true;
         }

         // False reports a connector that could not be read.
         return false;
      } );
   }
   /// <summary>
   /// Determines if the exporter exists
   /// </summary>
   /// <param name="name">Name to check</param>
   /// <returns>true if it exists, false otherwise.</returns>
   private bool NameExists( string name )
   {
      return this.Any<GridDataExporter>( ( GridDataExporter item ) => item.Name == name );
   }
}
