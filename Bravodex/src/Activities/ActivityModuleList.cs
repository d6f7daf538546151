/*
 * Shows the stored modules in a vertical list and lets the user select them, keeping the selection
 * as a flag on each module in the shared GlobalItems.Bravodexs list. The adapter creates view
 * holders that turn row, icon, tick and long-press taps into positions and raise them as adapter
 * events, which the activity handles. A counter in the activity tracks how many modules are
 * selected and decides which action buttons show. From there the selection can become the active
 * connection target, open a detail screen, be shared as text with its PIN, or be deregistered on
 * the web service and removed after a confirmation dialog. OnCreate finds the views and clears old
 * selections; OnResume rebuilds the adapter each time and goes to pairing when the list is empty.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Widget;
using Bravodex.Classes;
using Bravodex.Model;
using Bravodex.Views;
using Newtonsoft.Json.Linq;
using Android.Graphics;
using Android.Content;
using ActivityFlags = Android.Content.ActivityFlags;
using PhoneAppWebService;
using System.Threading.Tasks;

namespace Bravodex.Activities
{
    // - This is the Androidmanifest.xml for this activitiy:
    // <activity android:name=".Activities.ActivityModuleList" android:label="ActivityModuleList" android:noHistory="true" android:screenOrientation="portrait" />
    [Activity(Label = "ActivityModuleList", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityModuleList : AppCompatActivity
    {
        LogoBannerView m_LogoBanner;
        ImageButton m_IB_Cancel;
        ImageButton m_IB_Delete;
        ImageButton m_IB_Share;
        ImageButton m_IB_Info;
        ImageButton m_IB_Add;
        Button m_B_UseThis;


        RecyclerView m_RV_List;
        RecyclerView.LayoutManager m_RV_LM;
        /// <summary>
        /// Replaced with a new instance on every OnResume; the click handlers call its notify
        /// methods to redraw rows.
        /// </summary>
        BravodexModuleAdapter adapter;

        /// <summary>
        /// Count of selected modules, kept in step by Adapter_ItemClickLeft and reset by Cancel and
        /// Delete. At 0 every action control is hidden, and at 1 Info and UseThis are shown.
        /// </summary>
        int m_NumSelected;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without the global settings object, StartupPrep takes over and the method returns
            // before the layout is set, so none of the view fields below get assigned.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            SetContentView(Resource.Layout.activitiy_settings_module_list);
            m_LogoBanner = FindViewById<LogoBannerView>(Resource.Id.LogoBanner);
            m_LogoBanner.ClearButtonLeft();
            m_LogoBanner.ClearButtonRight();

            m_IB_Cancel = FindViewById<ImageButton>(Resource.Id.IB_Cancel);
            m_IB_Delete = FindViewById<ImageButton>(Resource.Id.IB_Delete);
            m_IB_Share = FindViewById<ImageButton>(Resource.Id.IB_Share);
            m_IB_Info = FindViewById<ImageButton>(Resource.Id.IB_Info);
            m_IB_Add = FindViewById<ImageButton>(Resource.Id.IB_Add);

            m_IB_Cancel.Click += M_IB_Cancel_Click;
            m_IB_Delete.Click += M_IB_Delete_Click;
            m_IB_Share.Click += M_IB_Share_Click;
            m_IB_Info.Click += M_IB_Info_Click;
            m_IB_Add.Click += M_IB_Add_Click;

            m_B_UseThis = FindViewById<Button>(Resource.Id.B_UseThis);
            m_B_UseThis.Click += M_B_UseThis_Click;

            m_RV_List = FindViewById<RecyclerView>(Resource.Id.RV_List);

            // The selection flags live on the shared module objects and may remain from an earlier
            // visit, so they are cleared here to match the counter's starting value of 0.
            foreach (BravodexModule mod in GlobalItems.Bravodexs)
            {
                mod.selected = false;
            }

            m_RV_LM = new LinearLayoutManager(this, LinearLayoutManager.Vertical, false);
            m_RV_List.SetLayoutManager(m_RV_LM);
            // Every action control starts hidden. Invisible keeps the image buttons' space in the
            // layout, while Gone also removes the space of the UseThis button.
            m_IB_Cancel.Visibility = ViewStates.Invisible;
            m_IB_Delete.Visibility = ViewStates.Invisible;
            m_IB_Share.Visibility = ViewStates.Invisible;
            m_IB_Info.Visibility = ViewStates.Invisible;
            m_B_UseThis.Visibility = ViewStates.Gone;
        }


        /// <summary>
        /// Acts on the first selected module found. The button is shown only while the counter is
        /// 1, so this is normally the single selected module.
        /// </summary>
        private void M_B_UseThis_Click(object sender, EventArgs e)
        {
            foreach (BravodexModule mod in GlobalItems.Bravodexs)
            {
                if ( mod.selected)
                {
                    // Switches the connection mode to BLE with this module's name and saves the
                    // settings before any navigation. The module is also stored globally for the
                    // screens that follow.
                    GlobalItems.S.FlagUseBLE = true;
                    GlobalItems.S.FlagUsePhone = false;
                    GlobalItems.S.BleDeviceName = mod.Name;
                    GlobalItems.S.Save();

                    GlobalItems.SelectedModule = mod;

                    Intent myIntent;
                    // On a first run, the intro screen takes priority over the recorded return
                    // target.
                    if (GlobalItems.S.FlagFirstTime)
                    {
                        myIntent = new Intent(this, typeof(ActivityIntroBravodexDevice));
                        myIntent.AddFlags(ActivityFlags.ClearTop);
                        StartActivity(myIntent);
                        return ;
                    }

                    // Chooses where to go back to. FirstTime and Universal share one destination,
                    // and any value not listed falls through the default label to the main
                    // settings screen.
                    switch (GlobalItems.eMeasureUsingReturnTo)
                    {
                        case GlobalItems.MeasureUsingReturnTo.FirstTime:
                        case GlobalItems.MeasureUsingReturnTo.Universal:
                            myIntent = new Intent(this, typeof(UniversalBravodexActivity));
                            break;

                        case GlobalItems.MeasureUsingReturnTo.TutMenu:
                            myIntent = new Intent(this, typeof(TutMenuActivity));
                            break;

                        case GlobalItems.MeasureUsingReturnTo.DrawMeasurement:
                            myIntent = new Intent(this, typeof(ActivityDrawMeasurement));
                            break;

                        default:
                        case GlobalItems.MeasureUsingReturnTo.SettingsMain:
                            myIntent = new Intent(this, typeof(ActivitySettingsMain));
                            break;

                        case GlobalItems.MeasureUsingReturnTo.Main:
                            myIntent = new Intent(this, typeof(MainActivity));
                            break;
                    }

                    // ClearTop brings the target activity to the top of the stack, closing any
                    // activities above it.
                    myIntent.AddFlags(ActivityFlags.ClearTop);
                    StartActivity(myIntent);

                    return;
                }
            }
        }


        /// <summary>
        /// Opens the detail screen for the first selected module only. The button is visible only
        /// while exactly one module is selected.
        /// </summary>
        private void M_IB_Info_Click(object sender, EventArgs e)
        {
            foreach (BravodexModule mod in GlobalItems.Bravodexs)
            {
                if ( mod.selected)
                {
                    ShowInfo(mod);
                    return;
                }
            }
        }


        /// <summary>
        /// Builds one plain-text message with a heading line, then a block for each selected module
        /// with its name, serial number and PIN. The message is handed to the system share chooser.
        /// </summary>
        private void M_IB_Share_Click(object sender, EventArgs e)
        {
            string str = GetString(Resource.String.EnterPinMessage2) + ":\r\n";

            foreach (BravodexModule mod in GlobalItems.Bravodexs)
            {
                if (mod.selected)
                {
                    // A module that is owned and has no password gets a new code here. The
                    // web-service reset runs on a Task that is started but not awaited, so the
                    // message uses the locally generated code. The list is then exported so the
                    // new password is stored.
                    if (string.IsNullOrEmpty(mod.Password) && !mod.Borrowed)
                    {
                        mod.Password = UtilityClass.RandomPincode(6);

                        Task t = new Task(() => {
                            PhoneAppWebService.PhoneAppWebService ws = new PhoneAppWebService.PhoneAppWebService();

                            ws.ResetModulePassword((int)GlobalItems.S.UserID_DB, mod.SerialNumber, mod.Password);
                        });
                        t.Start();

                        Bravodex.Model.BravodexModuleExtensions.Export(GlobalItems.Bravodexs);
                    }

                    str += "\r\n";
                    str += GetString(Resource.String.Device) + " " + mod.Name + "\r\n";
                    str += GetString(Resource.String.Serial_number) + ": " + mod.SerialNumber + "\r\n";
                    // Borrowed modules show a placeholder string in place of the PIN.
                    if (!mod.Borrowed)
                        str += GetString(Resource.String.Pin1) + ": " + mod.Password + "\r\n";
                    else
                        str += GetString(Resource.String.Pin1) + ": " + GetString(Resource.String.ItemIsBorrowedPinCode) + "\r\n";
                    str += "\r\n";
                }
            }
            str += GetString(Resource.String.ShareMiddleMessage);
            string strSubject = GetString(Resource.String.EnterPinMessage2);

            Intent sendIntent = new Intent();
            sendIntent.SetAction(Intent.ActionSend);
            sendIntent.SetType("text/plain");
            sendIntent.PutExtra(Intent.ExtraSubject, strSubject);
            sendIntent.PutExtra(Intent.ExtraText, str);
            // The chooser lets the user pick the app that receives the ACTION_SEND text and
            // subject.
            Intent chooser = Intent.CreateChooser(sendIntent, GetString(Resource.String.ShareVia));

            if (chooser != null)
                StartActivity(chooser);
        }


        /// <summary>
        /// Clears each selected flag and notifies only the rows that changed, then resets the
        /// counter and hides every action control.
        /// </summary>
        private void M_IB_Cancel_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < GlobalItems.Bravodexs.Count; i++)
            {
                if ( GlobalItems.Bravodexs[i].selected )
                {
                    GlobalItems.Bravodexs[i].selected = false;
                    adapter.NotifyItemChanged(i);
                }
            }
            m_NumSelected = 0;
            m_IB_Cancel.Visibility = ViewStates.Invisible;
            m_IB_Delete.Visibility = ViewStates.Invisible;
            m_IB_Share.Visibility = ViewStates.Invisible;
            m_IB_Info.Visibility = ViewStates.Invisible;
            m_B_UseThis.Visibility = ViewStates.Gone;
        }


        /// <summary>
        /// Collects the selected modules first so that the dialog can state how many there are.
        /// With none selected, it returns without showing a dialog. For example, with three
        /// selected, "%1" in the plural message becomes "3".
        /// </summary>
        private void M_IB_Delete_Click(object sender, EventArgs e)
        {
            List<BravodexModule> listRemove = new List<BravodexModule>();
            foreach (BravodexModule mod in GlobalItems.Bravodexs)
            {
                if (mod.selected)
                {
                    listRemove.Add(mod);
                }
            }
            int num = listRemove.Count;
            string str = "";
            if (num == 1)
            {
                str = GetString(Resource.String.chooseModuleDelete);
            }
            else if ( num > 1)
            {
                str = GetString(Resource.String.chooseModulesDelete).Replace("%1", num.ToString());
            }
            else
                return;

            AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            alert.SetMessage(str);
            alert.SetPositiveButton(GetString(Resource.String.ed_Delete), (s, _e) =>
            {
                // Deregistration runs on a background thread. A module counts as removed only when
                // the reply is non-null and its "status" field equals 1. Any other result leaves
                // the module in the list.
                Task.Run(() =>
                {
                    PhoneAppWebService.PhoneAppWebService ws = new PhoneAppWebService.PhoneAppWebService();
                    List<BravodexModule> listDone = new List<BravodexModule>();
                    foreach (BravodexModule mod in listRemove)
                    {
                        bool success = false;

                        JObject jReply = ws.DeRegisterModuleForUser((int)GlobalItems.S.UserID_DB, mod.SerialNumber);
                        if (jReply != null)
                        {
                            int status = jReply["status"].ToObject<int>();
                            if ( status == 1)
                                success = true;
                        }

                        if (success)
                            listDone.Add(mod);
                    }

                    // The list change, the export and the adapter refresh are marshalled back to
                    // the UI thread. NotifyDataSetChanged is used because removals shift the
                    // positions of the remaining rows.
                    RunOnUiThread(() =>
                    {
                        foreach (BravodexModule mod in listDone)
                            GlobalItems.Bravodexs.Remove(mod);

                        Bravodex.Model.BravodexModuleExtensions.Export(GlobalItems.Bravodexs);

                        adapter.NotifyDataSetChanged();
                        m_NumSelected = 0;

                        m_IB_Cancel.Visibility = ViewStates.Invisible;
                        m_IB_Delete.Visibility = ViewStates.Invisible;
                        m_IB_Share.Visibility = ViewStates.Invisible;
                        m_IB_Info.Visibility = ViewStates.Invisible;
                        m_B_UseThis.Visibility = ViewStates.Gone;
                        GlobalItems.SFX.PlaySFX(GlobalItems.SFX.SfxClearCancel);
                    });
                });
            });
            // The negative button only dismisses the dialog, so nothing is deregistered or
            // removed.
            alert.SetNegativeButton(GetString(Resource.String.ed_Cancel), (s, _e) => {return; });
            AndroidX.AppCompat.App.AlertDialog d = alert.Create();
            d.Show();
        }


        /// <summary>
        /// Opens the pairing screen to add another module.
        /// </summary>
        private void M_IB_Add_Click(object sender, EventArgs e)
        {
            Intent myIntent = new Intent(this, typeof(ActivityPairBravodex));
            myIntent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(myIntent);
        }


        /// <summary>
        /// The adapter is rebuilt against GlobalItems.Bravodexs on every resume, and the four
        /// handlers are attached to the new instance, so the rows reflect the current list each
        /// time the screen returns.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();


            adapter = new BravodexModuleAdapter(this, GlobalItems.Bravodexs);
            adapter.ItemClick += Adapter_ItemClick;
            adapter.ItemClickLeft += Adapter_ItemClickLeft;
            adapter.ItemClickRight += Adapter_ItemClickRight;
            adapter.ItemLongTap += Adapter_ItemLongTap;
            m_RV_List.SetAdapter(adapter);

            // With no modules there is nothing to pick, so the pairing screen is started.
            // Otherwise the banner animation runs.
            if (GlobalItems.Bravodexs.Count == 0)
            {
                Intent myIntent = new Intent(this, typeof(ActivityPairBravodex));
                myIntent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(myIntent);
            }
            else
            {
                m_LogoBanner.RunAnimation(true);
            }

            // Swop font
            TextView tvHeading = FindViewById<TextView>(Resource.Id.textView1);
            // Sets a base size of 20, then enables uniform auto-sizing between 14 and 22 sp in 1
            // sp steps. The button below uses a range of 12 to 20.
            tvHeading.TextSize = 20;
            tvHeading.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(tvHeading, 14, 22, 1, (int)Android.Util.ComplexUnitType.Sp);

            m_B_UseThis.TextSize = 18;
            m_B_UseThis.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(m_B_UseThis, 12, 20, 1, (int)Android.Util.ComplexUnitType.Sp);
        }


        /// <summary>
        /// The detail screen gets its module through GlobalItems.SelectedModule, so that is set
        /// before the activity is started.
        /// </summary>
        void ShowInfo(BravodexModule mod)
        {
            GlobalItems.SelectedModule = mod;
            StartActivity(typeof(ActivityModuleDetail));
        }


        /// <summary>
        /// A long press opens the details of that row directly, without changing its selection.
        /// </summary>
        private void Adapter_ItemLongTap(object sender, int e)
        {
            ShowInfo(GlobalItems.Bravodexs[e]);
        }


        /// <summary>
        /// Taps on the tick image are received but ignored. OnBindViewHolder also keeps the tick
        /// invisible.
        /// </summary>
        private void Adapter_ItemClickRight(object sender, int e)
        {
        }


        /// <summary>
        /// Toggles the module at position e and keeps the counter and buttons in step. From 0, the
        /// first selection shows all five controls. A second selection makes the count 2 and hides
        /// Info and UseThis. Deselecting back to 1 shows them again, and reaching 0 hides
        /// everything. The row is then rebound so its background shows the new state.
        /// </summary>
        private void Adapter_ItemClickLeft(object sender, int e)
        {
            GlobalItems.Bravodexs[e].selected = !GlobalItems.Bravodexs[e].selected;
            
            if ( GlobalItems.Bravodexs[e].selected)
            {
                if (m_NumSelected == 0)
                {
                    m_IB_Cancel.Visibility = ViewStates.Visible;
                    m_IB_Delete.Visibility = ViewStates.Visible;
                    m_IB_Share.Visibility = ViewStates.Visible;
                    m_IB_Info.Visibility = ViewStates.Visible;
                    m_B_UseThis.Visibility = ViewStates.Visible;
                }
                else
                {
                    m_IB_Info.Visibility = ViewStates.Invisible;
                    m_B_UseThis.Visibility = ViewStates.Gone;
                }
                m_NumSelected += 1;
            }
            else
            {
                m_NumSelected -= 1;
                if (m_NumSelected == 1)
                {
                    m_IB_Info.Visibility = ViewStates.Visible;
                    m_B_UseThis.Visibility = ViewStates.Visible;
                }
                else if ( m_NumSelected == 0)
                {
                    m_IB_Cancel.Visibility = ViewStates.Invisible;
                    m_IB_Delete.Visibility = ViewStates.Invisible;
                    m_IB_Share.Visibility = ViewStates.Invisible;
                    m_IB_Info.Visibility = ViewStates.Invisible;
                    m_B_UseThis.Visibility = ViewStates.Gone;
                }
            }

            adapter.NotifyItemChanged(e);
        }


        /// <summary>
        /// A tap anywhere on the row behaves the same as a tap on its icon.
        /// </summary>
        private void Adapter_ItemClick(object sender, int e)
        {
            Adapter_ItemClickLeft(sender, e);
        }

    }

    /// <summary>
    /// Holds one row's views, applies the fonts and auto-sizing, and turns taps on the row and its
    /// images into position callbacks. The context field is kept for resolving the selected
    /// background colour.
    /// </summary>
    class BravodexModuleViewHolder : RecyclerView.ViewHolder
    {
        Context context;
        View m_view;

        public TextView DeviceName { get; private set; }
        public TextView DeviceSerialNumber { get; private set; }
        public ImageView Icon { get; private set; }
        public ImageView Tick { get; private set; }


        /// <summary>
        /// Click handlers are attached once per holder. Each one reads LayoutPosition at the moment
        /// of the click, so a recycled holder reports the row it currently shows.
        /// </summary>
        public BravodexModuleViewHolder(View itemView, Context context, Action<int> listener, Action<int> listenerL, Action<int> listenerR, Action<int> longTap) : base(itemView)
        {
            this.context = context;
            m_view = itemView;

            DeviceName = itemView.FindViewById<TextView>(Resource.Id.tvDeviceName);
            DeviceSerialNumber = itemView.FindViewById<TextView>(Resource.Id.tvDeviceSerialNumber);
            Icon = itemView.FindViewById<ImageView>(Resource.Id.iconImage);
            Tick = itemView.FindViewById<ImageView>(Resource.Id.tickImage);

            DeviceName.TextSize = 20;
            DeviceName.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(DeviceName, 12, 24, 1, (int)Android.Util.ComplexUnitType.Sp);

            DeviceSerialNumber.TextSize = 18;
            DeviceSerialNumber.SetTypeface(GlobalItems.tfAvenirBook, TypefaceStyle.Normal);
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(DeviceSerialNumber, 10, 20, 1, (int)Android.Util.ComplexUnitType.Sp);

            itemView.Click += (sender, e) => listener(LayoutPosition);
            itemView.LongClick += (sender, e) => longTap(LayoutPosition);
            Icon.Click += (sender, e) => listenerL(LayoutPosition);
            Tick.Click += (sender, e) => listenerR(LayoutPosition);
        }

        /// <summary>
        /// A selected row gets the ButtonSelected colour resource as its background, and any other
        /// row gets black. OnBindViewHolder calls this on each bind so that recycled rows do not
        /// keep an old state.
        /// </summary>
        public void SetSelected(bool selected = true)
        {
            if ( selected)
            {
                m_view.SetBackgroundColor(new Color(context.GetColor(Resource.Color.ButtonSelected)));
            }
            else
            {
                m_view.SetBackgroundColor(Color.Black);
            }
        }
    }

    /// <summary>
    /// The devices field refers to the list passed in, and the activity passes
    /// GlobalItems.Bravodexs, so removals from that list appear after a notify call. The private
    /// relay methods turn holder callbacks into public events carrying the position.
    /// </summary>
    class BravodexModuleAdapter : RecyclerView.Adapter
    {
        public Activity activity;
        public List<BravodexModule> devices;

        public event EventHandler<int> ItemLongTap;
        public event EventHandler<int> ItemClick;
        public event EventHandler<int> ItemClickLeft;
        public event EventHandler<int> ItemClickRight; 

        public BravodexModuleAdapter(Activity activity, List<BravodexModule> devices)
        {
            this.devices = devices;
            this.activity = activity;
        }

        /// <summary>
        /// Each new holder receives the relay methods, so its taps surface as this adapter's
        /// events.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            int itemLayout = Resource.Layout.row_bravodex_list;
            return new BravodexModuleViewHolder(LayoutInflater.From(parent.Context).Inflate(itemLayout, parent, false), activity, OnClick, OnClickLeft, OnClickRight, OnLongTap);
        }

        /// <summary>
        /// Fills in the name and serial number, always hides the tick, and sets the background from
        /// the module's selected flag.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder vh, int position)
        {
            BravodexModule device = devices[position];
            BravodexModuleViewHolder holder = vh as BravodexModuleViewHolder;

            holder.DeviceName.Text = device.Name;
            holder.DeviceSerialNumber.Text = device.SerialNumber;
            holder.Tick.Visibility = ViewStates.Invisible;
            holder.SetSelected(device.selected);

        }

        /// <summary>
        /// Reads the live count of the shared list.
        /// </summary>
        public override int ItemCount
        {
            get { return devices.Count; }
        }

        /// <summary>
        /// The null-conditional invoke means a tap is ignored when no handler is subscribed.
        /// </summary>
        private void OnClick(int position)
        {
            ItemClick?.Invoke(this, position);
        }

        private void OnLongTap(int position)
        {
            ItemLongTap?.Invoke(this, position);
        }

        private void OnClickLeft(int position)
        {
            ItemClickLeft?.Invoke(this, position);
        }

        private void OnClickRight(int position)
        {
            ItemClickRight?.Invoke(this, position);
        }
    }
}
