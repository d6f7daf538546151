/*
 * Holds a fixed, ascending table of distances in metres, each with a title, link, picture and
 * message kind, and answers which entry a measured distance has reached. GetAchievement finds the
 * highest entry at or below a distance. GetNextAchievement and IsMoreAfterThis move from one entry
 * to its neighbours by position in the same table, so all three depend on the ascending order. The
 * static fields are read only, apart from the shared random generator used for the praise strings.
 */
using System;
using System.Collections.Generic;

using Android.Content;

namespace Bravodex.Classes
{
    /// <summary>
    /// The catalogue of achievements: famous lengths, heights and depths (SI values, ascending), each with its
    /// title/wiki link (AchieveTitleNNN/AchieveURLNNN, numbered in the same order) and picture.
    /// The user reaches an achievement once the distance measured in good averages passes its value.
    /// </summary>
    public static class Achievement
    {
        // AchieveMsg1 length, AchieveMsg2 height, AchieveMsg3 depth, AchieveMsg4 distance
        private static readonly int[] Messages = { Resource.String.AchieveMsg1, Resource.String.AchieveMsg2, Resource.String.AchieveMsg3, Resource.String.AchieveMsg4 };

        /// <summary>
        /// Values must stay ascending: GetAchievement takes the last entry not above the distance,
        /// and the step methods go by list position. The last argument picks the message kind, 1 to
        /// 4, from Messages. Messages is declared first because static initializers run in textual
        /// order; if Items came first, Item would read a null Messages array and the type
        /// initializer would fail.
        /// </summary>
        private static readonly List<AchievementItem> Items = new List<AchievementItem>
        {
            Item(11.2, Resource.String.AchieveTitle90, Resource.String.AchieveURL90, Resource.Drawable.achieve_LondonBus, 1),
            Item(30, Resource.String.AchieveTitle100, Resource.String.AchieveURL100, Resource.Drawable.achieve_BlueWhale, 1),
            Item(38, Resource.String.AchieveTitle110, Resource.String.AchieveURL110, Resource.Drawable.achieve_ChristRedeemer, 2),
            Item(39, Resource.String.AchieveTitle120, Resource.String.AchieveURL120, Resource.Drawable.achieve_WarwickCastle, 2),
            Item(50, Resource.String.AchieveTitle125, Resource.String.AchieveURL125, Resource.Drawable.achieve_OlympicPool, 1),
            Item(56.1, Resource.String.AchieveTitle130, Resource.String.AchieveURL130, Resource.Drawable.achieve_SpaceShuttle, 2),
            Item(56.7, Resource.String.AchieveTitle140, Resource.String.AchieveURL140, Resource.Drawable.achieve_TowerPisa, 2),
            Item(70.6, Resource.String.AchieveTitle145, Resource.String.AchieveURL145, Resource.Drawable.achieve_Boeing747, 1),
            Item(73, Resource.String.AchieveTitle150, Resource.String.AchieveURL150, Resource.Drawable.achieve_TajMahal, 2),
            Item(83.8, Resource.String.AchieveTitle160, Resource.String.AchieveURL160, Resource.Drawable.achieve_Sequoia, 2),
            Item(93, Resource.String.AchieveTitle170, Resource.String.AchieveURL170, Resource.Drawable.achieve_StatueLiberty, 2),
            Item(96, Resource.String.AchieveTitle175, Resource.String.AchieveURL175, Resource.Drawable.achieve_BigBen, 2),
            Item(100, Resource.String.AchieveTitle180, Resource.String.AchieveURL180, Resource.Drawable.achieve_Athletics, 4),
            Item(110.6, Resource.String.AchieveTitle190, Resource.String.AchieveURL190, Resource.Drawable.achieve_SaturnV, 2),
            Item(135, Resource.String.AchieveTitle200, Resource.String.AchieveURL200, Resource.Drawable.achieve_LondonEye, 2),
            Item(146.6, Resource.String.AchieveTitle210, Resource.String.AchieveURL210, Resource.Drawable.achieve_Pyramid, 2),
            Item(153, Resource.String.AchieveTitle220, Resource.String.AchieveURL220, Resource.Drawable.achieve_STBuddha, 2),
            Item(157, Resource.String.AchieveTitle230, Resource.String.AchieveURL230, Resource.Drawable.achieve_CologneCath, 2),
            Item(169, Resource.String.AchieveTitle240, Resource.String.AchieveURL240, Resource.Drawable.achieve_Washington, 2),
            Item(183, Resource.String.AchieveTitle250, Resource.String.AchieveURL250, Resource.Drawable.achieve_SydneyOpera, 1),
            Item(184, Resource.String.AchieveTitle260, Resource.String.AchieveURL260, Resource.Drawable.achieve_SpaceNeedle, 2),
            Item(189, Resource.String.AchieveTitle270, Resource.String.AchieveURL270, Resource.Drawable.achieve_Colosseum, 1),
            Item(208, Resource.String.AchieveTitle280, Resource.String.AchieveURL280, Resource.Drawable.achieve_TorreEspacial, 2),
            Item(210, Resource.String.AchieveTitle290, Resource.String.AchieveURL290, Resource.Drawable.achieve_HassanII, 2),
            Item(244, Resource.String.AchieveTitle300, Resource.String.AchieveURL300, Resource.Drawable.achieve_TowerBridge, 1),
            Item(269, Resource.String.AchieveTitle310, Resource.String.AchieveURL310, Resource.Drawable.achieve_Titanic, 1),
            Item(309, Resource.String.AchieveTitle320, Resource.String.AchieveURL320, Resource.Drawable.achieve_SydneyTower, 2),
            Item(330, Resource.String.AchieveTitle330, Resource.String.AchieveURL330, Resource.Drawable.achieve_Eiffel, 2),
            Item(362, Resource.String.AchieveTitle340, Resource.String.AchieveURL340, Resource.Drawable.achieve_HarmonySeas, 1),
            Item(399, Resource.String.AchieveTitle350, Resource.String.AchieveURL350, Resource.Drawable.achieve_Maersk, 1),
            Item(426, Resource.String.AchieveTitle355, Resource.String.AchieveURL355, Resource.Drawable.achieve_Gibraltar, 2),
            Item(452, Resource.String.AchieveTitle360, Resource.String.AchieveURL360, Resource.Drawable.achieve_PetronasTowers, 2),
            Item(480, Resource.String.AchieveTitle365, Resource.String.AchieveURL365, Resource.Drawable.achieve_HashimaIsland, 1),
            Item(632, Resource.String.AchieveTitle370, Resource.String.AchieveURL370, Resource.Drawable.achieve_ShanghaiTower, 2),
            Item(634, Resource.String.AchieveTitle380, Resource.String.AchieveURL380, Resource.Drawable.achieve_TokyoSkytree, 2),
            Item(813, Resource.String.AchieveTitle390, Resource.String.AchieveURL390, Resource.Drawable.achieve_Krakatoa, 2),
            Item(828, Resource.String.AchieveTitle400, Resource.String.AchieveURL400, Resource.Drawable.achieve_BurjKhalifa, 2),
            Item(979, Resource.String.AchieveTitle410, Resource.String.AchieveURL410, Resource.Drawable.achieve_AngelFalls, 2),
            Item(1000, Resource.String.AchieveTitle420, Resource.String.AchieveURL420, Resource.Drawable.achieve_TheMall, 4),
            Item(1085, Resource.String.AchieveTitle430, Resource.String.AchieveURL430, Resource.Drawable.achieve_TableMountain, 2),
            Item(1149, Resource.String.AchieveTitle435, Resource.String.AchieveURL435, Resource.Drawable.achieve_SydneyHarbourBridge, 1),
            Item(1281, Resource.String.AchieveTitle440, Resource.String.AchieveURL440, Resource.Drawable.achieve_Vesuvius, 2),
            Item(1345, Resource.String.AchieveTitle450, Resource.String.AchieveURL450, Resource.Drawable.achieve_BenNevis, 2),
            Item(1910, Resource.String.AchieveTitle460, Resource.String.AchieveURL460, Resource.Drawable.achieve_ChampsElysees, 4),
            Item(2549, Resource.String.AchieveTitle470, Resource.String.AchieveURL470, Resource.Drawable.achieve_MtStHelens, 2),
            Item(2737, Resource.String.AchieveTitle480, Resource.String.AchieveURL480, Resource.Drawable.achieve_GoldenGate, 1),
            Item(3776, Resource.String.AchieveTitle490, Resource.String.AchieveURL490, Resource.Drawable.achieve_MountFuji, 2),
            Item(3900, Resource.String.AchieveTitle500, Resource.String.AchieveURL500, Resource.Drawable.achieve_DeepMines, 3),
            Item(4023, Resource.String.AchieveTitle510, Resource.String.AchieveURL510, Resource.Drawable.achieve_NYCentralPark, 4),
            Item(5500, Resource.String.AchieveTitle520, Resource.String.AchieveURL520, Resource.Drawable.achieve_LongRunway, 1),
            Item(8849, Resource.String.AchieveTitle530, Resource.String.AchieveURL530, Resource.Drawable.achieve_Everest, 2),
            Item(10994, Resource.String.AchieveTitle540, Resource.String.AchieveURL540, Resource.Drawable.achieve_mariana, 3),
            Item(17185, Resource.String.AchieveTitle550, Resource.String.AchieveURL550, Resource.Drawable.achieve_VascoDaGama, 1),
        };

