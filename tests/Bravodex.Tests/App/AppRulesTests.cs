using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using BravaFen;

using Bravodex.Classes;
using Bravodex.Model;
using Bravodex.Views;

using Xunit;

namespace Bravodex.Tests.App
{
    // Rules of the app's own helpers that the screen jobs rest on but do not walk through.
    [Collection("GlobalItems")]
    public class AppRulesTests
    {
        private static BravodexSettings Settings()
        {
            var s = (BravodexSettings)typeof(GlobalItems).GetProperty("S", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (s == null)
            {
                ZalleVik.Units.Setup();
                typeof(GlobalItems).GetProperty("DI", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DeviceInfo.GetDeviceInfo());
                typeof(GlobalItems).GetMethod("ImportSettings", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                s = (BravodexSettings)typeof(GlobalItems).GetProperty("S", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            }
            return s;
        }

        private static IList Modules()
        {
            return (IList)typeof(GlobalItems).GetField("Bravodexs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void ModeTileRefusesWithTheCodeTheMenusHandle()
        {
            var s = Settings();
            s.FlagObjectOnly = false;
            s.FlagUseBLE = false;
            s.UserID_DB = 0;
            Modules().Clear();
            var context = Android.App.Application.Context;

            // a mode the phone cannot measure, dimmed while the phone is the tool
            var pitch = new ModeMenuItem(context, null) { Mode = BravodexModes.Pitch };
            Assert.False(pitch.AllowPhone());
            pitch.EnableOverlay();
            Assert.Equal(-2, pitch.ClickModeItem(false));           // no module at all: learn more
            var module = System.Activator.CreateInstance(typeof(GlobalItems).Assembly.GetType("Bravodex.Model.BravodexModule"), true);
            Modules().Add(module);
            Assert.Equal(-3, pitch.ClickModeItem(false));           // owns a module: choose it
            s.FlagObjectOnly = true;
            Assert.Equal(-1, pitch.ClickModeItem(true));            // tutorials: only the object mode yet
            s.FlagObjectOnly = false;
            Modules().Clear();

            // a phone mode behind a subscription the user does not hold
            var distance = new ModeMenuItem(context, null) { Mode = BravodexModes.Distance, SubscriptionFeature = "3d_points" };
            Assert.True(distance.AllowPhone());
            distance.DisableOverlay();
            Assert.Equal(-4, distance.ClickModeItem(false));
        }

        [Fact]
        public void SquareUpStrengthAndAngleMatch()
        {
            Assert.Equal(10.0, UtilityClass.GetSquareUpAngle(0));
            Assert.Equal(5.0, UtilityClass.GetSquareUpAngle(1));
            Assert.Equal(2.0, UtilityClass.GetSquareUpAngle(2));
            Assert.Equal(5.0, UtilityClass.GetSquareUpAngle(7));     // unknown strength: mild
            for (int strength = 0; strength < 3; strength++)
            {
                Assert.Equal(strength, UtilityClass.GetSquareUpStrengthFromAngle(UtilityClass.GetSquareUpAngle(strength)));
            }
            Assert.Equal(0, UtilityClass.GetSquareUpStrengthFromAngle(12.5));
            Assert.Equal(1, UtilityClass.GetSquareUpStrengthFromAngle(4.0));
            var s = Settings();
            s.SquareUpStrength = 2;
            Assert.Equal(2, UtilityClass.GetSquareUpStrengthFromAngle(null));   // no square up: the setting's
            Assert.Equal(2.0, UtilityClass.GetSquareUpAngle());
            s.SquareUpStrength = 1;
        }

        [Fact]
        public void TapFindsThePointOrLineOfTheSketch()
        {
            var pts = new List<double[]> { new[] { 0.0, 0.0 }, new[] { 1.0, 0.0 }, new[] { 1.0, 1.0 }, new[] { 0.0, 1.0 } };
            Assert.Equal(2, UtilityClass.MinDistance2D(pts, new[] { 0.98, 1.01 }, 0.05));
            Assert.Equal(-1, UtilityClass.MinDistance2D(pts, new[] { 0.5, 0.5 }, 0.05));
            Assert.Equal(1, UtilityClass.MinDistance2DLines(pts, new[] { 0.5, 0.02 }, 0.05, -1));   // point 0 to point 1
            Assert.Equal(0, UtilityClass.MinDistance2DLines(pts, new[] { 0.01, 0.5 }, 0.05, -1));   // last leg back to the start
            Assert.Equal(-1, UtilityClass.MinDistance2DLines(pts, new[] { 0.01, 0.5 }, 0.05, 3));   // only 3 points: no such line
            Assert.Equal(-1, UtilityClass.MinDistance2DLines(pts, new[] { 0.5, 0.5 }, 0.05, -1));
        }

        [Fact]
        public void AchievementsFollowTheDistanceMeasured()
        {
            Assert.Null(Achievement.GetAchievement(5));
            var first = Achievement.GetNextAchievement(null, true);
            Assert.Same(first, Achievement.GetAchievement(first.Value));
            Assert.Null(Achievement.GetNextAchievement(first, false));
            var second = Achievement.GetNextAchievement(first, true);
            Assert.True(second.Value > first.Value);
            Assert.False(Achievement.IsMoreAfterThis(first, second.Value - 0.1));
            Assert.True(Achievement.IsMoreAfterThis(first, second.Value));
            Assert.Same(second, Achievement.GetAchievement(second.Value + 0.1));
        }

        [Fact]
        public void ExportNamesAndModuleAddressesAreCleaned()
        {
            Assert.Equal("Kitchen wall 2", UtilityClass.RemoveIllegalsInFilename("Kitchen wall: 2?/"));
            Assert.Equal("FF:EE:DD:CC:BB:AA", UtilityClass.SwapBluetoothMAC("AA:BB:CC:DD:EE:FF"));
            Assert.True(UtilityClass.IsValidEmail("someone@example.org"));
            Assert.False(UtilityClass.IsValidEmail("someone@example"));
            Assert.Matches("^[0-9]{6}$", UtilityClass.RandomPincode(6));
        }
    }
}
