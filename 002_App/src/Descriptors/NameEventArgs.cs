namespace Descriptors
{
    using System;


    /// <summary>
    /// Event arguments that carry a name.
    /// </summary>
    internal class NameEventArgs : System.EventArgs
    {
        /// <summary>
        /// The name carried by these arguments.
        /// </summary>
        private readonly string name = null;

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Initializes a new instance of the NameEventArgs class.
        /// </summary>
        /// <param name="y">
        /// The name.
        /// </param>
        public NameEventArgs(string y)
        {
            name = y;
        }
    }
}
