/*
 * Models a named Python import script that belongs to an object definition. It keeps a run
 * frequency, shows it in the property grid, saves it as an XML attribute and runs the script
 * through a runner cache. Renaming goes through the Name setter, which refuses names already in
 * the parent's property bag and then moves the backing script file and tells the parent.
 * ExecuteImport turns a compile failure or a thrown exception into a formatted message and returns
 * null otherwise, so callers treat any non-empty result as a failure.
 */
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using System.Xml;
using Calendars;
using Localization;
using Properties2;
using PropertyGrid;
using Storage;
using Xml;

namespace Experimentation
{
    internal class ImportScript : ScriptObject
    {
        /// <summary>
        /// Holds the enum's default value until SetRunFrequency or the XML reader sets it, while
        /// the grid row lists PriorToAllTables as its default.
        /// </summary>
        private DorvetecEnums.RunFrequency frequency;

        public const string DefaultScriptName = "ImportScript";
        public const string ScriptTypeName = "ImportScript";

        public ImportScript( ObjectDefinition _parent ) : base( _parent )
        {
            // With a null parent the name stays null; otherwise the parent supplies a name based
            // on DefaultScriptName.
            name = _parent?.GetUniqueName( DefaultScriptName );
        }

        public override string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                // Null or empty names are ignored silently rather than rejected with an exception.
                if( string.IsNullOrEmpty( value ) )
                {
                    return;
                }

                // Any match in the parent's property bag leaves the name unchanged and raises no
                // notification, including this script itself when the new value equals its current
                // name.
                if( ParentObjDef?.GetPropertyBag().FindByName( value ) != null )
                {
                    return;
                }

                // The old name is kept because the file store and the parent both need it after
                // the field has changed.
                string oldName = this.name;
                this.name = value;
                NotifyPropertyChanged( "Name" );

                if( ParentObjDef != null )
                {
                    // this command was renamed so we need to see if there is a corresponding file and rename.
                    RenameScriptFile( oldName );
                    // The parent is told after RenameScriptFile, receiving this script under its
                    // new name together with the old one.
                    ParentObjDef.RenameImportScript( this, oldName );
                }
            }
        }

        public DorvetecEnums.RunFrequency GetRunFrequency()
        {
            return this.frequency;
        }

        public void SetRunFrequency( DorvetecEnums.RunFrequency value )
        {
            this.frequency = value;
            // The notification name matches the grid row built in
            // AddScriptSpecificGridItemProperties.
            NotifyPropertyChanged( "RunFrequency" );
        }

        private protected override void AddToParent()
        {
            // Adding to the property bag is what makes this name visible to the collision check in
            // the Name setter.
            ParentObjDef.GetPropertyBag().Add( this );
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.ImportScriptName();
        }
        public override string GetGridObjectDescription()
        {
            return ResourceStrings.ImportScriptDescription();
        }

        private protected override TreeItemList AddScriptSpecificGridItemProperties( TreeItemList propertyGridRootItems, TreeItem commonPropertiesItem )
        {
            // The frequency row sits under the common properties item and defaults to
            // PriorToAllTables. It is shown as a list whose choices are the enum's names, and it
            // reads and writes through the handlers at the end of the class.
            TreeItem propertyCommandFrequency = new TreeItem( ResourceStrings.ImportScriptRunFrequencyDisplayName(), commonPropertiesItem,
                GetRunFrequency(),
                DorvetecEnums.RunFrequency.PriorToAllTables,
                PropertyGridFeel.list,
                ResourceStrings.ImportScriptRunFrequencyDescription(),
                new DelegatedProperty<DorvetecEnums.RunFrequency>(
                    get_RunFrequency,
                    set_RunFrequency,
                    null,
                    () => Enum.GetNames( typeof( DorvetecEnums.RunFrequency ) ),
                    null, null, null, null, null ) );
            propertyGridRootItems.Add( propertyCommandFrequency );

            return propertyGridRootItems;
        }

        public override string ObjectType
        {
            get { return "Import Script"; }
        }

        /// <summary>
        /// Matches the element name that ImportScriptCollection.ReadXml accepts for a single
        /// script.
        /// </summary>
        protected override string XmlElementName => ScriptTypeName;

        private protected override void WriteScriptSpecificAttributes( XmlWriter writer )
        {
            // Stored as an attribute named RunFrequency; reading looks for the same name and hands
            // the value to readAsRunFrequency.
            XmlFormatter.WriteEnumAttribute<DorvetecEnums.RunFrequency>( writer, "RunFrequency", GetRunFrequency() );
        }

        private protected override void ReadScriptSpecificAttributes( XmlReader reader )
        {
            XmlFormatter.ReadBoolAttribute<DorvetecEnums.RunFrequency>( reader, "RunFrequency", readAsRunFrequency );
        }

        public override string ScriptedObjectTypeName => ScriptTypeName;

        /// <summary>
        /// Template for a new script: the two Python functions it declares are the hooks an import
        /// run calls, TablesImporting once per import and TableImporting once per table.
        /// </summary>
        public override string InitialContent => @"from GalteZa import *
