/*
 * Keeps a bound instance of T: the constructor binds a fresh T, and when that instance raises
 * Disposing the manager detaches, reports unbound, waits a second and binds a replacement.
 * Connected is reported as bound through BoundChanged, and Bound and Version read whichever
 * instance is current.
 */
using System;
using System.Threading;

namespace ElveTec.Hardware {
	public abstract class HardwareObjectManager<T> where T : HardwareObject, new() {
		#region Protected fields

		protected T _Hardware;
		protected bool _Disposed;
		#endregion

		#region Constructor

		protected HardwareObjectManager() {
			BindToHardware();
		}
		#endregion

		#region HardwareObject events

		protected virtual void _Hardware_Connected(object sender, EventArgs e) {
			RaiseBoundChanged(true);
		}
		protected virtual void _Hardware_Disposing(object sender, EventArgs e) {
			// The handlers are removed so the discarded instance no longer calls back into this
			// manager.
			_Hardware.Connected -= new EventHandler(_Hardware_Connected);
			_Hardware.Disposing -= new EventHandler(_Hardware_Disposing);
			RaiseBoundChanged(false);

			// Blocks the thread that raised Disposing for one second before the replacement is
			// created and bound.
			Thread.Sleep(1000);
			BindToHardware();
			GC.Collect();
		}
		#endregion

		#region Protected methods

		protected virtual void BindToHardware() {
			_Hardware = new T();
			// The handlers are attached before Bind is called, so a Connected or Disposing event
			// raised from Bind still reaches this manager.
			_Hardware.Connected += new EventHandler(_Hardware_Connected);
			_Hardware.Disposing += new EventHandler(_Hardware_Disposing);

			_Hardware.Bind();
		}
		protected void RaiseBoundChanged(bool Bound) {
			if(BoundChanged != null)
				BoundChanged(this, new HardwareBoundChangedEventArgs(Bound));
		}
		#endregion

		#region Public events

		public event EventHandler<HardwareBoundChangedEventArgs> BoundChanged;
		#endregion

		#region Public properties

		public bool Bound {
			get { return _Hardware.Bound; }
		}
		public double Version {
			get { return _Hardware.Version; }
		}
		#endregion
	}
}
