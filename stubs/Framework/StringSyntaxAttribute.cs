// Stand-in for System.Diagnostics.CodeAnalysis.StringSyntaxAttribute (.NET 7+), which Mono lacks. It tells
// tools what kind of text (e.g. "Regex") a string parameter holds; it changes nothing at run time.
namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    internal sealed class StringSyntaxAttribute : Attribute
    {
        public const string Regex = "Regex";

        public StringSyntaxAttribute(string syntax)
            : this(syntax, new object[0])
        {
        }

        public StringSyntaxAttribute(string syntax, params object[] arguments)
        {
            Syntax = syntax;
            Arguments = arguments;
        }

        public string Syntax { get; }

        public object[] Arguments { get; }
    }
}
