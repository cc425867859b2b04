/*
 * Holds one default value for a state index, kept in a DefaultIndexCollection that derives the
 * item's dimension from its position. A property grid edits the value as one string through a
 * delegated getter and setter. The item saves and loads itself as a DefaultIndex XML element, and
 * the collection supplies the index on write and adds each item it reads.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using GalteZa;
using PropertyGrid;
using Localization;
using PropertyGrid2;
using Definitions;
using Xml;
using Bindings;
using Properties2;
namespace Bindings
{
    internal class DefaultIndex : IGridObject, IStatePropertyDefaultIndex
    { // Define Element Class

        /// <summary>
        /// Owning list; it is used only to compute Dimension, so the item must be in this list for
        /// that number to mean anything.
        /// </summary>
        private readonly DefaultIndexCollection collection;
        private string defaultIndexValue;
        // Schema Element constants: 
        private const string ElementName = "DefaultIndex";
        public DefaultIndex(DefaultIndexCollection y)
        {
            this.collection = y;
        }
        public int Dimension
        {
            // This is the item's one-based position: the second item gives 2, and an item not in
            // the list gives IndexOf's -1 plus 1, which is 0.
            get
            {
                return collection.IndexOf(this) + 1;
            }
        }
        public string DefaultIndexValue
        {
            get { return this.defaultIndexValue; }
            set { this.defaultIndexValue = value; }
        }
        public string GetGridObjectClassName()
        {
            return "Default Index Value";
        }
        public string GetGridObjectDescription()
        {
            return "The default value for some state index";
        }

        public string GetGridObjectInstanceName()
        {
            return "Default Index Value";
        }
        /// <summary>
        /// Finds or creates the General category node in y and appends one editable entry under it.
        /// Reads and writes go through GetValue and SetValue, so grid edits land directly in
        /// DefaultIndexValue. The method returns the same list it was given.
        /// </summary>
        public TreeItemList GetGridPropertyItemList(TreeItemList y, ObjectDefinition z)
        {
            TreeItem aa = y.FindOrAdd(ResourceStrings.CategoryName_General);

            y.Add(new TreeItem(ResourceStrings.PropertyDefaultValueName(), aa, (object)(this.DefaultIndexValue),
                (object)(this.DefaultIndexValue), Dorvetec.PropertyGridFeel.edit, ResourceStrings.PropertyDefaultValueDefaultIndexDescription(),
                new DelegatedProperty<string>(new Func<string>(this.GetValue), new Action<string>(this.SetValue))));
                return y;
        }
        /// <summary>
        /// aa is the zero-based position from the collection's write loop, so the first item is
        /// written with Index 0 although its Dimension is 1. Value is left out when empty.
        /// </summary>
        public void WriteXml(XmlWriter y, ItemsDocumentWriter z, int aa)
        {
            y.WriteStartElement(ElementName);
            XmlFormatter.WriteIntAttribute(y, "Index", aa);
            XmlFormatter.WriteAttributeIfNotEmpty(y, "Value", this.DefaultIndexValue);
            y.WriteEndElement();
        }
        public bool ReadXml(XmlReader y, XmlReadContext z)
        {
            return XmlFormatter.ReadSimpleElement(y, ElementName, new XmlFormatter.ReadAttributesHandler(this.ReadAttributes), null);
        }

        /// <summary>
        /// Builds an item only when the reader is on a DefaultIndex element and returns null
        /// otherwise. The new item is not added to aa here; the caller does that.
        /// </summary>
        public static DefaultIndex ReadFrom(XmlReader y, XmlReadContext z, DefaultIndexCollection aa)
        {
            if (y.Name == DefaultIndex.ElementName)
            {
                DefaultIndex ab = new DefaultIndex(aa);
                ab.ReadXml(y, z);
                return ab;
            }
            else     
                return null;
        }

        public override string ToString()
        {
            // The second item with value "x" shows "2 : x", and a null value shows "2 : ".
            return
                $"{this.Dimension} : {this.DefaultIndexValue ?? string.Empty}";
        }

        private string GetValue()
        {
            return this.DefaultIndexValue;
        }

        private void SetValue(string y)
        {
            this.DefaultIndexValue = y;
        }

        private void ReadAttributes(XmlReader y)
        {
            XmlFormatter.ReadBoolAttribute(y, "Value", new Action<string>(this.SetDefaultIndexValue));
        }

        private void SetDefaultIndexValue(string y)
        { this.DefaultIndexValue = y; }
    } // End of DefaultIndex class
} // End of namespace
