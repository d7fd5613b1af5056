/*
 * Builds RSA-2048 test certificates: self-signed, or signed by an issuer certificate that holds
 * its private key. The returned copy carries its own key, so it can sign further certificates.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Security.Tests;

internal static class TestCerts
{
    public static X509Certificate2 Create(string subject, X509Certificate2 issuer = null, bool ca = false, byte[] serial = null, params X509Extension[] extensions)
    {
        var key = RSA.Create(2048);
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        if (ca)
        {
            // A CA certificate gets a critical basic-constraints extension with no path-length
            // limit.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        }
        foreach (var extension in extensions)
        {
            request.CertificateExtensions.Add(extension);
        }

        // Validity is copied from the issuer, because CertificateRequest.Create rejects a child
        // that outlasts its issuer.
        var notBefore = issuer?.NotBefore ?? DateTime.Now.AddHours(-1);
        var notAfter = issuer?.NotAfter ?? DateTime.Now.AddDays(1);
        serial ??= RandomNumberGenerator.GetBytes(8);
        // Clearing the top bit keeps the DER serial positive. This also changes the caller's array
        // in place.
        serial[0] &= 0x7f;
        using var cert = issuer == null
            ? request.Create(request.SubjectName, X509SignatureGenerator.CreateForRSA(key, RSASignaturePadding.Pkcs1), notBefore, notAfter, serial)
            : request.Create(issuer, notBefore, notAfter, serial);
        // The created certificate has no private key, so a copy with the key is returned.
        return cert.CopyWithPrivateKey(key);
    }
}
