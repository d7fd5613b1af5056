/*
 * Tests the cryptography wrappers: certificate hashing, key identifiers and validity on
 * DortelorCertificate, RSA and AES encryption round trips with argument checks, and Hasher lookup
 * by algorithm object or by name. Each expected value is computed with the platform's own
 * primitives on the same input.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using DORTELOR.NET.Cryptography;
using Xunit;

namespace Security.Tests;

public class SecurityTests
{
    [Fact]
    public void DortelorCertificate_HashesIdentifiesAndChecksTime()
    {
        // The two-byte serial 0x01 0x00 is read big-endian as 256, which GetSerialNumberDecString
        // must print.
        var source = TestCerts.Create("CN=Dortelor", serial: new byte[] { 0x01, 0x00 });
        var cert = new DortelorCertificate(source.RawData);
        Assert.Equal(SHA256.HashData(source.RawData), cert.GetCertHash());
        // Algorithm names are trimmed and matched without regard to case. With no name, SHA-256 is
        // used.
        Assert.Equal(SHA1.HashData(source.RawData), cert.GetCertHash(" SHA1 "));
        Assert.Equal(Convert.ToHexString(SHA384.HashData(source.RawData)), cert.GetCertHashString(SHA384.Create()));
        Assert.Equal(cert.GetSkid(), cert.SKID);
        // A self-signed test certificate has no authority key identifier extension, so AKID is
        // null.
        Assert.Null(cert.AKID);
        Assert.True(cert.IsTimeValidNow());
        Assert.False(cert.IsTimeValid(cert.NotAfter.AddSeconds(1)));
        // TestCerts sets NotAfter one day after creation, so the remaining time is just under 24
        // hours.
        Assert.InRange(cert.TimeToExpiration, TimeSpan.FromHours(23), TimeSpan.FromHours(24));
        Assert.Equal("256", cert.GetSerialNumberDecString());
    }

    [Fact]
    public void EncryptDecrypt_RsaRoundTrip()
    {
        using var rsa = RSA.Create(2048);
        var data = Encoding.UTF8.GetBytes(new string('x', 100));
        // 100 bytes fit in a single RSA-2048 block.
        var encrypted = EncryptDecrypt.Encrypt(rsa, data);
        Assert.NotEqual(data, encrypted);
        Assert.Equal(data, EncryptDecrypt.Decrypt(rsa, encrypted));
    }

    [Fact]
    public void Aes_RoundTripsAndRejectsBadInput()
    {
        var data = Encoding.UTF8.GetBytes("secret");
        // 16, 24 and 32 bytes are the three AES key sizes. Each must round-trip through the
        // byte-array overloads.
        foreach (var size in new[] { 16, 24, 32 })
        {
            var sized = RandomNumberGenerator.GetBytes(size);
            Assert.Equal(data, EncryptDecrypt.AesDecrypt(sized, EncryptDecrypt.AesEncrypt(sized, data)));
        }
        var key = RandomNumberGenerator.GetBytes(32);
        using var aes = Aes.Create();
        // Encrypting twice with the same Aes instance must still give two ciphertexts that each
        // decrypt.
        var first = EncryptDecrypt.AesEncrypt(aes, data);
        var second = EncryptDecrypt.AesEncrypt(aes, data);
        Assert.Equal(data, EncryptDecrypt.AesDecrypt(aes, first));
        Assert.Equal(data, EncryptDecrypt.AesDecrypt(aes, second));

        // An empty key or a 31-byte key (not an AES size), and empty data, raise ArgumentException
        // for both encrypt and decrypt.
        Assert.Throws<ArgumentException>(() => EncryptDecrypt.AesEncrypt(Array.Empty<byte>(), data));
        Assert.Throws<ArgumentException>(() => EncryptDecrypt.AesEncrypt(new byte[31], data));
        Assert.Throws<ArgumentException>(() => EncryptDecrypt.AesEncrypt(key, Array.Empty<byte>()));
        Assert.Throws<ArgumentException>(() => EncryptDecrypt.AesDecrypt(new byte[31], data));
        Assert.Throws<ArgumentException>(() => EncryptDecrypt.AesDecrypt(aes, Array.Empty<byte>()));
    }

    [Fact]
    public void Hasher_HashesByAlgorithmAndName()
    {
        var data = Encoding.UTF8.GetBytes("abc");
        var expected = new (HashAlgorithmName Algorithm, byte[] Hash)[]
        {
            (HashAlgorithmName.SHA1, SHA1.HashData(data)),
            (HashAlgorithmName.SHA256, SHA256.HashData(data)),
            (HashAlgorithmName.SHA384, SHA384.HashData(data)),
            (HashAlgorithmName.SHA512, SHA512.HashData(data)),
            (HashAlgorithmName.MD5, MD5.HashData(data)),
        };
        foreach (var (algorithm, hash) in expected)
        {
            Assert.Equal(hash, Hasher.HashData(algorithm, data));
            // The name form is trimmed and case-insensitive, so " sha256 " works.
            Assert.Equal(hash, Hasher.HashData($" {algorithm.Name.ToLower()} ", data));
        }
        // Unknown names and unknown HashAlgorithmName values both raise CryptographicException.
        Assert.Throws<CryptographicException>(() => Hasher.HashData("sha3", data));
        Assert.Throws<CryptographicException>(() => Hasher.HashData(new HashAlgorithmName("SHA3"), data));
    }
}
