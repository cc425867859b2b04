/*
 * Tracks labels while a process flow is built, keeping a stack of StepEndpoints frames, each
 * label's entry point, and the connectors waiting on each label. Connectors are only queued until
 * BindConnectors connects each one to its label's entry point, so a jump may name a label that is
 * registered later.
 */
namespace Schedules
{
    using System;
    using System.Collections.Generic;
    using LogExpressions;
    using Definitions;
    using Tables;
    using ModelElements;

    class MergeLabelResolver
    {
        private ProcessElement _process;
        private Stack<StepEndpoints> _builders = new Stack<StepEndpoints>();
        private Dictionary<string, EntryPointPropertyInstance> _mergeLabels = new Dictionary<string, EntryPointPropertyInstance>();
        private Dictionary<string, List<Connector>> _mergePoints = new Dictionary<string, List<Connector>>();

        public MergeLabelResolver(ProcessElement process)
        {
            _process = process;
        }

        public ProcessElement Model { get { return this._process; } }

        public void PushFrame(StepEndpoints blder)
        {
            _builders.Push(blder);
        }
        public void PopFrame()
        {
            _builders.Pop();
        }
        /// <summary>
        /// Throws if no frame has been pushed.
        /// </summary>
        public StepEndpoints CurrentFrame
        {
            get
            {
                if(_builders.Count == 0)
                {
                    throw new Exception();
                }
                return _builders.Peek();
            }
        }

        /// <summary>
        /// Each label may be registered only once; a second registration throws and the first entry
        /// point is kept.
        /// </summary>
        public void RegisterLabel(string label, EntryPointPropertyInstance originationNode)
        {
            if (_mergeLabels.ContainsKey(label))
            {
                throw new Exception("Detected a duplicate merge label");
            }
            _mergeLabels[label] = originationNode;
        }
        /// <summary>
        /// Any number of connectors may wait on one label; for example, two jumps to the same label
        /// give a list of two, both connected to that label's entry point.
        /// </summary>
        public void AddPendingConnector(string label, Connector mergePointNode)
        {
            List<Connector> mergePointNodes;
            if (!_mergePoints.TryGetValue(label, out mergePointNodes))
            {
                mergePointNodes = new List<Connector>();
                _mergePoints[label] = mergePointNodes;
            }
            mergePointNodes.Add(mergePointNode);
        }

        /// <summary>
        /// Each pass removes one label, so the loop runs once per key copied at the start. On a
        /// missing label it throws, leaving earlier labels already connected. After a full run the
        /// pending map is empty, so a second call does nothing.
        /// </summary>
        public void BindConnectors()
        {
            string[] keys = new string[_mergePoints.Keys.Count];
            _mergePoints.Keys.CopyTo(keys, 0);

            int i = 0;
            while(_mergePoints.Count > 0)
            {
                string label = keys[i];
                List<Connector> pnList = _mergePoints[label];
                _mergePoints.Remove(label);

                EntryPointPropertyInstance origNode;
                if (!_mergeLabels.TryGetValue(label, out origNode))
                {
                    throw new Exception(string.Format("Could not find merge label: {0}", label));
                }
                pnList.ForEach(mergePoint => mergePoint.Connect(origNode));

                i++;
            }
        }
    }
}
