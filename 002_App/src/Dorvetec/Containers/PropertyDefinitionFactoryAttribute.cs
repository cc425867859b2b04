using System;
using System.Reflection;

namespace Dorvetec.Containers
{
    /// <summary>
    /// Holds the factory type that is linked to the attributed property definition.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal sealed class PropertyDefinitionFactoryAttribute : Attribute
    {
        #region Private Members

        private Type _factoryType;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="factoryType">Type of the property definintion factory.</param>
        public PropertyDefinitionFactoryAttribute(Type factoryType)
        {
            _factoryType = factoryType;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Type of the property definition factory.
        /// </summary>
        public Type FactoryType
        {
            get
            {
                return _factoryType;
            }
        }

        #endregion Properties
    }
}
