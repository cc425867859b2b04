using System.ComponentModel;

namespace ComponentExtensions
{
    /// <summary>
    /// Represents a wrapper over an object that also exposes the object-specific descriptor list (i.e. used by property grids).
    /// </summary>
    internal interface IBindingListSource
    {
        /// <summary>
        /// This list supplies the per-object descriptors that property grids consume.
        /// </summary>
        IBindingList PropertyDescriptorInterceptorBindingList_CoreList { get; }
    }
}
