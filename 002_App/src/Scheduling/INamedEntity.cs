namespace Scheduling
{
    /// <summary>
    /// A named item edited in a grid: its name, and the check of a value typed into one of its
    /// fields.
    /// </summary>
    internal interface INamedEntity
    {
        string Name { get; set; }

        /// <summary>
        /// False, with errorText set, when value is not acceptable for the field. A prompt answered
        /// once is kept in promptDecisionCache so the question is not asked again.
        /// </summary>
        bool Validate(string propertyName, string value, ref string errorText, ref object promptDecisionCache);
    }
}
