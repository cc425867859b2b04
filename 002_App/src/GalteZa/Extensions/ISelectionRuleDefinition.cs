using System;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Add-in definition of a selection rule: names the rule, defines the properties it reads and
    /// creates the rule from their values.
    /// </summary>
    public interface ISelectionRuleDefinition
    {
        string Name { get; }
        string Description { get; }
        Guid UniqueID { get; }
        void DefineSchema(IPropertyDefinitions schema);
        ISelectionRule CreateRule(IPropertyReaders properties);
    }
}
