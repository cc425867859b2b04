/*
 * Decides whether an item may move under a given selection set.
 */
namespace App.Geometry
{
    internal interface ISelectionMoveRule
    {
        bool CanMoveUnderSelectionSet(Decorations.ItemSet settings);
    }
}
