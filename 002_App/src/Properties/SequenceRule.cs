using System;
using Bindings;
using Experimentation;
using Visuals;

namespace Properties
{
  /// <summary>
  /// Value of a selection rule property: the chosen add-in selection rule and its settings.
  /// </summary>
  internal class SequenceRule : Tables.RuleBasedProperty<SelectionRuleAdapter, ScheduleRegistrar, SelectionRuleProperty>
  {
    public SequenceRule( SelectionRuleProperty definition, TableRow row )
      : base( definition, row )
    {
    }

    /// <summary>
    /// The rule chosen, ready to be asked for a selection; null when none is chosen.
    /// </summary>
    public GalteZa.Extensions.ISelectionRule CreateSelectionRule()
    {
      return GetElement()?.CreateSelectionRule();
    }

    protected override Guid GuidOf( SelectionRuleAdapter rule )
    {
      return rule.GetSelectionRuleId();
    }

    protected override string RuleGuidAttributeName
    {
      get { return "RuleGuid"; }
    }
  }
}
