/*
 * Reads certificates from the current user's personal store and either lists every one as text or,
 * through IsGoodCert, keeps only those inside their validity window whose subject contains
 * SubjectContains. GetCertificates walks a store the caller has already opened and appends
 * CertInfo records to the caller's list. BuildCertListString opens and closes the store itself and
 * flattens the unfiltered result into CertListString. Log receives progress messages and does
 * nothing unless assigned.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Security.Cryptography;
using System.Net.NetworkInformation;


namespace PelveRa.HTTP
{
    public class CertificateHelper
    {
        /// <summary>
        /// Compared against the subject only after the subject is lowered with en-US casing, so an
        /// uppercase letter here never matches.
        /// </summary>
        public string SubjectContains { get; set; }

        public string CertListString { get; set; }

        protected void GetCertificates(X509Store store, List<CertInfo> certs, bool noFilter = false)
        {
            Log("GetCertificates");
            var enumerator = store.Certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var cert = enumerator.Current;

                if (noFilter || IsGoodCert(cert))
                {
                    // The regex puts a space after every two characters, so serial "0A1B2C"
                    // becomes "0A 1B 2C " with a trailing space; a date string that fails to parse
                    // becomes DateTime.MinValue.
                    certs.Add(new CertInfo()
                    {
                        Subject = cert.Subject,
                        SerialNum = Regex.Replace(cert.SerialNumber, ".{2}", "$0 "),
                        Effective = DateTime.TryParse(cert.GetEffectiveDateString(), out DateTime effective) ? effective : DateTime.MinValue,
                        Expiration = DateTime.TryParse(cert.GetExpirationDateString(), out DateTime expiration) ? expiration : DateTime.MinValue,
                        Cert = cert
                    });
                }
            }
            Log("GetCertificates Complete");
        }


        public Action<string> Log = msg => { };
        public Action<string, Exception> LogEx = (msg, ex) => { };

        public void BuildCertListString()
        {
            Log("BuildCertListString");
            List<CertInfo> storeCerts = new List<CertInfo>();
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // OpenExistingOnly makes Open fail rather than create a missing store; the finally
            // closes the store even if enumeration throws.
            store.Open(OpenFlags.OpenExistingOnly);
            try
            {
                // noFilter is true, so every certificate is listed and SubjectContains plays no
                // part here.
                GetCertificates(store, storeCerts, true);
            }
            finally
            {
                store.Close();
            }

            // Reset before the loop, so an empty store yields an empty string; each certificate
            // adds one line with its fields joined by pipes.
            CertListString = "";
            foreach (var cert in storeCerts)
            {
                CertListString += $"{cert.SerialNum}|{cert.Subject}|{cert.Effective}|{cert.Expiration}" + Environment.NewLine;
            }
            Log("BuildCertListString Complete");
        }

        /// <summary>
        /// Effective and expiration dates are compared with local time. An unparseable expiration
        /// date rejects the certificate, while an unparseable effective date only skips that one
        /// check.
        /// </summary>
        protected bool IsGoodCert(X509Certificate2 cert)
        {
            if (cert == null){return false;}
            if (cert.Issuer.Contains("DO_NOT_TRUST")) { return false; }
            
            var effectiveDate = cert.GetEffectiveDateString();
            if(DateTime.TryParse(effectiveDate, out DateTime effective))
            {                
                if(effective > DateTime.Now) { return false; }
            }

            var expirationDate = cert.GetExpirationDateString();
            if (DateTime.TryParse(expirationDate, out DateTime expiration))
            {                
                if (expiration < DateTime.Now) { return false; }
                
                if (cert.Subject.ToLower(new System.Globalization.CultureInfo("en-US", false)).Contains(SubjectContains))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class CertInfo
    {
        public string SerialNum { get; set; }
        public string Subject { get; set; }
        public DateTime Effective { get; set; }
        public DateTime Expiration { get; set; }
        public X509Certificate Cert { get; set; }
    }
}
