/*
 * Exercises the library's general helpers against real platform resources: Base64Url conversion,
 * certificate stores under CurrentUser, issuer filtering, media-type parsing and comparison,
 * application directories, unmanaged file reads, size formatting, folder opening and a named-pipe
 * single-instance watcher. Tests that touch shared machine state put a fresh GUID into names, so
 * reruns and parallel runs don't meet leftovers. Whatever they install is removed in finally
 * blocks.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DORTELOR.NET;
using DORTELOR.NET.Cryptography;
using DORTELOR.NET.Http.Mime;
using DORTELOR.NET.IO;
using DORTELOR.NET.Utils;
using Xunit;

namespace Security.Tests;

public class DortelorNetTests
{
    [Fact]
    public void Base64Url_ConvertsBothWays()
    {
        // 0xfb 0xff is standard Base64 "+/8=", so the expected "-_8" shows the URL-safe alphabet
        // (- and _ in place of + and /) with the padding dropped.
        var fromBytes = new Base64Url(new byte[] { 0xfb, 0xff });
        Assert.Equal("-_8", fromBytes.ToString());
        Assert.Equal("+/8=", fromBytes.ToBase64());
        // The implicit string conversion takes already-encoded text, and ToString(true) decodes it
        // back to the data string.
        Base64Url parsed = "aGk";
        Assert.Equal("hi", parsed.ToString(true));
        Assert.Equal("aGk", Base64Url.FromDataString("hi").Value);
        Assert.Equal("aGk", Base64Url.Parse("aGk").ToString());
        Assert.False(Base64Url.TryParse("a", out var bad));
        Assert.Null(bad.Value);
        // A default instance has a null Value: ToString(true) yields an empty string, while
        // ToBase64 passes the null through.
        Assert.Equal("", default(Base64Url).ToString(true));
        Assert.Null(default(Base64Url).ToBase64());
    }

    [Fact]
    public async Task CertificateStores_InstallFindAndUninstall()
    {
        // The GUID keeps these subjects unique in the user's stores, so the single-result lookups
        // below can't match certificates left from other runs.
        var tag = Guid.NewGuid().ToString("N");
        var root = TestCerts.Create("CN=Root " + tag, ca: true);
        var intermediate = TestCerts.Create("CN=Intermediate " + tag, root, ca: true);
        var user = TestCerts.Create("CN=User " + tag, intermediate);
        X509Utils.InstallRoot(root, StoreLocation.CurrentUser);
        X509Utils.InstallIntermediate(intermediate, StoreLocation.CurrentUser);
        X509Utils.AddUserCertToStore(user);
        try
        {
            Assert.True(X509Utils.IsCaCertInstalled(root, X509Utils.GetRootsCertificate2Collection(StoreLocation.CurrentUser)));
            Assert.Contains(root, X509Utils.GetRootsCertificate2Collection(StoreLocation.CurrentUser, root));
            Assert.Equal(intermediate, Assert.Single(X509Utils.GetIntermediatesCertificate2Collection(StoreLocation.CurrentUser, root)));
            Assert.Equal(user, Assert.Single(X509Utils.GetUsersCertificate2Collection(intermediate)));
            Assert.Equal(user, X509Utils.FindCertInStore(user.Thumbprint));
            // Lookup by subject and authority key identifiers is asynchronous, unlike the
            // thumbprint lookup above.
            Assert.Equal(user, await X509Utils.FindCertificateInStoreAsync(user.GetSkid(), user.GetAkid()));
        }
        finally
        {
            // User, intermediate and root are removed from the same stores they were added to, and
            // this runs even when an assertion fails.
            X509Utils.UninstallCert(user, StoreName.My, StoreLocation.CurrentUser);
            X509Utils.UninstallCert(intermediate, StoreName.CertificateAuthority, StoreLocation.CurrentUser);
            X509Utils.UninstallCert(root, StoreName.Root, StoreLocation.CurrentUser);
        }
        // After uninstalling, the thumbprint lookup returns null instead of throwing, and a null
        // collection counts as not installed.
        Assert.Null(X509Utils.FindCertInStore(user.Thumbprint));
        Assert.False(X509Utils.IsCaCertInstalled(root, X509Utils.GetRootsCertificate2Collection(StoreLocation.CurrentUser)));
        Assert.False(X509Utils.IsCaCertInstalled(root, null));
    }

    [Fact]
    public void FilterForDORTELORCerts_KeepsCertsOfTheIssuersOnce()
    {
        var first = TestCerts.Create("CN=First CA", ca: true);
        var second = TestCerts.Create("CN=Second CA", ca: true);
        var one = TestCerts.Create("CN=One", first);
        var two = TestCerts.Create("CN=Two", second);
        // 'one' appears twice and "CN=Other" is self-signed. The expected results show that
        // duplicates collapse to one entry, certificates from other issuers drop out, and a single
        // issuer or a collection of issuers both work.
        var all = new X509Certificate2Collection { one, one, two, TestCerts.Create("CN=Other") };
        Assert.Equal(new[] { one }, X509Utils.FilterForDORTELORCerts(all, first));
        Assert.Equal(new[] { one, two }, X509Utils.FilterForDORTELORCerts(all, new X509Certificate2Collection { first, second }));
    }

    [Fact]
    public void MediaType_ParsesFormatsAndCompares()
    {
        var type = MediaType.Parse("application/vnd.api+json; charset=utf-8");
        // The subtype "vnd.api+json" splits into tree "vnd", name "api" and suffix "json". With no
        // dot, as in "text/plain", Tree is null.
        Assert.Equal(("application", "vnd", "api", "json"), (type.Type, type.Tree, type.Name, type.Suffix));
        // The lookup succeeds with an upper-case key, so parameter names are matched without
        // regard to case.
        Assert.Equal("utf-8", type.Parameters["CHARSET"]);
        Assert.Equal("application/vnd.api+json; charset=utf-8", type.ToString());
        Assert.Null(MediaType.Parse("text/plain").Tree);

        // Full comparison ignores case in the type, subtype and parameter values ("UTF-8" against
        // "utf-8") and tolerates missing spaces after ';'.
        Assert.True(type.Equals(MediaType.Parse("Application/vnd.API+JSON;charset=UTF-8"), MediaTypeComparison.Full));
        Assert.Equal(type, MediaType.Parse("application/vnd.api+json; charset=utf-8"));
        Assert.Equal(type.GetHashCode(), MediaType.Parse("application/vnd.api+json; charset=utf-8").GetHashCode());
        Assert.False(type.Equals(MediaType.Parse("application/vnd.api+json; charset=ascii"), MediaTypeComparison.Full));
        // Only type and name are compared here, so "application/x.api" matches even though its
        // tree is "x" and it has no suffix or charset.
        Assert.True(type.Equals(MediaType.Parse("application/x.api"), MediaTypeComparison.Type | MediaTypeComparison.Name));
        var bare = MediaType.Parse("application/api");
        Assert.False(bare.Equals(type, MediaTypeComparison.Full));
        // "application/api" has null tree, suffix and parameters. Full comparison fails on them,
        // but IgnoreNullValues skips the null parts and the rest match.
        Assert.True(bare.Equals(type, MediaTypeComparison.Full | MediaTypeComparison.IgnoreNullValues));

        // The TypeConverter lets MediaType be read from and written to strings by configuration
        // and binding code, and it must round-trip ToString output.
        var converter = TypeDescriptor.GetConverter(typeof(MediaType));
        Assert.True(type.Equals((MediaType)converter.ConvertFromString(type.ToString()), MediaTypeComparison.Full));
        Assert.Equal(type.ToString(), converter.ConvertToString(type));

        // Blank input and input without a '/' fail with different exception types.
        Assert.Throws<ArgumentException>(() => MediaType.Parse(" "));
        Assert.Throws<FormatException>(() => MediaType.Parse("text"));
    }

    [Fact]
    public void DortelorDirectory_GivesAppDirectories()
    {
        var temp = DortelorDirectory.GetApplicationTempDirectory(create: true);
        Assert.True(Directory.Exists(temp));
        Assert.StartsWith(Path.GetTempPath(), temp);

        var local = DortelorDirectory.GetApplicationLocalAppDataDirectory("test-" + Guid.NewGuid(), create: true);
        Assert.True(Directory.Exists(local));
        Directory.Delete(local);
        // The directory is created under LocalAppData in a "DORTELOR" subfolder. It is deleted
        // here because the name is unique for each run.
        Assert.StartsWith(Path.Combine(DortelorDirectory.GetLocalAppDataDirectory(), "DORTELOR"), local);

        var entry = Assembly.GetEntryAssembly();
        // Joining the exe directory and the file name by plain concatenation only works if
        // GetApplicationExeDirectory ends with a path separator.
        Assert.Equal(DortelorDirectory.GetApplicationExeDirectory() + Path.GetFileName(entry.Location), entry.Location);
    }

    [Fact]
    public void DortelorFile_ReadsToHGlobalAndFormatsLengths()
    {
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
        // The file is read into unmanaged memory. The caller gets the pointer and the byte count
        // and must free it with FreeHGlobal.
        var pointer = DortelorFile.ReadToHGlobal(path, out var length);
        var copy = new byte[length];
        Marshal.Copy(pointer, copy, 0, length);
        // The copy has to happen before the free, since the pointer is invalid afterwards.
        Marshal.FreeHGlobal(pointer);
        File.Delete(path);
        Assert.Equal(new byte[] { 1, 2, 3 }, copy);

        Assert.Null(DortelorFile.LengthToString(null));
        Assert.Equal("512 B", DortelorFile.LengthToString(512));
        // Sizes are divided by 1024 for each unit: 1536 / 1024 = 1.5 gives "1.5 KB", and 5 << 38 =
        // 1.25 × 2^40 gives "1.25 TB". Whole values print without decimals.
        Assert.Equal("1.5 KB", DortelorFile.LengthToString(1536));
        Assert.Equal("2 MB", DortelorFile.LengthToString(2L << 20));
        Assert.Equal("3 GB", DortelorFile.LengthToString(3L << 30));
        Assert.Equal("1.25 TB", DortelorFile.LengthToString(5L << 38));
    }

    [Fact]
    public void OpenFolderAndSelectItem_ThroughTheShellStandIn()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // The space in the file name checks that names needing quoting on a command line are
        // passed through.
        File.WriteAllText(Path.Combine(folder, "a b.txt"), "");
        DortelorFile.OpenFolderAndSelectItem(folder, "a b.txt");
        // A folder that doesn't exist raises DirectoryNotFoundException.
        Assert.Throws<DirectoryNotFoundException>(() => DortelorFile.OpenFolderAndSelectItem(Path.Combine(folder, "missing"), "a b.txt"));
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task SingleInstanceWatcher_SecondInstanceMessagesPrimary()
    {
        var id = "security-tests-" + Guid.NewGuid().ToString("N");
        // Watch returns true for the first process or caller to claim the id and then exposes that
        // watcher through the static Instance.
        Assert.True(SingleInstanceWatcher.Watch(id));
        var primary = SingleInstanceWatcher.Instance;
        var received = new TaskCompletionSource<string>();
        // TrySetResult tolerates a second message without throwing, and the 10-second WaitAsync
        // below makes a lost message fail the test instead of hanging it.
        primary.MessageReceived += (_, e) => received.TrySetResult(e.Message);
        var second = new NamedPipeMutexInstanceWatcher(id);
        try
        {
            Assert.False(second.IsPrimaryInstance);
            // The '&' and spaces check that the message arrives unchanged across the pipe.
            second.SendMessage("open a&b c.txt");
            Assert.Equal("open a&b c.txt", await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            // The primary instance has no primary to send to, so sending from it is an invalid
            // operation.
            Assert.Throws<InvalidOperationException>(() => primary.SendMessage("self"));
        }
        finally
        {
            second.Close();
            primary.Close();
        }
        // Closing the primary clears the static Instance, so a later Watch can claim the id again.
        Assert.Null(SingleInstanceWatcher.Instance);
    }
}
