using System;
using System.Collections.Generic;
using Dorvetec;
using Tables;
using ModelElements;
using LogExpressions;
using Properties2;
using Storage;
using Expressions2;
using AllocationModel;
using Calendars;
using Bindings;
using Textures;
using App.Collections;
using ComponentExtensions;

namespace PropertyGrid
{
	/// <summary>
	/// Instances of this class are used to get and set values that are backed by a state array of list references.
	/// </summary>
	internal class ListValueState : ArrayStateBase<ListReference2, ListReferenceComparer>
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ListValueState( ExpressionContext expression, ElementRunSpace state )
			: base( expression, state )
		{
		}

		/// <summary>
		/// This returns the value the variable should be when the array is initialized at the start of a run.
		/// </summary>
		protected override ExpressionValue GetTableValueForArrayInitialization( PropertyInstance initializationExpression, ObjectRunSpace context )
		{
			// A non-list result, including null, is replaced by the empty list reference below, so
			// every entry starts with a list reference.
			ExpressionValue initValue = (ExpressionValue)initializationExpression.Evaluate( null, context );
			if( initValue.ResultType == ExpressionResultType.ListReference )
			{
				return initValue;
			}

			// If we did not get a list reference back, create one with the default value.
			// This is necessary because expressions can somtimes fall through and return null rather than an empty array.
			return new ExpressionValue( ListReference2.Empty );
		}

		/// <summary>
		/// This returns the value the variable should be when the repeat group array is initialized at the start of a run.
		/// </summary>
		protected override ExpressionValue GetRepeatGroupValueForArrayInitialization( ElementHandle<PropertyInstance> prop, int index, ObjectRunSpace context )
		{
			ExpressionValue initValue = (ExpressionValue)prop.Resolve( (ExecutionContext)null, context, index );
			if( initValue.ResultType == ExpressionResultType.ListReference )
			{
				return initValue;
			}

			// If we did not get a list reference back, create one with the default value.
			// This is necessary because expressions can somtimes fall through and return null rather than an empty array.
			return new ExpressionValue( ListReference2.Empty );
		}

		/// <summary>
		/// Initialize the variable value to the empty list reference for all members of the array.
		/// </summary>
		internal override void InitializeStateImpl( StateInstance.InitializationMode runSpaceState )
		{
			// With no array yet allocated there is nothing to reset, and only the base
			// initialization runs.
			if( Store != null )
			{
				for( int i = 0; i < Store.Capacity; ++i )
				{
					// Going through SetValue rather than assigning directly detaches the change
					// handler from each previously referenced element.
					SetValue( i, ListReference2.Empty );
				}
			}
			base.InitializeStateImpl( runSpaceState );
		}

		/// <summary>
		/// This sets a single array element to the indicated value.
		/// </summary>
		protected override void SetValue( int arrayIndex, ListReference2 value )
		{
			if( Store == null )
			{
				return;
			}

			// save the old value and assign the new value
			bool isValueChanged = (object)Store[arrayIndex].GetValue() != (object)value.GetValue();
			if( isValueChanged )
			{
				// We are assigning a new value to the array element
				// unsubscribe from the old element's change event.
				PopulationAgent oldRef = ElementReferenceHelper.GetReference( Store[arrayIndex].GetValue() );
				if( oldRef != null )
				{
					ElementChangeHandler prevAccessor = null;
					if( _arrayElementReferenceDeleted.TryGetValue( arrayIndex, out prevAccessor ) )
					{
						// A new delegate over the same handler method and target is built here;
						// removal only detaches the earlier subscription because delegates with
						// the same method and target compare equal.
						oldRef.RemoveSizeChangedHandler( new EventHandler( prevAccessor.OnElementChanged ) );
						// The slot is set to null rather than removed, so the dictionary keeps one
						// key per index that ever held a reference.
						_arrayElementReferenceDeleted[arrayIndex] = null;
					}
				}
			}

			// The new value is stored before subscribing, so the handler is attached to the
			// reference read back from the array.
			Store[arrayIndex] = value;

			if( isValueChanged )
			{
				// We are assigning a new value to the array element subscribe to the new element's change event
				PopulationAgent newRef = ElementReferenceHelper.GetReference( Store[arrayIndex].GetValue() );
				if( newRef != null )
				{
					// Each handler remembers its index, so when the referenced element raises its
					// event, only that one array entry is cleared.
					ElementChangeHandler accessor = new ElementChangeHandler( arrayIndex, this );
					newRef.AddSizeChangedHandler( new EventHandler( accessor.OnElementChanged ) );
					_arrayElementReferenceDeleted[arrayIndex] = accessor;
				}
			}
		}
		private readonly Dictionary<int, ElementChangeHandler> _arrayElementReferenceDeleted = new Dictionary<int, ElementChangeHandler>();

