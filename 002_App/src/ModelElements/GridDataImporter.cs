/*
 * Ties one model-level importer entry to an importer definition, which can be missing, and to the
 * add-in importer created from that definition. It uses them to supply a schema, a summary and
 * opened import data. The fields set in the constructor are shared by every later call.
 * OpenImportData builds overall settings and an open-data context and hands them to the add-in
 * importer. That context's GetLocalTableRecords calls back into a closure here, which exports
 * another table's records on demand. For XML, ReadImporter reads the definition id first so the
 * constructor can look up the definition, then ReadContent fills in names, configurations and
 * property values, which WriteXml writes back out.
 */
using Schedules;
using Localization;
using AddInLoading;
using Constraints;
using PropertyGrid2;
using App.Collections;
using Descriptors;
using ModelHelpers;
using Bindings;
using Properties2;
using Tables;
using Xml;
using GalteZa;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace ModelElements
{
    internal class GridDataImporter : ImporterItem, IImportDataConnector
    {
        /// <summary>
        /// Null when no definition was found for the id; every use in this class goes through a
        /// null-conditional, so a missing definition degrades rather than throws.
        /// </summary>
        private readonly ImporterDefinitionWrapper definition;
        /// <summary>
        /// Taken from the definition when present, otherwise from the id passed in, so WriteXml
        /// keeps writing the original id even when the definition cannot be found.
        /// </summary>
        private readonly Guid definitionId;
        /// <summary>
        /// Set from the definition at construction and overwritten by ReadContent from XML; used as
        /// the WriteXml fallback and in the OpenImportData failure message.
        /// </summary>
        private string definitionName;       //definition name cached

        /// <summary>
        /// Null whenever the definition is null; GetSummary and OpenImportData treat that as "no
        /// importer".
        /// </summary>
        private readonly IGridDataImporter importer;

        private const string ElementName = "GridDataImporter";

        public ImporterDefinitionWrapper Definition() {
            return definition;
        }

        /// <summary>
        /// The lookup may return null; the chained constructor accepts that.
        /// </summary>
        public GridDataImporter( Guid definitionID, Storage.ObjectDefinition context, ServiceContainer _telemetryManager ) : this( ImporterDefinitionWrapper.FindImporter( definitionID, _telemetryManager ), definitionID, context, _telemetryManager ) {
            // nothing here
        }

        /// <param name="definition">Can be null if definition is missing</param>
        public GridDataImporter( ImporterDefinitionWrapper definition, Guid definitionID, Storage.ObjectDefinition context, ServiceContainer _telemetryManager ) : base( context, _telemetryManager ) {
            // The definition's own id wins over the id passed in when both exist.
            definitionId = definition?.ImporterDefinition.UniqueID ?? definitionID;
            this.definition = definition;
            definitionName = Definition()?.DefinitionName();
            var ctx = new ImporterContext();
            // Each importer entry gets its own fresh empty context.
            importer = Definition()?.CreateImporter( ctx );
            
            // With no definition the schema passed in is null, so user property values are built
            // without a schema.
            SetUserPropertyValues( CreateUserPropertyValues( Definition()?.GetSchema() ) );
        }

        protected override void AddBindingToTable( BoundTable spx ) {
            spx.AddImportBinding( this );
        }

        /// <summary>
        /// Falls back to the shared empty GridDataSchema.Default, so callers never see null.
        /// </summary>
        public override GridDataSchema Schema {
            get {
                var s = Definition()?.GetSchema();
                return s != null ? s : GridDataSchema.Default;
            }
        }

        protected override void OnNameChanged( string name ) {
            // The context is told about the rename before the base class handles it.
            Context.RenameGridDataImporter( this, name );
            base.OnNameChanged( name );
        }

        protected override void OnConfigurationAdded( ImporterConfiguration tbl, int colAddStart, int colAddCount ) {
            // Passes the start index and count of the added columns, so the context can apply them
            // to this importer.
            Context.ApplyRelease( this, colAddStart, colAddCount );
            base.OnConfigurationAdded( tbl, colAddStart, colAddCount );
        }

        protected override void OnConfigurationRemoved( ImporterConfiguration tbl, int colRemIdx, int colRemCount ) {
            Context.ApplyRelease( this, colRemIdx, colRemCount );
            base.OnConfigurationRemoved( tbl, colRemIdx, colRemCount );
        }

        /// <summary>
        /// Returns null when there is no importer. Any exception thrown while building the cache or
        /// summary comes back as message text instead of propagating.
        /// </summary>
        public override string GetSummary( string tableName, IGridDataOverallSettings overallProps ) {
            try {
                var cache = new FileServices( GetContext(), null, null, null );
                return importer?.GetDataSummary( new GridDataSummaryContext( tableName, overallProps, cache ) );
            }
            catch ( Exception ex ) {
                return "Error getting summary: " + ex.Message;
            }
        }

        public override string Group {
            get {
                return ResourceStrings.GridDataImporterDescriptorGroup();
            }
        }

        public OpenImportDataResult OpenImportData(
            BoundTable table,
            string projectFileName,
            IAddInDataCache cache,
            IAddInDataCache sessionCache,
            IFileServices fileServices,
            TableImportReason reason,
            ValueSource fileCategoryTag,
            ObjectInstance fileCategory, Func<string, Func<Stream>> getOpenTableInMemoryGridDataRecordsStreamByNameFunc ) {

            // When a project file name is given, the configuration with that exact name is chosen.
            // projectFileSpecified is set even if no configuration matches, so settings can be
            // null with allowProjectRootAsFolderRoot true; GridDataOverallSettings then uses no
            // configuration instead of the active one.
            ImporterConfiguration settings = null;
            bool projectFileSpecified = false;
            if ( null != projectFileName ) {
                settings = GetConfigurations().FirstOrDefault( m => m.GetConfigurationName() == projectFileName );
                projectFileSpecified = true;
            }
            GridDataOverallSettings slvt = new GridDataOverallSettings( table, this, settings, allowProjectRootAsFolderRoot : projectFileSpecified, cat : fileCategory ); 

            // The run start time is applied before the context is built and the importer runs.
            table.Parent.Coordinator.GetRunSettings().ApplyStartTime();

            // The closure below runs only when the importer calls GetLocalTableRecords(name), once
            // per call, not when this context is created.
            var overallProps = new GetLocalTableRecords2( slvt,
                                    table.Name,
                                    table.Parent.Coordinator?.Project?.FileName,
                                    reason,
                                    cache,
                                    sessionCache,
                                    fileServices,
                                    ( _tableName ) => {
                                        // The license check runs first, so an unlicensed caller
                                        // gets that error even if the attribute is also missing.
                                        if ( !LicenseManager.Create( table.Parent.Context ).HasExtendedFeatures() ) {
                                            throw new DorvetecRuntimeException( "Cannot use GetLocalTableRecords() in importers in non-RPS licensed software" );
                                        }
                                        // The attribute is required only when a definition exists;
                                        // a missing definition skips this check.
                                        if ( definition?.ImporterDefinition != null && definition.ImporterDefinition.GetType().GetCustomAttribute( typeof( RequiresGetLocalTableRecordsAttribute ) ) == null ) {
                                            throw new DorvetecRuntimeException( "Importer type '" + definition.DefinitionName() + "' must be marked with the [RequiresGetLocalTableRecords] attribute to use the GetLocalTableRecords() function" );
                                        }

                                        BinaryGridRecords tnmc = null;
                                        // The stream factory is optional; when it yields a stream
                                        // for this table name, export reads records from that
                                        // in-memory stream.
                                        var gridRecordStreamFunc = getOpenTableInMemoryGridDataRecordsStreamByNameFunc?.Invoke(_tableName);
                                        if (gridRecordStreamFunc != null)
                                        {
                                            tnmc = new BinaryGridRecords(gridRecordStreamFunc);
                                        }
                                        var lTable = table.Parent.GetScheduleHelper().FindTable(_tableName);
                                        if ( lTable != null ) {
                                            // Maps the category tag to an export reason: Source1
                                            // gives Proxy, Source2 gives IncludedIn, and any other
                                            // value gives ImportConfig.
                                            var exportReason = fileCategoryTag == ValueSource.Source1 ? TableExportReason.Proxy : ( fileCategoryTag == ValueSource.Source2 ? TableExportReason.IncludedIn : TableExportReason.ImportConfig );
                                            return new LocalRecordsContext( GridDataExporter.CreateRecords( lTable, exportReason, null!=tnmc ? ( cols ) => tnmc.Export( cols ) : null as Func<IEnumerable<IGridDataExportColumnInfo>, IEnumerable<IGridDataExportRecord>>) );
                                        }
                                        else {
                                            // An unknown table name yields null rather than an
                                            // exception.
                                            return null;
                                        }
                                    },
                                    new RunSetup2( table.Parent ) );

            // Both a missing importer and an importer that returns null end up in the fallback
            // below.
            var result = importer?.OpenData( overallProps ) ?? null;
            if ( null == result ) {
                result = new OpenImportDataResult();
                result.Result = GridDataOperationResult.NoFileOrSelection;
                // definitionName is the cached name, which is null when neither the definition nor
                // the XML supplied one.
                result.Message = $"Could not create importer for type '{definitionName}'";
            }
            return result;
        }

        /// <summary>
        /// Name and Description are skipped when empty. The definition name and id fall back to the
        /// cached values, so an entry whose definition is missing still keeps its identity.
        /// </summary>
        public void WriteXml( XmlWriter xs ) {
            xs.WriteStartElement( ElementName );
            XmlFormatter.WriteAttributeIfNotEmpty( xs, "Name", this.Name );
            XmlFormatter.WriteAttributeIfNotEmpty( xs, "Description", this.Description );
            XmlFormatter.WriteAttributeIfNotEmpty( xs, "DefinitionName", Definition()?.DefinitionName() ?? definitionName );
            XmlFormatter.WriteGuidAttribute( xs, "DefinitionID", Definition()?.ImporterDefinition.UniqueID ?? definitionId );
            this.WriteConfigurations( xs );
            GetUserPropertyValues().WriteXml( xs );
            xs.WriteEndElement();
        }

        /// <summary>
        /// The attribute callback sets Name, Description and the cached definition name.
        /// DefinitionID is read earlier, in ReadImporter. Each child element is tried as
        /// configurations first and then as user property values; a child that neither accepts
        /// makes the callback return false.
        /// </summary>
        private bool ReadContent( XmlReader xr ) {
            return XmlFormatter.ReadSimpleElement( xr, ElementName, ( cur ) => {
                XmlFormatter.ReadBoolAttribute( cur, "Name", ( s ) => { this.Name = s; } );
                XmlFormatter.ReadBoolAttribute( cur, "Description", ( s ) => { this.Description = s; } );
                XmlFormatter.ReadBoolAttribute( cur, "DefinitionName", ( s ) => { definitionName = s; } );
            },
            ( rdr ) => {
                if ( this.ReadConfigurations( xr ) ) {
                    return true;
                }
                // The overall property schema comes from the definition; without one a null schema
                // is passed in.
                var cc = PropertyValueStore.FromXml( rdr, Definition()?.GetSchema().GetOverallProperties(), true, GetDataCache(), GetContext(), GetContext().Coordinator?.Project );
                if ( cc != null ) {
                    SetUserPropertyValues( cc );
                    return true;
                }
                return false;
            } );
        }

        /// <summary>
        /// Returns null when the reader is not on this class's element. If the DefinitionID
        /// attribute is absent, the id stays Guid.Empty and the definition lookup runs with that
        /// value.
        /// </summary>
        public static GridDataImporter ReadImporter( XmlReader xr, XmlReadContext io, Storage.ObjectDefinition context ) {
            if ( xr.Name == GridDataImporter.ElementName ) {
                Guid definitionID = Guid.Empty;
                XmlFormatter.ReadBoolAttribute( xr, "DefinitionID", guid => { definitionID = guid; } );
                var result = new GridDataImporter( definitionID, context, context.Context );
                result.ReadContent( xr );
                return result;
            }
            return null;
        }

        public override string GetGridObjectClassName() {
            return "Grid Data Importer";
        }

        private class ImporterContext : IGridDataImporterContext
        {
        }

        /// <summary>
        /// Hands the records exported for a local table back to the importer through the
        /// open-import interface.
        /// </summary>
        private class LocalRecordsContext : IGridDataOpenImportLocalRecordsContext, IDisposable
        {
            private readonly IGridDataExportRecords records;

            public LocalRecordsContext( IGridDataExportRecords records ) {
                this.records = records;
            }

            public IGridDataExportRecords Records {
                get {
                    return records;
                }
            }

            public void Dispose() {
            }
        }

        /// <summary>
        /// Read-only bundle passed to the add-in importer's OpenData. Every property returns what
        /// was given to the constructor, except GetLocalTableRecords, which forwards to the closure
        /// from OpenImportData.
        /// </summary>
        private class GetLocalTableRecords2 : IGridDataOpenImportDataContext
        {
            private readonly IGridDataOverallSettings settings;
            private readonly TableImportReason reason;
            private readonly string tableName;
            private readonly string projectFileName;
            private readonly IAddInDataCache cache;
            private readonly IAddInDataCache sessionCache;
            private readonly IFileServices fileServices;
            private readonly IRunSetup runSetup;
            private readonly Func<string, LocalRecordsContext> localRecordsProvider;

            public GetLocalTableRecords2( IGridDataOverallSettings settings,
                                    string tableName,
                                    string projectFileName,
                                    TableImportReason reason,
                                    IAddInDataCache cache,
                                    IAddInDataCache sessionCache,
                                    IFileServices fileServices,
                                    Func<string, LocalRecordsContext> localRecordsProvider,
                                    IRunSetup runSetup ) {
                this.settings = settings;
                this.tableName = tableName;
                this.projectFileName = projectFileName;
                this.reason = reason;
                this.cache = cache;
                this.sessionCache = sessionCache;
                this.fileServices = fileServices;
                this.localRecordsProvider = localRecordsProvider;
                this.runSetup = runSetup;
            }

            public IGridDataOverallSettings Settings {
                get {
                    return settings;
                }
            }

            public TableImportReason Reason {
                get {
                    return reason;
                }
            }

            public string TableName {
                get {
                    return tableName;
                }
            }

            public string ProjectFileName {
                get {
                    return projectFileName;
                }
            }

            public IAddInDataCache Cache {
                get {
                    return cache;
                }
            }

            public IAddInDataCache SessionCache {
                get {
                    return sessionCache;
                }
            }

            public IFileServices FileServices {
                get {
                    return fileServices;
                }
            }

            public IRunSetup RunSetup {
                get {
                    return runSetup;
                }
            }

            private Func<string, LocalRecordsContext> GetLocalRecordsProvider() {
                return localRecordsProvider;
            }

            /// <summary>
            /// Returns the closure's result, which is null for an unknown table; the closure's
            /// license and attribute errors propagate to the importer.
            /// </summary>
            public IGridDataOpenImportLocalRecordsContext GetLocalTableRecords( string name ) {
                return GetLocalRecordsProvider().Invoke( name );
            }
        }
    }
}
