namespace GalteZa.Extensions
{
    public interface IExperimentationAddInInitializationContext
    {
        /// <summary>
        /// Unlike the control and response contexts, the third argument here is a display name, not
        /// a category.
        /// </summary>
        IExperimentParameter DefineParameter(string name, ExperimentParameterType type, string displayName, string description, string defaultValue);
    }
}
