/*
 * Pins the first server certificate that a handler instance sees by storing its SHA-256 hash. Each
 * later certificate whose hash differs is refused, either by returning false or, when
 * ThrowOnHashMismatch is set, by throwing ServerCertificateHashMismatchException. The pin lives on
 * the handler, so every request sent through it shares the pin.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace DORTELOR.NET.Http.ClientHandlers
{
    public class HttpClientPinningHandler : HttpClientHandler
    {
        public HttpClientPinningHandler()
        {
            this.ServerCertificateCustomValidationCallback += CustomServerCertificateValidationCallback;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the validation callback is still registered.
        /// </summary>
        public HttpClientPinningHandler(bool throwOnHashMismatch) : this()
        {
            this.ThrowOnHashMismatch = throwOnHashMismatch;
        }

        /// <summary>
        /// Base64 SHA-256 of the first certificate's raw data. It is empty until then, and this
        /// class never replaces it once set.
        /// </summary>
        public string ServerCertHash { get; private set; }
        public bool ThrowOnHashMismatch { get; set; }
        public X509Certificate2 ServerCertificate { get; private set; }

        /// <summary>
        /// A null certificate skips pinning and falls through to the policy-error check.
        /// </summary>
        public bool CustomServerCertificateValidationCallback(HttpRequestMessage httpRequest, X509Certificate2? cert, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
        {
            if (cert != null)
            {
                string certHash = null;
                using (var hashAlg = SHA256.Create())
                {
                    // Base64 text lets the pin be compared with plain ordinal string equality.
                    certHash = Convert.ToBase64String(hashAlg.ComputeHash(cert.GetRawCertData()));
                }

                if (string.IsNullOrEmpty(this.ServerCertHash))
                {
                    this.ServerCertHash = certHash;
                    // A new certificate object is built from cert rather than keeping the
                    // callback's instance.
                    this.ServerCertificate = new X509Certificate2(cert);
                }
                else if (!this.ServerCertHash.Equals(certHash))
                {
                    if (this.ThrowOnHashMismatch)
                    {
                        throw new ServerCertificateHashMismatchException("Original server certificate is different from certificate used for this connection.",
                            this.ServerCertificate, new X509Certificate2(cert));
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // Reached when the certificate is null, is seen for the first time, or matches the
            // pin.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            return false;
        }
    }
}
