/*
 * Builds the experiment control property descriptor for a property definition. Create picks the
 * PeriodicStatistics variant for repeating definitions and this class for all other definitions.
 */
using System.ComponentModel;

using ModelElements;
using Properties2;

namespace Visuals
{
    class ExperimentControlDescriptor : ContainerPropertyDescriptor
    {
        /// <summary>
        /// The base receives the property's name with "_ExperimentControl" appended.
        /// </summary>
        protected ExperimentControlDescriptor(PropertyDefinition property) : base(property, property.Name + "_ExperimentControl", false, true, false)
        {
        }

        /// <summary>
        /// The constructor is protected, so code outside this class and its subclasses gets
        /// instances only through this factory.
        /// </summary>
        public static PropertyDescriptor Create(PropertyDefinition property)
        {
            RepeatingPropertyDefinition repeating = property as RepeatingPropertyDefinition;
            if (repeating != null)
            {
                return new global::PeriodicStatistics.ExperimentControlDescriptor(repeating);
            }
            return new ExperimentControlDescriptor(property);
        }

        public override string Name => base.Name + "_ExperimentControl";
    }
}
