using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using WsServer = global::WebService.Program;

namespace Bravodex.Tests.Accounts
{
    /// <summary>The local web service on a free loopback port with a fresh data folder.</summary>
    public class WebServiceFixture : IDisposable
    {
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "bravodex-ws-" + Guid.NewGuid().ToString("N"));
        public WsServer.Running Server;

        public WebServiceFixture()
        {
            // Port 0 leaves the choice of port to the system, so this fixture never clashes with a
            // fixed port; Client reads the address back from Server.Url.
            Server = WsServer.Start("http://127.0.0.1:0", DataDir);
        }

        /// <summary>The first commit's client, pointed at this server (it reads BRAVODEX_WS_URL when built).</summary>
        public PhoneAppWebService.PhoneAppWebService Client()
        {
            // Set before the client is built, because it reads the variable then. The variable is
            // process-wide, so the last fixture to call this wins.
            Environment.SetEnvironmentVariable("BRAVODEX_WS_URL", Server.Url);
            return new PhoneAppWebService.PhoneAppWebService();
        }

        /// <summary>The last link mailed to email whose path contains what.</summary>
        public string Link(string email, string what)
        {
            string outbox = File.ReadAllText(Path.Combine(DataDir, "outbox.txt"));
            return outbox.Split("--- ").Where(m => m.Contains("To: " + email + "\n"))
                .Select(m => Regex.Match(m, @"http\S+" + what + @"\S*").Value).Last(l => l.Length > 0);
        }

        public JObject Follow(string link)
        {
            using (var http = new HttpClient())
            {
                return JObject.Parse(http.GetStringAsync(link).Result);
            }
        }

        /// <summary>Registers and verifies a user; returns its id.</summary>
        public int NewUser(string email, string password = "secret1")
        {
            var ws = Client();
            Assert.Equal(1, (int)ws.RegisterUser(email, "Tester", "", "", "CH", "de-CH", password, "Android")["status"]);
            Assert.Equal(1, (int)Follow(Link(email, "verify_email"))["status"]);
            return (int)ws.LoginUser(email, password)["result"]["user"]["id"];
        }

        public void Dispose()
        {
            Server.Dispose();
            // The server is disposed first, so the folder is not deleted under a running server.
            Directory.Delete(DataDir, true);
        }
    }
}
