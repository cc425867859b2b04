/*
 * Holds an object definition's export scripts as a bindable list and keeps the owner's child
 * objects in step with each insert, removal and replacement. ExportAll runs every script that
 * ShouldExport selects for the reason and reports progress, details and notices through an
 * optional callback. Unlike the import side, it keeps going after a failing script. Only after all
 * scripts have run does it use the reason to decide whether a failure is thrown as
 * ModelBusyException or returned as a generic message. ReadXml and WriteXml handle the
 * ExportScripts element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using App.Experiments;
using Buffers;
using Calendars;
using ComponentExtensions;
using Experimentation;
using Expressions2;
using Localization;
using GalteZa;
using GalteZa.Extensions;
using Storage;

namespace Xml
{
    internal class ExportScriptCollection : BindingList<ExportScript>, IExportScripts
    {
        internal const string ExportScriptsElementName = "ExportScripts";

        private readonly ObjectDefinition parent;
        public ExportScriptCollection( ObjectDefinition _parent ) : base()
        {
            parent = _parent;
        }

        public ObjectDefinition GetOwner()
        {
            return parent;
        }

        public ExportScript FindByName( string name )
        {
            foreach( ExportScript action in this )
            {
                if( StringExtensions.IsSameIgnoreCaseAlt( action.Name, name ) )
                {
                    return action;
                }
            }

            return null;
        }

        internal string ExportAll( TableExportReason reason, string[] exportedDataSources, string exportTableFolder, string tableName, int? replicationNumber, Action<string> outputWindowExportMessageCallback, ScriptRunnerCache modelContext = null )
        {
            // With no script selected, the method returns at once, before a folder is looked up or
            // a runner cache is created.
            ExportScript[] scripts = this.Items.Where( s => s.ShouldExport( reason ) ).ToArray();
            if( scripts.Length < 1 )
                return null;

            bool isErrorForReason = reasonMarkedAsError( reason );
            bool anyErrors = false;

            // A null folder falls back to the owner's export folder, which every script in this
            // run then shares.
            if( exportTableFolder == null )
            {
                exportTableFolder = this.GetOwner().GetExportFolder();
            }

            // A caller-supplied cache is reused and not disposed; one created here lives only for
            // this call.
            ScriptRunnerCache execContext = modelContext ?? new ScriptRunnerCache( null as ModelRun, this.GetOwner() );
            try
            {
                foreach( ExportScript script in scripts )
                {
                    outputWindowExportMessageCallback?.Invoke(
                        Messages.GridExportMessages.FormatScriptMessage(
                            script, tableName, replicationNumber )
                        );

                    // Property bag values are read with no scenario, so each script receives the
                    // owner-level values.
                    string scriptMessage = script.RunExport( execContext, script.GetPropertyBagValues( null ), exportTableFolder, exportedDataSources, tableName, replicationNumber );
                    // A non-empty result marks a failure, but the loop still continues with the
                    // next script.
                    if( !string.IsNullOrEmpty( scriptMessage ) )
                    {
                        outputWindowExportMessageCallback?.Invoke(
                            Messages.GridExportMessages.FormatScriptMessageWithDetail(
                                script, tableName, replicationNumber, scriptMessage ) );

                        anyErrors = true;
                    }
                    else
                    {
                        outputWindowExportMessageCallback?.Invoke(
                            Messages.GridExportMessages.FormatScriptNotice(
                                script, tableName, replicationNumber ) );
                    }
                }
            }
            finally
            {
                if( modelContext == null )
                    execContext.Dispose();
            }

            // Throws only when some script failed and the reason counts as an error. With reason
            // 3, for instance, one failing script out of three still lets all three run, and then
            // the exception is thrown.
            if( anyErrors & isErrorForReason )
                throw new ModelSession.ModelBusyException( ResourceStrings.ExportScriptErrorRunningExportScripts() );

            // The returned text is the same generic message whichever scripts failed; the
            // per-script detail has already gone to the callback.
            return anyErrors ? ResourceStrings.ExportScriptErrorRunningExportScripts() : null;
        }

        private static bool reasonMarkedAsError( TableExportReason reason )
        {
            // Reason values 1, 2 and 7 through 10 report failures as a returned message; every
            // other value throws.
            switch( (int)reason )
            {
                case 1:
                case 2:
                case 7:
                case 8:
                case 9:
                case 10:
                    return false;
            }
            return true;
        }

        protected override void InsertItem( int index, ExportScript item )
        {
            base.InsertItem( index, item );
            // The owner receives the same index, so its child order matches this list's order.
            this.GetOwner().AddChildObject( item, index );
        }

        protected override void RemoveItem( int index )
        {
            ExportScript item = base[index];
            // Raised before the removal, so listeners can still find the item at its index.
            OnListChanged( new RowChangedArgs( item, index ) );
            base.RemoveItem( index );
            this.GetOwner().RemoveChildObject( item );
        }

        protected override void SetItem( int index, ExportScript item )
        {
            ExportScript oldItem = base[index];
            // Setting the same reference is a no-op, and the owner is not told.
            if( oldItem != item )
            {
                base.SetItem( index, item );
                this.GetOwner().ReplaceChildObject( index, oldItem, item );
            }
        }

        public ExportScript AddNew()
        {
            // Added through InsertItem, so the owner registers the new script as a child too.
            ExportScript newExportAction = new ExportScript( this.GetOwner() );
            base.Add( newExportAction );
            return newExportAction;
        }

        #region IExportScripts Members

        public IExportScript this[string name]
        {
            get
            {
                // Null and empty names throw before the search; otherwise the first matching name
                // wins, or null is returned.
                if( name == null )
                {
                    throw new ArgumentNullException( "name" );
                }
                else if( name.Length == 0 )
                {
                    throw new ArgumentException( NameValidator.EmptyNameMessage, "name" );
                }

                foreach( ExportScript act in this.Items )
                {
                    if( StringExtensions.IsSameIgnoreCaseAlt( act.Name, name ) )
                    {
                        return act;
                    }
                }

                return null;
            }
        }

        IEnumerator<IExportScript> IEnumerable<IExportScript>.GetEnumerator()
        {
            return new CastingEnumerator<ExportScript, IExportScript>( this.Items );
        }

        IExportScript IDorvetecCollection<IExportScript>.this[int index]
        {
            get { return this[index]; }
        }

        #endregion

        public bool ReadXml( XmlReader reader, XmlReadContext context )
        {
            // Accepts a single ExportScript element or the wrapper; any other element returns
            // false for another reader to handle.
            if( reader.Name != "ExportScript" && reader.Name != ExportScriptsElementName )
                return false;

            return XmlFormatter.ReadSimpleElement(
                reader,
                reader.Name,
                null,
                r => ScriptObject.Create( reader, context, GetOwner() ) != null
                );
        }

        internal void WriteXml( XmlWriter writer, ItemsDocumentWriter context )
        {
            // Nothing is written for an empty collection; scripts owned elsewhere are skipped, so
            // the wrapper may still be empty.
            if( this.Count > 0 )
            {
                writer.WriteStartElement( ExportScriptsElementName );
                foreach( ExportScript action in this.Items )
                {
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
