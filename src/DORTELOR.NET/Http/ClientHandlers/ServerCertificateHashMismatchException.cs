/*
 * Raised by the pinning handler when a connection's certificate hash differs from the pinned one,
 * and carries both certificates for inspection.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace DORTELOR.NET.Http.ClientHandlers
{
    public class ServerCertificateHashMismatchException : Exception
    {
        /// <summary>
        /// The certificate pinned from the first validated connection.
        /// </summary>
        public X509Certificate2 FirstCallCertificate { get; }

        /// <summary>
        /// The certificate presented on the connection whose hash did not match.
        /// </summary>
        public X509Certificate2 ErrorCallCertificate { get; }

        /// <summary>
        /// Each constructor stores both certificates as given; they differ only in whether a
        /// message and an inner exception are passed to the base.
        /// </summary>
        public ServerCertificateHashMismatchException(
            X509Certificate2 firstCallCertificate,
            X509Certificate2 errorCallCertificate)
        {
            FirstCallCertificate = firstCallCertificate;
            ErrorCallCertificate = errorCallCertificate;
        }

        public ServerCertificateHashMismatchException(
            string message,
            X509Certificate2 firstCallCertificate,
            X509Certificate2 errorCallCertificate)
            : base(message)
        {
            FirstCallCertificate = firstCallCertificate;
            ErrorCallCertificate = errorCallCertificate;
        }

        public ServerCertificateHashMismatchException(
            string message,
            Exception innerException,
            X509Certificate2 firstCallCertificate,
            X509Certificate2 errorCallCertificate)
            : base(message, innerException)
        {
            FirstCallCertificate = firstCallCertificate;
            ErrorCallCertificate = errorCallCertificate;
        }
    }
}
