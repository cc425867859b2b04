namespace GalteZa
{
    public interface IEventDefinition
    {
        /// <summary>
        /// Settable, so a description can change after the definition is made.
        /// </summary>
        string Description { get; set; }
    }
}
