/*
 * One editable name-value row of a PropertyCollection. It shows as two grid rows, name and value,
 * under the General category. Edits made through them update the field and call the collection's
 * Save, so every change rewrites the whole property string.
 */
using System;
using System.Drawing;

using Bindings;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;

namespace ValueProviders
{
	/// <summary>
	/// Associated with a <see cref="PropertyCollection"/>
	/// </summary>
	internal class PropertyItem : IGridObject
	{
		readonly PropertyCollection pparent;
		string pkey;
		string pvalue;

		public PropertyItem(PropertyCollection collection)
		{
			this.pparent = collection;
		}

		PropertyCollection parent
		{
			get
			{
				return this.pparent;
			}
		}

		public string ReadName()
		{
			return this.pkey;
		}

		/// <summary>
		/// Only changes the field; unlike SetNameAndSave it does not call Save.
		/// </summary>
		public void SetName(string name)
		{
			this.pkey = name;
		}

		public string ReadValue()
		{
			return this.pvalue;
		}

		public void SetValue(string value)
		{
			this.pvalue = value;
		}

		public string GetGridObjectClassName()
		{
			return ResourceStrings.NameValuePairClassName();
		}

		public string GetGridObjectDescription()
		{
			return ResourceStrings.NameValuePairDescription();
		}

		/// <summary>
		/// Returns the same resource text as GetGridObjectClassName, so every row shows one
		/// instance name.
		/// </summary>
		public string GetGridObjectInstanceName()
		{
			return ResourceStrings.NameValuePairClassName();
		}

		/// <summary>
		/// The name row offers the definition's column names as choices, while the value row takes
		/// free text. The shown values are read now, and later edits go through the delegates.
		/// </summary>
		public TreeItemList GetGridPropertyItemList(TreeItemList itemList, ObjectDefinition metadata)
		{
			TreeItem categoryHeader = itemList.FindOrAdd(ResourceStrings.CategoryName_General);
			itemList.Add(new TreeItem(ResourceStrings.NameValuePairNameProperty(), categoryHeader, (object)this.ReadName(), (object)string.Empty, Dorvetec.PropertyGridFeel.editlist, ResourceStrings.NameValuePairNamePropertyDescription(), (IGridPropertyItem)new DelegatedProperty<string>(new Func<string>(this.GetNameForEdit), new Action<string>(this.SetNameAndSave), new Func<string[]>(this.GetNameChoices))));
			itemList.Add(new TreeItem(ResourceStrings.NameValuePairValueProperty(), categoryHeader, (object)this.ReadValue(), (object)string.Empty, Dorvetec.PropertyGridFeel.edit, ResourceStrings.NameValuePairValuePropertyDescription(), (IGridPropertyItem)new DelegatedProperty<string>(new Func<string>(this.GetValueForEdit), new Action<string>(this.SetValueAndSave), (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
			return itemList;
		}

		/// <summary>
		/// Null parts print as empty, e.g. name "Size" with no value gives "Size=".
		/// </summary>
		public override string ToString()
		{
			return (this.ReadName() ?? string.Empty) + "=" + (this.ReadValue() ?? string.Empty);
		}

		string GetNameForEdit()
		{
			return this.ReadName();
		}

		void SetNameAndSave(string name)
		{
			this.SetName(name);
			this.parent.Save();
		}

		string[] GetNameChoices()
		{
			return this.parent.Definition.GetColumnNames();
		}

		string GetValueForEdit()
		{
			return this.ReadValue();
		}

		void SetValueAndSave(string value)
		{
			this.SetValue(value);
			this.parent.Save();
		}
	}
}
