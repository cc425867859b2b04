// Stand-in for System.Text.RegularExpressions.GeneratedRegexAttribute (.NET 7+), which Mono lacks. It only
// records the pattern; with no source generator, the implementing part is written beside its use.
namespace System.Text.RegularExpressions
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    internal sealed class GeneratedRegexAttribute : Attribute
    {
        public GeneratedRegexAttribute(string pattern)
            : this(pattern, RegexOptions.None, string.Empty)
        {
        }

        public GeneratedRegexAttribute(string pattern, RegexOptions options)
            : this(pattern, options, string.Empty)
        {
        }

        public GeneratedRegexAttribute(string pattern, RegexOptions options, string cultureName)
        {
            Pattern = pattern;
            Options = options;
            CultureName = cultureName;
        }

        public string Pattern { get; }

        public RegexOptions Options { get; }

        public string CultureName { get; }
    }
}
