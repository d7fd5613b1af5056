/*
 * Maps a hash algorithm, given either as a HashAlgorithmName or as a name string, to SHA-256,
 * SHA-1, SHA-512, SHA-384 or MD5, and returns the digest of the source bytes. Any other algorithm
 * throws CryptographicException.
 */
using System.Security.Cryptography;

namespace DORTELOR.NET.Cryptography
{
    public static class Hasher
    {
        public static byte[] HashData(HashAlgorithmName hashAlgorithm, byte[] source)
        {
            // Compared by HashAlgorithmName equality, so only values equal to the predefined names
            // such as HashAlgorithmName.SHA256 match.
            if(hashAlgorithm==HashAlgorithmName.SHA256)
            {
                return SHA256.Create().ComputeHash(source);
            }
            else if(hashAlgorithm==HashAlgorithmName.SHA1)
            {
                return SHA1.Create().ComputeHash(source);
            }
            else if(hashAlgorithm==HashAlgorithmName.SHA512)
            {
                return SHA512.Create().ComputeHash(source);
            }
            else if(hashAlgorithm==HashAlgorithmName.SHA384)
            {
                return SHA384.Create().ComputeHash(source);
            }
            else if(hashAlgorithm==HashAlgorithmName.MD5)
            {
                return MD5.Create().ComputeHash(source);
            }
            else
            {
                // This CryptographicException overload formats the message, inserting the
                // algorithm name at {0}.
                throw new CryptographicException("'{0}' is not a known hash algorithm.", hashAlgorithm.Name);
            }
        }

        public static byte[] HashData(string hashAlgorithmName, byte[] source)
        {
            // The name is trimmed and lowercased first, so ' SHA256 ' matches but 'SHA-256' does
            // not.
            string alg = hashAlgorithmName.Trim().ToLower();
            byte[] result;
            if(alg=="sha256")
            {
                // Each hasher in this overload is disposed by its using block.
                using(var hasher = SHA256.Create()) result = hasher.ComputeHash(source);
            }
            else if(alg=="sha1")
            {
                using(var hasher = SHA1.Create()) result = hasher.ComputeHash(source);
            }
            else if(alg=="sha512")
            {
                using(var hasher = SHA512.Create()) result = hasher.ComputeHash(source);
            }
            else if(alg=="sha384")
            {
                using(var hasher = SHA384.Create()) result = hasher.ComputeHash(source);
            }
            else if(alg=="md5")
            {
                using(var hasher = MD5.Create()) result = hasher.ComputeHash(source);
            }
            else
            {
                throw new CryptographicException("'{0}' is not a known hash algorithm.", hashAlgorithmName);
            }
            return result;
        }

    }
}
