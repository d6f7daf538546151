/*
 * Shows the stored measurements as a list in which a tap selects or deselects a row and a long
 * press opens a rename dialog, and lets the selected rows be shared as text, printed or deleted.
 * On each resume the list is loaded on a background thread through SavedMeasurement.Import, after
 * any export started by an earlier pause has finished. On pause the list is written back through
 * SavedMeasurement.Export, but only when a delete, rename or add has set FlagSaveNeeded. The
 * nested adapter holds the list and the selection and raises two events: the activity uses them to
 * show or hide the action buttons and to open the rename dialog. When GlobalItems.FlagSMAddNew is
 * set, the averaged current measurement is offered in a dialog so it can be added to the list.
 */
using Android.App;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.Threading;
using Bravodex.Classes;
using Bravodex.Model;
using BravaFen;
using Android.Widget;
using Android.Content.PM;
using Android.Print;
using AndroidX.AppCompat.App;
using Android.Content;
using Android.Views;
using Android.Text;
using Android.Graphics;
using AndroidX.Core.Content;
using System.Globalization;

namespace Bravodex.Activities
{
    [Activity(Label = "SavedMeasurementsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SavedMeasurementsActivity : AndroidX.AppCompat.App.AppCompatActivity, IDialogInterfaceOnClickListener
    {
        RecyclerView mRecyclerView;
        RecyclerView.LayoutManager mLayoutManager;
        SavedMeasurementsAdapter smAdapter;
        ImageButton ibShare, ibPrint, ibDelete;
        /// <summary>
        /// FlagReady becomes true only on the UI thread, once PrepareData has attached a loaded
        /// adapter. FlagSaveNeeded marks that the in-memory list differs from storage, so StoreData
        /// has something to export.
        /// </summary>
        bool FlagReady, FlagSaveNeeded;
        /// <summary>
        /// Holds the measurement built by HandleNewMeasurement. Once it is set, later resumes of
        /// this instance no longer offer the add dialog.
        /// </summary>
        SavedMeasurement _sm = null;
        /// <summary>
        /// Static so that it outlives the activity instance: a new instance's PrepareData waits for
        /// the export started when an earlier instance paused.
        /// </summary>
        static Thread exportThread;
        /// <summary>
        /// The order matters because OnClick uses the dialog's `which` index into this list.
        /// </summary>
        List<string> ShareOptions;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Create your application here
            if (GlobalItems.S == null)
            {
                // Returning here skips the layout, so every view field stays null; OnResume checks
                // the same condition before it touches them.
                UtilityClass.StartupPrep(this);
                return;
            }
            ShareOptions = new List<string>();
            ShareOptions.Add("E-Mail");
            ShareOptions.Add("Text / SMS");
            ShareOptions.Add("Print");
            SetContentView(Resource.Layout.activity_saved_measurements);
            UtilityClass.AddNavBar(this, GetString(Resource.String.saved_measurements), true);
            mRecyclerView = FindViewById<RecyclerView>(Resource.Id.myRecyclerView);
            mLayoutManager = new LinearLayoutManager(this);
            mRecyclerView.SetLayoutManager(mLayoutManager);

            ibShare = FindViewById<ImageButton>(Resource.Id.ibShare);
            ibDelete = FindViewById<ImageButton>(Resource.Id.ibDelete);
            ibPrint = FindViewById<ImageButton>(Resource.Id.ibPrint);

            ibShare.Click += IbShare_Click;
            ibPrint.Click += IbPrint_Click;
            ibDelete.Click += IbDelete_Click;

            // The buttons start hidden because nothing is selected yet.
            DisableButtons();
        }

        /// <summary>
        /// The buttons are hidden as well as disabled, so with an empty selection the action bar
        /// area shows nothing.
        /// </summary>
        void DisableButtons()
        {
            ibShare.Enabled = false;
            ibPrint.Enabled = false;
            ibDelete.Enabled = false;
            ibShare.Visibility = ViewStates.Invisible;
            ibPrint.Visibility = ViewStates.Invisible;
            ibDelete.Visibility = ViewStates.Invisible;
        }
        void EnableButtons()
        {
            ibShare.Enabled = true;
            ibPrint.Enabled = true;
            ibDelete.Enabled = true;
            ibShare.Visibility = ViewStates.Visible;
            ibPrint.Visibility = ViewStates.Visible;
            ibDelete.Visibility = ViewStates.Visible;
        }
        void IbPrint_Click(object sender, EventArgs e)
        {
            // GetSelected returns the adapter's live selection list, not a copy, so the print
            // adapter sees the rows selected at this moment.
            List<SavedMeasurement> smList = smAdapter.GetSelected();
            PrintManager printMgr = (PrintManager)GetSystemService(Context.PrintService);
            BravodexPrintAdapter printAdapter = new BravodexPrintAdapter(this, smList);
            printMgr.Print("BravodexMeasurements", printAdapter, null);
        }
        void IbShare_Click(object sender, EventArgs e)
        {
            List<SavedMeasurement> smList = smAdapter.GetSelected();

            // The body starts with two line breaks, then one line per selected measurement, then a
            // blank line, the share text and the app URL. For example, two selected rows give five
            // lines before the promotional text.
            string messageBody = "\r\n\r\n";
            foreach (SavedMeasurement sm in smList)
            {
                messageBody += sm.ToString();
                messageBody += "\r\n";
            }
            messageBody += "\r\n";
            messageBody += GetString(Resource.String.share_text1);
            messageBody += "\r\n";
            messageBody += GetString(Resource.String.urlAPP);

            string messageSubject = GetString(Resource.String.share_subject);
            Intent i = new Intent(Android.Content.Intent.ActionSend);
            i.SetType("text/plain");
            i.PutExtra(Android.Content.Intent.ExtraSubject, messageSubject);
            i.PutExtra(Android.Content.Intent.ExtraText, messageBody);
            Intent intentChooser = Intent.CreateChooser(i, GetString(Resource.String.share_chooser_title));
            // CreateChooser can return null. In that case nothing is started and no share is
            // counted.
            if (intentChooser != null)
            {
                // Records the share together with the number of measurements it contains.
                BravodexAnalytics.TrackShare("Android_ShareUsing", smList.Count);
                StartActivity(intentChooser);
            }
        }

        /// <summary>
        /// The `which` index selects from ShareOptions: 0 sends the email directly, 1 (Text / SMS)
        /// and 2 (Print) only show a toast naming the option.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            dialog.Dismiss();
            if (which == (int)0)
            {
                //email means directly at this stage
                ShareViaEmail();
            }
            else
                Toast.MakeText(this, "Share via: " + ShareOptions[which], ToastLength.Short).Show();
        }

        /// <summary>
        /// Builds the same message as IbShare_Click, except that there is no blank line before the
        /// share text and no analytics call is made.
        /// </summary>
        void ShareViaEmail()
        {
            List<SavedMeasurement> smList = smAdapter.GetSelected();

            string messageBody = "\r\n\r\n";
            foreach (SavedMeasurement sm in smList)
            {
                messageBody += sm.ToString();
                messageBody += "\r\n";
            }
            messageBody += GetString(Resource.String.share_text1);
            messageBody += "\r\n";
            messageBody += GetString(Resource.String.urlAPP);

            string messageSubject = GetString(Resource.String.share_subject);
            Intent i = new Intent(Android.Content.Intent.ActionSend);
            i.SetType("text/plain");
            i.PutExtra(Android.Content.Intent.ExtraSubject, messageSubject);
            i.PutExtra(Android.Content.Intent.ExtraText, messageBody);
            Intent intentChooser = Intent.CreateChooser(i, GetString(Resource.String.share_chooser_title));
            if (intentChooser != null)
            {
                StartActivity(intentChooser);
            }
        }


        void IbDelete_Click(object sender, EventArgs e)
        {
            // Until PrepareData has attached its adapter, smAdapter may be null or left over from
            // an earlier load, so deletes are ignored.
            if (FlagReady)
            {
                smAdapter.DeleteSelected();
                FlagSaveNeeded = true;
                // DeleteSelected empties the selection, so the buttons are hidden without waiting
                // for a selection event.
                DisableButtons();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }
            // The list is reloaded from storage on every resume, which replaces the adapter and
            // discards any earlier selection.
            PrepareData();
            // Matches the empty selection of the adapter that PrepareData is about to create.
            DisableButtons();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // The export runs on its own thread. The next PrepareData joins it, so the following
            // load reads the saved data.
            StoreData();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool x = false;
            // Only the home/up arrow is handled; every other item returns false and is left to the
            // default handling.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.Finish();
                x = true;
            }
            return x;
        }

