/*
 * Runs a loaded ONNX model through ONNX Runtime with input and output buffers allocated once and
 * reused on every call. The constructor creates the runtime session from the model bytes and, for
 * each input and output in metadata order, a fixed tensor buffer whose dynamic dimensions are set
 * to 1. RunCore spreads a flat float array across the input tensors in that order, runs the
 * session into the output buffers and returns the first element of the first output. Runtime
 * errors are traced and rethrown as InvalidOperationException.
 */
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Experimentation;
using Routing;
using System;
using System.Collections.Generic;
using Allocation;
using Localization;

namespace Recording
{
	class OnnxInferenceSession: InferenceSession2
	{
		private readonly InferenceSession session;
		private readonly string[] inputNames;
		private readonly NodeTensor[] inputTensors;
		private readonly FixedBufferOnnxValue[] inputValues;
		private readonly string[] outputNames;
		private readonly NodeTensor[] outputTensors;
		private readonly FixedBufferOnnxValue[] outputValues;

		public OnnxInferenceSession(OnnxNeuralNetworkModel model): base(model)
		{
			try
			{
				session = new InferenceSession(model.GetModelBytes());
			}
			catch (OnnxRuntimeException ex)
			{
				System.Diagnostics.Trace.TraceError("An ONNX Runtime exception was thrown with the following error message: " + ex.Message + ". Stack Trace: " + ex.StackTrace);
				throw new InvalidOperationException(string.Format(ResourceStrings.NeuralNetworkModelExceptionOnnxRuntimeException(), ex.Message), ex);
			}
			// The names, tensors and values arrays are parallel by index, which RunCore relies on
			// when passing names and values to Run.
			CreateBuffers(session.InputMetadata, out inputNames, out inputTensors, out inputValues);
			CreateBuffers(session.OutputMetadata, out outputNames, out outputTensors, out outputValues);
		}

		private static void CreateBuffers(IReadOnlyDictionary<string, NodeMetadata> metadata, out string[] names, out NodeTensor[] tensors, out FixedBufferOnnxValue[] values)
		{
			names = new string[metadata.Count];
			tensors = new NodeTensor[metadata.Count];
			values = new FixedBufferOnnxValue[metadata.Count];
			int index = 0;
			foreach (KeyValuePair<string, NodeMetadata> keyValuePair in metadata)
			{
				names[index] = keyValuePair.Key;
				NodeTensor tensor;
				FixedBufferOnnxValue value;
				if (TryCreateBuffer(keyValuePair.Value, out tensor, out value))
				{
					tensors[index] = tensor;
					values[index] = value;
				}
				else
				{
					// Any input or output that is not a tensor, or whose element type has no case
					// in TryCreateBuffer, makes construction fail.
					throw new InvalidOperationException(string.Format(ResourceStrings.NeuralNetworkModelExceptionUnsupportedDataType(), keyValuePair.Value.OnnxValueType.ToString(), keyValuePair.Value.ElementType.ToString()));
				}
				index++;
			}
		}

		private static bool TryCreateBuffer(NodeMetadata metadata, out NodeTensor tensor, out FixedBufferOnnxValue value)
		{
			tensor = NodeTensor.Empty;
			value = null;
			switch (Type.GetTypeCode(metadata.ElementType))
			{
			case global::System.TypeCode.Boolean:
				return TryCreateTensorBuffer<bool>(metadata, out tensor, out value);
			case global::System.TypeCode.Byte:
				return TryCreateTensorBuffer<byte>(metadata, out tensor, out value);
			case global::System.TypeCode.SByte:
				return TryCreateTensorBuffer<sbyte>(metadata, out tensor, out value);
			case global::System.TypeCode.UInt16:
				return TryCreateTensorBuffer<ushort>(metadata, out tensor, out value);
			case global::System.TypeCode.Int16:
				return TryCreateTensorBuffer<short>(metadata, out tensor, out value);
			case global::System.TypeCode.UInt32:
				return TryCreateTensorBuffer<uint>(metadata, out tensor, out value);
			case global::System.TypeCode.Int32:
				return TryCreateTensorBuffer<int>(metadata, out tensor, out value);
			case global::System.TypeCode.UInt64:
				return TryCreateTensorBuffer<ulong>(metadata, out tensor, out value);
			case global::System.TypeCode.Int64:
				return TryCreateTensorBuffer<long>(metadata, out tensor, out value);
			case global::System.TypeCode.Single:
				return TryCreateTensorBuffer<float>(metadata, out tensor, out value);
			case global::System.TypeCode.Double:
				return TryCreateTensorBuffer<double>(metadata, out tensor, out value);
			}
			// Element types without a case here, such as string, fall through to false.
			return false;
		}

		private static bool TryCreateTensorBuffer<T>(NodeMetadata metadata, out NodeTensor tensor, out FixedBufferOnnxValue value)
		{
			tensor = NodeTensor.Empty;
			value = null;
			if (metadata.IsTensor)
			{
				// Dynamic dimensions (0 or negative) become 1, so a [-1, 15] input gets a fixed
				// [1, 15] buffer of 15 elements.
				int[] array = Array.ConvertAll<int, int>(metadata.Dimensions, dimension => dimension <= 0 ? 1 : dimension);
				tensor = new NodeTensor(new DenseTensor<T>(array, false));
				// Wrapping the tensor in a FixedBufferOnnxValue lets each Run read from and write
				// into this same memory instead of allocating new values.
				value = FixedBufferOnnxValue.CreateFromTensor<T>(tensor.AsTensor<T>());
				return true;
			}
			return false;
		}

		protected override float RunCore(float[] input)
		{
			int num = 0;
			// Example: inputs of 15 and 3 elements take input[0..14] and input[15..17]; input must
			// hold at least the total count or indexing throws.
			for (int i = 0; i < this.inputTensors.Length; i++)
			{
				int num2 = this.inputTensors[i].Count();
				for (int j = 0; j < num2; j++)
				{
					this.inputTensors[i].SetElement(j, (double)input[num + j]);
				}
				num += num2;
			}
			try
			{
				this.session.Run(this.inputNames, this.inputValues, this.outputNames, this.outputValues);
			}
			catch (OnnxRuntimeException ex)
			{
				System.Diagnostics.Trace.TraceError("An ONNX Runtime exception was thrown with the following error message: " + ex.Message + ". Stack Trace: " + ex.StackTrace);
				throw new InvalidOperationException(string.Format(ResourceStrings.NeuralNetworkModelExceptionOnnxRuntimeException(), ex.Message), ex);
			}
			// Only element 0 of the first output is returned; other outputs and elements are
			// computed but not read.
			return (float)this.outputTensors[0].GetElement(0);
		}

		public override void Dispose()
		{
			// The fixed buffer values are disposed along with the session.
			foreach (FixedBufferOnnxValue value in this.inputValues)
			{
				value.Dispose();
			}
			foreach (FixedBufferOnnxValue value in this.outputValues)
			{
				value.Dispose();
			}
			this.session.Dispose();
		}
	}
}
