namespace Behaviors
{
    /// <summary>
    /// A line that can carry a path decorator (repeated parts and extrusions along it).
    /// </summary>
    internal interface IDecoratable
    {
        App.Tools.PathDecorator Decorator { get; set; }
    }
}
