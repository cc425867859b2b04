using System;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Add-in definition of an element type.
    /// </summary>
    public interface IElementDefinition
    {
        string Name { get; }
        Guid UniqueID { get; }
        IElement CreateElement(IElementData data);
        void DefineSchema(IElementSchema schema);
    }
}
