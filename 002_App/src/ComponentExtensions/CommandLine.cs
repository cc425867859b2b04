/*
 * Parses the process command line once, in the static constructor, into a name-to-value map. An
 * argument of the form "name:value" is split at its first colon, and a bare argument maps to an
 * empty string. GetArgument and HasArgument only read this map.
 */
namespace ComponentExtensions
{
    using System;
    using System.Collections.Generic;

    internal static class
    CommandLine
    {
        private static Dictionary<string, string> arguments;

        static CommandLine()
        {
            arguments = new Dictionary<string, string>();

            var args = Environment.GetCommandLineArgs();

            // Starts at 1 because element 0 of GetCommandLineArgs is the program itself.
            for (var i = 1; i < args.Length; ++i)
            {
                string[] comp;

                // Only the first colon splits, so "path:C:\x" gives name "path" and value "C:\x".
                var index = args[i].IndexOf(':');

                if (index != -1)
                {
                    comp = new string[]
                    {
                        args[i].Substring(0, index),
                        args[i].Substring(index + 1)
                    };
                }
                else
                {
                    comp = new string[]
                    {
                        args[i]
                    };
                }

                var value = comp.Length > 1 ? comp[1] : string.Empty;

                // A repeated name overwrites the earlier value, and names are compared
                // case-sensitively.
                arguments[comp[0]] = value;
            }
        }

        public static string GetArgument(string name)
        {
            if (arguments.TryGetValue(name, out var value))
            {
                return value;
            }

            // Null means the argument is absent, while an empty string means it was given without
            // a value.
            return null;
        }

        public static bool HasArgument(string name)
        {
            return arguments.ContainsKey(name);
        }
    }
}
