/*
 * Models a dense feedforward network as an ordered list of layers, where each layer reads the
 * outputs of the layer before it and the final layer yields one value. BuildLayers or the XML body
 * reader fills that list. GetWeights, SetWeights, GetBiases and SetBiases copy values in and out
 * of the list, layer by layer. Propagate runs the layers in order for an inference session.
 * ToModelProto exports the same list as an ONNX graph. The trainer settings live in private fields
 * that are saved as XML attributes. The layer weights are saved as a binary archive entry that the
 * XML body points to.
 */
using Allocation;
using Localization;
using Onnx;
using PropertyGrid;
using Recording;
using Routing;
using Scheduling;
using Dorvetec;
using Dorvetec.Engine.NeuralNetworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Xml;
// disable missing xml comments and suppress messages
#pragma warning disable 1591

#pragma warning disable 162 // should stop complaining about unreachable code

namespace Experimentation
{
    internal class FeedforwardNetworkModel : NeuralNetworkModel
    {
        /// <summary>
        /// Read-only wrapper over _hiddenLayers, created once in the constructor so LayerView
        /// always reflects the live list, including the final output layer.
        /// </summary>
        readonly ReadOnlyListView<FeedforwardLayer> _hiddenLayerList;
        readonly List<FeedforwardLayer> _hiddenLayers = new List<FeedforwardLayer>();

        public FeedforwardNetworkModel(global::Storage.ObjectDefinition modelData, int inputNodes)
            : base(modelData, inputNodes)
        {
            _hiddenLayerList = ReadOnlyListExtensions.AsReadOnly<FeedforwardLayer>(_hiddenLayers);
        }

        /// <summary>
        /// Replaces all layers: k hidden sizes produce k + 1 layers, and the extra last layer has
        /// one Identity node. For example, 4 inputs with sizes [8, 3] give 4→8 Tanh, 8→3 Tanh and
        /// 3→1 Identity.
        /// </summary>
        public void BuildLayers(int[] numberHiddenNodes)
        {
            if (numberHiddenNodes is null)
            {
                throw new ArgumentNullException(nameof(numberHiddenNodes));
            }

            // Cleared before validation, so a count of zero or less throws after the earlier
            // layers were already added and leaves the list partly built.
            _hiddenLayers.Clear();

            var k = numberHiddenNodes.Length;
            for (var i = 0; i < k + 1; ++i)
            {
                // Each layer's input width is the previous layer's output width, so a layer's
                // weight matrix must match the layer added just before it.
                var nodesConnected = i == 0 ? NumberInputNodes : _hiddenLayers[i - 1].OutputCount;
                var currentNodeCount = i < k ? numberHiddenNodes[i] : 1;
                if (currentNodeCount <= 0)
                {
                    throw new ArgumentException("Number hidden nodes is not greater than 0.", nameof(numberHiddenNodes));
                }
                var activationFunction = i < k ? ActivationFunctionType.Tanh : ActivationFunctionType.Identity;
                _hiddenLayers.Add(new FeedforwardLayer(this, nodesConnected, currentNodeCount, activationFunction));
            }
        }

        /// <summary>
        /// After clearing, IsTrained is false and CreateGraphProto returns null.
        /// </summary>
        public void ClearLayers()
        {
            _hiddenLayers.Clear();
        }

        public ReadOnlyListView<FeedforwardLayer> LayerView => _hiddenLayerList;

        /// <summary>
        /// Each entry is a copy of one layer's [inputs, outputs] matrix, in layer order, so editing
        /// the result does not change the model.
        /// </summary>
        public float[][,] GetWeights()
        {
            var weightMatrices = new float[_hiddenLayers.Count][,];
            for (var i = 0; i < _hiddenLayers.Count; i++)
            {
                weightMatrices[i] = _hiddenLayers[i].GetWeightMatrix();
            }

            return weightMatrices;
        }

        /// <summary>
        /// Needs one matrix per layer, in layer order, each shaped like that layer's current
        /// matrix. A shape mismatch at layer i throws after layers before i were already
        /// overwritten.
        /// </summary>
        public void SetWeights(float[][,] weights)
        {
            if (weights.GetLength(0) != _hiddenLayers.Count)
            {
                throw new ArgumentException("Array size mismatch.", nameof(weights));
            }
            for (var i = 0; i < _hiddenLayers.Count; i++)
            {
                _hiddenLayers[i].SetWeightMatrix(weights[i]);
            }
        }

        public float[][] GetBiases()
        {
            var biasArrays = new float[_hiddenLayers.Count][];
            for (var i = 0; i < _hiddenLayers.Count; i++)
            {
                biasArrays[i] = _hiddenLayers[i].GetBiases();
            }

            return biasArrays;
        }

