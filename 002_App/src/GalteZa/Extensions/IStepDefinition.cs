using System;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Add-in definition of a process step.
    /// </summary>
    public interface IStepDefinition
    {
        string Name { get; }
        Guid UniqueID { get; }
        IStep CreateStep(IPropertyReaders properties);
    }
}
