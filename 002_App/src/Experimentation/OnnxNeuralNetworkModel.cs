/*
 * Wraps an ONNX model as a NeuralNetworkModel whose serialized bytes live either in a byte array
 * or, after reading from a project archive, in an open stream that is drained into bytes on first
 * use. Loading from a file or stream parses the protobuf, cleans the graph and requires exactly
 * one output element. Saving writes the model to an archive entry named after the model and
 * records that entry's name in the XML so reading can reopen it. Inference sessions are built from
 * the bytes.
 */
using System;
using System.IO;
using System.Xml;
using Google.Protobuf;
using Onnx;
using Allocation;
using Localization;
using PropertyGrid;
using Recording;
using Routing;
using Xml;

namespace Experimentation
{
	class OnnxNeuralNetworkModel: NeuralNetworkModel
	{
		#region Data Members
		internal const string OnnxElementName = "OnnxNeuralNetworkModel";
		private byte[] modelBytes;
		private Stream modelStream;
		#endregion

		#region Constructors
		public OnnxNeuralNetworkModel(Storage.ObjectDefinition whiteboard, ModelProto modelProto)
			: base(whiteboard, modelProto != null ? modelProto.Graph.CountInputElements() : 0)
		{
			modelBytes = modelProto?.ToByteArray();
		}
		#endregion

		#region Properties
		protected override string XmlElementName => OnnxElementName;
		#endregion

		#region Methods
		public byte[] GetModelBytes()
		{
			// The stream is copied from its current position, then disposed and dropped, so later
			// calls return the cached bytes.
			if (modelStream != null)
			{
				using (var memoryStream = new MemoryStream())
				{
					modelStream.CopyTo(memoryStream);
					modelStream.Dispose();
					modelStream = null;
					modelBytes = memoryStream.ToArray();
				}
			}
			if (modelBytes == null)
			{
				throw new InvalidOperationException("Unable to return ONNX model as byte array.");
			}
			return modelBytes;
		}

		public override ModelProto ToModelProto()
		{
			// Each call parses a fresh ModelProto from the bytes, so edits to it reach this model
			// only through UpdateFromModelProtoCore.
			return ModelProto.Parser.ParseFrom(GetModelBytes());
		}

		protected override void UpdateFromModelProtoCore(ModelProto modelProto)
		{
			modelBytes = modelProto.ToByteArray();
		}

		public override bool IsTrained => true;

		public override InferenceSession2 CreateInferenceSession()
		{
			return new OnnxInferenceSession(this);
		}


		public static OnnxNeuralNetworkModel LoadFromFile(Storage.ObjectDefinition whiteboard, string path)
		{
			OnnxNeuralNetworkModel result;
			using (FileStream fileStream = File.OpenRead(path))
			{
				result = OnnxNeuralNetworkModel.Load(whiteboard, fileStream);
			}
			return result;
		}

		public static OnnxNeuralNetworkModel Load(Storage.ObjectDefinition whiteboard, Stream stream)
		{
			ModelProto modelProto = ModelProto.Parser.ParseFrom(stream);
			GraphExtensions.Clean(modelProto.Graph);
			// Example: an output of shape [1, 1] counts 1 and passes; [1, 3] counts 3 and an
			// output with only dynamic dimensions counts 0, and both throw.
			if (modelProto.Graph.CountOutputElements() != 1)
			{
				throw new InvalidOperationException(ResourceStrings.NeuralNetworkModelExceptionNumberOutputNodesNotOne());
			}
			return new OnnxNeuralNetworkModel(whiteboard, modelProto);
		}

		#region Grid Properties
		public override string ObjectType => "ONNX Neural Network Model";

		public override string GetGridObjectClassName()
		{
			return ResourceStrings.OnnxNeuralNetworkModelName();
		}

		public override string GetGridObjectDescription()
		{
			return ResourceStrings.OnnxNeuralNetworkModelDescription();
		}
		
		public override TreeItemList GetGridPropertyItemList(TreeItemList plist, Bindings.ObjectDefinition definition)
		{
			return base.GetGridPropertyItemList(plist, definition);
		}
		#endregion
		#endregion

		#region Serialization
		protected override bool ReadXmlBody(XmlReader reader, XmlReadContext context)
		{
			// The base class gets the first chance at each element; only elements it does not
			// consume are tried as OnnxData.
			if (base.ReadXmlBody(reader, context))
			{
				return true;
			}
			if (XmlFormatter.ReadSimpleElement(reader, "OnnxData", null,
					onnxReader => XmlFormatter.ReadSimpleElement(onnxReader, "FileRef",
						xmlReader =>
						{
							string attribute = xmlReader.GetAttribute("Name");
							// Only the stream is kept here; its bytes are read lazily by
							// GetModelBytes or copied on save.
							modelStream = context.Archive().OpenReadStream(attribute);
						}, null)))
			{
				return true;
			}
			return false;
		}

		protected override void WriteXmlBody(XmlWriter writer, ItemsDocumentWriter documentWriter)
		{
			IArchiveEntry entry = documentWriter.Archive.CreateEntry($"Models\\{ModelContext.Coordinator.Name}\\NeuralNetworkModels\\{Name}.onnx");
			using (Stream stream = entry.OpenWriteStream())
			{
				if (modelStream != null)
				{
					modelStream.CopyTo(stream);
					// Rewinding lets the same stream be copied again on a later save or drained by
					// GetModelBytes; this needs a seekable stream.
					modelStream.Position = 0L;
				}
				else
				{
					MemoryStream memoryStream = new MemoryStream(GetModelBytes());
					memoryStream.CopyTo(stream);
				}
			}
			writer.WriteStartElement("OnnxData");
			writer.WriteStartElement("FileRef");
			XmlFormatter.WriteAttribute(writer, "Name", entry.Name);
			writer.WriteEndElement();
			writer.WriteEndElement();
			base.WriteXmlBody(writer, documentWriter);
		}
		#endregion

		#region IDisposable Members
		public override void Dispose()
		{
			modelStream?.Dispose();
			base.Dispose();
		}
		#endregion
	}
}
