/*
 * Hybrid encryption. Encrypt makes a fresh AES key and IV, has the caller's callback encrypt the
 * key, and writes a header followed by the AES ciphertext; EncryptWithRsa is one such callback,
 * using the embedded RSA public key with OAEP-SHA256. DecryptAsync reads the same header from a
 * stream, gets the plain key from the caller's async callback, and decrypts the rest of the
 * stream. Both sides depend on the header layout staying identical.
 */
namespace ComponentExtensions
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
#pragma warning disable CA1416 // Validate platform compatibility

    internal static class
    Encryption
    {
        /// <summary>
        /// Holds only modulus and exponent, so this key can encrypt but not decrypt.
        /// </summary>
        private const string PublicKeyXml =
            "<RSAKeyValue><Modulus>uvRLrd8ll+Rj7qCKUcBFpr2Q2G0AEkugf2ZJ1mGadd07I2BOjZVdXKmoj7WFRMEMs0EPkUs9ggCZSWS8doCE84Hf2d/sq5aKQjSaOHVhtYwTbICevZ9ZEDEfx1+vkl9zSzxQi//9Ysrzr8NDyWyYsl3wwBEjTu/ml3wVi+WgL+AyeViAHlR0eqc7sznHdZYvriy+K1JjPlO3BeuM/pNWtJYmiBR8Bmx0POp8ghz9FZ9uHPzdISnPfrlqYo1gr82Ab28367gDOC/CWTVCLrSPsJvkElilMYqV98vOG0WEed5aKBBbaSnJeintdqDDQhNDuL/fEKFvKqsX61qLh27tXQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public static byte[] EncryptWithRsa(byte[] data)
        {
            using (var rsa = RSA.Create())
            {
                rsa.FromXmlString(PublicKeyXml);

                return rsa.Encrypt(data, RSAEncryptionPadding.OaepSHA256);
            }
        }

        public static byte[] Encrypt(Stream input, Func<byte[], byte[]> encryptKey)
        {
            using (var aes = Aes.Create())
            {
                var encryptedKey = encryptKey(aes.Key);

                using (var mout = new MemoryStream())
                {
                    using (var bw = new BinaryWriter(mout))
                    {
                        // The header is two Int32 lengths, then the encrypted key, then the IV, in
                        // exactly the order DecryptAsync reads them.
                        bw.Write(encryptedKey.Length);
                        bw.Write(aes.IV.Length);

                        bw.Write(encryptedKey);
                        bw.Write(aes.IV);

                        // Disposing the CryptoStream writes the final padded block into mout, so
                        // ToArray must come after this block; MemoryStream.ToArray still works
                        // once the stream is closed.
                        using (var cs = new CryptoStream(mout, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            input.CopyTo(cs);
                        }

                        return mout.ToArray();
                    }
                }
            }
        }

        public static async Task<byte[]> DecryptAsync(Stream input, Func<byte[], Task<byte[]>> decryptKey)
        {
            // leaveOpen keeps input open when the reader is disposed, because the CryptoStream
            // goes on reading the ciphertext from the same stream after the header.
            using (var br = new BinaryReader(input, Encoding.UTF8, true))
            {
                var encryptedKey = new byte[br.ReadInt32()];
                var iv           = new byte[br.ReadInt32()];

                br.Read(encryptedKey, 0, encryptedKey.Length);
                br.Read(iv, 0, iv.Length);

                var key = await decryptKey(encryptedKey);

                using (var aes = Aes.Create())
                {
                    // The callback must return the original AES key; a wrong key usually shows up
                    // as a padding CryptographicException during the copy.
                    var dec = aes.CreateDecryptor(key, iv);

                    using (var mout = new MemoryStream())
                    {
                        using (var cs = new CryptoStream(input, dec, CryptoStreamMode.Read))
                        {
                            await cs.CopyToAsync(mout);
                            // CopyToAsync reads to the end, which makes the CryptoStream process
                            // the final block, so mout holds the full plaintext here.
                            return mout.ToArray();
                        }
                    }
                }
            }
        }
    }
}
