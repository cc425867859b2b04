/*
 * Read-write rotation contract, plus a mode enum with two values, hidden and visible.
 */
namespace App.Geometry
{
    internal interface IRotatable
    {
        double Rotation { get; set; }
    }
    
    internal enum ModeKind
    {
        Hidden,
        Visible
    }
}
