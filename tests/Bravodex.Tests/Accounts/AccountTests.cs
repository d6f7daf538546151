// Job tests of the account and the subscription: the app from its start on the phone stand-in host (stubs/AndroidHost)
// against the web service stand-in (stubs/WebService) started here; e-mail domains are checked against the local
// dnsmasq (BRAVODEX_DNS, stubs/WebService/dnsmasq.conf: MX for example.test, none for other .test names).
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using AndroidHost;
using Bravodex.Activities;
using Bravodex.Classes;
using Bravodex.Views;
using Xunit;
using static Bravodex.Tests.Host.TestPhone;

namespace Bravodex.Tests.Accounts
{
    [Collection("GlobalItems")]
    public class AccountTests : IClassFixture<WebServiceFixture>
    {
        private readonly WebServiceFixture f;

        /// <summary>
        /// xUnit builds a new instance of this class for each test, so this constructor runs before
        /// every test and points the app at the shared fixture server through a process-wide
        /// environment variable; BRAVODEX_DNS is set only when it is empty, so a value given from
        /// outside wins.
        /// </summary>
        public AccountTests(WebServiceFixture fixture)
        {
            f = fixture;
            Environment.SetEnvironmentVariable("BRAVODEX_WS_URL", f.Server.Url);
            // never the public name servers the app names
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("BRAVODEX_DNS")))
            {
                Environment.SetEnvironmentVariable("BRAVODEX_DNS", "127.0.0.1:5353");
            }
        }

        /// <summary>
        /// Resolving expected texts through the current activity keeps the assertions tied to the
        /// app's own resources instead of copied strings.
        /// </summary>
        static string Str(Phone phone, int id) => phone.Current.GetString(id);

        static Dialog Shown => ActivityHost.TopDialog;

        /// <summary>Runs the phone until the web call's answer shows (a dialog with a message, or another screen).</summary>
        static Dialog Answer(Phone phone, string command)
        {
            // The loop ends as soon as any dialog with a message is on top, so a dialog left open
            // from an earlier step would end it at once; the tests therefore dismiss each dialog
            // before the next call. At most 150 waits of 100 give about 15 seconds, after which
            // the top dialog, or null, is returned as it stands.
            Activity before = phone.Current;
            Do(phone, command);
            for (int i = 0; i < 150 && Shown?.Message == null && phone.Current == before; i++)
            {
                Do(phone, "wait 100");
            }
            return Shown;
        }

        static void Fill(Phone phone, string name, string email, string password)
        {
            // Passing null for the name leaves that field alone, as on the login form.
            if (name != null) Do(phone, "type editTextLoginName " + name);
            Do(phone, "type editTextLoginEmail " + email);
            Do(phone, "type editTextLoginPassword " + password);
        }

        /// <summary>A phone whose first run is done (its own job): the main menu.</summary>
        static Phone AfterFirstRun()
        {
            Phone phone = Returning(NewData());
            Assert.IsType<MainActivity>(phone.Current);
            return phone;
        }

        /// <summary>Main menu -> Settings -> account card -> "I have an account" -> log in.</summary>
        static void LogIn(Phone phone, string email, string password)
        {
            Do(phone, "tap buttonRight");
            Do(phone, "tap id_cv_MA");
            Do(phone, "tap buttonLogin1");
            Fill(phone, null, email, password);
            Answer(phone, "tap buttonLoginRight");
            // Failing here, when UserID_DB is still not above zero, stops a test at the login
            // rather than at some later screen.
            Assert.True(S.UserID_DB > 0);
        }

        [Fact]
        public void RegisterVerifyAndLogInOnTheFirstRun()
        {
            Phone phone = ColdStart(NewData());
            foreach (string c in new[] { "tap butNext", "tap butNext", "tap But_Next", "tap butNext", "tap imBravodexONE" })
            {
                Do(phone, c);
            }
            // The Pro offer may come between the first-run pages and the login form; closing it
            // and tapping the product again gets to the same form.
            if (phone.Current is ActivityGetBravodexPro)
            {
                Do(phone, "tap CloseGetMProButton");
                Do(phone, "tap imBravodexONE");
            }
            Assert.IsType<ActivityLoginRegister>(phone.Current);
            Assert.Equal(Str(phone, Resource.String.login_Register), Text(phone, "textViewLoginTitle"));
            string sent = Str(phone, Resource.String.reg_EmailCheckForValidation).Replace("%1", "anna@example.test");

            Fill(phone, "Anna", "anna@example.test", "pass1");
            Assert.Equal(sent, Answer(phone, "tap buttonLoginRight").Message);
            Assert.True(S.FlagUserRegistered);
            Assert.Equal(Str(phone, Resource.String.login_Login), Text(phone, "textViewLoginTitle"));

            // the same e-mail again: the server says "E-mail already registered", the app turns to logging in
            Do(phone, "dialog neutral");
            Do(phone, "tap buttonLogin1");
            Fill(phone, "Anna 2", "anna@example.test", "pass2");
            Assert.Equal(Str(phone, Resource.String.login_PasswordInvalidNote), Answer(phone, "tap buttonLoginRight").Message);
            Assert.Equal(Str(phone, Resource.String.login_Login), Text(phone, "textViewLoginTitle"));

            // not verified yet: logging in is refused and a resend is offered
            Do(phone, "dialog neutral");
            Do(phone, "type editTextLoginPassword pass1");
            // The right password still gets the verification notice because the account is
            // unverified, and no user id is stored.
            Assert.Equal(sent, Answer(phone, "tap buttonLoginRight").Message);
            Assert.Equal(0, S.UserID_DB);
            Do(phone, "dialog neutral");
            // The link is read before and after the resend: the server writes a new verification
            // token on each send, so the two links differ and only the newer one still verifies.
            string first = f.Link("anna@example.test", "verify_email");
            Assert.Equal(sent, Answer(phone, "tap buttonLogin3").Message);
            string link = f.Link("anna@example.test", "verify_email");
            Assert.NotEqual(first, link);

            // The link is followed outside the app, as a user would from the mail, and only then
            // is the login retried.
            Assert.Equal(1, (int)f.Follow(link)["status"]);
            Do(phone, "dialog neutral");
            Answer(phone, "tap buttonLoginRight");
            Assert.IsType<ActivityPairBravodex>(phone.Current);
            Assert.True(S.UserID_DB > 0);
            Assert.Equal(("anna@example.test", "Anna", true), (S.UserEmail, S.UserFirstName, S.FlagHighPrecisionUnits));
        }

        [Fact]
        public void ResetThePasswordAndEditTheAccountFromSettings()
        {
            // The account is made on the server directly, without the app's registration screens.
            f.NewUser("ben@example.test", "old-pass");
            Phone phone = AfterFirstRun();
            Do(phone, "tap buttonRight");
            Do(phone, "tap id_cv_MA");
            Do(phone, "tap buttonLogin1");
            Do(phone, "type editTextLoginEmail ben@example.test");
            Do(phone, "tap buttonLogin2");
            Assert.Equal(Str(phone, Resource.String.login_PasswordResetFollowLink), Shown.Message);
            // Adding a password to the reset link makes the server set that password; without it
            // the server makes up a random one and returns it.
            Assert.Equal(1, (int)f.Follow(f.Link("ben@example.test", "reset_password") + "&password=new-pass")["status"]);

            // the login form shows the saved e-mail again (none yet)
            Do(phone, "dialog neutral");
            Fill(phone, null, "ben@example.test", "new-pass");
            Answer(phone, "tap buttonLoginRight");
            Assert.IsType<ActivityPairBravodex>(phone.Current);
            // The app keeps the password as typed after a successful login.
            Assert.Equal("new-pass", S.UserPassword);

            // edit: the account card shows the account; Done opens it for editing, Save sends it
            Do(phone, "back");
            Assert.Equal("ben@example.test", Text(phone, "id_tv_MA"));
            Do(phone, "tap id_cv_MA");
            // The account fields stay disabled until the right button is tapped; that tap relabels
            // it as the Save button with " ›" appended.
            Assert.False(phone.Find("editTextLoginName").Enabled);
            Do(phone, "tap buttonLoginRight");
            Assert.Equal(Str(phone, Resource.String.ButSaveAccount) + " ›", Text(phone, "buttonLoginRight"));
            Do(phone, "type editTextLoginName Ben B");
            Assert.NotNull(Answer(phone, "tap buttonLoginRight"));
            // The name is read back from the server through a fresh login by the fixture client,
            // not from the app, so it proves the edit reached the server.
            Assert.Equal("Ben B", (string)f.Client().LoginUser("ben@example.test", "new-pass")["result"]["user"]["name"]);

            // saved, the form asks to log in again; then a name with quotes goes as it is typed
            Do(phone, "dialog neutral");
            Fill(phone, null, "ben@example.test", "new-pass");
            Answer(phone, "tap buttonLoginRight");
            Run(phone, "back", "tap id_cv_MA", "tap buttonLoginRight");
            // A name with quotes only arrives unchanged if the app's request body is still valid
            // JSON; a body that does not parse gets the "bad json" answer instead.
            Do(phone, "type editTextLoginName Ben \"the builder\"");
            Assert.NotNull(Answer(phone, "tap buttonLoginRight"));
            Assert.Equal("Ben \"the builder\"", (string)f.Client().LoginUser("ben@example.test", "new-pass")["result"]["user"]["name"]);
        }

        [Fact]
        public void LogOut()
        {
            f.NewUser("cleo@example.test", "pass1");
            Phone phone = AfterFirstRun();
            LogIn(phone, "cleo@example.test", "pass1");
            Do(phone, "back");
            Do(phone, "tap id_cv_MA");
            Do(phone, "tap buttonLogin1");
            // Tapping the first login button while logged in logs out; the tuple checks that the
            // user id, the BLE flag and the allowed features are all cleared in one assertion.
            Assert.Equal((0L, false, 0), (S.UserID_DB, S.FlagUseBLE, S.UserAllowedFeatures.Count));
            Assert.Equal(Str(phone, Resource.String.login_Login), Text(phone, "textViewLoginTitle"));
            Do(phone, "back");
            // Back on the settings card, the account text falls back to the "not defined"
            // resource.
            Assert.Equal(Str(phone, Resource.String.bravodex_account_not_defined), Text(phone, "id_tv_MA"));
        }

        [Fact]
        public void ADomainWithoutMailOrAnEmptyFieldIsRefusedBeforeAnyWebCall()
        {
            Phone phone = AfterFirstRun();
            Do(phone, "tap buttonRight");
            Do(phone, "tap id_cv_MA");
            string invalid = Str(phone, Resource.String.reg_InvalidEmail);

            // nomx.test has no MX record on the local name server, so the address is refused
            // before any request is made; an empty e-mail gets the same message.
            Fill(phone, "Zoe", "zoe@nomx.test", "pass1");
            Answer(phone, "tap buttonLoginRight");
            Assert.Equal(invalid, Shown.Message);
            Do(phone, "dialog neutral");
            Fill(phone, "Zoe", "", "pass1");
            Answer(phone, "tap buttonLoginRight");
            Assert.Equal(invalid, Shown.Message);
            Do(phone, "dialog neutral");
            Fill(phone, "Zoe", "zoe@example.test", "");
            Answer(phone, "tap buttonLoginRight");
            Assert.Equal(Str(phone, Resource.String.login_PasswordTooShort), Shown.Message);
            Do(phone, "dialog neutral");

            // logging in and resetting check the domain too
            Do(phone, "tap buttonLogin1");
            Fill(phone, null, "zoe@nomx.test", "pass1");
            Answer(phone, "tap buttonLoginRight");
            // A refused login shows the invalid-address message under the login-failed title; both
            // are compared at once.
            Assert.Equal((Str(phone, Resource.String.login_LoginFailed), invalid), (Shown.Title, Shown.Message));
            Do(phone, "dialog neutral");
            Do(phone, "tap buttonLogin2");
            Assert.Equal(invalid, Shown.Message);

            // The wait gives any request the app might still send time to reach the server, so the
            // check of its files would catch it.
            Do(phone, "wait 300");
            Assert.DoesNotContain("zoe@", Read("state.json") + Read("outbox.txt"));
            Assert.Equal(0, S.UserID_DB);
        }

        string Read(string name)
        {
            string file = Path.Combine(f.DataDir, name);
            // A missing file reads as empty, so on fresh data the check passes without either file
            // being written.
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        [Fact]
        public void SubscriptionDialogs_LearnMoreFreeTrialAndPurchase()
        {
            int user = f.NewUser("dan@example.test", "pass1");
            // The module is registered for the user on the server, and its id is read from the
            // answer for the payment link checked below.
            int module = (int)f.Client().RegisterModuleForUser(user, "BDX0001", "123456", "Bravodex-0001")["result"]["id"];
            // the module walks one metre, where the phone knows its place
            Environment.SetEnvironmentVariable("BRAVODEX_MODULE_DATA", Drawing.DrawingPhone.Recording(new[] { 1.0, 0, 0 }));
            Environment.SetEnvironmentVariable("BRAVODEX_LOCATION", "47.37,8.54");
            Phone phone = AfterFirstRun();
            LogIn(phone, "dan@example.test", "pass1");
            // With a registered module, the app opens the module list after login rather than the
            // pairing screen.
            Assert.IsType<ActivityModuleList>(phone.Current);
            Do(phone, "item RV_List 0");
            Do(phone, "tap B_UseThis");
            if (phone.Current is ActivityGetBravodexPro)
            {
                Do(phone, "tap CloseGetMProButton");
            }
            Assert.IsType<MainActivity>(phone.Current);

            // the drawing screen's export (shown once something is measured) asks for "3d_points"
            if (!phone.Find("itemMaximum").IsShown) Do(phone, "tap cv_Mode_3D");
            Do(phone, "tap itemMaximum");
            Assert.IsType<ActivityDrawMeasurement>(phone.Current);
            Drawing.DrawingPhone.Measure(phone, 1);
            // The variables are process-wide, so they are cleared once the measurement is taken,
            // keeping them from reaching later tests.
            Environment.SetEnvironmentVariable("BRAVODEX_MODULE_DATA", null);
            Environment.SetEnvironmentVariable("BRAVODEX_LOCATION", null);
            Do(phone, "tap buttonExport");
            Assert.Equal(Str(phone, Resource.String.ModeRequiresSubscriptionDialogTitle), Shown.Title);
            // The positive button of the subscription dialog opens the website, seen here as the
            // last outgoing intent.
            Do(phone, "dialog positive");
            Assert.Equal(Str(phone, Resource.String.App_Page_D_Website), ActivityHost.OutgoingIntents.Last().Data.ToString());

            Do(phone, "tap buttonExport");
            // The negative button asks the server for a free trial; the server refuses, and the
            // app shows its failure text with "%EMAIL%" filled in from another resource.
            Dialog d = Answer(phone, "dialog negative");
            Assert.Equal(Str(phone, Resource.String.FreeTrial_FailedMessage).Replace("%EMAIL%", Str(phone, Resource.String.FreeTrial_EmailNumber)), d.Message);
            Do(phone, "dialog neutral");

            Do(phone, "tap buttonExport");
            // The neutral button makes the server mail the offer, which lands in the outbox file
            // with the decoded subscription name in the subject and a payment link carrying the
            // user id, the module id and feature 1.
            Do(phone, "dialog neutral");
            Assert.Equal(Str(phone, Resource.String.SubscriptionEmailSuccessDialogText), Shown.Message);
            Assert.Contains("To: dan@example.test\nSubject: Subscription: Bravodex 3D\n", Read("outbox.txt"));
            Assert.Contains("payment/index?user_id=" + user + "&module_id=" + module + "&feature_id=1", Read("outbox.txt"));

            // nothing was granted
            Assert.Empty(f.Client().GetUserFeatures(user)["result"]);
            // Neither the server nor the app grants the 3D feature after the mail is sent.
            Assert.False(GlobalItems.TestBravodexFeature("3d_points"));
            Module.ModulePhone.EndProcess();
        }
    }
}