        /// <summary>
        /// Same contract as SetWeights: one array per layer, each as long as that layer's output
        /// count. Earlier layers keep their new values if a later one throws.
        /// </summary>
        public void SetBiases(float[][] biases)
        {
            if (biases.GetLength(0) != _hiddenLayers.Count)
            {
                throw new ArgumentException("Array size mismatch.", nameof(biases));
            }
            for (var i = 0; i < _hiddenLayers.Count; ++i)
            {
                _hiddenLayers[i].SetBiases(biases[i]);
            }
        }

        /// <summary>
        /// Inverts BuildLayers by dropping the final output layer. Layers 4→8, 8→3, 3→1 give [8,
        /// 3], and a single output layer gives an empty array. Returns null only when no layers
        /// exist.
        /// </summary>
        public int[] GetHiddenNodeCounts()
        {
            if (_hiddenLayers.Count == 0)
            {
                return null;
            }
            var numberHiddenNodes = new int[_hiddenLayers.Count - 1];
            for (int i = 0; i < _hiddenLayers.Count - 1; ++i)
            {
                numberHiddenNodes[i] = _hiddenLayers[i].OutputCount;
            }
            return numberHiddenNodes;
        }

        /// <summary>
        /// layerOutputs must hold one buffer per layer, each sized to that layer's OutputCount.
        /// Each filled buffer becomes the next layer's input, so the last buffer holds the network
        /// result.
        /// </summary>
        public void Propagate(float[] inputs, float[][] layerOutputs)
        {
            var prevOutputs = inputs;
            for (int l = 0; l < _hiddenLayers.Count; ++l)
            {
                _hiddenLayers[l].ComputeOutput(prevOutputs, layerOutputs[l]);
                prevOutputs = layerOutputs[l];
            }
        }

        /// <summary>
        /// The producer version is built from the assembly's major, minor and build numbers. Graph
        /// is null when no layers exist.
        /// </summary>
        public override ModelProto ToModelProto()
        {
            var assemblyName = GetType().Assembly.GetName();
            var proto = new ModelProto
            {
                IrVersion = 7,
                ProducerName = "Dorvetec",
                ProducerVersion = $"{assemblyName.Version.Major}.{assemblyName.Version.Minor}.{assemblyName.Version.Build}",
                Domain = string.Empty,
                ModelVersion = 0,
                DocString = GetGridObjectDescription() ?? string.Empty,
                Graph = CreateGraphProto()
            };
            var opsetImport = new Onnx.OperatorSetIdProto
            {
                Version = 7,
                Domain = "ai.onnx"
            };
            proto.OpsetImport.Add(opsetImport);
            return proto;
        }


        /// <summary>
        /// Declares a float input of shape [NumberInputNodes], then lets each layer append its
        /// nodes in order. Order matters because each layer wires itself to the last node already
        /// in the graph. The final layer names its output "output", which matches the declared
        /// output of shape [1].
        /// </summary>
        private GraphProto CreateGraphProto()
        {
            if (_hiddenLayers.Count > 0)
            {
                var graphProto = new GraphProto
                {
                    Name = "Network"
                };
                OnnxGraphExtensions.AddInput(graphProto, "input", TensorProto.Types.DataType.Float, new long[] { NumberInputNodes });
                for (var i = 0; i < _hiddenLayers.Count; ++i)
                {
                    _hiddenLayers[i].AddToGraph(graphProto);
                }
                OnnxGraphExtensions.AddOutput(graphProto, "output", TensorProto.Types.DataType.Float, new long[] { 1 });
                return graphProto;
            }
            return null;
        }

        /// <summary>
        /// Loading weights back from an ONNX model is not supported for this model type; any call
        /// throws.
        /// </summary>
        protected override void UpdateFromModelProtoCore(ModelProto proto)
        {
            throw new InvalidOperationException("Operation not supported.");
        }

        /// <summary>
        /// Any layer present counts as trained; InferenceSession2.Run returns NaN otherwise.
        /// </summary>
        public override bool IsTrained => _hiddenLayers.Count > 0;

        /// <summary>
        /// The session sizes its buffers from the layers present at this moment, so create it after
        /// the layers are built or loaded.
        /// </summary>
        public override InferenceSession2 CreateInferenceSession()
        {
            return new FeedforwardSession(this);
        }

