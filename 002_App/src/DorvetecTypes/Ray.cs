namespace DorvetecTypes
{
    /// <summary>
    /// A half-line from Origin along Direction.
    /// </summary>
    internal struct Ray
    {
        public Vector3 Origin;
        public Vector3 Direction;
    }
}
