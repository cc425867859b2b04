/*
 * Defines three step factories: two that only carry a label, for merge points and jumps, and one
 * that resolves to the routing of the process end step. The label factories return an empty
 * context because ProcessStepBuilder.CreateSteps checks for them by type and reads only their
 * label.
 */
using Definitions;
using Schedules;

// ReSharper disable once CheckNamespace
namespace Calendars
{
    internal class MergeLabelStep : IStepFactory
    {
        private string _label;

        public MergeLabelStep(string label)
        {
            _label = label;
        }

        public string GetLabel()
        {
            return _label;
        }

        public StepContext CreateAndInitStep(ProcessElement process, MergeLabelResolver resolver)
        {
            return default(StepContext);
        }
    }

    internal class GoToStep : IStepFactory
    {
        private string _label;

        public GoToStep(string label)
        {
            _label = label;
        }

        public string GetLabel()
        {
            return _label;
        }

        public StepContext CreateAndInitStep(ProcessElement process, MergeLabelResolver resolver)
        {
            return default(StepContext);
        }
    }

    internal class ProcessEndStep : IStepFactory
    {
        public StepContext CreateAndInitStep(ProcessElement process, MergeLabelResolver resolver)
        {
            // Only the routing of the end step is filled in, and the endpoints and label keep
            // their defaults.
            return new StepContext() { Definition = process.GetEndStep().Routing };
        }

        public ProcessEndStep()
        {
        }
    }
}
