/*
 * RecyclerView adapter listing measuring units. It marks the row whose unit Id equals selected and
 * shows a warning on high-precision units when allowHP is false.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using ZalleVik;

namespace Bravodex.Activities
{
	class MeasuringUnitsAdapter : RecyclerView.Adapter
	{

		public Activity activity;
		public List<Unit> options;
		/// <summary>
		/// Holds a unit Id, not a list position.
		/// </summary>
		public int selected;
		public bool allowHP;

		public event EventHandler<int> ItemClick;

		public MeasuringUnitsAdapter(Activity activity, bool allowHP, List<Unit> options, int selected)
		{
			this.allowHP = allowHP;
			this.options = options;
			this.activity = activity;
			this.selected = selected;
		}

		public void ChangeOptions(List<Unit> options)
		{

			this.options = options;

			NotifyDataSetChanged();
		}

		public void ChangeSelected(int newSelected)
		{
			if (newSelected != selected)
			{
				int temp = selected;
				selected = newSelected;
				// Because selected is an Id, the old and new rows are found with FindIndex; an Id
				// missing from the list gives -1.
				NotifyItemChanged(options.FindIndex(opt => opt.Id == temp));
				NotifyItemChanged(options.FindIndex(opt => opt.Id == newSelected));
			}
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.b9_select_units_list_item, parent, false);

			// Each holder reports clicks through OnClick, which raises ItemClick with the row
			// position, not the unit Id.
			return new MeasuringUnitItemViewHolder(itemView, activity, OnClick);

		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder vh, int position)
		{

			var item = options[position];

			MeasuringUnitItemViewHolder holder = vh as MeasuringUnitItemViewHolder;
			holder.ItemText.Text = item.UserList;

			holder.SetSelected(item.Id == selected);

			if (!allowHP && item.IsHighPrecision)
			{
				holder.SetWarning(true);
			}
			else
			{
				holder.SetWarning(false);
			}

		}

		public override int ItemCount
		{
			get { return options.Count; }
		}

		void OnClick(int position)
		{
			if (ItemClick != null)
				ItemClick(this, position);
		}
	}


}
