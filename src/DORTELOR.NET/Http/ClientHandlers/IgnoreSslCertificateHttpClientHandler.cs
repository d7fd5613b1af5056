/*
 * Accepts every server certificate: its validation callback returns true whatever certificate,
 * chain or policy errors are reported.
 */
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace DORTELOR.NET.Http.ClientHandlers
{
    public class IgnoreSslCertificateHttpClientHandler : HttpClientHandler
    {
        public IgnoreSslCertificateHttpClientHandler() : base()
        {
            this.ServerCertificateCustomValidationCallback += (b, o, s, x) => true;
        }
    }
}
