using System;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Add-in that helps with model events such as saving, plan runs and table imports.
    /// </summary>
    public interface IModelHelperAddIn
    {
        string Name { get; }
        Guid UniqueID { get; }
        ModelAddInEnvironment AddInEnvironment { get; }
        void DefineSchema(IModelHelperAddInSchema schema);
        IDisposable CreateInstance(IModelHelperContext context);
    }
}
