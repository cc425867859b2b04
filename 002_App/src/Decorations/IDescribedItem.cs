/*
 * Named and described item with a unique ID and a property grid object; it can produce a thumbnail
 * at a given size using a display library.
 */
using System.ComponentModel;

namespace Decorations
{
    internal interface IDescribedItem : INotifyPropertyChanged
    {
        string Name { get; }
        string Description { get; }
        System.Drawing.Image GetOrCreateThumbnail(App.Geometry.IDisplayLibrary host, int width, int height);

        /// <summary>
        /// The item offers this Changed event, which passes an IDescribedItem, in addition to
        /// INotifyPropertyChanged.
        /// </summary>
        event System.Action<IDescribedItem> Changed;
        System.Guid UniqueID { get; }

        PropertyGrid2.IGridObject PropertyGridObject { get; }
    }
}
