/*
 * Extension helpers for a warning list and for numeric sequences. AverageAndTest averages selected
 * values and reports whether any value strays too far from that average. SetLevelsFromDetail
 * derives each warning's Level from its LevelDetail. ConsolidateAndSort and CreateSummaryWarning
 * group and count by Level, so Level must already be set when they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen.Utils {
    public static class BravodexExtensionFunctions {
        public static Tuple<double, bool> AverageAndTest<T>(this IEnumerable<T> source, Func<T, double> selector, double maxThresholdPercentage, double minOverride) {
            var items = source.Select(selector);
            
            var average = items.Average();
            // The allowed deviation is a fraction of the average, raised to minOverride. For
            // values 10, 12 and 20 with 0.2 and 5, the average is 14 and 2.8 becomes 5; |20-14| =
            // 6 exceeds 5, so failed is true. An empty source makes Average throw.
            var stuffToCheck = average*maxThresholdPercentage;
            
            if (stuffToCheck < minOverride) stuffToCheck = minOverride;
            
            var failed = false;
            // Items within the threshold are skipped, and the first one beyond it ends the loop.
            // Items is lazy, so the selector runs again here.
            foreach (var item in items) if (!(Math.Abs(item - average) > stuffToCheck)) continue;
            else {
                failed = true;
                break;
            }
            
            return new Tuple<double, bool>(average, failed);
        }

        public static List<BravodexWarning> ConsolidateAndSort(this List<BravodexWarning> warnings) {
            if (warnings == null) return new List<BravodexWarning>();
            if (warnings.Count == 0) return new List<BravodexWarning>();
            var items = new List<BravodexWarning>();
            // Holds each distinct WarningType once, in the order first seen.
            var uniqueIndices = new List<BravodexWarning.BravodexWarningType>();
            foreach (var warn in warnings) {
                if (uniqueIndices.Contains(warn.WarningType)) continue;
                uniqueIndices.Add(warn.WarningType);
            }

            foreach (var ind in uniqueIndices) {
                // Sorting by LevelDetail, highest first, makes each Find below return the most
                // severe item of its level.
                var listOf = new List<BravodexWarning>(warnings.FindAll(a => a.WarningType == ind)
                    .OrderByDescending(a => a.LevelDetail));
                var newAdd = listOf.Find(a => a.Level == BravodexWarning.WarningLevel.Error);
                
                if (newAdd != null) {
                    items.Add(newAdd);
                    // Occurrences is written onto the chosen item from the input list.
                    newAdd.Occurrences = listOf.Count(a => a.Level == BravodexWarning.WarningLevel.Error);
                }
                
                newAdd = listOf.Find(a => a.Level == BravodexWarning.WarningLevel.Warning);
                if (newAdd != null) {
                    items.Add(newAdd);
                    newAdd.Occurrences = listOf.Count(a => a.Level == BravodexWarning.WarningLevel.Warning);
                }
                
                newAdd = listOf.Find(a => a.Level == BravodexWarning.WarningLevel.Tip);
                if (newAdd != null) {
                    items.Add(newAdd);
                    newAdd.Occurrences = listOf.Count(a => a.Level == BravodexWarning.WarningLevel.Tip);
                }
            }
            
            // The list is sorted again so that First is the most severe warning across all types.
            items = new List<BravodexWarning>(items.OrderByDescending(a => a.LevelDetail));
            // The summary counts come from the full input list, not the consolidated one.
            var summary = warnings.CreateSummaryWarning(items.First());

            items.Insert(0, summary);
            
            return items;
        }

        public static BravodexWarning FindHighestPriorityWarningForLastStep(this List<BravodexWarning> warnings) {
            if (warnings == null) return null;
            if (warnings.Count == 0) return null;
            // The highest Step always has at least one warning, so the first pass finds a result.
            var priority = warnings.Max(a => a.Step);
            BravodexWarning thisOne = null;

            while (priority >= 0) {
                var thisCheck = warnings.FindAll(a => a.Step == priority);

                if (thisCheck.Count > 0) {
                    var level = thisCheck.Max(a => a.LevelDetail);
                    // On a tie, the earliest warning in list order wins.
                    thisOne = thisCheck.Find(a => a.LevelDetail == level);
                }

                priority--;
                if (thisOne != null) break;
                if (priority < 0) break;
            }

            return thisOne;
        }

        internal static void SetLevelsFromDetail(this List<BravodexWarning> warnings) {
            foreach (var warn in warnings) {
                // A LevelDetail of 8 or more becomes Error, anything above 0 becomes Warning, and
                // 0 or below becomes Tip.
                if (warn.LevelDetail >= 8)
                    warn.Level = BravodexWarning.WarningLevel.Error;
                else if (warn.LevelDetail > 0)
                    warn.Level = BravodexWarning.WarningLevel.Warning;
                else
                    warn.Level = BravodexWarning.WarningLevel.Tip;
            }
        }

        internal static BravodexWarning CreateSummaryWarning(this List<BravodexWarning> warnings, BravodexWarning target = null) {
            var w = new BravodexWarning {
                WarningType = BravodexWarning.BravodexWarningType.Summary,
                SummaryNumTips = warnings.Count(b => b.Level == BravodexWarning.WarningLevel.Tip),
                SummaryNumWarnings = warnings.Count(b => b.Level == BravodexWarning.WarningLevel.Warning),
                SummaryNumErrors = warnings.Count(b => b.Level == BravodexWarning.WarningLevel.Error)
            };
            
            // Without a target, the first warning with the maximum LevelDetail is used; Max throws
            // on an empty list.
            if (target == null) {
                var lvl = warnings.Max(b => b.LevelDetail);
                target = warnings.First(b => b.LevelDetail == lvl);
            }

            w.Level = target.Level;
            // Adding one makes the summary sort above the warning it is based on.
            w.LevelDetail = target.LevelDetail + 1;
            return w;
        }
    }
}
