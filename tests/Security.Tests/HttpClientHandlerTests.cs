/*
 * Tests HTTP client handlers against a minimal TLS server on loopback. The server answers each
 * connection with a fixed "ok" response. Its certificate can be swapped between requests, which
 * lets the pinning handler see a changed server certificate. A CA installed in the user's root
 * store makes the server certificates validate normally.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using DORTELOR.NET.Cryptography;
using DORTELOR.NET.Http.ClientHandlers;
using Xunit;

namespace Security.Tests;

public class HttpClientHandlerTests
{
    private sealed class TlsServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, which Url reads back from LocalEndpoint.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public TlsServer(X509Certificate2 certificate)
        {
            Certificate = certificate;
            _listener.Start();
            // The accept loop runs in the background without being awaited and stops when Dispose
            // stops the listener and the pending accept throws.
            _ = ServeAsync();
        }

        /// <summary>
        /// Each new handshake reads this property, so setting it changes the certificate shown to
        /// the next connection.
        /// </summary>
        public X509Certificate2 Certificate { get; set; }

        /// <summary>
        /// The URL uses "localhost" so host-name checks match the DNS name in CreateLocalhostCert.
        /// </summary>
        public string Url => $"https://localhost:{((IPEndPoint)_listener.LocalEndpoint).Port}/";

        private async Task ServeAsync()
        {
            while (true)
            {
                using var client = await _listener.AcceptTcpClientAsync();
                using var ssl = new SslStream(client.GetStream());
                try
                {
                    await ssl.AuthenticateAsServerAsync(Certificate);
                    await ssl.ReadAsync(new byte[4096]);
                    // "Connection: close" keeps the client from reusing the connection, so each
                    // request makes a new handshake and sees the current certificate.
                    await ssl.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok"));
                }
                catch (Exception)
                {
                    // The client refused the certificate.
                }
            }
        }

        /// <summary>
        /// Stopping the listener makes the pending accept fail, which ends ServeAsync.
        /// </summary>
        public void Dispose() => _listener.Stop();
    }

    private static X509Certificate2 CreateLocalhostCert(X509Certificate2 issuer)
    {
        var names = new SubjectAlternativeNameBuilder();
        // The DNS name in the subject alternative name lets TLS host-name validation pass for
        // localhost. A null issuer gives a self-signed certificate.
        names.AddDnsName("localhost");
        return TestCerts.Create("CN=localhost", issuer, extensions: names.Build());
    }

    private static T FindInner<T>(Exception exception) where T : Exception
    {
        // Walks the InnerException chain and returns the first exception of type T, or null,
        // because HttpClient wraps handler errors.
        for (; exception != null; exception = exception.InnerException)
        {
            if (exception is T found)
            {
                return found;
            }
        }
        return null;
    }

    [Fact]
    public async Task PinningHandler_RefusesAChangedServerCertificate()
    {
        var ca = TestCerts.Create("CN=Pinning CA " + Guid.NewGuid().ToString("N"), ca: true);
        var first = CreateLocalhostCert(ca);
        var second = CreateLocalhostCert(ca);
        // Installing the CA as a user root lets both server certificates pass normal chain
        // validation, so only pinning can reject the second.
        X509Utils.InstallRoot(ca, StoreLocation.CurrentUser);
        try
        {
            using var server = new TlsServer(first);
            var handler = new HttpClientPinningHandler(true);
            using var client = new HttpClient(handler);
            Assert.Equal("ok", await client.GetStringAsync(server.Url));
            // The pinned value is the Base64 SHA-256 of the certificate's DER bytes, taken on the
            // first call.
            Assert.Equal(Convert.ToBase64String(SHA256.HashData(first.RawData)), handler.ServerCertHash);
            Assert.Equal(first.Thumbprint, handler.ServerCertificate.Thumbprint);

            server.Certificate = second;
            // The same handler now sees a different certificate. The mismatch exception carries
            // the pinned and the new certificate.
            var error = await Assert.ThrowsAsync<HttpRequestException>(() => client.GetStringAsync(server.Url));
            var mismatch = FindInner<ServerCertificateHashMismatchException>(error);
            Assert.Equal(first.Thumbprint, mismatch.FirstCallCertificate.Thumbprint);
            Assert.Equal(second.Thumbprint, mismatch.ErrorCallCertificate.Thumbprint);

            // With throwing off, the request still fails, but without the mismatch exception in
            // the chain.
            handler.ThrowOnHashMismatch = false;
            error = await Assert.ThrowsAsync<HttpRequestException>(() => client.GetStringAsync(server.Url));
            Assert.Null(FindInner<ServerCertificateHashMismatchException>(error));
        }
        finally
        {
            X509Utils.UninstallCert(ca, StoreName.Root, StoreLocation.CurrentUser);
        }
    }

    [Fact]
    public async Task IgnoreSslHandler_AcceptsAnUntrustedServer()
    {
        using var server = new TlsServer(CreateLocalhostCert(null));
        using var trusting = new HttpClient();
        // A default client rejects the self-signed server certificate, which shows the success
        // below comes from the ignoring handler.
        await Assert.ThrowsAsync<HttpRequestException>(() => trusting.GetStringAsync(server.Url));
        using var client = new HttpClient(new IgnoreSslCertificateHttpClientHandler());
        Assert.Equal("ok", await client.GetStringAsync(server.Url));
    }
}
