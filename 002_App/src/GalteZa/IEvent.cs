namespace GalteZa
{
    public interface IEvent
    {
        string Name { get; }
        /// <summary>
        /// Fire takes no arguments and returns nothing, so callers get no result back.
        /// </summary>
        void Fire();
    }
}
