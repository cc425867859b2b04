/*
 * Defines a list-style property whose choices are the names of object definitions in the project,
 * together with the provider that builds that list. The definition starts with an empty default,
 * can't reference input parameters and creates ObjectTypePropertyInstance rows. Each read of
 * ValueProvider returns a new NamedObjectValueProvider holding the definition's NullString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalteZa.Extensions;
using GalteZa;

namespace ModelElements
{
    [global::Dorvetec.Containers.PropertyDefinitionName( "ObjectTypeProperty" )]
    internal class ObjectTypePropertyDefinition : Properties2.PropertyDefinition, IObjectTypeReferencePropertyDefinition
    {
        public ObjectTypePropertyDefinition( string name ) : base( name )
        {
            DefaultString = string.Empty;
            DataFormat = Dorvetec.DataFormat.List;
            this.SetCanReferenceInputParameter( false );
        }

        public override Properties2.PropertyInstance CreateInstance( Bindings.TableRow defn )
        {
            return new ObjectTypePropertyInstance( this, defn );
        }

        public override string GetGridObjectClassName()
        {
            return global::Localization.ResourceStrings.ObjectTypePropertyClassName();
        }

        public override string GetGridObjectDescription()
        {
            return global::Localization.ResourceStrings.ObjectTypePropertyClassDescription();
        }

        internal override AllocationModel.IValueLookup ValueProvider => new Properties2.NamedObjectValueProvider( NullString );
    }
}
namespace Properties2
{
    internal class NamedObjectValueProvider : AllocationModel.IValueLookup
    {
        string nullString;
        public NamedObjectValueProvider( string nullString )
        {
            this.nullString = nullString;
        }

        /// <summary>
        /// Returns null when no definition is given. Otherwise it takes each object definition name
        /// from the project's library (none if the library is null), skips the coordinator's own
        /// definition, drops duplicates, sorts the names and adds the null string when one is set.
        /// </summary>
        public string[] GetValuesUnder( Storage.ObjectDefinition future )
        {
            if ( future == null )
            {
                return null;
            }
            List<string> items = new List<string>();
            IEnumerable<Storage.ObjectDefinition> objectList = ( future.Coordinator.Project.GetObjectLibrary() )?.ListOfAll<Storage.ObjectDefinition>( false, false );
            foreach ( Storage.ObjectDefinition f in objectList ?? Enumerable.Empty<Storage.ObjectDefinition>() )
            {
                AddName( items, f );
            }
            // Sorting happens before the null string is added, so that entry stays last instead of
            // being ordered among the names.
            items.Sort();
            if ( nullString != null )
            {
                items.Add( nullString );
            }
            return items.ToArray();

            void AddName( List<string> list, Storage.ObjectDefinition element )
            {
                if ( ReferenceEquals( element, future.Coordinator.GetObjectDefinition() ) )
                {
                    // Don't offer Model->Model, which is logically incorrect.
                    return;
                }
                string trimmedInstanceName = element.Name;
                // Each name is kept once even when several definitions share it.
                if ( !items.Contains( trimmedInstanceName ) )
                {
                    items.Add( trimmedInstanceName );
                }
            }
        }
    }
}
