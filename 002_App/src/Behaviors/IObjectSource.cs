namespace Behaviors
{
    /// <summary>
    /// Something under the cursor that stands for a running object: hit tests and tips use it.
    /// </summary>
    internal interface IObjectSource
    {
        Storage.ObjectRunSpace GetRunSpace();
        string ObjectTip { get; }
    }
}
