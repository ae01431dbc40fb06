/*
 * Sends LED states and RF transmissions through WriteData and turns bytes read from _Port into
 * DataReceived and RFComplete events, using a frame format chosen by _Version. Every write is made
 * under _Lock, and each SendRF runs on its own background thread that keeps the lock for a delay
 * sized to the packet.
 */
using System;
using FTD2XX_NET;
using System.Threading;

namespace ElveTec.Hardware {
	public sealed class MediaStarHardware : VCPHardwareObject {
		public event MediaStarHardwareDataEventHandler DataReceived;
		public event EventHandler RFComplete;
		private const byte USB_XMIT = 0x20;

		#region Private fields

		private object _Lock;
		#endregion

		#region Constructor

		public MediaStarHardware()
			: base("MediaStar") {
			_Lock = new object();
			_ReadDelay = 5;
		}
		#endregion

		#region Prebind

		protected override void PreBind() {
			if(_Version == 1.0)
				Thread.Sleep(650);
			else
				Thread.Sleep(450);
		}
		#endregion

		protected override void Dispose(bool Disposing) {
			if(!_IsDisposed) {
				DataReceived = null;
				RFComplete = null;
			}
			base.Dispose(Disposing);
		}

		#region Change LED

		public void ChangeLED(MediaStarHardwareLEDState State) {
			byte[] Arr = new byte[1];
			Arr[0] = (byte)State;
			lock(_Lock) {
				WriteData(Arr);
			}
		}
		#endregion

		#region Send RF

		public void SendRF(byte[] Data, byte Count) {
			byte[] Arr = new byte[Data.Length + 3];
			// The packet layout is USB_XMIT, Count, the data length, then the data; a length over
			// 255 keeps only its low byte.
			Arr[0] = USB_XMIT;
			Arr[1] = Count;
			Arr[2] = (byte)Data.Length;

			for(int k = 0; k < Data.Length; k++)
				Arr[k + 3] = Data[k];

			// SendRF returns at once, and the lock does not fix the order in which several pending
			// sends are written.
			Thread Thd = new Thread(RFCallback);
			Thd.IsBackground = true;
			Thd.Start(Arr);
		}
		private void RFCallback(object Data) {
			byte[] Arr = (byte[])Data;

			int Delay;
			lock(_Lock) {
				WriteData(Arr);
				// Holding the lock through the sleep makes other writes wait. For example, 4 data
				// bytes sent 3 times wait 4*3*8+30 = 126 ms.
				Delay = Arr[2] * Arr[1] * 8 + 30;
				Thread.Sleep(Delay);
			}
		}
		#endregion

		#region Decode receiving data

		protected override void DecodeData() {
			if(_Version == 1.0)
				DecodeDataVer10();
			else
				DecodeDataVer11();
		}
		private void DecodeDataVer11() {
			byte[] Arr = new byte[1];
			_Port.Read(Arr, 0, 1);
			byte bt = Arr[0];

			// 0xFF is tested before the range above 200. Bytes 201 to 254 give a remote code (205
			// gives Remote 5), bytes 1 to 99 give a keypad code, and bytes 100 to 200 are dropped.
			if(bt == 0xFF)
				RaiseRFComplete();
			else if(bt == 0x00)
				return;
			else if(bt > 200)
				RaiseDataReceived(bt - 200, 0);
			else if(bt < 100)
				RaiseDataReceived(0, bt);
		}
		private void DecodeDataVer10() {
			int Waited = 0;
			// Polls about once per millisecond, up to 400 times, for a full three-byte frame; a
			// short frame disposes the object.
			while(_Port.BytesToRead < 3 && Waited < 400) {
				Thread.Sleep(1);
				Waited++;
			}
			if(_Port.BytesToRead < 3) {
				DisposeOnError();
				return;
			}

			byte[] Arr = new byte[3];
			_Port.Read(Arr, 0, 3);
			// A third byte of 10 carries the remote and keypad codes in the first two bytes, 20
			// signals RF complete, and any other value disposes the object.
			if(Arr[2] == 10)
				RaiseDataReceived(Arr[0], Arr[1]);
			else if(Arr[2] == 20)
				RaiseRFComplete();
			else
				DisposeOnError();
		}
		#endregion
		#region RaiseEvents

		private void RaiseDataReceived(int Remote, int Keypad) {
			if(DataReceived != null)
				DataReceived(this, new MediaStarHardwareDataArgs(Remote, Keypad));
		}
		private void RaiseRFComplete() {
			if(RFComplete != null)
				RFComplete(this, EventArgs.Empty);
		}
		#endregion
	}
}
