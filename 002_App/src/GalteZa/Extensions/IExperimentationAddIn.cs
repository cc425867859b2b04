using System.Collections.Generic;

namespace GalteZa.Extensions
{
    public interface IExperimentationAddIn
    {
        void ControlAdded(IControlParametersDefinitionContext experimentControlContext);
        void ControlParameterValueChanged(IExperimentControl experimentControl, IExperimentParameter experimentControlParameter);
        /// <summary>
        /// Each Changing method gets the proposed value as a string, returns a bool verdict and may
        /// write a status message through ref. Each pairs with a matching Changed method that
        /// receives no proposed value.
        /// </summary>
        bool ControlParameterValueChanging(IExperimentControl experimentControl, IExperimentParameter experimentControlParameter, string proposedValue, ref string status);
        void ControlRemoved(IExperimentControl experimentControl);
        void ExperimentParameterValueChanged(IExperiment experiment, IExperimentParameter experimentParameter);
        bool ExperimentParameterValueChanging(IExperiment experiment, IExperimentParameter experimentParameter, string proposedValue, ref string status);
        IEnumerable<string> GetControlParameterListValues(IExperimentControl experimentControl, IExperimentParameter experimentControlParameter);
        IEnumerable<string> GetExperimentParameterListValues(IExperiment experiment, IExperimentParameter experimentParameter);
        IEnumerable<string> GetResponseParameterListValues(IExperimentResponse experimentResponse, IExperimentParameter experimentResponseParameter);
        /// <summary>
        /// The initialization context defines experiment-level parameters, so those are declared
        /// here rather than per control or response.
        /// </summary>
        void Initialize(IExperimentationAddInInitializationContext context);
        void ResponseAdded(IResponseParametersDefinitionContext experimentResponseContext);
        void ResponseParameterValueChanged(IExperimentResponse experimentResponse, IExperimentParameter experimentResponseParameter);
        bool ResponseParameterValueChanging(IExperimentResponse experimentResponse, IExperimentParameter experimentResponseParameter, string proposedValue, ref string status);
        void ResponseRemoved(IExperimentResponse experimentResponse);
        void Terminate();
        bool ControlValueChanging(IExperimentControl experimentControl, string proposedValue, ref string status);
        IExperimentRunner ExperimentRunner { get; }
        void ControlValueChanged(IExperimentControl experimentControl);
    }
}
