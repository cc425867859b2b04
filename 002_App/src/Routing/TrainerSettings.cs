/*
 * Holds fixed names and timeout for an external neural-network trainer process, default training
 * hyperparameters, and a single-precision hyperbolic tangent.
 */
using Dorvetec.Engine.NeuralNetworks;
using sys = System;

namespace Routing
{
    internal static class TanhActivation
    {
        /// <summary>
        /// Delegates to MathF.Tanh; results lie between -1 and 1.
        /// </summary>
        public static float Tanh(float x)
        {
            return sys.MathF.Tanh(x);
        }
    }
    
    internal static class TrainerSettings
    {
        // "Constants"
        public const int DefaultTimeoutMs = 1000;
        public const string TrainerExecutableName = "DorvetecNeuralNetworkTrainer.exe";
        public const string TrainerProcessName = "NeuralNetworkTrainer";
        /// <summary>
        /// This is a mutable static field rather than a constant, so a change at run time affects
        /// every later reader.
        /// </summary>
        public static bool UseExternalTrainer = true;
        public static class TrainingDefaults
        {
            public const int EarlyStoppingPatience = 15;
            public const int ValidationInterval = 15;
            public const int MaxEpochs = 1000;
            public const OptimizerType DefaultOptimizer = OptimizerType.Adam;
            public const double LearningRate = 0.01;
            public const double Momentum = 0.9;
            public const double Beta1 = 0.9;
            public const double Beta2 = 0.999;
            public const double Epsilon = 0.0001;
            public const int MinBatchSize = 10;
            public const int InitialSeed = 0;
            public const int BatchSize = 32;
        }
    }
}
