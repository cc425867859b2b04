namespace GalteZa
{
    public interface IElementData
    {
        /// <summary>
        /// Only a getter, so the states collection itself cannot be swapped through this interface.
        /// </summary>
        IStates States { get; }
    }
}
