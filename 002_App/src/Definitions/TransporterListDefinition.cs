/*
 * Declares the transporter-list property type, registered as TransporterListProperty, whose values
 * are lists of transporters. The constructor sets a null default string and the list data format.
 * CreateInstance gives each table row its own TransporterListInstance. The grid methods return
 * localized class name and description text and leave building the item list to the base class.
 */
namespace Definitions
{
	[Dorvetec.Containers.PropertyDefinitionName("TransporterListProperty")]
	internal class TransporterListDefinition : ModelElements.ListTypedPropertyBase, GalteZa.ITransporterInstanceListReferencePropertyDefinition
	{
		public TransporterListDefinition(string name) : base(name)
		{
			DefaultString = NullString;
			DataFormat = Dorvetec.DataFormat.List;
		}

		#region IListPropertyDefinition Members
		public override Dorvetec.ListType ListType => Dorvetec.ListType.Transporter;
		#endregion

		public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow containingRunSpace)
		{
			return new ModelHelpers.TransporterListInstance(this, containingRunSpace);
		}

		#region PropertyDefinition Overrides
		public override string GetGridObjectClassName()
		{
			return Localization.ResourceStrings.TransporterListPropertyClassName();
		}
		public override string GetGridObjectDescription()
		{
			return Localization.ResourceStrings.TransporterListPropertyClassDescription();
		}
		public override PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList itemList, Bindings.ObjectDefinition selectedObjectRunSpace)
		{
			return BuildGridPropertyItemList(itemList, selectedObjectRunSpace);
		}
		#endregion
	}
}
