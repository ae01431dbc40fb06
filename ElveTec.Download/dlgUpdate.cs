/*
 * Runs a product update in a dialog. A background thread downloads the manifest and picks the
 * files whose local copy is missing, differs in size, is older, or, with a full check, differs in
 * hash, then downloads them while reporting progress. A second thread estimates speed and time
 * left each second from shared byte counters. Both threads reach the form only through
 * BeginInvoke. A ManualResetEvent carries cancellation and failure: Cancel or any download error
 * sets it, downloads stop at the next chunk, and the final Done display is skipped.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using ElveTec.WinForm;

namespace ElveTec.Download {
	public class dlgUpdate:Form {
		private System.ComponentModel.IContainer components;
		private Label lblCurrent;
		private ProgressBar progCurrent;
		private ProgressBar progTotal;
		private Label lblTotal;
		private Button cmdCancel;

		private Thread _UpdateThread;
		/// <summary>
		/// Set by Cancel or by a failed download; polled before each written chunk and by the speed
		/// thread.
		/// </summary>
		private ManualResetEvent _Reset;
		private string _ProductName;
		private string _ManifestFile;
		private bool _FullCheck;
		/// <summary>
		/// Byte counters written by the update thread and read by the speed thread.
		/// </summary>
		private int _AllFilesRead;
		private int _AllFilesTotal;
		private string _Speed;
		/// <summary>
		/// The last text from the speed thread, appended to the total label.
		/// </summary>
		private string _SpeedOld;

		protected override void Dispose(bool disposing) {
			if (disposing && (this.components != null)) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}


		private void InitializeComponent() {
			this.lblCurrent = new System.Windows.Forms.Label();
			this.progCurrent = new System.Windows.Forms.ProgressBar();
			this.progTotal = new System.Windows.Forms.ProgressBar();
			this.lblTotal = new System.Windows.Forms.Label();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblCurrent
			// 
			this.lblCurrent.AutoSize = true;
			this.lblCurrent.Location = new System.Drawing.Point(12, 27);
			this.lblCurrent.Name = "lblCurrent";
			this.lblCurrent.Size = new System.Drawing.Size(60, 13);
			this.lblCurrent.TabIndex = 0;
			this.lblCurrent.Text = "Current File";
			// 
			// progCurrent
			// 
			this.progCurrent.Location = new System.Drawing.Point(12, 43);
			this.progCurrent.Name = "progCurrent";
			this.progCurrent.Size = new System.Drawing.Size(523, 23);
			this.progCurrent.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.progCurrent.TabIndex = 1;
			// 
			// progTotal
			// 
			this.progTotal.Location = new System.Drawing.Point(12, 106);
			this.progTotal.Name = "progTotal";
			this.progTotal.Size = new System.Drawing.Size(523, 23);
			this.progTotal.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.progTotal.TabIndex = 3;
			// 
			// lblTotal
			// 
			this.lblTotal.AutoSize = true;
			this.lblTotal.Location = new System.Drawing.Point(12, 90);
			this.lblTotal.Name = "lblTotal";
			this.lblTotal.Size = new System.Drawing.Size(0, 13);
			this.lblTotal.TabIndex = 2;
			// 
			// cmdCancel
			// 
			this.cmdCancel.Location = new System.Drawing.Point(460, 157);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(75, 23);
			this.cmdCancel.TabIndex = 4;
			this.cmdCancel.Text = "Cancel";
			this.cmdCancel.UseVisualStyleBackColor = true;
			this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			// 
			// dlgUpdate
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(547, 192);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.progTotal);
			this.Controls.Add(this.lblTotal);
			this.Controls.Add(this.progCurrent);
			this.Controls.Add(this.lblCurrent);
			this.Name = "dlgUpdate";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Updating";
			this.Load += new System.EventHandler(this.dlgUpdate_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public dlgUpdate(string ProductName, string ManifestFile, bool FullCheck) {
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			_ProductName = ProductName;
			_ManifestFile = ManifestFile;
			_FullCheck = FullCheck;
			_Reset = new ManualResetEvent(false);

			ControlHelper.DoubleBuffer(lblCurrent);
			ControlHelper.DoubleBuffer(lblTotal);
		}

		/// <summary>
		/// The update thread is created before the speed thread, which loops on
		/// _UpdateThread.IsAlive. Both are background threads, so they do not keep the process
		/// alive.
		/// </summary>
		private void dlgUpdate_Load(object sender, EventArgs e) {
			_UpdateThread = new Thread(UpdateThreadEntry);
			_UpdateThread.Name = "Update Thread";
			_UpdateThread.IsBackground = true;
			_UpdateThread.Start();

			Thread SpeedThread = new Thread(SpeedThreadEntry);
			SpeedThread.IsBackground = true;
			SpeedThread.Start();
		}

		private void SpeedThreadEntry() {
			int OldTotal = 0;
			while(_UpdateThread.IsAlive) {
				if(OldTotal != _AllFilesRead) {
					int Finished = (_AllFilesRead - OldTotal);
					// Bytes read in the last second are the rate, so with 10,000,000 total,
					// 4,000,000 read and 3,000,000 a second ago, Finished is 1,000,000 and
					// Remaining is 6 seconds, in integer division.
					int Remaining = (_AllFilesTotal - _AllFilesRead) / Finished;
					string TimeLeft = string.Format("{0} seconds", Remaining);
					if(Remaining > 60) {
						TimeLeft = string.Format("{0} minutes", Remaining / 60);
					}
					_Speed = string.Format(" ({0}/s - About {1} remaining)", SizeToString(Finished), TimeLeft);
					OldTotal = _AllFilesRead;
				}
				else {
					// No bytes arrived in the last second, so no estimate is shown.
					_Speed = string.Empty;
				}
				_SpeedOld = _Speed;
				Thread.Sleep(1000);
			}
			_Speed = string.Empty;
			_SpeedOld = _Speed;

			// Not after Cancel or a failed download.
			if(!_Reset.WaitOne(0)) {
				UpdateCurrentProgress("Done", 1.0f);
				UpdateTotalProgress("Done", 1.0f);
			}
		}

		private void UpdateThreadEntry() {
			UpdateCurrentProgress("Preparing for download", 0.0f);

			Manifest Manifest;
			string TempFileName = Path.GetTempFileName();
			try {
				HttpWebRequest ManFile = (HttpWebRequest)WebRequest.Create(new Uri(_ManifestFile));

				HttpWebResponse ManFileResponse = (HttpWebResponse)ManFile.GetResponse();
				// ContentLength is -1 when the server does not send one; the progress bar clamps
				// the resulting negative fraction.
				int ManFileLength = (int)ManFileResponse.ContentLength;
				ManFileResponse.Close();

				// _AllFilesTotal is still zero here, so the manifest download does not count
				// toward the total bar.
				if(!DownloadFile(TempFileName, _ManifestFile, ManFileLength)) {
					// DownloadFile returns false only after _Reset is set, by Cancel or by its own
					// error handler.
					return;
				}

				Manifest = Manifest.FromFile(TempFileName);
			}
			catch(Exception Ex) {
				MessageBox.Show(Ex.Message);
				_Reset.Set();
				return;
			}
			finally {
				// Runs on every exit from the try, including the early return.
				File.Delete(TempFileName);
			}
			List<ManifestItem> Needed = new List<ManifestItem>();
			foreach(ManifestItem Item in Manifest.Items) {
				bool IsNeeded = false;
				string FileName = Item.GetLocalFileName(_ProductName);
				if(!File.Exists(FileName)) {
					IsNeeded = true;
				}
				else {
					FileInfo Local = new FileInfo(FileName);
					// A file is needed when its size differs or its local time is older than the
					// manifest's; only when both pass is a full check's hash compared.
					if(Local.Length != Item.FileSize || Local.LastWriteTime < Item.Modified) {
						IsNeeded = true;
					}
					else if(_FullCheck) {
						UpdateCurrentProgress(string.Format("Checking {0}", Path.GetFileName(FileName)), 0.0f);
						string Sum = Checksum.ComputeChecksum(FileName);
						if(Sum != Item.Checksum) {
							IsNeeded = true;
						}
					}
				}

				if(IsNeeded) {
					Needed.Add(Item);
					_AllFilesTotal += Item.FileSize;
				}
			}

			_AllFilesRead = 0;
			foreach(ManifestItem Item in Needed) {
				string LocalFileName = Item.GetLocalFileName(_ProductName);
				// The first cancelled or failed file ends the whole update.
				if(!DownloadFile(LocalFileName, Item.Source, Item.FileSize)) {
					return;
				}
			}

			_Speed = string.Empty;

			UpdateCurrentProgress("Done", 1.0f);
			UpdateTotalProgress("Done", 1.0f);
			// Relabels the button through the UI thread once every file is in place.
			BeginInvoke((Action)Done);
		}

		private bool DownloadFile(string LocalFileName, string RemoteFileName, int Size) {
			string RemoteFile = Path.GetFileName(RemoteFileName);
			try {
				if(!Directory.Exists(Path.GetDirectoryName(LocalFileName))) {
					Directory.CreateDirectory(Path.GetDirectoryName(LocalFileName));
				}

				using (WebClient client = new WebClient()) {
					using(Stream R = client.OpenRead(new Uri(RemoteFileName))) {
						using(Stream W = File.Create(LocalFileName)) {
							int BytesRead = 0;
							int BytesTotal = 0;
							byte[] Buffer = new byte[4096];
							UpdateCurrentProgress(string.Format("Downloading {0}: 0 Bytes / {1}", RemoteFile, SizeToString(Size)), 0.0f);
							while((BytesRead = R.Read(Buffer, 0, Buffer.Length)) > 0) {
								// Checked before each write, so a cancel stops within one
								// 4096-byte chunk.
								if(_Reset.WaitOne(0)) {
									return false;
								}
								W.Write(Buffer, 0, BytesRead);
								BytesTotal += BytesRead;
								UpdateCurrentProgress(string.Format("Downloading {0}: {1} / {2}", RemoteFile, SizeToString(BytesTotal), SizeToString(Size)), (float)BytesTotal / Size);
								if(_AllFilesTotal > 0) {
									_AllFilesRead += BytesRead;
									UpdateTotalProgress(string.Format("Total: {0} / {1}", SizeToString(_AllFilesRead), SizeToString(_AllFilesTotal)), (float)_AllFilesRead / _AllFilesTotal);
								}
							}
						}
					}
				}
				return true;
			}
			catch(Exception Ex) {
				MessageBox.Show(Ex.Message);
				// Setting the event stops further files and keeps the speed thread from showing
				// Done.
				_Reset.Set();
				return false;
			}
		}

		private string SizeToString(int Size) {
			// The bounds are strict: 1024 shows "1024 Bytes", while 1536 shows "1.50 KB".
			if(Size > 1048576) {
				return string.Format("{0:F2} MB", Size / 1048576.0f);
			}
			else if(Size > 1024) {
				return string.Format("{0:F2} KB", Size / 1024.0f);
			}
			else {
				return string.Format("{0} Bytes", Size);
			}
		}

		private void UpdateCurrentProgress(string Text, float Percent) {
			// Once Cancel has closed the dialog its handle is gone, and the threads still report.
			if(IsHandleCreated)
				BeginInvoke((Action<string,float>)UpdateCurrentProgressInvoked, Text, Percent);
		}

		private void UpdateCurrentProgressInvoked(string Text, float Percent) {
			lblCurrent.Text = Text;
			// ProgressBar.Value throws outside Minimum to Maximum, so the scaled fraction is
			// clamped; 1.0 gives Maximum.
			progCurrent.Value = Math.Min(progCurrent.Maximum, Math.Max(progCurrent.Minimum, (int)(Percent * progCurrent.Maximum)));
		}

		private void UpdateTotalProgress(string Text, float Percent) {
			// Once Cancel has closed the dialog its handle is gone, and the threads still report.
			if(IsHandleCreated)
				BeginInvoke((Action<string,float>)UpdateTotalProgressInvoked, Text, Percent);
		}

		private void UpdateTotalProgressInvoked(string Text, float Percent) {
			// _SpeedOld refreshes only when the total progress is next reported.
			lblTotal.Text = Text + _SpeedOld;
			progTotal.Value = Math.Min(progTotal.Maximum, Math.Max(progTotal.Minimum, (int)(Percent * progTotal.Maximum)));
		}

		private void Done() {
			cmdCancel.Text = "Close";
		}

		/// <summary>
		/// The event is set before closing so both worker threads see the stop.
		/// </summary>
		private void cmdCancel_Click(object sender, EventArgs e) {
			_Reset.Set();
			Close();
		}
	}
}
