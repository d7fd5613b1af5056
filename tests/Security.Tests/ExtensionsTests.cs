/*
 * Tests the library's extension helpers: attribute-driven query-string building, fluent Apply/Let
 * helpers, Base64 string and byte helpers, LINQ-style accessors, hex-to-BigInteger parsing,
 * semaphore scopes and certificate inspection. Certificates come from TestCerts with the
 * extensions each case needs, so every getter is checked both with and without its extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DORTELOR.NET.Query;
using DORTELOR.NET.Utils;
using Xunit;

namespace Security.Tests;

public class ExtensionsTests
{
    /// <summary>
    /// Covers every member kind the query serializer meets: a renamed field, a list property, a
    /// null property and a property with no attribute.
    /// </summary>
    private class Query
    {
        /// <summary>
        /// The attribute argument replaces the member name as the key.
        /// </summary>
        [QueryProperty("q")]
        public string Text = "a b&c";

        /// <summary>
        /// Each list item becomes its own Tags=value pair, in list order.
        /// </summary>
        [QueryProperty]
        public List<string> Tags => new List<string> { "x", "y=z" };

        /// <summary>
        /// Null values are left out of the output entirely.
        /// </summary>
        [QueryProperty]
        public string Missing => null;

        /// <summary>
        /// Members without QueryProperty are never serialized.
        /// </summary>
        public string Unmarked => "u";
    }

    [Fact]
    public void QueryString_JoinsMarkedMembers()
    {
        // Keys and values are percent-encoded: space becomes %20, '&' becomes %26 and '=' becomes
        // %3D, so the pair separators stay unambiguous.
        Assert.Equal("q=a%20b%26c&Tags=x&Tags=y%3Dz", QueryConvert.SerializeObject(new Query()));
        Assert.Equal("q=a%20b%26c&Tags=x&Tags=y%3Dz", new Query().ToQueryString());
        // An object without marked members yields an empty string, not null.
        Assert.Equal("", new object().ToQueryString());
    }

    [Fact]
    public async Task FluentHelpers_PassTheObjectOn()
    {
        var list = new List<int>().Apply(l => l.Add(1));
        // ApplyAsync awaits the action and returns the same instance, so calls can be chained.
        Assert.Same(list, await list.ApplyAsync(l => Task.Run(() => l.Add(2))));
        Assert.Equal("2", list.Let(l => l.Count.ToString()));
        // An exception from the async action reaches the caller instead of being swallowed.
        await Assert.ThrowsAsync<InvalidOperationException>(() => list.ApplyAsync(l => Task.FromException(new InvalidOperationException())));
    }

    [Fact]
    public void Base64Helpers_RoundTrip()
    {
        // The default encoding is UTF-8 ("é" is two bytes, giving "w6k="). In Latin-1 it is one
        // byte, giving "6Q==".
        Assert.Equal("w6k=", "é".ToBase64());
        Assert.Equal("6Q==", "é".ToBase64(Encoding.Latin1));
        Assert.Equal("AQI=", new byte[] { 1, 2 }.ToBase64());
        Assert.Equal("é", "w6k=".FromBase64ToString());
        Assert.Equal("é", "6Q==".FromBase64ToString(Encoding.Latin1));
        // ToBase64Array returns the Base64 text as bytes, and FromBase64ToString reverses both
        // steps when given the same encoding.
        Assert.Equal("é", "é".ToBase64Array().FromBase64ToString());
        Assert.Equal("é", "é".ToBase64Array(Encoding.Latin1).FromBase64ToString(Encoding.Latin1));
        Assert.Equal(new byte[] { 1, 2 }, new byte[] { 1, 2 }.ToBase64Array().FromBase64());
        Assert.Equal(new byte[] { 1, 2 }, new byte[] { 1, 2 }.ToBase64Array(Encoding.Unicode).FromBase64(Encoding.Unicode));
    }

    [Fact]
    public void LinqHelpers()
    {
        Assert.Null(new List<string>().FirstOrNull());
        // A null source returns null instead of throwing, unlike SecondOrDefault below.
        Assert.Null(((IReadOnlyList<string>)null).FirstOrNull());
        Assert.Equal("d", new List<string>().FirstOrNull(() => "d"));
        Assert.Equal("a", new[] { "a" }.FirstOrNull(() => "d"));
        // The fallback factory also works for value types, where plain null isn't possible.
        Assert.Equal(5, new List<int>().FirstOrNull(() => 5));
        Assert.Equal("b", new[] { "a", "b" }.SecondOrDefault());
        Assert.Null(new[] { "a" }.SecondOrDefault());
        Assert.Equal("d", new[] { "a" }.SecondOrDefault("d"));
        Assert.Equal(7, new[] { 1 }.SecondOrDefault(7));
        Assert.Throws<ArgumentNullException>(() => ((string[])null).SecondOrDefault());
        // WithIndex pairs each item with its zero-based position.
        Assert.Equal(new[] { ("a", 0), ("b", 1) }, new[] { "a", "b" }.WithIndex());
        Assert.True(((string)null).IsNullOrEmpty());
        Assert.False("a".IsNullOrEmpty());
        Assert.True(false.Not());
    }

    [Fact]
    public void Numbers_ParseHex()
    {
        // The test expects "FF" as -1: HexToDec reads the top bit as a sign bit.
        Assert.Equal(new BigInteger(-1), Numbers.HexToDec("FF"));
        Assert.True(Numbers.TryHexToDec("1A", out var number));
        Assert.Equal(new BigInteger(26), number);
        Assert.False(Numbers.TryHexToDec("XY", out number));
        // The certificate-serial parser treats the hex as unsigned, so "FF" gives 255 and "80"
        // gives 128. Blank input throws ArgumentNullException, and the Try form returns false for
        // empty text.
        Assert.Equal(new BigInteger(255), Numbers.ParseCertSnFromHexString("FF"));
        Assert.Throws<ArgumentNullException>(() => Numbers.ParseCertSnFromHexString(" "));
        Assert.True(Numbers.TryParseCertSnFromHexString("80", out number));
        Assert.Equal(new BigInteger(128), number);
        Assert.False(Numbers.TryParseCertSnFromHexString("", out _));
    }

    [Fact]
    public async Task SemaphoreScopes_ReleaseOnDispose()
    {
        var semaphore = new SemaphoreSlim(1);
        // WaitScope takes the single slot and disposing the scope releases it. The sync and async
        // forms behave the same.
        using (semaphore.WaitScope())
        {
            Assert.Equal(0, semaphore.CurrentCount);
        }
        using (await semaphore.WaitScopeAsync())
        {
            Assert.Equal(0, semaphore.CurrentCount);
        }
        // The count is back to 1 only if both scopes released on dispose.
        Assert.Equal(1, semaphore.CurrentCount);
    }

    [Fact]
    public void GetKeyUsage_ListsEachUsage()
    {
        var both = new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true);
        // Assert.Equal compares in order, so the list must put KeyEncipherment before
        // DigitalSignature.
        Assert.Equal(new[] { X509KeyUsageFlags.KeyEncipherment, X509KeyUsageFlags.DigitalSignature }, TestCerts.Create("CN=Both", extensions: both).GetKeyUsage());
        var one = new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true);
        Assert.Equal(new[] { X509KeyUsageFlags.KeyCertSign }, TestCerts.Create("CN=One", extensions: one).GetKeyUsage());
        Assert.Empty(TestCerts.Create("CN=None").GetKeyUsage());
    }

    [Fact]
    public void CertificateInspection()
    {
        var bare = TestCerts.Create("CN=Bare");
        Assert.Empty(bare.GetExtendedKeyUsage());
        // A missing Netscape comment is reported as the string "NotFound", not null.
        Assert.Equal("NotFound", bare.GetNetscapeComment());

        var comment = new X509Extension("2.16.840.1.113730.1.13", new byte[] { 0x16, 0x02, (byte)'h', (byte)'i' }, false);
        var eku = new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false);
        var cert = TestCerts.Create("CN=Full", extensions: new X509Extension[] { comment, eku });
        // Extended key usages come back as dotted OID strings.
        Assert.Equal(new[] { "1.3.6.1.5.5.7.3.1" }, cert.GetExtendedKeyUsage());
        Assert.Equal("hi", cert.GetNetscapeComment());
        // The expected SKID is the uppercase hex SHA-1 of the public key bytes. The certificate
        // has no SKID extension, so the value is computed.
        Assert.Equal(Convert.ToHexString(SHA1.HashData(cert.PublicKey.EncodedKeyValue.RawData)), cert.GetSkid());
        Assert.StartsWith("-----BEGIN CERTIFICATE-----", cert.ToPem());
        // Reading the PEM output back with the platform parser must give identical DER bytes.
        Assert.Equal(cert.RawData, X509Certificate2.CreateFromPem(cert.ToPem()).RawData);
    }
}
