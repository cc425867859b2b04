using System;

namespace GalteZa.Extensions
{
    public interface IFileAddInProperty : IAddInProperty
    {
        /// <summary>
        /// Handlers supply the file by setting Location on the event args.
        /// </summary>
        event EventHandler<FileAddInPropertyGetLocationEventArgs> GetLocation;
        string FileFilter { get; set; }
    }
}
