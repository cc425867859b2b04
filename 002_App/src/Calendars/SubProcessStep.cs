/*
 * Wraps a sub-process delegate as a step factory. When called, it hands the delegate a new
 * BranchBuilder bound to the resolver and the stored SeizeMode, then returns the outcome of that
 * branch.
 */
using System;
using Definitions;
using Schedules;

// ReSharper disable once CheckNamespace
namespace Calendars
{
    internal class SubProcessStep : IStepFactory
    {
        private Action<BranchBuilder> _subProcess;
        private SeizeMode _mode;

        public SubProcessStep(Action<BranchBuilder> subProcess, SeizeMode mode)
        {
            _subProcess = subProcess;
            _mode = mode;
        }

        public StepContext CreateAndInitStep(ProcessElement process, MergeLabelResolver resolver)
        {
            BranchBuilder branch = new BranchBuilder(resolver, _mode);
            // The delegate must add its steps to this branch before the check below reads HasGoTo.
            _subProcess(branch);
            // HasGoTo reporting false means the branch was not closed with MergeTo().
            if (!branch.HasGoTo)
                throw new Exception("Sub process did not end with a MergeTo()");
            return branch.Outcome;
        }
    }
}
