// The Bravodex ONE jobs' ground: the local web service with verified users, two stand-in modules in range, and a new
// user who reaches the module screens from the app's start.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.Views;
using AndroidHost;
using Bravodex.Classes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Bravodex.Tests.Host.TestPhone;
using WsServer = global::WebService.Program;

namespace Bravodex.Tests.Module
{
    public class ModulePhone : IDisposable
    {
        /// <summary>
        /// One folder per instance for the service's state.json and outbox.txt.
        /// </summary>
        public readonly string WsDir = NewData();
        public WsServer.Running Server;
        const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Static;

        public ModulePhone()
        {
            Start();
            // A DNS address set from outside is kept; otherwise this local one is used.
            Environment.SetEnvironmentVariable("BRAVODEX_DNS", Environment.GetEnvironmentVariable("BRAVODEX_DNS") ?? "127.0.0.1:5353");
            Environment.SetEnvironmentVariable("BRAVODEX_LOCATION", "47.37,8.54");
            // Two names, ';'-separated: the pair tests wait for exactly two rows.
            Environment.SetEnvironmentVariable("BRAVODEX_MODULE_NAME", "Bravodex-0001;Bravodex-0002");
        }

        public void Dispose()
        {
            Server.Dispose();
            foreach (string s in new[] { "LOCATION", "MODULE_NAME", "MODULE_FW", "MODULE_DATA" }) Environment.SetEnvironmentVariable("BRAVODEX_" + s, null);
            Environment.SetEnvironmentVariable("BRAVODEX_WS_URL", NoWebService);
        }

        void Start()
        {
            // Port 0 lets the system pick a free port; the variable takes the URL actually bound,
            // which can change on each restart.
            Server = WsServer.Start("http://127.0.0.1:0", WsDir);
            Environment.SetEnvironmentVariable("BRAVODEX_WS_URL", Server.Url);
        }

        /// <summary>The operator's way to change what the service holds: stop it, edit state.json, start it again.</summary>
        public void EditState(Action<JObject> edit)
        {
            // Stopped before the file is read and started only after it is written, so the service
            // starts on the edited state.
            Server.Dispose();
            string file = Path.Combine(WsDir, "state.json");
            JObject state = JObject.Parse(File.ReadAllText(file));
            edit(state);
            File.WriteAllText(file, state.ToString());
            Start();
        }

