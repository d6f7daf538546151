/*
 * Keeps a list of measurement modes and stores it as JSON through the Data property. Saving writes
 * each mode's enum name as a JSON string array. Loading rebuilds the list from that array and maps
 * stored names that no longer parse onto current modes by substring. The other members mark,
 * clear, query and count modes in memory.
 */
using BravaFen;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bravodex.Classes
{
    public class ModesTracker
    {
        private List<BravodexModes> modes;

        public string Data
        {
            // Reading Data serialises the current list, and assigning it replaces the list with
            // the parsed content.
            get => Serialize();
            set => Deserialize(value);
        }

        public ModesTracker()
        {
            modes = new List<BravodexModes>();
        }

        public bool Contains(BravodexModes mode)
        {
            return modes.Contains(mode);
        }

        public void Deserialize(string jsonStr)
        {
            // The list is emptied first, so null, empty or unreadable JSON leaves no modes marked.
            modes.Clear();
            try
            {
                if ((jsonStr != null) && (jsonStr.Length > 0))
                {
                    List<string> mds = JsonConvert.DeserializeObject<List<string>>(jsonStr);
                    if (mds != null)
                    {
                        foreach (string s in mds)
                        {
                            try
                            {
                                // Enum.Parse accepts exact names and numeric strings. Names it
                                // rejects fall through to substring tests that run in order, so
                                // more specific keys must come first. "DistanceLevel" is tested
                                // before "Level", and a string containing both "Object" and
                                // "Height" maps to DistanceObject. A name that matches no key is
                                // dropped.
                                modes.Add((BravodexModes)Enum.Parse(typeof(BravodexModes), s));
                            }
                            catch (ArgumentException)
                            {
                                // backwards compatibility code for existing installed users to change from old enums to new, clean enums
                                if (s.Contains("Object"))
                                    modes.Add(BravodexModes.DistanceObject);
                                else if (s.Contains("Height"))
                                    modes.Add(BravodexModes.DistanceHeight);
                                else if (s.Contains("Area"))
                                    modes.Add(BravodexModes.DistanceArea);
                                else if (s.Contains("Gradient"))
                                    modes.Add(BravodexModes.DistanceGradient);
                                else if (s.Contains("Incline"))
                                    modes.Add(BravodexModes.DistanceIncline);
                                else if (s.Contains("Angle"))
                                    modes.Add(BravodexModes.DistanceAngle);
                                else if (s.Contains("Space"))
                                    modes.Add(BravodexModes.DistanceSpace);
                                else if (s.Contains("Thickness"))
                                    modes.Add(BravodexModes.DistanceThickness);
                                else if (s.Contains("PipeRun"))
                                    modes.Add(BravodexModes.DistancePipeRun);
                                else if (s.Contains("DistanceLevel"))
                                    modes.Add(BravodexModes.DistanceLevel);
                                else if (s.Contains("Level"))
                                    modes.Add(BravodexModes.Level);
                                else if (s.Contains("PlumbLine"))
                                    modes.Add(BravodexModes.PlumbLine);
                                else if (s.Contains("DistancePlumb"))
                                    modes.Add(BravodexModes.DistancePlumb);
                                else if (s.Contains("Box3D"))
                                    modes.Add(BravodexModes.DistanceBox3D);
                                else if (s.Contains("Circle"))
                                    modes.Add(BravodexModes.DistanceCircle);
                            }
                            catch (Exception e)
                            {
                                // Other failures for one entry are reported along with that entry
                                // and the whole JSON, and the loop continues with the next name.
                                BravodexAnalytics.HandleException("ModesTracker", "Deserialise", e, new List<string>() { "Enum.Parse(): " + s, "JSON: " + jsonStr });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // This catch covers JSON that cannot be read as a string list. The list stays
                // empty.
                BravodexAnalytics.HandleException("ModesTracker", "Deserialise", e, new List<string>() { "JSON: " + jsonStr });
            }
        }

        public string Serialize()
        {
            List<string> mds = new List<string>();
            foreach (BravodexModes mode in modes)
            {
                // Names are written in list order, so a round trip through Data keeps the order.
                mds.Add(mode.ToString());
            }
            return JsonConvert.SerializeObject(mds);
        }

        public void MarkMode(BravodexModes mode)
        {
            // Marking the same mode twice keeps a single entry.
            if (!modes.Contains(mode))
                modes.Add(mode);
        }

        public void ClearMode(BravodexModes mode)
        {
            // Only the first occurrence is removed. A duplicate loaded from JSON would stay
            // marked.
            int i = modes.IndexOf(mode);
            if (i >= 0)
                modes.RemoveAt(i);
        }

        public int Count()
        {
            return modes.Count;
        }

        public void Clear()
        {
            modes.Clear();
        }
    }
}
