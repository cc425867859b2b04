/*
 * StepDefinition that passes the name "Multiple" and a null tuple to its base, reports no parent,
 * and yields null from CreateInstance for any argument.
 */
using Bindings;
using Constraints;
using Dorvetec.Containers;
using Tables;

namespace Textures;

[StepNotUsed]
internal class MultipleItemDefinition : StepDefinition
{
    public bool Enabled;

    internal MultipleItemDefinition(ServiceContainer y)
        : base("Multiple", y, ((string, string, string)?)null)
    {
    }

    public override StepDefinition Parent => null;

    public override ObjectInstance CreateInstance(string y)
    {
        return null;
    }
}
