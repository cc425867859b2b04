/*
 * Exposes the grid data settings of each table or element under the table binding manager's parent
 * that has a binding for one importer, the data source. Lookup by name tries the schedule helper's
 * tables first and then the parent's elements. Enumeration and Count join both sources, with table
 * bindings ahead of element bindings. Nothing is cached: each access runs the search again and
 * builds new GridDataSettings objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;
using App.Collections;
using Descriptors;
using ModelHelpers;
using Properties2;
using Bindings;
using Tables;
using Storage;
namespace PropertyGrid2 {
	/// <summary>
	/// Represents the GridDataSettings that are attached to a model object
	/// </summary>
	internal class GridDataCollection : INamedDorvetecCollection<IGridDataSettings> {
		readonly ITableBindingManager table;
		readonly ImporterItem dataSource;
		readonly ImporterConfiguration importConfig;
		readonly TableExportReason? exportReason;
		readonly bool previewMode;
		readonly ObjectInstance undo;
		public GridDataCollection(ITableBindingManager forObject, ImporterItem forClass, ImporterConfiguration forConfig, TableExportReason? forExportReason, ObjectInstance undo, bool previewMode = false) {
			table = forObject;
			dataSource = forClass;
			exportReason = forExportReason;
			importConfig = forConfig;
			this.previewMode = previewMode;
			this.undo = undo;
		}

		public ITableBindingManager Table => table;

		public ImporterItem DataSource => dataSource;

		public ImporterConfiguration ImportConfig => importConfig;

		/// <summary>
		/// Gets the element with the specified key.
		/// </summary>
		public IGridDataSettings this[string name] {
			get {
				if (name == null) throw new ArgumentNullException(nameof(name));
				// First we look to see if our data source has this table mapped
				BoundTable? globalTable = Table?.Parent?.GetScheduleHelper().FindTable(name);
				if (globalTable != null) {
					NamedDataBinding? tableBinding = globalTable.GetBindingInfoFor(DataSource);
					if (tableBinding != null) {
						return new GridDataSettings(tableBinding, ImportConfig, exportReason, undo, previewMode);
					}
				}
				// Takes the first element whose Name equals the key exactly.
				ITableBindingManager? global = Table?.Parent?.EnumerateElements().FirstOrDefault(l => l.Name == name);
				if (global != null) {
					NamedDataBinding? objectBinding = global.GetBindingInfoFor(DataSource);
					if (objectBinding != null) {
						return new GridDataSettings(objectBinding, ImportConfig, exportReason, undo, previewMode);
					}
				}
				// Reached when neither source has a binding for the data source under this name.
				return null;
			}
		}

		/// <summary>
		/// Gets the element with the specified key.
		/// </summary>
		/// <exception cref="NotSupportedException">calling get</exception>
		public IGridDataSettings this[int index] => throw new NotSupportedException("Indexing by number is not supported. Use foreach() enumeration, or index by string name.");

		/// <summary>
		/// Gets the number of associated items
		/// </summary>
		public int Count {
			get {
				// Runs the query again on each call, walking both sources, so it counts the same
				// bindings that enumeration yields.
				return GetBindingInfoFields().Count();
			}
		}

		/// <summary>
		/// Gets the enumerator to support the IEnumberable interface
		/// </summary>
		/// <returns>the enumerator</returns>
		public IEnumerator<IGridDataSettings> GetEnumerator() {
			foreach (NamedDataBinding binding in GetBindingInfoFields()) {
				// Enumerated settings always get previewMode false. With a null ImportConfig they
				// therefore use the connector's active configuration, while the name indexer
				// passes the stored preview flag.
				yield return new GridDataSettings(binding, importConfig, exportReason, undo, false);
			}
		}
		
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// Used as a method group in the Select calls below. The table overload and the element
		/// overload each return null when no binding exists.
		/// </summary>
		private NamedDataBinding? GetBindingInfoFields(BoundTable globalTable) {
			return globalTable.GetBindingInfoFor(DataSource);
		}
		private NamedDataBinding? GetBindingInfoFields(ITableBindingManager global) {
			return global.GetBindingInfoFor(DataSource);
		}

		private IEnumerable<NamedDataBinding> GetBindingInfoFields() {
			// Only BoundTable entries are kept, and tables without a binding are dropped. The
			// query is lazy and runs when it is enumerated.
			IEnumerable<NamedDataBinding>? objectBindings = Table?.Parent?.GetScheduleHelper().OfType<BoundTable>().Select(GetBindingInfoFields).Where(l => l != null);
			IEnumerable<NamedDataBinding>? globalBindings = Table?.Parent?.EnumerateElements().Select(GetBindingInfoFields).Where(l => l != null);
			// A null source, from a missing Table or Parent, becomes empty, so the result is never
			// null.
			IEnumerable<NamedDataBinding> allBindings = (objectBindings ?? Enumerable.Empty<NamedDataBinding>()).Concat(globalBindings ?? Enumerable.Empty<NamedDataBinding>());
			return allBindings;
		}
	}
}
