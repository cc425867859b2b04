/*
 * Wraps a list of skinned pieces and optional skeleton data as one mesh, copying the list and
 * making this mesh the owner of every piece.
 */
using App.Geometry;
using Decorations;
using System.Collections.Generic;
namespace App.Tools
{
    internal class SkinnedMesh : MeshGeometrySource
    {
        public SkinnedMesh(List<DynamicPieceSource> skins) : this(skins, (SkeletonData)null)
        {
        }
        public SkinnedMesh(List<DynamicPieceSource> skins, SkeletonData skeletonData)
        {
            if (skins != null)
            {
                pieces = new List<GeometryPieceSource>(skins);
            }
            if (pieces != null)
            {
                // Owners are set on the copied list, so each piece points at this mesh even if the
                // caller keeps using the original list.
                foreach (GeometryPieceSource piece in pieces)
                {
                    ((DynamicPieceSource)piece).SetOwner(this);
                }
            }
            data = skeletonData;
        }
    }
}