        public class SelectionChangedEventArgs : EventArgs
        {
            public int NumItemsSelected;
        }

        public class EditSavedMeasurementEventArgs : EventArgs
        {
            public SavedMeasurement SM;
        }

        /// <summary>
        /// Fed by the adapter's OnSelectionChanged event; the buttons are shown whenever at least
        /// one row is selected.
        /// </summary>
        void SelectionChanged(object sender, SelectionChangedEventArgs scea)
        {
            if (scea.NumItemsSelected == 0)
                DisableButtons();
            else
                EnableButtons();
        }

        void EditSavedMeasurement(object sender, EditSavedMeasurementEventArgs esmea)
        {
            SavedMeasurement sm = esmea.SM;
            // The position is taken when the dialog opens, so the Save handler refreshes that row
            // even though the list is not searched again.
            int pos = smAdapter.GetData().IndexOf(sm);

            AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            builder.SetTitle(GetString(Resource.String.EditMeasurement));
            builder.SetMessage(GetString(Resource.String.value) + " " + sm.RenderMeasurementValue());
            EditText et = new EditText(this);
            et.InputType = InputTypes.ClassText | InputTypes.TextFlagAutoCorrect | InputTypes.TextFlagAutoComplete;
            et.Hint = GetString(Resource.String.title);
            et.Text = sm.Title;
            // Adds 20 dp of horizontal padding, converted for the screen density, so the text does
            // not touch the dialog edges.
            int px = UtilityClass.ConvertDpToPixels(20, this.Resources.DisplayMetrics.Density);
            et.SetPadding(px, 0, px, 0);
            Color c = new Color(GetColor(Resource.Color.colorAccent));
            // An alpha of 160 out of 255 makes the accent background about 63 percent opaque.
            c.A = 160;
            et.SetBackgroundColor(c);

            builder.SetView(et);
            builder.SetNegativeButton(GetString(Resource.String.cancel), OnDialogCancel);
            builder.SetPositiveButton(GetString(Resource.String.Save), (s, e) => {
                sm.Title = et.Text;
                smAdapter.NotifyItemChanged(pos);
                FlagSaveNeeded = true;
                Toast.MakeText(this, GetString(Resource.String.measurement_saved), ToastLength.Short).Show();
            });

            AndroidX.AppCompat.App.AlertDialog dialog = builder.Create();
            // Opens the soft keyboard together with the dialog so the title can be typed at once.
            dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
            dialog.Show();
        }

