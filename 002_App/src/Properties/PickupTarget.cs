/*
 * Holds the target of a pickup request as an immutable value: either a specific transporter or a
 * list location, since each constructor sets only one of them. The name, space and description
 * getters prefer the transporter, fall back to the location, and otherwise return an empty string.
 * TransporterPickupRequest uses them to label its constraint record.
 */
using System.Runtime.CompilerServices;

namespace Properties
{
    internal struct PickupTarget
    {
        private readonly Nodes.TransporterRunSpace transporter;

        private readonly PropertyGrid.ListReference2 location;

        /// <summary>
        /// A default value with no transporter set; ResetForPool assigns it to clear a pooled
        /// request.
        /// </summary>
        public static readonly PickupTarget Empty;

        public PickupTarget(Nodes.TransporterRunSpace transporter)
        {
            this.transporter = transporter;
            this.location = PropertyGrid.ListReference2.Empty;
        }

        public PickupTarget(PropertyGrid.ListReference2 location)
        {
            this.transporter = null;
            this.location = location;
        }

        public Nodes.TransporterRunSpace Entity
        {
            get
            {
                return this.transporter;
            }
        }

        [SpecialName] public bool HasEntity()
        {
            return this.transporter != null;
        }

        [SpecialName] public PropertyGrid.ListReference2 GetLocation()
        {
            return this.location;
        }

        [SpecialName] public bool HasLocation()
        {
            var result = !this.location.IsEmpty();
            return result;
        }

        [SpecialName] public string GetHierarchicalName()
        {
            if (this.transporter != null)
            {
                return this.transporter.HierarchicalName;
            }

            if (!this.location.IsEmpty()) {
                return this.location.GetInstanceName();
            }

            return string.Empty;
        }

        [SpecialName] public string GetSpaceName()
        {
            if (this.transporter != null)
            {
                return ((LogExpressions.ElementRunSpace)this.transporter).GetDisplayPath();
            }

            // For a location, the space name is the same instance name as the hierarchical name.
            if (!this.location.IsEmpty()) {
                return this.location.GetInstanceName();
            }

            return string.Empty;
        }

        [SpecialName] public string GetDescription()
        {
            if (this.transporter != null)
            {
                return this.transporter.GetDescriptionOrName();
            }

            if (!this.location.IsEmpty())
            {
                // A description that is null, empty or only whitespace falls back to the list type
                // name.
                if (string.IsNullOrWhiteSpace(this.location.GetDescription()))
                {
                    return this.location.GetListTypeName();
                }

                return this.location.GetDescription();
            }
            
            return string.Empty;
        }
    }
}
