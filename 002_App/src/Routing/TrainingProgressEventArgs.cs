/*
 * Immutable progress data for one training epoch: the epoch number, training loss, validation loss
 * and learning rate, each fixed at construction and exposed through read-only properties.
 */
using System;

namespace Routing
{
    internal class TrainingProgressEventArgs : EventArgs
    {
        readonly int _epoch;
        readonly double _loss;
        readonly double _validationLoss;
        readonly double _learningRate;

        public TrainingProgressEventArgs(int epoch, double loss, double validationLoss, double learningRate)
        {
            _epoch = epoch;
            _loss = loss;
            _validationLoss = validationLoss;
            _learningRate = learningRate;
        }

        public int Epoch => _epoch;

        public double Loss => _loss;

        public double ValidationLoss => _validationLoss;

        public double LearningRate => _learningRate;
    }
}