        /// <summary>
        /// With no layers, the hidden sizes fall back to one hidden layer as wide as the input.
        /// </summary>
        public TrainingOptions GetTrainerOptions()
        {
            var options = new TrainingOptions();

            options.FeatureCount = NumberInputNodes;
            options.HiddenLayerSizes = GetHiddenNodeCounts() ?? new int[] { NumberInputNodes };

            options.WindowSize = _trainingValidationHoldoutPercentage;
            options.HorizonSize = _trainingTestHoldoutPercentage;
            options.BatchSize = _trainingMaxEpochs;
            options.Optimizer = _trainingOptimizerType;
            options.LearningRate = _trainingLearningRate;
            options.Momentum = _trainingMomentum;
            options.Beta1 = _trainingBeta1;
            options.Beta2 = _trainingBeta2;
            options.Epsilon = _trainingEarlyStoppingMinDelta;
            options.MaxEpochs = _trainingEarlyStoppingPatience;
            options.RandomSeed = _trainingSkipFirstEpochs;

            return options;
        }

        /// <summary>
        /// Assigns each field from the same option property that GetTrainerOptions fills it into,
        /// so a get followed by an apply leaves every field unchanged.
        /// </summary>
        public void ApplyTrainerOptions(TrainingOptions options)
        {
            _trainingValidationHoldoutPercentage = options.WindowSize;
            _trainingTestHoldoutPercentage = options.HorizonSize;
            _trainingMaxEpochs = options.BatchSize;
            _trainingOptimizerType = options.Optimizer;
            _trainingLearningRate = options.LearningRate;
            _trainingMomentum = options.Momentum;
            _trainingBeta1 = options.Beta1;
            _trainingBeta2 = options.Beta2;
            _trainingEarlyStoppingMinDelta = options.Epsilon;
            _trainingEarlyStoppingPatience = options.MaxEpochs;
            _trainingSkipFirstEpochs = options.RandomSeed;
        }

        #region GridProperties
        public override string ObjectType => "Feedforward Neural Network Model";

        #region GridPropertiesDeclaration
        public override string GetGridObjectClassName()
        {
            return ResourceStrings.FeedforwardNeuralNetworkModelName();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.FeedforwardNeuralNetworkModelDescription();
        }

        /// <summary>
        /// Adds no properties of its own and returns the base list unchanged.
        /// </summary>
        public override TreeItemList GetGridPropertyItemList(TreeItemList properties, global::Bindings.ObjectDefinition modelContext)
        {
            return base.GetGridPropertyItemList(properties, modelContext);
        }
        #endregion GridPropertiesDeclaration
        #endregion GridProperties

        /// <summary>
        /// Trainer settings with defaults that match the default arguments passed in
        /// WriteXmlAttributes. The optimizer type starts at its enum's default value.
        /// </summary>
        private int _trainingValidationHoldoutPercentage = 15;
        private int _trainingTestHoldoutPercentage = 15;
        private int _trainingMaxEpochs = 1000;
        private OptimizerType _trainingOptimizerType;
        private double _trainingLearningRate = 0.01;
        private double _trainingMomentum = 0.9;
        private double _trainingBeta1 = 0.9;
        private double _trainingBeta2 = 0.999;
        private double _trainingEarlyStoppingMinDelta = 0.0001;
        private int _trainingEarlyStoppingPatience = 10;
        private int _trainingSkipFirstEpochs;

        /// <summary>
        /// Also serves as the XML element name through XmlElementName.
        /// </summary>
        internal const string ModelTypeName = "FeedforwardNeuralNetworkModel";

        protected override string XmlElementName => ModelTypeName;

        #region XmlIo
        protected override void ReadXmlAttributes(XmlReader reader, XmlReadContext id)
        {
            // The base attributes are read first; each trainer attribute is then routed to its
            // field through a setter lambda typed to that field.
            base.ReadXmlAttributes(reader, id);
            XmlFormatter.ReadBoolAttribute(reader, "TrainerValidationHoldoutPercentage", (int v) => _trainingValidationHoldoutPercentage = v);
            XmlFormatter.ReadBoolAttribute(reader, "TrainerTestHoldoutPercentage", (int v) => _trainingTestHoldoutPercentage = v);
            XmlFormatter.ReadBoolAttribute(reader, "TrainerMaxEpochs", (int v) => _trainingMaxEpochs = v);
            XmlFormatter.ReadBoolAttribute<OptimizerType>(reader, "TrainerOptimizerType", v => _trainingOptimizerType = v);
            XmlFormatter.ReadBoolAttribute(reader, "TrainerLearningRate", (double v) => _trainingLearningRate = v);
            XmlFormatter.ReadBoolAttribute(reader, "TrainerMomentum", (double v) => _trainingMomentum = v);
            XmlFormatter.ReadBoolAttribute(reader, "TrainerBeta1", (double v) => _trainingBeta1 = v);
            XmlFormatter.ReadBoolAttribute(reader, "TrainerBeta2", (double v) => _trainingBeta2 = v);
            XmlFormatter.ReadBoolAttribute(reader, "TrainerEarlyStoppingMinDelta", (double v) => _trainingEarlyStoppingMinDelta = v);
            XmlFormatter.ReadBoolAttribute(reader, "TrainerEarlyStoppingPatience", (int v) => _trainingEarlyStoppingPatience = v);
            XmlFormatter.ReadBoolAttribute(reader, "TrainerSkipFirstEpochs", (int v) => _trainingSkipFirstEpochs = v);
        }

