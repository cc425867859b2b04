/*
 * Lets a schedule registrar build a selection rule from the edited property group and report its
 * identifier.
 */
using Experimentation;
using GalteZa.Extensions;
using System;
using Tables;
using Storage;

namespace Visuals
{
    internal class SelectionRuleAdapter : RulePropertyEditor
    {
        internal SelectionRuleAdapter(ScheduleRegistrar registrar, string name) : base(registrar, name)
        {
        }

        public ISelectionRule CreateSelectionRule()
        {
            // Needs definition to be a ScheduleRegistrar, or the as-cast yields null and this call
            // throws.
            return ((object)definition as ScheduleRegistrar).CreateSelectionRule(propertyGroup);
        }

        public Guid GetSelectionRuleId()
        {
            return ((object)definition as ScheduleRegistrar).GetIdentifier();
        }
    }
}
