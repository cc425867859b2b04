/*
 * Applies a material to a subpart reached through a path of transforms, with the texture size
 * capped by a maximum dimension.
 */
namespace App.Geometry
{
    internal interface ISubpartMaterialApplier
    {
        void ApplyMaterial(System.Collections.Generic.IList<IVisualTransform> subpartPath, int maxTextureDimension, DorvetecTypes.IMaterial pTextureMaterial);
    }
}
