namespace DorvetecTypes
{
    /// <summary>
    /// A colour with red, green, blue and alpha from 0 to 1.
    /// </summary>
    internal struct ColourValue
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public static readonly ColourValue ZERO = new ColourValue(0f, 0f, 0f, 0f);
        public static readonly ColourValue White = new ColourValue(1f, 1f, 1f, 1f);

        public ColourValue(float red, float green, float blue, float alpha = 1f)
        {
            r = red;
            g = green;
            b = blue;
            a = alpha;
        }

        /// <summary>
        /// Reads a packed value with alpha in the top byte, then red, green and blue.
        /// </summary>
        public void SetAsARGB(uint argb)
        {
            a = ((argb >> 24) & 0xFF) / 255f;
            r = ((argb >> 16) & 0xFF) / 255f;
            g = ((argb >> 8) & 0xFF) / 255f;
            b = (argb & 0xFF) / 255f;
        }

        public uint GetAsARGB()
        {
            return (ToByte(a) << 24) | (ToByte(r) << 16) | (ToByte(g) << 8) | ToByte(b);
        }

        private static uint ToByte(float component)
        {
            if (component <= 0f)
            {
                return 0u;
            }
            if (component >= 1f)
            {
                return 255u;
            }
            return (uint)(component * 255f + 0.5f);
        }
    }
}
