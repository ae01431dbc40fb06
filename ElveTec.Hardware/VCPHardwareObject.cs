using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace ElveTec.Hardware {
	/// <summary>
	/// A device on an FTDI virtual COM port. HardwareConnectionManager probes each port with "CES";
	/// the device whose reply "CES|Name|Version" carries this Name is handed to TryBind.
	/// </summary>
	public abstract class VCPHardwareObject : HardwareObject {
		#region Protected fields

		protected SerialPort _Port;
		/// <summary>
		/// Milliseconds the read loop sleeps while no byte waits.
		/// </summary>
		protected int _ReadDelay;
		#endregion

		private string _Name;

		public string Name {
			get { return _Name; }
		}

		protected VCPHardwareObject(string Name) {
			_Name = Name;
			_ReadDelay = 10;
		}

		public override void Bind() {
			HardwareConnectionManager.AddVCPHardware(this);
		}

		/// <summary>
		/// Called by the connect thread after the handshake: keeps the open port, runs PreBind,
		/// starts reading and raises Connected.
		/// </summary>
		internal bool TryBind(SerialPort Port, double Version) {
			_Port = Port;
			_Version = Version;
			PreBind();

			Thread Thd = new Thread(ReadThreadEntry);
			Thd.Name = _Name + " Read Thread";
			Thd.IsBackground = true;
			Thd.Start();

			RaiseConnected();
			return true;
		}

		protected virtual void PreBind() {
		}

		/// <summary>
		/// Reads whatever waits on the port; decoding is the device's own.
		/// </summary>
		protected abstract void DecodeData();

		private void ReadThreadEntry() {
			try {
				while(!_IsDisposed) {
					if(_Port.BytesToRead > 0)
						DecodeData();
					else
						Thread.Sleep(_ReadDelay);
				}
			}
			catch(IOException) {
				DisposeOnError();
			}
			catch(InvalidOperationException) {
				DisposeOnError();
			}
		}

		protected void WriteData(byte[] Data) {
			try {
				_Port.Write(Data, 0, Data.Length);
			}
			catch(IOException) {
				DisposeOnError();
			}
			catch(InvalidOperationException) {
				DisposeOnError();
			}
		}

		protected override void Dispose(bool Disposing) {
			if(!_IsDisposed) {
				HardwareConnectionManager.RemoveVCPHardware(this);
				if(_Port != null && _Port.IsOpen)
					_Port.Close();
			}
			base.Dispose(Disposing);
		}
	}
}
