/*
 * Holds one key/value parameter of a ScriptObject that can be edited in the property grid and
 * stored as XML attributes. Every change goes through SetKey or SetValue, and both call the
 * owner's NotifyParametersChanged; this includes grid edits, which arrive through the private grid
 * delegates, and XML reads through ReadKey and ReadValue. GetGridPropertyItemList adds a Parameter
 * category with one Key row and one Value row bound to those delegates, and only the key row is
 * checked by ValidateKey.
 */
using System;
using System.Xml;

namespace Calendars
{
    internal class ScriptParameter : PropertyGrid2.IGridObject
    {
        /// <summary>
        /// Must be non-null before SetKey, SetValue or ValidateKey run, since all three call into
        /// it.
        /// </summary>
        public ScriptObject Owner;
        internal const string ParameterTypeName = "DataScriptParameter";
        /// <summary>
        /// Key and value start as empty strings rather than null when the one-argument constructor
        /// is used.
        /// </summary>
        private string parameterKey = string.Empty;
        private string parameterValue = string.Empty;

        public ScriptParameter(ScriptObject owner) => Owner = owner;

        public ScriptParameter(ScriptObject owner, string key, string value)
        {
            Owner = owner;
            parameterKey = key;
            parameterValue = value;
        }

        public string GetKey() => parameterKey;

        public void SetKey(string key)
        {
            parameterKey = key;
            Owner.NotifyParametersChanged();
        }

        public string GetValue() => parameterValue;

        public void SetValue(string value)
        {
            parameterValue = value;
            Owner.NotifyParametersChanged();
        }

        public override string ToString() => GetKey() + ", " + GetValue();

        public PropertyGrid.TreeItemList GetGridPropertyItemList(
            PropertyGrid.TreeItemList propertyItemList,
            Bindings.ObjectDefinition propertyBagDefinition)
        {
            // The category item becomes the parent of the key and value rows added below it.
            PropertyGrid.TreeItem parameterItem = PropertyGrid.TreeItem.Create("Parameter", Localization.ResourceStrings.CategoryName_Parameter, (PropertyGrid.TreeItem) null, (string) null, true);
            propertyItemList.Add(parameterItem);
            // The key row is bound to GetKeyForGrid, SetKeyFromGrid and ValidateKey, so a grid
            // edit is written through SetKey only after validation accepts it.
            propertyItemList.Add(new PropertyGrid.TreeItem(Localization.ResourceStrings.ImportScriptParametersRepeatGroupKeyDisplayName(), parameterItem, (object) this.GetKey(), (object) string.Empty, Dorvetec.PropertyGridFeel.none, Localization.ResourceStrings.ImportScriptParametersRepeatGroupKeyDescription(), (PropertyGrid2.IGridPropertyItem) new Properties2.DelegatedProperty<string>(new Func<string>(this.GetKeyForGrid), new Action<string>(this.SetKeyFromGrid), new PropertyGrid2.NameValidatorHandler<string>(this.ValidateKey), (Func<string[]>) null, (Func<string>) null, (Func<bool>) null, (Func<bool>) null, (Func<PropertyGrid2.IGridObjectCollection>) null, (Func<System.Drawing.Color>) null)));
            // The value row passes no validator, so any string, including an empty one, is
            // accepted.
            propertyItemList.Add(new PropertyGrid.TreeItem(Localization.ResourceStrings.ImportScriptParametersRepeatGroupValueDisplayName(), parameterItem, (object) this.GetValue(), (object) string.Empty, Dorvetec.PropertyGridFeel.none, Localization.ResourceStrings.ImportScriptParametersRepeatGroupValueDescription(), (PropertyGrid2.IGridPropertyItem) new Properties2.DelegatedProperty<string>(new Func<string>(this.GetValueForGrid), new Action<string>(this.SetValueFromGrid), (PropertyGrid2.NameValidatorHandler<string>) null, (Func<string[]>) null, (Func<string>) null, (Func<bool>) null, (Func<bool>) null, (Func<PropertyGrid2.IGridObjectCollection>) null, (Func<System.Drawing.Color>) null)));
            return propertyItemList;
        }

        public string GetGridObjectClassName() => "Parameter";

        public string GetGridObjectDescription() => "Parameter for a script.";

        public string GetGridObjectInstanceName() => "Parameter";

        internal void WriteXml(XmlWriter writer)
        {
            // Key and Value are written as attributes named "Key" and "Value" through
            // XmlFormatter.
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "Key", this.GetKey());
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "Value", this.GetValue());
        }

        internal void ReadXml(XmlReader reader)
        {
            // Values read here go through SetKey and SetValue, so loading a parameter also
            // notifies the owner once for each attribute that is delivered.
            Xml.XmlFormatter.ReadBoolAttribute(reader, "Key", new Action<string>(this.ReadKey));
            Xml.XmlFormatter.ReadBoolAttribute(reader, "Value", new Action<string>(this.ReadValue));
        }

        private string GetKeyForGrid() => this.GetKey();

        private void SetKeyFromGrid(string key) => this.SetKey(key);

        /// <summary>
        /// Rejects a null or empty key. It also rejects a key that differs from the current one and
        /// is already present in the owner's property bag values. For example, if this parameter is
        /// "rate" and another is "speed", entering "speed" fails, while re-entering "rate" passes
        /// because it equals the current key. The comparison with the current key is ordinal and
        /// case-sensitive.
        /// </summary>
        private bool ValidateKey(string key, ref string error)
        {
            if (string.IsNullOrEmpty(key))
            {
                error = Localization.ResourceStrings.ErrorDataScriptValuelessParameterKey();
                return false;
            }
            string existingValue;
            if (!string.Equals(key, this.GetKey()) && this.Owner.GetPropertyBagValues((Bindings.ObjectInstance) null).TryGetValue(key, out existingValue))
            {
                // The duplicate message is formatted with the owner's name first and the offending
                // key second.
                error = string.Format(Localization.ResourceStrings.ErrorDataScriptDuplicateParameterKeys(), (object) this.Owner.Name, (object) key);
                return false;
            }
            return true;
        }

        private string GetValueForGrid() => this.GetValue();

        private void SetValueFromGrid(string value) => this.SetValue(value);

        private void ReadKey(string key) => this.SetKey(key);

        private void ReadValue(string value) => this.SetValue(value);
    }
}
