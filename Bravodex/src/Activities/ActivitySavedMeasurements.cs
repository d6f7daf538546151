/*
 * Shows the saved measurements held in GlobalItems.SMFDB in a RecyclerView through an SMFAdapter,
 * and acts on the rows the user selects: open one in MainActivity, share as plain text, export as
 * a zipped transfer file, or delete (and restore deleted items). The mode and name filters are
 * kept in GlobalItems between visits: OnCreate reads them, OnPause writes them back, and
 * UpdateFilter turns them into one of four database queries. OnResume subscribes to the adapter's
 * selection and edit events, and OnPause unsubscribes them. The selection count arrives through
 * the selection event, is stored in NumSelected and drives UpdateButtons. The static
 * SaveEditMeasurement dialog stores new measurements or renames existing ones.
 */
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Content;
using System.Collections.Generic;
using BravaFen;
using Bravodex.Classes;
using static Bravodex.Classes.GlobalItems;
using System.Threading.Tasks;
using Android.Content.PM;
using Bravodex.Model;
using System.Linq;
using AndroidX.Core.Content;
using System;
using Newtonsoft.Json;
using System.IO.Compression;
using System.IO;
using Path = System.IO.Path;
using File = System.IO.File;

namespace Bravodex.Activities
{
    /// <summary>
    /// The activity is locked to portrait orientation.
    /// </summary>
    [Android.App.Activity(Label = "ActivitySavedMeasurements",ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivitySavedMeasurements : AppCompatActivity
    {
        RecyclerView mRecyclerView;
        RecyclerView.LayoutManager mLayoutManager;
        SMFAdapter smfAdapter;
        Button buttonFilterMode;
        Button buttonFilterName;
        Button buttonOrder;
        ImageButton buttonOpen;
        ImageButton buttonTransfer;
        ImageButton buttonShare;
        ImageButton buttonDelete;
        Space buttonTransferSpacer;
        FrameLayout transferLightsOut;
        /// <summary>
        /// Filled by PrepModePickerList each time the mode picker opens; index i matches the
        /// picker's displayed label i, so a picker value maps straight back to a mode.
        /// </summary>
        List<BravodexModes> mModes;

        /// <summary>
        /// FilterOnName and FilterOnMode choose which query UpdateFilter runs. TransferInProgress
        /// stops a second transfer from starting while the async export is still awaiting.
        /// </summary>
        bool FilterOnName, FilterOnMode, TransferInProgress;
        /// <summary>
        /// Only applied while FilterOnMode is true; when restored from GlobalItems, the enum value
        /// 0 means no mode filter.
        /// </summary>
        BravodexModes ModeFilter;
        /// <summary>
        /// Set once the legacy warning dialog has been shown, so later OnResume calls on this
        /// instance skip the warning.
        /// </summary>
        bool FlagHaveWarnedOldSavedMeasurementsAlready = false;
        /// <summary>
        /// Count last reported by the adapter's selection event; UpdateFilter resets it to 0
        /// because the data set is replaced.
        /// </summary>
        int NumSelected;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without the global settings object the screen cannot work, so startup preparation
            // takes over and the method returns before any layout or adapter is set up.
            if (GlobalItems.S == null)
            {
                UtilityClass.StartupPrep(this);
                return;
            }

            // An empty stored name filter means no name filtering. The default label is stored
            // only so the name button has text to show, and FilterOnName stays false so that label
            // is never used as a query.
            if (string.IsNullOrEmpty(GlobalItems.NameFilter))
            {
                GlobalItems.NameFilter = GetString(Resource.String.Saved_Msmnts_Filter_By_Name_Default);
                FilterOnName = false;
            }
            else FilterOnName = true;

            ModeFilter = GlobalItems.ModeFilter;
            // Mode value 0 is the "no mode filter" marker, matching what OnPause writes when the
            // mode filter is off.
            if ((int)ModeFilter == 0) FilterOnMode = false;
            else FilterOnMode = true;

            SetContentView(Resource.Layout.AdapterSavedMsmntsFull);
            UtilityClass.AddNavBar(this, GetString(Resource.String.Saved_Measurements), true);
            mRecyclerView = FindViewById<RecyclerView>(Resource.Id.SavedMeasurementsFullRecyclerView);
            mLayoutManager = new LinearLayoutManager(this);
            mRecyclerView.SetLayoutManager(mLayoutManager);
            // Add a line-divider between the rows
            var dividerItemDecoration = new DividerItemDecoration(this, DividerItemDecoration.Vertical);
            mRecyclerView.AddItemDecoration(dividerItemDecoration);
            // The adapter starts without data; rows are loaded in OnResume through UpdateFilter.
            smfAdapter = new SMFAdapter(this);
            mRecyclerView.SetAdapter(smfAdapter);

            buttonFilterMode = FindViewById<Button>(Resource.Id.savedMeasFullFilterModeButton);
            buttonFilterMode.Click += ButtonFilterMode_Click;
            buttonFilterName = FindViewById<Button>(Resource.Id.savedMeasFullFilterNameButton);
            buttonFilterName.Click += ButtonFilterName_Click;
            buttonOrder = FindViewById<Button>(Resource.Id.savedMeasFullOrderButton);
            buttonOrder.Click += ButtonOrder_Click;
            buttonOpen = FindViewById<ImageButton>(Resource.Id.savedMeasFullOpenButton);
            buttonTransfer = FindViewById<ImageButton>(Resource.Id.savedMeasFullTransferButton);
            buttonShare = FindViewById<ImageButton>(Resource.Id.savedMeasFullShareButton);
            buttonDelete = FindViewById<ImageButton>(Resource.Id.savedMeasFullDeleteButton);
            buttonTransferSpacer = FindViewById<Space>(Resource.Id.savedMeasFullTransferButtonSpacer);
            transferLightsOut = FindViewById<FrameLayout>(Resource.Id.savedMeasFullTransferLightsOutFrame);

            buttonOpen.Click += ButtonOpen_Click;
            buttonTransfer.Click += ButtonTransfer_Click;
            buttonShare.Click += ButtonShare_Click;
            buttonDelete.Click += ButtonDelete_Click;
            // The transfer button and its spacer are always made visible on this screen.
            buttonTransfer.Visibility = ViewStates.Visible;
            buttonTransferSpacer.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Only the navigation bar's home/up item is handled, and it closes this screen; for every
        /// other item it returns false.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool eventHandled = false;
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                eventHandled = true;
            }
            return eventHandled;
        }

        /// <summary>
        /// The delete button doubles as a restore button. With nothing selected and deleted items
        /// pending in SMFDB, it restores them all and reports the count; UpdateButtons enables the
        /// button in that state and shows the delete_ready icon.
        /// </summary>
        private void ButtonDelete_Click(object sender, System.EventArgs e)
        {
            var selected = smfAdapter.GetSelected();
            if (selected == null || selected.Count == 0)
            {
                // If any item has been deleted we might want to undelete...
                if (GlobalItems.SMFDB.NumberOfDeletedItems > 0)
                {
                    var restoreCount = GlobalItems.SMFDB.RestoreDeleted();
                    var builderRestore = new AlertDialog.Builder(this);
                    builderRestore.SetTitle(GetString(Resource.String.Saved_Msmnts_Deleted_Restored_Inquiry_Title));
                    // The "##" placeholder receives the restore count, so 3 restored items turn
                    // "##" into "3".
                    var message = GetString(Resource.String.Saved_Msmnts_Deleted_Restored_Title_Txt).Replace("##", restoreCount.ToString());
                    builderRestore.SetMessage(message);
                    builderRestore.SetPositiveButton(GetString(Resource.String.OK), (s, ea) => { });
                    builderRestore.Create().Show();
                    UpdateFilter();
                    UpdateButtons();
                }
                // With nothing selected and nothing to restore, the click does nothing.
                return;
            }

            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(GetString(Resource.String.Saved_Msmnts_Delete_Title_Txt));
            // "%1" receives the number of selected rows shown in the confirmation.
            var text = GetString(Resource.String.Saved_Msmnts_Inquiry_Title).Replace("%1", selected.Count.ToString());
            builder.SetMessage(text);
            builder.SetNegativeButton(GetString(Resource.String.Cancel), (s, ea) => { });
            builder.SetPositiveButton(GetString(Resource.String.OK), (s, ea) =>
            {
                // Carrying out the actual deletion
                foreach (var item in selected)
                {
                    GlobalItems.SMFDB.Delete(item.Id);
                }

                // The rows are removed from the adapter first, then UpdateFilter reloads from the
                // database and resets NumSelected to 0, so UpdateButtons falls back to the
                // no-selection state (restore possible, since items were just deleted).
                smfAdapter.DeleteSelected();
                UpdateFilter();
                UpdateButtons();
            });
            builder.Create().Show();
        }

        /// <summary>
        /// Builds one plain-text message: the subject, then a block per selected item with its
        /// name, its localized mode and date, and its value string, followed by a closing message
        /// and a link. It then offers the message through the system share chooser.
        /// </summary>
        private void ButtonShare_Click(object sender, System.EventArgs e)
        {
            var selected = smfAdapter.GetSelected();
            if (selected != null && selected.Count > 0)
            {
                var subject = GetString(Resource.String.Saved_Msmnts_For_Sharing_Subject);
                var msg = subject + "\n\n";
                foreach (var item in selected)
                {
                    msg += item.Name + "\n";
                    // The stored mode string is parsed case-insensitively back into BravodexModes
                    // to get its localized name.
                    msg += UtilityClass.GetLocalizedMode((BravodexModes)Enum.Parse(typeof(BravodexModes), item.Mode, true)) + " " + item.DateTime.ToString() + "\n";
                    msg += item.ValueString + "\n\n";
                }
                msg += GetString(Resource.String.Saved_Msmnts_For_Sharing_Message) + "\n";
                msg += GetString(Resource.String.M2020_Share_Link);
                var sendIntent = new Intent(Intent.ActionSend);
                sendIntent.SetType("text/plain");
                sendIntent.PutExtra(Intent.ExtraSubject, subject);
                sendIntent.PutExtra(Intent.ExtraText, msg);
                var intent = Intent.CreateChooser(sendIntent, GetString(Resource.String.Saved_Msmnts_For_Sharing_Using));
                // Share analytics, with the number of items shared, are recorded only when a
                // chooser intent was created and is about to start.
                if (intent != null)
                {
                    BravodexAnalytics.TrackShare("Android_ShareUsing", selected.Count);
                    StartActivity(intent);
                }
            }
        }

        /// <summary>
        /// async void click handler that packs the selected measurements into one zip file and
        /// hands it to another app through a FileProvider URI. The try/finally resets
        /// TransferInProgress and hides the overlay on every exit, including the early return when
        /// the target app is missing.
        /// </summary>
        private async void ButtonTransfer_Click(object sender, System.EventArgs e)
        {
            // We can't do multiple transfers at once
            if (TransferInProgress) return;
            var selected = smfAdapter.GetSelected();
            if (selected != null && selected.Count > 0)
            {
                TransferInProgress = true;
                List<string> filePaths = new List<string>();
                try
                {
                    // Check whether we have the 2020 version installed.
                    if (!UtilityClass.IsBravodex2020Installed())
                    {
                        // When the receiving app is missing, a store page is opened (package
                        // com.android.vending) and the transfer stops; the finally block still
                        // clears the in-progress flag.
                        RunOnUiThread(() =>
                        {
                            Intent i2 = new Intent(Intent.ActionView, Android.Net.Uri.Parse(GetString(Resource.String.M2020_Link)));
                            i2.SetPackage("com.android.vending");
                            i2.AddFlags(ActivityFlags.NoHistory | ActivityFlags.MultipleTask | ActivityFlags.NewDocument);
                            StartActivity(i2);
                        });
                        return;
                    }

                    // Light process
                    transferLightsOut.Visibility = ViewStates.Visible;
                    // The lights-out overlay is shown and given a second on screen before the file
                    // work starts.
                    await Task.Delay(1000);

                    // Get Paths
                    string tBase = Application.ApplicationContext.FilesDir.AbsolutePath;
                    // Staging folder for the individual JSON files; it is wiped and recreated so
                    // no files from an earlier transfer end up in the zip.
                    var transferFilesDir = Path.Combine(tBase, "TransferFiles");
                    var transferZipDir = Path.Combine(tBase, "Transfer");

                    // Configure directories
                    if (Directory.Exists(transferFilesDir))
                        Directory.Delete(transferFilesDir, true);

                    Directory.CreateDirectory(transferFilesDir);

                    // Creating Transferfiles
                    foreach (var item in selected)
                    {
                        // Each item is read again from SMFDB by Id to get its full stored data,
                        // since the adapter rows are used only for their Ids.
                        var smf = GlobalItems.SMFDB.GetSavedMeasurement(item.Id);

                        var mode = smf.Mode;
                        var name = smf.Name;
                        DateTime dt = smf.DateTime;
                        string value = smf.ValueString;
                        var strMs = new List<string>();

                        // For an averaged measurement, every individual result is exported;
                        // otherwise the single result is exported. Each export is stamped with the
                        // user ID from the settings. If import returns null, the item gets no
                        // file.
                        var msmnt = Measurement.Import(smf.Data, smf.Name);
                        if (msmnt != null)
                        {
                            if (msmnt.FlagAverage)
                            {
                                foreach (var m in msmnt.IndiMeasurements)
                                {
                                    strMs.Add(m.ResultMk3.Export(GlobalItems.S.UserID));
                                }
                            }
                            else
                            {
                                strMs.Add(msmnt.ResultMk3.Export(GlobalItems.S.UserID));
                            }
                        }

                        if (strMs.Any())
                        {
                            var tf = new MeasurementTransferFile()
                            {
                                Name = name,
                                Mode = mode,
                                Date = dt,
                                Result = value,
                                Measurements = strMs
                            };
                            var text = JsonConvert.SerializeObject(tf);
                            // Names are numbered from the count of files already written, so
                            // skipped items leave no gaps. For example, with 3 selected items
                            // where the second fails, the files are Transfer_1.txt and
                            // Transfer_2.txt.
                            string fName = $"Transfer_{filePaths.Count + 1}.txt";
                            string fPath = Path.Combine(transferFilesDir, fName);
                            await File.WriteAllTextAsync(fPath, text);
                            filePaths.Add(fPath);
                        }
                    }

                    // When no item produced a file, nothing is zipped or sent, and the overlay
                    // simply closes.
                    if (filePaths.Count > 0)
                    {
                        // The output folder is cleared first because ZipFile.CreateFromDirectory
                        // throws if the destination file already exists.
                        if (Directory.Exists(transferZipDir))
                            Directory.Delete(transferZipDir, true);

                        Directory.CreateDirectory(transferZipDir);

                        string transferFile = "Transfer.bravodexfile";
                        string transferPath = Path.Combine(transferZipDir, transferFile);
                        // Stored without compression, and with includeBaseDirectory false, so the
                        // numbered files sit at the root of the archive.
                        ZipFile.CreateFromDirectory(transferFilesDir, transferPath, CompressionLevel.NoCompression, false);

                        // Cleanup
                        Directory.Delete(transferFilesDir, true);

                        // Share intent
                        Java.IO.File javaFile = new Java.IO.File(transferPath);
                        // The zip is exposed through the app's FileProvider, whose authority is
                        // the package name plus ".fileprovider", rather than as a raw file path.
                        var xUri = FileProvider.GetUriForFile(this, PackageName + ".fileprovider", javaFile);

                        Intent intent = new Intent(Intent.ActionView);
                        // The custom MIME type "bravodex/transfer" selects which apps can receive
                        // the file.
                        intent.SetDataAndType(xUri, "bravodex/transfer");
                        intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                        // Besides the intent flag, read permission on the URI is granted
                        // explicitly to every package that can resolve the intent.
                        var resInfoList = PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
                        foreach (var resolveInfo in resInfoList)
                        {
                            var packageName = resolveInfo.ActivityInfo.PackageName;
                            GrantUriPermission(packageName, xUri, ActivityFlags.GrantReadUriPermission);
                        }
                        StartActivity(intent);
                    }

                }
                catch (Exception ex)
                {
                    // Any failure in the transfer ends in a single failure dialog; files already
                    // written are left in place.
                    RunOnUiThread(() =>
                    {
                        AlertDialog dialog = null;
                        var builder = new AlertDialog.Builder(this);
                        builder.SetTitle(GetString(Resource.String.Transfer_Failed_Title));
                        builder.SetMessage(GetString(Resource.String.Transfer_Failed_Message));
                        builder.SetNeutralButton(GetString(Resource.String.Cancel), (s, ea) =>
                        {
                            dialog.Cancel();
                            dialog = null;
                        });
                        dialog = builder.Create();
                        dialog.Show();
                    });
                }
                finally
                {
                    TransferInProgress = false;
                    transferLightsOut.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Opens the first selected row. UpdateButtons enables this button only when exactly one
        /// row is selected. The measurement is loaded into GlobalItems.Measurements: an averaged
        /// one also goes into AverageM, and only its individual measurements are added to the list.
        /// </summary>
        private void ButtonOpen_Click(object sender, System.EventArgs e)
        {
            // Open last only / single.
            var selectedLast = smfAdapter.GetSelected().First();
            var smf = GlobalItems.SMFDB.GetSavedMeasurement(selectedLast.Id);

            // The mode is first taken from the stored string (case-sensitive parse) and then
            // replaced by the imported measurement's own Mode.
            GlobalItems.BravodexMode = (BravodexModes)Enum.Parse(typeof(BravodexModes), smf.Mode);
            GlobalItems.Measurements.Clear();
            var msmnt = Measurement.Import(smf.Data, smf.Name);
            if (msmnt.FlagAverage)
            {
                GlobalItems.AverageM = msmnt;
                foreach (var m in msmnt.IndiMeasurements)
                {
                    GlobalItems.Measurements.Add(m);
                }
            }
            else
            {
                GlobalItems.Measurements.Add(msmnt);
            }
            GlobalItems.BravodexMode = msmnt.Mode;

            // The listed modes return to DrawMeasurement and all others to Universal. If that
            // matches the current return target, this screen just closes back to the previous one;
            // otherwise the target is changed and MainActivity is brought to the front with
            // ClearTop.
            var originalETo = GlobalItems.eSavedMeasurementReturnTo;
            var newTo = MeasureUsingReturnTo.Universal;
            if (GlobalItems.BravodexMode == BravodexModes.HorizontalTilt ||
                GlobalItems.BravodexMode == BravodexModes.SlopeDegrees ||
                GlobalItems.BravodexMode == BravodexModes.HorizontalDistance ||
                GlobalItems.BravodexMode == BravodexModes.DualAngledLine ||
                GlobalItems.BravodexMode == BravodexModes.DualAngledLineAverage ||
                GlobalItems.BravodexMode == BravodexModes.Measure3DPoints ||
                GlobalItems.BravodexMode == BravodexModes.MeasurePolygon ||
                GlobalItems.BravodexMode == BravodexModes.Measure3DTraverse)
            {
                // These don't slide out - the GetValue cannot be performed twice
                newTo = MeasureUsingReturnTo.DrawMeasurement;
            }

            // Do we have to change the action?
            if (originalETo == newTo)
            {
                Finish();  // just to keep stack small
                return;
            }

            GlobalItems.eSavedMeasurementReturnTo = newTo;
            Intent intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);

        }

        /// <summary>
        /// Reverses the current list order inside the adapter, without reloading from the database.
        /// </summary>
        private void ButtonOrder_Click(object sender, System.EventArgs e)
        {
            smfAdapter.Reverse();
        }


        /// <summary>
        /// Shows a text box for the name filter. OK applies the typed text, including empty text,
        /// and turns name filtering on. The neutral button restores the default label and turns it
        /// off. Cancel changes nothing beyond the reset below.
        /// </summary>
        private void ButtonFilterName_Click(object sender, System.EventArgs e)
        {
            AlertDialog dialog = null;
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(GetString(Resource.String.Saved_Msmnts_Filter_By_Name_Question));

            // Default filter name may be empty when it's supposed to be tho
            if (!FilterOnName)
                GlobalItems.NameFilter = "";  // Reset on close

            var et = new EditText(this);
            et.InputType = Android.Text.InputTypes.TextFlagImeMultiLine | Android.Text.InputTypes.ClassText;
            var sidePad = UtilityClass.ConvertDpToPixels(20, this.Resources.DisplayMetrics.Density);
            et.SetPadding(sidePad, 0, sidePad, 0);
            var statusBarColor = new Color(GetColor(Resource.Color.Grey));
            // Alpha 160 out of 255 gives the edit box a semi-transparent grey background.
            statusBarColor.A = 160;
            et.SetBackgroundColor(statusBarColor);
            et.Text = GlobalItems.NameFilter;
            et.SetSelection(GlobalItems.NameFilter.Length); // Select End of text
            builder.SetView(et);

            builder.SetNegativeButton(GetString(Resource.String.Cancel), (s, ea) => { });
            builder.SetPositiveButton(GetString(Resource.String.OK), (s, ea) => {
                // Only this handler and the neutral one call UpdateFilter; Cancel leaves the list
                // and the button text as they were.
                GlobalItems.NameFilter = et.Text;
                FilterOnName = true;
                dialog.Cancel();
                dialog = null;
                UpdateFilter();
            });
            builder.SetNeutralButton(GetString(Resource.String.Saved_Msmnts_Filter_By_Name_Default), (s, ea) => {
                GlobalItems.NameFilter = GetString(Resource.String.Saved_Msmnts_Filter_By_Name_Default);
                FilterOnName = false;
                dialog.Cancel();
                dialog = null;
                UpdateFilter();
            });

            dialog = builder.Create();
            // Allow soft keyboard to move the dialog
            dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
            dialog.Show();
            et.RequestFocus();
        }


        /// <summary>
        /// Shows a NumberPicker of the modes from PrepModePickerList. The chosen mode is kept in
        /// tmpMode and applied to ModeFilter only when OK is pressed.
        /// </summary>
        private void ButtonFilterMode_Click(object sender, System.EventArgs e)
        {
            var tmpMode = ModeFilter;

            AlertDialog dialog = null;
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(GetString(Resource.String.Saved_Msmnts_Filter_By_Mode_Question));

            var view = LayoutInflater.Inflate(Resource.Layout.NumberPickerWithReset, null);
            builder.SetView(view);
            var picker = view.FindViewById<NumberPicker>(Resource.Id.numberPickerModes);
            // set mode
            var modesDisplayValues = PrepModePickerList();
            picker.MinValue = 0;
            picker.MaxValue = modesDisplayValues.Length - 1;
            picker.SetDisplayedValues(modesDisplayValues);
            picker.WrapSelectorWheel = true;
            // The wheel starts at the current ModeFilter's position in mModes, and tmpMode is set
            // to match so OK without scrolling keeps the same mode.
            picker.Value = mModes.FindIndex(item => item == ModeFilter);
            tmpMode = mModes[picker.Value];
            picker.ValueChanged += (s, ea) =>
            {
                tmpMode = mModes[ea.NewVal];
            };

            var buttonReset = view.FindViewById<Button>(Resource.Id.resetModeButton);
            // Reset turns mode filtering off but leaves ModeFilter unchanged, so OnPause then
            // stores 0.
            buttonReset.Click += (s, ea) =>
            {
                FilterOnMode = false;
                dialog.Cancel();
                dialog = null;
                UpdateFilter();
            };

            builder.SetNegativeButton(GetString(Resource.String.Cancel), (s, ea) => { });
            builder.SetPositiveButton(GetString(Resource.String.OK), (s, ea) => {
                FilterOnMode = true;
                ModeFilter = tmpMode;
                dialog.Cancel();
                dialog = null;
                UpdateFilter();
            });

            dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// Refreshes both filter button labels, then chooses a query from the two flags: mode only,
        /// name only, name and mode, or ListAll when neither is on. The query runs on a background
        /// task and the result is passed to the adapter on the UI thread. Callers calling
        /// UpdateButtons right after see NumSelected already 0, before the new rows arrive.
        /// </summary>
        private void UpdateFilter()
        {
            NumSelected = 0;
            // With no mode filter, the button shows the localized "All"; with no name filter, the
            // name button shows the default label stored in NameFilter.
            buttonFilterMode.Text = GetString(Resource.String.Saved_Msmnts_Filter_By_Mode_Prefix) + " " + (FilterOnMode ? UtilityClass.GetLocalizedMode(ModeFilter) : GetString(Resource.String.All));
            buttonFilterName.Text = GetString(Resource.String.Saved_Msmnts_Filter_By_Name_Question) + " " + GlobalItems.NameFilter;

            Task task = null;
            if (!FilterOnName && FilterOnMode)
            {
                task = new Task(() =>
                {
                    var data = GlobalItems.SMFDB.ListSavedMeasurements(ModeFilter);
                    RunOnUiThread(() =>
                    {
                        smfAdapter.ChangeDataSet(data);
                    });
                });
            }
            else if (FilterOnName && !FilterOnMode)
            {
                task = new Task(() =>
                {
                    var data = GlobalItems.SMFDB.ListSavedMeasurements(GlobalItems.NameFilter);
                    RunOnUiThread(() =>
                    {
                        smfAdapter.ChangeDataSet(data);
                    });
                });
            }
            else if (FilterOnName && FilterOnMode)
            {
                task = new Task(() =>
                {
                    var data = GlobalItems.SMFDB.ListSavedMeasurements(GlobalItems.NameFilter, ModeFilter);
                    RunOnUiThread(() =>
                    {
                        smfAdapter.ChangeDataSet(data);
                    });
                });
            }
            else
            {
                task = new Task(() =>
                {
                    var data = GlobalItems.SMFDB.ListAll();
                    RunOnUiThread(() =>
                    {
                        smfAdapter.ChangeDataSet(data);
                    });
                });
            }
            // The task is created cold and only begins running here.
            task.Start();
        }

        /// <summary>
        /// Sets button states from NumSelected. With none selected, open, share and transfer are
        /// off, and delete works as restore (delete_ready icon) only if deleted items exist.
        /// Exactly one selected also enables open. Any selection enables share, transfer and delete
        /// with the cancel2 icon.
        /// </summary>
        private void UpdateButtons()
        {
            if (NumSelected == 0)
            {
                buttonOpen.Enabled = false;
                buttonShare.Enabled = false;
                buttonTransfer.Enabled = false;
                if (GlobalItems.SMFDB.NumberOfDeletedItems > 0)
                {
                    buttonDelete.Enabled = true;
                    ((ImageView)buttonDelete).SetImageDrawable(GetDrawable(Resource.Drawable.delete_ready));
                }
                else
                {
                    buttonDelete.Enabled = false;
                    ((ImageView)buttonDelete).SetImageDrawable(GetDrawable(Resource.Drawable.cancel2));
                }
                return;
            }
            else if (NumSelected == 1)
            {
                buttonOpen.Enabled = true;
            }
            else
            {
                buttonOpen.Enabled = false;
            }
            buttonShare.Enabled = true;
            buttonDelete.Enabled = true;
            ((ImageView)buttonDelete).SetImageDrawable(GetDrawable(Resource.Drawable.cancel2));
            buttonTransfer.Enabled = true;
        }

        /// <summary>
        /// Warns about legacy saved measurements only when the settings flag allows it and this
        /// instance has not warned yet. The legacy check runs off the UI thread and the dialog is
        /// built on it.
        /// </summary>
        private void WarnLegacySavedMeasurements()
        {
            if (GlobalItems.S.FlagWarnOldSavedMeasurements && !FlagHaveWarnedOldSavedMeasurementsAlready)
            {
                //Do function off the thread...
                new Task(() =>
                {
                    if (SavedMeasurement.HasLegacySavedMeasurements())
                    {
                        RunOnUiThread(() =>
                        {
                            AlertDialog dialog = null;
                            var builder = new AlertDialog.Builder(this);
                            builder.SetTitle(GetString(Resource.String.Saved_Msmnts_Legacy_Title));
                            // Placeholders %1 to %3 in the message receive the Diagnostics, Saved
                            // Measurements and legacy-title strings.
                            var msg = GetString(Resource.String.Saved_Msmnts_Legacy_Message)
                                .Replace("%1", GetString(Resource.String.Diagnostics)) // Legacy
                                .Replace("%2", GetString(Resource.String.Saved_Measurements)) // Saved Msmnts
                                .Replace("%3", GetString(Resource.String.Saved_Msmnts_Legacy_Title)); // Title
                            builder.SetMessage(msg);
                            // No turns the warning off in the settings and saves them; OK only
                            // closes the dialog; Yes opens SavedMeasurementsActivity.
                            builder.SetNegativeButton(GetString(Resource.String.No), (s, ea) =>
                            {
                                dialog.Cancel();
                                dialog = null;
                                GlobalItems.S.FlagWarnOldSavedMeasurements = false;
                                GlobalItems.S.Save();
                            });
                            builder.SetNeutralButton(GetString(Resource.String.OK), (s, ea) => {
                                dialog.Cancel();
                                dialog = null;
                            });
                            builder.SetPositiveButton(GetString(Resource.String.Yes), (s, ea) =>
                            {
                                dialog.Cancel();
                                dialog = null;
                                StartActivity(typeof(SavedMeasurementsActivity));
                            });
                            dialog = builder.Create();
                            dialog.Show();
                            FlagHaveWarnedOldSavedMeasurementsAlready = true;
                        });
                    }
                }).Start();
            }
        }

        /// <summary>
        /// Event handlers are attached on every resume and detached in OnPause, so exactly one
        /// subscription exists while the screen is visible. The list and buttons are then
        /// refreshed, and the legacy warning is checked.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            smfAdapter.OnSelectionChanged += SmfAdapter_OnSelectionChanged;
            smfAdapter.OnEditSavedMeasurement += SmfAdapter_OnEditSavedMeasurement;
            UpdateFilter();
            UpdateButtons();
            WarnLegacySavedMeasurements();
        }

        protected override void OnPause()
        {
            base.OnPause();
            smfAdapter.OnSelectionChanged -= SmfAdapter_OnSelectionChanged;
            smfAdapter.OnEditSavedMeasurement -= SmfAdapter_OnEditSavedMeasurement;
            // Filters are written back to GlobalItems for the next OnCreate: mode 0 when off, and
            // an empty name when off, so OnCreate sees the empty name and starts again from the
            // default label.
            if (FilterOnMode)
                GlobalItems.ModeFilter = (BravodexModes)ModeFilter;
            else
                GlobalItems.ModeFilter = 0;
            if (!FilterOnName)
                GlobalItems.NameFilter = string.Empty;
        }

        /// <summary>
        /// A row's edit request opens the shared save dialog in edit mode for that saved
        /// measurement.
        /// </summary>
        private void SmfAdapter_OnEditSavedMeasurement(object sender, EditSMFEventArgs e)
        {
            SaveEditMeasurement(this, e.smf, true);
        }

        /// <summary>
        /// The adapter reports the new selection count, which NumSelected keeps for UpdateButtons.
        /// </summary>
        private void SmfAdapter_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NumSelected = e.NumItemsSelected;
            UpdateButtons();
        }

        /// <summary>
        /// Builds the fixed list of 25 modes offered by the mode filter, with localized labels in
        /// the same order. mModes is replaced on each call so picker index i always maps to the
        /// label at index i.
        /// </summary>
        private string[] PrepModePickerList()
        {
            var mPickerModes = new List<BravodexModes>
                {
                    BravodexModes.Left,
                    BravodexModes.Right,
                    BravodexModes.Degrees,
                    BravodexModes.VerticalAngle,
                    BravodexModes.Average,
                    BravodexModes.WallThickness,
                    BravodexModes.PlumbLine,
                    BravodexModes.XSection,
                    BravodexModes.Height,
                    BravodexModes.DualVertical,
                    BravodexModes.DualHeight,
                    BravodexModes.WallSlopeCalc1,
                    BravodexModes.CameraOnly,
                    BravodexModes.AddHeights,
                    BravodexModes.SubtractHeights,
                    BravodexModes.LaserTiltToAngle,
                    BravodexModes.Linear,
                    BravodexModes.SlopeDegrees,
                    BravodexModes.DualAngledLine,
                    BravodexModes.DualAngledLineAverage,
                    BravodexModes.DualAngledLineIntersection,
                    BravodexModes.GradePosNeg1000,
                    BravodexModes.GradePercent,
                    BravodexModes.HorizontalTilt,
                    BravodexModes.HorizontalDistance
                };

            // Get localized names
            var narray = new List<string>();
            foreach (var item in mPickerModes)
            {
                narray.Add(UtilityClass.GetLocalizedMode(item));
            }
            mModes = mPickerModes;
            return narray.ToArray();
        }

        /// <summary>
        /// Shared save/rename dialog that can be opened with any Context. It shows the value string
        /// and, when editing, fills in the current name. It returns the dialog, already shown with
        /// the keyboard open.
        /// </summary>
        public static AlertDialog SaveEditMeasurement(Context context, SavedMeasurementFull smf, bool edit = false, Measurement m = null)
        {
            var builder = new AlertDialog.Builder(context);
            builder.SetTitle(context.GetString(edit ? Resource.String.Edit_Saved_Measurement_Title : Resource.String.Save_Measurement_Title));
            builder.SetMessage(context.GetString(Resource.String.Saved_Msmnts_Dlg_Value) + " " + smf.ValueString);
            var et = new EditText(context);
            et.InputType = Android.Text.InputTypes.TextFlagImeMultiLine | Android.Text.InputTypes.ClassText;
            et.Hint = context.GetString(Resource.String.Distinguish_Msm);
            var sidePad = UtilityClass.ConvertDpToPixels(20, context.Resources.DisplayMetrics.Density);
            et.SetPadding(sidePad, 0, sidePad, 0);
            var statusBarColor = new Color(context.GetColor(Resource.Color.Grey));
            statusBarColor.A = 160;
            et.SetBackgroundColor(statusBarColor);
            if (edit) et.Text = smf.Name;
            builder.SetView(et);
            builder.SetNegativeButton(context.GetString(Resource.String.Cancel), (s, ea) => { });
            builder.SetPositiveButton(context.GetString(Resource.String.Save), (s, e) =>
            {
                // The typed text becomes the name on smf, and on m when one was passed.
                smf.Name = et.Text;

                // Save tracking runs only when a Measurement is passed in. The catch is empty, so
                // storing below goes ahead whether or not tracking throws.
                try
                {
                    if (m != null)
                    {
                        m.Name = smf.Name;
                        // We track the save
                        BravodexAnalytics.TrackSave(GlobalItems.Measurements, smf.Name, m.Value, "", m.GetToolStatus());
                    }
                }
                catch (Exception ex)
                {

                }

                // Editing updates the existing record, and refreshes the adapter row only when the
                // dialog was opened from this activity. A new save stores the record and shows a
                // short "saved" toast.
                if (edit)
                {
                    GlobalItems.SMFDB.Update(smf);
                    // Don't do the below when activity isn't loaded!!
                    if (context is ActivitySavedMeasurements)
                        (context as ActivitySavedMeasurements).smfAdapter.UpdateItem(smf);
                }
                else
                {
                    GlobalItems.SMFDB.Store(smf);
                    Toast.MakeText(context, context.GetString(Resource.String.M_Saved), ToastLength.Short).Show();
                }
            });
            var result = builder.Create();
            result.Window.SetSoftInputMode(SoftInput.StateVisible);
            result.Show();
            et.RequestFocus();
            return result;
        }
    }
}
