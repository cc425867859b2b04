namespace Recording {
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using Localization;
    using Onnx;
    using PropertyGrid;
    using Properties2;
    using Routing;
    using Xml;

    /// <summary>
    /// A neural network model of an object definition: its name, input width and output rounding,
    /// and the training data records gathered while runs feed it. Subclasses hold the network
    /// itself, write it to an archive entry and create the inference session that runs it.
    /// </summary>
    internal abstract class NeuralNetworkModel : PropertyGrid2.IGridObject, PropertyGrid2.IOwnedByBag, GalteZa.INeuralNetworkModel, IDisposable {
        private readonly Storage.ObjectDefinition owner;
        private string name;
        private int numberInputNodes;
        private bool useSimpleRounding;
        private bool automaticTrainingDataRecording;
        private int maximumTrainingDataRecords;
        private DateTime lastUpdateTime;
        /// <summary>
        /// Each record pairs an inputs array, stored as given, with the actual value.
        /// GetTrainingData hands out this same list, so callers see later additions and clears.
        /// </summary>
        private readonly List<KeyValuePair<double[], double>> trainingData = new List<KeyValuePair<double[], double>>();

        /// <summary>
        /// The name starts empty, not null, so the setter's first assignment sends nothing to the
        /// owner.
        /// </summary>
        protected NeuralNetworkModel(Storage.ObjectDefinition owner, int numberInputNodes) {
            this.owner = owner;
            this.numberInputNodes = numberInputNodes;
            this.name = string.Empty;
        }

        /// <summary>The object definition that holds the model.</summary>
        public Storage.ObjectDefinition ModelContext => owner;

        public string Name {
            get { return name; }
            set {
                // Nothing is sent when the name is unchanged or still empty.
                string oldName = name;
                // The owner is told first, with the new name, so references follow the rename.
                if (owner != null && !string.IsNullOrEmpty(oldName) && oldName != value)
                    owner.AddTimerItem(this, value);
                name = value;
            }
        }

        public int NumberInputNodes => numberInputNodes;

        /// <summary>When set, predictions below zero are returned as zero.</summary>
        public bool UseSimpleRounding {
            get { return useSimpleRounding; }
            set { useSimpleRounding = value; }
        }

        public DateTime LastUpdateTime => lastUpdateTime;

        public abstract bool IsTrained { get; }

        public abstract ModelProto ToModelProto();

        protected abstract void UpdateFromModelProtoCore(ModelProto proto);

        /// <summary>Takes over a trained network and stamps the time of the update.</summary>
        public void UpdateFromModelProto(ModelProto proto) {
            // The core update runs first, so if it throws, the update time keeps its old value.
            UpdateFromModelProtoCore(proto);
            lastUpdateTime = DateTime.Now;
        }

        public abstract InferenceSession2 CreateInferenceSession();

        #region Training data
        /// <summary>Whether runs other than training data runs record training data.</summary>
        public bool AutomaticTrainingDataRecording() => automaticTrainingDataRecording;

        /// <summary>Whether a limit on training data records is set.</summary>
        public bool HasTrainingDataRecordsLimit() => maximumTrainingDataRecords > 0;

        /// <summary>The number of training data records gathered.</summary>
        public int TrainingDataRecordsCount() => trainingData.Count;

        /// <summary>The most training data records the model keeps.</summary>
        public int MaximumTrainingDataRecords() => maximumTrainingDataRecords;

        /// <summary>
        /// Adds one record of inputs and the actual value; with a limit set, records past it are
        /// not kept.
        /// </summary>
        public void AddTrainingDataRecord(double[] inputs, double actual) {
            // Example: with a limit of 3 and 3 records held, a fourth record is dropped silently;
            // older records are never replaced. With no limit the list keeps growing.
            if (HasTrainingDataRecordsLimit() && trainingData.Count >= maximumTrainingDataRecords)
                return;
            trainingData.Add(new KeyValuePair<double[], double>(inputs, actual));
        }

        public IReadOnlyList<KeyValuePair<double[], double>> GetTrainingData() => trainingData;

        public void ClearTrainingData() => trainingData.Clear();
        #endregion

        #region IGridObject members
        public virtual string ObjectType => "Neural Network Model";

        public abstract string GetGridObjectClassName();

        public abstract string GetGridObjectDescription();

        public string GetGridObjectInstanceName() {
            return Name;
        }

        public virtual TreeItemList GetGridPropertyItemList(TreeItemList list, Bindings.ObjectDefinition context) {
            TreeItem namingGroup = TreeItem.Create(ResourceStrings.NamingCategoryName(), null, null, null, true);
            // Every row below goes under this one naming group.
            list.Add(namingGroup);

            list.Add(new TreeItem(ResourceStrings.NeuralNetworkNeuralNetworkModelNameDisplayName(), namingGroup, Name, null, Dorvetec.PropertyGridFeel.none, ResourceStrings.NeuralNetworkNeuralNetworkModelNameDescription(),
                new DelegatedProperty<string>(() => Name, value => Name = value)));
            // A null setter makes the row read-only; the same holds for the trained flag, record
            // count and update time rows.
            list.Add(new TreeItem(ResourceStrings.NeuralNetworkModelNumberInputNodesDisplayName(), namingGroup, NumberInputNodes, null, Dorvetec.PropertyGridFeel.none, ResourceStrings.NeuralNetworkModelNumberInputNodesDescription(),
                new DelegatedProperty<int>(() => NumberInputNodes, null)));
            list.Add(new TreeItem(ResourceStrings.NeuralNetworkModelIsTrainedDisplayName(), namingGroup, IsTrained, null, Dorvetec.PropertyGridFeel.none, ResourceStrings.NeuralNetworkModelIsTrainedDescription(),
                new DelegatedProperty<bool>(() => IsTrained, null)));
            list.Add(new TreeItem(ResourceStrings.NeuralNetworkModelForceNegativeOutputsToZeroDisplayName(), namingGroup, UseSimpleRounding, false, Dorvetec.PropertyGridFeel.none, ResourceStrings.NeuralNetworkModelForceNegativeOutputsToZeroDescription(),
                new DelegatedProperty<bool>(() => UseSimpleRounding, value => UseSimpleRounding = value)));
            list.Add(new TreeItem(ResourceStrings.NeuralNetworkModelAutomaticTrainingDataRecordingDisplayName(), namingGroup, automaticTrainingDataRecording, false, Dorvetec.PropertyGridFeel.none, ResourceStrings.NeuralNetworkModelAutomaticTrainingDataRecordingDescription(),
                new DelegatedProperty<bool>(() => automaticTrainingDataRecording, value => automaticTrainingDataRecording = value)));
            // Grid entries below zero are stored as 0, that is no limit; for example, -5 becomes
            // 0.
            list.Add(new TreeItem(ResourceStrings.NeuralNetworkModelMaximumTrainingDataRecordsLimitDisplayName(), namingGroup, maximumTrainingDataRecords, 0, Dorvetec.PropertyGridFeel.none, ResourceStrings.NeuralNetworkModelMaximumTrainingDataRecordsLimitDescription(),
                new DelegatedProperty<int>(() => maximumTrainingDataRecords, value => maximumTrainingDataRecords = Math.Max(0, value))));
            list.Add(new TreeItem(ResourceStrings.NeuralNetworkModelTrainingDataRecordsCountDisplayName(), namingGroup, TrainingDataRecordsCount(), null, Dorvetec.PropertyGridFeel.none, ResourceStrings.NeuralNetworkModelTrainingDataRecordsCountDescription(),
                new DelegatedProperty<int>(TrainingDataRecordsCount, null)));
            list.Add(new TreeItem(ResourceStrings.NeuralNetworkModelLastUpdateTimeDisplayName(), namingGroup, lastUpdateTime, null, Dorvetec.PropertyGridFeel.none, ResourceStrings.NeuralNetworkModelLastUpdateTimeDescription(),
                new DelegatedProperty<DateTime>(() => lastUpdateTime, null)));
            return list;
        }

        public bool IsOwnedBy(Bindings.ObjectDefinition definition) {
            // Both sides are cast to object, so this compares references across the two definition
            // types and no == overload applies.
            return (object)owner == (object)definition;
        }
        #endregion

        #region XmlIo
        protected abstract string XmlElementName { get; }

        protected virtual void ReadXmlAttributes(XmlReader reader, XmlReadContext context) {
            XmlFormatter.ReadBoolAttribute(reader, "Name", (string v) => name = v);
            XmlFormatter.ReadBoolAttribute(reader, "NumberInputNodes", (int v) => numberInputNodes = v);
            XmlFormatter.ReadBoolAttribute(reader, "ForceNegativeOutputsToZero", (bool v) => useSimpleRounding = v);
            XmlFormatter.ReadBoolAttribute(reader, "AutomaticTrainingDataRecording", (bool v) => automaticTrainingDataRecording = v);
            XmlFormatter.ReadBoolAttribute(reader, "MaximumTrainingDataRecords", (int v) => maximumTrainingDataRecords = v);
            XmlFormatter.ReadBoolAttribute(reader, "LastUpdateTime", (DateTime v) => lastUpdateTime = v);
        }

        protected virtual void WriteXmlAttributes(XmlWriter writer) {
            XmlFormatter.WriteAttribute(writer, "Name", Name);
            // Default values write no attribute: 0 input nodes, false flags, a limit of 0 and an
            // unset update time. A reader must treat a missing attribute as that default.
            XmlFormatter.WriteIntAttributeIfChanged(writer, "NumberInputNodes", numberInputNodes, 0);
            XmlFormatter.WriteBoolAttributeIfTrue(writer, "ForceNegativeOutputsToZero", useSimpleRounding);
            XmlFormatter.WriteBoolAttributeIfTrue(writer, "AutomaticTrainingDataRecording", automaticTrainingDataRecording);
            XmlFormatter.WriteIntAttributeIfChanged(writer, "MaximumTrainingDataRecords", maximumTrainingDataRecords, 0);
            // RoundtripKind keeps the DateTime kind. A time stamped from DateTime.Now is local, so
            // its offset is written with it.
            if (lastUpdateTime != default(DateTime))
                XmlFormatter.WriteAttribute(writer, "LastUpdateTime", XmlConvert.ToString(lastUpdateTime, XmlDateTimeSerializationMode.RoundtripKind));
        }

        /// <summary>The base has no body elements of its own; subclasses read theirs.</summary>
        protected virtual bool ReadXmlBody(XmlReader reader, XmlReadContext context) {
            return false;
        }

        protected virtual void WriteXmlBody(XmlWriter writer, ItemsDocumentWriter documentWriter) {
        }

        /// <summary>Writes the model as one element named after its kind.</summary>
        public void WriteXml(XmlWriter writer, ItemsDocumentWriter documentWriter) {
            // Attributes are written before the body, because XmlWriter cannot add attributes once
            // child content has started.
            writer.WriteStartElement(XmlElementName);
            WriteXmlAttributes(writer);
            WriteXmlBody(writer, documentWriter);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads one model element, adds the model to the owner's models and returns it; null when
        /// the reader is not on a model element.
        /// </summary>
        public static NeuralNetworkModel ReadXml(XmlReader reader, XmlReadContext context, Storage.ObjectDefinition owner) {
            NeuralNetworkModel model;
            // The element name picks the subclass. The placeholder input count and null come from
            // the constructors and are filled in by the attribute read. An unknown name returns
            // null without moving the reader.
            if (reader.Name == Experimentation.FeedforwardNetworkModel.ModelTypeName)
                model = new Experimentation.FeedforwardNetworkModel(owner, 0);
            else if (reader.Name == Experimentation.OnnxNeuralNetworkModel.OnnxElementName)
                model = new Experimentation.OnnxNeuralNetworkModel(owner, null);
            else
                return null;

            XmlFormatter.ReadSimpleElement(reader, model.XmlElementName,
                attributeReader => model.ReadXmlAttributes(attributeReader, context),
                bodyReader => model.ReadXmlBody(bodyReader, context));
            // The model joins the owner only after its element has been read in full, so a read
            // that throws adds nothing.
            owner.GetFacilityHelper().Add(model);
            return model;
        }
        #endregion

        /// <summary>
        /// The base holds nothing to release.
        /// </summary>
        public virtual void Dispose() {
        }
    }
}
