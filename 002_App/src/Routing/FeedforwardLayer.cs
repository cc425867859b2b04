/*
 * Holds one dense layer's weights and biases and computes its outputs. The same layer writes its
 * own ONNX nodes and its binary record. Weights are indexed [input, output], the bias vector has
 * one entry per output, and the activation is applied per output node. Each layer's node names
 * derive from its position in the owning model's layer list, which ties the ONNX nodes to that
 * order.
 */
using Allocation;
using Experimentation;
using Google.Protobuf;
using Onnx;
using Dorvetec.Engine.NeuralNetworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xml;

// disable missing xml comments and suppress messages
#pragma warning disable 1591

namespace Routing
{
    /// <summary>
    /// Represents a dense neural network layer.
    /// </summary>
    internal class FeedforwardLayer
    {
        readonly FeedforwardNetworkModel _model;
        
        readonly int _nodesIn;
        readonly int _nodesOut;
        readonly ActivationFunctionType _activationFunction;
        readonly float[,] _weights;
        readonly float[] _biases;

        public FeedforwardLayer(
            FeedforwardNetworkModel model,
            int nodesIn,
            int nodesOut,
            ActivationFunctionType activationFunction)
        {
            _model = model;
            _nodesIn = nodesIn;
            _nodesOut = nodesOut;
            _activationFunction = activationFunction;
            // Rows are input nodes and columns are output nodes, so column o holds every weight
            // that feeds output o.
            _weights = new float[nodesIn, nodesOut];
            _biases = new float[nodesOut];
        }

        public FeedforwardNetworkModel Owner => _model;
        public int InputCount => _nodesIn;
        public int OutputCount => _nodesOut;
        public ActivationFunctionType ActivationType => _activationFunction;

        public float GetWeight(int row, int col)
        {
            return _weights[row, col];
        }

        /// <summary>
        /// Returns a clone, so callers cannot change the layer through the result.
        /// </summary>
        public float[,] GetWeightMatrix()
        {
            return (float[,])_weights.Clone();
        }

        public void SetWeight(int row, int col, float value)
        {
            _weights[row, col] = value;
        }

        /// <summary>
        /// Array.Copy treats a two-dimensional array as flat row-major storage, so row i starts at
        /// element i × columns. Rows are copied one at a time after the shape check.
        /// </summary>
        public void SetWeightMatrix(float[,] weights)
        {
            if (weights.GetLength(0) != _weights.GetLength(0) || weights.GetLength(1) != _weights.GetLength(1))
            {
                throw new ArgumentException("Matrix size mismatch.", nameof(weights));
            }
            for (int i = 0; i < weights.GetLength(0); ++i)
            {
                Array.Copy(
                    weights, i * weights.GetLength(1),
                    _weights, i * weights.GetLength(1),
                    weights.GetLength(1));
            }
        }

        public float GetBias(int node)
        {
            return _biases[node];
        }

        /// <summary>
        /// Returns a clone for the same reason as GetWeightMatrix.
        /// </summary>
        public float[] GetBiases()
        {
            return (float[])_biases.Clone();
        }

        public void SetBias(int node, float value)
        {
            _biases[node] = value;
        }

        public void SetBiases(float[] biases)
        {
            if (biases.Length != _biases.Length)
            {
                throw new ArgumentException("Array size mismatch.", nameof(biases));
            }
            Array.Copy(biases, _biases, biases.Length);
        }

        /// <summary>
        /// outputs[o] is the sum of inputs[i] × W[i, o], plus b[o], passed through tanh for Tanh
        /// layers; other activation types leave the value unchanged. For example, inputs [1, 2]
        /// with column [0.5, -1] and bias 0.5 give -1, which tanh turns into about -0.76. The loop
        /// runs over inputs.Length, so inputs must not be longer than the weight rows.
        /// </summary>
        public void ComputeOutput(float[] inputs, float[] outputs)
        {
            for (int o = 0; o < OutputCount; ++o)
            {
                outputs[o] = 0.0f;
                for (int i = 0; i < inputs.Length; ++i)
                {
                    outputs[o] += inputs[i] * _weights[i, o];
                }
                outputs[o] += _biases[o];
                switch (ActivationType)
                {
                    case ActivationFunctionType.Tanh:
                        outputs[o] = TanhActivation.Tanh(outputs[o]);
                        break;
                }
            }
        }

