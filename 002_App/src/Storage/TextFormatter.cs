namespace Storage
{
    /// <summary>
    /// The texts that this machine remembers for definitions, one file per name in a folder
    /// (ObjectDefinition.ReadFromXml reads the entry of a protected definition's model id).
    /// </summary>
    internal static class TextFormatter
    {
        /// <summary>
        /// The text remembered under the name, or "" when there is none.
        /// </summary>
        public static string Resolve(string folder, string name)
        {
            string path = System.IO.Path.Combine(folder, name);
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path).Trim() : "";
        }

        /// <summary>
        /// Whether a remembered text reads as true.
        /// </summary>
        public static bool Evaluate(string text)
        {
            bool value;
            return bool.TryParse(text, out value) && value;
        }
    }
}
