/*
 * Represents an add-in parameter that keeps a reference to the ExperimentControl it belongs to, so
 * list-value lookups pass the add-in both that control and the parameter. Parameters are created
 * either by the add-in through ControlParametersContext.DefineParameter or, on restore, by
 * ReadParameter.
 */
using System.Collections.Generic;
using System.Xml;

using GalteZa;
using GalteZa.Extensions;

using Localization;
using Xml;

namespace App.Experiments
{
    internal class ExperimentParameter2 : ExperimentParameterBase
    {
        internal ExperimentParameter2(ExperimentControl control, string name, ExperimentParameterType type, string category, string description)
            : base(name, type, category, description)
        {
            m_control = control;
        }

        private ExperimentParameter2(ExperimentControl control)
        {
            m_control = control;
        }

        internal ExperimentControl GetControl()
        {
            return m_control;
        }

        protected override IEnumerable<string> GetParameterListValuesFromAddIn(IExperimentationAddIn addIn)
        {
            return addIn.GetControlParameterListValues(m_control, this);
        }

        /// <summary>
        /// Only a parameter element is read. The parameter is built with the private constructor,
        /// filled by ReadXml, and appended to the control's list. Any other element gives null,
        /// which the caller treats as not handled.
        /// </summary>
        internal static ExperimentParameter2 ReadParameter(System.Xml.XmlReader reader, XmlReadContext readContext, ExperimentControl control)
        {
            if (reader.Name == ParameterElementName)
            {
                var parameter = new ExperimentParameter2(control);
                parameter.ReadXml(reader);
                control.GetParameterList().Add(parameter);
                return parameter;
            }
            return null;
        }

        private ExperimentControl m_control;
    }
}
