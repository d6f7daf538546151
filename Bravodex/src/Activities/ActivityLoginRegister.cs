/*
 * Runs the sign-in screen, which registers a new account, logs in to an existing one, or edits the
 * signed-in user's details against the phone-app web service. The integer _mode is shared by every
 * handler and selects which of several screen layouts PrepView shows. Each action button reads
 * _mode, changes it, and calls PrepView again so the views match the new mode. Before any request
 * is sent, the e-mail field is checked twice: once by format and once by an MX lookup through the
 * DnsClient resolver that OnResume builds. Requests run on background tasks, and their results
 * come back through RunOnUiThread to update the shared GlobalItems settings, play a sound, show a
 * dialog and either move to another screen or set a new mode.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Bravodex.Classes;
using Bravodex.Model;
using Android.Preferences;
using DnsClient.Protocol;
using DnsClient;
using Google.Android.Material.TextField;
using Java.Util;
using Bravodex.Views;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Bravodex.Activities
{
    /// <summary>
    /// NoHistory keeps this activity off the back stack once the user leaves it, so calling Finish
    /// or starting another screen removes it for good.
    /// </summary>
    [Activity(Label = "Bravodex Login", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true)]
    public class ActivityLoginRegister : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>
        /// Screen state read by PrepView and every click handler. 0 means not yet chosen, 100 is
        /// login, 101 is login with the e-mail not yet verified, 102 is login after a rejected
        /// e-mail, 200 is registration, 201 is registration after a rejected e-mail, 300 shows the
        /// account read-only, and 301 shows it editable.
        /// </summary>
        int _mode = 0;
        LogoBannerView _logoBanner;


        TextView m_TV_Label;
        TextView m_TV_Note;
        TextView m_TV_Name;
        TextView m_TV_EMail;
        TextView m_TV_Password;
        EditText m_ET_Name;
        EditText m_ET_EMail;
        EditText m_ET_Password;
        Button m_B_1;
        Button m_B_2;
        Button m_B_3;
        Button m_B_Privacy;
        Button m_B_WhyNeedAccount;
        Button m_B_Left;
        Button m_B_Right;

        /// <summary>
        /// Busy dialog shown while a web request runs and cancelled from the UI-thread callback of
        /// that request; it is left null if it could not be created.
        /// </summary>
        Android.App.Dialog m_D_Busy;

        /// <summary>
        /// Resolver used only for MX checks on the e-mail domain; OnResume replaces it each time
        /// the screen resumes.
        /// </summary>
        private DnsClient.LookupClient DnsLookupClient;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When the shared settings object has not been loaded yet, startup preparation runs
            // instead, and no layout, views or handlers are set up here.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            SetContentView(Resource.Layout.activity_register_login);

            _logoBanner = FindViewById(Resource.Id.banner) as LogoBannerView;
            // Both banner buttons are cleared; this screen uses its own left and right buttons.
            _logoBanner.ClearButtonLeft();
            _logoBanner.ClearButtonRight();


            m_TV_Label = FindViewById(Resource.Id.textViewLoginTitle) as TextView;
            m_TV_Note = FindViewById(Resource.Id.textViewLoginNote) as TextView;
            m_TV_Name = FindViewById(Resource.Id.textViewLoginName) as TextView;
            m_TV_EMail = FindViewById(Resource.Id.textViewLoginEmail) as TextView;
            m_TV_Password = FindViewById(Resource.Id.textViewLoginPassword) as TextView;
            m_ET_Name = FindViewById(Resource.Id.editTextLoginName) as EditText;
            m_ET_EMail = FindViewById(Resource.Id.editTextLoginEmail) as EditText;
            m_ET_Password = FindViewById(Resource.Id.editTextLoginPassword) as EditText;

            // The keyboard's Done action on the password field submits the form the same way as
            // the right-hand button.
            m_ET_Password.EditorAction += M_ET_Password_EditorAction;
            m_B_1 = FindViewById(Resource.Id.buttonLogin1) as Button;
            m_B_2 = FindViewById(Resource.Id.buttonLogin2) as Button;
            m_B_3 = FindViewById(Resource.Id.buttonLogin3) as Button;
            m_B_Privacy = FindViewById(Resource.Id.buttonLoginPrivacy) as Button;
            m_B_WhyNeedAccount = FindViewById(Resource.Id.buttonWhyNeedAccount) as Button;
            m_B_Left = FindViewById(Resource.Id.buttonLoginLeft) as Button;
            m_B_Right = FindViewById(Resource.Id.buttonLoginRight) as Button;
            m_B_1.Click += M_B_1_Click;
            m_B_2.Click += M_B_2_Click;
            m_B_3.Click += M_B_3_Click;
            m_B_Left.Click += M_B_Left_Click;
            m_B_Right.Click += M_B_Right_Click;
            m_B_Privacy.Click += M_B_Privacy_Click;
            m_B_WhyNeedAccount.Click += M_B_WhyNeedAccount_Click;


            // Leaving _mode at 0 makes OnResume choose the starting layout from the saved account
            // state.
            _mode = 0;
        }

        /// <summary>
        /// Shows a dialog explaining why an account is needed; its OK button only closes the
        /// dialog.
        /// </summary>
        private void M_B_WhyNeedAccount_Click(object sender, EventArgs e)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle(GetString(Resource.String.notice_Heading));
            builder.SetMessage(GetString(Resource.String.NeedAccountTerms));

            builder.SetPositiveButton(GetString(Resource.String.ok), (s, ea) =>
            {
            });
            Dialog d = builder.Create();
            d.Show();

        }

        /// <summary>
        /// Opens the privacy policy address from string resources in whatever app handles a view
        /// intent.
        /// </summary>
        private void M_B_Privacy_Click(object sender, EventArgs e)
        {
            var uri = Android.Net.Uri.Parse(GetString(Resource.String.appPrivacyUrl));
            var intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

        private void M_ET_Password_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // The event is left unhandled so the framework's default editor handling still runs
            // after the submit.
            e.Handled = false;
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                M_B_Right_Click(this, new EventArgs());
            }
        }

        /// <summary>
        /// Picks the starting mode only while _mode is still 0, so a resume after a mode change
        /// keeps the current layout; it then rebuilds the DNS resolver, sets the arrow button
        /// labels, and draws the screen.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (_mode == 0)
            {
                // An edit request is honoured only for a user with a server ID above 0. It
                // refreshes the user's features (passing false) and opens the read-only account
                // view, 300. Otherwise a registered user gets login (100) and anyone else gets
                // registration (200).
                if (GlobalItems.FlagEditAccount && GlobalItems.S.UserID_DB > 0)
                {
                    GlobalItems.UpdateBravodexFeaturesForUser(false);
                    _mode = 300;
                }
                else if (GlobalItems.S.FlagUserRegistered)
                {
                    _mode = 100;
                }
                else
                {
                    _mode = 200;
                }
            }

            // Five public resolvers, each queried on port 53, used when no override is set in the
            // environment.
            IPAddress[] dnsServers = new IPAddress[]
            {
                    IPAddress.Parse("8.8.8.8"),
                    IPAddress.Parse("8.8.4.4"),
                    IPAddress.Parse("9.9.9.9"),
                    IPAddress.Parse("149.112.112.112"),
                    IPAddress.Parse("208.67.222.123"),
            };

            string dnsSetting = Environment.GetEnvironmentVariable("BRAVODEX_DNS"); // ip:port of a local name server, in place of the public ones
            DnsLookupClient = new LookupClient(new LookupClientOptions(dnsSetting != null ? new[] { IPEndPoint.Parse(dnsSetting) } : dnsServers.Select(a => new IPEndPoint(a, 53)).ToArray())
            {
                // Turning off auto-resolve means only the listed servers are asked. With no
                // retries and a 5-second timeout, one check takes at most about five seconds per
                // server tried. DNS errors and empty answers return a response rather than
                // throwing, and answers are cached.
                AutoResolveNameServers = false,
                EnableAuditTrail = true,
                ThrowDnsErrors = false,
                Retries = 0,
                Timeout = TimeSpan.FromSeconds(5),
                ContinueOnDnsError = true,
                ContinueOnEmptyResponse = true,
                UseCache = true

            });

            // The right label set here is a default; PrepView overwrites it for every mode except
            // 0.
            m_B_Left.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.Cancel), true);
            m_B_Right.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.Connect), false);

            PrepView();

        }

        /// <summary>
        /// Sets visibility, text, enabled state and colour of each view to match _mode, and refills
        /// the fields from the shared settings each time. Any unsaved text typed into a field is
        /// therefore replaced by the stored value. The 100-series modes are handled in one if chain
        /// and the 200- and 300-series in a second chain, so exactly one branch runs for any known
        /// mode.
        /// </summary>
        private void PrepView()
        {
            if (_mode == 100)
            {
                m_TV_Note.Visibility = ViewStates.Visible;
                m_B_WhyNeedAccount.Visibility = ViewStates.Gone;

                // User is already registered (FlagUserRegistered)
                m_TV_Label.Text = GetString(Resource.String.login_Login);
                m_TV_Name.Visibility = ViewStates.Gone;
                m_ET_Name.Visibility = ViewStates.Gone;
                m_ET_EMail.Text = GlobalItems.S.UserEmail;
                // A light grey background marks an e-mail that has been accepted or not yet
                // checked; the 102 and 201 branches use light coral to flag an address that failed
                // the check.
                m_ET_EMail.SetBackgroundColor(Color.LightGray);
                m_ET_EMail.Enabled = true;

                m_TV_Password.Visibility = ViewStates.Visible;
                m_ET_Password.Visibility = ViewStates.Visible;
                m_ET_Password.Text = GlobalItems.S.UserPassword;
                // In login modes the password is masked, while the registration modes use the
                // visible-password variant so the new password can be read while typing.
                m_ET_Password.InputType = Android.Text.InputTypes.TextVariationPassword | Android.Text.InputTypes.ClassText;

                m_B_1.Visibility = ViewStates.Visible;
                m_B_1.SetText(Resource.String.login_ResendValidation);
                m_B_2.Visibility = ViewStates.Visible;
                m_B_2.SetText(Resource.String.login_ResetPassword);
                m_B_3.Visibility = ViewStates.Gone;
                m_B_Right.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.login_Login), false);
            }
            else if (_mode == 101)
            {
                m_TV_Note.Visibility = ViewStates.Visible;
                m_B_WhyNeedAccount.Visibility = ViewStates.Gone;
                // User is already registered  can't login but hasn't validated e-mail address yet.
                m_TV_Label.Text = GetString(Resource.String.login_Login);
                m_TV_Name.Visibility = ViewStates.Gone;
                m_ET_Name.Visibility = ViewStates.Gone;
                m_ET_EMail.Text = GlobalItems.S.UserEmail;
                m_ET_EMail.SetBackgroundColor(Color.LightGray);
                m_ET_EMail.Enabled = true;

                m_TV_Password.Visibility = ViewStates.Visible;
                m_ET_Password.Visibility = ViewStates.Visible;
                m_ET_Password.Text = GlobalItems.S.UserPassword;
                m_ET_Password.InputType = Android.Text.InputTypes.TextVariationPassword | Android.Text.InputTypes.ClassText;

                m_B_1.Visibility = ViewStates.Visible;
                m_B_1.SetText(Resource.String.login_ResendValidation);
                m_B_2.Visibility = ViewStates.Visible;
                m_B_2.SetText(Resource.String.login_ResetPassword);
                // Only mode 101 shows the third button, which is the one M_B_3_Click acts on.
                m_B_3.Visibility = ViewStates.Visible;
                m_B_3.SetText(Resource.String.login_NoPassword);
                m_B_Right.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.login_Login), false);
            }
            else if (_mode == 102)
            {
                m_TV_Note.Visibility = ViewStates.Visible;
                m_B_WhyNeedAccount.Visibility = ViewStates.Gone;
                // User forgot password
                m_TV_Label.Text = GetString(Resource.String.login_Login);
                m_TV_Name.Visibility = ViewStates.Gone;
                m_ET_Name.Visibility = ViewStates.Gone;
                m_ET_EMail.Text = GlobalItems.S.UserEmail;
                m_ET_EMail.SetBackgroundColor(Color.LightCoral);
                m_ET_EMail.Enabled = true;

                m_TV_Password.Visibility = ViewStates.Visible;
                m_ET_Password.Visibility = ViewStates.Visible;
                m_ET_Password.Text = GlobalItems.S.UserPassword;
                m_ET_Password.InputType = Android.Text.InputTypes.TextVariationPassword | Android.Text.InputTypes.ClassText;

                m_B_1.Visibility = ViewStates.Visible;
                m_B_1.SetText(Resource.String.login_ResendValidation);
                m_B_2.Visibility = ViewStates.Visible;
                m_B_2.SetText(Resource.String.login_ResetPassword);
                m_B_3.Visibility = ViewStates.Gone;
                m_B_Right.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.login_Login), false);
            }
            if (_mode == 200)
            {
                m_TV_Note.Visibility = ViewStates.Visible;
                m_B_WhyNeedAccount.Visibility = ViewStates.Visible;
                // User is new and not registered
                m_TV_Label.Text = GetString(Resource.String.login_Register);
                m_TV_Name.Visibility = ViewStates.Visible;
                m_ET_Name.Visibility = ViewStates.Visible;
                m_ET_Name.Enabled = true;
                m_ET_Name.Text = GlobalItems.S.UserFirstName;
                m_ET_EMail.Text = GlobalItems.S.UserEmail;
                m_ET_EMail.SetBackgroundColor(Color.LightGray);
                m_ET_EMail.Enabled = true;
                m_TV_Password.Visibility = ViewStates.Visible;
                m_ET_Password.Visibility = ViewStates.Visible;
                m_ET_Password.Text = GlobalItems.S.UserPassword;
                // Registration keeps the password visible; M_B_Right_Click rejects it if it is
                // shorter than 4 characters.
                m_ET_Password.InputType = Android.Text.InputTypes.TextVariationVisiblePassword | Android.Text.InputTypes.ClassText;

                m_B_1.Visibility = ViewStates.Visible;
                m_B_1.SetText(Resource.String.login_HaveAccount);
                m_B_2.Visibility = ViewStates.Gone;
                m_B_3.Visibility = ViewStates.Gone;
                m_B_Right.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.Connect), false);
            }
            else if (_mode == 201)
            {
                m_TV_Note.Visibility = ViewStates.Visible;
                m_B_WhyNeedAccount.Visibility = ViewStates.Visible;
                // User is new and not registered
                m_TV_Label.Text = GetString(Resource.String.login_Register);
                m_TV_Name.Visibility = ViewStates.Visible;
                m_ET_Name.Visibility = ViewStates.Visible;
                m_ET_Name.Enabled = true;
                m_ET_Name.Text = GlobalItems.S.UserFirstName;
                m_ET_EMail.Text = GlobalItems.S.UserEmail;
                m_ET_EMail.SetBackgroundColor(Color.LightCoral);
                m_ET_EMail.Enabled = true;
                m_TV_Password.Visibility = ViewStates.Visible;
                m_ET_Password.Visibility = ViewStates.Visible;
                m_ET_Password.Text = GlobalItems.S.UserPassword;
                m_ET_Password.InputType = Android.Text.InputTypes.TextVariationVisiblePassword | Android.Text.InputTypes.ClassText;

                m_B_1.Visibility = ViewStates.Visible;
                m_B_1.SetText(Resource.String.login_HaveAccount);
                m_B_2.Visibility = ViewStates.Gone;
                m_B_3.Visibility = ViewStates.Gone;
                m_B_Right.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.Connect), false);
            }
            else if (_mode == 300)
            {
                m_TV_Note.Visibility = ViewStates.Gone;
                m_B_WhyNeedAccount.Visibility = ViewStates.Gone;
                //  User editing own registration.
                m_TV_Label.Text = GetString(Resource.String.notice_Heading);
                m_TV_Name.Visibility = ViewStates.Visible;
                m_ET_Name.Visibility = ViewStates.Visible;
                // In mode 300 the name and e-mail are shown but locked and the password fields are
                // hidden; pressing the right button moves to 301, which unlocks name and e-mail.
                m_ET_Name.Enabled = false;
                m_ET_Name.Text = GlobalItems.S.UserFirstName;
                m_ET_EMail.Text = GlobalItems.S.UserEmail;
                m_ET_EMail.SetBackgroundColor(Color.LightGray);
                m_ET_EMail.Enabled = false;

                m_TV_Password.Visibility = ViewStates.Gone;
                m_ET_Password.Visibility = ViewStates.Gone;

                m_B_1.Visibility = ViewStates.Visible;
                m_B_1.SetText(Resource.String.login_ChangePassword);
                m_B_2.Visibility = ViewStates.Visible;
                m_B_2.SetText(Resource.String.login_ResetPassword);
                m_B_3.Visibility = ViewStates.Gone;
                m_B_Right.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.Done), false);
            }
            else if (_mode == 301)
            {
                m_TV_Note.Visibility = ViewStates.Gone;
                m_B_WhyNeedAccount.Visibility = ViewStates.Gone;
                //  User editing own registration. Ready to update.
                m_TV_Label.Text = GetString(Resource.String.notice_Heading);
                m_TV_Name.Visibility = ViewStates.Visible;
                m_ET_Name.Visibility = ViewStates.Visible;
                m_ET_Name.Enabled = true;
                m_ET_Name.Text = GlobalItems.S.UserFirstName;
                m_ET_EMail.Text = GlobalItems.S.UserEmail;
                m_ET_EMail.SetBackgroundColor(Color.LightGray);
                m_ET_EMail.Enabled = true;
                m_TV_Password.Visibility = ViewStates.Gone;
                m_ET_Password.Visibility = ViewStates.Gone;

                m_B_1.Visibility = ViewStates.Visible;
                m_B_1.SetText(Resource.String.login_ChangePassword);
                m_B_2.Visibility = ViewStates.Visible;
                m_B_2.SetText(Resource.String.login_ResetPassword);
                m_B_3.Visibility = ViewStates.Gone;
                // In mode 301 the right button becomes the save action, which M_B_Right_Click
                // sends as an account update.
                m_B_Right.Text = UtilityClass.GetArrowButtonText(GetString(Resource.String.ButSaveAccount), false);
            }
            // The banner animation runs again on every layout change.
            _logoBanner.RunAnimation(true);
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        /// <summary>
        /// Submits the current form. Mode 300 only unlocks editing. In every other mode the entered
        /// values are first copied into the shared settings, the e-mail is validated, and one of
        /// three background requests is sent: register for 200/201, login for 100 to 102, or update
        /// for 301.
        /// </summary>
        private async void M_B_Right_Click(object sender, EventArgs e)
        {
            if (_mode == 300) // State when user presses button to allow editing of User account
            {
                _mode = 301;
                PrepView();
                return;
            }
            // Values are written to the settings before validation, so a rejected address is still
            // kept and shown again by PrepView. The e-mail is stored in lower case.
            GlobalItems.S.UserFirstName = m_ET_Name.Text;
            GlobalItems.S.UserEmail = m_ET_EMail.Text.ToLower();
            if (_mode != 301)
            {
                // In mode 301 the password field is hidden, so the stored password is kept and
                // sent unchanged with the update.
                GlobalItems.S.UserPassword = m_ET_Password.Text;
            }
            bool em1 = UtilityClass.IsValidEmail(m_ET_EMail.Text);
            bool em2 = true;
            try
            {
                // Queries MX records for the text after the last '@'; for a user at example.com it
                // asks about "example.com". Without an '@', LastIndexOf gives -1, and the whole
                // text is queried. Any exception leaves em2 true, so only a completed lookup that
                // returns no MX records rejects the domain.
                if ((await DnsLookupClient.QueryAsync(m_ET_EMail.Text.Substring(m_ET_EMail.Text.LastIndexOf('@') + 1), QueryType.MX, QueryClass.IN)).Answers.MxRecords().Count() <= 0) em2 = false;
            }
            catch (Exception) { }

            if ((!em1) || (!em2))
            {
                int itl = 0;
                // A rejected e-mail moves login modes to 102 and registration modes to 201, so
                // PrepView paints the field coral. Mode 301 keeps its mode and only gets a title.
                // If no case matches, itl stays 0 and the dialog shows no title.
                if ((_mode == 100) || (_mode == 101) || (_mode == 102))
                {
                    _mode = 102;
                    itl = Resource.String.login_LoginFailed;
                }
                else if ((_mode == 200) || (_mode == 201))
                {
                    _mode = 201;
                    itl = Resource.String.login_PasswordInvalid;
                }
                else if (_mode == 301)
                {
                    itl = Resource.String.notice_Heading;
                }
                ShowPopupDialog(itl, Resource.String.reg_InvalidEmail);
                PrepView();
                m_ET_EMail.RequestFocus();
                return;
            }

            if ((_mode == 200) || (_mode == 201))
            {
                // The length check applies only to registration, so logins and updates send
                // whatever password is stored. For example, "abc" (3 characters) is refused here
                // before any request is made.
                if (m_ET_Password.Text.Length < 4)
                {
                    ShowPopupDialog(Resource.String.login_PasswordInvalid, Resource.String.login_PasswordTooShort);
                    m_ET_Password.RequestFocus();
                    return;
                }
            }

            try
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetView(Resource.Layout.connecting);
                // The busy dialog can be dismissed by the user; the request still finishes and its
                // callback still tries to cancel it.
                builder.SetCancelable(true);
                m_D_Busy = builder.Create();
                m_D_Busy.Show();
            }
            catch (Exception)
            {
                // If the dialog cannot be built, the field becomes null and the later Cancel call
                // fails inside its own try, where the error is reported.
                m_D_Busy = null;
            }

            PhoneAppWebService.PhoneAppWebService paws = new PhoneAppWebService.PhoneAppWebService();


            if ((_mode == 200) || (_mode == 201))
            {
                // The request runs on a thread-pool task. View changes and dialogs are sent back
                // through RunOnUiThread, because Android views may only be touched on the UI
                // thread.
                Task t = new Task(() =>
                {
                    string cc = "unknown";
                    // The country code comes from the location helper's address when one exists,
                    // otherwise from the device locale; if neither is available it stays
                    // "unknown".
                    if (GlobalItems.mLH.Address != null)
                    {
                        cc = GlobalItems.mLH.Address.CountryCode;
                    }
                    else if (Java.Util.Locale.Default != null)
                    {
                        cc = Java.Util.Locale.Default.Country;
                    }
                    // en-US, en-GB, fr-CA, fr-FR, pt-BR, pt-PT
                    string lc = "unknown";
                    if (Java.Util.Locale.Default != null)
                    {
                        lc = Java.Util.Locale.Default.ToLanguageTag();
                    }
                    bool registered = false;
                    bool emailAlreadyUsed = false;
                    try
                    {
                        // The two empty strings are passed as positional arguments of
                        // RegisterUser, and the platform is sent as "Android".
                        Newtonsoft.Json.Linq.JObject jo = paws.RegisterUser(GlobalItems.S.UserEmail, GlobalItems.S.UserFirstName, "", "", cc, lc, GlobalItems.S.UserPassword, "Android");
                        if (jo != null)
                        {
                            // A status of 1 means the account was created. For any other status,
                            // the warning text is compared exactly against one message to detect
                            // an address that is already registered.
                            if (jo["status"].ToObject<int>() == 1)
                            {
                                registered = true;
                            }
                            else
                            {
                                string w = jo["warning"].ToString();
                                if (w.Equals("E-mail already registered"))
                                {
                                    emailAlreadyUsed = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A null response or any exception leaves both flags false, which the UI
                        // callback treats as having no server response.
                        BravodexAnalytics.HandleException(nameof(ActivityLoginRegister), "REGISTER", ex);
                    }

                    RunOnUiThread(new Action(() =>
                    {
                        try
                        {
                            m_D_Busy.Cancel();
                        }
                        catch (Exception ex)
                        {
                            BravodexAnalytics.HandleException(nameof(ActivityLoginRegister), "REGISTER", ex);
                        }
                        // A successful registration marks the user as registered and saves the
                        // settings, then switches to login (100) while the user confirms the
                        // e-mail. The "%1" in the message is replaced with the stored address.
                        if (registered)
                        {
                            GlobalItems.S.FlagUserRegistered = true;
                            GlobalItems.FlagGetMProNewUser = true;
                            GlobalItems.S.Save();
                            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxEndConfirm);
                            string s1 = GetString(Resource.String.reg_EmailCheckForValidation);
                            string s2 = s1.Replace("%1", GlobalItems.S.UserEmail);
                            ShowPopupDialog(Resource.String.login_Register0, s2);
                            _mode = 100;    // Offer to resend validation if needed
                            PrepView();
                        }
                        else if (emailAlreadyUsed)
                        {
                            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                            ShowPopupDialog(Resource.String.login_PasswordInvalid, Resource.String.login_PasswordInvalidNote);
                            _mode = 100;
                            PrepView();
                        }
                        else
                        {
                            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                            ShowPopupDialog(Resource.String.login_PasswordInvalid, Resource.String.login_NoResponseInternet);
                            // Any other failure returns to the plain registration layout, 200,
                            // which also clears the coral marking from 201.
                            _mode = 200;
                            PrepView();
                        }
                    }));
                });
                t.Start();
            }
            else if ((_mode == 100) || (_mode == 101) || (_mode == 102))
            {
                Task t = new Task(() =>
                {
                    bool loggedIn = false;
                    bool needEmailVerification = false;
                    try
                    {
                        Newtonsoft.Json.Linq.JObject jo = paws.LoginUser(GlobalItems.S.UserEmail, GlobalItems.S.UserPassword);
                        if (jo != null)
                        {
                            if (jo["status"].ToObject<int>() == 1)
                            {
                                // A status of 1 alone is not enough; the user must also be flagged
                                // as verified. If not, needEmailVerification is set and the UI
                                // offers to resend the verification mail.
                                if ((bool)jo["result"]["user"]["is_verified"])
                                {
                                    GlobalItems.S.UserID_DB = jo["result"]["user"]["id"].ToObject<long>();
                                    GlobalItems.S.UserFirstName = (string)jo["result"]["user"]["name"];
                                    loggedIn = true;
                                    // The module list and allowed features are cleared before
                                    // being rebuilt from the response. A login that returns no
                                    // modules therefore leaves both lists empty.
                                    GlobalItems.Bravodexs.Clear();
                                    GlobalItems.S.UserAllowedFeatures.Clear();
                                    if (jo["result"]["modules"].HasValues)
                                    {
                                        foreach (Newtonsoft.Json.Linq.JToken jt in jo["result"]["modules"])
                                        {
                                            BravodexModule m = new BravodexModule();
                                            m.SerialNumber = (string)jt["serial_no"];
                                            m.MAC = (string)jt["mac_address"];
                                            m.Name = (string)jt["module_name"];
                                            m.ModuleID = (int)jt["module_id"];
                                            // Each module received gets the current time as its
                                            // last validation.
                                            m.LastValidation = DateTime.Now;
                                            GlobalItems.Bravodexs.Add(m);
                                        }
                                    }
                                    GlobalItems.S.M3DEmailAddr = GlobalItems.S.UserEmail;
                                    // The rebuilt module list is exported once, after every module
                                    // has been added.
                                    GlobalItems.Bravodexs.Export();
                                }
                                else
                                {
                                    needEmailVerification = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        BravodexAnalytics.HandleException(nameof(ActivityLoginRegister), "LOGIN", ex);
                    }

                    RunOnUiThread(new Action(() =>
                    {
                        try
                        {
                            m_D_Busy.Cancel();
                        }
                        catch (Exception ex)
                        {
                            BravodexAnalytics.HandleException(nameof(ActivityLoginRegister), "LOGIN", ex);
                        }
                        if (loggedIn)
                        {
                            GlobalItems.S.FlagUserRegistered = true;
                            GlobalItems.S.FlagHighPrecisionUnits = true;
                            GlobalItems.S.Save();
                            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxEndConfirm);
                            // After login the screen finishes and opens the next one: pairing when
                            // no module came back, the module list otherwise. ClearTop drops any
                            // copy of the target screen that is already on the stack above older
                            // entries.
                            if (GlobalItems.Bravodexs.Count == 0)
                            {
                                Finish();
                                Intent i = new Intent(this, typeof(ActivityPairBravodex));
                                i.AddFlags(ActivityFlags.ClearTop);
                                StartActivity(i);
                            }
                            else
                            {
                                Finish();
                                Intent i = new Intent(this, typeof(ActivityModuleList));
                                i.AddFlags(ActivityFlags.ClearTop);
                                StartActivity(i);
                            }
                        }
                        else if (needEmailVerification)
                        {
                            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                            string s1 = GetString(Resource.String.reg_EmailCheckForValidation);
                            string s2 = s1.Replace("%1", GlobalItems.S.UserEmail);
                            ShowPopupDialog(Resource.String.login_Register0, s2);
                            // Mode 101 reveals the third button so the verification e-mail can be
                            // sent again.
                            _mode = 101;
                            PrepView();
                        }
                        else
                        {
                            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                            ShowPopupDialog(Resource.String.login_LoginFailed, Resource.String.login_LoginFailedNote);
                            // A null response, an exception, or a status other than 1 all show the
                            // same login-failed message and return to mode 100.
                            _mode = 100;
                            PrepView();
                        }
                    }));
                });
                t.Start();

            }
            else if (_mode == 301)
            {
                // Sends the edited name and e-mail, with the unchanged stored password and fresh
                // country and language codes, for the user's server ID. The ID is narrowed from
                // long to int for this call.
                Task t = new Task(() =>
                {
                    bool updated = false;
                    try
                    {
                        string cc = "unknown";
                        if (GlobalItems.mLH.Address != null)
                        {
                            cc = GlobalItems.mLH.Address.CountryCode;
                        }
                        else if (Java.Util.Locale.Default != null)
                        {
                            cc = Java.Util.Locale.Default.Country;
                        }
                        // en-US, en-GB, fr-CA, fr-FR, pt-BR, pt-PT
                        string lc = "unknown";
                        if (Java.Util.Locale.Default != null)
                        {
                            lc = Java.Util.Locale.Default.ToLanguageTag();
                        }
                        Newtonsoft.Json.Linq.JObject jo = paws.UpdateUserDetail((int)GlobalItems.S.UserID_DB, GlobalItems.S.UserEmail, GlobalItems.S.UserPassword, cc, lc, GlobalItems.S.UserFirstName);
                        // Only a non-null response with a status of 1 counts as updated.
                        if ((jo != null) && ((jo["status"].ToObject<int>() == 1)))
                        {
                            updated = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        BravodexAnalytics.HandleException(nameof(ActivityLoginRegister), "USER_UPDATE", ex);
                    }

                    RunOnUiThread(new Action(() =>
                    {
                        try
                        {
                            m_D_Busy.Cancel();
                        }
                        catch (Exception ex)
                        {
                            BravodexAnalytics.HandleException(nameof(ActivityLoginRegister), "UPDATE", ex);
                        }
                        if (updated)
                        {
                            GlobalItems.S.FlagUserRegistered = true;
                            GlobalItems.S.Save();
                            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxEndConfirm);
                            string s1 = GetString(Resource.String.reg_EmailCheckForValidation);
                            string s2 = s1.Replace("%1", GlobalItems.S.UserEmail);
                            ShowPopupDialog(Resource.String.login_Register0, s2);
                            // After a successful update the screen returns to login mode and shows
                            // the e-mail check message for the new address.
                            _mode = 100;
                            PrepView();
                        }
                        else
                        {
                            GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                            ShowPopupDialog(Resource.String.login_PasswordInvalid, Resource.String.login_NoResponseInternet);
                            // On failure the mode stays 301, so the fields stay editable and show
                            // the values already copied into the settings.
                            PrepView();
                        }

                    }));
                });
                t.Start();
            }
        }

        /// <summary>
        /// Closes the screen; because of NoHistory it does not come back on Back.
        /// </summary>
        private void M_B_Left_Click(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Asks the server to send the verification e-mail again. This acts only in mode 101, the
        /// only mode where this button is visible. The MX lookup here is the blocking Query, so the
        /// click handler waits for its result.
        /// </summary>
        private void M_B_3_Click(object sender, EventArgs e)
        {
            if (_mode == 101) // (Not validated i.e. no password)
            {

                PhoneAppWebService.PhoneAppWebService paws = new PhoneAppWebService.PhoneAppWebService();
                try
                {
                    bool em1 = UtilityClass.IsValidEmail(m_ET_EMail.Text);
                    bool em2 = true;
                    try
                    {
                        if (DnsLookupClient.Query(m_ET_EMail.Text.Substring(m_ET_EMail.Text.LastIndexOf('@') + 1), QueryType.MX, QueryClass.IN).Answers.MxRecords().Count() <= 0) em2 = false;
                    }
                    catch (Exception) { }
                    if (em1 && em2)
                    {
                        // The request uses the field's current text in lower case, while the
                        // message below shows the address stored in the settings.
                        paws.ResendVerification(m_ET_EMail.Text.ToLower());
                        string s1 = GetString(Resource.String.reg_EmailCheckForValidation);
                        string s2 = s1.Replace("%1", GlobalItems.S.UserEmail);

                        ShowPopupDialog(Resource.String.login_Register0, s2);
                        _mode = 100;    // Offer to resend validation if needed
                        PrepView();
                    }
                    else
                    {
                        ShowPopupDialog(Resource.String.login_PasswordInvalid, Resource.String.reg_InvalidEmail);
                        // A rejected address moves to mode 102 so PrepView paints the field coral,
                        // and focus returns to the e-mail field.
                        _mode = 102;    // M_ET_Email invalid
                        PrepView();
                        m_ET_EMail.RequestFocus();
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the web call are reported under a separate screen and action
                    // label instead of being shown to the user.
                    BravodexAnalytics.HandleException("ActivityLoginReset", "PwdReset", ex);
                }
            }
        }

        /// <summary>
        /// Asks the server to send a password-reset link to the address in the field. It works in
        /// the login modes and in the read-only account view (300), where the field is locked but
        /// still holds the stored e-mail.
        /// </summary>
        private void M_B_2_Click(object sender, EventArgs e)
        {
            if ((_mode == 100) || (_mode == 101) || (_mode == 102) || (_mode == 300))
            {
                PhoneAppWebService.PhoneAppWebService paws = new PhoneAppWebService.PhoneAppWebService();
                try
                {
                    bool em1 = UtilityClass.IsValidEmail(m_ET_EMail.Text);
                    bool em2 = true;
                    try
                    {
                        if (DnsLookupClient.Query(m_ET_EMail.Text.Substring(m_ET_EMail.Text.LastIndexOf('@') + 1), QueryType.MX, QueryClass.IN).Answers.MxRecords().Count() <= 0) em2 = false;
                    }
                    catch (Exception) { }
                    if (em1 && em2)
                    {
                        paws.ResetPassword(m_ET_EMail.Text.ToLower());
                        ShowPopupDialog(Resource.String.login_PasswordInvalid, Resource.String.login_PasswordResetFollowLink);
                        // After a reset request the screen moves to login mode, even when it
                        // started from the account view.
                        _mode = 100;    // Offer to resend validation if needed
                        PrepView();
                    }
                    else
                    {
                        ShowPopupDialog(Resource.String.login_PasswordInvalid, Resource.String.reg_InvalidEmail);
                        _mode = 102;    // M_ET_Email invalid
                        PrepView();
                        m_ET_EMail.RequestFocus();
                    }
                }
                catch (Exception ex)
                {
                    BravodexAnalytics.HandleException("ActivityLoginReset", "PwdReset", ex);
                }
            }
        }

        /// <summary>
        /// Switches between registration and login modes. In mode 300 the button is labelled for a
        /// password change, but it actually signs the user out locally: it sets the server ID to 0,
        /// clears and exports the module list, turns BLE off, clears the allowed features, saves
        /// the settings, and shows the login layout. Modes 301 and 0 match no branch, so only
        /// PrepView runs.
        /// </summary>
        private void M_B_1_Click(object sender, EventArgs e)
        {
            if ((_mode == 200) || (_mode == 201))
            {
                _mode = 100;    // Had account
            }
            else if ((_mode == 100) || (_mode == 101) || (_mode == 102))
            {
                _mode = 200; // No account
            }
            else if (_mode == 300)
            {
                _mode = 100;
                GlobalItems.S.UserID_DB = 0;
                GlobalItems.Bravodexs.Clear();
                GlobalItems.Bravodexs.Export();
                GlobalItems.S.FlagUseBLE = false;
                GlobalItems.S.UserAllowedFeatures.Clear();
                GlobalItems.S.Save();
            }
            PrepView();
        }

        /// <summary>
        /// Shows a message dialog with string resource IDs for both title and message; a title of 0
        /// means no title. The OK button only closes the dialog, and a failure to show it is
        /// reported instead of being thrown.
        /// </summary>
        private void ShowPopupDialog(int title, int message)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            if (title != 0) builder.SetTitle(GetString(title));
            builder.SetMessage(GetString(message));

            builder.SetNeutralButton(GetString(Resource.String.ok), (s, e) =>
            {
            });
            try
            {
                builder.Create().Show();
            }
            catch (Exception ex)
            {
                List<String> L = new List<String>();
                L.Add(title.ToString());
                L.Add(message.ToString());
                BravodexAnalytics.HandleException(nameof(ActivityLoginRegister), "ShowPopupDialog1", ex);
            }
        }

        /// <summary>
        /// Same as the overload above, but the message is text that has already been built, such as
        /// the validation notice with the address substituted in.
        /// </summary>
        private void ShowPopupDialog(int title, string message)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            if (title != 0) builder.SetTitle(GetString(title));
            builder.SetMessage(message);

            builder.SetNeutralButton(GetString(Resource.String.ok), (s, e) =>
            {
            });
            try
            {

                builder.Create().Show();
            }
            catch (Exception ex)
            {
                List<String> L = new List<String>();
                L.Add(title.ToString());
                L.Add(message);
                BravodexAnalytics.HandleException(nameof(ActivityLoginRegister), "ShowPopupDialog2", ex);
            }
        }
    }
}
