/*
 * Holds a module's identity, credentials and parsed software version. A list of modules is stored
 * as JSON in the app's private shared preferences under "BravodexModules". Import replaces the
 * list's contents with the saved entries, and Export overwrites the saved string with the current
 * list. FindModule returns the first entry matching a serial number, and optionally a MAC as well.
 */
using Android.Content;
using Android.Util;
using Bravodex.Classes;
using Bravodex.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bravodex.Model
{
  



	class BravodexModule
	{


		public string SerialNumber { get; set; }
		public string MAC { get; set; }
		public string Password { get; set; }
		public string Name { get; set; }


		public DateTime LastValidation { get; set; }

		public bool Borrowed { get; set; }

		public int ModuleID { get; set; }

		public bool selected;


		/// <summary>
		/// The module bravodex software Major version.
		/// 1.0 Would be "1"
		/// </summary>
		public int VersionMajor { get; set; }

		/// <summary>
		/// The module bravodex sofware minor version.
		/// 1.0 Would be a "0"
		/// 2.2 Would be a "2"
		/// 1.20 Would be a "20"
		/// 1.2.1 Would be a "2" 
		/// </summary>
		public int VersionMinor { get; set; }

		public bool UseFloatFormat { get; set; }

		/// <summary>
		/// Reads the first two dot-separated parts, so "1.20.3" gives major 1 and minor 20, which
		/// turns float format on. A part that fails to parse becomes 0. A string with no dot throws
		/// inside the try, which logs it and leaves both numbers unchanged.
		/// </summary>
		public void SetVersion(string version)
        {
			Log.Debug("BravodexModule", "SetVersion: " + version);
			if (version.Contains("N/A"))
			{
				VersionMajor = 0;
				VersionMinor = 0;
				UseFloatFormat = false;
				return;
			}

			try
			{
				int major = 0;
				int minor = 0;

				var split = version.Split('.');
				Int32.TryParse(split[0], out major);
				Int32.TryParse(split[1], out minor);

				VersionMajor = major;
				VersionMinor = minor;
			}
			catch (Exception e)
			{
				Log.Debug("BravodexModule", "SetVersion: Exception: " + e.ToString());
            }

			// Minor versions 12 through 15 keep the previous UseFloatFormat value.
			if (VersionMinor >= 16)
				UseFloatFormat = true;
			else if (VersionMinor <= 11)
				UseFloatFormat = false;

		}

	}

	static class BravodexModuleExtensions
	{
		public static void Import(this List<BravodexModule> list)
		{
			// Load the saved modules.
			try
			{
				// Clearing first means an exception partway through leaves only the entries added
				// so far.
				list.Clear();

				var data = Android.App.Application.Context.GetSharedPreferences(Android.App.Application.Context.PackageName, FileCreationMode.Private).GetString("BravodexModules", string.Empty);

				if (!String.IsNullOrEmpty(data))
				{
					var active_modules = JsonConvert.DeserializeObject<List<BravodexModule>>(data);
					foreach (var m in active_modules)
					{
						// A missing LastValidation deserializes to year 1, so that entry is
						// dropped.
						if (m.LastValidation.Year >= 2019)
						{
							list.Add(m);
						}
					}
				}


			}
			catch (Exception e)
			{
                BravodexAnalytics.HandleException("BravodexModule", "Import", e, null);
			}

		}

		public static void Export(this List<BravodexModule> list)
		{
			var jsonString = JsonConvert.SerializeObject(list);


			ISharedPreferencesEditor editor = Android.App.Application.Context.GetSharedPreferences(Android.App.Application.Context.PackageName, FileCreationMode.Private).Edit();
			editor.PutString("BravodexModules", jsonString);
			// Commit writes synchronously and replaces the whole stored list.
			editor.Commit();

		}

		public static string GetJsonString(this List<BravodexModule> list)
		{
			return JsonConvert.SerializeObject(list);
		}

		/// <summary>
		/// Find a module based on serial number, and mac.
		/// </summary>
		public static BravodexModule FindModule(this List<BravodexModule> list, string serialNumber, string mac)
		{
			// Returns null when nothing matches. The comparison is ordinal and case-sensitive, and
			// an entry with a null SerialNumber or MAC throws.
			return list.Find(m => m.SerialNumber.Equals(serialNumber) && m.MAC.Equals(mac));
		}

		/// <summary>
		/// Find a module based on serial number.
		/// </summary>
		public static BravodexModule FindModule(this List<BravodexModule> list, string serialNumber)
		{
			return list.Find(m => m.SerialNumber.Equals(serialNumber));
		}
	}
}
