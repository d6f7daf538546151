// Job tests of the settings' other screens and the main menu's dialogs: a returning user (first run marked done, as in FirstRunTests)
// opens achievements, tell a friend, about and support from Settings; the main menu asks what's new, tells of an
// achievement reached and asks how the user likes the app; a new user choosing a Bravodex ONE is offered Bravodex Pro.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidHost;
using Bravodex.Activities;
using Bravodex.Model;
using Xunit;
using static Bravodex.Tests.Host.TestPhone;

namespace Bravodex.Tests.Screens
{
    /// <summary>
    /// Shares the static app state with the other test classes in this collection, so the tests run
    /// one after another.
    /// </summary>
    [Collection("GlobalItems")]
    public class ScreensTests
    {

        /// <summary>
        /// Last() throws when nothing was sent, so this is read only after a send.
        /// </summary>
        static string LastIntent => ActivityHost.OutgoingIntents.Last().ToString();

        /// <summary>
        /// Null when no dialog is up, as in the check after a rated restart.
        /// </summary>
        static Dialog Dialog => ActivityHost.TopDialog;

        [Fact]
        public void AchievementsShowTheSkillAndTheFamousDistancesReached()
        {
            Phone phone = Returning(NewData(), s => { s.DistanceMeasuredAvgGood = 120; s.NumMeasurementsAvgGood = 30; });
            Do(phone, "tap buttonRight");
            Assert.Contains("now AchievementsActivity", Do(phone, "tap id_cv_AC"));
            // Thirty good averages at one point per three give skill level 10.
            Assert.Equal("Skill: Novice", Text(phone, "tvSkillName"));
            Assert.Equal(("30", "120.0 m"), (Text(phone, "tvNumMeasurements"), Text(phone, "tvDistance")));
            // the highest reached is the Saturn V (110.6 m); the next (London Eye, 135 m) is not
            Assert.StartsWith("You have measured the height of a Saturn V rocket (110.6 m). ", Text(phone, "tvAchievementText"));
            // Next is disabled because the highest achievement reached is the one shown.
            Assert.False(phone.Find("bNext").Enabled);
            Do(phone, "tap bPrev");
            Assert.StartsWith("You have measured the distance of the 100 metres sprint (100.0 m). ", Text(phone, "tvAchievementText"));
            Do(phone, "tap bWikiLink");
            Assert.Equal("android.intent.action.VIEW https://en.wikipedia.org/wiki/100_metres", LastIntent);
            Do(phone, "tap bNext");
            Assert.Contains("Saturn V", Text(phone, "tvAchievementText"));
            // skill: 25 per all tutorials, 25 per all modes, one point per three good averages
            Do(phone, "tap bSkillInfo");
            Assert.Contains("Successful measurements: 30", Dialog.Message);
            Assert.Contains("Skill level 10: Novice", Dialog.Message);

            // before the first one (a London bus, 11.2 m) there is none
            phone = Returning(NewData(), s => { s.DistanceMeasuredAvgGood = 11; s.NumSingleMeasurements = 2; });
            Do(phone, "tap buttonRight");
            Do(phone, "tap id_cv_AC");
            Assert.Equal(phone.Current.GetString(Resource.String.achieve_getting_there), Text(phone, "tvAchievementText"));
            Assert.False(phone.Find("bPrev").Enabled || phone.Find("bNext").Enabled);
        }

