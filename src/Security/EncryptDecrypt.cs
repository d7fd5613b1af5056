/*
 * Provides hybrid RSA/AES encryption and plain AES helpers over byte arrays. Encrypt wraps a fresh
 * AES key with the RSA public key and writes two 4-byte lengths, the wrapped key and the IV ahead
 * of the ciphertext; Decrypt reads that layout back with the private key. The
 * AesEncrypt/AesDecrypt pairs take either a ready Aes instance or a raw key from which the IV is
 * derived.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace DORTELOR.NET.Cryptography
{
    public static class EncryptDecrypt
    {
        public static byte[] Encrypt(RSA key, byte[] input)
        {
            var publicKeyCSP = new RSACryptoServiceProvider();
            // Only public parameters are exported, so the RSA argument need not hold a private
            // key. Passing false selects PKCS#1 v1.5 padding, which Decrypt matches with
            // RSAEncryptionPadding.Pkcs1.
            publicKeyCSP.FromXmlString(key.ToXmlString(false));
            
            // Aes.Create generates a random 256-bit key and IV and defaults to CBC with PKCS7
            // padding; Decrypt relies on the same defaults.
            Aes cipher = Aes.Create();
            var aesTransform = cipher.CreateEncryptor();

            var encryptedKey = publicKeyCSP.Encrypt(cipher.Key, false);

            var encryptedKeyLength = encryptedKey.Length;
            // BitConverter uses machine byte order, so the encrypting and decrypting machines need
            // the same endianness.
            var encryptedKeyLengthBytes = System.BitConverter.GetBytes(encryptedKeyLength);

            var ivLength = cipher.IV.Length;
            var ivLengthBytes = System.BitConverter.GetBytes(ivLength);

            using (var memStream = new MemoryStream())
            {
                memStream.Write(encryptedKeyLengthBytes, 0, 4);
                memStream.Write(ivLengthBytes, 0, 4);

                memStream.Write(encryptedKey, 0, encryptedKeyLength);
                memStream.Write(cipher.IV, 0, ivLength);

                using (var cryptoStream = new CryptoStream(memStream, aesTransform, CryptoStreamMode.Write))
                {
                    int bytes = 0;
                    // Input is copied in 16-byte chunks; the final Read returns 0, and that
                    // zero-length Write ends the loop harmlessly.
                    int blockSize = cipher.BlockSize / 8;
                    byte[] data = new byte[blockSize];
                    using (var dataStream = new MemoryStream(input))
                    {
                        do
                        {
                            bytes = dataStream.Read(data, 0, blockSize);
                            cryptoStream.Write(data, 0, bytes);

                        }
                        while (bytes > 0);
                    }

                    cryptoStream.FlushFinalBlock();
                }

                // ToArray still works after disposing the CryptoStream has closed memStream.
                return memStream.ToArray();
            }
        }

        public static byte[] Decrypt(RSA key, byte[] input)
        {
            Aes cipher = Aes.Create();
            byte[] keyLengthBytes = new byte[4];
            byte[] ivLengthBytes = new byte[4];

            using (var memStream = new MemoryStream(input))
            {
                memStream.Seek(0, SeekOrigin.Begin);
                memStream.Read(keyLengthBytes, 0, 3);

                memStream.Seek(4, SeekOrigin.Begin);
                memStream.Read(ivLengthBytes, 0, 3);


                int keyLength = BitConverter.ToInt32(keyLengthBytes, 0);
                int ivLength = BitConverter.ToInt32(ivLengthBytes, 0);

                // For example, with a 2048-bit RSA key the wrapped key is 256 bytes and the IV is
                // 16, so the ciphertext starts at 256 + 16 + 8 = 280.
                int dataIndex = keyLength + ivLength + 8;

                byte[] keyBytes = new byte[keyLength];
                byte[] ivBytes = new byte[ivLength];

                memStream.Seek(8, SeekOrigin.Begin);
                memStream.Read(keyBytes, 0, keyLength);

                memStream.Seek(8 + keyLength, SeekOrigin.Begin);
                memStream.Read(ivBytes, 0, ivLength);

                // Needs the private key; a wrong key or a damaged header makes this throw
                // CryptographicException.
                byte[] decryptedKey = key.Decrypt(keyBytes, RSAEncryptionPadding.Pkcs1);
                // The key and IV come from the header, while mode and padding are the Aes
                // defaults, matching Encrypt.
                var aesTransform = cipher.CreateDecryptor(decryptedKey, ivBytes);
                using (var outStream = new MemoryStream())
                {
                    int bytes = 0;
                    int blockSize = cipher.BlockSize / 8;
                    byte[] data = new byte[blockSize];

                    memStream.Seek(dataIndex, SeekOrigin.Begin);
                    using (var cryptoStream = new CryptoStream(outStream, aesTransform, CryptoStreamMode.Write))
                    {

                        do
                        {
                            bytes = memStream.Read(data, 0, blockSize);
                            cryptoStream.Write(data, 0, bytes);

                        }
                        while (bytes > 0);
                        cryptoStream.FlushFinalBlock();


                    }
                    // Read after the CryptoStream has flushed the final block and closed
                    // outStream.
                    return outStream.ToArray();
                }
            }
        }


        public static byte[] AesEncrypt(byte[] key, byte[] data)
        {
            if(key==null || key.Length==0)
                throw new ArgumentException("Key cannot be null or empty!", nameof(key));

            // Even length is checked here, but the Key setter accepts only 16, 24 or 32 bytes and
            // throws CryptographicException for any other length.
            if(key.Length%2!=0)
                throw new ArgumentException("Key length cannot be odd!", nameof(key));

            if(data==null || data.Length==0)
                throw new ArgumentException("Data cannot be null or empty!", nameof(data));

            var aes = Aes.Create();
            aes.Key = key;
            // The IV is the first 16 bytes of the key (BlockSize 128 / 8), so encryption and
            // decryption with the same key derive the same IV.
            aes.IV = key.Take(aes.BlockSize/8).ToArray();
            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;
            var result = AesEncrypt(aes, data);
            // Clear disposes the Aes instance once the result is computed.
            aes.Clear();
            return result;
        }

        /// <summary>
        /// Uses the instance's current Key, IV, Mode and Padding as the caller set them, and
        /// transforms the whole input in one call, padding included.
        /// </summary>
        public static byte[] AesEncrypt(Aes key, byte[] data)
        {
            if(key==null)
                throw new ArgumentNullException(nameof(key));

            if(data==null || data.Length==0)
                throw new ArgumentException("Data cannot be null or empty!", nameof(data));
            
            var encryptor = key.CreateEncryptor();

            return encryptor.TransformFinalBlock(data, 0, data.Length);
        }

        public static byte[] AesDecrypt(byte[] key, byte[] data)
        {
            if(key==null || key.Length==0)
                throw new ArgumentException("Key cannot be null or empty!", nameof(key));

            if(key.Length%2!=0)
                throw new ArgumentException("Key length cannot be odd!", nameof(key));

            if(data==null || data.Length==0)
                throw new ArgumentException("Data cannot be null or empty!", nameof(data));

            var aes = Aes.Create();
            aes.Key = key;
            aes.IV = key.Take(aes.BlockSize/8).ToArray();
            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;
            var result = AesDecrypt(aes, data);
            aes.Clear();
            return result;
        }

        public static byte[] AesDecrypt(Aes key, byte[] data)
        {
            if(key==null)
                throw new ArgumentNullException(nameof(key));

            if(data==null || data.Length==0)
                throw new ArgumentException("Data cannot be null or empty!", nameof(data));
            
            // A wrong key, IV or padding mode usually surfaces as a CryptographicException from
            // TransformFinalBlock.
            var decryptor = key.CreateDecryptor();

            return decryptor.TransformFinalBlock(data, 0, data.Length);
        }

    }
}
