/*
 * Decides whether two list types can be used together: Object and Node accept each other,
 * Transporter accepts Object, and any other type matches only itself. The test is not symmetric:
 * Transporter with Object gives true, but Object with Transporter gives false.
 */
using Dorvetec;

namespace PropertyGrid
{
    internal static class ListTypeExtensions
    {
        public static bool IsCompatibleWith(this ListType y, ListType z)
        {
            switch (y)
            {

                case ListType.Object:
                    {
                        return z == ListType.Object || z == ListType.Node;
                    }
                case ListType.Node:
                    {
                        return z == ListType.Node || z == ListType.Object;
                    }
                case ListType.Transporter:
                    {
                        return z == ListType.Transporter || z == ListType.Object;
                    }
                default:
                    {
                        return y == z;
                    }
            }
        }
    }
}
