/*
 * Runs a feedforward model by pushing inputs through its layers with reusable per-layer buffers.
 * The buffers are allocated once from the model's layer sizes, and the result of a run is the
 * single value of the last layer.
 */
using Experimentation;
using Routing;

namespace Recording
{
    internal class FeedforwardSession : InferenceSession2
    {
        readonly FeedforwardNetworkModel _model;
        readonly float[][] _layerOutputs;

        public FeedforwardSession(FeedforwardNetworkModel model)
            : base(model)
        {
            // One buffer per layer, each sized to its OutputCount, as Propagate requires.
            _layerOutputs = new float[model.LayerView.Count][];
            for (int l = 0; l < model.LayerView.Count; ++l)
            {
                _layerOutputs[l] = new float[model.LayerView[l].OutputCount];
            }
            _model = model;
        }

        /// <summary>
        /// The per-layer output buffers; they hold the activations of the last run.
        /// </summary>
        public float[][] LayerOutputs => _layerOutputs;

        protected override float RunCore(float[] inputs)
        {
            _model.Propagate(inputs, _layerOutputs);
            // Run has already rejected untrained models, so at least one layer exists and the last
            // layer has one node.
            return _layerOutputs[_model.LayerView.Count - 1][0];
        }

        /// <summary>
        /// Owns no unmanaged resources, so there is nothing to release.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
