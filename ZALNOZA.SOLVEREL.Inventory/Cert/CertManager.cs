/*
 * Reads the current user's personal certificate store and picks the client certificate used for
 * HTTPS. GetIASCertificate opens the store, clears both lists and refills them through
 * GetCertificates: once through the IsGoodCert filter and once unfiltered. It records both lists
 * in CertStore and returns the first filtered certificate, or null. CertListString formats
 * AllCertList as text, loading the store first if no list has been built. IsGoodCert accepts a
 * certificate by issuer, validity dates and SubjectContains.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using ZALNOZA.SOLVEREL.Inventory.Web;

namespace ZALNOZA.SOLVEREL.Inventory.Cert
{
    /// <summary>
    /// Effective and Expiration stay DateTime.MinValue when their date strings fail to parse,
    /// because the failed TryParse sets its out value to the default.
    /// </summary>
    public class CertInfo
    {
        public string SerialNum { get; set; }
        public string Subject { get; set; }
        public DateTime Effective { get; set; }
        public DateTime Expiration { get; set; }
        public X509Certificate Cert { get; set; }
    }

    /// <summary>
    /// Keys for CertStore: All maps to every certificate in the store, and IAS maps to those that
    /// pass IsGoodCert.
    /// </summary>
    public enum CertFilter
    {
        All         = 0,
        IAS         = 1
    }

    /// <summary>
    /// GetIASCertificate refills the lists and dictionary from the store on every call.
    /// </summary>
    public class CertManager
    {
        /// <summary>
        /// The entries refer to the same list objects as FilteredCertList and AllCertList, so
        /// clearing those lists also empties the dictionary entries.
        /// </summary>
        Dictionary<CertFilter, List<CertInfo>> CertStore = new Dictionary<CertFilter, List<CertInfo>>();
        public List<CertInfo> FilteredCertList { get; private set; }
        public List<CertInfo> AllCertList { get; private set; }
        public string CertListString
        {
            get
            {
                // Reading CertListString before Init loads the store as a side effect.
                if (IsCertListCreated == false)
                {
                    // If the store has certificates but none pass the filter, this returns the
                    // error even though AllCertList was just filled. A later read then finds
                    // IsCertListCreated set and returns the list.
                    if (GetIASCertificate() == null)
                        return "ERROR: No Certificate";
                }
                return BuildCertListString();
            }
        }
        public bool IsCertListCreated { get; private set; }

        public string CurrentIASCertificateSubject { get; private set; }
        public string SubjectContains { get; set; } = "=branch.";
        /// <summary>
        /// Only ever set to true, so a later failed lookup leaves it true.
        /// </summary>
        public bool HasFoundIASCert { get; private set; }

        public CertManager()
        {
            FilteredCertList = new List<CertInfo>();
            AllCertList = new List<CertInfo>();
        }
        
        public CertInfo GetIASCertificate()
        {
            try
            {
                using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    // OpenExistingOnly throws if the CurrentUser\My store does not exist. The
                    // catch below turns that into a null result.
                    store.Open(OpenFlags.OpenExistingOnly);
                    FilteredCertList.Clear();
                    AllCertList.Clear();
                    GetCertificates(store, FilteredCertList);
                    GetCertificates(store, AllCertList, true);
                    CertStore[CertFilter.All] = AllCertList;
                    CertStore[CertFilter.IAS] = FilteredCertList;
					// Set from the unfiltered list, so it can be true while no certificate
					// qualifies.
					if (AllCertList.Count > 0)
						IsCertListCreated = true;
                    if (CertStore[CertFilter.IAS].Count > 0)
                    {
                        // When several certificates match, the first one in store order wins.
                        CertInfo iasCertInfo = CertStore[CertFilter.IAS].First();
                        CurrentIASCertificateSubject = iasCertInfo.Subject;
                        Logger.Log("{0}", "Found IAS Certificate");
                        HasFoundIASCert = true;
						return iasCertInfo;
                    }
                    else
                    {
                        Logger.Log("{0}", "Failed to find IAS Certificate");
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as the store failing to open, ends here with null. The lists
                // may be left cleared or partly filled.
                Logger.Log("Uncaught Cert Exception: {0}", ex.Message);
            }

            Logger.Log("{0}", "Failed to find IAS Certificate");
            return null;
        }

        protected string BuildCertListString()
        {
            string certListString = string.Empty;
            foreach (var cert in AllCertList)
            {
                // One line per certificate, with the dates in the current culture's default
                // format.
                certListString += $"{cert.SerialNum}|{ cert.Subject }|{cert.Effective}|{cert.Expiration}{Environment.NewLine}";
            }
            return certListString;
        }

        protected void GetCertificates(X509Store store, List<CertInfo> certs, bool noFilter = false)
        {
            // Called twice per lookup, so each qualifying certificate appears in both lists as the
            // same X509Certificate2 object.
            var certEnum = store.Certificates.GetEnumerator();
            while (certEnum.MoveNext())
            {
                // The Subject match uses the lowercased subject but SubjectContains as given, so a
                // filter with capital letters never matches.
                var cert = certEnum.Current;

                if (IsGoodCert(cert) || noFilter)
                {
                    DateTime dtEffective, dtExpiration;
                    DateTime.TryParse(cert.GetEffectiveDateString(), out dtEffective);
                    DateTime.TryParse(cert.GetExpirationDateString(), out dtExpiration);

                    // SerialNum gets a space after every pair of characters: "0A1B2C" becomes "0A
                    // 1B 2C ", trailing space included.
                    certs.Add(new CertInfo
                    {
                        Subject = cert.Subject,
                        SerialNum = Regex.Replace(cert.SerialNumber, ".{2}", "$0 "),
                        Effective = dtEffective,
                        Expiration = dtExpiration,
                        Cert = cert
                    });
                }
            }
        }

        protected bool IsGoodCert(X509Certificate2 cert)
        {
            if (cert == null)
                return false;

            // A case-sensitive substring test on the whole issuer name.
            if (cert.Issuer.Contains("DO_NOT_TRUST"))
                return false;

            DateTime dtEffective;
            // Dates that fail to parse skip that check. An expiry date that does not parse rejects
            // the certificate, because the subject match runs only in the expiry branch.
            if (DateTime.TryParse(cert.GetEffectiveDateString(), out dtEffective))
            {
                // A certificate whose start date is still in the future is rejected.
                if (dtEffective > DateTime.Now)
                {
                    return false;
                }
            }

            DateTime dtExpiration;
            if (DateTime.TryParse(cert.GetExpirationDateString(), out dtExpiration))
            {
                if (dtExpiration < DateTime.Now)
                {
                    return false;
                }
                else
                {
                    // The only path that returns true, so a certificate must pass the issuer and
                    // date checks and also match the subject.
                    if (cert.Subject.ToLower().Contains(SubjectContains))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
