namespace GalteZa
{
    /// <summary>
    /// A plain collection of states, the type IElementData exposes.
    /// </summary>
    public interface IStates : IDorvetecCollection<IState>
    {
    }
}
