/*
 * Base for inference sessions, wrapping one model. Run checks the input width and trained state,
 * then delegates to RunCore. It clamps negative results to zero when the model uses simple
 * rounding.
 */
using Localization;
using Recording;
using System;

namespace Routing
{
    internal abstract class InferenceSession2 : IDisposable
    {       
        protected readonly NeuralNetworkModel _neuralNetwork;

        public InferenceSession2(NeuralNetworkModel model)
        {
            _neuralNetwork = model;
        }

        public NeuralNetworkModel Model => _neuralNetwork;

        public float Run(float[] inputs)
        {
            if (inputs.Length != Model.NumberInputNodes)
            {
                throw new ArgumentException(string.Format(ResourceStrings.NeuralNetworkModelExceptionUnexpectedNumberInputs(),
                    inputs.Length.ToString(), Model.NumberInputNodes.ToString()), nameof(inputs));
            }

            // An untrained model gives NaN rather than an exception, and RunCore is never reached.
            if (!Model.IsTrained)
            {
                return float.NaN;
            }

            var result = RunCore(inputs);
            // For example, -0.3 becomes 0 under simple rounding and stays -0.3 otherwise.
            if (result < 0 && Model.UseSimpleRounding)
            {
                result = 0;
            }

            return result;
        }

        protected abstract float RunCore(float[] x);

        public abstract void Dispose();
    }
}
