/*
 * Models experiment parameters, which have a name, a type, display text and a string value, and
 * stores them as XML elements named Parameter. The base class checks incoming values against the
 * parameter type and reads and writes the XML. The concrete subclass ties each parameter to an
 * Experiment2 and asks the experimentation add-in for the allowed choice values. ReadParameter
 * rebuilds a parameter from XML and appends it to the experiment's parameter list.
 * AddInInitializationContext first saves the current values by name, clears the list, and lets the
 * add-in redefine its parameters through DefineParameter. It then offers each saved value back
 * through the add-in's changing and changed hooks.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalteZa;
using GalteZa.Extensions;
using App.Experiments;
using ComponentExtensions;
using Experimentation;
using Xml;

#pragma warning disable 1591

namespace Localization
{
    /// <summary>
    /// Base class that holds the parameter state. Subclasses only supply the list of allowed values
    /// for Choice parameters.
    /// </summary>
    internal abstract class ExperimentParameterBase : GalteZa.IExperimentParameter
    {
        /// <summary>
        /// The same name is used when writing, when reading, and by ReadParameter to check that the
        /// reader is on a parameter element.
        /// </summary>
        protected const string ParameterElementName = "Parameter";

        private string _name;
        private GalteZa.ExperimentParameterType _type;
        private string _displayName;
        private string _description;
        private string _value;

        protected ExperimentParameterBase(string name, GalteZa.ExperimentParameterType type, string displayName, string description)
        {
            this._name = name;
            this._type = type;
            this._displayName = displayName;
            this._description = description;
        }

        /// <summary>
        /// Leaves every field null so that ReadXml can fill them in from the stored element.
        /// </summary>
        protected ExperimentParameterBase()
        {
        }

        public string Name => _name;

        public GalteZa.ExperimentParameterType Type => _type;

        public string Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }

        string GalteZa.IExperimentParameter.DisplayName => _displayName;

        string GalteZa.IExperimentParameter.Description => _description;

        /// <summary>
        /// Rejected input is ignored without an error, and the previous Value is kept. The original
        /// text is stored, not the parsed number. With NumberStyles.Any and the invariant culture,
        /// an Integer value of "1,000" is accepted and kept as "1,000", while "abc" leaves Value
        /// unchanged. Types other than Double, Integer and Choice never change Value here.
        /// </summary>
        internal void SetValidatedValue(string value, GalteZa.Extensions.IExperimentationAddIn experimentationAddIn)
        {
            switch (this.Type)
            {
                case GalteZa.ExperimentParameterType.Double:
                    double num1;
                    if (double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out num1))
                    {
                        this.Value = value;
                        break;
                    }
                    break;
                case GalteZa.ExperimentParameterType.Integer:
                    int num2;
                    if (int.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out num2))
                    {
                        this.Value = value;
                        break;
                    }
                    break;
                case GalteZa.ExperimentParameterType.Choice:
                    // A null list from the add-in rejects every Choice value.
                    IEnumerable<string> parameterListValues = this.GetParameterListValuesFromAddIn(experimentationAddIn);
                    if (parameterListValues != null)
                    {
                        foreach (string str2 in parameterListValues)
                        {
                            // Stores the caller's text, not the list entry, so its casing comes
                            // from the input.
                            if (StringExtensions.IsSameIgnoreCaseAlt(value, str2))
                            {
                                this.Value = value;
                                // This break leaves only the foreach, and the break after the loop
                                // leaves the switch.
                                break;
                            }
                        }
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes the element in the form &lt;Parameter Name="..."
        /// ParameterType="TypeName"&gt;value&lt;/Parameter&gt;, with the type given as its enum
        /// member name.
        /// </summary>
        internal void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(ParameterElementName);
            XmlFormatter.WriteAttribute(writer, "Name", this.Name);
            XmlFormatter.WriteAttribute(writer, "ParameterType", this.Type.ToString());
            writer.WriteString(this.Value);
            writer.WriteEndElement();
        }

        public string GetDisplayName()
        {
            return this._displayName;
        }

        public string GetDescription()
        {
            return this._description;
        }

        protected abstract IEnumerable<string> GetParameterListValuesFromAddIn(GalteZa.Extensions.IExperimentationAddIn experimentationAddIn);

        /// <summary>
        /// The attribute and body callbacks update this instance in place. The return value is
        /// whatever ReadSimpleElement reports.
        /// </summary>
        protected bool ReadXml(System.Xml.XmlReader reader)
        {
            return XmlFormatter.ReadSimpleElement(reader, ParameterElementName, this.ReadAttributes, this.ReadBody);
        }

        private void ReadAttributes(System.Xml.XmlReader reader)
        {
            string attribute = reader.GetAttribute("Name");
            // The stored name replaces the current one only when it is non-empty and differs by
            // more than letter case, so "rate" stored for a parameter named "Rate" keeps "Rate".
            if (!string.IsNullOrEmpty(attribute) && !StringExtensions.IsSameIgnoreCaseAlt(attribute, this.Name))
            {
                this._name = attribute;
            }
            // The type is parsed as an ExperimentParameterType and passed to SetType, because
            // _type has no setter.
            XmlFormatter.ReadEnumAttributeWithOptions<GalteZa.ExperimentParameterType>(reader, "ParameterType", true, SetType);
        }

        private void SetType(GalteZa.ExperimentParameterType type)
        {
            this._type = type;
        }

        private bool ReadBody(System.Xml.XmlReader reader)
        {
            // Only a text node counts as the body. Empty text leaves Value as it was but is still
            // reported as handled.
            if (reader.NodeType == XmlNodeType.Text)
            {
                string input = reader.ReadString();
                if (!string.IsNullOrEmpty(input))
                {
                    this.Value = input;
                }
                return true;
            }
            return false;
        }
    }
}

namespace App.Experiments
{
    /// <summary>
    /// Parameter bound to the Experiment2 it belongs to, which the add-in receives when asked for
    /// choice values.
    /// </summary>
    internal class ExperimentParameter : Localization.ExperimentParameterBase
    {
        private Experiment2 _experiment;

        internal ExperimentParameter(Experiment2 experiment, string name, GalteZa.ExperimentParameterType type, string displayName, string description)
          : base(name, type, displayName, description)
        {
            this._experiment = experiment;
        }

        /// <summary>
        /// Only ReadParameter uses this constructor. ReadXml then fills in the name, type and
        /// value.
        /// </summary>
        private ExperimentParameter(Experiment2 experiment)
        {
            this._experiment = experiment;
        }

        internal Experiment2 GetExperiment()
        {
            return this._experiment;
        }

        /// <summary>
        /// Passes both the owning experiment and this parameter, so the add-in can give different
        /// choices per experiment.
        /// </summary>
        protected override IEnumerable<string> GetParameterListValuesFromAddIn(GalteZa.Extensions.IExperimentationAddIn experimentationAddIn)
        {
            return experimentationAddIn.GetExperimentParameterListValues(this._experiment, this);
        }

        internal static ExperimentParameter ReadParameter(System.Xml.XmlReader reader, XmlReadContext context, Experiment2 experiment)
        {
            // Returns null without reading anything when the reader is not on a Parameter element.
            // Otherwise the parameter is added to the experiment's list whatever ReadXml returns.
            if (reader.Name == ParameterElementName)
            {
                ExperimentParameter parameter = new ExperimentParameter(experiment);
                parameter.ReadXml(reader);
                experiment.GetParameterList().Add(parameter);
                return parameter;
            }
            return null;
        }
    }
}

namespace Localization
{
    /// <summary>
    /// Context through which an experimentation add-in defines its experiment parameters.
    /// </summary>
    internal class AddInInitializationContext : GalteZa.Extensions.IExperimentationAddInInitializationContext
    {
        /// <summary>
        /// The add in
        /// </summary>
        private GalteZa.Extensions.IExperimentationAddIn addIn;
        /// <summary>
        /// The experiment
        /// </summary>
        private Experiment2 experiment;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddInInitializationContext" /> class.
        /// </summary>
        /// <param name="addIn">The add in.</param>
        /// <param name="experiment">The experiment.</param>
        internal AddInInitializationContext(GalteZa.Extensions.IExperimentationAddIn addIn, Experiment2 experiment)
        {
            this.addIn = addIn;
            this.experiment = experiment;
        }

        /// <summary>
        /// Lets the add-in redefine its parameters and restores the previously saved values.
        /// </summary>
        internal void Initialize()
        {
            // Values are keyed by parameter name. Dictionary.Add throws if two parameters in the
            // list share a name.
            Dictionary<string, string> savedValues = new Dictionary<string, string>();
            foreach (ExperimentParameter parameter in this.experiment.GetParameterList())
            {
                savedValues.Add(parameter.Name, parameter.Value);
            }
            // The list is cleared first so that the add-in's DefineParameter calls rebuild it from
            // nothing instead of adding duplicates.
            this.experiment.GetParameterList().Clear();
            this.addIn.Initialize(this);
            string str;
            foreach (ExperimentParameter parameter in this.experiment.GetParameterList())
            {
                // Newly defined names keep their default values. Saved values whose names the
                // add-in no longer defines are dropped.
                if (savedValues.TryGetValue(parameter.Name, out str))
                {
                    string error = null;
                    // The add-in can veto restoring a saved value. A vetoed parameter keeps the
                    // default from DefineParameter.
                    if (this.addIn.ExperimentParameterValueChanging((GalteZa.IExperiment)this.experiment, parameter, str, ref error))
                    {
                        // Type validation still applies, so a saved "abc" for an Integer parameter
                        // leaves the default in place.
                        parameter.SetValidatedValue(str, this.addIn);
                        this.addIn.ExperimentParameterValueChanged((GalteZa.IExperiment)this.experiment, parameter);
                    }
                }
            }
        }

        /// <summary>
        /// Defines the parameter.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="description">The description.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>IExperimentParameter.</returns>
        public GalteZa.IExperimentParameter DefineParameter(string name, GalteZa.ExperimentParameterType type, string displayName, string description, string defaultValue)
        {
            // The default value is assigned directly and does not go through SetValidatedValue.
            // Initialize later overwrites it with any saved value.
            GalteZa.IExperimentParameter parameter = new ExperimentParameter(this.experiment, name, type, displayName, description)
            {
                Value = defaultValue
            };
            this.experiment.GetParameterList().Add(parameter);
            return parameter;
        }
    }
}
