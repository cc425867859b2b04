/*
 * Keeps a list reference as expression state and ties a size-changed handler to the population
 * agent that the current reference resolves to. A size change on that agent clears the reference.
 * Every assignment goes through SetListReference, which detaches the handler from the old agent,
 * stores the new reference and then attaches the handler to the new agent. Setting ExpressionValue
 * also raises a change notification. Table display shows the qualified name or "[None]", and table
 * writes have no effect.
 */
using System;
using App.Collections;
using Bindings;
using Descriptors;
using Expressions2;
using LogExpressions;
using ModelElements;
using Dorvetec;
using Tables;
using Textures;

namespace PropertyGrid {
    class ListReferenceExpression : ExpressionStateBase<ListReference2, ListReferenceComparer> {
        public ListReferenceExpression(ExpressionContext context, ElementRunSpace element) : base(context, element) {
        }

        /// <summary>
        /// Clearing the reference before base initialization also detaches the handler from any
        /// agent left over from earlier use.
        /// </summary>
        internal override void InitializeStateImpl(StateInstance.InitializationMode mode) {
            SetListReference(ListReference2.Empty);
            base.InitializeStateImpl(mode);
        }

        private EventHandler sizeChangedHandler;

        /// <summary>
        /// The delegate is created once and then reused for every attach and detach.
        /// </summary>
        EventHandler GetSizeChangedHandler() {
            if (sizeChangedHandler == null) {
                sizeChangedHandler = new EventHandler(OnSizeChanged);
            }

            return sizeChangedHandler;
        }

        void SetListReference(ListReference2 reference) {
            // Only a different underlying value moves the handler, so an equal reference is still
            // stored but is never attached a second time.
            Boolean changed = StoredValue.GetValue() != reference.GetValue();

            if (changed) {
                // The old agent must be read before StoredValue is overwritten, otherwise the handler
                // could not be detached from it.
                PopulationAgent oldAgent = ElementReferenceHelper.GetReference(StoredValue.GetValue());

                if (oldAgent != null) {
                    oldAgent.RemoveSizeChangedHandler(GetSizeChangedHandler());
                }
            }

            StoredValue = reference;

            if (changed) {
                PopulationAgent newAgent = ElementReferenceHelper.GetReference(StoredValue.GetValue());

                if (newAgent != null) {
                    newAgent.AddSizeChangedHandler(GetSizeChangedHandler());
                }
            }
        }

        public override ExpressionValue ExpressionValue {
            get {
                return base.ExpressionValue;
            }

            set {
                ListReference2 reference = value.GetList();
                SetListReference(reference);
                NotifyChange(StateInstance.ChangeKind.None, -1);
            }
        }

        public override object TableValue(IStatisticsSettings settings) {
            if (StoredValue.IsEmpty()) {
                return "[None]";
            }

            return StoredValue.GetQualifiedName();
        }

        public override void SetTableValue(object value, IStatisticsSettings settings) {
        }

        public override ExpressionResultType ExpressionType {
            get {
                return ExpressionResultType.ListReference;
            }
        }

        /// <summary>
        /// Any size change of the referenced agent drops the reference, and SetListReference then
        /// detaches this handler from that agent.
        /// </summary>
        private void OnSizeChanged(object o, EventArgs e) {
            SetListReference(ListReference2.Empty);
        }
    }
}
