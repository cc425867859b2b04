namespace GalteZa.Extensions
{
    /// <summary>
    /// Implicit values: CandidateSelected is 0 and Selected is 1.
    /// </summary>
    public enum SelectionRuleNotificationReason
    {
        CandidateSelected,
        Selected,
    }
}
