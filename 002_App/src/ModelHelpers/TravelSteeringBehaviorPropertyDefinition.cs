using AllocationModel;
using Bindings;
using Experimentation;
using Localization;
using Properties2;
using Resources2;
using GalteZa;
using ValueProviders;

namespace ModelHelpers
{
    #region TravelSteeringBehaviorPropertyDefinition

    /// <summary>
    /// A property definition for choosing a steering behavior. 
    /// </summary>
    [Dorvetec.Containers.PropertyDefinitionName("TravelSteeringBehaviorProperty")]
    internal class TravelSteeringBehaviorPropertyDefinition
        : Definitions.PropertyDefinitionBase<ImportRegistrar>, ISteeringBehaviorReferencePropertyDefinition, IPropertyDefinition
    {
        #region Public

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of the property</param>
        public TravelSteeringBehaviorPropertyDefinition(string name)
            : base(name)
        {
            // The null string doubles as the default, so a new property starts out referencing no
            // steering behavior and shows "None".
            NullString = "None";
            DefaultString = NullString;

            // List format makes the grid offer the names from the value provider as a drop-down
            // rather than free text.
            DataFormat = Dorvetec.DataFormat.List;
        }

        #endregion Public

        #region Internal

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="row">The row we're creating this instance in</param>
        /// <returns></returns>
        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new SteeringBehaviorPropertyInstance(this, row);
        }

        /// <summary>
        /// Gets the name of the steering behavior class.
        /// </summary>
        /// <returns></returns>
        public override string GetGridObjectClassName()
        {
            return ResourceStrings.SteeringBehaviorPropertyClassName();
        }

        /// <summary>
        /// Gets the grid description.
        /// </summary>
        /// <returns></returns>
        public override string GetGridObjectDescription()
        {
            return ResourceStrings.SteeringBehaviorPropertyLongDescription();
        }

        /// <summary>
        /// Gets the value provider.
        /// </summary>
        /// <returns></returns>
        internal override IValueLookup ValueProvider
        {
            // A new provider is built on each read, so the list reflects behaviors registered
            // since the last call.
            get { return new SteeringBehaviorValueProvider(NullString, Services); }
        }

        /// <summary>
        /// Finds the by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        internal override ImportRegistrar FindByName(string name)
        {
            // Name lookup goes through the registrar with this definition's services, the same
            // source the value provider lists from.
            return ImportRegistrar.FindByName(name, Services);
        }

        #endregion
    }
    #endregion
}