        [Fact]
        public void MainMenuShowsWhatsNewThenAnAchievementReachedThenAsksForFeelings()
        {
            string data = NewData();
            // Six single measurements are past the first rate event, so the rate dialog follows on
            // the next start.
            Phone phone = Returning(data, s => { s.FlagShowWhatsNew = true; s.NumSingleMeasurements = 6; });
            Assert.Equal(phone.Current.GetString(Resource.String.appStoreWhatsNewTitle), Dialog.Title);
            Do(phone, "dialog positive");
            Assert.Equal("android.intent.action.VIEW " + phone.Current.GetString(Resource.String.appStoreUrlAndroid), LastIntent);

            // good averages add up while away from the menu (as MeasuringActivity does): Warwick Castle (39 m) is reached
            Do(phone, "tap buttonRight");
            // 40 m added to nothing reaches the 39 m achievement when the menu comes back.
            S.DistanceMeasuredAvgGood += 40;
            Assert.Contains("now MainActivity", Do(phone, "back"));
            Assert.Equal(phone.Current.GetString(Resource.String.alertTitleNewAchievement), Dialog.Title);
            Assert.Contains("now AchievementsActivity", Do(phone, "dialog positive"));
            Assert.Contains("Warwick Castle (39.0 m)", Text(phone, "tvAchievementText"));

            // what's new is shown once; six measurements reach the first rate event (at five): how do you like it?
            phone = ColdStart(data);
            Assert.Equal(new[] { "Happy", "Sad", "Meh" }, Dialog.Items);
            // Item 1 is "Sad".
            Do(phone, "dialog 1");
            Assert.StartsWith(phone.Current.GetString(Resource.String.dialogMessageRate2), Dialog.Message);
            Assert.Contains("now ActivitySupportRequest", Do(phone, "dialog positive"));
            // A sad answer moves the next ask further on and leaves the app unrated.
            Assert.Equal(16, S.NextRateEventAt);
            Assert.False(S.FlagRated);
        }

        [Fact]
        public void AHappyUserRatesTheAppAndSharesIt()
        {
            string data = NewData();
            // Exactly five single measurements reach the first rate event.
            Phone phone = Returning(data, s => s.NumSingleMeasurements = 5);
            Assert.Equal(phone.Current.GetString(Resource.String.dialogTitleRate), Dialog.Title);
            // Item 0 is "Happy".
            Do(phone, "dialog 0");
            Assert.Contains(phone.Current.GetString(Resource.String.dialogMessageRateSingle).Trim(), Dialog.Message);
            Do(phone, "dialog positive");
            Assert.Equal("android.intent.action.VIEW https://play.google.com/store/apps/details?id=com.bravodex", LastIntent);
            // Rating also unlocks the high-precision units.
            Assert.True(S.FlagRated && S.FlagHappy && S.FlagHighPrecisionUnits);

            // rated: no more asking; Tell a friend now offers rate and review
            phone = ColdStart(data);
            // A rated user is not asked again.
            Assert.Null(Dialog);
            Do(phone, "tap buttonRight");
            Assert.Contains("now TellFriendActivity", Do(phone, "tap id_cv_TF"));
            Do(phone, "tap sbShare171");
            Assert.Equal("android.intent.action.CHOOSER INTENT=android.intent.action.SEND type=text/plain SUBJECT=Bravodex TEXT="
                + phone.Current.GetString(Resource.String.share_body) + " TITLE=Share this app", LastIntent);
            Do(phone, "tap sbFollowTw171");
            Assert.Equal("android.intent.action.VIEW https://twitter.com/bravodex", LastIntent);
            Do(phone, "tap sbRateReview171");
            Assert.StartsWith("android.intent.action.VIEW https://play.google.com/store/apps/details?id=com.bravodex", LastIntent);
            // Rate and review holds off asking for 60 days; the one-day window allows for the time
            // the test takes.
            Assert.InRange(S.DontRateBeforeDate, DateTime.Now.AddDays(59), DateTime.Now.AddDays(60));

            // before a happy answer (or skill 60) there is no rate button
            phone = Returning(NewData());
            Do(phone, "tap buttonRight");
            Do(phone, "tap id_cv_TF");
            // A new user is neither happy nor skilled, so the button stays hidden.
            Assert.False(phone.Find("sbRateReview171").IsShown);
        }

        [Fact]
        public void AboutShowsTheManifestVersionAndOpensItsLinks()
        {
            Phone phone = Returning(NewData());
            Do(phone, "tap buttonRight");
            Assert.Contains("now AboutActivity", Do(phone, "tap id_cv_AB"));
            // The manifest is read from the test output folder, the same one the app reads its
            // version from.
            XElement manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            Assert.Equal("Version: " + (string)manifest.Attribute(android + "versionName") + " (" + (string)manifest.Attribute(android + "versionCode") + ")",
                Text(phone, "aboutTextVersion"));
            Assert.Contains("© " + DateTime.Now.Year + " ", Text(phone, "aboutTextCopyright"));
            foreach (var (button, url) in new[] { ("buttonHelpTips", Resource.String.help_tips_url), ("buttonPrivacy", Resource.String.privacy_url), ("buttonWhatsNew", Resource.String.whats_new_url) })
            {
                Do(phone, "tap " + button);
                Assert.Equal("android.intent.action.VIEW " + phone.Current.GetString(url), LastIntent);
            }
        }

