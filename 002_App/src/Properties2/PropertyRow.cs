/*
 * Holds one name/value pair from an initial property value list and exposes it to the property
 * grid, the GalteZa property interface and XML. Each row is created by a PropertyRowCollection and
 * keeps a reference to it. Changing CellValue marks the collection's owning object dirty, but
 * SetName does not. In the grid, the name editor offers the collection's unused property names as
 * choices. XML stores the row as one element with Name and Value attributes.
 */
#pragma warning disable IDE0044, IDE0053
using System;
using System.Xml;
using Localization;
using PropertyGrid;
using PropertyGrid2;
using Xml;
namespace Properties2
{
	internal class PropertyRow: IGridObject, GalteZa.IProperty
	{
		/// <summary>
		/// The collection that created this row. It may be null, and then value changes mark
		/// nothing dirty. It also supplies the name choices for the grid editor.
		/// </summary>
		private PropertyRowCollection PropertyCollection;
		private string name = string.Empty;
		private string value = string.Empty;
		public PropertyRow(PropertyRowCollection owner)
		{
			PropertyCollection = owner;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public string GetName()
		{
			return name;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void SetName(string value)
		{
			name = value;
		}
		public string CellValue
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
				// Both the collection and its owner can be null, and a row without either simply
				// stores the value.
				if ((PropertyCollection != null) && (PropertyCollection.Owner != null))
				{
					PropertyCollection.Owner.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Dirty);
				}
			}
		}
		public string GetGridObjectClassName()
		{
			return string.Empty;
		}
		public string GetGridObjectDescription()
		{
			return null;
		}
		public string GetGridObjectInstanceName()
		{
			return GetName();
		}
		[System.Runtime.CompilerServices.SpecialName]
		private string[] GetPropertyList()
		{
			// The choices come from GetAvailableNames, which leaves out every non-blank name
			// already used in the collection, including this row's own current name.
			return System.Linq.Enumerable.ToArray(PropertyCollection.GetAvailableNames());
		}
		public TreeItemList GetGridPropertyItemList(TreeItemList list, Bindings.ObjectDefinition element)
		{
			string propCategoryName = ResourceStrings.PropertiesCategory();
			TreeItem category = list.FindOrAdd(propCategoryName);
			// Renaming through this item goes to SetName, so it does not mark the owner dirty.
			// Editing the value item below does, because it goes through the CellValue setter.
			list.Add(new TreeItem(ResourceStrings.InitialValuePropertyNameName(), category, GetName(), string.Empty, Dorvetec.PropertyGridFeel.editlist, ResourceStrings.InitialValuePropertyNameDescription(), new DelegatedProperty<string>(() => GetName(), value => { SetName(value); }, null, (System.Func<string[]>)(() => GetPropertyList()))));
			list.Add(new TreeItem(ResourceStrings.InitialValueValueName(), category, CellValue, string.Empty, Dorvetec.PropertyGridFeel.edit, ResourceStrings.InitialValueValueDescription(), new DelegatedProperty<string>(() => CellValue, value => { CellValue = value; })));
			return list;
		}
		internal void WriteXml(XmlWriter xmlTextWriter, string name)
		{
			xmlTextWriter.WriteStartElement(name);
			XmlFormatter.WriteAttributeIfNotEmpty(xmlTextWriter, "Name", GetName());
			XmlFormatter.WriteAttributeIfNotEmpty(xmlTextWriter, "Value", CellValue);
			xmlTextWriter.WriteEndElement();
		}
		internal bool ReadXml(XmlReader reader, string startElement)
		{
			return XmlFormatter.ReadSimpleElement(reader, startElement, element1 => {
				XmlFormatter.ReadBoolAttribute(reader, "Name", value => { SetName(value); });
				XmlFormatter.ReadBoolAttribute(reader, "Value", event1 => CellValue = event1);
			}, null);
		}
		/// <summary>Read the property info from the xml node, or return null</summary>
		internal static PropertyRow ReadRow(XmlReader reader, string startElement, PropertyRowCollection collection)
		{
			PropertyRow property = null;
			if (reader.Name != startElement)
			{
				return null;
			}
			// AddNew puts the row in the collection before its attributes are read. This raises
			// RowInserted and marks the owner dirty, so the row stays in the collection whatever
			// the read returns.
			property = collection.AddNew() as PropertyRow;
			property.ReadXml(reader, startElement);
			// Turns a null value into an empty string, so a row read from XML always has a
			// non-null CellValue.
			if (property.CellValue == null)
			{
				property.CellValue = string.Empty;
			}
			return property;
		}
		string GalteZa.IProperty.Name
		{
			get
			{
				return GetName();
			}
		}
		string GalteZa.IProperty.Value
		{
			get
			{
				return CellValue;
			}
			set
			{
				CellValue = value;
			}
		}
		GalteZa.IUnitBase GalteZa.IProperty.Unit
		{
			get
			{
				// Rows carry no unit.
				return null;
			}
		}
		public override string ToString()
		{
			// A null name or value prints as empty quotes, for example Name: 'Flow', Value: ''.
			return string.Format("Name: '{0}', Value: '{1}'", GetName() ?? string.Empty, CellValue ?? string.Empty);
		}
		public bool IsSameAs(PropertyRow aProperty)
		{
			// Both the name and the value are compared with ==, which is case-sensitive and exact.
			if (GetName() == aProperty.GetName())
			{
				return CellValue == aProperty.CellValue;
			}
			return false;
		}
	}
}
