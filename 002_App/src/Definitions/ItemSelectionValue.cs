/*
 * Resolves a collection argument into a transfer node, with or without an item index, through the
 * base class's value resolution.
 */
using GalteZa;
using GalteZa.Extensions;
using System;


namespace Definitions {
    internal class ItemSelectionValue : ModelElements.CollectionArgument {

        // Instance Constructor
        public ItemSelectionValue( NodePropertyDefinition definition, Bindings.TableRow row ) : base( definition, row ) {
        }

        // Instance Methods
        public Nodes.TransferNode Render( Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace ) {
            // Delegates to the indexed overload, passing -1 as the index.
            return this.Render( context, runSpace, -1 );
        }

        public Nodes.TransferNode Render( Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, Int32 index ) {
            // No element run space is supplied, and the `as` cast returns null, not an exception,
            // when the resolved value is not a transfer node.
            return this.ResolveValue( context, runSpace, index, default( LogExpressions.ElementRunSpace ) ) as Nodes.TransferNode;
        }

    }
}
