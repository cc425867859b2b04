/*
 * Reorders a source list in place, through the insert, move and removeAt callbacks, until it
 * follows the target order under compare. The first pass pairs each target index with an unclaimed
 * equal source item. The second pass walks the target positions, inserting or moving items and
 * keeping targetToSource in step with the current source positions. Leftover tail items are then
 * removed.
 */
using System;

namespace Scheduling
{
	internal static class SequenceAligner
	{
		public static void Align<T, TL>(TL source, TL target, Func<TL, Int32> getCount, Func<TL, Int32, T> getItem, Action<Int32, T> insert, Action<Int32, Int32> move, Comparison<T> compare, Action<Int32> removeAt, Action<T, Int32> onItem, Action<TL> onComplete)
		{
			var sourceCount = getCount(source);
			var targetCount = getCount(target);
			var targetToSource = new Int32[targetCount];
			var sourceToTarget = new Int32[sourceCount];
			for (var i = 0; i < sourceToTarget.Length; i++) sourceToTarget[i] = -1;

			for (var targetIndex = 0; targetIndex < targetToSource.Length; targetIndex++)
			{
				targetToSource[targetIndex] = -1;
				// An equal item at the same index is claimed first, so items already in place are
				// not moved. sourceToTarget stops one source item being claimed twice.
				if (sourceCount > targetIndex && compare(getItem(source, targetIndex), getItem(target, targetIndex)) == 0 && sourceToTarget[targetIndex] == -1)
				{
					targetToSource[targetIndex] = targetIndex;
					sourceToTarget[targetIndex] = targetIndex;
				}
				else for (var sourceIndex = 0; sourceIndex < sourceCount; sourceIndex++) if (compare(getItem(source, sourceIndex), getItem(target, targetIndex)) == 0 && sourceToTarget[sourceIndex] == -1)
				{
					targetToSource[targetIndex] = sourceIndex;
					sourceToTarget[sourceIndex] = targetIndex;
					break;
				}
			}

			for (var position = 0; position < targetToSource.Length; position++)
			{
				if (targetToSource[position] != position)
				{
					if (targetToSource[position] == -1)
					{
						insert(position, getItem(target, position));
						sourceCount++;
						// The insert pushes every tracked source index at or after position up by
						// one.
						for (var j = 0; j < targetToSource.Length; j++) if (targetToSource[j] >= position) targetToSource[j]++;
					}
					else
					{
						var from = targetToSource[position];
						move(from, position);
						// A move is handled as a removal then an insertion. Indices past from drop
						// by one, then indices at or after position rise by one.
						for (var j = 0; j < targetToSource.Length; j++) if (targetToSource[j] > from) targetToSource[j]--;
						for (var k = 0; k < targetToSource.Length; k++) if (targetToSource[k] >= position) targetToSource[k]++;
					}
				}
				if (onItem != null) onItem(getItem(target, position), position);
			}

			// sourceCount includes the inserts, so any excess over targetCount is unmatched items,
			// which are removed from the end.
			for (; sourceCount > targetCount; sourceCount--) removeAt(sourceCount - 1);
			if (onComplete != null) onComplete(source);
		}
	}
}