        /// <summary>
        /// The seven praise strings that GetGreatJob picks from.
        /// </summary>
        private static readonly int[] GreatJobs = { Resource.String.good_job_1, Resource.String.good_job_2, Resource.String.good_job_3, Resource.String.good_job_4,
                                                    Resource.String.good_job_5, Resource.String.good_job_6, Resource.String.good_job_7 };

        /// <summary>
        /// One shared generator, so quick repeated calls do not start from the same seed.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// msg is 1-based: 1 gives Messages[0]. A value outside 1 to 4 throws
        /// IndexOutOfRangeException while the type is being initialised. Credit is always empty
        /// here.
        /// </summary>
        private static AchievementItem Item(double value, int title, int url, int image, int msg)
        {
            return new AchievementItem { Value = value, TitleResId = title, WikiUrlId = url, ImageId = image, MsgCodeId = Messages[msg - 1], Credit = "" };
        }

        /// <summary>
        /// The highest achievement reached with this distance (m); null below the first one
        /// </summary>
        public static AchievementItem GetAchievement(double distanceM)
        {
            // FindLast scans the whole list and keeps the last match; because the values ascend,
            // that is the highest reached. For 45 m, the entries 11.2, 30, 38 and 39 match and 50
            // does not, so the 39 m entry is returned. Below 11.2 m there is no match and the
            // result is null.
            return Items.FindLast(item => item.Value <= distanceM);
        }

