// Job tests: a tutorial from the settings' tutorial menu (videos, the red/green man, "your turn", a measurement
// in tutorial mode) and the quick in-screen guide of a mode's screen, on the phone stand-in host (stubs/AndroidHost).
using AndroidHost;
using BravaFen;
using Xunit;
using static Bravodex.Tests.Host.TestPhone;
using static Bravodex.Tests.Settings.SettingsTests;

namespace Bravodex.Tests.Settings
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so these never overlap on the
    /// phone-data variable or the shared settings S.
    /// </summary>
    [Collection("GlobalItems")]
    public class TutorialTests : IDisposable
    {
        /// <summary>
        /// Clearing the variable keeps this test's recording away from the tests that run after it.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("BRAVODEX_PHONE_DATA", null);

        [Fact]
        public void ATutorialFromTheMenuEndsWithTheUsersOwnMeasurementAndIsRemembered()
        {
            Environment.SetEnvironmentVariable("BRAVODEX_PHONE_DATA", Recording("phone-move-1m.csv"));
            string data = NewData();
            Phone phone = PhoneUser(data);
            Do(phone, "tap buttonRight");
            Assert.Contains("now TutMenuActivity", Do(phone, "tap id_cv_TU"));
            Do(phone, "tap epmcw_Distance");
            // a mode that needs a Bravodex ONE sends the phone's user to the web site instead
            Do(phone, "tap epDistance4Point");
            // The added newline lets the pattern's closing \n match even when the intent is the
            // last line on the screen.
            Assert.Matches(@"intent android\.intent\.action\.VIEW https://\S+\n", Do(phone, "screen") + "\n");
            // The web site opens in place of a tutorial, so the menu stays current.
            Assert.IsType<Activities.TutMenuActivity>(phone.Current);
            Assert.Contains("now TutVideoActivity", Do(phone, "tap epMeasuringObject"));
            Assert.Contains(phone.Current.GetString(Resource.String.tut_pop_welcome), Do(phone, "screen"));
            Do(phone, "dialog positive");
            string next = "";
            for (int video = 0; video < 3; video++)
            {
                // Next comes once the video was watched
                Assert.False(Shown(phone, "butTutNext"));
                Do(phone, "tap butPlay");
                // The Next button does not appear the moment Play is tapped, so the test waits for
                // it.
                Until(phone, () => Shown(phone, "butTutNext"));
                next = Do(phone, "tap butTutNext");
            }
            Assert.Contains("now TutRedGreenMenActivity", next);
            Do(phone, "tap butTutNext");
            Do(phone, "tap butTutNext");
            Assert.Contains("now TutFinishActivity", Do(phone, "tap butTutNext"));
            Assert.Contains("dialog \"" + phone.Current.GetString(Resource.String.popup_tutorial), Do(phone, "tap butUsageNext"));
            Assert.IsType<Activities.UniversalBravodexActivity>(phone.Current);
            Do(phone, "dialog positive");
            Measure(phone);
            // the object: the 1 m slide plus the phone's width
            Assert.Matches(@"^1\.0\d m$", Cell(phone, 0));

            // A cold start on the same data shows only what the tutorial saved.
            phone = ColdStart(data);
            Assert.True(S.TutorialsCompleted.Contains(BravodexModes.StandandDistanceObject) && S.FlagRedGreenMan);
            // One for each of the three videos played in the loop above.
            Assert.Equal(3, S.TutVideosSeen.Count);
            // the tutorial can be skipped: straight to measuring, out of tutorial mode
            Do(phone, "tap buttonRight");
            Do(phone, "tap id_cv_TU");
            Do(phone, "tap epMeasuringObject");
            Do(phone, "dialog positive");
            string skipped = Do(phone, "tap butTutSkip");
            Assert.Contains("now UniversalBravodexActivity", skipped);
            // Skipping goes straight to the measuring screen, with no tutorial-mode popup.
            Assert.DoesNotContain("dialog", skipped);
        }

        [Fact]
        public void TheQuickGuideStepsThroughDemoResultsInTheUsersUnitsAndCanBeSkipped()
        {
            Phone phone = PhoneUser(NewData());
            Do(phone, "tap cv_Mode_Distance");
            Do(phone, "tap itemDist");
            Do(phone, "tap buttonLeft");
            Do(phone, "tap radioOverlayTutorial");
            Assert.True(Shown(phone, "guideView1"));
            // the guide's demo results (1.6 m and others) shown through the chosen length unit
            Assert.Equal("1.60 m", Cell(phone, 1));
            int steps = 0;
            while (Shown(phone, "guideView1") && steps < 20)
            {
                Do(phone, "swipe guideView1 left");
                steps++;
            }
            // The loop stops at 20 at most, so a guide that never closes fails here and does not
            // hang.
            Assert.Equal(12, steps);
            // the demo results go with the guide
            Assert.True(string.IsNullOrEmpty(Cell(phone, 0)));

            Do(phone, "tap buttonLeft");
            Do(phone, "tap radioOverlayTutorial");
            Do(phone, "swipe guideView1 left");
            Do(phone, "swipe guideView1 right");
            Assert.True(Shown(phone, "guideView1"));
            Do(phone, "swipe guideView1 right");
            Until(phone, () => !Shown(phone, "guideView1"));
            Assert.True(string.IsNullOrEmpty(Cell(phone, 1)));
        }
    }
}
