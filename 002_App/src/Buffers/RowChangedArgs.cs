/*
 * Change notification of type 100, outside the named ListChangedType members, carrying the changed
 * row and its index.
 */
using System.ComponentModel;

namespace Buffers;

internal class RowChangedArgs : ListChangedEventArgs
{
	public RowChangedArgs(object row, int index)
		: base((ListChangedType)100, index)
	{
		Row = row;
	}

	public object Row { get; }
}
