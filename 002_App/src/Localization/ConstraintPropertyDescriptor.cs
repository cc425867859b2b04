/*
 * Provides two read-only property descriptors that show one experiment constraint as a column in a
 * grid of scenario instances. One reads the scenario's ConstraintValue for the constraint. The
 * other, hidden, computes the background and font colors that flag results outside the
 * constraint's bounds. The value descriptor's attribute finds the color descriptor by name, so the
 * two names must match. Both look up results by the constraint's current name each time they are
 * read.
 */
using App.Experiments;
using Bindings;
using Experimentation;
using Dorvetec.Containers;
using System;
using System.ComponentModel;
using System.Drawing;

namespace Localization
{
internal class ConstraintPropertyDescriptor : PropertyDescriptor
    {
        private readonly ExperimentConstraint _parentObject;
        /// <summary>
        /// The descriptor Name is fixed when it is constructed as "&lt;constraint
        /// name&gt;_ExperimentConstraint", while DisplayName follows later renames of the
        /// constraint.
        /// </summary>
        public ConstraintPropertyDescriptor(ExperimentConstraint parentObject) : base(parentObject.Name +"_ExperimentConstraint", null)
        {
            _parentObject = parentObject;
        }

        protected override Attribute[] AttributeArray
        {
            get
            {
                return new Attribute[]
                {
                    new CategoryAttribute("Constraints"),
                    new DisplayNameAttribute(DisplayName),
                    new DynamicDisplayBackgroundColorPropertyAttribute((this.Name + "Color"))
                };
            }

            set
            {
                base.AttributeArray = value;
            }
        }

        public override string DisplayName
        {
            get
            {
                return _parentObject.Name;
            }
        }

        public override object GetValue(object component)
        {
            // A component that is not a ScenarioInstance makes this cast throw.
            var experiment = (ScenarioInstance)component;
            // Looked up by the constraint's current name, so the result follows renames.
            return experiment.GetConstraintResult(_parentObject.Name);
        }

        public override Type ComponentType
        {
            get
            {
                return typeof(ScenarioInstance);
            }
        }

        public override Type PropertyType
        {
            get
            {
                return typeof(ConstraintValue);
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public override void SetValue(object component, object value)
        {
            throw new NotSupportedException();
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
            throw new NotSupportedException();
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }

    internal class ConstraintColorPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Only the constraint's name is used here, to find its result on each read.
        /// </summary>
        private ExperimentConstraint _machinePlanConstraint;
        internal ConstraintColorPropertyDescriptor(string name, ExperimentConstraint machinePlanConstraint) :
            base(name + "Color", null)
        {
            _machinePlanConstraint = machinePlanConstraint;
        }

        protected override Attribute[] AttributeArray
        {
            get
            {
                return new Attribute[]
                {
                    new BrowsableAttribute(false),
                };
            }

            set
            {
                base.AttributeArray = value;
            }
        }

        /// <summary>
        /// A result below the lower bound swaps colors: the background becomes Tomato and the font
        /// takes the default background color. A result above the upper bound keeps the background
        /// and uses a Tomato font. Any other case, including a missing result or another component
        /// type, keeps the default background with an empty font color.
        /// </summary>
        public override object GetValue(object component)
        {
            Color color = Color.FromArgb(255, 200, 192, 216);
            Color font = Color.Empty;

            ScenarioInstance experiment = component as ScenarioInstance;
            if (experiment != null)
            {
                ConstraintValue temp = experiment.GetConstraintResult(_machinePlanConstraint.Name);
                if (temp != null)
                {
                    if (temp.IsBelowLowerBound())
                    {
                        font = color;
                        color = Color.Tomato;
                    }
                    else if (temp.IsAboveUpperBound())
                        font = Color.Tomato;
                }
            }

            return new DynamicDisplayBackgroundColorInfo(color, font);
        }

        public override Type PropertyType
        {
            get
            {
                return typeof(DynamicDisplayBackgroundColorInfo);
            }
        }

        public override Type ComponentType
        {
            get
            {
                return typeof(ObjectInstance);
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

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
