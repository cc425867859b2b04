namespace GalteZa
{
    public interface IStringStateDefinition : IStateDefinition
    {
        /// <summary>
        /// The initial value is text, matching the string type of IStringState.Value.
        /// </summary>
        string InitialValue { get; set; }
    }
}