        private void PrepareData()
        {
            // The thread is captured before the loader starts, so the load waits for the most
            // recent export; `?.Join` skips the wait when no export has ever run.
            Thread pendingExport = exportThread;
            new Thread(new ThreadStart(() =>
            {
                pendingExport?.Join();
                List<SavedMeasurement> data = SavedMeasurement.Import();
                // The adapter is built off the UI thread but attached only inside RunOnUiThread,
                // because views must be touched on the UI thread.
                smAdapter = new SavedMeasurementsAdapter(data, Android.App.Application.Context);
                smAdapter.OnSelectionChanged += SelectionChanged;
                smAdapter.OnEditSavedMeasurement += EditSavedMeasurement;
                RunOnUiThread(() =>
                {
                    mRecyclerView.SetAdapter(smAdapter);
                    FlagReady = true;
                    // HandleNewMeasurement runs on every load until it has created _sm. If
                    // FlagSMAddNew is false, the call does nothing and _sm stays null.
                    if (_sm == null)
                        HandleNewMeasurement();
                });
            })).Start();
        }
        private void StoreData()
        {
            if (FlagSaveNeeded)
            {
                // Stored in the static field so that PrepareData, even in a new activity instance,
                // joins this export before it imports.
                exportThread = new Thread(new ThreadStart(() =>
                {
                    // Exports the adapter's live list. The flag is cleared on the export thread
                    // once the write returns.
                    SavedMeasurement.Export(smAdapter.GetData());
                    FlagSaveNeeded = false;
                }));
                exportThread.Start();
            }
        }


