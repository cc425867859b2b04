using System.Collections.Generic;

namespace DorvetecTypes
{
    /// <summary>
    /// A geometry that a display node can build: its pieces and, when skinned, its bone
    /// hierarchy, binding pose and animations.
    /// </summary>
    internal interface IGeometrySource
    {
        IEnumerable<IGeometryPieceSource> Pieces { get; }

        IEnumerable<IGeometryAnimationSource> Animations { get; }

        ushort[] BoneHierarchy { get; }

        SkeletonBonePosition[] BoneBindingPose { get; }
    }
}
