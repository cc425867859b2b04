namespace Storage
{
    /// <summary>
    /// Grid objects (log expressions and the like) that join or leave this definition: their
    /// errors are checked and recorded in the session's error list, or removed from it.
    /// </summary>
    internal partial class ObjectDefinition
    {
        internal void AddGridObject(PropertyGrid2.IGridObject item)
        {
            if (item != null)
            {
                NotifyGridObjectChanged(item);
            }
        }

        internal void RemoveGridObject(PropertyGrid2.IGridObject item)
        {
            if (item != null)
            {
                Coordinator?.ObjectErrors()?.RemoveObjectErrors(item);
            }
        }
    }
}
