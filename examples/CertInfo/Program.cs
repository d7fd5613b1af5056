/*
 * Loads one certificate from the path given as the sole argument and prints its subject, decimal
 * serial number, key identifiers, key usages, SHA-256 hash and PEM text. A wrong argument count
 * prints usage to stderr and exits with code 1.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using DORTELOR.NET.Cryptography;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: CertInfo <certificate file, DER or PEM>");
    return 1;
}

var cert = new DortelorCertificate(args[0]);
Console.WriteLine($"Subject: {cert.Subject}");
Console.WriteLine($"Serial number: {cert.GetSerialNumberDecString()}");
Console.WriteLine($"SKID: {cert.SKID}");
// AKID can be null when the certificate has no authority key identifier, so a placeholder is
// printed instead.
Console.WriteLine($"AKID: {cert.AKID ?? "NotFound"}");
Console.WriteLine($"Key usages: {string.Join(", ", cert.GetKeyUsage())}");
Console.WriteLine($"Extended key usages: {string.Join(", ", cert.GetExtendedKeyUsage())}");
Console.WriteLine($"SHA-256: {Convert.ToHexString(cert.GetCertHash())}");
Console.WriteLine(cert.ToPem());
return 0;