from GalteZa.Extensions import *

# This function is invoked once for each table being imported, after `TablesImporting()` is called
# `context.TableName` will contain the name of the current table
def TableImporting(parameters: dict[str, str], context: IImportContext):
    pass

# This function is invoked once per import action, before the individual `TableImporting()` calls
# This applies even if only one table is being imported (e.g. via `Import Table` > `Import Current Table`)
# `context.TableName` will be `None`
def TablesImporting(parameters: dict[str, str], context: IImportContext):
    pass";

        /// <summary>
        /// All three file operations delegate to ScriptFileStore, passing this script and its log.
        /// </summary>
        public override string RemoveBackingScriptFile() => ScriptFileStore.ReadAndRemoveScript( this, Log );

        public override void RenameScriptFile( string originalName ) => ScriptFileStore.RenameScript( this, originalName, Log );

        public override void SetBackingScriptFileContent( string newPathPy ) => ScriptFileStore.WriteScriptContent( this, newPathPy, Log );

        /// <summary>
        /// Runs the import script using the specified key/value map
        /// </summary>
        /// <param name="runnerCache">
        /// The cache that supplies the script runner
        /// </param>
        /// <param name="dataFolder">
        /// The folder from which the source data has been or will be imported
        /// </param>
        /// <param name="tableName">
        /// The name of the database table being imported from. If the script is being invoked to run prior
        /// to or after the import of all tables, this value will be null
        /// </param>
        /// <param name="scriptParameters">
        /// Additional key/value pairs to provide to the script's `TablesImporting()` and `TableImporting()` functions
        /// </param>
        public string ExecuteImport( ScriptRunnerCache runnerCache, string dataFolder, string tableName, Dictionary<string, string> scriptParameters )
        {
            // The runner cache supplies both the evaluated script id and the runner that can
            // execute it.
            var scriptExecution = runnerCache.GetEvaluateRunInfo( this );

            string evaluateScriptMessage = null;

            // An id of -1 marks a script that failed to evaluate; the message carries its error
            // text, or an empty string when none is given.
            if( scriptExecution.GetScriptId().GetValueOrDefault() == -1 )
            {
                evaluateScriptMessage = string.Format( ResourceStrings.ErrorImportScriptHasErrors(), this.Name, scriptExecution.ErrorMessage ?? string.Empty );
            }
            else if( scriptExecution.GetScriptId().HasValue )
            {
                // With no id at all, neither branch runs and the method returns null, the same
                // result as a successful run.
                try
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    // The runner receives the id, the caller's parameters and a context that
                    // exposes tableName and dataFolder to the script.
                    scriptExecution.GetRunner().RunImportScript(
                        scriptExecution.GetScriptId().Value,
                        scriptParameters,
                        new TableImportContext( tableName, dataFolder )
                    );
#pragma warning restore CS0618 // Type or member is obsolete
                }
                catch( Exception ex )
                {
                    // An exception thrown while running the script is turned into a message rather
                    // than propagated.
                    evaluateScriptMessage = string.Format( ResourceStrings.ImportScriptError(), this.Name, ex.Message );
                }
            }

            // Null means success; callers treat a non-empty string as a failure.
            return evaluateScriptMessage;
        }
        #region PropertyGridHandlers

        /// <summary>
        /// These wrappers route grid edits and XML reads through SetRunFrequency, so each change
        /// raises the RunFrequency notification.
        /// </summary>
        private DorvetecEnums.RunFrequency get_RunFrequency()
        {
            return this.GetRunFrequency();
        }
        private void set_RunFrequency( DorvetecEnums.RunFrequency newValue )
        {
            this.SetRunFrequency( newValue );
        }

        private void readAsRunFrequency( DorvetecEnums.RunFrequency newValue )
        {
            this.SetRunFrequency( newValue );
        }
        #endregion
    }
}
