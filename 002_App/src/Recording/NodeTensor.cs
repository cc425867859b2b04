using System;
using System.Collections;
using System.Globalization;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace Recording
{
	/// <summary>
	/// One input or output buffer of an ONNX session, of any primitive element type, read and
	/// written element by element as doubles.
	/// </summary>
	class NodeTensor
	{
		/// <summary>
		/// No buffer: stands for a node whose element type has no buffer.
		/// </summary>
		internal static readonly NodeTensor Empty = new NodeTensor(new double[0]);

		private readonly IList elements;
		private readonly Type elementType;

		/// <summary>
		/// Wraps a tensor, e.g. a DenseTensor&lt;float&gt;, seen through its flat element list.
		/// </summary>
		internal NodeTensor(IList tensor)
		{
			this.elements = tensor ?? throw new ArgumentNullException(nameof(tensor));
			this.elementType = ElementTypeOf(tensor);
		}

		/// <summary>
		/// The tensor itself, for the session's fixed buffers; T must be its element type.
		/// </summary>
		internal Tensor<T> AsTensor<T>()
		{
			return (Tensor<T>)this.elements;
		}

		/// <summary>
		/// Number of elements.
		/// </summary>
		internal int Count()
		{
			return this.elements.Count;
		}

		/// <summary>
		/// Writes element index (flat, row-major), converted to the element type.
		/// </summary>
		internal void SetElement(int index, double value)
		{
			this.elements[index] = Convert.ChangeType(value, this.elementType, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Reads element index (flat, row-major) as a double.
		/// </summary>
		internal double GetElement(int index)
		{
			return Convert.ToDouble(this.elements[index], CultureInfo.InvariantCulture);
		}

		private static Type ElementTypeOf(IList tensor)
		{
			for (Type type = tensor.GetType(); type != null; type = type.BaseType)
			{
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Tensor<>))
				{
					return type.GetGenericArguments()[0];
				}
			}
			Type elementType = tensor.GetType().GetElementType();
			return elementType ?? typeof(double);
		}
	}
}