        public JObject Post(string action, object body)
        {
            using (var http = new HttpClient())
                return JObject.Parse(http.PostAsync(Server.Url + "app/" + action, new StringContent(JsonConvert.SerializeObject(body))).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>A user who registered and followed the mailed link (password "secret1"); the id.</summary>
        public int User(string email)
        {
            // The name is the part before '@'.
            int id = (int)Post("register_user", new { email, password = "secret1", name = email.Split('@')[0] })["result"]["id"];
            // The last verify link in the outbox. Earlier users' mails can be in the file too.
            string link = Regex.Matches(File.ReadAllText(Path.Combine(WsDir, "outbox.txt")), @"http\S+verify_email\S+").Last().Value;
            using (var http = new HttpClient())
                Assert.Contains("\"status\":1", http.GetStringAsync(link).Result);
            return id;
        }

        /// <summary>Module BDX000n registered to the user with that PIN, as the user's earlier phone did.</summary>
        public void Own(int user, int n, string pin) => Post("register_module_for_user", new { user_id = user, serial_no = "BDX000" + n, password = pin, module_name = "Bravodex-000" + n });

        /// <summary>
        /// Status 1 means the service accepted this PIN for the module.
        /// </summary>
        public bool PinWorks(string serial, string pin) => (int)Post("use_module", new { serial_no = serial, password = pin })["status"] == 1;

        /// <summary>
        /// Read from the file the service writes, not asked of it. First throws if the serial is
        /// absent.
        /// </summary>
        public JObject ModuleOnServer(string serial) => (JObject)JObject.Parse(File.ReadAllText(Path.Combine(WsDir, "state.json")))["Modules"].First(m => (string)m["SerialNo"] == serial);

        // What the app holds (internal to it): GlobalItems' modules, selected module, mode.
        public static object Global(string name) => typeof(GlobalItems).GetField(name, Internal)?.GetValue(null) ?? typeof(GlobalItems).GetProperty(name, Internal)?.GetValue(null);

        public static object[] Modules => ((IList)Global("Bravodexs")).Cast<object>().ToArray();

        /// <summary>
        /// Single throws on no match or on a duplicate serial.
        /// </summary>
        public static object Mod(string serial) => Modules.Single(m => Get(m, "SerialNumber") as string == serial);

        public static object Get(object o, string member) => o.GetType().GetProperty(member).GetValue(o);

        /// <summary>The app's process ends: what it saved stays, its memory and Bluetooth link go (ColdStart clears S).</summary>
        public static void EndProcess()
        {
            // Exported while the modules are still in memory, so changes made to them, such as
            // LastValidation, are saved.
            typeof(GlobalItems).Assembly.GetType("Bravodex.Model.BravodexModuleExtensions").GetMethod("Export").Invoke(null, new[] { Global("Bravodexs") });
            object ble = Global("mBLE");
            // The link is stopped before its field is cleared, and a null link is skipped.
            ble?.GetType().GetMethod("Stop").Invoke(ble, null);
            typeof(GlobalItems).GetField("mBLE", Internal).SetValue(null, null);
            typeof(GlobalItems).GetProperty("SelectedModule", Internal).SetValue(null, null);
        }

        /// <summary>A new user on a new phone: onboarding, Bravodex ONE, (no Pro) and log in.</summary>
        public static Phone LogIn(string email, string data = null)
        {
            Phone phone = ColdStart(data ?? NewData());
            // The onboarding in order; imBravodexONE is tapped again after the Pro offer is
            // closed.
            Run(phone, "tap butNext", "tap butNext", "tap But_Next", "tap rbMetric", "tap butNext", "tap imBravodexONE", "tap CloseGetMProButton",
                "tap imBravodexONE", "tap buttonLogin1", "type editTextLoginEmail " + email, "type editTextLoginPassword secret1", "tap buttonLoginRight");
            // The login is done once the login screen is left, whatever screen follows.
            Until(phone, () => !(phone.Current is Bravodex.Activities.ActivityLoginRegister));
            return phone;
        }

        public static string[] Rows(Phone phone, string list, string text)
        {
            var g = (ViewGroup)phone.Find(list);
            // Reads only the rows present as children of the list.
            return Enumerable.Range(0, g.ChildCount).Select(i => ((Android.Widget.TextView)g.GetChildAt(i).FindViewById(phone.Id(text))).Text).ToArray();
        }

        /// <summary>On the pair screen: taps the module named once both are listed; the verdict.</summary>
        public static string Pair(Phone phone, string name)
        {
            Until(phone, () => phone.Current is Bravodex.Activities.ActivityPairBravodex && Rows(phone, "recyclerView", "TV_DeviceListName").Length == 2);
            Do(phone, "item recyclerView " + Array.IndexOf(Rows(phone, "recyclerView", "TV_DeviceListName"), name));
            // The verdict is ready once the next button shows.
            Until(phone, () => phone.Find("bVerifyMeasureNext").Visibility == ViewStates.Visible);
            return Text(phone, "tVVerifyResult");
        }

        /// <summary>An own module verified; the first run goes on through the device intro to measuring.</summary>
        public static Phone PairedOwn(string email, string data = null)
        {
            Phone phone = LogIn(email, data);
            Assert.Equal(phone.Current.GetString(Resource.String.sphrase_504), Pair(phone, "Bravodex-0001"));
            Run(phone, "tap bVerifyMeasureNext", "tap buttonNext");
            Assert.IsType<Bravodex.Activities.UniversalBravodexActivity>(phone.Current);
            return phone;
        }
    }
}