        /// <summary>
        /// Each row's holder keeps a reference to its adapter and passes taps and long presses on
        /// to it as selection and edit requests.
        /// </summary>
        public class SavedMeasurementItemHolder : RecyclerView.ViewHolder, View.IOnClickListener, View.IOnLongClickListener
        {
            private SavedMeasurementsAdapter Adapter;
            private Context context;

            public SavedMeasurementItemHolder(View itemView, SavedMeasurementsAdapter adapter, Context context) : base(itemView)
            {
                Adapter = adapter;
                this.context = context;
                tvValue = itemView.FindViewById<TextView>(Resource.Id.tvItemValue);
                tvLabel = itemView.FindViewById<TextView>(Resource.Id.tvItemLabel);
                tvDateTime = itemView.FindViewById<TextView>(Resource.Id.tvItemDateTime);
                ivTick = itemView.FindViewById<ImageView>(Resource.Id.ivTick);
                rlItem = itemView.FindViewById<RelativeLayout>(Resource.Id.rlSavedMeasurementItem);
                tvValue.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
                tvLabel.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
                tvDateTime.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
                itemView.SetOnClickListener(this);
                itemView.SetOnLongClickListener(this);
            }
            public TextView tvValue { get; private set; }
            public TextView tvLabel { get; private set; }
            public TextView tvDateTime { get; private set; }

            public ImageView ivTick { get; private set; }

            public RelativeLayout rlItem { get; private set; }

            public SavedMeasurement dataItem { get; set; }

            public void OnClick(View v)
            {
                // The tick's visibility is the row's selection state: a tap flips it and reports
                // the new state to the adapter.
                if (ivTick.Visibility != ViewStates.Visible)
                {
                    SetSelected();
                    if (dataItem != null)
                        Adapter.ItemSelect(dataItem);
                }
                else
                {
                    SetSelected(false);
                    if (dataItem != null)
                        Adapter.ItemSelect(dataItem, false);
                }
            }
            public void SetSelected(bool selected = true)
            {
                if (selected)
                {
                    rlItem.SetBackgroundColor(new Color(ContextCompat.GetColor(context, Resource.Color.colorAccent)));
                    ivTick.Visibility = ViewStates.Visible;
                }
                else
                {
                    rlItem.SetBackgroundColor(Color.Transparent);
                    ivTick.Visibility = ViewStates.Invisible;
                }
            }

            /// <summary>
            /// Returning true consumes the long press, so no tap follows and the selection is left
            /// unchanged.
            /// </summary>
            public bool OnLongClick(View v)
            {
                if (dataItem != null)
                {
                    Adapter.ItemEdit(dataItem);
                }
                return true;
            }
        }

