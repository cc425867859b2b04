using System;
using System.Reflection;

namespace Dorvetec.Containers
{
    /// <summary>
    /// Holds the name under which the attributed property definition is known.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal sealed class PropertyDefinitionNameAttribute : Attribute
    {
        #region Private Members

        private string _name;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        public PropertyDefinitionNameAttribute(string name)
        {
            _name = name;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the name of the property definition.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        #endregion Properties
    }
}
