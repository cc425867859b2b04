namespace GalteZa
{
    public interface IElementSchema
    {
        /// <summary>
        /// The four members group what an element declares: functions, events, properties and
        /// states.
        /// </summary>
        IElementFunctions ElementFunctions { get; }
        IEventDefinitions EventDefinitions { get; }
        IPropertyDefinitions PropertyDefinitions { get; }
        IStateDefinitions StateDefinitions { get; }
    }
}
