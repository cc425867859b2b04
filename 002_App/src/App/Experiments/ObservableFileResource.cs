/*
 * Base for a library source backed by one file path. It opens the file for reading through
 * FileStreamOpener and reports changes and removal as events. Raising either event posts to the
 * supplied SynchronizationContext, so handlers run wherever that context dispatches them rather
 * than on the raising thread. The two callback delegates are created once in the constructor and
 * reused for every post.
 */
using System;
using System.IO;

namespace App.Experiments
{
    internal abstract class ObservableFileResource : Scheduling.LibrarySource
    {
        private string fullyQualifiedPathName;
        private System.Threading.SynchronizationContext synchronizationContext;
        private System.Threading.SendOrPostCallback resourceChangedCallback;
        private System.Threading.SendOrPostCallback resourceRemovedCallback;
        private Scheduling.ILogSink log;

        public ObservableFileResource(string fullyQualifiedPathName, System.Threading.SynchronizationContext synchronization)
            : this(fullyQualifiedPathName, synchronization, null)
        {
        }

        /// <summary>
        /// The synchronization context must be non-null before RaiseResourceChanged or
        /// RaiseResourceRemoved is called, because both post to it directly. The log may be null,
        /// and WriteLog then does nothing.
        /// </summary>
        public ObservableFileResource(string fullyQualifiedPathName, System.Threading.SynchronizationContext synchronization, Scheduling.ILogSink log)
        {
            this.fullyQualifiedPathName = fullyQualifiedPathName;
            synchronizationContext = synchronization;
            this.log = log;
            resourceChangedCallback = OnResourceChanged;
            resourceRemovedCallback = OnResourceRemoved;
        }
        protected void WriteLog(string message)
        {
            if (log != null)
            {
                log.LogMessage(message);
            }
        }
        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(fullyQualifiedPathName); }
        }

        public string FullyQualifiedPathName
        {
            get { return fullyQualifiedPathName; }
        }

        public virtual string RelativePathFromLoadLocation
        {
            get { return null; }
        }

        /// <summary>
        /// Returns null when the file is missing, which FileStreamOpener reports by returning null.
        /// It also returns null when opening throws an IOException, which is logged first.
        /// </summary>
        public Stream OpenReadStream()
        {
            try
            {
                return Steps2.FileStreamOpener.OpenForRead(fullyQualifiedPathName);
            }
            catch (System.IO.IOException e)
            {
                WriteLog(string.Format("Failed to open file '{0}' with exception '{1}'", fullyQualifiedPathName, e.Message));
                return null;
            }
        }

        public event Action<Scheduling.LibrarySource> ResourceChanged;
        public event Action<Scheduling.LibrarySource> ResourceRemoved;

        public void RaiseResourceChanged()
        {
            synchronizationContext.Post(resourceChangedCallback, this);
        }
        private void OnResourceChanged(object state)
        {
            // This runs on the context, and the handler list is read only at dispatch time. So
            // handlers attached after the post but before it runs are still called.
            if (ResourceChanged != null)
                ResourceChanged(state as Scheduling.LibrarySource);
        }

        public void RaiseResourceRemoved()
        {
            synchronizationContext.Post(resourceRemovedCallback, this);
        }
        private void OnResourceRemoved(object state)
        {
            if (ResourceRemoved != null)
                ResourceRemoved(state as Scheduling.LibrarySource);
        }
    }
}
