/*
 * Disposable setter that assigns numeric values by name.
 */
namespace Decorations
{
    internal interface IDoubleSetter : System.IDisposable
    {
        void SetValue(string name, double value);
    }
}
