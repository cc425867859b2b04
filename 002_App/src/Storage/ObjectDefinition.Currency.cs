namespace Storage
{
    /// <summary>
    /// The definition's currency settings: the default currency that unit lists of currency
    /// values are filtered by.
    /// </summary>
    internal partial class ObjectDefinition
    {
        public global::Calendars.CallbackSource GetCurrencySettings()
        {
            return classRegistry;
        }
    }
}
