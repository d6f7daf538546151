/*
 * Wraps Android's LocationManager to get a single location fix and then reverse-geocode it to an
 * address. StartGPS checks the fine-location permission and obtains the manager. If there has been
 * no fix in the last hour, it registers this object as listener on the first enabled fine-accuracy
 * provider and seeds Location with that provider's last known location. When OnLocationChanged, or
 * OnStatusChanged reporting a provider as unavailable, supplies a fix, the handler records the
 * time, unregisters, raises GPSFix and calls StartCountryLookup. StartCountryLookup runs Geocoder
 * on a background task and raises CountryFix with the first address found.
 */
using System;

using Android.Content;
using Android.Locations;
using Android.App;
using System.Linq;
using System.Collections.Generic;
using AndroidX.AppCompat.App;
using Uri = Android.Net.Uri;
using Intent = Android.Content.Intent;

namespace Bravodex.Classes
{
	class LocationHandler : Java.Lang.Object, ILocationListener
	{
		LocationManager m_LM = null;
		/// <summary>
		/// Starts as DateTime.MinValue, so the first StartGPS that obtains a manager sees far more
		/// than 3600 seconds elapsed and asks for updates.
		/// </summary>
		DateTime m_LastFixTime;

		public event EventHandler<Location> GPSFix;
		public event EventHandler<Address> CountryFix;

		/// <summary>
		/// Saved by StartGPS and reused by the listener callbacks to start the geocoder, because
		/// those callbacks receive no context of their own.
		/// </summary>
		Context m_C;

		/// <summary>
		/// Public fields written from more than one place: Location by StartGPS and the listener
		/// callbacks, Address by the geocoding task's thread.
		/// </summary>
		public Location         Location;
		public Address          Address;

		/// <summary>
		/// Check if the location/GPS system is enabled
		/// </summary>
		/// <returns>True,False or Null if unable to determine</returns>
		public bool? IsLocationEnabled()
		{
			///**** Location/GPS Check ****
			bool? bl = null;
			// Returns null while no LocationManager has been obtained, that is, before a
			// successful StartGPS. Below Android 9 (API 28) the setting cannot be read, so it is
			// reported as true.
			if (m_LM != null)
			{
				if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.P)
				{
					//GPS enabled on the phone? - only available on newer API's
					bl = m_LM.IsLocationEnabled;
				}
				else
					bl = true;
			}

			return bl;
		}

		/// <summary>
		/// Request GPS/Location of phone be enabled
		/// </summary>
		/// <param name="activity">parent activity</param>
		public void RequestLocationServiceEnable( Activity activity )
		{
			var alertDialog = new AndroidX.AppCompat.App.AlertDialog.Builder( activity);
			alertDialog.SetTitle( Resource.String.gpstitle );
			alertDialog.SetMessage(Resource.String.gpsmessage);
			// The positive button opens the system location settings, the neutral button opens the
			// help page, and the negative button finishes the calling activity.
			alertDialog.SetPositiveButton(Resource.String.gpssettings, delegate 
			{
				var intent = new Android.Content.Intent(Android.Provider.Settings.ActionLocationSourceSettings);
				activity.StartActivity(intent);
			});
			alertDialog.SetNeutralButton(Resource.String.readmore, delegate
			{
				UtilityClass.OpenURL(activity, activity.GetString(Resource.String.helpurlloc));			
			});
			alertDialog.SetNegativeButton(Resource.String.cancel, delegate
			{
				activity.Finish();
			});
			// Not cancelable, so back or a touch outside the dialog does not dismiss it; the user
			// must pick one of the three buttons.
			alertDialog.SetCancelable(false);
			alertDialog.Show();
		}

		/// <summary>
		/// Get details and status of the location system
		/// </summary>
		/// <returns></returns>
		public string GetLocationInfo()
		{
			string s = "";

			try
			{
				// When the manager is missing, that line has no CRLF, so the LastFixTime text
				// continues on the same line.
				if (m_LM != null)
				{
					if ( Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.P )
					    s += "Location Enabled: " + m_LM.IsLocationEnabled.ToString() + "\r\n";
					else
						s += "Location Enabled: Unknown - Android version too old" + "\r\n";

				}
				else
					s += "Location Manager is NULL!";

				// Before any fix this prints DateTime.MinValue in invariant format.
				s += "LastFixTime: " + m_LastFixTime.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\r\n";

				if (Location != null)
				{
					s += "Lat: " + Location.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\r\n"; ;
					s += "Long: " + Location.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\r\n"; ;
					s += "Alt: " + Location.Altitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\r\n"; ;
				}
				else
				{
					s += "GPS Location not available\r\n";
				}

				if (Address != null)
				{
					s += "Country: " + ( Address.CountryCode ?? "Not available") + "\r\n";
					s += "PostalCode: " + (Address.PostalCode ?? "Not available") + "\r\n";
				}
				else
				{
					s += "Address not available\r\n";
				}

			}
			catch (Exception e)
			{
				BravodexAnalytics.HandleException("LocationHandler", "GetLocationInfo", e);
			}

			// Added even after an exception, so callers get the partial text followed by a blank
			// separator.
			s += "\r\n\r\n";

			return s;
		}

