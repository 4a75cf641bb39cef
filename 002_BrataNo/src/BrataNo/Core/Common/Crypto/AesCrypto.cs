using System;
using System.Security.Cryptography;

namespace BrataNo.Core.Common.Crypto
{
    /// <summary>
    /// AES-256-CBC with PKCS7 padding. The key bytes are brought to 32 bytes with SHA-256, and the
    /// random IV is written in front of the ciphertext, so decrypting needs only the key.
    /// </summary>
    public static class AesCrypto
    {
        private const int IvLength = 16;

        public static byte[] AesEncrypt(byte[] data, byte[] key)
        {
            using (var aes = CreateAes(key))
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    byte[] result = new byte[IvLength + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, IvLength);
                    Buffer.BlockCopy(cipher, 0, result, IvLength, cipher.Length);
                    return result;
                }
            }
        }

        public static byte[] AesDecrypt(byte[] data, byte[] key)
        {
            using (var aes = CreateAes(key))
            {
                byte[] iv = new byte[IvLength];
                Buffer.BlockCopy(data, 0, iv, 0, IvLength);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, IvLength, data.Length - IvLength);
                }
            }
        }

        private static Aes CreateAes(byte[] key)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(key);
            }
            return aes;
        }
    }
}
