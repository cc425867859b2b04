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
                bdy = new List<GeometryPieceSource>(skins);
            }
            if (bdy != null)
            {
                foreach (GeometryPieceSource piece in bdy)
                {
                    ((DynamicPieceSource)piece).A(this);
                }
            }
            bdZ = skeletonData;
        }
    }
}
