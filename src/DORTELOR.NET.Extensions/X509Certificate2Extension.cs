using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography.X509Certificates;
using DORTELOR.NET;

namespace System.Security.Cryptography.X509Certificates
{
    public static class ExtensionMethods
    {
        public static string ToPem(this X509Certificate2 certificate)
        {
            var derCert = Convert.ToBase64String(certificate.RawData, Base64FormattingOptions.InsertLineBreaks);
            return $"{Constants.CERT_PEM_HEADER}{Environment.NewLine}{derCert}{Environment.NewLine}{Constants.CERT_PEM_FOOTER}";
        }

        /// <summary>
        /// Gets a <c>list</c> of the <c>key usages</c> that the <c>certificate</c> has.
        /// </summary>
        /// <param name="cert">The certificate in which to extract the <c>key usages</c></param>
        /// <returns>A <c>list</c> with the <c>key usage</c> uses of the <c>cert</c>, or an empty <c>list</c> if <c>cert</c> has no such extension.</returns>
        public static List<X509KeyUsageFlags> GetKeyUsage(this X509Certificate2 cert)
        {
            var keyUsageList = new List<X509KeyUsageFlags>(3);

            foreach (X509Extension extension in cert.Extensions)
            {
                if (extension.Oid.Value == Constants.KEY_USAGE_OID)
                {
                    //Avoid Regex here due to performance concerns parsing a large amount of certificates
                    foreach (var keyUsage in ((X509KeyUsageExtension)extension).KeyUsages.ToString().Split(Constants.commaSpaceCharArray, StringSplitOptions.RemoveEmptyEntries))
                    {
                        keyUsageList.Add((X509KeyUsageFlags)Enum.Parse(typeof(X509KeyUsageFlags), keyUsage));
                    }
                }
            }

            return keyUsageList;
        }

        /// <summary>
        /// Gets a <c>list</c> of the <c>extended key usages</c> that the <c>certificate</c> has.
        /// </summary>
        /// <param name="cert">The certificate in which to extract the <c>extended key usages</c></param>
        /// <returns>A <c>list</c> with the <c>extended key usage</c> uses of the <c>cert</c>.</returns>
        public static List<string> GetExtendedKeyUsage(this X509Certificate2 cert)
        {
            var extendedKeyUsageList = new List<string>(2);

            foreach (X509Extension extension in cert.Extensions)
            {
                if (extension.Oid.Value == Constants.EXTENDED_KEY_USAGE_OID)
                {
                    foreach (var extendedKeyUsage in ((X509EnhancedKeyUsageExtension)extension).EnhancedKeyUsages)
                    {
                        extendedKeyUsageList.Add(extendedKeyUsage.Value);
                    }
                }
            }

            return extendedKeyUsageList;
        }

        /// <summary>
        /// Computes the subject key identifier from the public key of the certificate
        /// </summary>
        /// <param name="cert">the certificate containing the public key</param>
        /// <returns>a <c>string</c> with the Hex representation of the Subject Key Identifier, or <c>"NotFound"</c> if it cannot be computed</returns>
        /*
         X509Extensions only provide the SKID.
         Such extension, only has the RawData (as a ByteArray) of the Key Identifier
        https://msdn.microsoft.com/en-us/library/dd870352%28v=vs.110%29.aspx
        */
        public static string GetSkid(this X509Certificate2 cert)
        {
            try
            {
                var skidExtension = new X509SubjectKeyIdentifierExtension(cert.PublicKey, critical: true);
                return skidExtension.SubjectKeyIdentifier;
            }
            catch
            {
                return Constants.NOT_FOUND;
            }
        }

        /// <summary>
        /// Extracts the authority key identifier from the certificate
        /// </summary>
        /// <param name="cert">the certificate containing the akid</param>
        /// <returns>a <c>hexadecimal string</c> of the key Idenifier, or <c>NotFound</c> if the cert doesn't have the extension</returns>
        /*
         X509Extensions only provide the SKID.
        https://msdn.microsoft.com/en-us/library/dd870352%28v=vs.110%29.aspx
        */
        public static string GetAkid(this X509Certificate2 cert)
        {
            try
            {
                AsnEncodedData akidData = null;
                foreach (var extension in cert.Extensions)
                {
                    if (extension.Oid.Value != Constants.AKID_OID) continue;
                    akidData = new AsnEncodedData(Constants.AKID_OID, extension.RawData);
                    break;
                }

                if(akidData == null)  return Constants.NOT_FOUND;
                
                return akidData.Format(multiLine: false).Split('=')[1];
            }
            catch
            {
                return Constants.NOT_FOUND;
            }
        }

        /// <summary>
        /// Extracts the netscape comment from the certificate
        /// </summary>
        /// <param name="cert">the certificate containing the comment</param>
        /// <returns>the netscape comment of the certificate, or <c>NotFound</c> if the cert doesn't have the extension</returns>
        public static string GetNetscapeComment(this X509Certificate2 cert)
        {
            try
            {
                AsnEncodedData commentData = null;
                foreach (var extension in cert.Extensions)
                {
                    if (extension.Oid.Value != Constants.NETSCAPE_COMMENT_OID) continue;
                    commentData = new AsnEncodedData(Constants.NETSCAPE_COMMENT_OID, extension.RawData);
                    break;
                }

                return commentData == null ? Constants.NOT_FOUND : commentData.Format(false);
            }
            catch
            {
                return Constants.NOT_FOUND;
            }
        }

        /// <summary>
        /// Determines whether the specified cert is QSCD.
        /// </summary>
        /// <param name="cert">The cert.</param>
        /// <returns>
        ///   <c>true</c> if the specified cert is QSCD; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasQscdStatement(this X509Certificate2 cert)
        {
            foreach (var extension in cert.Extensions)
            {
                if (extension.Oid.Value != Constants.CERTIFICATE_POLICIES) continue;
                string policyId = new AsnEncodedData(extension).Format(true);
                return policyId.Contains("=" + Constants.QSCD_OID + Environment.NewLine) || policyId.Contains("=" + Constants.NCP_PLUS_OID + Environment.NewLine);
            }

            return false;
        }
    }
}