		/// <summary>
		/// This class provides a delegate for subscribing to the change event of a referenced element such that
		/// when the event is raised, the array element this handler was created for is reset to the empty list reference.
		/// </summary>
		private class ElementChangeHandler
		{
			public ElementChangeHandler( int index, ListValueState arrayAccessor )
			{
				_index = index;
				_accessor = arrayAccessor;
			}
			public void OnElementChanged( object sender, EventArgs e )
			{
				// The element referenced at the specified array index changed,
				// so we want to set the array value to empty
				_accessor.SetValue( _index, ListReference2.Empty );
			}

			private readonly int _index;
			private readonly ListValueState _accessor;
		}
		
		/// <summary>
		/// This copies the values from the other accessor to this accessor, thereby replicating the state values.
		/// </summary>
		protected override void CopyFromCore( StateInstance stateBase )
		{
			// The cast assumes the source is the same state type; any other type yields null and
			// the next line throws.
			ListValueState other = stateBase as ListValueState;
			// Copy the array
			if( other.Store != null )
			{
				// When sizes match, entries are overwritten in place so subscriptions move per
				// index instead of rebuilding the array.
				if( Store != null && Store.Capacity == other.Store.Capacity )
				{
					// Another representation of the "same" array is already initialized and has the correct size
					// Copy the data values into our arrays.
					for( int i = 0; i < Store.Capacity; ++i )
					{
						SetValue( i, other.Store[i] );
					}
				}
				else
				{
					// create a new array and assign element values.
					if( null != Store )
					{
						// Old entries are emptied first so every handler on the outgoing array is
						// detached before that array is replaced.
						for( int i = 0; i < Store.Capacity; ++i )
						{
							SetValue( i, ListReference2.Empty );
						}
					}
					// The new array starts with default entries, so the loop below subscribes to
					// each copied reference through SetValue.
					Store = new FixedArray<ListReference2>( other.Store.Capacity, 8192L );
					for( int i = 0; i < Store.Capacity; ++i )
					{
						SetValue( i, other.Store[i] );
					}
				}
			}
		}

		/// <summary>
		/// Set array value at specific index
		/// </summary>
		public override void SetValueAt( StateInstance.NotificationScope ri, int index, ExpressionValue value )
		{
			// an index of -1 means the index is taken from the scope
			if( index == -1 )
			{
				// The entry is set here so the change subscription follows the new value; the base
				// call still runs for the same value and notifications.
				SetValue( ri.Value, value.GetList() );
			}
			base.SetValueAt( ri, index, value );
		}

		/// <summary>
		/// Set array value at specific index
		/// </summary>
		public override void SetValueWithoutRunSpaceNotificationsAt( StateInstance.NotificationScope ri, int index, ExpressionValue value )
		{
			// an index of -1 means the index is taken from the scope
			if( index == -1 )
			{
				// As with SetValueAt, but the base call assigns without run space notifications.
				SetValue( ri.Value, value.GetList() );
			}
			base.SetValueWithoutRunSpaceNotificationsAt( ri, index, value );
		}

		public override ExpressionResultType ExpressionType => ExpressionResultType.ListReference;
	}
}
