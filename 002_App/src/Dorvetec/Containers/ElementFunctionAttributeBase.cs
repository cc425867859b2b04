using System;
using Dorvetec;
using System.Reflection;
using System.Resources;
using Localization;

namespace Dorvetec.Containers
{
    /// <summary>
    /// An abstract attribute used to attach metadata to a method that can be hashed into a dictionary
    /// of methods defined within a function namespace.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    abstract class ElementFunctionAttributeBase : Attribute
    {
        #region Member Fields

        private string _name;
        private string[] _args;
        private string _description;
        /// <summary>
        /// The enum default applies unless the property is set on the attribute.
        /// </summary>
        private Dorvetec.ExpressionResultType _expressionResultTypeHint;
        private bool _bIsResourceFunction;
        private bool _bIsPopulationFunction;
        private bool _bIsStatisticFunction;
        private bool _bIsWorkstationFunction;

        /// <summary>
        /// Unit type for this expression.  
        /// </summary>
        private Dorvetec.DorvetecEnums.UnitType _unitType;

        /// <summary>
        /// When true, UnitType is only a nominal value and the real unit depends on context or
        /// arguments.
        /// </summary>
        private bool _bHasDynamicUnits;

        private Type _elementReferenceReturnType;
        /// <summary>
        /// Set through named attribute arguments only. No constructor touches it or the other
        /// flags.
        /// </summary>
        private bool _bIsPopulationParentReference;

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
        /// Constructor for a function attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        public ElementFunctionAttributeBase(String name) :
            this(name, null, null)
        {
        }

        /// <summary>
        /// Constructor for a function attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="description">The autocomplete descriptor for the attribute.</param>
        public ElementFunctionAttributeBase(String name, String description) :
            this(name, null, description)
        {
        }

        /// <summary>
        /// Constructor for a function attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="args">The autocomplete argument list for the attribute.</param>
        public ElementFunctionAttributeBase(String name, String[] args) :
            this(name, args, null)
        {
        }

        /// <summary>
        /// Constructor for a function attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="args">The autocomplete argument list for the attribute.</param>
        /// <param name="description">The autocomplete descriptor for the attribute.</param>
        public ElementFunctionAttributeBase(String name, String[] args, String description)
        {
            _name = name;
            _args = args;
            _description = description;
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
        /// Gets the autocomplete argument list for the attribute.
        /// </summary>
        public String[] Arguments
        {
            get
            {
                // Returns the stored array itself, so a caller can change its elements.
                return _args;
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
            set
            {
                _description = value;
            }
        }

        public Dorvetec.ExpressionResultType ExpressionResultTypeHint
        {
            get
            {
                return _expressionResultTypeHint;
            }
            set
            {
                _expressionResultTypeHint = value;
            }
        }

        /// <summary>
        /// Gets or sets whether or not this function is considered a resource function.
        /// </summary>
        public Boolean IsResourceFunction
        {
            get
            {
                return _bIsResourceFunction;
            }
            set
            {
                _bIsResourceFunction = value;
            }
        }

        /// <summary>
        /// Gets or sets whether or not this function is considered a population function.
        /// </summary>
        public Boolean IsPopulationFunction
        {
            get
            {
                return _bIsPopulationFunction;
            }
            set
            {
                _bIsPopulationFunction = value;
            }
        }

        /// <summary>
        /// Gets or sets whether or not this function is considered a statistics function
        /// which means it is only available from expressions and not states.
        /// </summary>
        public Boolean IsStatisticFunction
        {
            get
            {
                return _bIsStatisticFunction;
            }
            set
            {
                _bIsStatisticFunction = value;
            }
        }

        /// <summary>
        /// Gets or sets whether or not this function is considered a workstation function.
        /// </summary>
        public Boolean IsWorkstationFunction
        {
            get
            {
                return _bIsWorkstationFunction;
            }
            set
            {
                _bIsWorkstationFunction = value;
            }
        }

        /// <summary>
        /// Get and set the units for the expression.
        /// </summary>
        public Dorvetec.DorvetecEnums.UnitType UnitType
        {
            get { return _unitType; }
            set { _unitType = value; }
        }

        /// <summary>
        /// True if the unit type property changes based on context or arguments
        /// </summary>
        public Boolean HasDynamicUnits
        {
            get { return _bHasDynamicUnits; }
            set { _bHasDynamicUnits = value; }
        }


        /// <summary>
        /// True if the function call has already been deprecated by the time this code is executed.
        /// True would mean you would get a tooltip or error in the model that says don't use this part of the API anymore.
        /// False would be the default, meaning no error or tooltip in the model.
        /// </summary>
        public virtual bool IsDeprecated
        {
            get { return false; }
        }

        /// <summary>
        /// The element type a reference-returning function yields. It is left null otherwise.
        /// </summary>
        public Type ElementReferenceReturnType
        {
            get
            {
                return _elementReferenceReturnType;
            }

            set
            {
                _elementReferenceReturnType = value;
            }
        }

        public bool IsPopulationParentReference
        {
            get
            {
                return _bIsPopulationParentReference;
            }

            set
            {
                _bIsPopulationParentReference = value;
            }
        }
    }

    /// <summary>
    /// An attribute used to attach metadata to a method that can be hashed into a dictionary
    /// of methods defined within a function namespace.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    class ElementFunctionAttribute : ElementFunctionAttributeBase
    {
        #region Member Fields

        /// <summary>
        /// This manager is shared by all instances and is separate from the namespace attribute's
        /// cache.
        /// </summary>
        private static ResourceManager _localizedDescriptionResourceManager = null;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor for a function attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        public ElementFunctionAttribute(String name):
            base(name)
        {
        }

        /// <summary>
        /// Constructor for a function attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="description">The autocomplete descriptor for the attribute.</param>
        public ElementFunctionAttribute(String name, String description) :
            base(name, description)
        {
        }

        /// <summary>
        /// Constructor for a function attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="args">The autocomplete argument list for the attribute.</param>
        public ElementFunctionAttribute(String name, String[] args) :
            base(name, args)
        {
        }

        /// <summary>
        /// Constructor for a function attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="args">The autocomplete argument list for the attribute.</param>
        /// <param name="description">The autocomplete descriptor for the attribute.</param>
        public ElementFunctionAttribute(String name, String[] args, String description) :
            base(name, args, description)
        {
        }

        public override ResourceManager LocalizedDescriptionResourceManager
        {
            get
            {
                // Lazy fill. The worst case of a race is a repeated assignment of the same value.
                if (_localizedDescriptionResourceManager == null)
                {
                    _localizedDescriptionResourceManager = ResourceStrings.Manager;
                }
                return _localizedDescriptionResourceManager;
            }
        }

        #endregion
    }
}
