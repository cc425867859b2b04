/*
 * Disposable object whose only other member is a Touch call.
 */
namespace ComponentExtensions
{
    internal interface ITouchable : System.IDisposable
    {
        void Touch();
    }
}
