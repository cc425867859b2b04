namespace Behaviors
{
    /// <summary>
    /// A drawn item whose height above its base can be read and set.
    /// </summary>
    internal interface IHasHeight
    {
        double Height { get; set; }
    }
}
