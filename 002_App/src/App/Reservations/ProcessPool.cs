/*
 * Keeps a reusable stack of SearchExecution objects so that searches do not allocate a new object
 * each time. The free objects form a singly linked list through each object's own Parent field,
 * with firstFree as its head. Acquire pops the head, or constructs a new object when the list is
 * empty, and then fills it through Initialize. Release resets an object and pushes it back on the
 * list. Nothing is ever removed from the list, so the pool keeps every object that has been
 * released.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;

using GalteZa;
using GalteZa.Extensions;

namespace App.Reservations
{
	class ProcessPool
	{
		/// <summary>
		/// Head of the free list, or null when no released object is waiting. Each free object's
		/// Parent points at the next free one.
		/// </summary>
		private SearchExecution firstFree;
		
		public ProcessPool()
		{
		}
		
		public SearchExecution Acquire(Definitions.TokenRunSpace2 token, Storage.EnumGridProperty enumProperty, Storage.EnumGridProperty enumProperty2, Storage.NumericExpression numericExpression, Storage.NumericExpression numericExpression2, ModelElements.ConnectionArgument connection, Storage.NumericExpression numericExpression3, Storage.NumericExpression numericExpression4, Storage.NumericExpression numericExpression5, ModelElements.ConnectionArgument connection2, ModelElements.ConnectionArgument connection3, Storage.BoolExpression boolExpression, Storage.EntityProperty entityProperty, ModelElements.CollectionArgument collectionArgument, PropertyGrid.CollectionReference collectionReference, Storage.EnumGridProperty enumProperty3, LogExpressions.ElementPropertyInstance elementProperty, ModelElements.ConnectionArgument connection4, Tables.ChoiceArgument choiceArgument, Storage.EnumGridProperty enumProperty4, Storage.EnumGridProperty enumProperty5, AllocationModel.NodeListPropertyInstance nodeList, ModelHelpers.TransporterListInstance transporterList, Definitions.ItemSelectionValue itemSelection, LogExpressions.ElementPropertyInstance elementProperty2, Storage.EnumGridProperty enumProperty6, LogExpressions.ElementPropertyInstance elementProperty3)
		{
			SearchExecution execution;
			// When the list is empty, the pool grows by one newly constructed object.
			if(firstFree == null)
			{
				execution = new SearchExecution();
			}
			else
			{
				// Pops the head. Parent is cleared so that the caller never sees the free-list
				// link.
				execution = firstFree;
				firstFree = execution.Parent;
				execution.Parent = null;
			}
			// Both new and recycled objects pass through Initialize, so a caller gets the same
			// state from either branch.
			execution.Initialize(token, enumProperty, enumProperty2, numericExpression, numericExpression2, connection, numericExpression3, numericExpression4, numericExpression5, connection2, connection3, boolExpression, entityProperty, collectionArgument, collectionReference, enumProperty3, elementProperty, connection4, choiceArgument, enumProperty4, enumProperty5, nodeList, transporterList, itemSelection, elementProperty2, enumProperty6, elementProperty3);
			return execution;
		}
		
		public void Release(SearchExecution execution)
		{
			// Reset runs before Parent is overwritten, so the object is cleared before it is
			// linked into the list. The caller must stop using the execution after this call,
			// because the next Acquire may hand it out again.
			execution.Reset();
			execution.Parent = firstFree;
			firstFree = execution;
		}
	}
}
