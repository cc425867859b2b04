namespace Textures
{
    using System;
    using System.Collections.Generic;
    using App.Geometry;
    using App.Tools;

    /// <summary>
    /// Keeps drawn objects as they are for the length of a run: while it lives, each object holds
    /// a lock of the drawing (ChangeTracker.IsLocked), so it can't be edited, and disposing it
    /// (at the end of the run) gives them back.
    /// </summary>
    internal sealed class ObjectKeeper : IDisposable
    {
        private readonly ChangeTracker tracker;
        private List<IDisplayContainer> objects;

        public ObjectKeeper(ChangeTracker tracker, List<IDisplayContainer> objects)
        {
            this.tracker = tracker;
            this.objects = objects ?? new List<IDisplayContainer>();
            foreach (IDisplayContainer item in this.objects)
            {
                tracker.LockItem(item);
            }
        }

        public void Dispose()
        {
            if (objects == null)
            {
                return;
            }
            foreach (IDisplayContainer item in objects)
            {
                tracker.UnlockItem(item);
            }
            objects = null;
        }
    }
}