        /// <summary>
        /// Keeps the measurement list and the selected subset, both compared by reference through
        /// List.Contains and Remove.
        /// </summary>
        public class SavedMeasurementsAdapter : RecyclerView.Adapter
        {
            private List<SavedMeasurement> SavedMeasurements;
            private List<SavedMeasurement> SelectedItems;
            private Context context;

            public EventHandler<SelectionChangedEventArgs> OnSelectionChanged;
            public EventHandler<EditSavedMeasurementEventArgs> OnEditSavedMeasurement;
            public SavedMeasurementsAdapter(List<SavedMeasurement> savedMeasurements, Context context)
            {
                SavedMeasurements = savedMeasurements;
                SelectedItems = new List<SavedMeasurement>();
                this.context = context;
            }

            public void ChangeDataSet(List<SavedMeasurement> savedMeasurements)
            {
                SavedMeasurements = savedMeasurements;
                // Clears the selection without raising OnSelectionChanged, so callers handle the
                // button state themselves.
                SelectedItems.Clear();
                NotifyDataSetChanged();
            }
            public void AddItem(SavedMeasurement item, bool selected = false)
            {
                SavedMeasurements.Add(item);
                if (selected)
                    SelectedItems.Add(item);
                NotifyDataSetChanged();
            }
            public void DeleteSelected()
            {
                // Remove drops the first list entry equal to each selected item, so the list
                // shrinks by at most one entry per selected item.
                foreach (SavedMeasurement sm in SelectedItems)
                {
                    SavedMeasurements.Remove(sm);
                }
                SelectedItems.Clear();
                NotifyDataSetChanged();
            }
            public void ItemEdit(SavedMeasurement item)
            {
                EditSavedMeasurementEventArgs esmea = new EditSavedMeasurementEventArgs();
                esmea.SM = item;
                OnEditSavedMeasurement?.Invoke(this, esmea);
            }
            /// <summary>
            /// Contains prevents duplicate entries. The event fires even when nothing changed;
            /// selecting A twice still reports a count of 1.
            /// </summary>
            public void ItemSelect(SavedMeasurement item, bool selected = true)
            {
                if (selected)
                {
                    if (!SelectedItems.Contains(item))
                        SelectedItems.Add(item);
                }
                else
                {
                    if (SelectedItems.Contains(item))
                        SelectedItems.Remove(item);
                }
                OnSelectionChanged?.Invoke(this, new SelectionChangedEventArgs { NumItemsSelected = SelectedItems.Count });
            }
            public List<SavedMeasurement> GetData()
            {
                // Returns the list itself. Callers such as ShowNewMeasurementDialog change the
                // adapter's data directly through it.
                return SavedMeasurements;
            }
            public List<SavedMeasurement> GetSelected()
            {
                return SelectedItems;
            }

