namespace Experimentation
{
	/// <summary>
	/// A foreign key column of a table as a table schedule checks it: the column's name, the table
	/// the key refers to, and the row reference (if any) that the looking-up run space has for that
	/// table.
	/// </summary>
	internal sealed class ForeignKeyEntry<TName, TTable, TRef>
	{
		public readonly TName FKName;

		public readonly TTable Table;

		public readonly TRef Ref;

		public ForeignKeyEntry(TName fkName, TTable table, TRef reference)
		{
			FKName = fkName;
			Table = table;
			Ref = reference;
		}
	}
}
