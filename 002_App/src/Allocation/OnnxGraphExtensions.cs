/*
 * Builds and measures ONNX graphs through extension methods on GraphProto. The Add methods create
 * protobuf messages (nodes, typed inputs and outputs, initializer tensors) and append them to the
 * graph's repeated fields in call order. The Count methods sum the element counts of every
 * tensor-typed input or output, using CountElements on each shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using Onnx;
using Dorvetec.Engine.NeuralNetworks;

namespace Allocation
{
	internal static class OnnxGraphExtensions
	{
		public static int CountInputElements(this GraphProto graph)
		{
			int num = 0;
			foreach (ValueInfoProto valueInfoProto in graph.Input)
			{
				TypeProto.Types.Tensor tensorType = valueInfoProto.Type.TensorType;
				// Inputs whose type is not a tensor, such as sequences or maps, have no TensorType
				// and are skipped.
				if (tensorType != null)
				{
					num += CountElements(tensorType);
				}
			}
			return num;
		}

		public static int CountOutputElements(this GraphProto graph)
		{
			int num = 0;
			foreach (ValueInfoProto valueInfoProto in graph.Output)
			{
				TypeProto.Types.Tensor tensorType = valueInfoProto.Type.TensorType;
				if (tensorType != null)
				{
					num += CountElements(tensorType);
				}
			}
			return num;
		}

		public static void AddNode(this GraphProto graph, string name, OnnxOpType opType, string input, string output)
		{
			graph.AddNode(name, opType, new string[] {input}, output);
		}

		public static void AddNode(this GraphProto graph, string name, OnnxOpType opType, IEnumerable<string> inputs, string output)
		{
			NodeProto nodeProto = new NodeProto();
			nodeProto.Name = name;
			// The op type string is the enum member name, so each OnnxOpType name must match an
			// ONNX operator name exactly.
			nodeProto.OpType = Enum.GetName(typeof(OnnxOpType), opType);
			nodeProto.Input.Add(inputs);
			nodeProto.Output.Add(output);
			graph.Node.Add(nodeProto);
		}

		public static void AddInput(this GraphProto graph, string name, TensorProto.Types.DataType dataType, long[] dimensions)
		{
			graph.Input.Add(CreateValueInfo(name, dataType, dimensions));
		}

		public static void AddOutput(this GraphProto graph, string name, TensorProto.Types.DataType dataType, long[] dimensions)
		{
			graph.Output.Add(CreateValueInfo(name, dataType, dimensions));
		}

		private static ValueInfoProto CreateValueInfo(string name, TensorProto.Types.DataType dataType, long[] dimensions)
		{
			ValueInfoProto valueInfoProto = new ValueInfoProto();
			valueInfoProto.Name = name;
			valueInfoProto.Type = new TypeProto();
			valueInfoProto.Type.TensorType = new TypeProto.Types.Tensor();
			valueInfoProto.Type.TensorType.ElemType = (int)dataType;
			valueInfoProto.Type.TensorType.Shape = new TensorShapeProto();
			// Every dimension is written as a fixed DimValue; no symbolic dimension names are set.
			valueInfoProto.Type.TensorType.Shape.Dim.AddRange(Array.ConvertAll(dimensions, dimension => new TensorShapeProto.Types.Dimension { DimValue = dimension }));
			return valueInfoProto;
		}

		public static void AddInitializer(this GraphProto graph, string name, TensorProto.Types.DataType dataType, long[] dimensions, ByteString rawData)
		{
			TensorProto tensorProto = new TensorProto();
			tensorProto.Name = name;
			tensorProto.DataType = (int)dataType;
			tensorProto.Dims.Add(dimensions);
			// The raw bytes are stored as given, with no check against dataType or dimensions.
			tensorProto.RawData = rawData;
			graph.Initializer.Add(tensorProto);
		}

		private static int CountElements(TypeProto.Types.Tensor tensor)
		{
			// Multiplies the positive dimensions and skips zero or negative ones, such as symbolic
			// sizes, which read as 0. A count of 0 means no positive dimension has been seen yet,
			// so the first one replaces it. Example: dims [0, 15, 3] give 0, then 15, then 45; a
			// shape with no positive dimension gives 0.
			return tensor.Shape.Dim.Aggregate(0, (count, dimension) =>
			{
				if (dimension.DimValue <= 0L)
				{
					return count;
				}
				if (count <= 0)
				{
					return (int)dimension.DimValue;
				}
				return count * (int)dimension.DimValue;
			});
		}
	}
}
