/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, using a key and IV that are built once
 * from ASCII constants into static byte arrays. Encrypt turns the text's UTF-8 bytes into Base64
 * ciphertext, and Decrypt reverses those steps with the same key and IV, so text round-trips only
 * through this pair.
 */
using System;
using System.Linq;
using System.Text;

using System.Security.Cryptography;
using System.IO;

namespace Slidecaster.WPF.Business
{
    public static class StringCipher
    {
        private const string IV = "D77XPEHamMv47q72";
        private const string KEY = "REPLACE_WITH_32_CHAR_SECRET_KEY!";
        /// <summary>
        /// The 16 ASCII characters give a 16-byte IV, which matches the 128-bit block size that CBC
        /// needs.
        /// </summary>
        private static readonly byte[] initVectorBytes = Encoding.ASCII.GetBytes("D77XPEHamMv47q72");
        /// <summary>
        /// The 32 ASCII characters of KEY give a 32-byte key, so the cipher runs with a 256-bit
        /// key.
        /// </summary>
        private static byte[] keyBytes = Encoding.ASCII.GetBytes(KEY);

        private const int keysize = 256;

        //encrypt
        public static string Encrypt(string plainText)
        {
        	byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            using (RijndaelManaged symmetricKey = new RijndaelManaged())
            {
                symmetricKey.Mode = CipherMode.CBC;
                // A 128-bit block makes Rijndael behave as AES; the IV length has to equal this
                // block size.
                symmetricKey.BlockSize = 128;
                using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes))
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                            // FlushFinalBlock pads and writes the last partial block. Without it,
                            // ToArray would miss the final block. For example, 5 plaintext bytes
                            // become one 16-byte block, which is 24 Base64 characters.
                            cryptoStream.FlushFinalBlock();
                            byte[] cipherTextBytes = memoryStream.ToArray();
                            return Convert.ToBase64String(cipherTextBytes);
                        }
                    }
                }
            }
        }

        //decrypt
        public static string Decrypt(string cipherText)
        {
            // Input that is not valid Base64 throws a FormatException here, before any decryption
            // starts.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            using (RijndaelManaged symmetricKey = new RijndaelManaged())
            {
                // BlockSize is left at RijndaelManaged's default of 128 bits, which matches
                // Encrypt.
                symmetricKey.Mode = CipherMode.CBC;
                using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes))
                {
                    using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            // Padding only adds bytes, so the ciphertext length is an upper bound
                            // on the plaintext length. decryptedByteCount then trims the buffer to
                            // the bytes that were actually produced.
                            byte[] plainTextBytes = new byte[cipherTextBytes.Length];
                            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                        }
                    }
                }
            }
        }
    }
}
