/*
 * Gets and sets a size held as an untyped object.
 */
namespace Decorations
{
    internal interface ISizeable
    {
        object GetSize();
        void SetSize(object summary);
    }
}
