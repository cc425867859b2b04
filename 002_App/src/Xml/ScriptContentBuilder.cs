/*
 * Decides whether a Python virtual environment must install packages for one object definition's
 * scripts. The top-level .py files in the definition's script directory are scanned for lines of
 * the form "#package name", and the names are collected into a set. The set is sorted and joined
 * into a string, which is compared with the string from the last install. A dirty flag lets
 * BuildContent skip the scan until MarkDirty clears it, and both methods take the same lock so
 * they never interleave. An empty result means nothing was installed.
 */
namespace Xml
{
    using Storage;
    using System.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;

    internal partial class ScriptContentBuilder
    {
        private readonly ObjectDefinition definition;
        /// <summary>
        /// False at construction, so the first BuildContent always scans; set after each completed
        /// build and cleared only by MarkDirty.
        /// </summary>
        private bool isUpToDate;

        private readonly object syncRoot = new();
        /// <summary>
        /// Starts empty, so if the first scan finds no packages the joined string also equals this
        /// and no install is run.
        /// </summary>
        private string lastDependencies = string.Empty;
        public ScriptContentBuilder(ObjectDefinition objectDefinition)
        {
            this.definition = objectDefinition;
        }

        private ObjectDefinition Definition => definition;

        public void MarkDirty()
        {
            lock (syncRoot)
            {
                isUpToDate = false;
            }
        }

        /// <summary>
        /// Multiline makes ^ match at the start of every line, and IgnoreCase accepts "#PACKAGE".
        /// Group 1 is the run of non-whitespace after the keyword, so "#package numpy&gt;=1.0 #
        /// pinned" yields "numpy&gt;=1.0".
        /// </summary>
        [GeneratedRegex(@"^#package\s+([^\s]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline, "")]
        private static partial Regex scriptedObjectRequireRegex();

        // No regex source generator here: the generated part, built from the attribute's pattern.
        private static readonly Regex scriptedObjectRequireRegexInstance = new Regex(@"^#package\s+([^\s]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        private static partial Regex scriptedObjectRequireRegex() => scriptedObjectRequireRegexInstance;

        /// <summary>
        /// Adds into the caller's set, so a package declared in several files is kept once; the
        /// set's default comparer is case-sensitive, so "NumPy" and "numpy" stay distinct.
        /// </summary>
        private static void SaveRequiredDependenciesFromScript(string executeScript, HashSet<string> requiredDependencies)
        {
            if (string.IsNullOrWhiteSpace(executeScript))
            {
                return;
            }

            var requireRegex = scriptedObjectRequireRegex();
            var matches = requireRegex.Matches(executeScript);
            foreach (Match match in matches)
            {
                if (match.Success)
                {
                    var dependency = match.Groups[1].Value;
                    requiredDependencies.Add(dependency);
                }
            }
        }

        /// <summary>
        /// Only *.py files directly in the directory are read. A file that fails to read is
        /// reported and skipped, so its packages are missing from the result; a missing directory
        /// makes Directory.GetFiles throw out of this method.
        /// </summary>
        public static HashSet<string> CollectPackageNames(string scriptDirectory,
            IProgress<string> progressReporter)
        {
            var packageNames = new HashSet<string>();
            foreach (var scriptFile in Directory.GetFiles(scriptDirectory, "*.py", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    string scriptText = File.ReadAllText(scriptFile);
                    SaveRequiredDependenciesFromScript(scriptText, packageNames);
                }
                catch (Exception ex)
                {
                    progressReporter?.Report($"Error reading script file '{scriptFile}': {ex.Message}");
                }
            }

            return packageNames;
        }

        public string BuildContent(PythonVenv venv,
            IProgress<string> progressReporter)
        {
            lock (syncRoot)
            {
                if (isUpToDate)
                {
                    return string.Empty; // If the scripts have not changed, return an empty string
                }

                // Collect the packages declared by the scripts of the object definition
                HashSet<string> scriptDependencies = CollectPackageNames(this.Definition.GetScriptDirectory(), progressReporter);
                // Sorting makes the string independent of file enumeration order: {"requests",
                // "numpy"} always becomes "numpy" and "requests" on separate lines, so equal sets
                // compare equal.
                string requiredDependenciesString = string.Join(Environment.NewLine, scriptDependencies.OrderBy(x => x));

                if (lastDependencies == requiredDependenciesString)
                {
                    isUpToDate = true;
                    return string.Empty; // If the required dependencies have not changed, return an empty string
                }

                // If the install throws, neither the flag nor lastDependencies is updated, so the
                // next call scans and tries again.
                var installOutput = venv.InstallDependencies(scriptDependencies, progressReporter);
                isUpToDate = true;
                lastDependencies = requiredDependenciesString;
                return installOutput;
            }
        }
    }
}
