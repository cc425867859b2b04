/*
 * Defines named lists whose items live in the first column of the repeat-group table at property
 * group slot zero, plus four concrete kinds (strings, nodes, objects, transporters) that differ
 * only in labels, XML element name and auto-complete metadata, and a link property that resolves a
 * collection argument to a LinkElement2. The base list forwards row insert, remove and update
 * notifications and renames to its Parent, which keeps the cross-list bookkeeping. Items are read
 * back as trimmed strings from column zero, replaced wholesale through a one-column array, and
 * persisted to XML as Items/Item elements carrying a Value attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModelElements;
using Bindings;
using Dorvetec;
using Nodes;
using GalteZa;
using Calendars;
using Storage;
using Definitions;
using Expressions2;
using Xml;
using PropertyGrid;
using Properties2;
using Tables;
using Localization;
using AllocationModel;
using ComponentExtensions;
using TransporterListProperty = Resources2.TransporterListProperty;
using ExecutionContext = Calendars.ExecutionContext;

namespace Storage
{
	class OutboundLinkProperty : CollectionArgument
	{
		public OutboundLinkProperty(LinkPropertyDefinition definition, TableRow row) : base(definition, row) {
		}
		/// <summary>
		/// Index -1 is passed when no element position is given; ResolveAt yields null whenever the
		/// resolved value is not a LinkElement2, because of the as cast.
		/// </summary>
		public LinkElement2 Resolve(ExecutionContext context, ObjectRunSpace variable) { return ResolveAt(context, variable, -1); }
		public LinkElement2 ResolveAt(ExecutionContext context, ObjectRunSpace variable, int index) { return ResolveValue(context, variable, index, null) as LinkElement2; }
	}
}


namespace ModelElements
{
	abstract class ObjectList : ObjectInstance, Dorvetec.IItemDescriptor, Dorvetec.IHasListData, GalteZa.INamedList, IMayBeANumberedList
	{
		public ObjectList (ListPropertyBase listProperty, string name) : base (listProperty, name) {
		}
		protected abstract string ListTypeDescription { get; }
		public abstract Dorvetec.ListType ListType { get; }

		public override string InstanceName
		{
			get => base.InstanceName;
			// The old name is captured before assignment so the Parent can update its entry for
			// this list under the previous key. Name aliases InstanceName, so its change is raised
			// too. With no Parent, only the local name changes.
			set
			{
				var oldValue = base.InstanceName;
				base.InstanceName = value;
				RaisePropertyChanged(nameof(Name));
				var ownerList = Parent;
				if (ownerList != null)
					ownerList.AddDataTable(this, oldValue);
			}
		}
		/// <summary>
		/// Builds an n-by-1 array, so ["a","b"] becomes rows [a] and [b]. The cast throws if slot
		/// zero is not a RepeatGroup, unlike GetRowTable, which returns null.
		/// </summary>
		public void SetRowValues(string[] strings)
		{
			var array = new string[strings.Length, 1];
			for (int i = 0; i < strings.Length; i++)
				array[i, 0] = strings[i];
			((RepeatGroup)propertyGroup[0]).SetValues(array);
		}

		/// <summary>
		/// Values are trimmed here, so "  x " reads and saves as "x", while the stored cell keeps
		/// its spaces.
		/// </summary>
		public string[] GetItemValues()
		{
			return GetRowTable().Rows.Select<TableRow, string>(row => row[0].StringValue.Trim()).ToArray();
            }
		[System.Runtime.CompilerServices.SpecialName]
		public RepeatGroup GetRowTable()
		{
			return propertyGroup[0] as RepeatGroup;
		}

		#region OBSOLETE INTERNAL ONLY: BEHAVIORAL SUPPORT FOR PHYSICAL CLASS INTERFACE
		/// <summary>
		/// Adds editable Name and Description entries to the General category before the base class
		/// appends its own items; renames typed in the grid are checked through CanRenameTo.
		/// </summary>
		public override TreeItemList GetGridPropertyItemList(TreeItemList itemList, Bindings.ObjectDefinition grid)
		{
			var nameCategory = itemList.FindOrAdd(ResourceStrings.CategoryName_General);
			itemList.Add(new TreeItem(
				ResourceStrings.InstanceNamePropertyName(),
				nameCategory,
				Name,
				null,
				PropertyGridFeel.none,
				ResourceStrings.InstanceNamePropertyDescription(),
				new DelegatedProperty<string>(GetNameValue, SetNameValue, CanRenameTo, null, null, null, null, null, null)));
			itemList.Add(new TreeItem(
				ResourceStrings.InstanceDescriptionPropertyName(),
				nameCategory,
				Description,
				Description,
				PropertyGridFeel.multilineedit,
				ResourceStrings.InstanceDescriptionPropertyDescription(),
				new DelegatedProperty<string>(GetDescriptionValue, SetDescriptionValue, null, null, null, null, null, null, null)));
			return base.GetGridPropertyItemList(itemList, grid);
		}
		private string GetNameValue() { return Name; }
		private void SetNameValue(string value) { Name = value; }
		private string GetDescriptionValue() { return Description; }
		private void SetDescriptionValue(string value) { Description = value; }
		#endregion

		/// <summary>
		/// The Parent is told to drop the item for the changed row before the base update runs.
		/// Unlike the InstanceName setter, Parent is not checked for null here.
		/// </summary>
		public override object PropertyUpdated(PropertyInstance property, bool notify, object restoreHandle)
		{
			Parent.RemoveItem(this, property.OwningRow);
			return base.PropertyUpdated(property, notify, restoreHandle);
		}
		#region NOTIFICATION METHODS (OVERRIDE)
		/// <summary>
		/// The handle is cast with as, so any value that is not a dictionary of saved selections
		/// reaches the Parent as null.
		/// </summary>
		public override void NotifyRepeatGroupRowInserted(RepeatGroup repeatGroup, TableRow row, int rowIndex, object restoreHandle)
		{
			var savedSelectionsForEachDataGridView = restoreHandle as Dictionary<IListRestorer, object>;
			Parent.RestoreListItemAt(this, row, rowIndex, savedSelectionsForEachDataGridView);
			base.NotifyRepeatGroupRowInserted(repeatGroup, row, rowIndex, restoreHandle);
		}
		public override void NotifyRepeatGroupRowRemoved(RepeatGroup repeatGroup, TableRow row)
		{
			Parent.UnlinkItem(this, row);
			base.NotifyRepeatGroupRowRemoved(repeatGroup, row);
		}
		/// <summary>
		/// A fresh dictionary is handed to the Parent to fill with saved selections and returned as
		/// the restore handle; the base method is not called.
		/// </summary>
		public override object NotifyRepeatGroupRowRemoving(RepeatGroup repeatGroup, TableRow row)
		{
			var savedSelectionsForEachDataGridView = new Dictionary<IListRestorer, object>();
			Parent.NotifyItemRestored(this, row, savedSelectionsForEachDataGridView);
			return savedSelectionsForEachDataGridView;
		}
		#endregion

		#region Dorvetec USER INTERFACE RELATED (NOT REQUIRED)
		public object Item { get => this; }
		public string Name { get => InstanceName; private set => InstanceName = value; }
		public string Group => ListTypeDescription;
		public int GroupImportance { get => 0; }
		public string DisplayName { get => InstanceName; }
		public string ObjectType { get => ListTypeDescription; }
		public string Category { get => null; }
		public int IconIndex { get => 0; }
		public System.Drawing.Image Icon { get => null; }
		public int StateIconIndex { get => 0; }
		public string Summary { get => null; }
		public void Rename(string name) { InstanceName = name; }
		public bool CanRenameTo(string name, ref string errorMessage) { return ValidateName(name, false, ref errorMessage); }
		#endregion

		#region ImplementedListType
		public System.ComponentModel.IBindingList ListData { get => ((RepeatGroup)propertyGroup[0]).Rows; }
		#endregion

		#region SIMTALK SUPPORT
		IRows INamedList.Rows { get => GetRowTable().Rows; }
		public bool IsReadOnly { get => false; }

		/// <summary>
		/// Returns true on the first row whose untrimmed first cell matches the name through
		/// IsSameIgnoreCaseAlt; an empty list returns false.
		/// </summary>
		public bool GetStoredValue(string name)
		{
			foreach (var row in ((RepeatGroup)propertyGroup[0]).Rows)
				if (StringExtensions.IsSameIgnoreCaseAlt(row[0].StringValue, name))
					return true;
			return false;
		}
		#endregion

		#region AUTO-COMPLETE SUPPORT
		protected internal abstract AutoCompleteChoiceType AutoCompleteChoiceType { get; }
		protected internal abstract ValueKind AutoCompleteChoiceIconIndex { get; }
		/// <summary>
		/// Nothing is offered when tables are requested. Each row otherwise becomes a preferred,
		/// hidden choice whose text has spaces stripped and whose detail shows its zero-based row
		/// index: a third row "Red Car" yields "RedCar" described as "&lt;b&gt;RedCar&lt;/b&gt; =
		/// 2".
		/// </summary>
		public override void GetAutoCompleteChoices(List<AutoCompleteChoice> autoCompleteChoices, AutoCompleteOptions completionContext, Storage.ObjectDefinition symbolTable)
		{
			if (completionContext.HasFlag(AutoCompleteOptions.IncludeTables))
				return;
			for (int index = 0; index < GetRowTable().Rows.Count; ++index)
			{
				var name = SpaceStripper.StripSpaces(GetRowTable().Rows[index][0].StringValue);
				var choice = new AutoCompleteChoice(name, AutoCompleteChoiceType.EnumConstant, (int)AutoCompleteChoiceIconIndex, string.Empty, $@"<b>{name}</b> = {index}");
				choice.SetPreferred(true);
				choice.SetHidden(true);
				autoCompleteChoices.Add(choice);
			}
		}
		#endregion

		#region PERSIST TO XML (TYPICALLY NOT REQUIRED)
		public abstract string XmlTypeName { get; }
		/// <summary>
		/// Writes an element named by XmlTypeName with a Name attribute, a Description attribute
		/// only when one is set, and one Item per trimmed value; an empty list still writes an
		/// empty Items element.
		/// </summary>
		public void SaveToXml(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement(XmlTypeName);
			XmlFormatter.WriteAttribute(writer, "Name", InstanceName);
			if (!string.IsNullOrEmpty(Description))
				XmlFormatter.WriteAttribute(writer, "Description", Description);
			writer.WriteStartElement("Items");
			{
				foreach (var item in GetItemValues())
				{
					writer.WriteStartElement("Item");
					XmlFormatter.WriteAttribute(writer, "Value", item);
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
		/// <summary>
		/// The Name attribute is applied only when present and different ignoring case; on import
		/// with a symbol table it is first made unique through GetUniqueName. Each non-empty Item
		/// value is appended as a new row, and existing rows are not cleared first.
		/// </summary>
		public void LoadFromXml(System.Xml.XmlReader reader, XmlReadContext session, Storage.ObjectDefinition symbolTable)
		{
			XmlFormatter.ReadSimpleElement(reader, XmlTypeName,
				reader =>
				{
					var name = reader.GetAttribute("Name");
					if (!string.IsNullOrEmpty(name))
					{
						if (!StringExtensions.IsSameIgnoreCaseAlt(InstanceName, name))
						{
							if ((session.GetImportMode() == XmlReadContext.ImportMode.Import) && (symbolTable != null))
								InstanceName = symbolTable.GetUniqueName(name, false);
							else
								InstanceName = name;
						}
					}
					var desc = reader.GetAttribute("Description");
					if (!string.IsNullOrEmpty(desc))
						Description = desc;
				},
				reader =>
				{
					return XmlFormatter.ReadSimpleElement(reader, "Items", null,
					reader =>
					{
						return XmlFormatter.ReadSimpleElement(reader, "Item", reader =>
						{
							var value = reader.GetAttribute("Value");
							if (!string.IsNullOrEmpty(value))
								GetRowTable().Rows.AddNew()[0].StringValue = value;
						}, null);
					});
				});
		}
		#endregion

		#region OBSOLETE OR INTERNAL ONLY
		/// <summary>
		/// Base lists report neither numbering flag; ListObject overrides both to true.
		/// </summary>
		public virtual bool IsANumberedList { get => false; }
		public virtual bool RowNumbersAreZeroBased { get => false; }
		#endregion
	}
}

namespace Storage
{
	class ListObject : ObjectList
	{
		/// <summary>
		/// Serves as the XML element name through XmlTypeName.
		/// </summary>
		internal const string StringListTypeName = "StringList";
		public ListObject(StringListProperty listProperty, string name) : base(listProperty, name) {
		}

		protected override string ListTypeDescription => "Strings";
		public override Dorvetec.ListType ListType => Dorvetec.ListType.String;
		public override string ItemTypeName()
		{
			return "String List";
		}
		protected internal override AutoCompleteChoiceType AutoCompleteChoiceType => AutoCompleteChoiceType.StringList;
		protected internal override ValueKind AutoCompleteChoiceIconIndex => ValueKind.Value38;
		public override string XmlTypeName => StringListTypeName;
		/// <summary>
		/// Only the string list reports itself as numbered, with row numbers starting at zero.
		/// </summary>
		public override bool IsANumberedList => true;
		public override bool RowNumbersAreZeroBased => true;
	}
	class NodeList2 : ObjectList
	{
		/// <summary>
		/// Serves as the XML element name through XmlTypeName.
		/// </summary>
		internal const string NodeListTypeName = "NodeList";
		public NodeList2(NodeListProperty listProperty, string name) : base(listProperty, name) {
		}

		protected override string ListTypeDescription => "Nodes";
		public override Dorvetec.ListType ListType => Dorvetec.ListType.Node;
		public override string ItemTypeName()
		{
			return "Node List";
		}
		protected internal override AutoCompleteChoiceType AutoCompleteChoiceType => AutoCompleteChoiceType.NodeList;
		protected internal override ValueKind AutoCompleteChoiceIconIndex => ValueKind.Value40;
		public override string XmlTypeName => NodeListTypeName;
	}
	class ObjectList2 : ObjectList
	{
		/// <summary>
		/// Serves as the XML element name through XmlTypeName.
		/// </summary>
		internal const string ObjectListTypeName = "ObjectList";
		public ObjectList2(ObjectListProperty listProperty, string name) : base(listProperty, name) {
		}

		protected override string ListTypeDescription => "Objects";
		public override Dorvetec.ListType ListType => Dorvetec.ListType.Object;
		public override string ItemTypeName()
		{
			return "Object List";
		}
		protected internal override AutoCompleteChoiceType AutoCompleteChoiceType => AutoCompleteChoiceType.ObjectList;
		protected internal override ValueKind AutoCompleteChoiceIconIndex => ValueKind.Value39;
		public override string XmlTypeName => ObjectListTypeName;
	}
}

namespace Definitions
{
	class TransporterList : ObjectList
	{
		/// <summary>
		/// Serves as the XML element name through XmlTypeName.
		/// </summary>
		internal const string TransporterListTypeName = "TransporterList";
		public TransporterList(TransporterListProperty listProperty, string name) : base(listProperty, name) {
		}

		protected override string ListTypeDescription => "Transporters";
		public override Dorvetec.ListType ListType => Dorvetec.ListType.Transporter;
		public override string ItemTypeName()
		{
			return "Transporter List";
		}
		protected internal override AutoCompleteChoiceType AutoCompleteChoiceType => AutoCompleteChoiceType.TransporterList;
		protected internal override ValueKind AutoCompleteChoiceIconIndex => ValueKind.Value41;
		public override string XmlTypeName => TransporterListTypeName;
	}
}
