/*
 * Rebuilds a control's add-in parameter list while keeping earlier values. SyncControlParameters
 * records the current values by name and clears the list. It then calls the add-in's ControlAdded
 * with this context, during which the add-in calls DefineParameter to add fresh parameters, and it
 * finally re-applies each recorded value that the add-in accepts.
 */
using System.Collections.Generic;

using GalteZa;
using GalteZa.Extensions;

using App.Experiments;

namespace Localization
{
    internal class ControlParametersContext : IControlParametersDefinitionContext
    {
        private IExperimentationAddIn m_addIn;
        private ExperimentControl m_control;

        internal ControlParametersContext(IExperimentationAddIn addIn)
        {
            m_addIn = addIn;
        }

        internal void SyncControlParameters(IExperimentControl control)
        {
            // m_control must be set before ControlAdded runs, because DefineParameter attaches new
            // parameters to it.
            m_control = control as ExperimentControl;
            var priorValues = new Dictionary<string, string>();
            //save off the previous values
            foreach (ExperimentParameter2 parameter in m_control.GetParameterList())
            {
                // Values are keyed by parameter name, and Dictionary.Add throws ArgumentException
                // if two parameters share a name.
                priorValues.Add(parameter.Name, parameter.Value);
            }
            m_control.GetParameterList().Clear();
            //create the new ones
            m_addIn.ControlAdded(this);
            //go through and set the values
            foreach (ExperimentParameter2 parameter in m_control.GetParameterList())
            {
                // A parameter the add-in defines for the first time, or one whose old value the
                // add-in rejects, keeps the initial value given to DefineParameter.
                if (priorValues.TryGetValue(parameter.Name, out string value))
                {
                    string message = null;
                    if (m_addIn.ControlParameterValueChanging(m_control, parameter, value, ref message))
                    {
                        parameter.SetValidatedValue(value, m_addIn);
                        m_addIn.ControlParameterValueChanged(m_control, parameter);
                    }
                }
            }

        }
        #region IControlParametersDefinitionContext Members

        public IExperimentControl Control => m_control;

        public IExperimentParameter DefineParameter(string name, ExperimentParameterType type, string category, string description, string initialValue)
        {
            // The parameter is appended to the control's list right away, so the order of
            // DefineParameter calls sets the order shown in the grid and written to XML.
            IExperimentParameter parameter = new ExperimentParameter2(m_control, name, type, category, description);
            parameter.Value = initialValue;
            m_control.GetParameterList().Add(parameter);

            return parameter;
        }

        #endregion
    }
}
