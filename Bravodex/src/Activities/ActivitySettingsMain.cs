/*
 * Runs the app's main settings screen: it shows the current stored settings on cards and opens
 * other screens or dialogs when a card is tapped. OnCreate finds the views, wires the click
 * handlers and copies the switch flags into local fields. OnResume calls UpdateDisplayedSettings,
 * which redraws every card's text and visibility from the shared GlobalItems.S object. The two
 * switches are written back in OnPause and saved only when one has changed. The sensitivity and
 * reset dialogs save through GlobalItems.S directly. Every lifecycle step depends on GlobalItems.S
 * being loaded, so OnCreate returns early when it is not.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using AndroidX.AppCompat.App;
using Bravodex.Classes;
using Bravodex.Model;
using Android.Widget;
using Android.Views;
using AndroidX.CardView.Widget;
using Android.Content.PM;
using System.Numerics;

namespace Bravodex.Activities
{
    [Activity(Label = "Settings", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivitySettingsMain : AppCompatActivity, IDialogInterfaceOnClickListener
	{
        CardView m_CV_MeasurementUnits;
        CardView m_CV_Sounds;
        CardView m_CV_MeasurementTips;
        CardView m_CV_AutoFinish;
        CardView m_CV_BravodexAccount;
        CardView m_CV_MeasureUsing;
        CardView m_CV_BravodexStick;
        CardView m_CV_PhoneDimensions;
        CardView m_CV_Sensitivity;
        CardView m_CV_CalibrationPhone;
        CardView m_CV_MMO;
        CardView m_CV_KeepData;
        CardView m_CV_SavedMeasurementOptions;
        CardView m_CV_Tutorial;
        CardView m_CV_Achievements;
        CardView m_CV_About;
        CardView m_CV_Support;
        CardView m_CV_TellFriend;
        CardView m_CV_ResetDefaults;
        CardView m_CV_Developer;
        Switch m_SW_Sounds;
        Switch m_SW_BravodexStick;
        private TextView m_TV_MeasurementUnits;
        private TextView m_TV_MeasureUsing;
        private TextView m_TV_PhoneDimensions;
        private TextView m_TV_Sensitivity;
        private TextView m_TV_KeepData;
        private TextView m_TV_BravodexAccount;
        private ImageView m_IV_CalibratedPhone;

        /// <summary>
        /// Working copies of the switch states. They are loaded from GlobalItems.S in OnCreate,
        /// follow the switches through CheckedChange, and are pushed back onto the switches at the
        /// end of UpdateDisplayedSettings.
        /// </summary>
        bool m_bSounds;
        bool m_bMeasurementTips;
        bool m_bBravodexStick;

        /// <summary>
        /// Sensitivity level picked in the open dialog but not yet committed. It is only copied
        /// into GlobalItems.S when Select is pressed.
        /// </summary>
        int lastSensitivity;
        /// <summary>
        /// Set only at the end of a full OnCreate. OnPause and OnResume check it because the view
        /// fields are still null when OnCreate bailed out early.
        /// </summary>
        bool flagCreated = false;
        /// <summary>
        /// Set to 1 when the sensitivity dialog is built. It is read by OnClick.
        /// </summary>
        int dialogCode = 0;

        #region CONSTRUCTION / DESTRUCTION

        protected override void OnCreate(Bundle savedInstanceState) 
        {
            base.OnCreate(savedInstanceState);

            // Without loaded settings, startup preparation is run and the layout is never
            // inflated. flagCreated therefore stays false.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            // Create your application here
            SetContentView(Resource.Layout.activity_settings_main);

            UtilityClass.AddNavBar(this, this.GetString(Resource.String.activity_settings_main_title), true);

            m_bSounds = GlobalItems.S.FlagSounds;
            m_bMeasurementTips = GlobalItems.S.FlagMeasuringTips;
            m_bBravodexStick = GlobalItems.S.FlagUseBravodexStick;

            //------ Initialize Switch -----------
            m_SW_Sounds = FindViewById<Switch>(Resource.Id.id_sw_SN);
            // The handler keeps m_bSounds in step with the switch, including changes made by code
            // or by tapping the card.
            m_SW_Sounds.CheckedChange += delegate (object s, CompoundButton.CheckedChangeEventArgs e)
            {
                m_bSounds = e.IsChecked;
            };

            m_SW_BravodexStick = FindViewById<Switch>(Resource.Id.id_sw_UMS);
            m_SW_BravodexStick.CheckedChange += delegate (object s, CompoundButton.CheckedChangeEventArgs e)
            {
                m_bBravodexStick = e.IsChecked;
            };

            //------ Initialize TextView -----------

            m_TV_MeasurementUnits = FindViewById<TextView>(Resource.Id.id_tv_MU);
            m_TV_MeasureUsing = FindViewById<TextView>(Resource.Id.id_tv_MO);
            m_TV_PhoneDimensions = FindViewById<TextView>(Resource.Id.id_tv_PH);
            m_TV_Sensitivity = FindViewById<TextView>(Resource.Id.id_tv_SE);
            m_TV_KeepData = FindViewById<TextView>(Resource.Id.id_tv_KD);
            m_TV_KeepData.Visibility = ViewStates.Gone;
            m_TV_BravodexAccount = FindViewById<TextView>(Resource.Id.id_tv_MA);

            //------ Initialize Cards --------------

            m_CV_MeasurementUnits = FindViewById<CardView>(Resource.Id.id_cv_MU);
            m_CV_MeasurementUnits.Click += M_CV_MeasurementUnits_Click;

            m_CV_Sounds = FindViewById<CardView>(Resource.Id.id_cv_SN);
            // Tapping anywhere on the card flips the switch. That raises CheckedChange, which
            // updates m_bSounds.
            m_CV_Sounds.Click += delegate
            {
                m_SW_Sounds.Checked = !m_SW_Sounds.Checked;
            };

            m_CV_MeasurementTips = FindViewById<CardView>(Resource.Id.id_cv_MT);
            m_CV_MeasurementTips.Click += M_CV_MeasurementTips_Click;

            m_CV_AutoFinish = FindViewById<CardView>(Resource.Id.id_cv_AF);
            m_CV_AutoFinish.Visibility = ViewStates.Gone;

            m_CV_BravodexStick = FindViewById<CardView>(Resource.Id.id_cv_MS);
            m_CV_BravodexStick.Click += delegate
            {
                m_SW_BravodexStick.Checked = !m_SW_BravodexStick.Checked;
            };

            m_CV_BravodexAccount = FindViewById<CardView>(Resource.Id.id_cv_MA);
            m_CV_BravodexAccount.Click += M_CV_BravodexAccount_Click;

            m_CV_MeasureUsing = FindViewById<CardView>(Resource.Id.id_cv_MO);
            m_CV_MeasureUsing.Click += M_CV_MeasureUsing_Click;

            m_CV_PhoneDimensions = FindViewById<CardView>(Resource.Id.id_cv_PH);
            m_CV_PhoneDimensions.Click += M_CV_PhoneDimensions_Click;

            m_CV_Sensitivity = FindViewById<CardView>(Resource.Id.id_cv_SE);
            m_CV_Sensitivity.Click += M_CV_Sensitivity_Click;

            m_CV_CalibrationPhone = FindViewById<CardView>(Resource.Id.id_cv_CP);
            m_CV_CalibrationPhone.Click += M_CV_CalibrationPhone_Click;

            m_CV_MMO = FindViewById<CardView>(Resource.Id.id_cv_MMO);
            m_CV_MMO.Click += M_CV_MMO_Click;

            m_CV_KeepData = FindViewById<CardView>(Resource.Id.id_cv_KD);
            m_CV_KeepData.Click += M_CV_KeepData_Click;
            m_CV_KeepData.Visibility = ViewStates.Gone;

            m_CV_SavedMeasurementOptions = FindViewById<CardView>(Resource.Id.id_cv_SM);
            m_CV_SavedMeasurementOptions.Click += M_CV_SavedMeasurementOptions_Click;

            m_CV_Tutorial = FindViewById<CardView>(Resource.Id.id_cv_TU);
            m_CV_Tutorial.Click += M_CV_Tutorial_Click;

            m_CV_Achievements = FindViewById<CardView>(Resource.Id.id_cv_AC);
            m_CV_Achievements.Click += M_CV_Achievements_Click;

            m_CV_About = FindViewById<CardView>(Resource.Id.id_cv_AB);
            m_CV_About.Click += M_CV_About_Click;

            m_CV_Support = FindViewById<CardView>(Resource.Id.id_cv_SP);
            m_CV_Support.Click += M_CV_Support_Click;

            m_CV_TellFriend = FindViewById<CardView>(Resource.Id.id_cv_TF);
            m_CV_TellFriend.Click += M_CV_TellFriend_Click;

            m_CV_ResetDefaults = FindViewById<CardView>(Resource.Id.id_cv_RD);
            m_CV_ResetDefaults.Click += M_CV_ResetDefaults_Click;

            m_CV_Developer = FindViewById<CardView>(Resource.Id.id_cv_DEV);
            m_CV_Developer.Click += M_CV_Developer_Click;
            // The developer card stays visible only when the settings object allows the secret
            // menu.
            if (!GlobalItems.S.IsSecretMenuAllowed())
            {
                m_CV_Developer.Visibility = ViewStates.Gone;
            }

            m_IV_CalibratedPhone = FindViewById<ImageView>(Resource.Id.id_iv_CalibratedPhone);
            flagCreated = true;
        }

        /// <summary>
        /// Writes the two switch states into GlobalItems.S. Save is called only when at least one
        /// differs from the stored value, so unchanged visits cause no write.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            if(flagCreated == true)
            {
                bool flagDirty = false;
                if (GlobalItems.S.FlagSounds != m_SW_Sounds.Checked) { flagDirty = true; }
                GlobalItems.S.FlagSounds = m_SW_Sounds.Checked;

                if (GlobalItems.S.FlagUseBravodexStick != m_SW_BravodexStick.Checked) { flagDirty = true; }
                GlobalItems.S.FlagUseBravodexStick = m_SW_BravodexStick.Checked;

                if (flagDirty == true)
                {
                    GlobalItems.S.Save();
                }
            }
            
        }

        /// <summary>
        /// Refreshes the screen each time it comes to the front, including when returning from
        /// child screens opened by the cards. Shared flags that those screens use are reset here.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if(flagCreated == true)
            {
                if(GlobalItems.S == null)
                {
                    UtilityClass.StartupPrep(this);
                }

                // The first-time flag is cleared and saved at most once. Later resumes skip this
                // block.
                if (GlobalItems.S.FlagFirstTime)
                {
                    GlobalItems.S.FlagFirstTime = false;
                    GlobalItems.S.Save();
                }

                // Validation runs before the redraw, so UpdateDisplayedSettings shows the result
                // of the check.
                GlobalItems.CheckValidMeasureUsing();
                // FlagEditAccount is set by the account card and cleared here on return, so it
                // only stays true while that screen is open.
                GlobalItems.FlagEditAccount = false;

                UpdateDisplayedSettings();
                GlobalItems.FlagBackFromUniversal = false;
            }
        }

        /// <summary>
        /// Rebuilds every card's text, icon and visibility from GlobalItems and GlobalItems.S.
        /// Callers run it after any change so the screen matches the stored state.
        /// </summary>
        private void UpdateDisplayedSettings()
        {
            //--- Measurement Unit ---
            if (GlobalItems.Unit_Linear != null)
            {
                m_TV_MeasurementUnits.Text = GlobalItems.Unit_Linear.UserList;
            }
            else
            {
                m_TV_MeasurementUnits.Text = GetString(Resource.String.titleNA);
            }

            //--- Phone Dimensions ---
            if (GlobalItems.S.MetricUnits)
            {
                // Metric dimensions are rounded to the nearest 0.5 mm by dividing by 0.5, rounding
                // and multiplying back. For example, 71.3 / 0.5 = 142.6, which rounds to 143 and
                // gives 71.5. Math.Round defaults to round-half-to-even, so 71.25 gives 142.5,
                // which becomes 142 and shows 71.0.
                var l = Math.Round(GlobalItems.S.CaseLength / 0.5) * 0.5;
                var w = Math.Round(GlobalItems.S.CaseWidth / 0.5) * 0.5;
                var d = Math.Round(GlobalItems.S.CaseDepth / 0.5) * 0.5;
                m_TV_PhoneDimensions.Text = l.ToString("N1") + " x " + w.ToString("N1") + " x " + d.ToString("N1") + " mm";
            }
            else
            {
                // Stored millimetres are multiplied by the inches-per-millimetre factor (1/25.4)
                // before rounding.
                var l = GlobalItems.S.CaseLength * 0.0393701009452343;
                var w = GlobalItems.S.CaseWidth * 0.0393701009452343;
                var d = GlobalItems.S.CaseDepth * 0.0393701009452343;

                // Inch values are rounded to the nearest 0.02 in. For example, 150 mm becomes
                // 5.9055 in; 5.9055 / 0.02 = 295.28, which rounds to 295 and shows as 5.90. N1 and
                // N2 format with the current culture's separators.
                l = Math.Round(l / 0.02) * 0.02;
                w = Math.Round(w / 0.02) * 0.02;
                d = Math.Round(d / 0.02) * 0.02;

                m_TV_PhoneDimensions.Text = l.ToString("N2") + " x " + w.ToString("N2") + " x " + d.ToString("N2") + " in";
            }

            //--- Is there a Bravodex Account created? ---
            if (GlobalItems.S.UserID_DB > 0 && string.IsNullOrEmpty(GlobalItems.S.UserEmail) == false)
            {
                m_TV_BravodexAccount.Text = GlobalItems.S.UserEmail;
            }
            else
            {
                m_TV_BravodexAccount.Text = GetString(Resource.String.bravodex_account_not_defined);
            }

            //--- Bravodex Using, Sensitivity & Calibrate ---
            m_CV_MMO.Visibility = ViewStates.Visible;

            // BLE takes priority over phone mode when both flags are set. The stick card is shown
            // only for BLE, and phone dimensions and calibration only for phone mode. The
            // sensitivity card is hidden in all three branches.
            if (GlobalItems.S.FlagUseBLE)
            {
                m_TV_MeasureUsing.Text = GlobalItems.S.BleDeviceName;
                m_CV_PhoneDimensions.Visibility = ViewStates.Gone;
                m_CV_Sensitivity.Visibility = ViewStates.Gone;
                m_CV_CalibrationPhone.Visibility = ViewStates.Gone;
                m_CV_BravodexStick.Visibility = ViewStates.Visible;
            }
            else if (GlobalItems.S.FlagUsePhone)
            {
                m_TV_MeasureUsing.Text = GlobalItems.DI.Name;
                m_CV_PhoneDimensions.Visibility = ViewStates.Visible;
                m_CV_Sensitivity.Visibility = ViewStates.Gone;
                m_CV_CalibrationPhone.Visibility = ViewStates.Visible;
                m_CV_BravodexStick.Visibility = ViewStates.Gone;
            }
            else
            {
                m_TV_MeasureUsing.Text = GetString(Resource.String.titleNone);
                m_CV_PhoneDimensions.Visibility = ViewStates.Gone;
                m_CV_Sensitivity.Visibility = ViewStates.Gone;
                m_CV_CalibrationPhone.Visibility = ViewStates.Gone;
                m_CV_BravodexStick.Visibility = ViewStates.Gone;
            }

            //------ Calibration Image ----
            if (GlobalItems.S.FlagCalibrated == true)
            {
                m_IV_CalibratedPhone.SetImageDrawable(GetDrawable(Resource.Drawable.ic_ok_circled_peppermint_72));
            }
            else
            {
                m_IV_CalibratedPhone.SetImageDrawable(GetDrawable(Resource.Drawable.ic_error_circled_peppermint_72));
            }

            //--- Switches ---
            m_SW_Sounds.Checked = m_bSounds;
            m_SW_BravodexStick.Checked = m_bBravodexStick;

        }

        #endregion

        #region Menu

        /// <summary>
        /// Only the toolbar Home (up) button is handled, by closing this screen. Every other item
        /// returns false without calling the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool bHandled = false;
            switch(item.ItemId)
            {
                case global::Android.Resource.Id.Home:
                    {
                        Finish();
                        bHandled = true;
                        break;
                    }
            }
            return bHandled;
        }

        #endregion

        #region Card Operations

        /// <summary>
        /// The account flag is raised before the login or register screen starts, so that screen
        /// sees it when it runs. OnResume clears it on return.
        /// </summary>
        private void M_CV_BravodexAccount_Click(object sender, EventArgs e)
        {
            GlobalItems.FlagEditAccount = true;
            StartActivity(typeof(ActivityLoginRegister));
        }

        private void M_CV_MMO_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(ActivityMMOMenu));
        }

        private void M_CV_MeasurementTips_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(ActivityMeasuringTips));
        }

        private void M_CV_Developer_Click(object sender, EventArgs e)
        {
        }

        private void M_CV_ResetDefaults_Click(object sender, EventArgs e)
        {
            CreateResetDefaultsDialog();
        }

        private void M_CV_TellFriend_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(TellFriendActivity));
        }

        private void M_CV_Support_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(ActivitySupportRequest));
        }

        private void M_CV_About_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(AboutActivity));
        }

        private void M_CV_Achievements_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(AchievementsActivity));
        }

        private void M_CV_Tutorial_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(TutMenuActivity));
        }

        private void M_CV_SavedMeasurementOptions_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(SavedMeasurementsOptionsActivity));
        }

        private void M_CV_KeepData_Click(object sender, EventArgs e)
        {
            CreateDataSelectDialog();
        }

        /// <summary>
        /// The shared return target is set to Settings before the calibration screen starts, so the
        /// value is in place when that screen reads it.
        /// </summary>
        private void M_CV_CalibrationPhone_Click(object sender, EventArgs e)
        {
            GlobalItems.eMeasureUsingReturnTo = GlobalItems.MeasureUsingReturnTo.Settings;
            StartActivity(typeof(CalibrateActivity));
        }

        private void M_CV_Sensitivity_Click(object sender, EventArgs e)
        {
            CreateSensitivityDialog();
        }

        private void M_CV_PhoneDimensions_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(PhoneDimensionsActivity));
        }

        /// <summary>
        /// As with calibration, the return target is set to Settings before the measure-using
        /// screen opens.
        /// </summary>
        private void M_CV_MeasureUsing_Click(object sender, EventArgs e)
        {
            GlobalItems.eMeasureUsingReturnTo = GlobalItems.MeasureUsingReturnTo.Settings;
            StartActivity(typeof(ActivityMeasureUsing));
        }

        private void M_CV_MeasurementUnits_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(ActivitySettingsMeasuringUnits));
        }

        private void SwAutoFinish_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked == true)
            {
                m_CV_PhoneDimensions.Visibility = ViewStates.Visible;
            }
            else
            {
                m_CV_PhoneDimensions.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// When the secret menu is allowed, three choices are offered and mapped onto two flags.
        /// Index 0 clears both flags, 1 keeps debug data only, and 2 sets both. The flags are
        /// assigned on GlobalItems.S, and Save is not called in this handler. Otherwise only an
        /// information message with an OK button is shown.
        /// </summary>
        private void CreateDataSelectDialog()
        {
            var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            if (GlobalItems.S.IsSecretMenuAllowed() == true)
            {
                builder.SetTitle("Select Data Option:");
                string[] options = { "Do not keep any support data" + "", "Keep last measurement for support", "Developer mode" };

                builder.SetItems(options, (s, e) =>
                {
                    if (e.Which == 0)
                    {
                        GlobalItems.S.FlagKeepDebugData = false;
                        GlobalItems.S.FlagSaveAllCSV = false;
                    }
                    else if (e.Which == 1)
                    {
                        GlobalItems.S.FlagKeepDebugData = true;
                        GlobalItems.S.FlagSaveAllCSV = false;
                    }
                    else if (e.Which == 2)
                    {
                        GlobalItems.S.FlagKeepDebugData = true;
                        GlobalItems.S.FlagSaveAllCSV = true;
                    }

                    UpdateDisplayedSettings();
                });

                builder.SetNegativeButton(Resource.String.text_Cancel, (s, e) =>
                {
                    return;
                });
            }
            else
            {
                builder.SetTitle("Data Options:");
                builder.SetMessage("Your last measurement will be stored encrypted for Support purposes. Other options are not available in this preview version.");
                builder.SetNeutralButton(Resource.String.text_OK, (s, e) =>
                {
                    return;
                });
            }

            Dialog dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// The list position picked is stored directly as CircleResultMode. The options must stay
        /// in the same order as the cases in GetCircleResultModeString, which maps 0 to 5 back to
        /// these strings.
        /// </summary>
        private void CreateCircleResultModeDialog()
        {
            var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            builder.SetTitle(Resource.String.hintCircleResultMode);

            string[] options = { GetString(Resource.String.titleMODEPixelEdge), GetString(Resource.String.titleMODEPixelCenter), GetString(Resource.String.titleMODEAreaPerimeter), GetString(Resource.String.titleMODETrueMod), GetString(Resource.String.titleMODEVolumeSurface), GetString(Resource.String.titleMODEVolumeSurfaceTrueMod) };
            builder.SetItems(options, (s, e) =>
            {
                GlobalItems.S.CircleResultMode = e.Which;
                UpdateDisplayedSettings();
            });

            builder.SetNegativeButton(Resource.String.text_Cancel, (s, e) =>
            {
                return;
            });

            Dialog dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// Asks for confirmation before a reset. Only OK runs OnDialogReset, and Cancel does
        /// nothing.
        /// </summary>
        private void CreateResetDefaultsDialog()
        {
            var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            builder.SetTitle(Resource.String.titleResetSettingsPrompt);
            builder.SetMessage(Resource.String.detailsResetSettingsPrompt);
            builder.SetNegativeButton(Resource.String.text_Cancel, OnDialogCancel);
            builder.SetPositiveButton(Resource.String.text_OK, OnDialogReset);
            Dialog dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// Builds a radio-button dialog. The radio clicks only change lastSensitivity; the value is
        /// saved when Select is pressed, and Cancel leaves the stored level unchanged.
        /// </summary>
        private void CreateSensitivityDialog()
        {
            dialogCode = 1;
            var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            builder.SetTitle(Resource.String.titleSensitivityDescription);

            string[] options = { this.GetString(Resource.String.titleLow), this.GetString(Resource.String.titleMedium), this.GetString(Resource.String.titleHigh) };

            var view = LayoutInflater.Inflate(Resource.Layout.dialog_sensitivity, null);
            builder.SetView(view);

            RadioButton radioLow = view.FindViewById<RadioButton>(Resource.Id.id_rb_Low_Sensitivity);
            radioLow.Click += delegate
            {
                lastSensitivity = 0;
            };

            RadioButton radioMed = view.FindViewById<RadioButton>(Resource.Id.id_rb_Med_Sensitivity);
            radioMed.Click += delegate
            {
                lastSensitivity = 1;
            };

            RadioButton radioHigh = view.FindViewById<RadioButton>(Resource.Id.id_rb_High_Sensitivity);
            radioHigh.Click += delegate
            {
                lastSensitivity = 2;
            };

            // A stored level outside 0 to 2 is treated as Low. It is set to 0 in memory here, but
            // it is only persisted if the user then presses Select.
            switch (GlobalItems.S.SensitivityLevel)
            {
                case 0:
                    radioLow.Checked = true;
                    break;
                case 1:

                    radioMed.Checked = true;
                    break;
                case 2:
                    radioHigh.Checked = true;
                    break;
                default:
                    GlobalItems.S.SensitivityLevel = 0;
                    radioLow.Checked = true;
                    break;
            }
            // Seeding the pending value after the switch means pressing Select without touching a
            // radio keeps the current level. After an out-of-range value, that level is 0.
            lastSensitivity = GlobalItems.S.SensitivityLevel;

            builder.SetNegativeButton(Resource.String.text_Cancel, OnDialogCancel);
            builder.SetPositiveButton(Resource.String.text_Select, OnDialogSensitivity);
            Dialog dialog = builder.Create();
            dialog.Show();
        }

        #endregion

        #region Dialog events

        /// <summary>
        /// Commits the pending radio choice, saves the settings and redraws the cards.
        /// </summary>
        public void OnDialogSensitivity(object sender, DialogClickEventArgs e)
        {
            GlobalItems.S.SensitivityLevel = lastSensitivity;
            GlobalItems.S.Save();
            UpdateDisplayedSettings();
        }

        /// <summary>
        /// Clears the Bravodexs collection and exports it, then resets the settings. The
        /// high-precision units flag is kept across Reset(true). The extra Save happens only when
        /// that flag was true; if it was false, the reset value stands.
        /// </summary>
        public void OnDialogReset(object sender, DialogClickEventArgs e)
        {
            GlobalItems.Bravodexs.Clear();
            GlobalItems.Bravodexs.Export();
            var saveUnitPrecision = GlobalItems.S.FlagHighPrecisionUnits;
            GlobalItems.S.Reset(true);
            if (saveUnitPrecision == true)
            {
                GlobalItems.S.FlagHighPrecisionUnits = saveUnitPrecision;
                GlobalItems.S.Save();
            }
            // The switches are set from the reset values. Their CheckedChange handlers then update
            // the mirror fields before the redraw.
            m_SW_BravodexStick.Checked = GlobalItems.S.FlagUseBravodexStick;
            m_SW_Sounds.Checked = GlobalItems.S.FlagSounds;

            UpdateDisplayedSettings();

            var toast = Toast.MakeText(this, Resource.String.titleDefaultSettingsRestored, ToastLength.Long);
            toast.Show();


            //We need to go back to main activity to re-initialize all of this

            Intent intent = new Intent(this, typeof(MainActivity));
            // ClearTop brings up MainActivity and removes the activities stacked above an existing
            // instance, this screen included. Setup then starts again from the main screen with
            // the reset settings.
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
            
        }
        public void OnDialogCancel(object sender, DialogClickEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Stores the clicked item index as the sensitivity level, but only when the last dialog
        /// built was the sensitivity dialog (dialogCode 1).
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            if (dialogCode == 1)
            {
                GlobalItems.S.SensitivityLevel = which;
            }
        }

        #endregion

        /// <summary>
        /// Converts a circle result mode number to its display text. The cases follow the option
        /// order in CreateCircleResultModeDialog, and any value outside 1 to 5, including negative
        /// numbers, falls through to the pixel-edge text shared with 0.
        /// </summary>
        internal string GetCircleResultModeString(int mode)
        {
            switch (mode)
            {
                case 0:
                default:
                    return this.GetString(Resource.String.titleMODEPixelEdge);
                case 1:
                    return this.GetString(Resource.String.titleMODEPixelCenter);
                case 2:
                    return this.GetString(Resource.String.titleMODEAreaPerimeter);
                case 3:
                    return this.GetString(Resource.String.titleMODETrueMod);
                case 4:
                    return this.GetString(Resource.String.titleMODEVolumeSurface);
                case 5:
                    return this.GetString(Resource.String.titleMODEVolumeSurfaceTrueMod);
            }
        }

    }
}
