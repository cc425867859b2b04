/*
 * Rebuilds a response's add-in parameter list while keeping earlier values, in the same way as the
 * control context. SyncResponseParameters records current values by name, clears the list, and
 * calls the add-in's ResponseAdded, which defines new parameters through DefineParameter. It then
 * re-applies each recorded value that the add-in validates.
 */
using System.Collections.Generic;

using GalteZa;
using GalteZa.Extensions;

using App.Experiments;

namespace Localization
{
    internal class ResponseParametersContext : IResponseParametersDefinitionContext
    {
        private IExperimentationAddIn m_addIn;
        private ExperimentResponse m_response;

        internal ResponseParametersContext(IExperimentationAddIn addIn)
        {
            m_addIn = addIn;
        }

        internal void SyncResponseParameters(ExperimentResponse response)
        {
            // m_response must be set before ResponseAdded runs, because DefineParameter adds to
            // this response's list.
            m_response = response;
            var priorValues = new Dictionary<string, string>();
            //save off the previous values
            foreach (ResponseParameter parameter in m_response.GetParameterList())
            {
                // Dictionary.Add throws ArgumentException if two existing parameters share a name.
                priorValues.Add(parameter.Name, parameter.Value);
            }
            m_response.GetParameterList().Clear();
            //create the new ones
            m_addIn.ResponseAdded(this);
            //go through and set the values
            foreach (ResponseParameter parameter in m_response.GetParameterList())
            {
                // Only names the add-in defines again get their old value back. If
                // ResponseParameterValueChanging rejects a value, the parameter keeps its initial
                // value and no change notification is sent.
                if (priorValues.TryGetValue(parameter.Name, out string value))
                {
                    string message = null;
                    if (m_addIn.ResponseParameterValueChanging(m_response, parameter, value, ref message))
                    {
                        parameter.SetValidatedValue(value, m_addIn);
                        m_addIn.ResponseParameterValueChanged(m_response, parameter);
                    }
                }
            }

        }
        #region IResponseParametersDefinitionContext Members

        public IExperimentResponse Response => m_response;

        public IExperimentParameter DefineParameter(string name, ExperimentParameterType type, string category, string description, string initialValue)
        {
            // New parameters are appended to the response's list in the order the add-in defines
            // them.
            IExperimentParameter parameter = new ResponseParameter(m_response, name, type, category, description);
            parameter.Value = initialValue;
            m_response.GetParameterList().Add(parameter);

            return parameter;
        }

        #endregion
    }
}