        protected override void WriteXmlAttributes(XmlWriter writer)
        {
            // The last argument of each call is the same default the field starts with.
            base.WriteXmlAttributes(writer);
            XmlFormatter.WriteIntAttributeIfChanged(writer, "TrainerValidationHoldoutPercentage", _trainingValidationHoldoutPercentage, 15);
            XmlFormatter.WriteIntAttributeIfChanged(writer, "TrainerTestHoldoutPercentage", _trainingTestHoldoutPercentage, 15);
            XmlFormatter.WriteIntAttributeIfChanged(writer, "TrainerMaxEpochs", _trainingMaxEpochs, 1000);
            XmlFormatter.WriteEnumAttribute(writer, "TrainerOptimizerType", _trainingOptimizerType);
            XmlFormatter.WriteDoubleAttribute(writer, "TrainerLearningRate", _trainingLearningRate, 0.01);
            XmlFormatter.WriteDoubleAttribute(writer, "TrainerMomentum", _trainingMomentum, 0.9);
            XmlFormatter.WriteDoubleAttribute(writer, "TrainerBeta1", _trainingBeta1, 0.9);
            XmlFormatter.WriteDoubleAttribute(writer, "TrainerBeta2", _trainingBeta2, 0.999);
            XmlFormatter.WriteDoubleAttribute(writer, "TrainerEarlyStoppingMinDelta", _trainingEarlyStoppingMinDelta, 0.0001);
            XmlFormatter.WriteIntAttributeIfChanged(writer, "TrainerEarlyStoppingPatience", _trainingEarlyStoppingPatience, 10);
            XmlFormatter.WriteIntAttributeIfChanged(writer, "TrainerSkipFirstEpochs", _trainingSkipFirstEpochs, 0);
        }

        protected override bool ReadXmlBody(XmlReader reader, XmlReadContext id)
        {
            // Elements the base class recognises are consumed there first. Only otherwise is a
            // FeedforwardData element tried.
            if (base.ReadXmlBody(reader, id))
            {
                return true;
            }
            if (XmlFormatter.ReadSimpleElement(reader, "FeedforwardData", null,
                    x => XmlFormatter.ReadSimpleElement(x, "FileRef", r =>
                    {
                        // The FileRef Name attribute is the archive entry that WriteXmlBody
                        // created. Its blob holds an Int32 layer count followed by each layer in
                        // FeedforwardLayer.Write format.
                        var fileName = r.GetAttribute("Name");
                        using (var blobReadStream = id.Archive().OpenReadStream(fileName))
                        {
                            using (var blobReader = new BinaryReader(blobReadStream))
                            {
                                // Existing layers are dropped only once the blob is open. Layers
                                // are then appended in file order, so the input-to-output chain is
                                // preserved.
                                _hiddenLayers.Clear();
                                var hiddenLayerCount = blobReader.ReadInt32();
                                for (var i = 0; i < hiddenLayerCount; i++)
                                {
                                    var hiddenLayer = FeedforwardLayer.Read(this, blobReader, id);
                                    _hiddenLayers.Add(hiddenLayer);
                                }
                            }
                        }
                    }, null)))
            {
                return true;
            }
            return false;
        }

        protected override void WriteXmlBody(XmlWriter writer, ItemsDocumentWriter container)
        {
            // The blob is written to the archive before the XML that refers to it. The entry path
            // uses the coordinator name and this model's name.
            var asset = container.Archive.CreateEntry($@"Models\{ModelContext.Coordinator.Name}\NeuralNetworkModels\{Name}.FeedforwardData");
            using (var blobWriteStream = asset.OpenWriteStream())
            {
                using (var blobWriter = new BinaryWriter(blobWriteStream))
                {
                    // The layout is a layer count, then each layer in list order, which is exactly
                    // what ReadXmlBody expects.
                    blobWriter.Write(_hiddenLayers.Count);
                    foreach (var hiddenLayer in _hiddenLayers)
                    {
                        hiddenLayer.Write(blobWriter);
                    }
                }
            }
            // Only the entry name goes into the XML; the weights themselves stay in the binary
            // entry.
            writer.WriteStartElement("FeedforwardData");
            writer.WriteStartElement("FileRef");
            XmlFormatter.WriteAttribute(writer, "Name", asset.Name);
            writer.WriteEndElement();
            writer.WriteEndElement();

            base.WriteXmlBody(writer, container);
        }
        #endregion XmlIo

        #region Missing xml comment and suppress warnings pragma footer 
#pragma warning restore 1591
        #endregion 
    }
}
