/*
 * Adds XML persistence and the GalteZa collection interfaces to PropertyRowCollection. Writing
 * emits one array element with one child element per row. Reading turns each matching child into a
 * new row through PropertyRow.ReadRow. The interface members work directly on the row list.
 * Creating by name validates each dot-separated segment and rejects a name already present. None
 * of these members raises the RowInserted or RowRemoved events that the grid-facing AddNew, Insert
 * and Remove raise, except when reading, which adds rows through AddNew.
 */
#pragma warning disable IDE0079
#pragma warning disable IDE0130
using System;
using System.Linq;
using System.Xml;
using Localization;
using Xml;
namespace Properties2
{
	/// <summary>Support standardized saving and restoring bocs values in xml files and user interfaces.</summary>
	internal partial class PropertyRowCollection
	{
		/// <summary>Write this collection in xml to the writer, with the specified element name. If collection is empty, don't write atll.</summary>
		public void WriteXml(XmlWriter writer, string arrayName, string itemName)
		{
			// An empty collection writes no array element at all, so anything reading this XML
			// back must allow the element to be absent.
			if (Count > 0)
			{
				writer.WriteStartElement(arrayName);
				foreach (var item in GetRowsView())
				{
					item.WriteXml(writer, itemName);
				}
				writer.WriteEndElement();
			}
		}
		/// <summary>Read the array of properties from the reader into this collection.</summary>
		public bool ReadXml(XmlReader reader, string arrayName, string itemName)
		{
			return XmlFormatter.ReadSimpleElement(reader, arrayName, null, 
				arrayReader => PropertyRow.ReadRow(reader, itemName, this) != null
			);
		}
		GalteZa.IProperty GalteZa.INamedMutableDorvetecCollection<GalteZa.IProperty>.Create(string name)
		{
			PropertyRowCollection collection = this;
			// A null or whitespace name falls back to the unnamed Create, which gives a row with
			// an empty name.
			if (string.IsNullOrWhiteSpace(name))
			{
				return ((GalteZa.IMutableDorvetecCollection<GalteZa.IProperty>)this).Create();
			}
			string errorString = null;
			// Each dot-separated segment must be a valid name, optionally followed by one [index]
			// suffix. The suffix is only checked for its closing bracket. For example,
			// "Pump.Flow[2]" gives "Pump" and "Flow[2]", and the second is cut to "Flow" before
			// validation. "Flow[1][2]" splits into three parts on '[' and throws.
			string[] names = name.Split('.');
			foreach (string s1 in names)
			{
				string s2 = s1;
				if (s2.EndsWith("]"))
				{
					// possible array index specifier
					string[] parts = s2.Split('[');
					// <name>[<index>]
					if (parts.Length != 2)
					{
						throw new ArgumentException(NameValidator.InvalidResultSourceName);
					}
					if (parts[1].EndsWith("]") == false)
					{
						throw new ArgumentException(NameValidator.InvalidResultSourceName);
					}
					s2 = parts[0];
				}
				if (NameValidator.IsValidName(s2, ref errorString) == false)
				{
					throw new ArgumentException(errorString);
				}
			}
			// GetValueByName compares the whole name with ==. This differs from the
			// IsSameIgnoreCaseAlt match used by Remove and the name indexer.
			if (collection.GetValueByName(name) != null)
			{
				throw new ArgumentException(string.Format(ResourceStrings.ErrorDuplicateIdentifier2(), name));
			}
			PropertyRow item = new PropertyRow(this);
			item.SetName(name);
			// The row already references this collection, so setting CellValue marks the owner
			// dirty even before the row is added. No RowInserted event is raised.
			item.CellValue = string.Empty;
			this.GetRows().Add(item);
			return item;
		}

		GalteZa.IProperty GalteZa.IMutableDorvetecCollection<GalteZa.IProperty>.Create()
		{
			PropertyRow newItem = new PropertyRow(this);
			newItem.SetName(string.Empty);
			newItem.CellValue = string.Empty;
			this.GetRows().Add(newItem);
			return newItem;
		}

		bool GalteZa.IMutableDorvetecCollection<GalteZa.IProperty>.Remove(GalteZa.IProperty item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			// Only the first row whose name matches is removed; any later rows with the same name
			// stay.
			int result = GetRows().FindIndex((PropertyRow parameter) => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt((parameter).GetName(), item.Name));
			if (result < 0)
			{
				return false;
			}
			GetRows().RemoveAt(result);
			return true;
		}

		void GalteZa.IMutableDorvetecCollection<GalteZa.IProperty>.RemoveAt(int index)
		{
			GetRows().RemoveAt(index);
		}

		void GalteZa.IMutableDorvetecCollection<GalteZa.IProperty>.RemoveRange(int index, int count)
		{
			GetRows().RemoveRange(index, count);
		}

		void GalteZa.IMutableDorvetecCollection<GalteZa.IProperty>.Clear()
		{
			GetRows().Clear();
		}

		/// <summary>
		/// This counts the same list, so it always equals the public Count property.
		/// </summary>
		int GalteZa.IDorvetecCollection<GalteZa.IProperty>.Count => GetRowsView().Count();

		GalteZa.IProperty GalteZa.IDorvetecCollection<GalteZa.IProperty>.this[int index] => GetRows()[index];

		GalteZa.IProperty GalteZa.INamedDorvetecCollection<GalteZa.IProperty>.this[string name]
		{
			get
			{
				if (name == null)
				{
					throw new ArgumentNullException("name");
				}
				if (name.Length == 0)
				{
					throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
				}
				// A missing name returns null. Only a null or empty name throws.
				int num = GetRows().FindIndex((PropertyRow parameter) => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt((parameter).GetName(), name));
				if (num < 0)
				{
					return null;
				}
				return GetRows()[num];
			}
		}

		System.Collections.Generic.IEnumerator<GalteZa.IProperty> System.Collections.Generic.IEnumerable<GalteZa.IProperty>.GetEnumerator() => ((System.Collections.Generic.IEnumerable<GalteZa.IProperty>)GetRows()).GetEnumerator();
	}
}
