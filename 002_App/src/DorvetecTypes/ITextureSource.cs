namespace DorvetecTypes
{
    /// <summary>
    /// An image that a material factory may load as a texture.
    /// </summary>
    internal interface ITextureSource
    {
        string FileName { get; }

        /// <summary>
        /// False when the image may hold transparent pixels.
        /// </summary>
        bool IsSolid { get; }

        bool IsLinearColorSpace { get; }
    }
}