            public override int ItemCount => SavedMeasurements.Count;

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var item = holder as SavedMeasurementItemHolder;
                try
                {
                    Android.Text.ISpanned sp = SavedMeasurements[position].RenderMeasurementValueFormatted();
                    item.tvValue.TextFormatted = sp;
                    item.tvLabel.Text = SavedMeasurements[position].Title;
                    item.tvDateTime.Text = SavedMeasurements[position].MeasureDateTime.ToString();
                    // Both the item and its selection state are set on every bind because holders
                    // are reused. A holder that showed a ticked row loses its tick when it is
                    // bound to an unselected row.
                    item.dataItem = SavedMeasurements[position];
                    item.SetSelected(SelectedItems.Contains(SavedMeasurements[position]));
                }
                catch (Exception e)
                {
                    // A failed bind is only reported, so the row may keep part of the content from
                    // its previous binding.
                    BravodexAnalytics.HandleException("SavedMeasurementsAdapter", "OnBindViewHolder", e);
                }
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.rview_item_saved_measurements, parent, false);
                SavedMeasurementItemHolder itemHolder = new SavedMeasurementItemHolder(view, this, context);
                return itemHolder;
            }
        }

        void HandleNewMeasurement()
        {
            if (GlobalItems.FlagSMAddNew)
            {
                double d = 0;
                // Measurements[0] below needs GlobalItems.Measurements to hold at least one entry.
                d = Measurement.Average(GlobalItems.Measurements).Value;
                _sm = new SavedMeasurement();
                _sm.Value = d;
                _sm.Unit = "";
                _sm.FlagAngular = GlobalItems.Measurements[0].IsAngular();
                _sm.BravodexMode = GlobalItems.Measurements[0].Mode;

                // The mode picks which unit setting applies. Both slope modes use the angle unit,
                // and modes not listed fall back to the linear unit.
                switch (_sm.BravodexMode)
                {
                    case BravodexModes.SlopeSingle:
                    case BravodexModes.SlopeDual:
                        _sm.UnitID = GlobalItems.S.UnitID_Angle;
                        break;
                    case BravodexModes.Area:
                        _sm.UnitID = GlobalItems.S.UnitID_Area;
                        break;
                    case BravodexModes.Volume:
                        _sm.UnitID = GlobalItems.S.UnitID_Volume;
                        break;
                    case BravodexModes.GradientSingle:
                    case BravodexModes.GradientDual:
                        _sm.UnitID = GlobalItems.S.UnitID_Gradient;
                        // Gradient values are stored with the sign flipped: an average of 3.0 is
                        // saved as -3.0.
                        _sm.Value = -_sm.Value;
                        break;
                    default:
                        _sm.UnitID = GlobalItems.S.UnitID_Linear;
                        break;
                }
                _sm.MeasureDateTime = GlobalItems.DateTimeOfLastMeasurement;
                ShowNewMeasurementDialog(_sm);
            }
        }
        void ShowNewMeasurementDialog(SavedMeasurement sm)
        {
            if (sm != null)
            {
                AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                builder.SetTitle(GetString(Resource.String.AddMeasurement));
                builder.SetMessage(GetString(Resource.String.value) + " " + sm.RenderMeasurementValue());
                EditText et = new EditText(this);
                et.InputType = InputTypes.ClassText | InputTypes.TextFlagAutoCorrect | InputTypes.TextFlagAutoComplete;
                et.Hint = GetString(Resource.String.title);
                int px = UtilityClass.ConvertDpToPixels(20, this.Resources.DisplayMetrics.Density);
                et.SetPadding(px, 0, px, 0);
                Color c = new Color(GetColor(Resource.Color.colorAccent));
                c.A = 160;
                et.SetBackgroundColor(c);

                builder.SetView(et);
                builder.SetNegativeButton(GetString(Resource.String.cancel), OnDialogCancel);
                builder.SetPositiveButton(GetString(Resource.String.Save), (s, e) =>
                {
                    sm.Title = et.Text;
                    // Adds the measurement to the adapter's own list, then passes the same list to
                    // ChangeDataSet to clear the selection and redraw every row.
                    List<SavedMeasurement> smList = smAdapter.GetData();
                    smList.Add(sm);
                    smAdapter.ChangeDataSet(smList);
                    FlagSaveNeeded = true;

                    // The unit ID is formatted with the invariant culture so the reported text
                    // does not depend on the device locale.
                    BravodexAnalytics.TrackSave(GlobalItems.Measurements, sm.Title, sm.Value, sm.UnitID.ToString(CultureInfo.InvariantCulture), new MeasurementToolStatus());

                    Toast.MakeText(this, GetString(Resource.String.measurement_saved), ToastLength.Short).Show();
                });

                AndroidX.AppCompat.App.AlertDialog dialog = builder.Create();
                dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
                dialog.Show();
            }
        }

        /// <summary>
        /// No work is needed here; the dialog closes itself when the button is pressed.
        /// </summary>
        public void OnDialogCancel(object sender, DialogClickEventArgs e)
        {
            //do nothing
        }
    }
}
