/*
 * Binding list of model elements that raises ListChanged with the removed element and its index
 * before the element is taken out of the list.
 */
using Buffers;
using LogExpressions;
using System.ComponentModel;

namespace App.Collections
{
	internal class ModelElementList : BindingList<ModelElement>
	{
		protected override void RemoveItem(int y)
		{
			OnListChanged((ListChangedEventArgs)new RowChangedArgs((object)base[y], y));
			base.RemoveItem(y);
		}
	}
}
