/*
 * Collects a support question and a category from the user, then hands an email with diagnostic
 * attachments to the system chooser. OnCreate builds two parallel category lists: fixed English
 * labels go in the email body and localized strings go on the button. It also restores the chosen
 * index from saved state or from GlobalItems.SupportCategory. Tapping Send first checks that a
 * category and a question exist. WaitOnGeneratingDebugData then either sends at once or shows a
 * cancellable busy dialog while a timer polls two global ready flags. SendSupportEmail builds the
 * body and attaches whichever support files exist through a FileProvider.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Core.Content.PM;
using Java.IO;
using Bravodex.Classes;
using BravaFen;

namespace Bravodex.Activities
{
	/// <summary>
	/// NoHistory keeps this activity off the back stack, so returning from the email app does not
	/// come back to this screen.
	/// </summary>
	[Activity(Label = "ActivitySupportRequest", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true, WindowSoftInputMode = SoftInput.StateAlwaysVisible)]
	public class ActivitySupportRequest : AndroidX.AppCompat.App.AppCompatActivity
	{

		private Button m_B_Category;
		private Button m_B_SendEmail;
		private EditText m_ET_Question;

		/// <summary>
		/// Shared index into both category lists and the radio handlers; -1 means no category is
		/// chosen, and Send then opens the picker instead of sending.
		/// </summary>
		private int m_Category = 0;
		/// <summary>
		/// English label of the chosen category, written into the email body; set to "N/A" when no
		/// valid category is preset.
		/// </summary>
		private string m_CatString;

		/// <summary>
		/// Localized labels shown on the category button. This list and m_Categories_Local must
		/// stay the same length and order, because indexes 0 to 6 are shared with the radio button
		/// handlers.
		/// </summary>
		List<string> m_Categories;
		List<string> m_Categories_Local;

		/// <summary>
		/// Besides being shown, this field acts as the cancel signal for the polling timer: once it
		/// is null, the timer stops without sending.
		/// </summary>
		private AndroidX.AppCompat.App.AlertDialog mBusyDialog;

		Android.Views.InputMethods.InputMethodManager m_imm;

		protected override void OnCreate(Bundle savedInstanceState)
		{

			base.OnCreate(savedInstanceState);

			// When GlobalItems.S is not set, startup is handed to UtilityClass.StartupPrep and
			// none of the views or handlers below are wired.
			if (GlobalItems.S == null)
			{
				UtilityClass.StartupPrep(this);
				return;
			}

			m_imm = (Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);

			// Writes the current GlobalItems settings under the settings file name;
			// SendSupportEmail later attaches a file with this same name if it exists.
			UtilityClass.SaveData(GlobalItems.ToString(true), UtilityClass.MeasureSettingsFileName, this);

			SetContentView(Resource.Layout.activity_support_request);

			UtilityClass.AddNavBar(this, GetString(Resource.String.NavDrawerContactUs), FlagShowNavHome: true);

			m_B_Category = (Button)FindViewById(Resource.Id.buttonCategory);
			m_B_SendEmail = (Button)FindViewById(Resource.Id.buttonSendEmail);

			m_ET_Question = FindViewById<EditText>(Resource.Id.editTextQuestion);
			// Tapping the layout background drops focus from the question box and hides the
			// keyboard; any failure is ignored.
			FindViewById<LinearLayout>(Resource.Id.linearLayoutRoot).Click += ((s, e) =>
															   {
																   try
																   {
																	   m_ET_Question.ClearFocus();
																	   m_imm.HideSoftInputFromWindow(m_ET_Question.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
																   }
																   catch (Exception) { }
															   });

			m_B_Category.Click += M_B_Category_Click;
			m_B_SendEmail.Click += M_B_SendEmail_Click;

			m_Categories_Local = new List<string>();
			m_Categories = new List<string>();

			//Thi list needs to be synchronised with the layout - unfortunately we cannot get these from resources

			m_Categories_Local.Add("Last Measurement");
			m_Categories_Local.Add("Accuracy");
			m_Categories_Local.Add("Bravodex ONE device");
			m_Categories_Local.Add("Exporting measurements");
			m_Categories_Local.Add("Subscription");
			m_Categories_Local.Add("Suggestion");
			m_Categories_Local.Add("Other");

			m_Categories.Add(GetString(Resource.String.Documentation_HeaderLastMeasurement));
			m_Categories.Add(GetString(Resource.String.Documentation_HeaderAccuracy));
			m_Categories.Add(GetString(Resource.String.Documentation_MenuItemBravodexONE));
			m_Categories.Add(GetString(Resource.String.Documentation_HeaderExporting));
			m_Categories.Add(GetString(Resource.String.Documentation_HeaderSubscription));
			m_Categories.Add(GetString(Resource.String.Documentation_HeaderSuggestion));
			m_Categories.Add(GetString(Resource.String.Documentation_MenuItemOther));

			// A preset from another screen is taken from GlobalItems.SupportCategory, but a
			// "Category" key in saved instance state takes precedence.
			int incomingCategory = GlobalItems.SupportCategory;

			if (savedInstanceState != null)
			{
				if (savedInstanceState.ContainsKey("Category"))
				{
					incomingCategory = savedInstanceState.GetInt("Category");
				}
			}

			// An out-of-range index such as -1 or 7 leaves the button with its layout text. For
			// example, 3 stores "Exporting measurements" for the body and puts the localized
			// exporting header plus " > " on the button.
			if (incomingCategory < 0 || incomingCategory >= m_Categories.Count)
			{
				this.m_Category = -1;
				this.m_CatString = "N/A";
			}
			else
			{
				this.m_Category = incomingCategory;
				this.m_CatString = m_Categories_Local[incomingCategory];
				this.m_B_Category.Text = m_Categories[incomingCategory] + " > ";
			}
		}

		protected override void OnPause()
		{

			base.OnPause();

			// Clears the preset so that a later visit without one starts with no category chosen.
			GlobalItems.SupportCategory = -1;

		}

		private void M_B_SendEmail_Click(object sender, EventArgs e)
		{

			m_ET_Question.ClearFocus();

			// With no category chosen, the picker opens instead, and the user has to tap Send
			// again afterwards.
			if(m_Category < 0)
			{
				M_B_Category_Click(sender, e);
				return;
			}

			// An empty question does not send; the box is focused and the keyboard is shown
			// instead.
			if(m_ET_Question.Text.Length == 0)
			{

				m_ET_Question.RequestFocus();
				((Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService)).ShowSoftInput(m_ET_Question, Android.Views.InputMethods.ShowFlags.Implicit);
				return;
			}

			WaitOnGeneratingDebugData();

		}

		private void M_B_Category_Click(object sender, EventArgs e)
		{

			m_ET_Question.ClearFocus();

			try
			{
				m_imm.HideSoftInputFromWindow(m_ET_Question.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
			}
			catch (Exception) { }

			// Declared before the handlers so that each click lambda captures this variable, which
			// is assigned at Create below; a radio button can only be clicked after Show, so by
			// then it refers to the dialog.
			AndroidX.AppCompat.App.AlertDialog popup = null;

			AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
			View view = LayoutInflater.Inflate(Resource.Layout.dialog_support_request, null);
			builder.SetView(view);


			// Each radio handler stores its index, the English label and the localized button
			// text, then closes the picker. The hard-coded indexes must match the order of the two
			// lists.
			RadioButton rbdLastMeasurement = view.FindViewById<RadioButton>(Resource.Id.radioButtonLastMeasurement);
			rbdLastMeasurement.Checked = false;

			rbdLastMeasurement.Click += ((s, e1) =>
			{
				m_Category = 0;
				m_CatString = m_Categories_Local[0];
				m_B_Category.Text = m_Categories[0] + " > ";
				try
				{
					popup.Cancel();
					popup = null;
				}
				catch (Exception) { }

			});

			RadioButton rbdAccuracy = view.FindViewById<RadioButton>(Resource.Id.radioButtonAccuracy);
			rbdAccuracy.Checked = false;

			rbdAccuracy.Click += ((s, e1) =>
			{
				m_Category = 1;
				m_CatString = m_Categories_Local[1];
				m_B_Category.Text = m_Categories[1] + " > ";
				try
				{
					popup.Cancel();
					popup = null;
				}
				catch (Exception) { }

			});


			RadioButton rbdBravodexONE = view.FindViewById<RadioButton>(Resource.Id.radioButtonBravodexONE);
			rbdBravodexONE.Checked = false;

			rbdBravodexONE.Click += ((s, e1) =>
			{
				m_Category = 2;
				m_CatString = m_Categories_Local[2];
				m_B_Category.Text = m_Categories[2] + " > ";
				try
				{
					popup.Cancel();
					popup = null;
				}
				catch (Exception) { }

			});

			RadioButton rbdExporting = view.FindViewById<RadioButton>(Resource.Id.radioButtonExporting);
			rbdExporting.Checked = false;

			rbdExporting.Click += ((s, e1) =>
			{
				m_Category = 3;
				m_CatString = m_Categories_Local[3];
				m_B_Category.Text = m_Categories[3] + " > ";
				try
				{
					popup.Cancel();
					popup = null;
				}
				catch (Exception) { }

			});

			RadioButton rbdSubscription = view.FindViewById<RadioButton>(Resource.Id.radioButtonSubscription);
			rbdSubscription.Checked = false;

			rbdSubscription.Click += ((s, e1) =>
			{
				m_Category = 4;
				m_CatString = m_Categories_Local[4];
				m_B_Category.Text = m_Categories[4] + " > ";
				try
				{
					popup.Cancel();
					popup = null;
				}
				catch (Exception) { }

			});

			RadioButton rbdFeatureRequest = view.FindViewById<RadioButton>(Resource.Id.radioButtonFeatureRequest);
			rbdFeatureRequest.Checked = false;

			rbdFeatureRequest.Click += ((s, e1) =>
			{
				m_Category = 5;
				m_CatString = m_Categories_Local[5];
				m_B_Category.Text = m_Categories[5] + " > ";
				try
				{
					popup.Cancel();
					popup = null;
				}
				catch (Exception) { }

			});

			RadioButton rbdOther = view.FindViewById<RadioButton>(Resource.Id.radioButtonOther);
			rbdOther.Checked = false;

			rbdOther.Click += ((s, e1) =>
			{
				m_Category = 6;
				m_CatString = m_Categories_Local[6];
				m_B_Category.Text = m_Categories[6] + " > ";
				try
				{
					popup.Cancel();
					popup = null;
				}
				catch (Exception) { }

			});

			// Cancel closes the picker and keeps whatever category was already chosen.
			builder.SetNegativeButton(Resource.String.Cancel, (s, ea) => { });

			popup = builder.Create();

			popup.Show();

		}

		/// <summary>
		/// Wait for the debug data and settings files to be ready. Start a timer to mitigate the risk of the delegates not being invoked.
		/// The timer counts down 120/4 = 30 seconds and then sends the email anyway; the busy dialog offers the chance to cancel.
		/// </summary>
		private void WaitOnGeneratingDebugData()
		{

			//Dismiss the keyboard
			try
			{
				m_imm.HideSoftInputFromWindow(m_ET_Question.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
			}
			catch (Exception) { }

			// Waits only while either the debug data file or the debug settings file is not yet
			// flagged ready.
			if (!GlobalItems.FlagDebugDataFileReady || !GlobalItems.FlagDebugSettingsFileReady)
			{

				//Offer the user the ability to cancel

				AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
				View view = LayoutInflater.Inflate(Resource.Layout.dialog_busy, null);

				builder.SetView(view);
				// Cancel nulls mBusyDialog, so the next timer tick stops the timer, and then
				// finishes the activity without sending.
				builder.SetNegativeButton(Resource.String.Cancel, (s, ea) =>
				{
					mBusyDialog.Cancel();
					mBusyDialog = null;
					Finish();
				});

				mBusyDialog = builder.Create();

				mBusyDialog.Show();

				//Replace with a timer to prevent the busy message remaing permanently

				int timeout = 120;

				// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the
				// dialog and the send are posted with RunOnUiThread. It ticks every 250 ms, so 120
				// ticks last 30 s.
				System.Timers.Timer timer = new System.Timers.Timer();

				timer.Interval = 250;

				timer.Elapsed += ((s, e) =>
				{
					timeout--;

					if (mBusyDialog == null)
					{
						timer?.Stop();
						timer = null;
						return;
					}

					// Sends when both flags are ready or when the countdown reaches 0. After a
					// timeout, any support file that does not exist yet is simply not attached.
					if((GlobalItems.FlagDebugDataFileReady && GlobalItems.FlagDebugSettingsFileReady) || timeout <= 0)
					{
						timer.Stop();
						timer = null;

						RunOnUiThread(() =>
						{
							// Checked again on the UI thread because Cancel can null the dialog
							// between the tick and this posted action running; that check prevents
							// a send after cancelling.
							if(mBusyDialog != null)
							{
							mBusyDialog.Cancel();
							mBusyDialog = null;
							SendSupportEmail();
							}
						});
					}
				});

				timer.Start();

			}
			else
			{ //We can get on & send straight away

				SendSupportEmail();
			}

		}


		private void SendSupportEmail()
        {

			// ActionSendMultiple is used because the attachments are passed as a list in
			// ExtraStream.
			Intent email = new Intent(Intent.ActionSendMultiple);

			email.PutExtra(Intent.ExtraEmail, new string[] { GetString(Resource.String.BravodexSupportEmailAddress) });

			// The user's address is copied only when one is set.
			if (!string.IsNullOrEmpty(GlobalItems.S.UserEmail))
			{
				email.PutExtra(Intent.ExtraCc, new string[] { GlobalItems.S.UserEmail });
			}

			string s1 = GetString(Resource.String.EmailSubjectHeadder);

			email.PutExtra(Intent.ExtraSubject, s1);

			string eb = string.Empty;

			// Builds a version line of the form versionName + "b" + long version code; for
			// example, 2.1 and 57 give "Android 2.1b57".
			eb += "Bravodex app: Android " +
								Android.App.Application.Context.PackageManager.GetPackageInfo(
																Android.App.Application.Context.PackageName, 0).VersionName +
																"b" +
																AndroidX.Core.Content.PM.PackageInfoCompat.GetLongVersionCode(PackageManager.GetPackageInfo(PackageName, 0));

			eb += "\r\n";
			eb += "User: ";
			// The user's name and email are included only when UserID_DB is positive; otherwise
			// the line reads "User: N/A".
			if (GlobalItems.S.UserID_DB > 0)
			{
				eb += GlobalItems.S.UserFirstName + "\r\n" + GlobalItems.S.UserEmail;
			}
			else
			{
				eb += "N/A";
			}

			eb += "\r\n";
			// For example, choosing Accuracy gives "Needs help with: Accuracy (1)".
			eb += "Needs help with: " + m_CatString + " (" + m_Category.ToString() + ")";
			eb += "\r\n";
			eb += "\r\n";
			eb += "========================";
			eb += "\r\n";
			eb += m_ET_Question.Text;
			eb += "\r\n";
			eb += "========================";
			eb += "\r\n";
			eb += "\r\n";

			email.PutExtra(Intent.ExtraText, eb);

			// The message/rfc822 type narrows the chooser to apps that handle email messages.
			email.SetType("message/rfc822");

			var uriList = new List<Android.OS.IParcelable>();

			// Data, calibration and settings files are looked up in the Support folder under
			// FilesDir, and each is attached only if it exists. The authority PackageName +
			// ".fileprovider" must match the FileProvider declared for the app.
			string folderPath = System.IO.Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "Support");

			File fileData = new File(System.IO.Path.Combine(folderPath, UtilityClass.MeasureDataFileName));
			if (fileData.Exists())
			{
				fileData.SetReadable(true, true);
				global::Android.Net.Uri contentUri = FileProvider.GetUriForFile(this, this.PackageName + ".fileprovider", fileData);
				uriList.Add(contentUri);
			}

			// The 3D export file is attached from its full stored path, not from the Support
			// folder, and only when a path is set and the file exists.
			if (!string.IsNullOrEmpty(GlobalItems.FilenameExport3D))
			{
				File fileCSV = new File(GlobalItems.FilenameExport3D);
				if (fileCSV.Exists())
				{
					fileCSV.SetReadable(true, true);
					global::Android.Net.Uri contentUri = FileProvider.GetUriForFile(this, this.PackageName + ".fileprovider", fileCSV);
					uriList.Add(contentUri);
				}
			}

			File fileCalibration = new File(System.IO.Path.Combine(folderPath, UtilityClass.MeasureCalFileName));
			if (fileCalibration.Exists())
			{
				fileCalibration.SetReadable(true, true);
				global::Android.Net.Uri contentUri = FileProvider.GetUriForFile(this, this.PackageName + ".fileprovider", fileCalibration);
				uriList.Add(contentUri);
			}

			File fileSettings = new File(System.IO.Path.Combine(folderPath, UtilityClass.MeasureSettingsFileName));
			if (fileSettings.Exists())
			{
				fileSettings.SetReadable(true, true);
				global::Android.Net.Uri contentUri = FileProvider.GetUriForFile(this, this.PackageName + ".fileprovider", fileSettings);
				uriList.Add(contentUri);
			}

			email.PutParcelableArrayListExtra(Intent.ExtraStream, uriList);

			// Lets the app chosen to receive the intent read the attached content URIs.
			email.SetFlags(ActivityFlags.GrantReadUriPermission);

			this.StartActivity(Intent.CreateChooser(email, GetString(Resource.String.EmailMessageHeader)));

		}

		/// <summary>
		/// The toolbar home button finishes the activity; every other item returns false so it is
		/// handled elsewhere.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{

			bool result = false;

			if (item.ItemId == Android.Resource.Id.Home)
			{
				Finish();
				result = true;
			}

			return result;

		}

	}
}
