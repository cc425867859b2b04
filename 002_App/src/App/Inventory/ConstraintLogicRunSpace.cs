/*
 * Constraint logic run space that only forwards construction to the element run space base.
 */
namespace App.Inventory
{
    internal class ConstraintLogicRunSpace : LogExpressions.ElementRunSpace
    {
        /// <summary>
        /// Passes all three arguments unchanged to the base constructor and keeps no state.
        /// </summary>
        public ConstraintLogicRunSpace(Storage.ObjectRunSpace objectRunSpace, App.Experiments.ModelRun modelRun, LogExpressions.ModelElement modelElement)
            : base(objectRunSpace, modelRun, modelElement)
        {
        }
    }
}
