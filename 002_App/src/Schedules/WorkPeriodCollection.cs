/*
 * Holds the ordered work periods of one day pattern as a BindingList, so grids can add, edit and
 * remove rows. Every insert links the period back to this collection and reports it to the owning
 * ObjectDefinition, and every removal or clear reports the removed items. Any list change marks
 * the definition modified. RecalculateOverlaps sets each period's overlap flag by checking it
 * against every other period. The collection reads and writes a "Periods" XML element and exposes
 * itself through the IWorkPeriod interfaces used elsewhere.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using Calendars;
using PropertyGrid2;
using GalteZa;
using Storage;
using Support;
using Xml;

namespace Schedules
{
    /// <summary>
    ///     Work Periods.
    /// </summary>
    internal class WorkPeriodCollection : BindingList < WorkPeriod> , IWorkPeriods, IDorvetecCollection < IWorkPeriod> , IEnumerable < IWorkPeriod> , IMutableDorvetecCollection < IWorkPeriod>
    {
        #region Private Fields

        private readonly ObjectDefinition definition;
        private readonly IGridObject gridObject;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Editing, adding and removing are all enabled, so bound grids offer every operation.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal WorkPeriodCollection( ObjectDefinition owner, IGridObject parent )
        {
            definition = owner;
            gridObject = parent;
            AllowEdit = true;
            AllowNew = true;
            AllowRemove = true;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called by AddNew. The new period starts where the latest existing period ends and lasts
        /// one HoursToTimeSpan(1); an empty list starts it at zero. Example: with 08:00–12:00 and
        /// 13:00–17:00 present, the new period is 17:00–18:00.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        protected override object AddNewCore()
        {
            var latestEnd = GetLatestEnd();
            var period = new WorkPeriod( definition, gridObject, latestEnd, latestEnd + TimeConversion.HoursToTimeSpan( 1 ) );
            Add( period );
            return period;
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        protected override void InsertItem( int index, WorkPeriod item )
        {
            // Every insertion path, including Add and reading from XML, passes through here, so
            // each period gets its back-reference before the definition is told about it.
            base.InsertItem( index, item );
            item.SetCollection( this );
            definition.OnWorkPeriodAdded( item );
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        protected override void RemoveItem( int index )
        {
            // The item is taken before removal, because the index no longer refers to it
            // afterwards.
            var item = Items[ index];
            base.RemoveItem( index );
            definition.OnWorkPeriodRemoved( item );
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        protected override void ClearItems()
        {
            // Copied to an array because the base call empties Items; the definition is then told
            // about each removed item.
            var removed = Items.ToArray();
            base.ClearItems();
            foreach ( var item in removed )
            {
                definition.OnWorkPeriodRemoved( item );
            }
        }

        /// <summary>
        /// BindingList also raises item-changed events from the periods' PropertyChanged, so edits
        /// to any period mark the definition modified here as well.
        /// </summary>
        protected override void OnListChanged( ListChangedEventArgs e )
        {
            base.OnListChanged( e );
            definition.ApplyChanges( ObjectDefinition.ChangeFlags.Modified );
        }

        #endregion

        #region Private Methods

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        private TimeSpan GetLatestEnd()
        {
            var latestEnd = TimeSpan.Zero;
            foreach ( var item in this )
            {
                if ( item.EndOffset > latestEnd )
                {
                    latestEnd = item.EndOffset;
                }
            }

            return latestEnd;
        }

        /// <summary>
        /// Pairwise check costing n² Overlaps calls; a period is flagged if it overlaps any other
        /// one, and SetOverlap raises events only for flags that change.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal void RecalculateOverlaps()
        {
            for ( var i = 0; i < Count; i++ )
            {
                var period = Items[ i];
                var hasOverlap = false;
                for ( var j = 0; j < Count; j++ )
                {
                    if ( i != j )
                    {
                        hasOverlap |= period.Overlaps( Items[ j]);
                    }
                }

                period.SetOverlap( hasOverlap );
            }
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal void WriteXml( XmlWriter writer )
        {
            // An empty collection writes no element at all.
            if ( Count == 0 )
            {
                return;
            }

            writer.WriteStartElement( "Periods" );
            foreach ( var item in this )
            {
                item.WriteXml( writer );
            }

            writer.WriteEndElement();
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal bool ReadXml( XmlReader reader, XmlReadContext context, ObjectDefinition owner, IGridObject parent )
        {
            // Each child element is passed to ReadPeriod; recognized periods are appended after
            // any existing items, and the callback returns false for unrecognized elements.
            return XmlFormatter.ReadSimpleElement( reader, "Periods", null, delegate( XmlReader itemReader )
            {
                var period = WorkPeriod.ReadPeriod( reader, context, owner, parent );
                if ( period != null )
                {
                    Add( period );
                    return true;
                }

                return false;
            }
                );
        }

        #endregion

        #region Explicit IDorvetecCollection<IWorkPeriod> Interface Implementations

        IWorkPeriod IDorvetecCollection < IWorkPeriod> .this[ int index ]
        {
            get
            {
                return Items[ index];
            }
        }

        #endregion Explicit IDorvetecCollection<IWorkPeriod> Interface Implementations

        #region IEnumerable<IWorkPeriod> methods

        IEnumerator < IWorkPeriod> IEnumerable < IWorkPeriod> .GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        #endregion IEnumerable<IWorkPeriod> methods

        #region IMutableDorvetecCollection<IWorkPeriod> methods

        /// <summary>
        ///     Creates a new mutable element and appends it to the end of the collection.
        /// </summary>
        /// <returns>The newly created mutable element.</returns>
        public IWorkPeriod Create()
        {
            // Goes through AddNewCore, so the created period follows the latest end.
            return AddNew();
        }

        /// <summary>
        ///     Removes an element from the collection.
        /// </summary>
        public bool Remove( IWorkPeriod item )
        {
            // A null item is refused, and so is an IWorkPeriod implemented by another type, which
            // this list cannot hold.
            if ( item == null )
            {
                throw new ArgumentNullException();
            }

            var period = item as WorkPeriod;
            if ( period == null )
            {
                throw new InvalidOperationException();
            }

            return base.Remove( period );
        }

        /// <summary>
        ///     Removes the element at the specified index index on this collection.
        /// </summary>
        /// <param name="index">Specifies the zero-based index of the item to be removed.</param>
        void IMutableDorvetecCollection<IWorkPeriod >.RemoveAt( int index )
        {
            RemoveAt( index );
        }

        /// <summary>
        ///     Removes a range of elements from the collection.
        /// </summary>
        void IMutableDorvetecCollection<IWorkPeriod >.RemoveRange( int index, int count )
        {
            // The whole range is checked before anything is removed, so an invalid request leaves
            // the list unchanged.
            if ( index < 0 )
            {
                throw new ArgumentOutOfRangeException( "index" );
            }

            if ( count < 0 )
            {
                throw new ArgumentOutOfRangeException( "count" );
            }

            if ( index + count > Count )
            {
                throw new ArgumentException( "index and count do not denote a valid range within the collection" );
            }

            // The same index is removed repeatedly because later items shift down; index 2 with
            // count 3 removes the items originally at 2, 3 and 4, and each removal is reported to
            // the definition.
            for ( var i = 0; i < count; i++ )
            {
                RemoveAt( index );
            }
        }

        #endregion IMutableDorvetecCollection methods
    }
}
