/*
 * Holds the settings for training a neural network, with CreateDefault supplying a starting set.
 * Values are stored exactly as set, with no validation. FeatureCount can only be set from within
 * the assembly and is left at 0 by CreateDefault.
 */
using Dorvetec.Engine.NeuralNetworks;

namespace Allocation
{
	internal class TrainingOptions
	{
		private int featureCount;
		private int windowSize;
		private int horizonSize;
		private int[] hiddenLayerSizes;
		private int batchSize;
		private OptimizerType optimizer;
		private double learningRate;
		private double momentum;
		private double beta1;
		private double beta2;
		private double epsilon;
		private int maxEpochs;
		private int randomSeed;

		public int FeatureCount
		{
			get { return this.featureCount; }
			internal set { this.featureCount = value; }
		}

		public int WindowSize
		{
			get { return this.windowSize; }
			set { this.windowSize = value; }
		}

		public int HorizonSize
		{
			get { return this.horizonSize; }
			set { this.horizonSize = value; }
		}

		public int[] HiddenLayerSizes
		{
			// The array is cloned on both get and set, so callers never share the stored array. It
			// is null until set and CreateDefault does not set it, so reading it first throws
			// NullReferenceException; setting null also throws.
			get { return (int[])this.hiddenLayerSizes.Clone(); }
			set { this.hiddenLayerSizes = (int[])value.Clone(); }
		}

		public int BatchSize
		{
			get { return this.batchSize; }
			set { this.batchSize = value; }
		}

		public OptimizerType Optimizer
		{
			get { return this.optimizer; }
			set { this.optimizer = value; }
		}

		public double LearningRate
		{
			get { return this.learningRate; }
			set { this.learningRate = value; }
		}

		public double Momentum
		{
			get { return this.momentum; }
			set { this.momentum = value; }
		}

		public double Beta1
		{
			get { return this.beta1; }
			set { this.beta1 = value; }
		}

		public double Beta2
		{
			get { return this.beta2; }
			set { this.beta2 = value; }
		}

		public double Epsilon
		{
			get { return this.epsilon; }
			set { this.epsilon = value; }
		}

		public int MaxEpochs
		{
			get { return this.maxEpochs; }
			set { this.maxEpochs = value; }
		}

		public int RandomSeed
		{
			get { return this.randomSeed; }
			set { this.randomSeed = value; }
		}

		public static TrainingOptions CreateDefault()
		{
			// Defaults select Adam with beta1 0.9 and beta2 0.999, and a window and horizon of 15
			// each.
			return new TrainingOptions
			{
				WindowSize = 15,
				HorizonSize = 15,
				BatchSize = 1000,
				Optimizer = OptimizerType.Adam,
				LearningRate = 0.01,
				Momentum = 0.9,
				Beta1 = 0.9,
				Beta2 = 0.999,
				Epsilon = 0.0001,
				MaxEpochs = 10,
				RandomSeed = 0
			};
		}

		public TrainingOptions()
		{
		}
	}
}
