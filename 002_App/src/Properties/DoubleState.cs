/*
 * A scalar double state whose value lives in StoredValue. Writes through SetValue notify
 * subscribers, while writes through table import do not.
 */
using Bindings;
using LogExpressions;

namespace Properties {
    internal class DoubleState : DoubleBackedStateBase<double, DoubleValueOperations> {
        #region Constructors
        public DoubleState(StateVariable2 variable, ElementRunSpace runSpace)
            : base(variable, runSpace) {
        }
        #endregion

        #region Value Property
        [System.Runtime.CompilerServices.SpecialName]
        public double GetValue() {
            return StoredValue;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetValue(double value) {
            // Notifies with scope Any, so every subscriber runs and the changed flag is set.
            StoredValue = value;
            NotifyChange(StateInstance.ChangeKind.None);
        }
        #endregion

        #region DoubleBackedStateBase Overrides
        protected override double CoreDoubleValue {
            get {
                return StoredValue;
            }
        }
        protected override void SetCoreDoubleValue(double value) {
            // Writes without a notification, so SetTableValue imports change the value silently.
            StoredValue = value;
        }
        #endregion
    }
}
