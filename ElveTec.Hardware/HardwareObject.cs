using System;

namespace ElveTec.Hardware {
	/// <summary>
	/// One device object: Bind queues it with HardwareConnectionManager, Connected is raised once it
	/// is bound, and Disposing once it goes away, so a manager can bind a fresh instance.
	/// </summary>
	public abstract class HardwareObject : IDisposable {
		public event EventHandler Connected;
		public event EventHandler Disposing;

		#region Protected fields

		protected double _Version;
		protected bool _Bound;
		protected bool _IsDisposed;
		#endregion

		#region Public properties

		public bool Bound {
			get { return _Bound; }
		}
		public double Version {
			get { return _Version; }
		}
		#endregion

		public abstract void Bind();

		protected void RaiseConnected() {
			_Bound = true;
			if(Connected != null)
				Connected(this, EventArgs.Empty);
		}

		/// <summary>
		/// Called on a bad frame or a port error: the object is disposed, which raises Disposing.
		/// </summary>
		protected void DisposeOnError() {
			Dispose();
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool Disposing) {
			if(!_IsDisposed) {
				_IsDisposed = true;
				_Bound = false;
				if(this.Disposing != null)
					this.Disposing(this, EventArgs.Empty);
			}
		}
	}
}
