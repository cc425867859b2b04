using System;

namespace GalteZa
{
    /// <summary>
    /// The property definitions of an add-in step or element, to which its schema adds properties.
    /// </summary>
    public interface IPropertyDefinitions
    {
        IPropertyDefinition AddExpressionProperty(string name, string defaultValue);
        IEnumPropertyDefinition AddEnumProperty(string name, Type enumType);
        IPropertyDefinition AddObjectInstanceReferenceProperty(string name);
    }
}
