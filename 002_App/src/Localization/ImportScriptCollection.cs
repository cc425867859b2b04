/*
 * Holds an object definition's import scripts as a bindable list and keeps the owner's child
 * objects in step with every insert, removal and replacement. ImportAll picks the scripts due for
 * an import reason and checks that they compiled and that the Python environment needs no network
 * access. It then runs them in order through one runner cache and stops at the first failure.
 * Depending on the reason, a failure is thrown as ModelBusyException or returned as a message;
 * null means nothing failed. ReadXml and WriteXml handle the ImportScripts element.
 */
using GalteZa;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using App.Experiments;
using Bindings;
using Buffers;
using Calendars;
using ComponentExtensions;
using Experimentation;
using Expressions2;
using Dorvetec;
using GalteZa.Extensions;
using Storage;
using Xml;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace Localization
{
    internal class ImportScriptCollection : BindingList<ImportScript>, IImportScripts
    {
        internal const string ImportScriptsElementName = "ImportScripts";

        private readonly Storage.ObjectDefinition parent;

        public ImportScriptCollection( Storage.ObjectDefinition _parent )
        {
            this.parent = _parent;
        }

        public Storage.ObjectDefinition GetOwner()
        {
            return this.parent;
        }

        /// <summary>
        /// Returns the first script whose name matches under StringExtensions.IsSameIgnoreCaseAlt,
        /// or null; unlike the string indexer, it does not reject a null or empty name.
        /// </summary>
        public ImportScript FindByName( string name )
        {
            foreach( ImportScript action in this )
            {
                if( StringExtensions.IsSameIgnoreCaseAlt( action.Name, name ) )
                {
                    return action;
                }
            }

            return null;
        }

        internal string ImportAll( string tableName, Storage.ObjectDefinition parent, TableImportReason reason, ObjectInstance expt, string dataFolder, Action<string> logFn, ScriptRunnerCache modelContext = null )
        {
            // PriorToAllTables scripts are always picked. PriorToEachTable scripts are picked only
            // when the reason's value is 1 or 5, because && binds tighter than ||. No other
            // frequency is picked here.
            ImportScript[] scripts = this.Items.Where( s =>
                s.GetRunFrequency() == DorvetecEnums.RunFrequency.PriorToAllTables ||
                s.GetRunFrequency() == DorvetecEnums.RunFrequency.PriorToEachTable && ((int)reason == 1 || (int)reason == 5)
            ).ToArray();

            // Failures throw for every reason except the values 1, 5 and 4, which return a message
            // instead. For example, reason 4 skips PriorToEachTable scripts and returns rather
            // than throws on error.
            bool isErrorForReason = (int)reason != 1 && (int)reason != 5 && (int)reason != 4;

            // A script whose EvaluateScriptId is -1 failed to compile. Any such script stops the
            // import before any script runs, and the message lists each one's quoted name on its
            // own line.
            ImportScript[] missingScripts = scripts.Where( s => s.EvaluateScriptId == -1 ).ToArray();
            if( missingScripts.Length > 0 )
            {
                var missingScriptNames = string.Join( "\n", missingScripts.Select( s => "'" + s.Name + "'" ) );
                var message = string.Format( ResourceStrings.ErrorImportScriptsHaveCompileErrors(), missingScriptNames );
                Messages.ImportMessages.PostMessage( this.GetOwner(), message );
                if( isErrorForReason )
                    throw new ModelSession.ModelBusyException( message );

                return message;
            }
            else if( scripts.Any() )
            {
                // The network check and the new runner cache use the parent argument; messages and
                // the default folder use the collection's owner.
                if( PythonVenv.RequiresNetworkAccess( parent ) )
                {
                    if( isErrorForReason )
                        throw new ModelSession.ModelBusyException( ResourceStrings.ErrorPythonScriptsRequireNetworkAccess() );

                    return ResourceStrings.ErrorPythonScriptsRequireNetworkAccess();
                }

                // A null dataFolder falls back to the owner's folder.
                var projFolder = dataFolder ?? this.GetOwner().GetFolder();

                TableRow experimentProperties = null;
                if( expt != null )
                {
                    // The scenario's property row is needed only so that its parent can seed the
                    // scripts' property bag values; with no scenario, null is passed on.
                    experimentProperties = (TableRow)((IPropertyObject)expt).Properties;
                }

                // A caller-supplied cache is shared and left alive; one made here is disposed in
                // the finally block.
                var importActionContext = modelContext ?? new ScriptRunnerCache( null as ModelRun, parent );
                try
                {
                    foreach( ImportScript script in scripts )
                    {
                        logFn?.Invoke( script.Name );
                        Messages.ImportMessages.SendImportMessage( script, tableName, expt );
                        var content = script.ExecuteImport(
                            importActionContext, projFolder, tableName, script.GetPropertyBagValues( experimentProperties?.Parent ) );
                        // The first script that returns a message ends the loop, so later scripts
                        // are skipped whether the failure throws or returns.
                        if( !string.IsNullOrEmpty( content ) )
                        {
                            Messages.ImportMessages.PostMessage( this.GetOwner(), content );
                            if( isErrorForReason )
                                throw new ModelSession.ModelBusyException( content );

                            return content;
                        }
                        else
                        {
                            // Called after each script that finished without a message.
                            Messages.ImportMessages.SendImportWarning( script, tableName, expt );
                        }
                    }
                }
                finally
                {
                    // Disposal runs even when a script failure throws.
                    if( modelContext == null ) importActionContext.Dispose();
                }
            }
            // Reached when no script was due or every picked script ran without a message.
            return null;
        }

        protected override void InsertItem( int index, ImportScript item )
        {
            base.InsertItem( index, item );
            // The owner receives the same index, so its child order matches this list's order.
            this.GetOwner().AddChildObject( item, index );
        }

        protected override void RemoveItem( int index )
        {
            ImportScript item = base[index];
            // Raised before the base removal, so listeners can still find the item at its index.
            OnListChanged( new RowChangedArgs( item, index ) );
            base.RemoveItem( index );
            this.GetOwner().RemoveChildObject( item );
        }

        protected override void SetItem( int index, ImportScript item )
        {
            ImportScript oldItem = base[index];
            // Setting the same reference changes nothing, and the owner is not notified.
            if( oldItem != item )
            {
                base.SetItem( index, item );
                this.GetOwner().ReplaceChildObject( index, oldItem, item );
            }
        }

        public ImportScript AddNew()
        {
            // The new script takes its default name from the owner; Add goes through InsertItem,
            // so the owner also registers it as a child.
            ImportScript newImportAction = new ImportScript( this.GetOwner() );
            base.Add( newImportAction );
            return newImportAction;
        }

        #region IImportScripts Members

        public IImportScript this[string name]
        {
            get
            {
                // Unlike FindByName, this indexer rejects null and empty names with exceptions
                // before it searches.
                if( name == null )
                {
                    throw new ArgumentNullException( "name" );
                }
                else if( name.Length == 0 )
                {
                    throw new ArgumentException( NameValidator.EmptyNameMessage, "name" );
                }

                foreach( ImportScript act in this.Items )
                {
                    if( StringExtensions.IsSameIgnoreCaseAlt( act.Name, name ) )
                    {
                        return act;
                    }
                }

                return null;
            }
        }

        IEnumerator<IImportScript> IEnumerable<IImportScript>.GetEnumerator()
        {
            // Enumerates the underlying items typed as IImportScript.
            return new CastingEnumerator<ImportScript, IImportScript>( this.Items );
        }

        IImportScript IDorvetecCollection<IImportScript>.this[int Index]
        {
            get { return this[Index]; }
        }

        #endregion

        public bool ReadXml( XmlReader reader, XmlReadContext context )
        {
            // Any other element returns false, so the caller can offer it to another reader.
            if( reader.Name != ImportScript.ScriptTypeName && reader.Name != ImportScriptsElementName )
                return false;

            // Each element is handed to ScriptObject.Create with the owner, and a non-null result
            // counts as successfully read.
            return XmlFormatter.ReadSimpleElement(
                reader,
                reader.Name,
                null,
                r => ScriptObject.Create( reader, context, this.GetOwner() ) != null
                );
        }

        internal void WriteXml( XmlWriter writer, ItemsDocumentWriter context )
        {
            // An empty collection writes nothing, not even the wrapper element.
            if( this.Count > 0 )
            {
                writer.WriteStartElement( ImportScriptsElementName );
                foreach( ImportScript action in this.Items )
                {
                    // Scripts not owned by this owner are left out, so the wrapper can still end
                    // up empty.
                    if( action.IsOwnedBy( this.GetOwner() ) )
                    {
                        action.WriteXml( writer );
                    }
                }
                writer.WriteEndElement();
            }
        }
    }
}
