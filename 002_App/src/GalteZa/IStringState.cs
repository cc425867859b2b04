namespace GalteZa
{
    public interface IStringState : IState
    {
        /// <summary>
        /// Value is a string here, while the StateValue from IState stays a double.
        /// </summary>
        string Name { get; }
        string Value { get; set; }
    }
}
