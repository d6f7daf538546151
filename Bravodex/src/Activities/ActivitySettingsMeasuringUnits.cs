/*
 * Runs a portrait settings screen where the user picks the unit used for each of six measurement
 * kinds: linear, angle, area, volume, gradient and export. A row of buttons chooses the kind, and
 * its index is kept in list. Each button handler swaps the adapter's options to that kind's unit
 * list, ticks the unit saved in the shared settings object S, and updates the title, subtitle and
 * high precision warning. Tapping a row goes to M_Adapter_ItemClick, which writes the chosen unit
 * id back to S unless it is a high precision unit that is not allowed. OnResume rebuilds the
 * adapter and resets the screen to the linear list each time, and OnPause saves S and refreshes
 * the global units.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Content.PM;
using Android.Renderscripts;

using Bravodex.Classes;
using ZalleVik;
using static Bravodex.Classes.GlobalItems;

namespace Bravodex.Activities
{
	/// <summary>
	/// NoHistory drops this activity from the back stack once the user leaves it, so coming back to
	/// it creates a new instance that runs OnCreate and OnResume again.
	/// </summary>
	[Activity(Label = "ActivitySettingsMeasuringUnits", ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
	public class ActivitySettingsMeasuringUnits: AndroidX.AppCompat.App.AppCompatActivity
	{
		/// <summary>
		/// Category buttons. After a handler has run, the button matching list has the Button_BlueH
		/// background and the one it replaced is set back to Button_LightGrey.
		/// </summary>
		Button m_B_Linear, m_B_Angle, m_B_Area, m_B_Volume, m_B_Gradient, m_B_Export;
		TextView m_TV_MenuTitle, m_TV_MenuSub;
		TextView m_TV_HPWarn;
		/// <summary>
		/// m_IV_HPWarn sits with the warning text and follows the current category. The Area,
		/// Volume and Gradient icons are shown or hidden only in OnResume, and only by
		/// S.FlagUseBLE.
		/// </summary>
		ImageView m_IV_HPWarn, m_IV_HPWarnArea, m_IV_HPWarnVolume, m_IV_HPWarnGradient;
		AndroidX.RecyclerView.Widget.RecyclerView m_RV_List;
		AndroidX.RecyclerView.Widget.RecyclerView.LayoutManager m_RV_LM;

		/// <summary>
		/// Stays null until OnResume creates it, and it is rebuilt on every resume. Every click
		/// handler below dereferences it, so they rely on OnResume having run first.
		/// </summary>
		MeasuringUnitsAdapter m_Adapter = null;

		int list; // 0 = linear list; 1 = angle list; 2 = area list, 3 = volume list, 4 = gradient list, 5 = export list
		bool m_AllowHP = false; // HP = High Precision here


		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// S is the shared settings object imported from GlobalItems. When it is missing, the
			// method returns before the layout is inflated, so every view field stays null.
			if (S == null)
			{
				// Global items not set up properly - going back to SplashScreen to do this.
				UtilityClass.StartupPrep(this);
				return;
			}
			SetContentView(Resource.Layout.ActivitySettingsMeasuringUnits);
			UtilityClass.AddNavBar(this, GetString(Resource.String.Navbar_MeasurementUnits), true);

			// Bottom Button Bar
			m_B_Linear = FindViewById<Button>(Resource.Id.RB_Linear);
			m_B_Linear.Click += M_RB_Linear_Click;
			m_B_Angle = FindViewById<Button>(Resource.Id.RB_Angle);
			m_B_Angle.Click += M_RB_Angle_Click;
			m_B_Area = FindViewById<Button>(Resource.Id.RB_Area);
			m_B_Area.Click += M_RB_Area_Click;
			m_B_Volume = FindViewById<Button>(Resource.Id.RB_Volume);
			m_B_Volume.Click += M_B_Volume_Click;
			m_B_Gradient = FindViewById<Button>(Resource.Id.RB_Gradient);
			m_B_Gradient.Click += M_B_Gradient_Click;
			m_B_Export = FindViewById<Button>(Resource.Id.RB_Export);
			m_B_Export.Click += M_B_Export_Click;

			m_TV_MenuTitle = FindViewById<TextView>(Resource.Id.TV_MenuTitle);
			m_TV_MenuSub = FindViewById<TextView>(Resource.Id.TV_MenuSub);

			m_TV_HPWarn = FindViewById<TextView>(Resource.Id.TV_HPWarn);
			m_IV_HPWarn = FindViewById<ImageView>(Resource.Id.IV_HPWarn);
			m_IV_HPWarnArea = FindViewById<ImageView>(Resource.Id.IV_HPWarn_Area);
			m_IV_HPWarnVolume = FindViewById<ImageView>(Resource.Id.IV_HPWarn_Volume);
			m_IV_HPWarnGradient = FindViewById<ImageView>(Resource.Id.IV_HPWarn_Gradient);

			m_RV_List = FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.RV_LIST);
			// The list is vertical and not reversed, so rows appear in the same order as the unit
			// list they came from. M_Adapter_ItemClick relies on this when it indexes that list by
			// row position.
			m_RV_LM = new AndroidX.RecyclerView.Widget.LinearLayoutManager(this, AndroidX.RecyclerView.Widget.LinearLayoutManager.Vertical, false);
			m_RV_List.SetLayoutManager(m_RV_LM);
		}

		/// <summary>
		/// Switches the screen to export units, and does nothing if export is already shown. Export
		/// has no high precision warning, so both warning views are hidden and the warning text is
		/// left as it was.
		/// </summary>
		void M_B_Export_Click(object sender, EventArgs e)
		{
			if (list != 5)
			{
				Android.Graphics.Color unselectedColour = new Android.Graphics.Color(GetColor(Resource.Color.Button_LightGrey));
				// Sets the button of the category being left back to grey before the new button is
				// painted blue at the end.
				switch (list)
				{
					case 0:
						m_B_Linear.SetBackgroundColor(unselectedColour);
						break;
					case 1:
						m_B_Angle.SetBackgroundColor(unselectedColour);
						break;
					case 2:
						m_B_Area.SetBackgroundColor(unselectedColour);
						break;
					case 3:
						m_B_Volume.SetBackgroundColor(unselectedColour);
						break;
					case 4:
						m_B_Gradient.SetBackgroundColor(unselectedColour);
						break;
					case 5:
						m_B_Export.SetBackgroundColor(unselectedColour);
						break;
				}

				list = 5;
				var temp = Units.ListExportUnits.ConvertAll(x => (Unit)x); // Can not directly pass in with type conversion, so a new list is made.
				m_Adapter.ChangeOptions(temp);
				m_Adapter.ChangeSelected(S.UnitID_LinearExport);
				m_TV_MenuTitle.Text = GetString(Resource.String.CS_Units_Export);
				// The export id is resolved with FindLinearWithID, so the subtitle shows the
				// matching entry among the linear units.
				m_TV_MenuSub.Text = GetString(Resource.String.CS_Units_Linear_Sub) + " " + ((Unit)Units.FindLinearWithID(S.UnitID_LinearExport)).UserList;
				m_TV_HPWarn.Visibility = ViewStates.Gone;
				m_IV_HPWarn.Visibility = ViewStates.Gone;

				m_B_Export.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.Button_BlueH)));
			}
		}

		/// <summary>
		/// Switches to gradient units. Here the warning depends only on S.FlagUseBLE, not on
		/// m_AllowHP, so with BLE off it stays visible even when S.FlagHighPrecisionUnits is on.
		/// The volume and area handlers behave the same way.
		/// </summary>
		void M_B_Gradient_Click(object sender, EventArgs e)
		{
			if (list != 4)
			{
				Android.Graphics.Color unselectedColour = new Android.Graphics.Color(GetColor(Resource.Color.Button_LightGrey));
				switch (list)
				{
					case 0:
						m_B_Linear.SetBackgroundColor(unselectedColour);
						break;
					case 1:
						m_B_Angle.SetBackgroundColor(unselectedColour);
						break;
					case 2:
						m_B_Area.SetBackgroundColor(unselectedColour);
						break;
					case 3:
						m_B_Volume.SetBackgroundColor(unselectedColour);
						break;
					case 4:
						m_B_Gradient.SetBackgroundColor(unselectedColour);
						break;
					case 5:
						m_B_Export.SetBackgroundColor(unselectedColour);
						break;
				}

				list = 4;
				var temp = Units.ListGradientUnits.ConvertAll(x => (Unit)x); // Can not directly pass in with type conversion, so a new list is made.
				m_Adapter.ChangeOptions(temp);
				m_Adapter.ChangeSelected(S.UnitID_Gradient);
				m_TV_MenuTitle.Text = GetString(Resource.String.CS_Units_Gradient);
				m_TV_MenuSub.Text = GetString(Resource.String.CS_Units_Linear_Sub) + " " + ((Unit)Units.FindGradientWithID(S.UnitID_Gradient)).UserList;
				m_TV_HPWarn.Text = GetString(Resource.String.CS_Units_WarningHPGradient);
				if (S.FlagUseBLE)
				{
					// BLE measurements are always High Precision
					m_TV_HPWarn.Visibility = ViewStates.Gone;
					m_IV_HPWarn.Visibility = ViewStates.Gone;
				}
				else
				{
					m_TV_HPWarn.Visibility = ViewStates.Visible;
					m_IV_HPWarn.Visibility = ViewStates.Visible;
				}

				m_B_Gradient.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.Button_BlueH)));
			}
		}

		/// <summary>
		/// Follows the same steps as the gradient handler, using the volume list, the saved volume
		/// id and the volume warning text.
		/// </summary>
		void M_B_Volume_Click(object sender, EventArgs e)
		{
			if (list != 3)
			{
				Android.Graphics.Color unselectedColour = new Android.Graphics.Color(GetColor(Resource.Color.Button_LightGrey));
				switch (list)
				{
					case 0:
						m_B_Linear.SetBackgroundColor(unselectedColour);
						break;
					case 1:
						m_B_Angle.SetBackgroundColor(unselectedColour);
						break;
					case 2:
						m_B_Area.SetBackgroundColor(unselectedColour);
						break;
					case 3:
						m_B_Volume.SetBackgroundColor(unselectedColour);
						break;
					case 4:
						m_B_Gradient.SetBackgroundColor(unselectedColour);
						break;
					case 5:
						m_B_Export.SetBackgroundColor(unselectedColour);
						break;
				}

				list = 3;
				var temp = Units.ListVolumeUnits.ConvertAll(x => (Unit)x); // Can not directly pass in with type conversion, so a new list is made.
				m_Adapter.ChangeOptions(temp);
				m_Adapter.ChangeSelected(S.UnitID_Volume);
				m_TV_MenuTitle.Text = GetString(Resource.String.CS_Units_Volume);
				m_TV_MenuSub.Text = GetString(Resource.String.CS_Units_Linear_Sub) + " " + ((Unit)Units.FindVolumeWithID(S.UnitID_Volume)).UserList;
				m_TV_HPWarn.Text = GetString(Resource.String.CS_Units_WarningHPVolume);
				if (S.FlagUseBLE)
				{
					// BLE measurements are always High Precision
					m_TV_HPWarn.Visibility = ViewStates.Gone;
					m_IV_HPWarn.Visibility = ViewStates.Gone;
				}
				else
				{
					m_TV_HPWarn.Visibility = ViewStates.Visible;
					m_IV_HPWarn.Visibility = ViewStates.Visible;
				}

				m_B_Volume.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.Button_BlueH)));
			}
		}

		/// <summary>
		/// Follows the same steps as the gradient handler, using the area list, the saved area id
		/// and the area warning text.
		/// </summary>
		void M_RB_Area_Click(object sender, EventArgs e)
		{
			if (list != 2)
			{
				Android.Graphics.Color unselectedColour = new Android.Graphics.Color(GetColor(Resource.Color.Button_LightGrey));
				switch (list)
				{
					case 0:
						m_B_Linear.SetBackgroundColor(unselectedColour);
						break;
					case 1:
						m_B_Angle.SetBackgroundColor(unselectedColour);
						break;
					case 2:
						m_B_Area.SetBackgroundColor(unselectedColour);
						break;
					case 3:
						m_B_Volume.SetBackgroundColor(unselectedColour);
						break;
					case 4:
						m_B_Gradient.SetBackgroundColor(unselectedColour);
						break;
					case 5:
						m_B_Export.SetBackgroundColor(unselectedColour);
						break;
				}

				list = 2;
				var temp = Units.ListAreaUnits.ConvertAll(x => (Unit)x); // Can not directly pass in with type conversion, so a new list is made.
				m_Adapter.ChangeOptions(temp);
				m_Adapter.ChangeSelected(S.UnitID_Area);
				m_TV_MenuTitle.Text = GetString(Resource.String.CS_Units_Area);
				m_TV_MenuSub.Text = GetString(Resource.String.CS_Units_Linear_Sub) + " " + ((Unit)Units.FindAreaWithID(S.UnitID_Area)).UserList;
				m_TV_HPWarn.Text = GetString(Resource.String.CS_Units_WarningHPArea);
				if (S.FlagUseBLE)
				{
					// BLE measurements are always High Precision
					m_TV_HPWarn.Visibility = ViewStates.Gone;
					m_IV_HPWarn.Visibility = ViewStates.Gone;
				}
				else
				{
					m_TV_HPWarn.Visibility = ViewStates.Visible;
					m_IV_HPWarn.Visibility = ViewStates.Visible;
				}

				m_B_Area.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.Button_BlueH)));
			}
		}

		/// <summary>
		/// Switches to angle units. Unlike area, volume and gradient, the warning here follows
		/// m_AllowHP, and it reuses the linear warning text.
		/// </summary>
		void M_RB_Angle_Click(object sender, EventArgs e)
		{
			if (list != 1)
			{
				Android.Graphics.Color unselectedColour = new Android.Graphics.Color(GetColor(Resource.Color.Button_LightGrey));
				switch (list)
				{
					case 0:
						m_B_Linear.SetBackgroundColor(unselectedColour);
						break;
					case 1:
						m_B_Angle.SetBackgroundColor(unselectedColour);
						break;
					case 2:
						m_B_Area.SetBackgroundColor(unselectedColour);
						break;
					case 3:
						m_B_Volume.SetBackgroundColor(unselectedColour);
						break;
					case 4:
						m_B_Gradient.SetBackgroundColor(unselectedColour);
						break;
					case 5:
						m_B_Export.SetBackgroundColor(unselectedColour);
						break;
				}

				list = 1;
				var temp = Units.ListAngleUnits.ConvertAll(x => (Unit)x); // Can not directly pass in with type conversion, so a new list is made.
				m_Adapter.ChangeOptions(temp);
				m_Adapter.ChangeSelected(S.UnitID_Angle);
				m_TV_MenuTitle.Text = GetString(Resource.String.CS_Units_Angle);
				m_TV_MenuSub.Text = GetString(Resource.String.CS_Units_Linear_Sub) + " " + ((Unit)Units.FindAngleWithID(S.UnitID_Angle)).UserList;
				m_TV_HPWarn.Text = GetString(Resource.String.CS_Units_WarningHPLinear);
				if (m_AllowHP)
				{
					m_TV_HPWarn.Visibility = ViewStates.Gone;
					m_IV_HPWarn.Visibility = ViewStates.Gone;
				}
				else
				{
					m_TV_HPWarn.Visibility = ViewStates.Visible;
					m_IV_HPWarn.Visibility = ViewStates.Visible;
				}

				m_B_Angle.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.Button_BlueH)));
			}
		}

		/// <summary>
		/// Returns to linear units, the same state OnResume sets up. For example, with
		/// S.FlagHighPrecisionUnits false and S.FlagUseBLE false, m_AllowHP is false, so the
		/// warning text and icon are shown.
		/// </summary>
		void M_RB_Linear_Click(object sender, EventArgs e)
		{
			if (list != 0)
			{
				Android.Graphics.Color unselectedColour = new Android.Graphics.Color(GetColor(Resource.Color.Button_LightGrey));
				switch (list)
				{
					case 0:
						m_B_Linear.SetBackgroundColor(unselectedColour);
						break;
					case 1:
						m_B_Angle.SetBackgroundColor(unselectedColour);
						break;
					case 2:
						m_B_Area.SetBackgroundColor(unselectedColour);
						break;
					case 3:
						m_B_Volume.SetBackgroundColor(unselectedColour);
						break;
					case 4:
						m_B_Gradient.SetBackgroundColor(unselectedColour);
						break;
					case 5:
						m_B_Export.SetBackgroundColor(unselectedColour);
						break;
				}

				list = 0;
				var temp = Units.ListLinearUnits.ConvertAll(x => (Unit)x); // Can not directly pass in with type conversion, so a new list is made.
				m_Adapter.ChangeOptions(temp);
				m_Adapter.ChangeSelected(S.UnitID_Linear);
				m_TV_MenuTitle.Text = GetString(Resource.String.CS_Units_Linear);
				m_TV_MenuSub.Text = GetString(Resource.String.CS_Units_Linear_Sub) + " " + ((Unit)Units.FindLinearWithID(S.UnitID_Linear)).UserList;
				m_TV_HPWarn.Text = GetString(Resource.String.CS_Units_WarningHPLinear);
				if (m_AllowHP)
				{
					m_TV_HPWarn.Visibility = ViewStates.Gone;
					m_IV_HPWarn.Visibility = ViewStates.Gone;
				}
				else
				{
					m_TV_HPWarn.Visibility = ViewStates.Visible;
					m_IV_HPWarn.Visibility = ViewStates.Visible;
				}

				m_B_Linear.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.Button_BlueH)));
			}
		}

		/// <summary>
		/// Rebuilds the screen on every resume: it recomputes m_AllowHP, starts over on the linear
		/// list with a new adapter, and styles the text and buttons.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();

			// It needs to update the unit list incase the allow flag has changed (eg: turning off of support).
			m_AllowHP = S.FlagHighPrecisionUnits || S.FlagUseBLE;

			// list is reset to 0 to match the linear options given to the new adapter. The
			// category buttons' background colours are not changed here.
			list = 0;
			List<Unit> temp = Units.ListLinearUnits.ConvertAll(x => (Unit)x); // Can not directly pass in with type conversion, so a new list is made.
			// A new adapter is built on each resume so that the current m_AllowHP reaches its
			// constructor. The saved linear id is ticked at the start.
			m_Adapter = new MeasuringUnitsAdapter(this, m_AllowHP, temp, S.UnitID_Linear);
			m_Adapter.ItemClick += M_Adapter_ItemClick;
			m_RV_List.SetAdapter(m_Adapter);


			m_TV_MenuTitle.Text = GetString(Resource.String.CS_Units_Linear);
			m_TV_MenuSub.Text = GetString(Resource.String.CS_Units_Linear_Sub) + " " + ((Unit)Units.FindLinearWithID(S.UnitID_Linear)).UserList;
			m_TV_HPWarn.Text = GetString(Resource.String.CS_Units_WarningHPLinear);

			// The sizes set here are only starting values. Auto-sizing then lets the title range
			// from 14 to 22 sp in 1 sp steps to fit its view.
			m_TV_MenuTitle.TextSize = 20;
			m_TV_MenuTitle.SetTypeface(tfAvenirMedium, TypefaceStyle.Normal);
			AndroidX.Core.Widget.TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_TV_MenuTitle, 14, 22, 1, (int)Android.Util.ComplexUnitType.Sp);

			m_TV_MenuSub.TextSize = 18;
			m_TV_MenuSub.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
			AndroidX.Core.Widget.TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_TV_MenuSub, 12, 20, 1, (int)Android.Util.ComplexUnitType.Sp);

			m_TV_HPWarn.TextSize = 18;
			m_TV_HPWarn.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
			AndroidX.Core.Widget.TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_TV_HPWarn, 12, 20, 1, (int)Android.Util.ComplexUnitType.Sp);

			m_B_Linear.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
			m_B_Linear.SetTextColor(Android.Graphics.Color.Black);
			m_B_Angle.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
			m_B_Angle.SetTextColor(Android.Graphics.Color.Black);
			m_B_Area.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
			m_B_Area.SetTextColor(Android.Graphics.Color.Black);
			m_B_Volume.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
			m_B_Volume.SetTextColor(Android.Graphics.Color.Black);
			m_B_Gradient.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
			m_B_Gradient.SetTextColor(Android.Graphics.Color.Black);
			m_B_Export.SetTypeface(tfAvenirBook, TypefaceStyle.Normal);
			m_B_Export.SetTextColor(Android.Graphics.Color.Black);

			// This is the only place the export button's visibility is set, and it is only ever
			// made visible, when the 3d_points feature test passes.
			if (TestBravodexFeature("3d_points"))
				m_B_Export.Visibility = ViewStates.Visible;


			// These three icons depend only on BLE, which matches the check in the area, volume
			// and gradient handlers.
			if (S.FlagUseBLE)
			{
				// BLE measurements are always High Precision
				m_IV_HPWarnArea.Visibility = ViewStates.Gone;
				m_IV_HPWarnVolume.Visibility = ViewStates.Gone;
				m_IV_HPWarnGradient.Visibility = ViewStates.Gone;
			}
			else
			{
				m_IV_HPWarnArea.Visibility = ViewStates.Visible;
				m_IV_HPWarnVolume.Visibility = ViewStates.Visible;
				m_IV_HPWarnGradient.Visibility = ViewStates.Visible;
			}

			// The main warning starts out following m_AllowHP because the screen opens on the
			// linear list.
			if (m_AllowHP)
			{
				m_TV_HPWarn.Visibility = ViewStates.Gone;
				m_IV_HPWarn.Visibility = ViewStates.Gone;
			}
			else
			{
				m_TV_HPWarn.Visibility = ViewStates.Visible;
				m_IV_HPWarn.Visibility = ViewStates.Visible;
			}

			// Button labels can shrink as low as 9 sp so long unit-kind names fit within each
			// button.
			AndroidX.Core.Widget.TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_B_Linear, 9, 16, 1, (int)Android.Util.ComplexUnitType.Sp);
			AndroidX.Core.Widget.TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_B_Angle, 9, 16, 1, (int)Android.Util.ComplexUnitType.Sp);
			AndroidX.Core.Widget.TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_B_Area, 9, 16, 1, (int)Android.Util.ComplexUnitType.Sp);
			AndroidX.Core.Widget.TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_B_Volume, 9, 16, 1, (int)Android.Util.ComplexUnitType.Sp);
			AndroidX.Core.Widget.TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_B_Gradient, 9, 16, 1, (int)Android.Util.ComplexUnitType.Sp);
			AndroidX.Core.Widget.TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_B_Export, 9, 16, 1, (int)Android.Util.ComplexUnitType.Sp);
		}

		/// <summary>
		/// Choices are written into S as soon as they are tapped. Here they are saved and the
		/// global units refreshed each time the screen leaves the foreground, including after
		/// Finish from the home button.
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause();

			S.Save();
			GlobalItems.UnitsUpdate();
		}

		/// <summary>
		/// e is the row position reported by the view holder. It indexes the Units list for the
		/// current category directly, because the adapter holds a converted copy in the same order.
		/// A high precision unit tapped while m_AllowHP is false leaves S and the tick unchanged,
		/// while export units skip that check.
		/// </summary>
		void M_Adapter_ItemClick(object sender, int e)
		{
			int selectedID = -1;
			bool goodSelection = false;
			switch (list)
			{
				case 0:
					selectedID = ((Unit)Units.ListLinearUnits[e]).Id;
					if (m_AllowHP || !((Unit)Units.ListLinearUnits[e]).IsHighPrecision)
					{
						S.UnitID_Linear = selectedID;
						m_TV_MenuSub.Text = GetString(Resource.String.CS_Units_Linear_Sub) + " " + ((Unit)Units.ListLinearUnits[e]).UserList;
						goodSelection = true;
						// Picking a linear unit also sets the metric flag: choosing an imperial
						// unit makes S.MetricUnits false.
						S.MetricUnits = !Units.ListLinearUnits[e].IsImperial;
					}
					break;
				case 1:
					selectedID = ((Unit)Units.ListAngleUnits[e]).Id;
					if (m_AllowHP || !((Unit)Units.ListAngleUnits[e]).IsHighPrecision)
					{
						S.UnitID_Angle = selectedID;
						m_TV_MenuSub.Text = GetString(Resource.String.CS_Units_Linear_Sub) + " " + ((Unit)Units.ListAngleUnits[e]).UserList;
						goodSelection = true;
					}
					break;
				case 2:
					selectedID = ((Unit)Units.ListAreaUnits[e]).Id;
					if (m_AllowHP || !((Unit)Units.ListAreaUnits[e]).IsHighPrecision)
					{
						S.UnitID_Area = selectedID;
						m_TV_MenuSub.Text = GetString(Resource.String.CS_Units_Linear_Sub) + " " + ((Unit)Units.ListAreaUnits[e]).UserList;
						goodSelection = true;
					}
					break;
				case 3:
					selectedID = ((Unit)Units.ListVolumeUnits[e]).Id;
					if (m_AllowHP || !((Unit)Units.ListVolumeUnits[e]).IsHighPrecision)
					{
						S.UnitID_Volume = selectedID;
						m_TV_MenuSub.Text = GetString(Resource.String.CS_Units_Linear_Sub) + " " + ((Unit)Units.ListVolumeUnits[e]).UserList;
						goodSelection = true;
					}
					break;
				case 4:
					selectedID = ((Unit)Units.ListGradientUnits[e]).Id;
					if (m_AllowHP || !((Unit)Units.ListGradientUnits[e]).IsHighPrecision)
					{
						S.UnitID_Gradient = selectedID;
						m_TV_MenuSub.Text = GetString(Resource.String.CS_Units_Linear_Sub) + " " + ((Unit)Units.ListGradientUnits[e]).UserList;
						goodSelection = true;
					}
					break;
				case 5:
					selectedID = ((Unit)Units.ListExportUnits[e]).Id;
					S.UnitID_LinearExport = selectedID;
					m_TV_MenuSub.Text = GetString(Resource.String.CS_Units_Linear_Sub) + " " + ((Unit)Units.ListExportUnits[e]).UserList;
					goodSelection = true;
					break;
			}

			// The tick moves only after a choice has been stored, which keeps the list display in
			// step with S.
			if (goodSelection)
			{
				m_Adapter.ChangeSelected(selectedID);
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			bool ret = false;

			// Only the toolbar's home button is handled. Finish leads to OnPause, which saves the
			// settings, and any other item returns false.
			if (item.ItemId == Android.Resource.Id.Home)
			{
				Finish();
				ret = true;
			}

			return ret;
		}
	}

	/// <summary>
	/// Holds the views of one unit row. SetSelected and SetWarning show or hide its tick and
	/// warning icons.
	/// </summary>
	class MeasuringUnitItemViewHolder: AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
	{
		public TextView ItemText { get; private set; }
		public ImageView Tick { get; private set; }
		public ImageView Warn { get; private set; }

		Context context;
		global::Android.Views.View m_view;

		/// <summary>
		/// Invisible rather than Gone keeps the icon's space in the row, so the text does not shift
		/// when the tick moves.
		/// </summary>
		public void SetSelected(bool selected = true)
		{
			if (selected)
				Tick.Visibility = ViewStates.Visible;
			else
				Tick.Visibility = ViewStates.Invisible;
		}

		public void SetWarning(bool warn = true)
		{
			if (warn)
				Warn.Visibility = ViewStates.Visible;
			else
				Warn.Visibility = ViewStates.Invisible;
		}

		/// <summary>
		/// listener receives the tapped row's position. The views are found and the text styled
		/// once per holder, not on every bind.
		/// </summary>
		public MeasuringUnitItemViewHolder(global::Android.Views.View itemView, Context context, Action<int> listener) : base(itemView)
		{
			this.context = context;
			m_view = itemView;
			ItemText = itemView.FindViewById<TextView>(Resource.Id.TV_ViewMSA_Item);
			Tick = itemView.FindViewById<ImageView>(Resource.Id.IV_MSASelected);
			Warn = itemView.FindViewById<ImageView>(Resource.Id.IV_MSAWarn);

			ItemText.TextSize = 18;
			ItemText.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
			AndroidX.Core.Widget.TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(ItemText, 12, 20, 1, (int)Android.Util.ComplexUnitType.Sp);


			// LayoutPosition is read when the tap happens rather than at construction, so a
			// recycled holder reports the row it currently shows.
			itemView.Click += (sender, e) => listener(base.LayoutPosition);
		}

	}
}
