/*
 * Line that has a height and can be deleted, with settable width, style and texture tiling.
 */
namespace App.Tools
{
    internal interface ILineDisplay : Behaviors.IHasHeight, Behaviors.IDeletable2
    {
        double LineWidth { get; set; }
        EvlaRex.LineStyle LineStyle { get; set; }

        bool TileTexture { get; set; }
    }
}
