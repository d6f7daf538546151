/*
 * Carries the state of a single update to BravodexUpdate subscribers. RaiseUpdateAsync fills every
 * property before the event is raised. It reports whether the device is still, the current status
 * and whether it just changed, the latest result, the pause state and the tag number.
 */
using System;
using System.Runtime.CompilerServices;

namespace BravaFen
{
	public class BravodexEventArgs
		: EventArgs
	{
		/// <summary>
		/// Tells whether the device is stationary
		/// </summary>
		public bool Stationary
		{
			get
			{
				return this.stationary;
			}
			set
			{
				this.stationary = value;
			}
		}

		public bool StatusHasChanged
		{
			get
			{
				return this.statusHasChanged;
			}
			set
			{
				this.statusHasChanged = value;
			}
		}

		public StatusFlag Status
		{
			get
			{
				return this.status;
			}
			set
			{
				this.status = value;
			}
		}

		public BravodexResult Result
		{
			get
			{
				return this.result;
			}
			set
			{
				this.result = value;
			}
		}

		public bool Paused
		{
			get
			{
				return this.paused;
			}
			set
			{
				this.paused = value;
			}
		}

		public int TagNumber
		{
			get
			{
				return this.tagNumber;
			}
			set
			{
				this.tagNumber = value;
			}
		}

		/// <summary>
		/// These are plain backing fields. The setters do no validation.
		/// </summary>
		private bool stationary;

		private bool statusHasChanged;

		private StatusFlag status;

		private BravodexResult result;

		private bool paused;

		private int tagNumber;
	}
}