        /// <summary>
        /// The next (forward) or previous achievement; from none, forward gives the first
        /// </summary>
        public static AchievementItem GetNextAchievement(AchievementItem item, bool forward)
        {
            // A null item, or one that IndexOf does not find, counts as position -1. Forward from
            // there gives the first entry.
            int i = item == null ? -1 : Items.IndexOf(item);
            i += forward ? 1 : -1;
            // Going forward from the last entry returns that same entry, so the caller stays at
            // the end. Going back from the first entry, or back from none, gives null.
            return (i >= 0 && i < Items.Count) ? Items[i] : (forward ? item : null);
        }

        /// <summary>
        /// Whether an achievement after this one is also reached with this distance (m)
        /// </summary>
        public static bool IsMoreAfterThis(AchievementItem item, double distanceM)
        {
            // With a null item, this checks the first entry.
            int i = item == null ? -1 : Items.IndexOf(item);
            // Only the next entry is tested; thanks to the ascending order, it is enough. For the
            // 30 m entry and 38.5 m, the next entry, 38, is reached, so the result is true. The
            // last entry always gives false.
            return i + 1 < Items.Count && Items[i + 1].Value <= distanceM;
        }

        public static string GetGreatJob(Context context)
        {
            // Next(Length) returns 0 to 6, so every string can be picked and the index never goes
            // past the end.
            return context.GetString(GreatJobs[random.Next(GreatJobs.Length)]);
        }
    }
}
