/*
 * Encrypts and decrypts byte arrays with AES. Key and IV are derived on each call from a fixed
 * passphrase and salt, so every installation gets the same key.
 */
using System.IO;
using System.Security.Cryptography;

namespace Encryption
{
    /// <summary>
    /// Symmetric encryption of the credentials stored in the camera configuration files, so that
    /// an exported file can be imported on another installation.
    /// </summary>
    public static class EncryptionUtils
    {
        private static readonly byte[] Salt = { 0x49, 0x51, 0x6d, 0x61, 0x6e, 0x61, 0x67, 0x65, 0x72, 0x2d, 0x63, 0x66, 0x67 };

        private static SymmetricAlgorithm CreateAlgorithm()
        {
            Aes aes = Aes.Create();
            // PBKDF2 with fixed inputs yields the same bytes every time. The key is taken first
            // and the IV next from one stream, so reordering these calls would change both and
            // stop existing files from decrypting.
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes("IQmanager camera configuration", Salt, 1000))
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
            }
            return aes;
        }

        public static byte[] Encrypt(byte[] plain)
        {
            return Transform(plain, true);
        }

        public static byte[] Decrypt(byte[] cipher)
        {
            return Transform(cipher, false);
        }

        private static byte[] Transform(byte[] data, bool encrypt)
        {
            using (SymmetricAlgorithm algorithm = CreateAlgorithm())
            using (ICryptoTransform transform = encrypt ? algorithm.CreateEncryptor() : algorithm.CreateDecryptor())
            using (MemoryStream output = new MemoryStream())
            {
                // Disposing the CryptoStream writes the final padded block before ToArray runs, so
                // 20 bytes of plain data come out as 32.
                using (CryptoStream crypto = new CryptoStream(output, transform, CryptoStreamMode.Write))
                {
                    crypto.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }
    }
}
