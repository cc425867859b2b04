/*
 * Places one new object per collected point: the pending object is created or reused on first
 * need, dragged by AdjustLastPoint, and committed by CollectPoint, which moves it, records undo,
 * selects its view and raises the point-placed event. After a commit the pending object is cleared
 * so the next point starts a new one. CancelCollection, also used by FinishCollection, discards an
 * uncommitted object and raises point-placed with null. Two handler lists are kept, one raised
 * just before an object is created or reused and one after placement, each changed with a
 * lock-free compare-and-swap loop.
 */
using System;
using System.Threading;
using App.Geometry;
using Behaviors;
using Nodes;
using PropertyGrid;
using Schedules;
using Storage;
using Textures;
using DorvetecTypes;
using Dorvetec.DorvetecEnums;
namespace App.Tools
{
	internal class PointCollector4 : IPointCollector
	{
		private ObjectDefinition objectDefinition;
		private NetworkModelView modelView;
		/// <summary>
		/// The uncommitted object, null between points; a value passed to the second constructor
		/// makes the first point move that existing object instead of creating one.
		/// </summary>
		private IExportContext2 currentObject;
		private EventHandler creatingHandlers;
		private EventHandler<PointCollector4.PointPlacedArgs> pointPlacedHandlers;
		/// <summary>
		/// Carries the placed object, which is null when raised from CancelCollection.
		/// </summary>
		public class PointPlacedArgs : EventArgs
		{
			private readonly IExportContext2 placedObject;
			public PointPlacedArgs(IExportContext2 placedObject)
			{
				this.placedObject = placedObject;
			}
			public IExportContext2 PlacedObject()
			{
				return this.placedObject;
			}
		}
		public PointCollector4(NetworkModelView modelView, ObjectDefinition objectDefinition)
		{
			this.modelView = modelView;
			this.objectDefinition = objectDefinition;
		}
		public PointCollector4(NetworkModelView modelView, IExportContext2 currentObject)
		{
			this.modelView = modelView;
			this.currentObject = currentObject;
		}
		private IExportContext2 GetOrCreateObject()
		{
			if (this.currentObject == null)
			{
				VolumeElement ownInstance = null;
				if (this.modelView.Definition() is FixedObjectDefinition)
				{
					ownInstance = ((FixedObjectDefinition)this.modelView.Definition()).GetOwnInstance();
				}
				// The definition's own instance is reused only when it is of the collected
				// definition and has no view yet; it is then shown rather than created anew.
				if (this.objectDefinition != null && ownInstance != null && ownInstance.definition == this.objectDefinition && !this.modelView.HasViewFor( ownInstance ))
				{
					this.OnCreatingObject();
					this.modelView.SetViewPresence( ownInstance, true );
					this.currentObject = ownInstance;
				}
				else
				{
					this.OnCreatingObject();
					// New objects start at the origin and are moved to the clicked point
					// afterwards by CollectPoint or AdjustLastPoint.
					this.currentObject = this.modelView.Definition().AddFacilityElement( this.objectDefinition, ElementScope.Public, ExternalInfoProvider.CreateLocation( this.objectDefinition, LocationData.Origin ), null );
				}
			}
			return this.currentObject;
		}
		public PointResult FinishCollection( ChangeTracker context, Vector3 location )
		{
			// Any uncommitted object is discarded, so finishing never adds one more object.
			this.CancelCollection();
            return PointResult.SkipResult;
		}
		public PointCollectionResult CollectPoint( Vector3 location, IDisplayContainer container, CollectionState state )
		{
            IExportContext2 transfer = this.GetOrCreateObject();
            // When no object could be obtained nothing is placed, yet the point still reports
            // success.
            if( transfer == null )
            {
                return PointCollectionResult.Success;
            }
            transfer.MoveTo( ExternalInfoProvider.CreateLocation( this.objectDefinition, PointFormatter.ToLocation( location ) ), ToggleKind.Off );
            DataSourceInfo view = this.modelView.GetViewFor( transfer );
            this.modelView.RecordForUndo();
            ((ChangeTracker)this.modelView).Select( new IDisplayContainer[] { view } );
            // currentObject is still set here, so GetOrCreateObject returns the object just placed
            // instead of creating another; it is cleared only on the next line.
            this.OnPointPlaced( this.GetOrCreateObject() );
            this.currentObject = null;
            return PointCollectionResult.FromPoint( view );
		}
		public void CancelCollection()
		{
			if (this.currentObject != null)
			{
				// The definition's own instance is only hidden and stays in the model, while any
				// other pending object is removed and the removal result, if any, is finished
				// with.
				if (this.modelView.Definition() is FixedObjectDefinition && ((FixedObjectDefinition)this.modelView.Definition()).GetOwnInstance() == this.GetOrCreateObject())
				{
					this.modelView.SetViewPresence( this.GetOrCreateObject(), false );
				}
				else
				{
					this.modelView.Definition().RemoveObjectInstance( this.currentObject )?.DoneWithObjects();
				}
			}
			this.currentObject = null;
			// Listeners receive a null object on every cancel, including when nothing was pending.
			this.OnPointPlaced( null );
		}
		public void AdjustLastPoint( Vector3 location, CollectionState state )
		{
			// Moving the pointer creates the pending object if needed, so it follows the cursor
			// before the point is committed.
			this.GetOrCreateObject()?.MoveTo( ExternalInfoProvider.CreateLocation( this.objectDefinition, PointFormatter.ToLocation( location ) ), ToggleKind.Off );
		}
		/// <summary>
		/// This overload subscribes to the creating notification raised by OnCreatingObject, not to
		/// placement.
		/// </summary>
		public void AddPointPlaced( EventHandler handler )
		{
			EventHandler eventHandler = this.creatingHandlers;
			EventHandler eventHandler2;
			// Combines with the current snapshot and publishes only if the field still holds that
			// snapshot, retrying when another thread changed it in between.
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine( eventHandler2, handler );
				eventHandler = Interlocked.CompareExchange<EventHandler>( ref this.creatingHandlers, value, eventHandler2 );
			}
			while (eventHandler != eventHandler2);
		}
		/// <summary>
		/// Removes a creating-notification handler with the same retry loop.
		/// </summary>
		public void RemovePointPlaced( EventHandler handler )
		{
			EventHandler eventHandler = this.creatingHandlers;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove( eventHandler2, handler );
				eventHandler = Interlocked.CompareExchange<EventHandler>( ref this.creatingHandlers, value, eventHandler2 );
			}
			while (eventHandler != eventHandler2);
		}
		private void OnCreatingObject()
		{
			if (this.creatingHandlers != null)
			{
				this.creatingHandlers( this, EventArgs.Empty );
			}
		}
		/// <summary>
		/// Subscribes to placement notifications that carry the placed object, or null after a
		/// cancel.
		/// </summary>
		public void AddPointPlaced( EventHandler<PointCollector4.PointPlacedArgs> value )
		{
			EventHandler<PointCollector4.PointPlacedArgs> eventHandler = this.pointPlacedHandlers;
			EventHandler<PointCollector4.PointPlacedArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<PointCollector4.PointPlacedArgs> value2 = (EventHandler<PointCollector4.PointPlacedArgs>)Delegate.Combine( eventHandler2, value );
				eventHandler = Interlocked.CompareExchange<EventHandler<PointCollector4.PointPlacedArgs>>( ref this.pointPlacedHandlers, value2, eventHandler2 );
			}
			while (eventHandler != eventHandler2);
		}
		public void RemovePointPlaced( EventHandler<PointCollector4.PointPlacedArgs> value )
		{
			EventHandler<PointCollector4.PointPlacedArgs> eventHandler = this.pointPlacedHandlers;
			EventHandler<PointCollector4.PointPlacedArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<PointCollector4.PointPlacedArgs> value2 = (EventHandler<PointCollector4.PointPlacedArgs>)Delegate.Remove( eventHandler2, value );
				eventHandler = Interlocked.CompareExchange<EventHandler<PointCollector4.PointPlacedArgs>>( ref this.pointPlacedHandlers, value2, eventHandler2 );
			}
			while (eventHandler != eventHandler2);
		}
		private void OnPointPlaced(IExportContext2 placedObject)
		{
			if (this.pointPlacedHandlers != null)
			{
				this.pointPlacedHandlers( this, new PointCollector4.PointPlacedArgs( placedObject ) );
			}
		}
	}
}
