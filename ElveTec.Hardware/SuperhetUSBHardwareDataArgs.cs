/*
 * Event data for SuperhetUSBHardware.DataReceived, holding the remote code decoded from one byte.
 */
using System;

namespace ElveTec.Hardware {
	public sealed class SuperhetUSBHardwareDataArgs : EventArgs {
		#region Public read-only fields

		public readonly int Remote;
		#endregion

		#region Constructor

		public SuperhetUSBHardwareDataArgs(int Remote) {
			this.Remote = Remote;
		}
		#endregion
	}
}
