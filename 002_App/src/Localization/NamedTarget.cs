/*
 * Immutable pairing of a name with an expression value, both set once in the constructor.
 */
using Expressions2;

namespace Localization
{
    internal struct NamedTarget
    {
        public readonly string Name;
        public readonly ExpressionValue Target;

        public NamedTarget(string name, ExpressionValue target)
        {
            Name = name;
            Target = target;
        }
    }
}
