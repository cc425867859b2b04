/*
 * Positionable object that hands out opaque restore data and later takes such data back.
 */
namespace App.Tools
{
    internal interface IRestorable : App.Geometry.IPositionable
    {
        object GetRestoreData();
        void RestoreTo(object data);
    }
}
