using System;
using System.Xml;
using Bindings;
using ComponentExtensions;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Localization;
using Properties2;
using PropertyGrid;
using Xml;

namespace ModelElements
{
    /// <summary>
    /// Definition of a list state: its value is an item of one of the model's string lists. The
    /// run-time value is the item's index in the list; the initial value is kept as the item's
    /// text, so it survives reordering of the list.
    /// </summary>
    internal class ConveyorElement : StateVariableDefinition
    {
        private string stringListName = string.Empty;

        private string initialStateValue = string.Empty;

        public ConveyorElement(string name, bool readOnly, bool isPrivate)
            : base(name, readOnly, isPrivate, NumericDataType.Integer)
        {
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.ListStateClassName();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.ListStateClassDescription();
        }

        protected override bool SupportsUnitType => false;

        protected override bool SupportsDisplayFormat => false;

        /// <summary>
        /// A table column of a list state holds the item text.
        /// </summary>
        public override Type TableType => typeof(string);

        /// <summary>
        /// The name of the string list whose items are the state's values.
        /// </summary>
        public string StringListName
        {
            get { return stringListName; }
            set
            {
                stringListName = value ?? string.Empty;
                SyncInitialIndex();
                RaisePropertyChanged(ResourceStrings.ListStatePropertyNameStringListName());
            }
        }

        /// <summary>
        /// The item of the list the state starts with; empty for the first item.
        /// </summary>
        public string InitialStateValue
        {
            get { return initialStateValue; }
            set
            {
                initialStateValue = value ?? string.Empty;
                SyncInitialIndex();
                RaisePropertyChanged(ResourceStrings.StatePropertyNameInitialStateValue());
            }
        }

        /// <summary>
        /// The string list named by <see cref="StringListName"/> in the owning model, or null.
        /// </summary>
        public ObjectList GetStringList()
        {
            Storage.ObjectDefinition model = GetOwner() as Storage.ObjectDefinition;
            if (model == null || string.IsNullOrEmpty(stringListName))
                return null;
            ObjectList list = model.FindElement(stringListName, false);
            return list != null && list.ListType == Dorvetec.ListType.String ? list : null;
        }

        /// <summary>
        /// The items of the referenced list, the values the state can take.
        /// </summary>
        public override string[] GetListValues()
        {
            ObjectList list = GetStringList();
            return list == null ? Array.Empty<string>() : list.GetItemValues();
        }

        /// <summary>
        /// The index of the initial item in the list; -1 when the list or the item is not found.
        /// </summary>
        public int GetInitialIndex()
        {
            string[] items = GetListValues();
            if (string.IsNullOrEmpty(initialStateValue))
                return items.Length > 0 ? 0 : -1;
            for (int i = 0; i < items.Length; i++)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(items[i], initialStateValue))
                    return i;
            }
            return -1;
        }

        public string GetInitialStateValueError()
        {
            if (string.IsNullOrEmpty(stringListName))
                return null;
            if (GetStringList() == null)
                return ResourceStrings.ErrorBadListReference();
            if (!string.IsNullOrEmpty(initialStateValue) && GetInitialIndex() < 0)
                return ResourceStrings.ErrorBadListReference();
            return null;
        }

        /// <summary>
        /// Keeps the numeric initial value at the index of the initial item, so runs start there.
        /// </summary>
        private void SyncInitialIndex()
        {
            int index = GetInitialIndex();
            if (index >= 0 && Value != index)
                Value = index;
        }

        public override TreeItemList GetGridPropertyItemList(TreeItemList list, Bindings.ObjectDefinition definition)
        {
            base.GetGridPropertyItemList(list, definition);
            TreeItem parentItem = list.FindOrAdd(ResourceStrings.CategoryName_Value);
            // The numeric initial value of the base is replaced by the item of the list.
            list.RemoveAll((TreeItem item) => StringExtensions.IsSameIgnoreCaseAlt(item.DisplayName, ResourceStrings.StatePropertyNameInitialStateValue()));
            list.Add(new TreeItem(ResourceStrings.ListStatePropertyNameStringListName(), parentItem, StringListName, string.Empty, PropertyGridFeel.list, ResourceStrings.ListStatePropertyDescriptionStringListName(), new DelegatedProperty<string>(() => StringListName, value => StringListName = value, null, GetStringListNames, GetInitialStateValueError)));
            list.Add(new TreeItem(ResourceStrings.StatePropertyNameInitialStateValue(), parentItem, InitialStateValue, string.Empty, PropertyGridFeel.list, ResourceStrings.StatePropertyDescriptionInitialStateValue(), new DelegatedProperty<string>(() => InitialStateValue, value => InitialStateValue = value, null, GetListValues, null)));
            SortGridItems(list, definition);
            return list;
        }

        private string[] GetStringListNames()
        {
            Storage.ObjectDefinition model = GetOwner() as Storage.ObjectDefinition;
            if (model == null)
                return Array.Empty<string>();
            var names = new System.Collections.Generic.List<string>();
            foreach (ObjectList list in model.GetProcessHelper())
            {
                if (list.ListType == Dorvetec.ListType.String)
                    names.Add(list.Name);
            }
            return names.ToArray();
        }

        /// <summary>
        /// A change of the referenced list moves the initial index with its item.
        /// </summary>
        public override void UpdateForParentObjectListChange(ObjectList targetDescriptor, ChangeScope action)
        {
            if (targetDescriptor != null && StringExtensions.IsSameIgnoreCaseAlt(targetDescriptor.Name, stringListName))
                SyncInitialIndex();
            base.UpdateForParentObjectListChange(targetDescriptor, action);
        }

        public override void UpdateForParentObjectListTupleChange(ObjectList targetDescriptor, TableRow row, ChangeScope action)
        {
            if (targetDescriptor != null && StringExtensions.IsSameIgnoreCaseAlt(targetDescriptor.Name, stringListName))
                SyncInitialIndex();
            base.UpdateForParentObjectListTupleChange(targetDescriptor, row, action);
        }

        protected override void WriteXmlAttributes(XmlWriter writer, ItemsDocumentWriter context)
        {
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "StringListName", StringListName);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "InitialStringValue", InitialStateValue);
            base.WriteXmlAttributes(writer, context);
        }

        protected override void ReadXmlAttributes(XmlReader reader, XmlReadContext context)
        {
            XmlFormatter.ReadBoolAttribute(reader, "StringListName", delegate(string value)
            {
                stringListName = value ?? string.Empty;
            });
            XmlFormatter.ReadBoolAttribute(reader, "InitialStringValue", delegate(string value)
            {
                initialStateValue = value ?? string.Empty;
            });
            base.ReadXmlAttributes(reader, context);
        }
    }
}
