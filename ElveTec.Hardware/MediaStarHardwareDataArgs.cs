/*
 * Event data for MediaStarHardware.DataReceived, holding a remote code and a keypad code;
 * single-byte decoding sets the unused one to 0.
 */
using System;

namespace ElveTec.Hardware {
	public sealed partial class MediaStarHardwareDataArgs : EventArgs {
		#region Public read-only fields

		public readonly int Remote;
		public readonly int Keypad;
		#endregion

		#region Constructor

		public MediaStarHardwareDataArgs(int Remote, int Keypad) {
			this.Remote = Remote;
			this.Keypad = Keypad;
		}
		#endregion
	}
}
