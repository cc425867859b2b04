using System;
using System.Collections;
using System.Collections.Generic;
using Descriptors;
using App.Collections;
using GalteZa;
using GalteZa.Extensions;
using Bindings;

namespace PropertyGrid2
{
	/// <summary>
	/// Represents the collection of Grid Data Column Settings for a given Grid Data Setting
	/// </summary>
	internal class GridColumnCollection : INamedDorvetecCollection<IGridDataColumnSettings>
	{
		readonly NamedDataBinding binding;
		readonly ImporterConfiguration config;
		readonly bool previewMode;
		readonly ObjectInstance undo;

		public GridColumnCollection(NamedDataBinding bindingInfo, ImporterConfiguration? config, TableExportReason? reason, ObjectInstance undo, bool previewMode = false)
		{
			binding = bindingInfo;
			this.config = config;
			this.previewMode = previewMode;
			this.undo = undo;
		}

		/// <summary>
		/// Gets the element with the specified key.
		/// </summary>
		public IGridDataColumnSettings? this[string name]
		{
			get
			{
				if (name == null)
				{
					// Null is rejected rather than looked up, matching the grid data collection
					// indexer.
					throw new ArgumentNullException("name");
				}
				object? columnDef = binding.BaseTable()?.GetColumnByName(name);
				if (columnDef != null)
				{
					return new ObjectColumnSettings(columnDef, binding, config, undo, previewMode);
				}
				// Unknown column names give null rather than an exception.
				return null;
			}
		}

		/// <summary>
		/// Gets the element with the specified key.
		/// </summary>
		/// <exception cref="NotSupportedException">calling get</exception>
		public IGridDataColumnSettings? this[int index] => throw new NotSupportedException("Indexing by number is not supported. Use foreach() enumeration, or index by string name.");

		/// <summary>
		/// Gets the number of associated items
		/// </summary>
		public int Count => binding.BaseTable().GetColumns()?.Length ?? 0;

		/// <summary>
		/// Gets the enumerator to support the IEnumberable interface
		/// </summary>
		/// <returns>the enumerator</returns>
		public IEnumerator<IGridDataColumnSettings> GetEnumerator()
		{
			object?[]? columns = binding.BaseTable().GetColumns();
			if (columns != null)
			{
				foreach (object? column in columns)
				{
					// Null entries in the column array are still wrapped; enumerated columns
					// always use previewMode false.
					yield return new ObjectColumnSettings(column, binding, config, undo, false);
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
