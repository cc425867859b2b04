// Stand-in for System.Runtime.CompilerServices.IsExternalInit (.NET 5+), which the compiler needs for
// init accessors and records; Mono's mscorlib lacks it.
namespace System.Runtime.CompilerServices
{
    internal static class IsExternalInit
    {
    }
}
