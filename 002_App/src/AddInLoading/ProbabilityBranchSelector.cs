using System;
using System.Collections.Generic;
using Dorvetec;
using Scheduling;
using Properties;
using Localization;
using System.Runtime.CompilerServices;
using System.Linq;
namespace AddInLoading
{
    /// <summary>
    /// Holds a set of Loopback connectors for use when picking a random branch.
    /// This is meant to be a wrapper to the loopback and loopback sequences used in the weighted conditional.
    /// </summary>
    internal class ProbabilityBranchSelector
    {
        #region Instance Fields.

        private readonly TaskSequenceInstance _parentTaskSequence;
        private readonly List<BranchCandidate> _loopbackConnectors = new List<BranchCandidate>();
        private readonly ReadOnlyListView<BranchCandidate> _readOnlyLoopbackConnectors;
        private bool _randomNumberIsSet;
        /// <summary>
        /// Empty() means no branch was chosen, or the random draw fell beyond the total weight.
        /// </summary>
        private BranchCandidate _currentLoopback = BranchCandidate.Empty();

        #endregion
        #region Constructors.

        /// <summary>
        /// Constructor for a loopback sequence
        /// </summary>
        /// <param name="parentTaskSequence">The parent task sequence that the connectors are part of.</param>
        public ProbabilityBranchSelector(TaskSequenceInstance parentTaskSequence)
        {
            _parentTaskSequence = parentTaskSequence;
            _readOnlyLoopbackConnectors = ReadOnlyListExtensions.AsReadOnly(_loopbackConnectors);
        }

        #endregion
        #region Methods.

        /// <summary>
        /// Adds the specified loopback connector to the sequence if it has the same from tasks
        /// </summary>
        /// <returns>Was the connector added to the sequence</returns>
        internal bool AddCandidate(BranchCandidate loopback)
        {
            //add the connector to the sequence if there are no other connectors in the sequence yet or if it has the same from tasks (sequence connectors have to have the same from tasks)
            if (_loopbackConnectors.Count == 0 || _loopbackConnectors[0].Tasks().SequenceEqual(loopback.Tasks()))
            {
                _loopbackConnectors.Add(loopback);
                return true;
            }
            return false;
        }

        #endregion
        #region Properties.

        /// <summary>
        /// List of loopbacks in sequence.
        /// </summary>
        [SpecialName]
        public ReadOnlyListView<BranchCandidate> Candidates() { return _readOnlyLoopbackConnectors; }

        /// <summary>
        /// Indicates if this sequence has chosen a branch already.
        /// </summary>
        [SpecialName]
        public bool IsSelected()
        {
            return _randomNumberIsSet;
        }

        [SpecialName]
        private void SetSelected(bool value)
        {
            _randomNumberIsSet = value;
        }


        /// <summary>
        /// Gets the chosen branch.
        /// </summary>
        [SpecialName]
        public BranchCandidate ChooseCandidate()
        {
            if (!this.IsSelected())
            {
           
                if (this._parentTaskSequence.Sequence().TraceFlag)
                {
                    var traceLine = string.Format(ResourceStrings.TraceTaskSequenceEvaluatingProbabilisticDecisionPoint(), this._loopbackConnectors.Count.ToString(), this._parentTaskSequence.Sequence().HierarchicalName, this._parentTaskSequence.OwnerName());
                    this._parentTaskSequence.Sequence().traceMethod(this._parentTaskSequence.Token(), ScopeKind.Scope0, traceLine);
                }


                //pick a branch and then set each other branch false
                double totalWeight = 0;
                double[] cumulProb= new double[this._loopbackConnectors.Count];
                for (int index = 0; index < this._loopbackConnectors.Count; index++)
                {
                    // Weights are re-evaluated on each new selection, so expressions can change
                    // between passes.
                    double branchWeight = this._loopbackConnectors[index].GetProbability();
                    totalWeight += branchWeight;
                    // Running totals. Weights 0.2, 0.5 and 0.3 give cumulative values 0.2, 0.7 and
                    // 1.0.
                    cumulProb[index] = totalWeight;
                }

                // Rounding to 10 places keeps float noise such as 1.0000000000000002 from counting
                // as an overflow. An excess is reported, but the draw still goes ahead.
                if (Math.Round(totalWeight, 10) > 1)
                {
                    ErrorReporter.ReportErrorInContext((Calendars.ExecutionContext)this._parentTaskSequence.Token() ?? this._parentTaskSequence.Sequence(), string.Format(ResourceStrings.ErrorTaskSequenceLoopbackBranchBranchProbabilityOutOfRange(), totalWeight.ToString(), this._parentTaskSequence.Sequence().HierarchicalName, this._parentTaskSequence.OwnerName()));
                }

                
                // The stream index comes from the owner's InitialCount, so each owner draws from
                // its own random stream.
                double random = this._parentTaskSequence.Sequence().GetRunContext().EventRegistry().GetStream(this._parentTaskSequence.InitialCount()).Uniform(0, 1, this._parentTaskSequence.Sequence().GetRunContext().RandomnessDisabled());

                for (int branchIndex = 0; branchIndex < this._loopbackConnectors.Count; branchIndex++)
                {
                    // A draw of 0.65 against 0.2, 0.7, 1.0 picks the second branch. The >0 test
                    // skips a branch at the start that has zero weight. If the total is below 1, a
                    // draw above it selects nothing.
                    if (cumulProb[branchIndex] > 0 && random <= cumulProb[branchIndex])
                    {
                        if (this._parentTaskSequence.Sequence().TraceFlag)
                        {
                            var traceLine = this._loopbackConnectors[branchIndex].GetDescription();
                            this._parentTaskSequence.Sequence().traceMethod(this._parentTaskSequence.Token(), ScopeKind.Scope0, traceLine);
                        }

                        this._currentLoopback = this._loopbackConnectors[branchIndex];
                        break;
                    }
                }

                if (this._currentLoopback.IsEmpty() && this._parentTaskSequence.Sequence().TraceFlag)
                {
                    var traceLine = string.Format(ResourceStrings.TraceTaskSequenceNoLoopbackBranchSelected(), this._parentTaskSequence.Sequence().HierarchicalName, this._parentTaskSequence.OwnerName());
                    this._parentTaskSequence.Sequence().traceMethod(this._parentTaskSequence.Token(), ScopeKind.Scope0, traceLine);
                }
                // The choice is cached, even when empty, until ClearSelection, so every connector
                // in the group sees the same result.
                this.SetSelected(true);
            }
            return _currentLoopback;
        }

        /// <summary>
        /// Resets the cached random number for a new sequence in the token.
        /// This must be done any time a loopback is taken so that a new random
        /// number can be picked.
        /// </summary>
        internal void ClearSelection()
        {
            _currentLoopback = BranchCandidate.Empty();
            this.SetSelected(false);
        }

        /// <summary>
        /// Resets the cached random number for the sequence in the token and clears
        /// the list of connectors in the sequence.
        /// </summary>
        internal void ClearAll()
        {
            // Unlike ClearSelection, this also drops the candidate list, so the group must be
            // filled again before its next use.
            _currentLoopback = BranchCandidate.Empty();
            this.SetSelected(false);
            _loopbackConnectors.Clear();
        }


        #endregion
    }
}
