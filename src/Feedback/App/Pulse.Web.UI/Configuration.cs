using System;
using System.Net;
using System.Xml;
using System.Net.Security;
using System.IO;
using System.Web;

namespace TorbeTra.Pulse.Mvc
{
    /// <summary>
    /// Reads licence settings from the attributes of an XML document that is fetched over HTTP and
    /// cached for five minutes. When it cannot be fetched, every value falls back to its default.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// appPath is a lowercase suffix to strip from this application's URL so the service is
        /// addressed at the site root. Null strips nothing.
        /// </summary>
        public Configuration(string appPath = null)
        {
            _appPath = appPath;
        }

        XmlDocument _doc;
        string _appPath;
        DateTime _configLoadTime = DateTime.MinValue;
        TimeSpan _updateConfigInterval = TimeSpan.FromMinutes(5);

        public int AllowedExternalUsers
        {
            get { return this.GetInt("AllowedExternalUsers", 0); }
        }
        public int AllowedInternalUsers
        {
            get { return this.GetInt("AllowedInternalUsers", 0); }
        }

        public bool InTrial
        {
            get { return GetBool("InTrial"); }
        }
        public bool TrialStatus
        {
            get { return GetBool("TrialStatus"); }
        }

        public bool IsSubscription
        {
            get { return GetBool("IsSubscriptionType"); }
        }

        public bool SubscriptionKeyStatus
        {
            get { return GetBool("SubscriptionKeyStatus"); }
        }

        public bool IsEnterprise
        {
            get { return this.GetBool("IsEnterprise"); }
        }


        /// <summary>
        /// A missing attribute reads as false, so the absence of configuration never reports
        /// expiry. With TrialStatus set, true means the trial has ended.
        /// </summary>
        public bool IsTrialExpired
        {
            get { return InTrial && TrialStatus; }
        }
        public bool IsSubscriptionExpired
        {
            get { return IsSubscription && SubscriptionKeyStatus; }
        }

        public bool IsExpired
        {
            get { return IsTrialExpired || IsSubscriptionExpired; }
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "true" or "false", ignoring case. Any other text throws
        /// FormatException.
        /// </summary>
        public bool GetBool(string attr, bool defaultVal = false)
        {

            var doc = RequestServerConfiguration();
            if (doc == null)
            {
                return defaultVal;
            }
            var node = doc.SelectSingleNode("*//@" + attr);
            if (node == null)
            {
                return defaultVal;
            }

            return Convert.ToBoolean(node.Value);

        }

        public int GetInt(string attr, int defaultVal = 0)
        {

            var doc = RequestServerConfiguration();
            if (doc == null)
            {
                return defaultVal;
            }
            var node = doc.SelectSingleNode("*//@" + attr);
            if (node == null)
            {
                return defaultVal;
            }

            // Non-numeric text throws FormatException. Missing limits read as 0, which allows no
            // users.
            return Convert.ToInt32(node.Value);
        }

        private XmlDocument RequestServerConfiguration(bool refresh = false)
        {

            // A failed fetch leaves _configLoadTime unchanged, so every later call retries until
            // one succeeds.
            if (refresh || _doc == null || DateTime.Now > _configLoadTime.Add(_updateConfigInterval))
            {
                try
                {
                    string postData = @"<?xml version=""1.0"" encoding=""utf-8""?>
<soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
  <soap:Body>
    <IsKeyExpired xmlns=""http://madcapsoftware.org/"" />
  </soap:Body>
</soap:Envelope>";

                    var appPath = this.FullyQualifiedApplicationPath;


                    if (_appPath != null && appPath.ToLower().EndsWith(_appPath))
                    {
                        appPath = appPath.Substring(0, appPath.Length - _appPath.Length);
                    }

                    var requestUrl = String.Format(
                        @"{0}{1}Feedback/Service.FeedbackExplorer/Service.asmx/GetPulseConfiguration",
                        appPath,
                        appPath.EndsWith("/") ? String.Empty : "/");

                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(requestUrl);
                    req.Headers.Add("SOAPAction", "http://tempuri.org/Register");
                    req.ContentType = "text/xml;charset=utf-8";
                    req.Accept = "text/xml";
                    req.Method = "POST";
                    using (Stream stm = req.GetRequestStream())
                    {
                        using (StreamWriter stmw = new StreamWriter(stm))
                        {
                            stmw.Write(postData);
                        }
                    }

                    using (WebResponse response = req.GetResponse())
                    {
                        using (var stream = response.GetResponseStream())
                        {
                            if (stream != null)
                            {
                                using (var reader = new StreamReader(stream))
                                {
                                    var result = reader.ReadToEnd();
                                    XmlDocument d = new XmlDocument();
                                    d.XmlResolver = null;
                                    d.LoadXml(result);
                                    _configLoadTime = DateTime.Now;
                                    _doc = d;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

            }

            return _doc;
        }

        private string FullyQualifiedApplicationPath
        {
            get
            {
                var applicationPath = string.Empty;
                var context = HttpContext.Current;
                if (context != null)
                {
                    applicationPath = string.Format("{0}://{1}{2}{3}",
                        context.Request.Url.Scheme,
                        context.Request.Url.Host,
                        context.Request.Url.Port == 80 ? string.Empty : ":" + context.Request.Url.Port,
                        context.Request.ApplicationPath);

                }

                if (!applicationPath.EndsWith("/"))
                {
                    applicationPath += "/";
                }

                return applicationPath;
            }
        }
    }
}
