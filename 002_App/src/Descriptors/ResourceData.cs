/*
 * Pairs a byte array with a text string and returns each one unchanged through its getter.
 */
namespace Descriptors
{
    internal struct ResourceData
    {
        private readonly byte[] data;
        private readonly string text;
        public ResourceData(byte[] data, string text)
        {
            this.data = data;
            this.text = text;
        }
        public byte[] GetBytes() => data;
        public string GetText() => text;
    }
}
