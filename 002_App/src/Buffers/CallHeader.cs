namespace Buffers
{
    /// <summary>
    /// The fixed part of a remote method call as it travels in a message: the argument count
    /// (-1 for the methods every object has: Equals, GetHashCode, ToString), the size of the
    /// output, and the id that names the method on both sides.
    /// </summary>
    internal readonly struct CallHeader
    {
        public CallHeader(int argSize, int outputSize, int methodNameId)
        {
            ArgSize = argSize;
            OutputSize = outputSize;
            MethodNameId = methodNameId;
        }

        public int ArgSize { get; }

        public int OutputSize { get; }

        public int MethodNameId { get; }
    }
}
