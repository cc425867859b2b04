/*
 * Supplies completion for two global namespaces: location constructors, and enum types with their
 * constants. Both namespace providers are singletons. Choosing an enum type name hands completion
 * to a new EnumConstantCompletion for that type, which has no deeper members. As in the other
 * providers, nothing is listed while IncludeTables is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ComponentExtensions;
using Expressions2;
using Localization;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Storage;

namespace Support
{
    /// <summary>
    /// Offers the two location constructors as literal signature text. Neither has members, so
    /// GetAutoCompleteObject always returns null.
    /// </summary>
    sealed class LocationCompletion : IAutoCompleteProvider
    {
        public static LocationCompletion Instance { get; } = new LocationCompletion();

        private LocationCompletion() { }

        public string Keyword { get { return "LocationAt"; } }

        public string Description { get { return ResourceStrings.DescriptionForLocationAtNamespace(); } }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            if (!flags.HasFlag(AutoCompleteOptions.IncludeTables))
            {
                var geographic = new AutoCompleteChoice("Geographic( latitude, longitude )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForLocationAtGeographic(), null);
                geographic.SetPreferred(true);
                choices.Add(geographic);
                var cartesian = new AutoCompleteChoice("Cartesian( x, y, z )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForLocationAtCartesian(), null);
                cartesian.SetPreferred(true);
                choices.Add(cartesian);
            }
        }

        public IAutoCompleteProvider GetAutoCompleteObject(string objectName, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            return null;
        }
    }

    /// <summary>
    /// Lists every enum type from DorvetecDefaultEnums. A matching name typed after "Enum" resolves to
    /// a provider for its constants.
    /// </summary>
    sealed class EnumTypeCompletion : IAutoCompleteProvider
    {
        public static EnumTypeCompletion Instance { get; } = new EnumTypeCompletion();

        private EnumTypeCompletion() { }

        public string Keyword { get { return "Enum"; } }

        public string Description { get { return ResourceStrings.DescriptionForEnumNamespace(); } }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            if ((flags & AutoCompleteOptions.IncludeTables) == 0)
            {
                // Null entries in AllEnumTypes are skipped. Each description comes from the type's
                // DescriptionAttribute, or is an empty string when the type has none.
                foreach (var type in DorvetecDefaultEnums.AllEnumTypes)
                {
                    if (type is not null)
                    {
                        var description = type.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
                        var choice = new AutoCompleteChoice(type.Name, AutoCompleteChoiceType.Enum, 15, description != null ? description.Description : string.Empty, null);
                        choice.SetMarked(true);
                        choices.Add(choice);
                    }
                }
            }
        }

        static readonly System.Reflection.Assembly enumAssembly = System.Reflection.Assembly.Load("DorvetecEnums");

        public IAutoCompleteProvider GetAutoCompleteObject(string objectName, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            // Matches the typed name against each type's simple Name and builds a new constant
            // provider per call. A name with no match gives null.
            var type = DorvetecDefaultEnums.AllEnumTypes.FirstOrDefault(t => ComponentExtensions.StringExtensions.IsSameIgnoreCase(objectName, t.Name));
            if (type != null)
            {
                return new EnumConstantCompletion(type);
            }

            return null;
        }
    }

    /// <summary>
    /// Lists the constants of the single enum type given at construction.
    /// </summary>
    sealed class EnumConstantCompletion : IAutoCompleteProvider
    {
        private System.Type type;

        internal EnumConstantCompletion(System.Type type)
        {
            this.type = type;
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            if ((flags & AutoCompleteOptions.IncludeTables) == 0)
            {
                // The detail text pairs each bold name with its position i in the array from
                // Enum.GetNames, so the first name shows as that name followed by "= 0".
                var names = System.Enum.GetNames(type);
                for (int i = 0; i < names.Length; i++)
                {
                    // GetField finds the public static field behind each enum name. Its
                    // DescriptionAttribute supplies the description, which is empty when the
                    // attribute is absent.
                    var description = type.GetField(names[i]).GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
                    var choice = new AutoCompleteChoice(names[i], AutoCompleteChoiceType.EnumConstant, 35, description != null ? description.Description : string.Empty, "<b>" + names[i] + "</b> = " + i.ToString());
                    choice.SetPreferred(true);
                    choice.SetHidden(true);
                    choices.Add(choice);
                }
            }
        }

        public IAutoCompleteProvider GetAutoCompleteObject(string objectName, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            return null;
        }
    }
}
