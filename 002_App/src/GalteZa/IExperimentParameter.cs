using System;

namespace GalteZa
{
    public interface IExperimentParameter
    {
        string DisplayName { get; }
        string Description { get; }
        string Name { get; }
        ExperimentParameterType Type { get; }
        /// <summary>
        /// The only settable member; the value is text whatever the parameter Type.
        /// </summary>
        string Value { get; set; }
    }
}
