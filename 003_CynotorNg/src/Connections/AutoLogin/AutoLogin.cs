/*
 * Obtains an auto-login URL in two steps. Start posts the product number and user name to BaseUrl
 * through a WebClient. NonceRequestCompleted then looks in the reply for a result digit and a
 * 16-hex-digit nonce; when the digit is 1 it builds a URL from the nonce and the hashes made by
 * CalculateAutoLoginParams. Either way the outcome is delivered once through the
 * AutoLoginCompleted event, carrying the WebClient error and the URL, which stays empty unless the
 * reply was accepted.
 */
using System;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.AutoLogin
{
    public class AutoLogin
    {
        /// <summary>
        /// The host is formed from cynotor.ng.ApplicationName when the object is created, and the field is
        /// public so callers can override it before Start.
        /// </summary>
        public string BaseUrl = string.Format("https://www.{0}.example/mobile/autologin/", cynotor.ng.ApplicationName);
        private string _Username;
        private string _PasswordHash;
        private UInt32 _SelderoProductNr;

        public AutoLogin(string username, string passwordhash, UInt32 wxxproductnr)
        {
            _Username = username;
            _PasswordHash = passwordhash;
            _SelderoProductNr = wxxproductnr;
        }

        /// <summary>
        /// Both outputs are lowercase hex of the UHash1 value of an MD5 result. hash covers only
        /// the lower-cased user name. id covers the text nonce-userhash-passwordhash-nonce, so it
        /// changes with every nonce while hash stays the same for a user.
        /// </summary>
        private void CalculateAutoLoginParams(string nonce, out string id, out string hash)
        {
            string id_clear = string.Format("{0}-{1:x}-{2}-{3}", nonce, cynotor.ng.encryption.md5.Get(_Username.ToLower()).UHash1, _PasswordHash, nonce);
            id = string.Format("{0:x}", cynotor.ng.encryption.md5.Get(id_clear).UHash1);
            hash = string.Format("{0:x}", cynotor.ng.encryption.md5.Get(_Username.ToLower()).UHash1);
        }

        public void Start()
        {
            using (CLogTrace.FwFunctionEntry(Activity.General, null))
            {
                cynotor.ng.logtrace.FwTrace(Activity.General, "Using URL: {0}", BaseUrl);

                WebClient wc = new WebClient();
                wc.UploadStringCompleted += new UploadStringCompletedEventHandler(NonceRequestCompleted);
                wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                wc.Encoding = Encoding.UTF8;
                // The call returns at once; the reply arrives on NonceRequestCompleted, which was
                // subscribed before the upload began.
                wc.UploadStringAsync(new Uri(BaseUrl), "POST", string.Format("productnr={0}&user={1}", _SelderoProductNr, _Username));
            }
        }

        private void NonceRequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            string AutoLoginUrl = "";

            if (e.Error == null)
            {
                // The pattern is anchored at both ends, so the loop below runs at most once. A
                // body such as [1,"00112233AABBCCDD"] matches, while any other text leaves
                // AutoLoginUrl empty.
                Regex r = new Regex(@"^\[(\d{1}),""([A-Fa-f0-9]{16})""\]$");
                for (Match m = r.Match(e.Result.Trim()); m.Success; m = m.NextMatch())
                {
                    string result = m.Groups[1].Value;
                    string nonce = m.Groups[2].Value;
                    // Any other digit, for example [0,...], also leaves the URL empty.
                    if (result == "1")
                    {
                        string id, hash;
                        CalculateAutoLoginParams(nonce, out id, out hash);
                        AutoLoginUrl = string.Format("{0}?nonce={1}&id={2}&hash={3}&productnr={4}", BaseUrl, nonce, id, hash, _SelderoProductNr);
                    }
                }
            }

            // The WebClient completion runs outside the framework lock, so the subscribers are
            // called under cynotor.ng.synchronization.
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.General, null))
                {
                    if (AutoLoginCompleted != null) AutoLoginCompleted(this, new AutoLoginEventArgs(e.Error, AutoLoginUrl));
                }
            }
        }



        public class AutoLoginEventArgs : EventArgs
        {
            public string AutoLoginUrl;
            public Exception Exception;

            public AutoLoginEventArgs(Exception Exception, string AutoLoginUrl)
            {
                this.Exception = Exception;
                this.AutoLoginUrl = AutoLoginUrl;
            }
        }

        public event EventHandler<AutoLoginEventArgs> AutoLoginCompleted;
    }
}
