using System;

namespace Dorvetec.Containers
{
    /// <summary>
    /// An attribute used to attach metadata to a deprecated method that can be hashed into a dictionary
    /// of methods defined within a function namespace.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    class DeprecatedElementFunction : ElementFunctionAttribute
    {
        #region Construction

        /// <summary>
        /// Constructor for a function attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        public DeprecatedElementFunction(String name) :
            base(name)
        {
        }

        /// <summary>
        /// Constructor for a function attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="args">The autocomplete argument list for the attribute.</param>
        public DeprecatedElementFunction(String name, String[] args) :
            base(name, args, null)
        {
        }

        #endregion

        /// <summary>
        /// Always true, whatever the constructor arguments were.
        /// </summary>
        public override bool IsDeprecated
        {
            get
            {
                return true;
            }
        }
    }
}
