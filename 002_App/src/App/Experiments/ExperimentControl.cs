/*
 * Represents one experiment control that is backed either by a model property definition or by a
 * grid data importer, and each constructor sets exactly one of the two. The control's type and
 * possible values are worked out from the runtime class of the property, and the importer case
 * maps to an individual selection among configurations. The control holds scenario-generation
 * settings (include flag, minimum, maximum, levels) and a list of add-in parameters that the
 * add-in context or the XML restore path fills. The control also exposes these values to the
 * property grid, and it writes them to XML and reads them back into a control that already exists
 * in the experiment, which ReadControl finds by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Xml;

using GalteZa;
using GalteZa.Extensions;

using Dorvetec;
using App.Collections;
using Bindings;
using ComponentExtensions;
using Definitions;
using Experimentation;
using Localization;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Storage;
using Xml;
using EnumProperty = Storage.EnumProperty;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace App.Experiments
{
    internal class ExperimentControl : IExperimentControl, IExperimentParameters, IGridObject
    {
        /// <summary>
        /// These start equal to the DEFAULT_ constants below, and ShouldWriteScenario compares
        /// against those constants, so an untouched control writes no ScenarioGeneration element.
        /// </summary>
        private double m_minimumValue = 0;
        private double m_maximumValue = 1;
        private int m_levels = 2;
        private bool m_include = false;

        private const string CONTROL = "Control";
        private const string SCENARIO_GENERATION = "ScenarioGeneration";
        private const double DEFAULT_MINIMUM_VALUE = 0.0;
        private const double DEFAULT_MAXIMUM_VALUE = 1.0;
        private const int DEFAULT_LEVELS = 2;

        /// <summary>
        /// Property-backed control: m_importer stays null, and every member that checks both fields
        /// tests m_property first.
        /// </summary>
        internal ExperimentControl(PropertyDefinition property, Experiment2 experiment)
        {
            m_property = property;
            m_importer = null;
            m_experiment = experiment;
        }
        /// <summary>
        /// Importer-backed control: with m_property null, Type reports IndividualSelection and
        /// PossibleValues lists "[Default]" followed by the importer's configuration names.
        /// </summary>
        internal ExperimentControl(GridDataImporter importer, Experiment2 experiment)
        {
            m_importer = importer;
            m_property = null;
            m_experiment = experiment;
        }

        public bool GetInclude()
        {
            return m_include;
        }

        public void SetInclude(bool value)
        {
            m_include = value;
        }

        public double GetMinimumValue()
        {
            return m_minimumValue;
        }

        public void SetMinimumValue(double value)
        {
            m_minimumValue = value;
        }

        public double GetMaximumValue()
        {
            return m_maximumValue;
        }

        public void SetMaximumValue(double value)
        {
            m_maximumValue = value;
        }

        public int GetLevels()
        {
            return m_levels;
        }

        public void SetLevels(int value)
        {
            m_levels = value;
        }

        /// <summary>
        /// Choice and String controls never support a range. Real numbers support one unless the
        /// property is a state reference or an expression definition. Individual selections need at
        /// least two possible values, and a null PossibleValues makes the lifted comparison false.
        /// </summary>
        public bool SupportsRange()
        {
            switch (Type)
            {
                case ExperimentControlType.RealNumber:
                    return !(m_property is IStateReferencePropertyDefinition) && !(m_property is IExpressionPropertyDefinition);
                case ExperimentControlType.IntegerNumber:
                case ExperimentControlType.Binary:
                    return true;
                case ExperimentControlType.IndividualSelection:
                    return PossibleValues?.Length >= 2;
                default:
                    return false;
            }
        }

        public string DefaultValueString
        {
            get
            {
                // The property's own default string wins; an importer control reports the same
                // "[Default]" entry that heads its PossibleValues.
                if (m_property != null)
                    return m_property.DefaultString;
                if (m_importer != null)
                    return "[Default]";
                return string.Empty;
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        public string Name
        {
            get
            {
                if (m_property != null)
                    return m_property.Name;
                if (m_importer != null)
                    return m_importer.Name;
                return string.Empty;
            }
        }

        #region IExperimentControl implementation

        public ExperimentControlType Type
        {
            // The order of checks matters because the first matching property class wins. A
            // numeric property whose data type is neither Real nor Integer falls through, and a
            // property control of any other class ends at String, since m_importer is null.
            get
            {
                if (m_property is EnumProperty)
                    return ExperimentControlType.Choice;
                if (m_property is BehaviorProperty)
                    return ExperimentControlType.IndividualSelection;
                if (m_property is BooleanPropertyDefinition)
                    return ExperimentControlType.Binary;
                if (m_property is NumericProperty numericProperty)
                {
                    if (numericProperty.GetDataType() == DorvetecEnums.NumericDataType.Real)
                        return ExperimentControlType.RealNumber;
                    else if (numericProperty.GetDataType() == DorvetecEnums.NumericDataType.Integer)
                        return ExperimentControlType.IntegerNumber;
                }

                if (m_importer != null)
                    return ExperimentControlType.IndividualSelection;

                return ExperimentControlType.String;
            }
        }

        public string[] PossibleValues
        {
            get
            {
                // Boolean and behavior properties take their values from the experiment's model as
                // a Storage.ObjectDefinition. Numeric and string controls get null here.
                if (m_property is EnumProperty enumProperty)
                    return enumProperty.ListValues();
                if (m_property is BehaviorProperty behaviorProperty)
                    return ((PropertyDefinition)behaviorProperty).GetValues(m_experiment.Model as Storage.ObjectDefinition);
                if (m_property is BooleanPropertyDefinition property)
                    return ((PropertyDefinition)property).GetValues(m_experiment.Model as Storage.ObjectDefinition);
                if (m_importer != null)
                {
                    // The array holds one more slot than there are configurations. For example,
                    // three configurations give a length of 4: "[Default]" at index 0 and the
                    // names at 1 to 3, in enumeration order.
                    var strings = new string[m_importer.GetConfigurations().Count + 1];
                    strings[0] = "[Default]";
                    int index = 1;
                    foreach (ImporterConfiguration configuration in m_importer.GetConfigurations())
                    {
                        strings[index] = configuration.GetConfigurationName();
                        index++;
                    }
                    return strings;
                }
                return null;
            }
        }

        public IExperiment Experiment => this.m_experiment;

        public IExperimentParameters Parameters => this;

        #endregion

        #region IExperimentParameters implementation

        public IExperimentParameter this[string name]
        {
            get
            {
                // Null and empty names are rejected before searching. The match ignores case
                // through IsSameIgnoreCaseAlt, and List.Find gives null when no parameter matches.
                if (name == null) { throw new System.ArgumentNullException(nameof(name)); }
                if (name.Length == 0) { throw new System.ArgumentException(NameValidator.EmptyNameMessage, nameof(name)); }
                return this.GetParameterList().Find(x => { return StringExtensions.IsSameIgnoreCaseAlt(x.Name, name); });
            }
        }

        public int Count => GetParameterList().Count;

        public IExperimentParameter this[int index] => GetParameterList()[index];

        /// <summary>
        /// Both enumerators walk the same list that GetParameterList returns, so adding or clearing
        /// through that list changes what enumeration yields.
        /// </summary>
        public IEnumerator<IExperimentParameter> GetEnumerator()
        {
            return m_parameters.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_parameters.GetEnumerator();
        }

        public List<IExperimentParameter> GetParameterList()
        {
            return m_parameters;
        }

        /// <summary>
        /// Filled by ControlParametersContext.DefineParameter and by
        /// ExperimentParameter2.ReadParameter, and emptied by
        /// ControlParametersContext.SyncControlParameters before the add-in defines its parameters
        /// again.
        /// </summary>
        private List<IExperimentParameter> m_parameters = new List<IExperimentParameter>();
        #endregion

        #region grid implementation

        public string GetGridObjectClassName()
        {
            if (m_property != null)
                return ResourceStrings.ExperimentControlName();
            if (m_importer != null)
                return ResourceStrings.ExperimentImportDataConnectorName();
            return string.Empty;
        }

        public string GetGridObjectDescription()
        {
            if (m_property != null)
                return ResourceStrings.ExperimentControlDescription();
            if (m_importer != null)
                return ResourceStrings.ExperimentImportDataConnectorDescription();
            return string.Empty;
        }

        public string GetGridObjectInstanceName()
        {
            return Name;
        }

        /// <summary>
        /// Builds the grid rows: a category for the control, a hidden description row, a hidden
        /// units row for numeric properties whose unit type resolves, and then one row per add-in
        /// parameter, but only when the experiment has an add-in. Rows are appended to the list
        /// passed in, which is also returned.
        /// </summary>
        public TreeItemList GetGridPropertyItemList(TreeItemList list, Bindings.ObjectDefinition context)
        {
            //create a element for the control
            if (m_property != null)
            {
                TreeItem controlCategoryItem = TreeItem.Create(m_property.Name,
                    m_property.DisplayName, null, m_property.Description, true);
                list.Add(controlCategoryItem);

                TreeItem descriptionItem = new TreeItem(ResourceStrings.PropertyDescriptionName(), controlCategoryItem,
                    m_property.Description,
                    null, PropertyGridFeel.none, m_property.Description,
                    new DelegatedProperty<string>(GetPropertyDescription, null, null, null, null, null, null, null, null));
                descriptionItem.SetHidden(true);
                list.Add(descriptionItem);

                if (m_property is NumericProperty numericProperty)
                {
                    // If ResolveUnitType throws, the error is traced and dimension keeps its
                    // default value, which skips the units row below rather than failing the whole
                    // grid.
                    DorvetecEnums.UnitType dimension = default(DorvetecEnums.UnitType);
                    try
                    {
                        dimension = numericProperty.ResolveUnitType(null);
                    }
                    catch(Exception e)
                    {
                        Trace.TraceError($"Exception getting unit type for experiment control {numericProperty.Name}. Message: {e.Message}. Stack trace: {e.StackTrace}");
                    }
                    int units = numericProperty.GetDefaultUnitSubType();
                    if (dimension != default(DorvetecEnums.UnitType))
                    {
                        TreeItem gridPropertyItem = new TreeItem(ResourceStrings.Units(),
                            controlCategoryItem, UnitConversions.UnitName(dimension, units),
                            UnitConversions.UnitName(dimension, units),
                            PropertyGridFeel.none, "",
                            new DelegatedProperty<string>(() => UnitConversions.UnitName(dimension, units), null, null, null, null, null, null, null, null));
                        gridPropertyItem.SetHidden(true);
                        list.Add(gridPropertyItem);
                    }
                }
            }
            else
            {
                // The importer category is named after the control of the first parameter. It
                // stays empty when there are no parameters or when the first one is not an
                // ExperimentParameter2.
                string controlName = string.Empty;
                if (GetParameterList().Count > 0)
                    controlName = (GetParameterList().FirstOrDefault() as ExperimentParameter2)?.GetControl().Name ?? string.Empty;
                TreeItem categoryItem = TreeItem.Create(controlName, null, null, null, true);
                list.Add(categoryItem);

                TreeItem descriptionItem = new TreeItem(ResourceStrings.PropertyDescriptionName(), categoryItem,
                    m_importer.Description,
                    null, PropertyGridFeel.none, m_importer.Description,
                    new DelegatedProperty<string>(GetImporterDescription, null, null, null, null, null, null, null, null));
                descriptionItem.SetHidden(true);
                list.Add(descriptionItem);
            }
            //go through the parameters
            if (m_experiment.GetAddIn() != null)
            {
                // This name, in the form "<add-in name> - Parameters", is also the prefix for the
                // nested categories built at the FindOrAdd call below.
                string globalCategoryName = $"{m_experiment.GetAddInName()} - Parameters";
                TreeItem parametersItem = TreeItem.Create(globalCategoryName, null, null, "These parameters are specified by the selected add-in", true);

                list.Add(parametersItem);
                foreach (IExperimentParameter parameter in this.GetParameterList())
                {
                    PropertyGridFeel feel = PropertyGridFeel.edit;
                    // List parameters get the list feel, and their drop-down entries come from
                    // ParameterValueProperty.DisplayedValuesNeeded. Every other parameter is
                    // edited as free text.
                    if (parameter.Type == ExperimentParameterType.List)
                        feel = PropertyGridFeel.list;
                    ExperimentParameter2 prop = parameter as ExperimentParameter2;
                    TreeItem categoryItem = parametersItem;
                    // A parameter's own display name, if not empty, nests it under "global
                    // category/display name" instead of the shared parameters category.
                    string categoryName = prop.GetDisplayName();
                    if (!string.IsNullOrEmpty(categoryName))
                        categoryItem = list.FindOrAdd(globalCategoryName + "/" + categoryName);

                    // Edits made through this row go through ParameterValueProperty, so the add-in
                    // validates a new value before it is stored and is told after the change.
                    TreeItem item = new TreeItem(prop.Name, categoryItem, prop.Value, null,
                                    feel, prop.GetDescription(), new ParameterValueProperty(prop, m_experiment.GetAddIn()));
                    list.Add(item);
                }
            }

            return list;
        }

        #endregion

        #region Xml save/restore

        /// <summary>
        /// Writes a Control element carrying the Name attribute. A ScenarioGeneration child is
        /// written only when some setting differs from its default, and within it the range
        /// attributes are written only for Real and Integer controls. A Parameters child is written
        /// only when the list is not empty.
        /// </summary>
        internal void WriteXml(System.Xml.XmlWriter writer, ItemsDocumentWriter saveContext)
        {
            writer.WriteStartElement(ExperimentControl.CONTROL);
            XmlFormatter.WriteAttribute(writer, "Name", Name);
            if (ShouldWriteScenario())
            {
                writer.WriteStartElement(ExperimentControl.SCENARIO_GENERATION);
                XmlFormatter.WriteBoolAttributeIfTrue(writer, "Include", GetInclude());
                if (this.Type == ExperimentControlType.RealNumber)
                {
                    XmlFormatter.WriteDoubleAttribute(writer, "MinimumValue", GetMinimumValue(), DEFAULT_MINIMUM_VALUE);
                    XmlFormatter.WriteDoubleAttribute(writer, "MaximumValue", GetMaximumValue(), DEFAULT_MAXIMUM_VALUE);
                    XmlFormatter.WriteIntAttributeIfChanged(writer, "Levels", GetLevels(), DEFAULT_LEVELS);
                }
                else if (this.Type == ExperimentControlType.IntegerNumber)
                {
                    // Integer controls store the range as ints, so the cast truncates toward zero;
                    // for example, a minimum of 2.7 is written as 2.
                    XmlFormatter.WriteIntAttributeIfChanged(writer, "MinimumValue", (int)GetMinimumValue(), (int)DEFAULT_MINIMUM_VALUE);
                    XmlFormatter.WriteIntAttributeIfChanged(writer, "MaximumValue", (int)GetMaximumValue(), (int)DEFAULT_MAXIMUM_VALUE);
                    XmlFormatter.WriteIntAttributeIfChanged(writer, "Levels", GetLevels(), DEFAULT_LEVELS);
                }
                writer.WriteEndElement();
            }
            var parameters = m_parameters;
            if (parameters.Count > 0)
            {
                writer.WriteStartElement("Parameters");
                parameters.ForEach(x => (x as ExperimentParameter2).WriteXml(writer));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// True when any scenario setting differs from its default. For example, Include false,
        /// minimum 0, maximum 5 and levels 2 give true because the maximum is not 1.
        /// </summary>
        bool ShouldWriteScenario()
        {
            if (GetInclude() || GetMinimumValue() != DEFAULT_MINIMUM_VALUE || GetMaximumValue() != DEFAULT_MAXIMUM_VALUE || GetLevels() != DEFAULT_LEVELS)
                return true;

            return false;
        }

        /// <summary>
        /// Reads the children of a Control element. Range values are applied only when the
        /// control's current Type is Real or Integer, so the property must already resolve to its
        /// type at restore time. Each element inside Parameters is handed to
        /// ExperimentParameter2.ReadParameter, which appends to this control's list.
        /// </summary>
        private bool OnRestoreXml(System.Xml.XmlReader reader, XmlReadContext readContext)
        {
            return XmlFormatter.ReadSimpleElement(reader, ExperimentControl.CONTROL, null, (XmlReader cxtReader) => {
                if (XmlFormatter.ReadSimpleElement(cxtReader, ExperimentControl.SCENARIO_GENERATION,
                    (XmlReader _reader) =>
                {
                    XmlFormatter.ReadBoolAttribute(_reader, "Include", (bool value) => { SetInclude(value); });
                    //just check the type when setting the values.
                    if (this.Type == ExperimentControlType.RealNumber || this.Type == ExperimentControlType.IntegerNumber)
                    {
                        XmlFormatter.ReadBoolAttribute(_reader, "MinimumValue", (double value) => { SetMinimumValue(value); });
                        XmlFormatter.ReadBoolAttribute(_reader, "MaximumValue", (double value) => { SetMaximumValue(value); });
                        XmlFormatter.ReadBoolAttribute(_reader, "Levels", (int value) => { SetLevels(value); });
                    }
                }, null))
                    return true;
                //and get the parameters
                if (XmlFormatter.ReadSimpleElement(cxtReader, "Parameters", null,
                    (XmlReader _cxt) => { return ExperimentParameter2.ReadParameter(_cxt, readContext, this) != null; }))
                    return true;
                return false;
            });
        }

        /// <summary>
        /// Acts only when the reader is positioned on a Control element. It looks up an existing
        /// control in the experiment by the Name attribute and restores into it. Null comes back
        /// when the element name differs or when no control of this class has that name, so saved
        /// settings for controls missing from the experiment are not applied.
        /// </summary>
        internal static ExperimentControl ReadControl(System.Xml.XmlReader reader, XmlReadContext readContext, Experiment2 experiment)
        {
            if (reader.Name == ExperimentControl.CONTROL)
            {
                string controlName = reader.GetAttribute("Name");
                ExperimentControl control = ((IExperiment)experiment).Controls[controlName] as ExperimentControl;
                if (control != null)
                {
                    control.OnRestoreXml(reader, readContext);
                    return control;
                }
            }
            return null;
        }

        #endregion

        private string GetPropertyDescription()
        {
            return m_property.Description;
        }

        private string GetImporterDescription()
        {
            return m_importer.Description;
        }

        #region Grid Property Handlers
        /// <summary>
        /// Grid adapter for a single add-in parameter. It reads and writes the parameter's string
        /// value, and it involves the add-in for validation, change notification and list values.
        /// </summary>
        private class ParameterValueProperty : IGridPropertyItem
        {
            public ParameterValueProperty(ExperimentParameter2 parameter, IExperimentationAddIn addIn)
            {
                m_parameter = parameter;
                m_addIn = addIn;
            }

            public void SetProperty(object value)
            {
                // A value that is not a string is stored as null by the as cast. The add-in is
                // notified only after the new value has been assigned.
                m_parameter.Value = value as string;
                m_addIn.ControlParameterValueChanged(m_parameter.GetControl(), m_parameter);
            }

            public object GetProperty()
            {
                return m_parameter.Value;
            }

            public bool ValidateProperty(object value, ref string message)
            {
                // The add-in decides whether the value is accepted, and it can fill message with
                // the text the grid shows on rejection.
                return m_addIn.ControlParameterValueChanging(m_parameter.GetControl(), m_parameter, value.ToString(), ref message);
            }

            public bool HasValidator()
            {
                return true;
            }

            public System.Type PropertyType
            {
                get { return typeof(string); }
            }

            public bool IsVisible()
            {
                return true;
            }

            public bool IsEnabled()
            {
                return true;
            }

            public void SetEnabled(bool enabled)
            {
                return;
            }

            public System.Drawing.Color GetColor()
            {
                return Color.Empty;
            }

            public int ImageIndex()
            {
                return -1;
            }

            public string[] DisplayedValuesNeeded()
            {
                // Null here means there is no add-in; otherwise the add-in's list values are
                // copied into a new array.
                if (m_addIn == null)
                    return null;

                List<string> list = new List<string>(this.m_addIn.GetControlParameterListValues(m_parameter.GetControl(), m_parameter));
                return list.ToArray();
            }

            public string ErrorText => null;

            public IGridObjectCollection GetChildren()
            {
                return null;
            }

            private ExperimentParameter2 m_parameter;
            private IExperimentationAddIn m_addIn;
        }

        #endregion

        /// <summary>
        /// The constructors set exactly one of m_property and m_importer, and the members above
        /// branch on whichever one is non-null.
        /// </summary>
        private readonly PropertyDefinition m_property;
        private readonly GridDataImporter m_importer;
        private readonly Experiment2 m_experiment;
    }
}
