namespace GalteZa.Extensions
{
    public interface IResponseParametersDefinitionContext
    {
        /// <summary>
        /// Same signature as the control context's DefineParameter, here scoped to one Response.
        /// </summary>
        IExperimentParameter DefineParameter(string name, ExperimentParameterType type, string category, string description, string initialValue);
        IExperimentResponse Response { get; }
    }
}
