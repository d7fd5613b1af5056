/*
 * Reads, filters, installs and removes certificates in the operating system's certificate stores
 * through X509Store. The store readers open a store read-only, take its Certificates collection
 * and close it again. The filter overloads then keep only the certificates whose issuer simple
 * name equals the subject simple name of a given issuer, or of any issuer in a set, and skip
 * duplicates. The overload that takes an issuer collection copies it into a list and hands off to
 * the enumerable overload. Async variants run the synchronous reads through Task.Run, and the
 * lookup methods search the current user's personal store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace DORTELOR.NET.Cryptography
{
    public static class X509Utils
    {
        #region Private methods

        private static X509Certificate2Collection GetCertificate2Collection(StoreName storeName, StoreLocation storeLocation)
        {
            X509Store store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadOnly);

            // The collection is read while the store is still open, before Close is called.
            X509Certificate2Collection collection = store.Certificates;

            store.Close();

            return collection;
        }
        #endregion

        #region Public methods
        public static X509Certificate2Collection GetRootsCertificate2Collection(StoreLocation storeLocation)
        {
            return GetCertificate2Collection(StoreName.Root, storeLocation);
        }

        public static X509Certificate2Collection GetRootsCertificate2Collection(StoreLocation storeLocation, X509Certificate2 issuer)
        {
            // Root certificates are narrowed to those whose issuer name matches the given issuer's
            // subject name.
            X509Certificate2Collection allRoots = GetRootsCertificate2Collection(storeLocation);
            return FilterForDORTELORCerts(allRoots, issuer);
        }

        public static X509Certificate2Collection GetIntermediatesCertificate2Collection(StoreLocation storeLocation)
        {
            return GetCertificate2Collection(StoreName.CertificateAuthority, storeLocation);
        }

        public static X509Certificate2Collection GetIntermediatesCertificate2Collection(StoreLocation storeLocation, X509Certificate2 issuer)
        {
            var allIntermediates = GetIntermediatesCertificate2Collection(storeLocation);
            return FilterForDORTELORCerts(allIntermediates, issuer);

        }

        public static X509Certificate2Collection GetUsersCertificate2Collection()
        {
            return GetCertificate2Collection(StoreName.My, StoreLocation.CurrentUser);
        }

        public static async Task<X509Certificate2Collection> GetUsersCertificate2CollectionAsync()
        {
            // Task.Run moves the blocking store read onto a thread-pool thread, so the calling
            // thread can await it instead.
            return await Task.Run(() =>
            {
                return GetCertificate2Collection(StoreName.My, StoreLocation.CurrentUser);
            });

        }

        public static X509Certificate2Collection GetUsersCertificate2Collection(X509Certificate2 issuer)
        {
            var allCerts = GetUsersCertificate2Collection();
            return FilterForDORTELORCerts(allCerts, issuer);
        }

        public static X509Certificate2Collection GetUsersCertificate2Collection(IEnumerable<X509Certificate2> issuers)
        {
            var allCerts = GetUsersCertificate2Collection();
            return FilterForDORTELORCerts(allCerts, issuers);
        }

        public static async Task<X509Certificate2Collection> GetUsersCertificate2CollectionAsync(IEnumerable<X509Certificate2> issuers)
        {
            return await Task.Run(() =>
            {
                var allCerts = GetUsersCertificate2Collection();
                return FilterForDORTELORCerts(allCerts, issuers);
            });
        }

        public static X509Certificate2Collection GetUsersCertificate2Collection(X509Certificate2Collection issuers)
        {
            var allCerts = GetUsersCertificate2Collection();
            return FilterForDORTELORCerts(allCerts, issuers);
        }

        public static X509Certificate2Collection FilterForDORTELORCerts(X509Certificate2Collection collection, X509Certificate2 issuer)
        {
            X509Certificate2Collection finalCollection = new X509Certificate2Collection();
            // Passing false reads the issuer's own subject name, while the loop passes true to
            // read each candidate's issuer name. For example, an issuer with subject CN "Example
            // CA" keeps every certificate whose issuer CN is "Example CA".
            var issuerName = issuer.GetNameInfo(X509NameType.SimpleName, false);
            foreach (var c in collection)
            {
                var certName = c.GetNameInfo(X509NameType.SimpleName, true);
                // Names are compared with == as plain strings, so the match is exact and
                // case-sensitive. The Contains check keeps a certificate from being added twice.
                if (issuerName == certName && !finalCollection.Contains(c))
                {
                    finalCollection.Add(c);

                }
            }
            return finalCollection;
        }

        public static X509Certificate2Collection FilterForDORTELORCerts(X509Certificate2Collection collection, IEnumerable<X509Certificate2> issuers)
        {
            X509Certificate2Collection finalCollection = new X509Certificate2Collection();
            // The issuers are enumerated once, and each issuer's name is computed once up front
            // rather than once per candidate certificate.
            var issuerList = issuers.ToList();
            string[] names = new string[issuerList.Count];
            for (int i = 0; i < issuerList.Count; i++)
            {
                names[i] = issuerList[i].GetNameInfo(X509NameType.SimpleName, false);
            }

            foreach (var crt in collection)
            {
                var certName = crt.GetNameInfo(X509NameType.SimpleName, true);
                // If the issuer set is empty, Any is always false and the result is an empty
                // collection.
                if (names.Any(x => x == certName) && !finalCollection.Contains(crt))
                {
                    finalCollection.Add(crt);
                }
            }

            return finalCollection;
        }

        public static X509Certificate2Collection FilterForDORTELORCerts(X509Certificate2Collection collection, X509Certificate2Collection issuers)
        {

            List<X509Certificate2> iss = new List<X509Certificate2>();

            // The issuers are copied into a List so the enumerable overload can be reused.
            foreach (var c in issuers)
            {
                iss.Add(c);
            }

            return FilterForDORTELORCerts(collection, iss);
        }
        #endregion

        /// <param name="CaCert">The certificate to search for</param>
        /// <param name="CaCertsColleciton">The certificate collection to search</param>
        public static bool IsCaCertInstalled(X509Certificate2 CaCert, X509Certificate2Collection CaCertsColleciton)
        {
            // A null collection is treated as "not installed" instead of throwing.
            if (CaCertsColleciton == null)
            {
                return false;
            }
            return CaCertsColleciton.Contains(CaCert);
        }

        private static void InstallCert(X509Certificate2 cert, StoreName storeName, StoreLocation storeLocation)
        {
            X509Store store = new X509Store(storeName, storeLocation);
            // Adding a certificate requires write access, so the store is opened ReadWrite rather
            // than ReadOnly.
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();
        }

        public static void UninstallCert(X509Certificate2 cert, StoreName storeName, StoreLocation storeLocation)
        {
            X509Store store = new X509Store(storeName, storeLocation);
            // MaxAllowed opens the store with the highest access the caller is permitted.
            store.Open(OpenFlags.MaxAllowed);
            store.Remove(cert);
            store.Close();
        }

        public static void InstallRoot(X509Certificate2 root, StoreLocation storeLocation)
        {
            InstallCert(root, StoreName.Root, storeLocation);
        }

        public static void InstallIntermediate(X509Certificate2 cert, StoreLocation storeLocation)
        {
            InstallCert(cert, StoreName.CertificateAuthority, storeLocation);
        }

        /// <exception cref="System.Exception">Throws an exception if an error occurred during the install</exception>
        public static void AddUserCertToStore(X509Certificate2 cert)
        {
            X509Store store = null;
            // The finally block closes and disposes the store even if Open or Add throws. The
            // null-conditional calls cover the case where the constructor throws and store is
            // still null.
            try
            {
                store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
            }
            finally
            {
                store?.Close();
                store?.Dispose();
            }
        }

        /// <param name="skid">Subject key identifier to find</param>
        /// <param name="akid">Issuer key identifier to find</param>
        /// <returns>Returns the matching cert or null if the certificate is not found</returns>
        public static async Task<X509Certificate2> FindCertificateInStoreAsync(string skid, string akid)
        {
            // The search runs over every certificate in the current user's personal store.
            var certs = await GetUsersCertificate2CollectionAsync();
            foreach (var cert in certs)
            {
                // Both identifiers are lowered on each side, so the comparison ignores case. The
                // authority key is checked first, and a certificate is returned only if both
                // identifiers match.
                if (cert.GetAkid().ToLower() != akid.ToLower())
                {
                    continue;
                }

                if (cert.GetSkid().ToLower() != skid.ToLower())
                {
                    continue;
                }

                //We have a match.
                return cert;
            }

            // If no certificate matches both identifiers, the method returns null.
            return null;
        }

        public static X509Certificate2 FindCertInStore(string thumbprint)
        {
            // Passing false for validOnly means the search also returns certificates that would
            // fail validation.
            var certs = GetUsersCertificate2Collection().Find(X509FindType.FindByThumbprint, thumbprint, false);
            if (certs == null || certs.Count == 0)
            {
                return null;
            }

            // When several certificates share the thumbprint, the first one in the result is
            // returned.
            return certs[0];
        }
    }
}
