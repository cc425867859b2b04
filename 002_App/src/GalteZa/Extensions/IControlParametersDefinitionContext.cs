namespace GalteZa.Extensions
{
    public interface IControlParametersDefinitionContext
    {
        IExperimentControl Control { get; }
        /// <summary>
        /// initialValue is a string whatever the parameter type.
        /// </summary>
        IExperimentParameter DefineParameter(string name, ExperimentParameterType type, string category, string description, string initialValue);
    }
}
