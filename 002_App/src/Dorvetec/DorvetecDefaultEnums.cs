namespace Dorvetec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The enum types a model can name in expressions (Enum.TypeName.Constant): every enum of the
    /// Dorvetec.DorvetecEnums namespace, sorted by name. The list is built once, on first use.
    /// </summary>
    internal static class DorvetecDefaultEnums
    {
        private const string EnumNamespace = "Dorvetec.DorvetecEnums";

        private static readonly Lazy<Type[]> allEnumTypes = new Lazy<Type[]>(() =>
            typeof(DorvetecDefaultEnums).Assembly.GetTypes()
                .Where(type => type.IsEnum && type.Namespace == EnumNamespace)
                .OrderBy(type => type.Name, StringComparer.Ordinal)
                .ToArray());

        public static IReadOnlyList<Type> AllEnumTypes
        {
            get { return allEnumTypes.Value; }
        }
    }
}
