/*
 * Immutable pair of integer coordinates that compares by value, equal only when both X and Y
 * match, and prints as "x,y".
 */
using System.Runtime.CompilerServices;

namespace Decorations;

internal struct ExitSpan
{
	private readonly int _x;

	private readonly int _y;

	/// <summary>
	/// Never assigned, so it holds the default struct value (0,0).
	/// </summary>
	public static readonly ExitSpan Origin;

	public ExitSpan(int x, int y)
	{
		_x = x;
		_y = y;
	}

	[SpecialName]
	public readonly int X()
	{
		return _x;
	}

	[SpecialName]
	public readonly int Y()
	{
		return _y;
	}

	public override string ToString()
	{
		return $"{X()},{Y()}";
	}

	public static bool operator ==(ExitSpan left, ExitSpan right)
	{
		if (left.X() == right.X())
		{
			return left.Y() == right.Y();
		}
		return false;
	}

	public static bool operator !=(ExitSpan left, ExitSpan right)
	{
		return !(left == right);
	}

	public override bool Equals(object obj)
	{
		// Null or any other type gives false.
		if (obj is ExitSpan)
		{
			if (((ExitSpan)obj).X() == X())
			{
				return ((ExitSpan)obj).Y() == Y();
			}
			return false;
		}
		return false;
	}

	public override int GetHashCode()
	{
		// Merges the two int hashes by bitwise OR, so (1,2) gives 1|2 = 3.
		return X().GetHashCode() | Y().GetHashCode();
	}
}
