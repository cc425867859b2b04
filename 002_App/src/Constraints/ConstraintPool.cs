/*
 * Keeps ConstraintManager instances for one ModelRun so they can be reused. Acquire pops a pooled
 * manager, or builds a new one when the stack is empty, and then initializes it from the given run
 * spaces. Release clears a manager and pushes it back for a later Acquire. The event arguments
 * pair a constraint with a flag telling whether its state change is a shortage.
 */
using System;
using System.Collections.Generic;
using App.Experiments;
using App.Inventory;
using Resources2;
using Storage;
using Tables;

namespace Constraints
{
    internal sealed class ConstraintPool
    {
        private readonly ModelRun _modelRun;

        /// <summary>
        /// Last in, first out: the most recently released manager is handed out first, and a new
        /// manager is built only when this stack is empty.
        /// </summary>
        private readonly Stack<ConstraintManager> _pool;

        public ConstraintPool(ModelRun modelRun)
        {
            _modelRun = modelRun;
            _pool = new Stack<ConstraintManager>();
        }

        public ConstraintManager Acquire(
            Definitions.TokenRunSpace2 tokenRunSpace,
            ObjectRunSpace objectRunSpace,
            List<ConstraintLogicRunSpace> constraintLogicRunSpaces,
            RepeatGroup materialAvailabilityConstraintsRepeatingPropertyInstance)
        {
            ConstraintManager manager;
            if (_pool.Count == 0)
            {
                manager = new ConstraintManager(_modelRun);
            }
            else
            {
                manager = _pool.Pop();
            }
            // Pooled and new managers both pass through the same InitializeConstraints call, so a
            // caller gets a manager set up the same way whichever path supplied it.
            manager.InitializeConstraints(
                tokenRunSpace,
                objectRunSpace,
                constraintLogicRunSpaces,
                materialAvailabilityConstraintsRepeatingPropertyInstance);

            return manager;
        }

        public void Release(ConstraintManager manager)
        {
            // ClearAll runs at release time, so a manager waiting in the stack holds no state from
            // its previous use.
            manager.ClearAll();
            _pool.Push(manager);
        }
    }

    internal sealed class ConstraintStateEventArgs : EventArgs
    {
        private readonly ConstraintBase _constraint;

        private readonly bool _isShortage;

        public ConstraintStateEventArgs(ConstraintBase constraint, bool isShortage)
        {
            _constraint = constraint;
            _isShortage = isShortage;
        }

        public ConstraintBase Constraint()
        {
            return _constraint;
        }

        public bool IsShortage()
        {
            return _isShortage;
        }
    }
}
