using System;
using System.Linq;
using System.Resources;
using Localization;

namespace Dorvetec.Containers
{
    /// <summary>
    /// Tag for functions of a state. Compared with the element tag, it has no resource, population,
    /// workstation or dynamic-unit flags.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    abstract class StateFunctionAttributeBase : Attribute
    {
        #region Member Fields

        private string _name;
        private string[] _args;
        private string _description;
        private bool _bIsStatisticFunction;
        /// <summary>
        /// Unit type for this expression.  
        /// </summary>
        private Dorvetec.DorvetecEnums.UnitType _unitType;
        /// <summary>
        /// Set only through a named argument. It is null for functions that return no element
        /// reference.
        /// </summary>
        private Type _elementReferenceReturnType;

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
        public StateFunctionAttributeBase(String name) :
            this(name, null, null)
        {
        }

        /// <summary>
        /// Constructor for a function attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="description">The autocomplete descriptor for the attribute.</param>
        public StateFunctionAttributeBase(String name, String description) :
            this(name, null, description)
        {
        }

        /// <summary>
        /// Constructor for a function attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="args">The autocomplete argument list for the attribute.</param>
        public StateFunctionAttributeBase(String name, String[] args) :
            this(name, args, null)
        {
        }

        /// <summary>
        /// Constructor for a function attribute.
        /// </summary>
        /// <param name="name">The expression identifier/token for the attribute.</param>
        /// <param name="args">The autocomplete argument list for the attribute.</param>
        /// <param name="description">The autocomplete descriptor for the attribute.</param>
        public StateFunctionAttributeBase(String name, String[] args, String description)
        {
            // The assignment order differs from the element base, which has no effect.
            _name = name;
            _description = description;
            _args = args;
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
        /// Get and set the units for the expression.
        /// </summary>
        public Dorvetec.DorvetecEnums.UnitType UnitType
        {
            get { return _unitType; }
            set { _unitType = value; }
        }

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
    }

    /// <summary>
    /// Concrete state tag that reads descriptions from the shared ResourceStrings table.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    class StateFunctionAttribute : StateFunctionAttributeBase
    {
        private static ResourceManager _localizedDescriptionResourceManager = null;

        /// <summary>
        /// Calls the three-argument base constructor directly and skips the shorter overloads. The
        /// result is the same, with args and description null.
        /// </summary>
        public StateFunctionAttribute(String name) :
            base(name, null, null)
        {
        }

        public StateFunctionAttribute(String name, String description) :
            base(name, null, description)
        {
        }

        public StateFunctionAttribute(String name, String[] args) :
            base(name, args, null)
        {
        }

        public StateFunctionAttribute(String name, String[] args, String description) :
            base(name, args, description)
        {
        }

        public override ResourceManager LocalizedDescriptionResourceManager
        {
            get
            {
                // Lazy and static. All state tags share one manager.
                if (_localizedDescriptionResourceManager == null)
                {
                    _localizedDescriptionResourceManager = ResourceStrings.Manager;
                }
                return _localizedDescriptionResourceManager;
            }
        }

    }
}
