/*
 * Holds one element reference as variable state and subscribes to the size-changed event of that
 * element's population agent, so the reference clears itself when that size changes. Every change
 * of the stored value goes through SetReference, which unhooks from the old agent and notifies the
 * old element before it stores and hooks up the new one. AssignElement and the ExpressionValue
 * setter also raise a change notification, while CopyFromCore and
 * SetExpressionValueWithoutRunSpaceNotifications do not.
 */
using System;

namespace App.Collections
{ 
    class AssignableVariable:Tables.ExpressionStateBase<LogExpressions.ElementRunSpace,ElementValueHandler>
    {
        public AssignableVariable(LogExpressions.ElementGridInstance y, LogExpressions.ElementRunSpace z) : base(y, z)
        {
        }
        EventHandler sizeChangedHandler;
        /// <summary>
        /// Created once and then cached, so adding and removing the handler both use one delegate
        /// instance.
        /// </summary>
        EventHandler SizeChangedHandler
        {
            get
            {
                if (sizeChangedHandler == null)
                {
                    sizeChangedHandler = new EventHandler(OnReferenceSizeChanged);
                }
                return sizeChangedHandler;
            }
        }
        internal override void InitializeStateImpl(Bindings.StateInstance.InitializationMode y)
        {
            // Clearing the reference first detaches the handler and sends the removal notice
            // before base initialization runs.
            SetReference(null);
            base.InitializeStateImpl(y);
        }
        void SetReference(LogExpressions.ElementRunSpace y)
        {
            // Assigning the same reference again does nothing, so no handler is unhooked and
            // re-added and no removal or addition notice is sent.
            if (!object.ReferenceEquals(StoredValue, y))
            {
                Textures.PopulationAgent z = ElementReferenceHelper.GetReference(StoredValue);
                if(z != null)
                { 
                    z.RemoveSizeChangedHandler(SizeChangedHandler);
                }
                StoredValue?.NotifyReferenceRemoved();
                StoredValue = y;
                Textures.PopulationAgent z2 = ElementReferenceHelper.GetReference(StoredValue);
                if(z2 != null)
                {
                    z2.AddSizeChangedHandler(SizeChangedHandler);
                }
                StoredValue?.NotifyReferenceAdded();
            }
        }
        protected override void CopyFromCore(Bindings.StateInstance y)
        {
            SetReference(((AssignableVariable)y).StoredValue);
        }
        public LogExpressions.ElementRunSpace GetElement()
        {
            return StoredValue;
        }
        public void AssignElement(LogExpressions.ElementRunSpace y)
        {
            SetReference(y);
            NotifyChange(Bindings.StateInstance.ChangeKind.None, -1);
        }
        public override Expressions2.ExpressionValue ExpressionValue
        {
            get
            {
                return base.ExpressionValue;
            }
            set
            {
                var z = value.GetElement();
                SetReference(z);
                NotifyChange(Bindings.StateInstance.ChangeKind.None, -1);
            }
        }
        public override object TableValue(Descriptors.IStatisticsSettings y)
        {
            // The table shows "[None]" for an empty reference and otherwise the element's name.
            if (StoredValue == null) return "[None]";
            return StoredValue.Name;
        }
        public override void SetTableValue(object o, Descriptors.IStatisticsSettings z)
        {
        }
        public override void SetExpressionValueWithoutRunSpaceNotifications(Expressions2.ExpressionValue value)
        {
            SetReference((LogExpressions.ElementRunSpace)value);
        }
        public override Dorvetec.ExpressionResultType ExpressionType
        {
            get { return Dorvetec.ExpressionResultType.ElementReference; }
        }
        /// <summary>
        /// A size change of the referenced agent clears the reference, and clearing it also removes
        /// this handler.
        /// </summary>
        void OnReferenceSizeChanged(object o, EventArgs y)
        {
            SetReference(null);
        }
    }
}
