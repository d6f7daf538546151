/*
 * Wraps a JSON web service: each public method packs its arguments into a request, sends it to the
 * base URL plus an action path, and returns the reply as a JObject, or null when the call fails.
 * Most methods build a JSON body by string formatting, escape their text through Esc, and send it
 * with Post. SendSubscriptionEmail and CheckModule instead put their values in a query string and
 * send a GET through CallProduction. Only CallProduction raises the RequestSent and
 * RequestReceived events, on background tasks. The base URL field is the only instance state the
 * methods share.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Security.Principal;
using System.Security;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;

namespace PhoneAppWebService
{
    public class PhoneAppWebService
    {
        public event EventHandler<string> RequestSent;
        public event EventHandler<string> RequestReceived;
        public event EventHandler<string> NoInternet;

        /// <summary>
        /// Read once per instance, with a built-in default. Action paths are appended directly, so
        /// the value must end with a slash: the default plus "app/login_user" forms the full
        /// address.
        /// </summary>
        private string PRODUCTIONWEBSERVICEURL = Environment.GetEnvironmentVariable("BRAVODEX_WS_URL") ?? "https://app2.bravodex.net/";

        #region private

        /// <summary>
        /// JsonConvert.ToString returns a quoted JSON string literal, and removing its first and
        /// last character leaves the escaped contents, ready to go between the quotes of the
        /// formatted JSON. For example, a"b becomes "a\"b" and then a\"b. Null yields an empty
        /// string, so the field is sent as "".
        /// </summary>
        private static string Esc(string value)
        {
            if (value == null) { return string.Empty; }
            string quoted = JsonConvert.ToString(value);
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// Any exception while sending or reading, including the WebException that GetResponse
        /// throws for an error status, is written to the console and gives null. Parsing happens
        /// after the try, so a reply that is not a JSON object makes JObject.Parse throw to the
        /// caller.
        /// </summary>
        private JObject Post(string action, string jsonObject)
        {
            var hasrawdata = false;

            HttpWebRequest postrequest = (HttpWebRequest)WebRequest.Create(PRODUCTIONWEBSERVICEURL + action);

            string rawdata = string.Empty;

            try
            {
                postrequest.ContentType = "application/json";
                postrequest.Method = "POST";

                // This is a process-wide static setting, so it affects every later connection in
                // the process, not just this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                postrequest.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
                {
                    if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None) { return true; }
                    else
                    {
                        if (cert.Subject.Contains("*.bravodex.net"))
                        {
                            bool chainisonlytimevalidissue = true;
                            foreach (X509ChainStatus item in chain.ChainStatus)
                            {
                                if (item.Status != X509ChainStatusFlags.NotTimeValid) { chainisonlytimevalidissue = false; }
                            }
                            return (chainisonlytimevalidissue);
                        }
                        else { return false; }
                    }
                };


                // The body must be fully written and the request stream closed before GetResponse
                // is called. Disposing the writer completes the body, which is sent as UTF-8, the
                // StreamWriter default.
                using (var streamWriter = new StreamWriter(postrequest.GetRequestStream()))
                {
                    string json = jsonObject;

                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var httpResponse = (HttpWebResponse)postrequest.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    rawdata = streamReader.ReadToEnd();
                }

                // Only reached after the whole reply has been read, so any earlier exception
                // leaves the flag false and Post returns null.
                hasrawdata = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            if (!hasrawdata)
            {
                return null;
            }

            JObject result = JObject.Parse(rawdata);

            return result;
        }

        /// <summary>
        /// Sends a GET to the base URL plus the action, with any query string already inside the
        /// action. RequestSent is raised on a separately started task, so handlers may run before,
        /// during or after the request. Exceptions are swallowed without logging and produce null.
        /// </summary>
        private JObject CallProduction(string action)
        {
            var receivedData = false;
            var requestSentTask = new Task(() => {
                RequestSent?.Invoke(this, action);
            });
            requestSentTask.Start();


            HttpWebRequest postrequest = (HttpWebRequest)WebRequest.Create(PRODUCTIONWEBSERVICEURL + action);
            string rawData = string.Empty;
            try
            {
                postrequest.Method = "GET";
                // Lets the server send gzip or deflate replies, which are decompressed before the
                // reader sees them.
                postrequest.AutomaticDecompression=   System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;

                using (HttpWebResponse resp = (HttpWebResponse)postrequest.GetResponse())
                {
                    using (Stream respStream = resp.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(respStream))
                        {
                            rawData = reader.ReadToEnd();
                        }
                    }
                }

                receivedData = true;

            }
            catch (Exception)
            {
            }

            // The task is started in every case, but it raises the event only after a successful
            // read. By the time the task is created, receivedData already holds its final value.
            var requestReceivedTask = new Task(() => {
                if (receivedData) { RequestReceived?.Invoke(this, action); }
            });


            requestReceivedTask.Start();

            if (!receivedData)
            {
                return null;
            }
            JObject result = null;
            // Only the exact body "true", with no whitespace, matches here. It is wrapped as
            // {"Result": true} because JObject.Parse rejects a bare boolean. Any other body that
            // is not a JSON object leaves result null through the empty catch.
            if (rawData == "true")
            {
                result = new JObject();
                result.Add("Result", true);
                return result;
            }
            else
            {
                try
                {
                    result = JObject.Parse(rawData);
                }
                catch (Exception) { }
                return result;
            }
        }

        #endregion

        #region public

        public JObject RegisterUser(string email, string name, string address, string mobile, string country, string language, string password, string platform)
        {
            // Every string is escaped so that quotes or backslashes in user input cannot end a
            // JSON string early.
            string myJson = string.Format("{{\"email\":\"{0}\",\"name\":\"{1}\",\"address\":\"{2}\",\"mobile\":\"{3}\",\"country\":\"{4}\",\"language\":\"{5}\",\"password\":\"{6}\",\"platform\":\"{7}\"}}", Esc(email), Esc(name), Esc(address), Esc(mobile), Esc(country), Esc(language), Esc(password), Esc(platform));
            JObject result = Post("app/register_user", myJson);
            return result;
        }
        public JObject ResetPassword(string email)
        {
            string myJson = string.Format("{{\"email\":\"{0}\"}}", Esc(email));
            return Post("app/reset_user_password", myJson);
        }
        public JObject LoginUser(string email, string password)
        {
            string myJson = string.Format("{{\"email\":\"{0}\",\"password\":\"{1}\"}}", Esc(email), Esc(password));
            JObject result = Post("app/login_user", myJson);



            return result;
        }
        public JObject SendSubscriptionEmail(string subscriptionName, string tcURL, string payURL, int userId)
        {
            // Each text value is encoded as UTF-8 and then base64 before being placed in the query
            // string; for example, "Gold" becomes "R29sZA==". A null argument makes GetBytes throw
            // before any request is sent.
            byte[] spbytes = System.Text.Encoding.UTF8.GetBytes(subscriptionName);
            var spb64 = System.Convert.ToBase64String(spbytes);
            byte[] tabytes = System.Text.Encoding.UTF8.GetBytes(tcURL);
            var tab64 = System.Convert.ToBase64String(tabytes);
            byte[] paybytes = System.Text.Encoding.UTF8.GetBytes(payURL);
            var payb64 = System.Convert.ToBase64String(paybytes);

            return CallProduction(string.Format("app/subscription_email?user_id={0}&subscription_name={1}&toc_link={2}&pay_link={3}", userId, spb64, tab64, payb64));
        }
        public JObject CheckModule(string serialNo, int userId)
        {
            // Unlike the POST methods, the serial number is inserted as given, with no escaping.
            var action = string.Format("app/check_module?serial_no={0}&user_id={1}", serialNo, userId);
            return CallProduction(action);
        }
        public JObject RegisterModuleForUser(int userId, string serialNo, string password, string moduleName)
        {
            // userId is written as a bare JSON number, and the three strings are escaped and
            // quoted.
            string myJson = string.Format("{{\"user_id\":{0},\"serial_no\":\"{1}\",\"password\":\"{2}\",\"module_name\":\"{3}\"}}", userId, Esc(serialNo), Esc(password), Esc(moduleName));
            var res = Post("app/register_module_for_user", myJson);
            return res;
        }
        public JObject ResendVerification(string email)
        {
            string myJson = string.Format("{{\"email\":\"{0}\"}}", Esc(email));
            return Post("app/resend_verification", myJson);
        }
        public JObject DeRegisterModuleForUser(int userId, string serialNo)
        {
            string myJson = string.Format("{{\"user_id\":{0},\"serial_no\":\"{1}\"}}", userId, Esc(serialNo));
            return Post("app/de_register_module_for_user", myJson);
        }

        public JObject AuthenticateModule(string serialNo, string password, int userId)
        {
            string myJson = string.Format("{{\"password\":\"{0}\",\"serial_no\":\"{1}\",\"user_id\":{2}}}", Esc(password), Esc(serialNo), userId);
            return Post("app/use_module", myJson);
        }
        public JObject ResetModulePassword(int userId, string serialNo, string password)
        {
            string myJson = string.Format("{{\"password\":\"{0}\",\"user_id\":{1},\"serial_no\":\"{2}\"}}", Esc(password), userId, Esc(serialNo));
            return Post("app/change_module_password", myJson);
        }

        public JObject UpdateUserDetail(int userId, string email, string password, string country, string language, string name)
        {
            string myJson = string.Format("{{\"password\":\"{0}\",\"user_id\":{1},\"email\":\"{2}\",\"country\":\"{3}\",\"language\":\"{4}\",\"name\":\"{5}\"}}", Esc(password), userId, Esc(email), Esc(country), Esc(language), Esc(name));
            return Post("app/update_user_detail", myJson);
        }

        public JObject GetCalibrationForModule(string serialNo, string macAddress, int userId)
        {
            string myJson = string.Format("{{\"serial_no\":\"{0}\",\"mac_address\":\"{1}\",\"user_id\":{2}}}", Esc(serialNo), Esc(macAddress), userId);
            return Post("app/return_the_calibration", myJson);
        }

        /// <summary>
        /// The id is the whole body; for example, 42 gives {"user_id":42}.
        /// </summary>
        public JObject GetUserFeatures(int userId)
        {
            string myJson = string.Format("{{\"user_id\":{0}}}", userId);
            return Post("app/get_features_for_user", myJson);
        }
        public JObject GetModuleFeatures(int moduleId)
        {
            string myJson = string.Format("{{\"module_id\":{0}}}", moduleId);
            return Post("app/get_features_for_module", myJson);
        }

        /// <summary>
        /// When moduleId is omitted it is sent as 0; both ids are unquoted numbers.
        /// </summary>
        public JObject RequestFreeTrial(int userId, string feature, int moduleId = 0)
        {
            string myJson = string.Format("{{\"user_id\":{0},\"module_id\":{1},\"feature_name\":\"{2}\"}}", userId, moduleId, feature);
            return Post("app/user_had_free_subscription", myJson);
        }

        #endregion
    }
}
