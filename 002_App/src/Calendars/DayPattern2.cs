using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using App.Experiments;
using ComponentExtensions;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Schedules;
using GalteZa;
using Storage;
using Xml;

namespace Calendars
{
    /// <summary>
    ///     Day Pattern: the work periods of one day, which work schedules name for each day of
    ///     their cycle and work day exceptions name for a date.
    /// </summary>
    internal class DayPattern2 : IDayPattern, INotifyPropertyChanged, IGridObject, IOwnedByBag, ISearchableItem
    {
        /// <summary>
        /// Used for writing and for the element check in ReadPattern.
        /// </summary>
        private const string ElementName = "DayPattern";

        private readonly ObjectDefinition definition;
        private readonly WorkPeriodCollection workPeriods;
        private string name;
        private string description;

        internal DayPattern2( ObjectDefinition owner )
        {
            definition = owner;
            workPeriods = new WorkPeriodCollection( owner, this );
            // Without an owner every pattern starts with the same fixed name.
            name = owner != null ? owner.GetUniqueName( "DayPattern" ) : "DayPattern";
            description = string.Empty;
        }

        public ObjectDefinition ParentDefinition => definition;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // The same name causes no reference update and no change event.
                if ( name == value )
                {
                    return;
                }

                // The definition is told first, with the new name, so references follow the rename.
                if ( definition != null && !string.IsNullOrEmpty( name ) )
                {
                    // Skipped while the current name is null or empty.
                    definition.AddReferenceItem( this, value );
                }

                name = value;
                OnPropertyChanged( "Name" );
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                // Null is stored as empty, so the description attribute is left out when writing.
                description = value ?? string.Empty;
                OnPropertyChanged( "Description" );
            }
        }

        public WorkPeriodCollection WorkPeriods => workPeriods;

        /// <summary>
        ///     Valid when no work period reports an error for its times, duration or expressions.
        /// </summary>
        [Browsable( false ) ]
        public bool IsValid
        {
            get
            {
                // Overlaps are recomputed before the periods report their errors, so this getter
                // changes period state.
                workPeriods.RecalculateOverlaps();
                foreach ( IDataErrorInfo period in workPeriods )
                {
                    // These keys must match the column names answered by the work period error
                    // indexer.
                    if ( !string.IsNullOrEmpty( period[ "StartTime" ] ) || !string.IsNullOrEmpty( period[ "EndTime" ] ) ||
                         !string.IsNullOrEmpty( period[ "Duration" ] ) || !string.IsNullOrEmpty( period[ "Value" ] ) ||
                         !string.IsNullOrEmpty( period[ "CostMultiplier" ] ) )
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        ///     Whether this pattern has the same work periods as the given ones, in any order.
        /// </summary>
        internal bool HasSamePeriods( System.Collections.Generic.ICollection<WorkPeriod> periods )
        {
            // Duplicates are not counted: own periods {A, B} match given {A, A}. Null periods
            // throw.
            return workPeriods.Count == periods.Count && periods.All( period => workPeriods.Any<WorkPeriod>( own => own.Equals( period ) ) );
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged( string propertyName )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }

        #endregion

        #region IGridObject

        public string GetGridObjectClassName()
        {
            return ResourceStrings.DayPatternClassName();
        }

        public string GetGridObjectDescription()
        {
            return ResourceStrings.DayPatternClassDescription();
        }

        public string GetGridObjectInstanceName()
        {
            return Name;
        }

        public TreeItemList GetGridPropertyItemList( TreeItemList items, Bindings.ObjectDefinition context )
        {
            // Renames go through CanRenameTo before Name is set.
            items.Add( new TreeItem( "Name", string.Empty, Name, null, Dorvetec.PropertyGridFeel.none, "Name", null,
                new DelegatedProperty<string>( () => Name, value => Name = value, CanRenameTo ) ) );
            items.Add( new TreeItem( "Description", string.Empty, Description, string.Empty, Dorvetec.PropertyGridFeel.multilineedit, "Description", null,
                new DelegatedProperty<string>( () => Description, value => Description = value ) ) );
            return items;
        }

        private bool CanRenameTo( string newName, ref string errorMessage )
        {
            // Name syntax is checked first, with or without a definition.
            if ( !NameValidator.IsValidName( newName, ref errorMessage ) )
            {
                return false;
            }

            // A change of letter case only is always allowed.
            if ( !StringExtensions.IsSameIgnoreCaseAlt( newName, Name ) && definition != null )
            {
                // Without a definition, only the syntax check applies.
                return definition.IsValidIdentifier( newName, ref errorMessage );
            }

            return true;
        }

        public bool IsOwnedBy( Bindings.ObjectDefinition owner )
        {
            // Compared by reference, not by name.
            return ReferenceEquals( owner, definition );
        }

        #endregion

        #region ISearchableItem

        public string ProjectItemName()
        {
            // Null when there is no definition or no coordinator.
            return definition?.Coordinator?.Name;
        }

        public string ItemName()
        {
            return Name;
        }

        public string ItemTypeName()
        {
            return ResourceStrings.DayPatternClassName();
        }

        public string GetNameForKey( object key )
        {
            // Keys are compared by reference with the shared key objects.
            if ( key == SearchResultSet.NameKey )
            {
                return "Name";
            }

            if ( key == SearchResultSet.DescriptionKey )
            {
                return "Description";
            }

            // Any other key gives null.
            return null;
        }

        public string GetDisplayNameForKey( object key )
        {
            return GetNameForKey( key );
        }

        public string SearchableValueFor( object key )
        {
            if ( key == SearchResultSet.NameKey )
            {
                return Name;
            }

            if ( key == SearchResultSet.DescriptionKey )
            {
                return Description;
            }

            return null;
        }

        public void SubmitToSearch( ISearchItemReceiver search, ModelSession context )
        {
            // The name is always offered to the search.
            search.SetSearchItem( this, SearchResultSet.NameKey, context );
            // The description is offered only for patterns of the searched definition.
            if ( IsOwnedBy( context.GetObjectDefinition() ) )
            {
                search.SetSearchItem( this, SearchResultSet.DescriptionKey, context );
            }
        }

        #endregion

        #region Xml

        internal void WriteXml( XmlWriter writer )
        {
            writer.WriteStartElement( ElementName );
            XmlFormatter.WriteAttribute( writer, "Name", Name );
            // An empty description writes no attribute. It reads back as empty through the
            // constructor default.
            XmlFormatter.WriteAttributeIfNotEmpty( writer, "Description", Description );
            workPeriods.WriteXml( writer );
            writer.WriteEndElement();
        }

        /// <summary>
        ///     Returns null, reading nothing, unless the reader is on a day pattern element.
        /// </summary>
        internal static DayPattern2 ReadPattern( XmlReader reader, XmlReadContext context, ObjectDefinition owner )
        {
            // Only the current element name is checked. The reader is not moved when it returns
            // null.
            if ( reader.Name != ElementName )
            {
                return null;
            }

            // The name given by the constructor stays if the element has no Name attribute.
            var pattern = new DayPattern2( owner );
            XmlFormatter.ReadSimpleElement( reader, ElementName, delegate( XmlReader attributeReader )
            {
                // Fields are set directly, so loading raises no rename.
                XmlFormatter.ReadBoolAttribute( attributeReader, "Name", (string value) => pattern.name = value );
                XmlFormatter.ReadBoolAttribute( attributeReader, "Description", (string value) => pattern.description = value );
            }, bodyReader => pattern.workPeriods.ReadXml( bodyReader, context, owner, pattern ) );
            return pattern;
        }

        #endregion
    }
}
