using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Bravodex.Classes;
using Bravodex.Model;
using BravaFen;

namespace Bravodex.Activities
{
    /// <summary>
    /// To facilitate having Multiple Selected items in a RecyclerView
    /// We need to know when the SelectedItems list changed so we can 
    /// change the options displayed in the UI.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public int NumItemsSelected;
    }

    public class EditSMFEventArgs : EventArgs
    {
        public SavedMeasurementFull smf;
    }

    /// <summary>
    /// Adapter required by the RecyclerView to generate the data for the Saved Measurements in the view.
    /// </summary>
    public class SMFAdapter : RecyclerView.Adapter
    {

        public event EventHandler<SelectionChangedEventArgs> OnSelectionChanged;
        public event EventHandler<EditSMFEventArgs> OnEditSavedMeasurement;


        private List<SavedMeasurementFull> SavedMeasurements;
        private List<SavedMeasurementFull> SelectedItems;

        private Context context;

        public SMFAdapter(Context context, List<SavedMeasurementFull> data = null)
        {
            if (data != null)
            {
                // The caller's list is kept by reference, so Reverse and DeleteSelected also
                // change the caller's list.
                SavedMeasurements = data;
            }
            else
            {
                SavedMeasurements = new List<SavedMeasurementFull>();
            }
            SelectedItems = new List<SavedMeasurementFull>();
            this.context = context;
        }

        public void ChangeDataSet(List<SavedMeasurementFull> data)
        {
            SavedMeasurements = data;
            // Selected items belong to the old list, so the selection is dropped and listeners are
            // told the count is now 0.
            SelectedItems.Clear();
            NotifyDataSetChanged();
            OnSelectionChanged?.Invoke(this, new SelectionChangedEventArgs() { NumItemsSelected = 0 });
        }

        /// <summary>
        /// Reverse the way the Saved Measurements are sorted
        /// </summary>
        public void Reverse()
        {
            SavedMeasurements.Reverse();
            // Every position moves, so the selection is cleared rather than remapped.
            SelectedItems.Clear();
            NotifyDataSetChanged();
            OnSelectionChanged?.Invoke(this, new SelectionChangedEventArgs() { NumItemsSelected = 0 });
        }

        /// <summary>
        /// If we have returned from the Edit View, then we want to update the dataItem
        /// that we edited to reflect the changes in the Adapter
        /// </summary>
        /// <param name="smf"></param>
        public void UpdateItem(SavedMeasurementFull smf)
        {
            // Matches by Id rather than by reference, so the edited object may be a different
            // instance from the list entry. Only the row is redrawn; the list entry itself is not
            // replaced.
            int position = SavedMeasurements.FindIndex(item => item.Id == smf.Id);
            NotifyItemChanged(position);
        }

        public override int ItemCount
        {
            get
            {
                return SavedMeasurements.Count;
            }
        }

        /// <summary>
        /// Holders are recycled, so every field and the selection colour must be set again on each
        /// bind, or a row would keep the look of the item it showed before.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            SMFItemHolder myHolder = holder as SMFItemHolder;
            string vStr;

            try
            {
                vStr = SavedMeasurements[position].ValueString;
                myHolder.tvValue.Text = vStr;
                myHolder.tvName.Text = SavedMeasurements[position].Name;
                myHolder.tvDateTime.Text = SavedMeasurements[position].DateTime.ToString();
                // Mode is stored as text and parsed case-insensitively into BravodexModes; a value
                // that does not parse throws and lands in the catch below.
                myHolder.tvMode.Text = UtilityClass.GetLocalizedMode((BravodexModes)Enum.Parse(typeof(BravodexModes), SavedMeasurements[position].Mode, true));

                myHolder.dataItem = SavedMeasurements[position];
                // Sets the background from the selection list, not from the holder's own flag, so
                // a reused holder shows the right state.
                myHolder.SetSelected(SelectedItems.Contains(SavedMeasurements[position]));
            }
            catch (Exception ex)
            {
                BravodexAnalytics.HandleException("SavedMeasurementsAdapter", "OnBindViewHolder", ex);
            }

        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_item_SavedMeasurementFull, parent, false);

            return new SMFItemHolder(itemView, this, context);
        }

        /// <summary>
        /// Used to add a SavedMeasurementFull object to the data displayed in this Adapter (RecyclerView)
        /// </summary>
        /// <param name="item"></param>
        /// <param name="selected"></param>
        public void AddItem(SavedMeasurementFull item, bool selected = false)
        {
            SavedMeasurements.Add(item);
            if (selected)
            {
                SelectedItems.Add(item);
            }
            NotifyDataSetChanged();
        }

        public void DeleteSelected()
        {
            // Iterates SelectedItems while removing from SavedMeasurements, a different list, so
            // the loop stays valid. SelectedItems is cleared only after the loop.
            foreach (SavedMeasurementFull item in SelectedItems)
            {
                GlobalItems.SMFDB.Delete(item.Id);
                SavedMeasurements.Remove(item);
            }
            SelectedItems.Clear();
            NotifyDataSetChanged();

            GlobalItems.SMFDB.TestForDeletedItems();
        }

        public void ItemEdit(SavedMeasurementFull item)
        {
            EditSMFEventArgs args = new EditSMFEventArgs();
            args.smf = item;
            OnEditSavedMeasurement?.Invoke(this, args);
        }


        /// <summary>
        /// We have clicked on an Item in the RecyclerView, We have to decide whether
        /// it should be added or removed from the collection.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="selected"></param>
        public void ItemSelect(SavedMeasurementFull item, bool selected = true)
        {
            //We need to know if it is selected or not.  
            if (selected)
            {
                // The Contains checks keep SelectedItems free of duplicates, so the count sent to
                // listeners equals the number of distinct selected items.
                if (!SelectedItems.Contains(item))
                {
                    SelectedItems.Add(item);
                }
            }
            else
            {
                if (SelectedItems.Contains(item))
                {
                    SelectedItems.Remove(item);
                }
            }
            OnSelectionChanged?.Invoke(this, new SelectionChangedEventArgs() { NumItemsSelected = SelectedItems.Count });
        }

        /// <summary>
        /// Returns the live list, not a copy. Changes made by the caller bypass the adapter's
        /// change notifications.
        /// </summary>
        public List<SavedMeasurementFull> GetData()
        {
            return SavedMeasurements;
        }

        /// <summary>
        /// Returns the live selection list, not a copy.
        /// </summary>
        public List<SavedMeasurementFull> GetSelected()
        {
            return SelectedItems;
        }

    }

    /// <summary>
    /// Represents a View Holder in a RecyclerView
    /// </summary>
    public class SMFItemHolder : RecyclerView.ViewHolder, View.IOnClickListener, View.IOnLongClickListener
    {
        private SMFAdapter Adapter;
        private Context context;
        private bool selected = false;

        public TextView tvName { get; private set; }
        public TextView tvValue { get; private set; }
        public TextView tvDateTime { get; private set; }
        public TextView tvMode { get; private set; }
        public AndroidX.ConstraintLayout.Widget.ConstraintLayout layout { get; private set; }
        public SavedMeasurementFull dataItem { get; set; }

        /// <summary>
        /// Method to change the background color of the item in the RecyclerView so that it 
        /// can be deleted or shared in one action (using the action toolbar)
        /// </summary>
        /// <param name="v"></param>
        public void OnClick(View v)
        {
            // The holder's flag is reset by SetSelected on every bind, so this toggle follows the
            // item currently bound.
            selected = !selected;
            SetSelected(selected);
            // Before the first bind only the colour toggles; the adapter's selection is left
            // unchanged.
            if (dataItem != null)
            {
                Adapter.ItemSelect(dataItem, selected);
            }
        }

        /// <summary>
        /// Change the background color of the ConstraintLayout containing the item
        /// </summary>
        /// <param name="selected"></param>
        public void SetSelected(bool selected = true)
        {
            this.selected = selected;
            Color c = new Color(context.GetColor(Resource.Color.select_green));
            if (selected)
            {
                layout.SetBackgroundColor(c);
            }
            else
            {
                layout.SetBackgroundColor(Color.Transparent);
            }
        }

        public SMFItemHolder(View itemView, SMFAdapter adapter, Context context) : base(itemView)
        {
            Adapter = adapter;
            this.context = context;
            tvValue = itemView.FindViewById<TextView>(Resource.Id.tvValue);
            tvName = itemView.FindViewById<TextView>(Resource.Id.tvName);
            tvMode = itemView.FindViewById<TextView>(Resource.Id.tvMode);
            tvDateTime = itemView.FindViewById<TextView>(Resource.Id.tvDateTime);
            layout = itemView.FindViewById<AndroidX.ConstraintLayout.Widget.ConstraintLayout>(Resource.Id.main_layout);

            // Set type face
            tvName.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            tvDateTime.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            tvMode.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);
            tvValue.SetTypeface(GlobalItems.tfAvenirMedium, TypefaceStyle.Normal);

            // Listeners are attached once per holder. The item is read from dataItem when the view
            // is clicked, so they still work after the holder is rebound.
            itemView.SetOnClickListener(this);
            itemView.SetOnLongClickListener(this);
        }

        public bool OnLongClick(View v)
        {
            // show the editing activity for this item
            if (dataItem != null)
            {
                Adapter.ItemEdit(dataItem);
            }
            // Returning true consumes the long press, so OnClick does not also toggle the
            // selection.
            return true;
        }
    }

}
