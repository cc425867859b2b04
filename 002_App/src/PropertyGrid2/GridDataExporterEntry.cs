/*
 * Finds exporter definitions by unique ID through a dictionary kept in the service context,
 * wrapping each definition in an entry whose schema is filled when the entry is built. The
 * dictionary is made by BuildMap from the definition list stored in Slot29 and held in Slot30.
 * Alias keys are added so that each listed old ID returns the same entry as its new ID. Find is
 * the lookup entry point, and Get/SetDefinitionList read and write the source list.
 */
namespace PropertyGrid2;
using System;
using System.Collections.Generic;
using GalteZa.Extensions;
using Constraints;

internal class GridDataExporterEntry
{
   private readonly ServiceContainer _context;
   private readonly IGridDataExporterDefinition _definition;
   private readonly GridDataSchema _schema;
   /// <summary>
   /// Factory handed to GetOrCreateSlot for the map slot; kept in a static field so one delegate
   /// instance is reused on every lookup.
   /// </summary>
   private static readonly Func<ServiceContainer,Dictionary<Guid,GridDataExporterEntry>> _buildMap = ( ServiceContainer context ) => GridDataExporterEntry.BuildMap( context );
   /// <summary>
   /// Pairs of (old, new) IDs; BuildMap adds each old ID as an extra key for the entry stored under
   /// the matching new ID.
   /// </summary>
   private static readonly (Guid OldId,Guid NewId)[] _aliases = { (new Guid( "139bb867-81f5-4ead-bf5b-1f952e1315b0" ),new Guid( "2E748C2E-BF68-4140-A40C-7D535AF20FFF" )),(new Guid( "c097b3de-6007-4c11-8f56-4eb089e71e9e" ),new Guid( "9714E6A3-57C1-4411-955D-D0C6F36F54AC" )) };

   /// <summary>
   /// Gets the definition backing this exporter
   /// </summary>
   public IGridDataExporterDefinition Definition
   {
      get
      {
         return _definition;
      }
   }
   public GridDataSchema Schema
   {
      get
      {
         return _schema;
      }
   }

   /// <summary>
   /// For internal use
   /// </summary>
   public GridDataExporterEntry( IGridDataExporterDefinition definition, ServiceContainer context )
   {
      _context = context;
      _definition = definition;
      // The schema starts empty and the definition fills it; a null definition leaves it empty.
      _schema = new GridDataSchema();

      this.Definition?.DefineSchema( this.Schema );
   }

   /// <summary>
   /// Gets the definition name
   /// </summary>
   public string ExporterName
   {
      get
      {
         // Unlike the other members, this has no null check, so a null definition throws
         // NullReferenceException here.
         return this.Definition.Name;
      }
   }

   /// <summary>
   /// Creates a new exporter
   /// </summary>
   /// <returns>the instantiated exporter</returns>
   public IGridDataExporter CreateExporter( IGridDataExporterContext context )
   {
      // Returns null when there is no definition.
      return this.Definition?.CreateInstance( context );
   }

   private static Dictionary<Guid,GridDataExporterEntry> GetMap( ServiceContainer context )
   {
      return context.GetOrCreateSlot<Dictionary<Guid,GridDataExporterEntry>>( ServiceContainer.ServiceSlot.Slot30, _buildMap );
   }

   private static Dictionary<Guid,GridDataExporterEntry> BuildMap( ServiceContainer context )
   {
      Dictionary<Guid,GridDataExporterEntry> map = new Dictionary<Guid,GridDataExporterEntry>();
      IGridDataExporterList definitions = GridDataExporterEntry.GetDefinitionList( context );
      if( definitions != null )
      {
         for( int i = 0;i < definitions.Count;i++ )
         {
            IGridDataExporterDefinition definition = definitions[ i ];
            // Uses the indexer rather than Add, so a repeated UniqueID replaces the earlier entry
            // instead of throwing.
            map[ definition.UniqueID ] = new GridDataExporterEntry( definition,context );
         }
      }

      // Runs after all definitions are loaded and only adds an alias when its new ID is present.
      // An alias key also overwrites any definition whose own ID equals that old ID.
      foreach( (Guid oldId,Guid newId) in GridDataExporterEntry._aliases )
      {
         GridDataExporterEntry entry;
         if( map.TryGetValue( newId,out entry ) )
         {
            map[ oldId ] = entry;
         }
      }

      return map;
   }

   /// <summary>
   /// Gets the exporter definitions from the project
   /// </summary>
   /// <param name="context">Dorvetec context</param>
   /// <returns>IGridDataExporterDefinition collection</returns>
   public static IGridDataExporterList GetDefinitionList( ServiceContainer context )
   {
      // May return null, which BuildMap treats as an empty list.
      return context.GetSlot<IGridDataExporterList>( ServiceContainer.ServiceSlot.Slot29 );
   }

   /// <summary>
   /// Sets the exporter definitions for the project
   /// </summary>
   /// <param name="context">Dorvetec context to update</param>
   /// <param name="definitions">Collection to set</param>
   public static void SetDefinitionList( ServiceContainer context, IGridDataExporterList definitions )
   {
      context.SetSlot( ServiceContainer.ServiceSlot.Slot29, definitions );
   }

   /// <summary>
   /// Gets a GridDataExporterDefinition
   /// </summary>
   /// <param name="uniqueId">UniqueID of backing definition</param>
   /// <param name="context">Dorvetec context</param>
   /// <returns>GridDataExporter</returns>
   public static GridDataExporterEntry Find( Guid uniqueId, ServiceContainer context )
   {
      GridDataExporterEntry result;
      // An unknown ID gives null rather than an exception.
      if( GridDataExporterEntry.GetMap( context ).TryGetValue( uniqueId, out result ) )
      {
         return result;
      }

      return null;
   }
}
