/*
 * Event data for BoundChanged, carrying whether the manager's hardware instance is now bound.
 */
using System;

namespace ElveTec.Hardware {
	public class HardwareBoundChangedEventArgs : EventArgs {
		#region Public read-only fields

		public readonly bool Bound;
		#endregion

		#region Constructor

		public HardwareBoundChangedEventArgs(bool Bound) {
			this.Bound = Bound;
		}
		#endregion
	}
}
