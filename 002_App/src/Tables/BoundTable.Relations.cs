using System.Collections.Generic;
using System.Linq;
using Bindings;
using Descriptors;
using ModelElements;
using Properties2;
using Scheduling;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;

namespace Tables
{
	/// <summary>
	/// Foreign key relations between the rows of tables: a key column (TableKeyProperty) of a
	/// child table names a row of its key table, and a key state (TableIndexProperty) holds the
	/// number of such a row at run time.
	/// </summary>
	internal partial class BoundTable
	{
		/// <summary>
		/// The rows of this table whose key column <paramref name="keyColumn"/> names row
		/// <paramref name="keyRow"/> of the column's key table; Empty (a null set) when none does.
		/// </summary>
		internal ReadOnlySetView<int> GetRelatedRows(int keyRow, TableKeyProperty keyColumn)
		{
			if (keyColumn == null || keyRow < 0)
			{
				return ReadOnlySetView<int>.Empty;
			}
			HashSet<int> rows = null;
			RowBindingList values = GetTableInfo().Rows;
			for (int i = 0; i < values.Count; i++)
			{
				TableRow resolved = (values[i][keyColumn.PropertyIndex] as IReferenceSupport)?.GetResolvedRow();
				if (resolved != null && resolved.RowIndex == keyRow)
				{
					if (rows == null)
					{
						rows = new HashSet<int>();
					}
					rows.Add(i);
				}
			}
			return rows == null ? ReadOnlySetView<int>.Empty : new ReadOnlySetView<int>(rows);
		}

		/// <summary>
		/// Adds to <paramref name="keys"/> the rows of the key tables that row <paramref name="row"/>
		/// refers to through its key columns, and in turn the rows those rows refer to (each table
		/// is followed once, so a cycle of key tables ends). A row of -1 adds nothing.
		/// </summary>
		internal void CollectReferencedRows(int row, ObjectRunSpace context, List<TableSortKey> keys)
		{
			CollectReferencedRows(row, context, keys, new HashSet<BoundTable> { this });
		}

		private void CollectReferencedRows(int row, ObjectRunSpace context, List<TableSortKey> keys, HashSet<BoundTable> visited)
		{
			RowBindingList values = GetTableInfo().Rows;
			if (row < 0 || row >= values.Count)
			{
				return;
			}
			foreach (TableKeyProperty column in GetModel().GetKeyColumns())
			{
				TableSortKey key = (values[row][column.PropertyIndex] as IReferenceSupport)?.GetTableReference() ?? TableSortKey.Empty;
				if (key.Table == null)
				{
					continue;
				}
				keys.Add(key);
				if (visited.Add(key.Table))
				{
					key.Table.CollectReferencedRows(key.RowIndex, context, keys, visited);
				}
			}
		}

		/// <summary>
		/// Adds to <paramref name="links"/> one link for each key column or key state of the
		/// model's tables that names this table: its rows that refer to row <paramref name="row"/>
		/// (the set may be empty; such a link still tells which table depends on this one). The
		/// children's own dependents follow, related to the child rows found. Key states are read
		/// from the run spaces of <paramref name="context"/>, so without a context only key columns
		/// count. The relations do not depend on the token's <paramref name="options"/>.
		/// </summary>
		internal void CollectDependentRows(int row, ExecutionContext options, ObjectRunSpace context, List<ForeignKeyLink> links)
		{
			if (row < 0)
			{
				return;
			}
			CollectDependentRows(new HashSet<int> { row }, context, links, new HashSet<BoundTable> { this });
		}

		private void CollectDependentRows(HashSet<int> parentRows, ObjectRunSpace context, List<ForeignKeyLink> links, HashSet<BoundTable> visited)
		{
			TableCollection tables = Parent?.GetScheduleHelper();
			if (tables == null)
			{
				return;
			}
			// By index: the model's table list is not changed while the relations are read.
			for (int t = 0; t < tables.Count; t++)
			{
				BoundTable child = tables[t];
				HashSet<int> childRows = null;
				bool related = false;
				foreach (TableKeyProperty column in child.GetModel().GetKeyColumns().Where(c => c.KeyTable == this))
				{
					related = true;
					foreach (int parentRow in parentRows)
					{
						AddRows(ref childRows, child.GetRelatedRows(parentRow, column));
					}
				}
				if (context?.Behaviors != null)
				{
					RunSpaceCollection runSpaces = null;
					foreach (TableIndexProperty state in child.GetModel().GetStates().OfType<TableIndexProperty>().Where(s => s.KeyTable == this))
					{
						related = true;
						if (runSpaces == null)
						{
							int build = child.GetBuildState();
							runSpaces = build >= 0 && build < context.Behaviors.Length ? context.Behaviors[build] : null;
						}
						if (runSpaces != null)
						{
							foreach (int parentRow in parentRows)
							{
								AddRows(ref childRows, runSpaces.GetRelatedRows(state, parentRow));
							}
						}
					}
				}
				if (!related)
				{
					continue;
				}
				links.Add(new ForeignKeyLink(this, child, childRows == null ? ReadOnlySetView<int>.Empty : new ReadOnlySetView<int>(childRows)));
				if (childRows != null && visited.Add(child))
				{
					child.CollectDependentRows(childRows, context, links, visited);
				}
			}
		}

		private static void AddRows(ref HashSet<int> rows, ReadOnlySetView<int> found)
		{
			if (found.Count == 0)
			{
				return;
			}
			if (rows == null)
			{
				rows = new HashSet<int>();
			}
			rows.UnionWith(found);
		}
	}
}
