/*
 * Extends X509Certificate2 with expiry and validity helpers, key-identifier accessors and hashing
 * over the certificate's raw bytes. The constructors only forward to the matching base
 * constructors, so loading behaviour is the base class's. The added members read the loaded
 * certificate and delegate hashing to Hasher or to a HashAlgorithm supplied by the caller.
 */
using DORTELOR.NET.Utils;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace DORTELOR.NET.Cryptography
{
    public class DortelorCertificate : X509Certificate2
    {
        public DortelorCertificate(byte[] rawData) : base(rawData)
        {
        }

        public DortelorCertificate(nint handle) : base(handle)
        {
        }

        public DortelorCertificate(ReadOnlySpan<byte> rawData) : base(rawData)
        {
        }

        public DortelorCertificate(ReadOnlySpan<byte> rawData, ReadOnlySpan<char> password, X509KeyStorageFlags keyStorageFlags = X509KeyStorageFlags.DefaultKeySet) : base(rawData, password, keyStorageFlags)
        {
        }

        public DortelorCertificate(string fileName, ReadOnlySpan<char> password, X509KeyStorageFlags keyStorageFlags = X509KeyStorageFlags.DefaultKeySet) : base(fileName, password, keyStorageFlags)
        {
        }

        public DortelorCertificate(X509Certificate certificate) : base(certificate)
        {
        }

        public DortelorCertificate(string fileName) : base(fileName)
        {
        }

        public DortelorCertificate(byte[] rawData, System.Security.SecureString password) : base(rawData, password)
        {
        }

        public DortelorCertificate(byte[] rawData, string password) : base(rawData, password)
        {
        }

        public DortelorCertificate(string fileName, System.Security.SecureString password) : base(fileName, password)
        {
        }

        public DortelorCertificate(string fileName, string password) : base(fileName, password)
        {
        }

        public DortelorCertificate(byte[] rawData, System.Security.SecureString password, X509KeyStorageFlags keyStorageFlags) : base(rawData, password, keyStorageFlags)
        {
        }

        public DortelorCertificate(byte[] rawData, string password, X509KeyStorageFlags keyStorageFlags) : base(rawData, password, keyStorageFlags)
        {
        }

        public DortelorCertificate(string fileName, System.Security.SecureString password, X509KeyStorageFlags keyStorageFlags) : base(fileName, password, keyStorageFlags)
        {
        }

        public DortelorCertificate(string fileName, string password, X509KeyStorageFlags keyStorageFlags) : base(fileName, password, keyStorageFlags)
        {
        }

        protected DortelorCertificate(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Becomes negative once NotAfter has passed, and both sides are local time. For example, a
        /// NotAfter two days away gives about 2.00:00:00.
        /// </summary>
        public TimeSpan TimeToExpiration => this.NotAfter - DateTime.Now;

        public string SKID
        {
            get
            {
                // GetSkid signals absence with the string 'NotFound', which becomes null here;
                // AKID below does the same with GetAkid.
                var skid = this.GetSkid();
                if (skid == "NotFound")
                    return null;
                return skid;
            }
        }

        public string AKID
        {
            get
            {
                var akid = this.GetAkid();
                if (akid == "NotFound")
                    return null;
                return akid;
            }
        }

        /// <summary>
        /// Both bounds are inclusive. DateTime.CompareTo ignores Kind, so pass a local time to
        /// match NotBefore and NotAfter, which are local.
        /// </summary>
        public virtual bool IsTimeValid(DateTime time) =>
            time.CompareTo(this.NotBefore) >= 0 && time.CompareTo(this.NotAfter) <= 0;

        public virtual bool IsTimeValidNow() => this.IsTimeValid(DateTime.Now);


        /// <summary>
        /// Replaces the base hash with SHA-256 of the raw certificate data, so the parameterless
        /// GetCertHash returns 32 bytes.
        /// </summary>
        public override byte[] GetCertHash()
        {
            return Hasher.HashData("sha256", this.GetRawCertData());
        }

        /// <summary>
        /// Hasher trims the name and ignores its case; only sha1, sha256, sha384, sha512 and md5
        /// are accepted, and anything else throws CryptographicException.
        /// </summary>
        public byte[] GetCertHash(string hashAlgorithmName)
        {
            return Hasher.HashData(hashAlgorithmName, this.GetRawCertData());
        }

        /// <summary>
        /// The caller owns alg; it is used once here and not disposed.
        /// </summary>
        public byte[] GetCertHash(HashAlgorithm alg)
        {
            return alg.ComputeHash(this.GetRawCertData());
        }

        /// <summary>
        /// Hashes the same raw data as GetCertHash(alg); SHA-256, for example, gives 64 hex
        /// characters.
        /// </summary>
        public string GetCertHashString(HashAlgorithm alg)
        {
            // Produce an uppercase string consisting only of hex digits. This is
            // the same format used by the class methods that return certificate
            // thumbprints.

            return string.Concat(Array.ConvertAll(alg.ComputeHash(this.GetRawCertData()), (x) => x.ToString("X2")));
        }

        /// <summary>
        /// GetSerialNumberString gives the serial as hex; the decimal text is whatever
        /// Numbers.HexToDec returns, formatted with ToString.
        /// </summary>
        public string GetSerialNumberDecString()
        {
            return Numbers.HexToDec(this.GetSerialNumberString()).ToString();
        }
    }
}
