/*
 * Pairs a feature name and a module ID with the time it stays allowed.
 */
using System;

namespace Bravodex.Model
{
    public class BravodexFeature
    {
        public string FeatureName { get; set; }

        public DateTime AllowedUntil { get; set; } 

        public int ModuleID { get; set; }

    }
}
