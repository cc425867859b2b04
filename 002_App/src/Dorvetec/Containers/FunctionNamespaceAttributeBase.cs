using System;
using System.ComponentModel.Design;
using System.Resources;
using Localization;

namespace Dorvetec.Containers
{
    /// <summary>
    /// An abstract attribute used to attach metadata to a function namespace.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    abstract class FunctionNamespaceAttributeBase : Attribute
    {
        #region Member Fields

        /// <summary>
        /// Name is fixed once constructed, while Description can be changed later.
        /// </summary>
        private string _name;
        private string _description;
        /// <summary>
        /// -1 is the value used when the constructor gets no icon.
        /// </summary>
        private int _autoCompleteChoiceIconIndex;

        #endregion

        /// <summary>
        /// Gets the resource manager used to look up localized descriptions.
        /// </summary>
        public abstract ResourceManager LocalizedDescriptionResourceManager
        {
            get;
        }

        #region Construction

        /// <summary>
        /// Constructor for a function namespace attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        public FunctionNamespaceAttributeBase(String name): 
            this(name, null, -1)
        {
        }
        /// <summary>
        /// Constructor for a function namespace attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="description">The autocomplete descriptor for the attribute.</param>
        public FunctionNamespaceAttributeBase(String name, string description) :
            this(name, description, -1)
        {
        }

        /// <summary>
        /// Constructor for a function namespace attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="autoCompleteChoiceIconIndex">The autocomplete image for the attribute.</param>
        public FunctionNamespaceAttributeBase(String name, int autoCompleteChoiceIconIndex) :
            this(name, null, autoCompleteChoiceIconIndex)
        {
        }

        /// <summary>
        /// Constructor for a function namespace attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="description">The autocomplete descriptor for the attribute.</param>
        /// <param name="autoCompleteChoiceIconIndex">The autocomplete image for the attribute.</param>
        public FunctionNamespaceAttributeBase(String name, string description, int autoCompleteChoiceIconIndex)
        {
            _name = name;
            _description = description;
            _autoCompleteChoiceIconIndex = autoCompleteChoiceIconIndex;
        }

        #endregion

        /// <summary>
        /// Gets the expression identifier/token for the attribute.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets the autocomplete descriptor for the attribute.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            // Lets the description be set after construction, for example when it is replaced by a
            // localized string.
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Gets the autocomplete image for the attribute.
        /// </summary>
        public int AutoCompleteChoiceIconIndex
        {
            get
            {
                return _autoCompleteChoiceIconIndex;
            }
        }
    }

    /// <summary>
    /// An attribute used to attach metadata to a function namespace.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    class FunctionNamespaceAttribute : FunctionNamespaceAttributeBase
    {
        #region Member Fields

        /// <summary>
        /// Static, so one manager is shared by every instance of this attribute type.
        /// </summary>
        private static ResourceManager _localizedDescriptionResourceManager = null;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor for a function namespace attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        public FunctionNamespaceAttribute(String name) :
            base(name)
        {
        }

        /// <summary>
        /// Constructor for a function namespace attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="description">The autocomplete descriptor for the attribute.</param>
        public FunctionNamespaceAttribute(String name, string description) :
            base(name, description)
        {
        }

        /// <summary>
        /// Constructor for a function namespace attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="autoCompleteChoiceIconIndex">The autocomplete image for the attribute.</param>
        public FunctionNamespaceAttribute(String name, int autoCompleteChoiceIconIndex) :
            base(name, autoCompleteChoiceIconIndex)
        {
        }

        /// <summary>
        /// Constructor for a function namespace attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="description">The autocomplete descriptor for the attribute.</param>
        /// <param name="autoCompleteChoiceIconIndex">The autocomplete image for the attribute.</param>
        public FunctionNamespaceAttribute(String name, string description, int autoCompleteChoiceIconIndex) :
            base(name, description, autoCompleteChoiceIconIndex)
        {
        }

        public override ResourceManager LocalizedDescriptionResourceManager
        {
            get
            {
                // Fetched lazily on first access. Two threads may both assign it, but each assigns
                // the same ResourceStrings.Manager.
                if(_localizedDescriptionResourceManager == null)
                {
                    _localizedDescriptionResourceManager = ResourceStrings.Manager;
                }
                return _localizedDescriptionResourceManager;
            }
        }
        #endregion
    }
}
