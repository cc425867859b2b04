using Localization;

namespace Tables
{
	/// <summary>
	/// Property whose value names the sequence (a table and its destination column, as
	/// "Table.Column") an entity follows; its instance resolves the table and column like any
	/// table and column reference.
	/// </summary>
	[Dorvetec.Containers.PropertyDefinitionName("SequenceProperty")]
	internal class SequencePropertyDefinition : TableAndColumnPropertyDefinition
	{
		public SequencePropertyDefinition(string name) : base(name)
		{
		}

		public override string GetGridObjectClassName()
		{
			return ResourceStrings.SequencePropertyClassName();
		}
	}
}
