/*
 * Collects certificates from the current user's and the local machine's personal stores into one
 * list, and looks one up by name. Enumerate walks the user store first and keeps only certificates
 * that have a private key, then walks the machine store. In both stores, a certificate whose
 * expiration text parses in the expected format and lies in the past is logged and dropped.
 * FindByName runs Enumerate again on every call, so it sees store changes but pays for a full scan
 * each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Cynotor.Ng.Connections.Ssl.Private
{
    class CertificateStore
    {
        /// <summary>
        /// User-store hits come ahead of machine-store hits in the returned list. On any exception
        /// the catch returns whatever was gathered before the failure, so a caller can get a
        /// partial list instead of an error. An empty list is logged but still returned.
        /// </summary>
        internal static List<X509Certificate2> Enumerate ()
        {
            List<X509Certificate2> CertList = new List<X509Certificate2> ();
            try
            {   
                var Store = new X509Store (StoreName.My, StoreLocation.CurrentUser);
                Store.Open (OpenFlags.ReadOnly);
                cynotor.ng.logtrace.Log ("Found {0} certificate(s) in location currentuser", Store.Certificates.Count);

                // currents users
                var iter = Store.Certificates.GetEnumerator();
                while (iter.MoveNext())
                {
                    var curCert = iter.Current;
                    // User-store certificates without a private key are skipped without a log line
                    // and never reach the list.
                    if (curCert.HasPrivateKey)
                    {
                        cynotor.ng.logtrace.Log("Found certificate with privatekey:{0}", curCert.IssuedTo());

                        curCert.GetExpirationDateString();
                        DateTime expirationDate;
                        string[] dateFormats = { "dd-M-yyyy H:mm:ss" };
                        // The expiration text is read with the invariant culture as a UTC time, so
                        // the comparison below is made against UtcNow. When the text does not
                        // match the format, TryParseExact fails and the else branch keeps the
                        // certificate, so an unparsable date counts as not expired.
                        if (DateTime.TryParseExact(curCert.GetExpirationDateString(), dateFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out expirationDate))
                        {
                            if ( expirationDate > DateTime.UtcNow)
                            {
                                CertList.Add(curCert);
                            }
                            else
                            {
                                cynotor.ng.logtrace.Log("WARNING!!!! Certificate:{0} is expired!", curCert.FriendlyName);
                            }
                        }
                        else
                        {
                            CertList.Add(curCert);
                        }
                    }
                }
                Store.Close();

                // then local machine
                Store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                Store.Open(OpenFlags.ReadOnly);
                cynotor.ng.logtrace.Log("Found {0} certificate(s) in location localmachine", Store.Certificates.Count);

                // localmachine
                iter = Store.Certificates.GetEnumerator();
                // This loop has no private-key test, so every machine-store certificate goes
                // through the expiry check.
                while (iter.MoveNext())
                {
                    var curCert = iter.Current;
                    cynotor.ng.logtrace.Log("Found certificate with privatekey:{0}", curCert.IssuedTo());

                    curCert.GetExpirationDateString();
                    DateTime expirationDate;
                    string[] dateFormats = { "dd-M-yyyy H:mm:ss" };
                    if (DateTime.TryParseExact(curCert.GetExpirationDateString(), dateFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out expirationDate))
                    {
                        if (expirationDate > DateTime.UtcNow)
                        {
                            CertList.Add(curCert);
                        }
                        else
                        {
                            cynotor.ng.logtrace.Log("WARNING!!!! Certificate:{0} is expired!", curCert.FriendlyName);
                        }
                    }
                    else
                    {
                        CertList.Add(curCert);
                    }
                }
                Store.Close();

                if (CertList.Count == 0)
                    cynotor.ng.logtrace.Log("No valid certificates found!");

                return CertList;
            }
            catch (Exception e)
            {
                // The inner exception's message is logged when there is one, otherwise the outer
                // message.
                cynotor.ng.logtrace.Log ("FindSuitableCertificate error:{0}", e.InnerException != null ? e.InnerException.Message : e.Message);
                return CertList;
            }
        }

        /// <summary>
        /// Matches case-insensitively on FriendlyName first and, when that gives no single result,
        /// on IssuedTo(). Single throws InvalidOperationException both for zero matches and for
        /// more than one, so two certificates sharing a friendly name also fall through to the
        /// second test. If that test also finds zero or several, null is returned.
        /// </summary>
        internal static X509Certificate2 FindByName (string sName)
        {
            List<X509Certificate2> list = CertificateStore.Enumerate ();
            try
            {
                var found = list.Single<X509Certificate2> (x => String.Compare (x.FriendlyName, sName, true) == 0);
                return found;
            }
            catch ( InvalidOperationException )
            {
                try
                {   
                    var found = list.Single<X509Certificate2> (x => String.Compare (x.IssuedTo(), sName, true) == 0);
                    return found;
                }
                catch (InvalidOperationException)
                {
                }
            }
            return null;
        }

    }
}