        [Fact]
        public void ASupportRequestIsMailedWithTheDiagnostics()
        {
            string data = NewData();
            Phone phone = Returning(data, s => s.UserEmail = "ann@example.com");
            Do(phone, "tap buttonRight");
            Assert.Contains("now ActivitySupportRequest", Do(phone, "tap id_cv_SP"));
            // no category yet: sending asks for one; no message yet: nothing is sent
            Do(phone, "tap buttonSendEmail");
            Do(phone, "tap radioButtonAccuracy");
            Assert.Null(Dialog);
            Assert.Equal("Accuracy > ", Text(phone, "buttonCategory"));
            Do(phone, "tap buttonSendEmail");
            // An empty message sends nothing.
            Assert.Empty(ActivityHost.OutgoingIntents);
            Do(phone, "type editTextQuestion Distances are 2 cm short.");
            Do(phone, "tap buttonSendEmail");
            string mail = LastIntent;
            // The user's e-mail from the settings goes in CC.
            Assert.StartsWith("android.intent.action.CHOOSER INTENT=android.intent.action.SEND_MULTIPLE type=message/rfc822 EMAIL=support@vendor.example CC=ann@example.com", mail);
            Assert.Contains("Needs help with: Accuracy (1)", mail);
            Assert.Contains("Distances are 2 cm short.", mail);
            // the app's state dump goes with it
            string settings = Path.Combine(data, "files", "Support", "BravodexSettings.txt");
            // The dump is attached through the file provider, with its escaped path.
            Assert.Contains("STREAM=content://com.bravodex.fileprovider/BravodexSettings.txt?path=" + Uri.EscapeDataString(settings), mail);
            Assert.Contains("UserEmail: ann@example.com", File.ReadAllText(settings));
        }

        [Fact]
        public void BravodexProIsOfferedToANewBravodexOneUserAndThenEveryTwoWeeksToOwners()
        {
            Phone phone = ColdStart(NewData());
            // These tap through the first-run screens; one screen names its button differently.
            foreach (string next in new[] { "butNext", "butNext", "But_Next", "butNext" }) Do(phone, "tap " + next);
            Assert.Contains("now ActivityGetBravodexPro", Do(phone, "tap imBravodexONE"));
            Do(phone, "tap DownloadMProButton");
            Assert.Equal("android.intent.action.VIEW " + phone.Current.GetString(Resource.String.BravodexProURL), LastIntent);
            Assert.Contains("now ActivityMeasureUsing", Do(phone, "tap CloseGetMProButton"));
            // The offer comes back after 14 days; the lower bound allows for the time the test
            // takes.
            Assert.InRange(S.ShowGetMProAfterThisDate, DateTime.Now.AddDays(13.9), DateTime.Now.AddDays(14));
            // Inside the 14 days the same tap goes to login instead of the offer.
            Assert.Contains("now ActivityLoginRegister", Do(phone, "tap imBravodexONE"));

            // a returning user who owns a module is reminded on the main menu, then not for two weeks, over restarts
            string data = NewData();
            ColdStart(data);
            // The module is written straight into shared preferences under the package name, and
            // counts as validated now.
            Application.Context.GetSharedPreferences(Application.Context.PackageName, Android.Content.FileCreationMode.Private).Edit()
                .PutString("BravodexModules", "[{\"SerialNumber\":\"BX100\",\"Name\":\"Bravodex ONE\",\"LastValidation\":\"" + DateTime.Now.ToString("s") + "\"}]").Commit();
            phone = Returning(data);
            Assert.IsType<ActivityGetBravodexPro>(phone.Current);
            Assert.Contains("now MainActivity", Do(phone, "tap CloseGetMProButton"));
            // A restart within the two weeks goes straight to the main menu.
            Assert.IsType<MainActivity>(ColdStart(data).Current);
        }
    }
}
