/*
 * Decodes single bytes read from _Port into DataReceived remote codes, but only when _Version is
 * 2.0; for any other version DecodeData reads nothing.
 */
using FTD2XX_NET;

namespace ElveTec.Hardware {
	public sealed class SuperhetUSBHardware : VCPHardwareObject {
		public event SuperhetUSBHardwareDataEventHandler DataReceived;
		public SuperhetUSBHardware()
			: base("SuperhetUSB") {

		}
		protected override void Dispose(bool Disposing) {
			if(!_IsDisposed) {
				DataReceived = null;
			}
			base.Dispose(Disposing);
		}

		#region Decode receiving data

		protected override void DecodeData() {
			if(_Version == 2.0)
				DecodeDataVer20();
		}
		private void DecodeDataVer20() {
			byte[] Arr = new byte[1];

			_Port.Read(Arr, 0, 1);
			byte bt = Arr[0];

			// Bytes 201 to 255 map to remotes 1 to 55, so 203 gives 3; lower bytes are consumed
			// and dropped.
			if(bt > 200)
				RaiseDataReceived(bt - 200);
		}
		#endregion
		
		#region RaiseEvents

		private void RaiseDataReceived(int Remote) {
			if(DataReceived != null)
				DataReceived(this, new SuperhetUSBHardwareDataArgs(Remote));
		}
		#endregion
	}
}
