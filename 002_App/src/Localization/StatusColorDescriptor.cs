/*
 * A hidden, read-only property descriptor whose value is a color for a ScenarioInstance's
 * experimentation status. The color comes from the scenario's status wrapper. Errors take priority
 * over the status, and empty color marks states that get no highlight. Setting and resetting do
 * nothing, and the value is never serialized.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using GalteZa;
using Bindings;
using Experimentation;

namespace Localization
{
    class StatusColorDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// The name gets "Color" appended, so "Status" becomes "StatusColor".
        /// </summary>
        internal StatusColorDescriptor(string name) : base(name + "Color", null)
        {
        }

        protected override Attribute[] AttributeArray
        {
            get
            {
                // The getter returns a new hidden-attribute array on each call and ignores any
                // array passed to the setter.
                return new Attribute[] { new BrowsableAttribute(false) };
            }
            set
            {
                base.AttributeArray = value;
            }
        }

        public override object GetValue(object context)
        {
            // Any other component type, including null, gets Color.Empty.
            ScenarioInstance scenario = context as ScenarioInstance;
            if (scenario == null)
            {
                return Color.Empty;
            }
            // This check runs before the status switch, so a Ready scenario that has errors shows
            // red, not lime.
            if (scenario.StatusWrapper.HasErrors)
            {
                return Color.Red;
            }
            switch (scenario.StatusWrapper.Status)
            {
                // NotDefined and InProcess both give Color.Empty, the same as having no scenario.
                case ExperimentationStatus.NotDefined:
                    return Color.Empty;
                case ExperimentationStatus.NotReady:
                    return Color.PaleTurquoise;
                case ExperimentationStatus.Stale:
                    return Color.Yellow;
                case ExperimentationStatus.Ready:
                    return Color.Lime;
                case ExperimentationStatus.InProcess:
                    return Color.Empty;
                case ExperimentationStatus.Failed:
                    return Color.DarkRed;
            }
            // Reached by status values that have no case above.
            return Color.Empty;
        }

        public override Type PropertyType => typeof (Color);

        public override Type ComponentType => typeof (ObjectInstance);

        public override bool IsReadOnly => true;

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
