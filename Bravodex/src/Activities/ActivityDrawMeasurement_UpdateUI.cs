/*
 * Keeps the measurement screen's buttons, instruction text and timer bar in step with the state
 * held by vmDM, and answers its events and the user's button and guide taps. Each event handler
 * hands its work to RunOnUiThread before touching views, and most of them end by calling
 * UpdateResult, UpdateUI and, where the drawing changed, invalidating skiaCanvas. UpdateUI derives
 * every visibility, colour and label from vmDM flags and GlobalItems settings, then lets a guide
 * override force a fixed layout on top. The guide handlers step through _guideSteps and close the
 * guide when the index runs off either end.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Graphics.Drawable;

using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Snackbar;

using SkiaSharp;
using SkiaSharp.Views.Android;

using Bravodex.Classes;
using Bravodex.Views;

using BravaFen;

using ZalleVik;


namespace Bravodex.Activities
{
	public partial class ActivityDrawMeasurement : AppCompatActivity
	{
		/// <summary>
		/// guideOverride is applied last, so it wins over whatever the measuring state chose; 0 or
		/// a negative value leaves the state-driven layout alone, and values above 6 match no case
		/// and change nothing.
		/// </summary>
		void UpdateUI(int guideOverride = 0)
		{
			if(vmDM.FlagMeasuring)
			{
				UpdateInstructionTimerBar();

				// With no Mk3 result yet, the toggle button keeps the flip icon rather than the
				// last-leg minus icons.
				if (vmDM.mMeasurement.ResultMk3 == null)
				{
					buttonIgnorePointShowLastLeg.SetImageResource(Resource.Drawable.flip_horiz);
				}

				if (vmDM.FlagShowFinishButton)
				{
					llSplitButtons.Visibility = ViewStates.Visible;
				}
				else
				{
					llSplitButtons.Visibility = ViewStates.Invisible;
				}
				llBravodexButtons.Visibility = ViewStates.Invisible;
				llBottomButtons.Visibility = ViewStates.Gone;
				_buttonModeBack.Visibility = ViewStates.Gone;
				
				if (vmDM.FlagShowFinishButton)
				{
					buttonSplitLeft.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.red01)));
					buttonSplitLeft.Text = GetString(Resource.String.Measurement_Delete_Last_Leg);

					// While suspended, the right button offers Continue, and its colour reflects
					// whether something else has disabled it. While running, it is forced back to
					// enabled and becomes the Stop button.
					if (vmDM.FlagSuspended)
					{
						if (!buttonSplitRight.Enabled)
						{
							buttonSplitRight.SetBackgroundColor(new Android.Graphics.Color(192, 216, 216));
						}
						else
						{
							buttonSplitRight.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.blue_tr)));
						}
						buttonSplitRight.Text = GetString(Resource.String.Measurement_Continue);
					}
					else
					{
						buttonSplitRight.Enabled = true;
						buttonSplitRight.SetBackgroundColor(new Android.Graphics.Color(255, 210, 71));
						buttonSplitRight.Text = GetString(Resource.String.Measurement_Stop);
					}

					// Deleting a point is offered only while the measurement is suspended, so a
					// running measurement cannot lose points.
					if (vmDM.FlagSuspended)
					{
						buttonDeletePoint.Visibility = ViewStates.Visible;
					}
					else
					{
						buttonDeletePoint.Visibility = ViewStates.Invisible;
					}
					buttonIgnorePointShowLastLeg.Visibility = ViewStates.Visible;
				}
				else
				{
					buttonDeletePoint.Visibility = ViewStates.Invisible;
					buttonIgnorePointShowLastLeg.Visibility = ViewStates.Invisible;
				}
			}
			else
			{
				// Not measuring: a measurement started through the API shows the split pair with a
				// return-to-caller button; otherwise the single start button and the mode-back
				// button are shown.
				if (GlobalItems.FlagAPIMeasurement)
				{
					llSplitButtons.Visibility = ViewStates.Visible;
					llBravodexButtons.Visibility = ViewStates.Invisible;
					buttonSplitLeft.SetBackgroundColor(new Android.Graphics.Color(20, 119, 149));
					string r = GetString(Resource.String.Measurement_Return);
					if (!string.IsNullOrEmpty(GlobalItems.API_AppName))
					{
						// Only the literal word "Return" in the resource text is replaced.
						// Example: with API_AppName "Survey", "Return" becomes "Survey"; a
						// localised string without that word is left unchanged.
						r = r.Replace("Return", GlobalItems.API_AppName);
					}
					buttonSplitLeft.Text = r;
					buttonSplitRight.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.blue_tr)));
					buttonSplitRight.Text = GetString(Resource.String.MeasurementStart);
				}
				else
				{
					llSplitButtons.Visibility = ViewStates.Invisible;
					llBravodexButtons.Visibility = ViewStates.Visible;
					_buttonModeBack.Visibility = ViewStates.Visible;
					buttonBravodex.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.blue_tr)));
					buttonBravodex.Text = GetString(Resource.String.MeasurementStart);
					buttonBravodex.Visibility = ViewStates.Visible;
				}
				buttonDeletePoint.Visibility = ViewStates.Invisible;
				if (vmDM.mMeasurement.ResultMk3 != null)
				{
					// The last-leg toggle is offered only when the result has no merge-points tool
					// and the mode is one of these three. Its icon shows the saved per-mode
					// preference: minus_on when enabled, minus when not.
					if (!vmDM.mMeasurement.ResultMk3.HasToolOfType(typeof(BravodexMergePointsTool)) && (
						GlobalItems.BravodexMode == BravodexModes.RightSlopeTrapezoidRectangle ||
						GlobalItems.BravodexMode == BravodexModes.Elevation ||
						GlobalItems.BravodexMode == BravodexModes.Level))
					{
						buttonIgnorePointShowLastLeg.Visibility = ViewStates.Visible;
						if (UtilityClass.GetShowLastLeg(GlobalItems.BravodexMode))
						{
							buttonIgnorePointShowLastLeg.SetImageResource(Resource.Drawable.minus_on);
						}
						else
						{
							buttonIgnorePointShowLastLeg.SetImageResource(Resource.Drawable.minus);
						}
					}
					else
					{
						buttonIgnorePointShowLastLeg.Visibility = ViewStates.Invisible;
					}
				}
				else
				{
					buttonIgnorePointShowLastLeg.SetImageResource(Resource.Drawable.flip_horiz);
					buttonIgnorePointShowLastLeg.Visibility = ViewStates.Invisible;
				}
			}
			
			// The tools button depends only on whether points exist, so it is set after both state
			// branches.
			if (vmDM.HasPoints())
			{
				buttonTools.Visibility = ViewStates.Visible;
			}
			else
			{
				buttonTools.Visibility = ViewStates.Invisible;
			}

			if (guideOverride > 0)
			{
				switch(guideOverride)
				{
				case 1:
					{
						llSplitButtons.Visibility = ViewStates.Visible;
						llBravodexButtons.Visibility = ViewStates.Invisible;
						buttonSplitLeft.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.red01)));
						buttonSplitLeft.Text = GetString(Resource.String.Measurement_Delete_Last_Leg);
						buttonSplitRight.Enabled = true;
						buttonSplitRight.SetBackgroundColor(new Android.Graphics.Color(255, 210, 71));
						buttonSplitRight.Text = GetString(Resource.String.Measurement_Stop);
					}
					break;

				// Cases 2 and 3 build the same suspended-style split buttons; case 3 also reveals
				// the point buttons and the tools button.
				case 2:
					{
						llSplitButtons.Visibility = ViewStates.Visible;
						llBravodexButtons.Visibility = ViewStates.Invisible;
						buttonSplitLeft.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.red01)));
						buttonSplitLeft.Text = GetString(Resource.String.Measurement_Delete_Last_Leg);
						buttonSplitRight.Enabled = true;
						buttonSplitRight.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.blue_tr)));
						buttonSplitRight.Text = GetString(Resource.String.Measurement_Continue);
					}
					break;

				case 3:
					{
						llSplitButtons.Visibility = ViewStates.Visible;
						llBravodexButtons.Visibility = ViewStates.Invisible;

						buttonSplitLeft.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.red01)));
						buttonSplitLeft.Text = GetString(Resource.String.Measurement_Delete_Last_Leg);
						buttonSplitRight.Enabled = true;
						buttonSplitRight.SetBackgroundColor(new Android.Graphics.Color(GetColor(Resource.Color.blue_tr)));
						buttonSplitRight.Text = GetString(Resource.String.Measurement_Continue);

						buttonDeletePoint.Visibility = ViewStates.Visible;
						buttonIgnorePointShowLastLeg.Visibility = ViewStates.Visible;
						buttonIgnorePointShowLastLeg.SetImageResource(Resource.Drawable.flip_horiz);

						buttonTools.Visibility = ViewStates.Visible;
					}
					break;

				case 4:
					{
						buttonTools.Visibility = ViewStates.Visible;
					}
					break;

				case 5:
					{
						buttonIgnorePointShowLastLeg.Visibility = ViewStates.Visible;
						buttonIgnorePointShowLastLeg.SetImageResource(Resource.Drawable.minus);
					}
					break;

				case 6:
					{
						buttonIgnorePointShowLastLeg.Visibility = ViewStates.Visible;
						buttonIgnorePointShowLastLeg.SetImageResource(Resource.Drawable.minus_on);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Event from vmDM. The timer bar and instruction views are updated on the UI thread.
		/// </summary>
		private void VmDM_UpdateInstructionTimerBar(object sender, EventArgs e)
		{
			RunOnUiThread(() => {
				UpdateInstructionTimerBar();
			});
		}

		void UpdateInstructionTimerBar()
		{
			// Any exception is swallowed. If SetInstruction throws, the clip level is not updated
			// on that call.
			try
			{
				vmDM.SetInstruction(_textInstruction);

				_TB_Clip.SetLevel(vmDM.TimerBarClipLevel);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Refreshes the result before UpdateUI so the button state matches the new measurement,
		/// then invalidates the canvas so it repaints.
		/// </summary>
		private void VmDM_UpdateDrawing(object sender, EventArgs e)
		{
			RunOnUiThread(() => {
				if (vmDM.HasPoints())
				{
					buttonTools.Visibility = ViewStates.Visible;
				}
				else
				{
					buttonTools.Visibility = ViewStates.Invisible;
				}

				UpdateResult(vmDM.mMeasurement);
				UpdateUI();
				skiaCanvas.Invalidate();
			});
		}

		private void VmDM_ModuleInvalid(object sender, EventArgs e)
		{
		}

		private void VmDM_ModuleBatteryWarn(object sender, float e)
		{
			RunOnUiThread(() => {
				// The snackbar stays until the user taps Dismiss; the empty action still closes
				// it, because a snackbar dismisses itself when its action is clicked.
				Snackbar snackbar = Snackbar.Make(skiaCanvas, Resource.String.MeasurementModuleBatteryWarning, Snackbar.LengthIndefinite);
				snackbar.SetAction(Resource.String.Dismiss, (v) => { });
				snackbar.View.SetBackgroundColor(Color.DarkOrange);
				snackbar.SetActionTextColor((int)Color.Yellow);
				snackbar.Show();
			});
		}

		private void VmDM_NoDataWarning(object sender, bool e)
		{
			RunOnUiThread(() => {
				GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxStepPrompt);
				Android.Widget.Toast.MakeText(this, Resource.String.MeasurementModuleNoDataWarning, Android.Widget.ToastLength.Long).Show();
			});
		}

		/// <summary>
		/// Only the Bluetooth 5 flag produces any UI here. Other errors reaching this handler are
		/// not shown.
		/// </summary>
		private void VmDM_Error(object sender, MeasurementErrorEventArgs e)
		{
			if (e.FlagWarnBluetooth5)
			{
				RunOnUiThread(() => {
					UpdateUI_Setup();
					UpdateUI();
					UpdateResult(vmDM.mMeasurement);

					Snackbar snackbar = Snackbar.Make(skiaCanvas, Resource.String.MeasurementModuleBattery5Warning, Snackbar.LengthIndefinite);
					snackbar.SetAction(Resource.String.Dismiss, (v) => { });
					snackbar.View.SetBackgroundColor(Color.DarkOrange);
					snackbar.SetActionTextColor((int)Color.Yellow);
					snackbar.Show();
				});
			}
		}

		private void ButtonBravodex_Click(object sender, EventArgs e)
		{
			// Not measuring: the button starts a measurement. While measuring, it finishes the
			// current one.
			if(!vmDM.FlagMeasuring)
			{
				// Phone measuring is selected but not allowed. Cancel goes back to MainActivity,
				// or simply finishes this screen if MainActivity is already shown. Proceed opens
				// the measure-using screen and records this screen as the place to return to.
				if(!GlobalItems.AllowPhone && GlobalItems.S.FlagUsePhone)
				{
					AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
					builder.SetTitle(Resource.String.dlg_no_phone_title);
					builder.SetMessage(Resource.String.dlg_no_phone);
					builder.SetNegativeButton(Resource.String.Cancel, (s, ea) => {
						if(!GlobalItems.MainActivityShown)
						{
							Intent intentMain = new Intent(this, typeof(MainActivity));
							intentMain.AddFlags(ActivityFlags.ClearTop);
							this.StartActivity(intentMain);
						}
						else
						{
							this.Finish();
						}
					});
					builder.SetPositiveButton(Resource.String.Proceed, (s, ea) => {
						GlobalItems.eMeasureUsingReturnTo = GlobalItems.MeasureUsingReturnTo.DrawMeasurement;
						StartActivity(typeof(ActivityMeasureUsing));
					});
					builder.Create().Show();

					return;
				}

				GlobalItems.UnitsCheckHighPrecisionAllowed();

				if (GlobalItems.S.FlagUseBLE)
				{
					vmDM.FlagShowWarnings = true;

					GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxStartMeasure);

					if (GlobalItems.mBLE == null)
					{
						GlobalItems.mBLE = new BravodexBluetooth();
					}

					try
					{
						// The location check is tri-state: only an explicit false asks the user to
						// enable location, and null skips the request.
						var locEnabled = GlobalItems.mLH.IsLocationEnabled();
						if(locEnabled.HasValue)
						{
							if (locEnabled == false)
							{
								RunOnUiThread(() => { GlobalItems.mLH.RequestLocationServiceEnable(this); });
							}
						}

						GlobalItems.mBLE.PrepBLE();
						var result = GlobalItems.mBLE.IsBluetoothEnabled();
						// Both false and null count as not enabled. The user is asked to turn
						// Bluetooth on and the measurement does not start on this tap.
						if (result != true)
						{
							RunOnUiThread(() => {
								Intent enableIntent = new Intent(Android.Bluetooth.BluetoothAdapter.ActionRequestEnable);
								StartActivity(enableIntent);
							});

							return;
						}
					}
					catch(Exception ex)
					{
						// A failure in these checks is logged and the measurement is still
						// prepared below.
						BravodexAnalytics.HandleException("ActivityPairBravodex", "ButtonBravodex_Click()", ex);
					}

					vmDM.PrepareMotionMeasure();

					UpdateUI_Setup();
					UpdateUI();
					UpdateResult(vmDM.mMeasurement);
				}
				else
				{
					GlobalItems.eMeasureUsingReturnTo = GlobalItems.MeasureUsingReturnTo.DrawMeasurement;
					StartActivity(typeof(ActivityMeasureUsing));
				}
			}
			else
			{
				// Stops the button's flashing animation before finishing, so the button does not
				// keep animating after the measurement ends.
				buttonBravodex.ClearAnimation();
				if(flashyButtonAni != null)
				{
					flashyButtonAni.Cancel();
					flashyButtonAni = null;
				}
				GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxEndConfirm);

				vmDM.FinishMeasurement();
				UpdateUI_Setup();
				UpdateUI();
				UpdateResult(vmDM.mMeasurement);
			}
		}


		private void GuideGotIt(object sender, EventArgs ea)
		{
			if (FlagGuideActive)
			{
				// The current step's ElementCleanup runs before the guide closes. _guideSteps is
				// then cleared and set to null, so the FlagGuideActive check is what stops later
				// taps from indexing it.
				_guideSteps[GuideStep].ElementCleanup();
				_guideView.FadeAway();

				FlagGuideActive = false;
				_guideSteps.Clear();
				_guideSteps = null;
			}
		}

		private void GuideBack(object sender, EventArgs ea)
		{
			if (FlagGuideActive)
			{
				_guideSteps[GuideStep].ElementCleanup();
				// Stepping back from the first step (GuideStep 0 becomes -1) closes the guide
				// instead of showing a step.
				GuideStep--;
				if (GuideStep < 0)
				{
					_guideView.FadeAway();

					FlagGuideActive = false;
					_guideSteps.Clear();
					_guideSteps = null;
				}
				else
				{
					UpdateGuide();
				}
			}
		}

		private void GuideNext(object sender, EventArgs ea)
		{
			if (FlagGuideActive)
			{
				_guideSteps[GuideStep].ElementCleanup();
				// Stepping past the last step closes the guide. Example: with 4 steps, moving from
				// index 3 to 4 reaches Count and the guide fades.
				GuideStep++;
				if (GuideStep >= _guideSteps.Count)
				{
					_guideView.FadeAway();

					FlagGuideActive = false;
					_guideSteps.Clear();
					_guideSteps = null;
				}
				else
				{
					UpdateGuide();
				}
			}
		}

		/// <summary>
		/// Runs once the fade ends. It hides the guide view, rebuilds the setup UI, and returns
		/// orientation to follow the sensor.
		/// </summary>
		private void GuideFaded(object sender, EventArgs ea)
		{
			RunOnUiThread(() => {
				_guideView.Visibility = ViewStates.Invisible;

				UpdateUI_Setup();
				skiaCanvas.Invalidate();

				RequestedOrientation = ScreenOrientation.Sensor;
				FlagGuideActive = false;
			});
		}
	}
}
