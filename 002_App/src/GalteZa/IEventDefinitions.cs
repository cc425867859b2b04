namespace GalteZa
{
    public interface IEventDefinitions
    {
    }
}