		/// <summary>
		/// Start the Location/GPS services on the phone
		/// </summary>
		/// <param name="context">caller context</param>
		/// <returns></returns>
		public bool StartGPS(Context context)
		{
			bool bl = false;

			m_C = context;

			// m_C is stored before this check, so it is set even when permission is missing and
			// false is returned.
			if (context.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
			{
				return bl;
			}

			//**** Location Manager ****
			if (m_LM == null)
			{
				try
				{
					m_LM = (LocationManager)context.GetSystemService(Context.LocationService);
				}
				catch (Exception e)
				{
					BravodexAnalytics.HandleException("LocationHandler", "StartGPS(): m_LM == null", e);
				}
			}
			
			if (m_LM != null)
			{
				// A fix within the last hour skips a new request. For example, if the last fix was
				// 20 minutes ago, the result is true only when Location is already set, and the
				// provider is not contacted.
				if (DateTime.Now.Subtract(m_LastFixTime).TotalSeconds > 3600.0)
				{
					try
					{
						Criteria crit = new Criteria();
						crit.Accuracy = Accuracy.Fine; ;
						// Only enabled providers (the second argument is true) that meet fine
						// accuracy are listed. The first one is used, and an empty list leaves the
						// result false.
						IList<string> lProv = m_LM.GetProviders(crit, true);

						string sProv = "";
						if (lProv.Any())
						{
							sProv = lProv.First();
							// A minimum time of 0 ms and a minimum distance of 0 m mean the first
							// update arrives as soon as the provider has one; the callbacks
							// unregister after it.
							m_LM.RequestLocationUpdates(sProv, 0, 0, this);
							bl = true;
						
							//start off with the last known location - means subsequent measurements will come much faster
							Location = m_LM.GetLastKnownLocation(sProv);
						}
					}
					catch (Exception e)
					{
						BravodexAnalytics.HandleException("LocationHandler", "StartGPS(): m_LM == null", e);
					}
				}
				else if (Location != null)
					bl = true;
			}

			return bl;
		}

		/// <summary>
		/// Look-up the country code for current or latest location
		/// </summary>
		/// <param name="context">caller context</param>
		/// <returns></returns>
		public bool StartCountryLookup(Context context)
		{
			bool bl = false;

			if (Location != null)
			{
				new System.Threading.Tasks.Task(() =>
				{
					try
					{
						Geocoder gc = new Geocoder(context);

						// Reads the Location field when the task runs, not when it was queued. Up
						// to two results are requested and the first is used; with none found,
						// nothing is assigned or raised.
						Address address = gc.GetFromLocation(Location.Latitude, Location.Longitude, 2).FirstOrDefault();

						if (address != null)
						{
							Address = address;
							// Raised on the background task's thread rather than the caller's.
							this.CountryFix?.Invoke(this, Address);
						}
						

					}
					catch (Exception e)
					{
						BravodexAnalytics.HandleException("LocationHandler", "ReverseGeocodeCurrentLocation", e);
					}
				}).Start();
			}

			return bl;
		}


		#region Destructor

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Each clean-up step has its own try, so a failure here, such as a null m_LM,
				// still lets the later steps and base.Dispose run.
				m_LM.RemoveUpdates(this);
				m_LM.Dispose();
				m_LM = null;
			}
			catch (Exception e)
			{
				BravodexAnalytics.HandleException("LocationHandler", "Dispose1", e);
			}

			try
			{
				this.CountryFix = null;
				this.GPSFix = null;
			}
			catch (Exception e)
			{
				BravodexAnalytics.HandleException("LocationHandler", "Dispose2", e);
			}

			try
			{
				Location = null;
			}
			catch (Exception e)
			{
				BravodexAnalytics.HandleException("LocationHandler", "Dispose3", e);
			}


			base.Dispose(disposing);
		}
		#endregion


		#region ILocationListener

		public void OnLocationChanged(Location location)
		{
			// Assigned before the null check, so a null location clears the field.
			this.Location=location;

			if (location != null)
			{
				try
				{
					m_LastFixTime = DateTime.Now;
					// Unregistering after the first fix makes each request one-shot; StartGPS must
					// run again to get another fix, and it only asks again once an hour has
					// passed.
					m_LM.RemoveUpdates(this);

					GPSFix?.Invoke(this, Location);

					//Start search for country/state
					StartCountryLookup(m_C);
				}
				catch (Exception e)
				{
					BravodexAnalytics.HandleException("LocationHandler", "OnLocationChanged", e);
				}
			}
		}

		public void OnProviderDisabled(string provider)
		{
		}

		public void OnProviderEnabled(string provider)
		{
		}

		public void OnStatusChanged(string provider, [Android.Runtime.GeneratedEnum] Availability status, Android.OS.Bundle extras)
		{
			// When a provider reports it is not available, its last known location, if any, is
			// handled exactly like a fresh fix.
			if (status != Availability.Available)
			{
				try
				{
					Location location = m_LM.GetLastKnownLocation(provider);
					if (location != null)
					{
						Location = location;
						m_LastFixTime = DateTime.Now;

						m_LM.RemoveUpdates(this);

						GPSFix?.Invoke(this, Location);

						//Start search for country/state
						StartCountryLookup(m_C);

					}
				}
				catch (Exception e)
				{
					BravodexAnalytics.HandleException("LocationHandler", "OnStatusChanged", e);
				}
			}
		}

		#endregion
	}
}
