namespace Behaviors
{
    /// <summary>
    /// A point collector that can offer construction lines while it collects.
    /// </summary>
    internal interface IConstructionLineSupplier
    {
        bool ShouldUseConstructionLines { get; }
        IConstructionLineSource CreateProvider();
    }
}
