namespace Xml
{
    /// <summary>
    /// The key that markers and document signatures are encrypted with (CommentEmbedder,
    /// LicenseDocument). Like the other protection secrets of the first commit it is held as a
    /// placeholder.
    /// </summary>
    internal static class SigningKeyProvider
    {
        private const string SigningKey = "SIGNING_KEY_PLACEHOLDER";

        /// <summary>
        /// The signing key.
        /// </summary>
        public static string GetKey()
        {
            return SigningKey;
        }
    }
}
