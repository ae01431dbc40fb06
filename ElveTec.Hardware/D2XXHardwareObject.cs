using System;
using FTD2XX_NET;

namespace ElveTec.Hardware {
	/// <summary>
	/// A device driven directly through FTDI's D2XX driver, found by the ID and description in the
	/// FTDI device list. A caller derives its own device class from it.
	/// </summary>
	public abstract class D2XXHardwareObject : HardwareObject {
		protected FTDI _FTDI;

		private uint _ID;
		private string _Description;

		public uint ID {
			get { return _ID; }
		}
		public string Description {
			get { return _Description; }
		}

		protected D2XXHardwareObject(uint ID, string Description) {
			_ID = ID;
			_Description = Description;
			_FTDI = new FTDI();
		}

		public override void Bind() {
			HardwareConnectionManager.AddD2XXHardware(this);
		}

		/// <summary>
		/// Opens the device at this index of the FTDI device list and raises Connected.
		/// </summary>
		internal bool TryBind(uint Index) {
			FTDI.FT_STATUS Status = _FTDI.OpenByIndex(Index);
			if(Status != FTDI.FT_STATUS.FT_OK)
				throw new D2XXException(String.Format("FTDI Error: {0}", Status));

			RaiseConnected();
			return true;
		}

		protected override void Dispose(bool Disposing) {
			if(!_IsDisposed) {
				HardwareConnectionManager.RemoveD2XXHardware(this);
				if(_FTDI.IsOpen)
					_FTDI.Close();
			}
			base.Dispose(Disposing);
		}
	}
}
