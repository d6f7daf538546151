using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using WsServer = global::WebService.Program;

namespace Bravodex.Tests.WebService
{
    /// <summary>The local web service on a free loopback port with a fresh data folder.</summary>
    public class WebServiceFixture : IDisposable
    {
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "bravodex-ws-" + Guid.NewGuid().ToString("N"));
        public WsServer.Running Server;

        public WebServiceFixture()
        {
            Server = WsServer.Start("http://127.0.0.1:0", DataDir);
        }

        /// <summary>The first commit's client, pointed at this server (it reads BRAVODEX_WS_URL when built).</summary>
        public PhoneAppWebService.PhoneAppWebService Client()
        {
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
            Directory.Delete(DataDir, true);
        }
    }

    public class WebServiceTests : IClassFixture<WebServiceFixture>
    {
        private readonly WebServiceFixture f;

        public WebServiceTests(WebServiceFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void RegisterUser_RefusesAnEmailTwice()
        {
            var ws = f.Client();
            JObject jo = ws.RegisterUser("anna@example.test", "Anna", "", "", "CH", "de-CH", "pass1", "Android");
            Assert.Equal(1, (int)jo["status"]);
            Assert.Equal("", (string)jo["warning"]);

            jo = ws.RegisterUser("Anna@example.test", "Anna 2", "", "", "CH", "de-CH", "pass2", "Android");
            Assert.Equal(0, (int)jo["status"]);
            Assert.Equal("E-mail already registered", (string)jo["warning"]);
        }

        [Fact]
        public void Login_NeedsTheVerifyLinkAndTheRightPassword()
        {
            var ws = f.Client();
            ws.RegisterUser("ben@example.test", "Ben", "", "", "US", "en-US", "pass1", "Android");
            JObject jo = ws.LoginUser("ben@example.test", "pass1");
            Assert.Equal(1, (int)jo["status"]);
            Assert.False((bool)jo["result"]["user"]["is_verified"]);

            // Resending mails a new link; the first one is void.
            string first = f.Link("ben@example.test", "verify_email");
            Assert.Equal(1, (int)ws.ResendVerification("ben@example.test")["status"]);
            Assert.Equal(0, (int)f.Follow(first)["status"]);
            Assert.Equal(1, (int)f.Follow(f.Link("ben@example.test", "verify_email"))["status"]);

            jo = ws.LoginUser("ben@example.test", "pass1");
            Assert.True((bool)jo["result"]["user"]["is_verified"]);
            Assert.True(jo["result"]["user"]["id"].ToObject<long>() > 0);
            Assert.Equal("Ben", (string)jo["result"]["user"]["name"]);
            Assert.False(jo["result"]["modules"].HasValues);
            Assert.Equal(0, (int)ws.LoginUser("ben@example.test", "wrong")["status"]);
            Assert.Equal(0, (int)ws.LoginUser("nobody@example.test", "pass1")["status"]);
        }

        [Fact]
        public void ResetPassword_LinkSetsANewPasswordOnce()
        {
            f.NewUser("cleo@example.test", "old-pass");
            var ws = f.Client();
            Assert.Equal(1, (int)ws.ResetPassword("cleo@example.test")["status"]);
            string link = f.Link("cleo@example.test", "reset_password");

            JObject page = f.Follow(link + "&password=new-pass");
            Assert.Equal(1, (int)page["status"]);
            Assert.Equal(0, (int)ws.LoginUser("cleo@example.test", "old-pass")["status"]);
            Assert.Equal(1, (int)ws.LoginUser("cleo@example.test", "new-pass")["status"]);
            Assert.Equal(0, (int)f.Follow(link)["status"]);

            // Without a chosen password the page gives one.
            ws.ResetPassword("cleo@example.test");
            string given = (string)f.Follow(f.Link("cleo@example.test", "reset_password"))["result"]["password"];
            Assert.Equal(1, (int)ws.LoginUser("cleo@example.test", given)["status"]);
        }

        [Fact]
        public void UpdateUserDetail_EditsTheAccount()
        {
            int id = f.NewUser("dora@example.test", "pass1");
            f.NewUser("taken@example.test");
            var ws = f.Client();
            Assert.Equal(0, (int)ws.UpdateUserDetail(id, "dora@example.test", "wrong", "FR", "fr-FR", "Dora")["status"]);
            Assert.Equal("E-mail already registered", (string)ws.UpdateUserDetail(id, "taken@example.test", "pass1", "FR", "fr-FR", "Dora")["warning"]);

            Assert.Equal(1, (int)ws.UpdateUserDetail(id, "dora@example.test", "pass1", "FR", "fr-FR", "Dora B")["status"]);
            Assert.Equal("Dora B", (string)ws.LoginUser("dora@example.test", "pass1")["result"]["user"]["name"]);

            // A new e-mail must be verified again.
            Assert.Equal(1, (int)ws.UpdateUserDetail(id, "dora2@example.test", "pass1", "FR", "fr-FR", "Dora B")["status"]);
            Assert.Equal(0, (int)ws.LoginUser("dora@example.test", "pass1")["status"]);
            Assert.False((bool)ws.LoginUser("dora2@example.test", "pass1")["result"]["user"]["is_verified"]);
            f.Follow(f.Link("dora2@example.test", "verify_email"));
            Assert.True((bool)ws.LoginUser("dora2@example.test", "pass1")["result"]["user"]["is_verified"]);
        }

        [Fact]
        public void Module_RegisterCheckBorrowChangePinDeRegister()
        {
            int owner = f.NewUser("owner@example.test");
            int other = f.NewUser("other@example.test");
            var ws = f.Client();

            JObject jo = ws.RegisterModuleForUser(owner, "BX-0001", "123456", "Bravodex A");
            Assert.Equal(1, (int)jo["status"]);
            int moduleId = (int)jo["result"]["id"];
            Assert.True(moduleId >= 22);
            JToken listed = ws.LoginUser("owner@example.test", "secret1")["result"]["modules"].Single();
            Assert.Equal("BX-0001", (string)listed["serial_no"]);
            Assert.Equal("Bravodex A", (string)listed["module_name"]);
            Assert.Equal(moduleId, (int)listed["module_id"]);

            // check_module: the owner sees no warning; another user is told it is taken and can't register it.
            jo = ws.CheckModule("BX-0001", owner);
            Assert.Equal("", (string)jo["warning"]);
            Assert.Equal(moduleId, (int)jo["result"]["id"]);
            Assert.False((bool)jo["result"]["is_blocked"]);
            Assert.Equal("Module connected to a User", (string)ws.CheckModule("BX-0001", other)["warning"]);
            Assert.Equal(0, (int)ws.RegisterModuleForUser(other, "BX-0001", "654321", "Mine")["status"]);

            // use_module: borrowing takes the PIN.
            jo = ws.AuthenticateModule("BX-0001", "123456", other);
            Assert.Equal(1, (int)jo["status"]);
            Assert.Equal(moduleId, (int)jo["result"]["id"]);
            Assert.Equal(0, (int)ws.AuthenticateModule("BX-0001", "000000", other)["status"]);

            // change_module_password: owner only; the old PIN stops working.
            Assert.Equal(0, (int)ws.ResetModulePassword(other, "BX-0001", "111111")["status"]);
            Assert.Equal(1, (int)ws.ResetModulePassword(owner, "BX-0001", "222222")["status"]);
            Assert.Equal(0, (int)ws.AuthenticateModule("BX-0001", "123456", other)["status"]);
            Assert.Equal(1, (int)ws.AuthenticateModule("BX-0001", "222222", other)["status"]);

            // de_register: owner only; then the module is free for the other user.
            Assert.Equal(0, (int)ws.DeRegisterModuleForUser(other, "BX-0001")["status"]);
            Assert.Equal(1, (int)ws.DeRegisterModuleForUser(owner, "BX-0001")["status"]);
            Assert.Equal(0, (int)ws.AuthenticateModule("BX-0001", "222222", other)["status"]);
            Assert.Equal("", (string)ws.CheckModule("BX-0001", other)["warning"]);
            Assert.Equal(moduleId, (int)ws.RegisterModuleForUser(other, "BX-0001", "333333", "Mine")["result"]["id"]);
        }

        [Fact]
        public void Features_AreNeverGranted()
        {
            int user = f.NewUser("fay@example.test");
            var ws = f.Client();
            int moduleId = (int)ws.RegisterModuleForUser(user, "BX-0002", "123456", "Bravodex F")["result"]["id"];

            Assert.Empty(ws.GetUserFeatures(user)["result"]);
            Assert.Empty(ws.GetModuleFeatures(moduleId)["result"]);
            Assert.Equal(0, (int)ws.RequestFreeTrial(user, "3d_points", moduleId)["result"]);
            Assert.Empty(ws.GetUserFeatures(user)["result"]);

            // subscription_email answers and mails the links (base64 '+' kept), but grants nothing.
            JObject jo = ws.SendSubscriptionEmail("Bravodex 3D ~~~", "https://www.vendor.example/terms", "https://payments.vendor.example/pay?user_id=" + user, user);
            Assert.Equal(1, (int)jo["status"]);
            Assert.False((bool)jo["result"]["paid"]);
            string outbox = File.ReadAllText(Path.Combine(f.DataDir, "outbox.txt"));
            Assert.Contains("Subject: Subscription: Bravodex 3D ~~~", outbox);
            Assert.Contains("https://payments.vendor.example/pay?user_id=" + user, outbox);
            Assert.Empty(ws.GetUserFeatures(user)["result"]);
        }

        [Fact]
        public void GetCalibrationForModule_NoneStored_TheMacIsKept()
        {
            int user = f.NewUser("hal@example.test");
            var ws = f.Client();
            ws.RegisterModuleForUser(user, "BX-0004", "123456", "Bravodex H");
            JObject jo = ws.GetCalibrationForModule("BX-0004", "C0:B5:D1:00:00:04", user);
            Assert.Equal((0, "No calibration stored for this module"), ((int)jo["status"], (string)jo["warning"]));
            Assert.Equal("C0:B5:D1:00:00:04", (string)ws.LoginUser("hal@example.test", "secret1")["result"]["modules"][0]["mac_address"]);
            Assert.Equal("Module not found", (string)ws.GetCalibrationForModule("BX-9999", "", user)["warning"]);
        }

        [Fact]
        public void UnescapedJson_IsAnsweredNotDropped()
        {
            JObject jo = f.Client().RegisterUser("quote@example.test", "Ann \"Q\"", "", "", "CH", "de-CH", "pass1", "Android");
            Assert.Equal(0, (int)jo["status"]);
            Assert.Equal("bad json", (string)jo["warning"]);
        }

        [Fact]
        public void State_SurvivesARestart_AndABlockedModuleIsRefused()
        {
            string dir = Path.Combine(Path.GetTempPath(), "bravodex-ws-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (WsServer.Running first = WsServer.Start("http://127.0.0.1:0", dir))
                {
                    Environment.SetEnvironmentVariable("BRAVODEX_WS_URL", first.Url);
                    var ws = new PhoneAppWebService.PhoneAppWebService();
                    ws.RegisterUser("gus@example.test", "Gus", "", "", "CH", "de-CH", "pass1", "Android");
                    ws.RegisterModuleForUser(1, "BX-0003", "123456", "Bravodex G");
                }
                // The maker blocks a module in its table.
                string state = Path.Combine(dir, "state.json");
                JObject st = JObject.Parse(File.ReadAllText(state));
                st["Modules"][0]["IsBlocked"] = true;
                st["Modules"][0]["BlockedMessage"] = "Module reported stolen";
                File.WriteAllText(state, st.ToString());

                using (WsServer.Running second = WsServer.Start("http://127.0.0.1:0", dir))
                {
                    Environment.SetEnvironmentVariable("BRAVODEX_WS_URL", second.Url);
                    var ws = new PhoneAppWebService.PhoneAppWebService();
                    Assert.Equal("E-mail already registered", (string)ws.RegisterUser("gus@example.test", "Gus", "", "", "CH", "de-CH", "pass1", "Android")["warning"]);
                    Assert.Equal("BX-0003", (string)ws.LoginUser("gus@example.test", "pass1")["result"]["modules"][0]["serial_no"]);
                    JObject jo = ws.CheckModule("BX-0003", 1);
                    Assert.True((bool)jo["result"]["is_blocked"]);
                    Assert.Equal("Module reported stolen", (string)jo["result"]["blocked_message"]);
                    Assert.Equal(0, (int)ws.AuthenticateModule("BX-0003", "123456", 1)["status"]);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
