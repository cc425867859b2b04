/*
 * Keeps the latest evaluated value of each log expression, keyed by the expression object.
 * EvaluateAll fills it for one evaluation type, GetResultValue reads values for display, and the
 * remove and store methods drop or replace entries when an expression or its settings change.
 * WriteResults serialises the values in the order of the given collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Calendars;
using Descriptors;
using Localization;
using LogExpressions;
using Properties2;
using GalteZa;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;

namespace PropertyGrid
{
    internal class LogExpressionResultStore<TExpression, TCollection> where TExpression: LogExpressionBase where TCollection: LogExpressionCollectionBase<TExpression>
	{
		readonly private Dictionary<TExpression, LogExpressionBase.IExpressionValue> results = new Dictionary<TExpression, LogExpressionBase.IExpressionValue>();

		[Browsable(false)]
		public IEnumerable<KeyValuePair<TExpression, LogExpressionBase.IExpressionValue>> EvaluatedResults => results;

		/// <summary>
		/// A null collection leaves the store unchanged, and a null evaluation result keeps any
		/// earlier entry.
		/// </summary>
		public void EvaluateAll(LogExpressionEvaluationType evaluationType, TCollection expressionValues, ObjectRunSpace containingRunSpace, ObjectRunSpace gettingRunSpace, ObjectRunSpace localRunSpace, ExecutionContext executionContext = null, ElementRunSpace elementRunSpace = null)
		{
			if (expressionValues == null)
				return;

			foreach (TExpression item in expressionValues)
			{
				// OnChange expressions are evaluated in every pass, but only an Immediate or
				// OnStatisticsReset pass stores anything for them.
				if (item.EvaluationType == evaluationType || item.EvaluationType == LogExpressionEvaluationType.OnChange)
				{
					LogExpressionBase.IExpressionValue validValue = item.EvaluateValue(containingRunSpace, gettingRunSpace, localRunSpace, executionContext, elementRunSpace);
					if (validValue != null)
					{
						if (item.EvaluationType == LogExpressionEvaluationType.OnChange)
						{
							if (evaluationType == LogExpressionEvaluationType.Immediate)
							{
								results[item] = validValue;
							}
							else if (evaluationType == LogExpressionEvaluationType.OnStatisticsReset)
							{
								LogExpressionBase.IExpressionValue oldValue = null;
								// Without an earlier value nothing is stored. If an Immediate pass
								// stored 10 and this pass evaluates 15, the entry becomes the 15
								// value's DifferenceFrom(10).
								if (results.TryGetValue(item, out oldValue))
								{
									//We need to store the rate of change for this run, and store the full value at the end of the run
									results[item] = validValue.DifferenceFrom(oldValue);
								}
							}
						}
						else results[item] = validValue;
					}
				}
			}
		}

		public object GetResultValue(TExpression expression, IStatisticsSettings settings, bool forceResults)
		{
			// Expressions that are not Immediate give null unless forceResults is set; a missing
			// entry also gives null, and a found one is converted with the settings and the
			// expression's unit type.
			if (expression.EvaluationType != LogExpressionEvaluationType.Immediate)
			{
				if (!forceResults)
					return null;
			}

			LogExpressionBase.IExpressionValue returnedData;
			if (results.TryGetValue(expression, out returnedData))
			{
				return returnedData.GetValue(settings, expression.GetUnitType());
			}
			return null;
		}

		public void RemoveResult(TExpression expression)
		{
			results.Remove(expression);
		}

		public void RemoveResultIfReset(TExpression expression, string issue)
		{
			// Only a change to the expression, unit type or evaluation type, compared by their
			// localised display names, drops the stored result.
			if (issue == ResourceStrings.LogExpressionPropertyDisplayNameExpression() || issue == ResourceStrings.UnitTypeProp() || issue == ResourceStrings.LogExpressionPropertyDisplayNameEvaluationType())
			{
				results.Remove(expression);
			}
		}

		public void StoreResultUntyped(TExpression expression, object returnedData)
		{
			// A value that is not an IExpressionValue becomes null and so removes the entry.
			StoreResult(expression, returnedData as LogExpressionBase.IExpressionValue);
		}

		public void StoreResult(TExpression expression, LogExpressionBase.IExpressionValue returnedData)
		{
			if (returnedData == null)
				results.Remove(expression);
			else
				results[expression] = returnedData;
		}

		public bool TryGetResult(TExpression expression, out LogExpressionBase.IExpressionValue returnedData)
		{
			return results.TryGetValue(expression, out returnedData);
		}

		public void WriteResults(BinaryWriter writer, TCollection collection)
		{
			// Layout: an int header, an Int16 item count, then for each collection item its Int16
			// index followed by a format byte and the value's own binary form, or a 0xFF byte
			// alone.
			writer.Write(0x101);
			if (results == null || results.Count == 0)
			{
				// With no results at all the count is written as 0 and no items follow, even if
				// the collection is not empty.
				writer.Write(Convert.ToInt16(0));
            }
            else
            {
				// The count is the collection's size, not the number of results; Convert.ToInt16
				// throws OverflowException past 32767 items.
				writer.Write(Convert.ToInt16(collection.Count));
				for (int i = 0; i < collection.Count; i++)
				{
					TExpression expression = collection[i];
					writer.Write(Convert.ToInt16(i));
					LogExpressionBase.IExpressionValue dataValue;
					if (results.TryGetValue(expression, out dataValue))
					{
						//Write the data for this expression if it exists
						writer.Write((byte)expression.DataFormat);
						dataValue.WriteToBinary(writer);
					}
					else
					{
						//Write no value for this expression
						writer.Write((byte)0xFF);
					}
				}
			}
		}
	}
}
