/*
 * Holds the shared string values and separator arrays that the certificate extension methods
 * compare against or return, such as extension identifiers, PEM markers and the not-found
 * sentinel.
 */
using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace DORTELOR.NET
{
    class Constants
    {
        public const string KEY_USAGE_OID = "2.5.29.15";
        public const string EXTENDED_KEY_USAGE_OID = "2.5.29.37";
        public const string CERT_PEM_HEADER = "-----BEGIN CERTIFICATE-----";
        public const string CERT_PEM_FOOTER = "-----END CERTIFICATE-----";
        public const string AKID_OID = "2.5.29.35";
        public const string DORTELOR = "DORTELOR";
        public const string QSCD_OID = "0.4.0.194112.1.2";
        public const string NCP_PLUS_OID = "0.4.0.2042.1.2";
        public const string CERTIFICATE_POLICIES = "2.5.29.32";
        /// <summary>
        /// Returned as a sentinel string, not null, by the SKID, AKID and comment readers when a
        /// value is missing or reading fails.
        /// </summary>
        public const string NOT_FOUND = "NotFound";
        public const string NETSCAPE_COMMENT_OID = "2.16.840.1.113730.1.13";
    
        public static readonly char[] newLineCharArray = Environment.NewLine.ToCharArray();
        public static readonly char[] commaSpaceCharArray = ", ".ToCharArray();
    }
}