        public void AddToGraph(GraphProto graphProto)
        {
            // find the hidden layer index
            var hiddenLayerIndex = _model.LayerView.IndexOf(this);
            // Prefix numbers layers from 1, so the second layer's nodes are layer2_MatMul,
            // layer2_Add and layer2_Tanh.
            var prefix = "layer" + (hiddenLayerIndex + 1).ToString();

            #region Add Weights
            {
                // Flattened row-major to match the [inputs, outputs] shape declared on the
                // initializer.
                var weightLayout = new float[_weights.Length];
                long weightLayoutOffset = 0;
                for (int i = 0; i < _weights.GetLength(0); i++) // row
                {
                    for (int j = 0; j < _weights.GetLength(1); j++) // cols
                    {
                        weightLayout[weightLayoutOffset++] = _weights[i, j];
                    }
                }

                byte[] weightBytes = weightLayout.SelectMany(f => BitConverter.GetBytes(f)).ToArray();
                var weightsId = prefix + "_Weights";
                OnnxGraphExtensions.AddInitializer(
                    graphProto, weightsId, TensorProto.Types.DataType.Float,
                    new long[] { _weights.GetLength(0), _weights.GetLength(1) },
                    ByteString.CopyFrom(weightBytes));

                var matMulType = OnnxOpType.MatMul;
                var matMulId = prefix + "_" + matMulType.ToString();
                // The first layer reads the graph input. Later layers read the previous node,
                // which is the previous layer's activation because layers are appended in order.
                OnnxGraphExtensions.AddNode(graphProto, matMulId, matMulType,
                    new[] { hiddenLayerIndex == 0 ? "input" : graphProto.Node.Last().Name, weightsId }, matMulId);

                #region Add Biases
                var biasesId = prefix + "_Biases";
                byte[] biasesBytes = _biases.SelectMany(f => BitConverter.GetBytes(f)).ToArray();
                OnnxGraphExtensions.AddInitializer(
                    graphProto, biasesId, TensorProto.Types.DataType.Float,
                    new long[] { _biases.Length }, ByteString.CopyFrom(biasesBytes));

                var addType = OnnxOpType.Add;
                var addId = prefix + "_" + addType.ToString();
                OnnxGraphExtensions.AddNode(graphProto, addId, addType,
                    new[] { graphProto.Node.Last().Name, biasesId }, addId);
                #endregion
            }
            #endregion

            {
                // The activation enum name must also name an OnnxOpType value; otherwise export
                // stops with an exception.
                if (!Enum.TryParse<OnnxOpType>(Enum.GetName(typeof(ActivationFunctionType), ActivationType), out OnnxOpType type))
                {
                    throw new InvalidOperationException("Undefined ONNX operator type.");
                }
                var id = prefix + "_" + type.ToString();
                // Only the last layer's activation outputs "output", the name CreateGraphProto
                // declares as the graph output.
                OnnxGraphExtensions.AddNode(graphProto, id, type, graphProto.Node.Last().Name, hiddenLayerIndex == _model.LayerView.Count - 1 ? "output" : id);
            }
        }

        /// <summary>
        /// Record layout: in, out, activation as Int32, weight rows, weight columns, row-major
        /// weights, bias count, biases. Writing the dimensions twice lets Read cross-check them.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(InputCount);
            writer.Write(OutputCount);
            writer.Write((int)ActivationType);
            writer.Write(_weights.GetLength(0));
            writer.Write(_weights.GetLength(1));
            for (int i = 0; i < _weights.GetLength(0); ++i)
            {
                for (int j = 0; j < _weights.GetLength(1); ++j)
                {
                    writer.Write(_weights[i, j]);
                }
            }
            writer.Write(_biases.Length);
            foreach (var f in _biases)
            {
                writer.Write(f);
            }
        }

        public static FeedforwardLayer Read(FeedforwardNetworkModel model, BinaryReader reader, XmlReadContext context)
        {
            var nodesIn = reader.ReadInt32();
            var nodesOut = reader.ReadInt32();
            var activationFunction = (ActivationFunctionType)reader.ReadInt32();
            var weightMatrix = reader.ReadInt32();
            var totalNodes = reader.ReadInt32();
            // Rejects records whose repeated dimensions disagree or are negative before any
            // weights are read.
            if (nodesIn < 0 || nodesOut < 0 || weightMatrix != nodesIn || totalNodes != nodesOut)
            {
                throw new InvalidDataException("Layer dimensions mismatch.");
            }
            // Computed as long so that a large row × column product cannot overflow int while
            // counting values.
            var weightCount = (long)weightMatrix * totalNodes;
            var weightValues = new List<float>();
            for (long k = 0; k < weightCount; ++k)
            {
                // Files with a version below 253 store values as doubles, which are narrowed to
                // float; newer files store singles.
                weightValues.Add(context.GetFileVersion() < 253 ? (float)reader.ReadDouble() : reader.ReadSingle());
            }
            var biasesCount = reader.ReadInt32();
            if (biasesCount != nodesOut)
            {
                throw new InvalidDataException("Layer dimensions mismatch.");
            }
            var biasValues = new List<float>();
            for (int j = 0; j < biasesCount; ++j)
            {
                biasValues.Add(context.GetFileVersion() < 253 ? (float)reader.ReadDouble() : reader.ReadSingle());
            }
            var l = new FeedforwardLayer(model, nodesIn, nodesOut, activationFunction);
            var weights = new float[weightMatrix, totalNodes];
            for (int i = 0; i < weightMatrix; ++i)
            {
                for (int j = 0; j < totalNodes; ++j)
                {
                    // Values are row-major, so with 3 columns, element [1, 2] is value 1 × 3 + 2 =
                    // 5.
                    weights[i, j] = weightValues[i * totalNodes + j];
                }
            }
            // The dimensions were checked against nodesIn and nodesOut above, so these setters'
            // shape checks pass.
            l.SetWeightMatrix(weights);
            l.SetBiases(biasValues.ToArray());
            return l;
        }
    }
}
