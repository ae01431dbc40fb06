/*
 * Tests the download library against the LocalServers fixture, whose Folder is served on localhost
 * by FTP and HTTP. Each instance makes its own temporary install folder and a randomly named app
 * folder on the server, so tests do not share files. Checksum and Manifest are called directly:
 * reading and writing manifest lines, expanding folder variables, and building a manifest by
 * listing FTP and fetching over HTTP. The update tests build a manifest with Serve, seed local
 * files with Local, then show dlgUpdate and drive it through Ui.Drive to see which files are
 * written, how a failure is shown and what Cancel leaves behind.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using ElveTec.Download;
using Xunit;
using static ElveTec.Tests.Ui;

namespace ElveTec.Tests
{
	/// <summary>
	/// One LocalServers instance is shared by every test in the class; Dispose removes only this
	/// test's install folder.
	/// </summary>
	public class DownloadTests : IClassFixture<LocalServers>, IDisposable
	{
		readonly LocalServers _Servers;
		/// <summary>
		/// Eight hex digits of a new Guid keep the install folder and the app name distinct per
		/// test instance.
		/// </summary>
		readonly string _Install = Path.Combine(Path.GetTempPath(), "install-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		readonly string _App = "app" + Guid.NewGuid().ToString("N").Substring(0, 8);
		/// <summary>
		/// Manifest dates are written with this converter, and the read-back test expects the same
		/// DateTime back, so the manifest parses this text form.
		/// </summary>
		static readonly DateTimeConverter Dates = new DateTimeConverter();

		public DownloadTests(LocalServers Servers)
		{
			_Servers = Servers;
			Directory.CreateDirectory(_Install);
			Directory.CreateDirectory(Path.Combine(_Servers.Folder, _App));
		}

		public void Dispose()
		{
			Directory.Delete(_Install, true);
		}

		[Fact]
		public void ChecksumIsUpperCaseSha256OfAFileOrAStream()
		{
			const string Abc = "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD";
			Assert.Equal(Abc, Checksum.ComputeChecksum(new MemoryStream(Encoding.ASCII.GetBytes("abc"))));
			string FileName = Path.Combine(_Install, "abc");
			File.WriteAllText(FileName, "abc");
			Assert.Equal(Abc, Checksum.ComputeChecksum(FileName));
		}

		[Fact]
		public void ManifestSavesAndReadsItsItemsAndExpandsLocalNames()
		{
			// A manifest line has five comma-separated fields: local file, source URL, size,
			// modified date and checksum.
			string Line = string.Join(",", "%PRODUCT%\\a.txt", "http://localhost/a.txt", "6", Dates.ConvertToString(new DateTime(2020, 5, 6, 7, 8, 0)), "ABC");
			string FileName = Path.Combine(_Install, "app.manifest");
			File.WriteAllText(FileName, Line + Environment.NewLine);

			Manifest Read = Manifest.FromFile(FileName);
			ManifestItem Item = Read.Items.Single();
			Assert.Equal(new object[] { "http://localhost/a.txt", 6, new DateTime(2020, 5, 6, 7, 8, 0), "ABC" }, new object[] { Item.Source, Item.FileSize, Item.Modified, Item.Checksum });
			// %PRODUCT% is replaced by the product name passed to GetLocalFileName.
			Assert.Equal("Demo\\a.txt", Item.GetLocalFileName("Demo"));
			// The three variables map to the DesktopDirectory, Personal and ApplicationData
			// special folders.
			Item.File = "%DESKTOP%|%MYDOCS%|%APPDATA%";
			Assert.Equal(string.Join("|", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
				Environment.GetFolderPath(Environment.SpecialFolder.Personal),
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)), Item.GetLocalFileName("Demo"));

			Read.SaveToFile(FileName);
			// SaveToFile writes File unexpanded, so only the first field differs from the line
			// that was read.
			Assert.Equal("%DESKTOP%|%MYDOCS%|%APPDATA%" + Line.Substring(Line.IndexOf(',')), File.ReadAllLines(FileName).Single());

			File.WriteAllText(FileName, "a.txt,http://localhost/a.txt,6");
			// A line with three fields is refused with a plain Exception; Assert.Throws requires
			// that exact type.
			Assert.Throws<Exception>(() => Manifest.FromFile(FileName));
		}

		[Fact]
		public void CreateManifestListsEveryFileOverFtpAndChecksumsItOverHttp()
		{
			_Servers.Write(_App + "/a.txt", "hello");
			_Servers.Write(_App + "/sub/b.txt", "second file");
			_Servers.Write(_App + "/my sub/c d.txt", "spaced");
			NetworkCredential Anonymous = new NetworkCredential("anonymous", "test@localhost");

			// No earlier manifest is given, so every file found over FTP is fetched over HTTP to
			// get its checksum.
			Manifest Created = Manifest.CreateManifest(_Install, "ftp://localhost/" + _App, Anonymous, null);

			ManifestItem[] Items = Created.Items.OrderBy(i => i.File).ToArray();
			// Subfolders, including one with a space, are mirrored under the install folder, and
			// each Source is the HTTP URL with the same relative path and the space left as is.
			Assert.Equal(new[] { Path.Combine(_Install, "a.txt"), Path.Combine(_Install, "my sub", "c d.txt"), Path.Combine(_Install, "sub", "b.txt") }, Items.Select(i => i.File));
			Assert.Equal(new[] { "a.txt", "my sub/c d.txt", "sub/b.txt" }.Select(n => "http://localhost/" + _App + "/" + n), Items.Select(i => i.Source));
			// Sizes are the byte counts of "hello", "spaced" and "second file": 5, 6 and 11.
			Assert.Equal(new[] { 5, 6, 11 }, Items.Select(i => i.FileSize));
			Assert.Equal(Checksum.ComputeChecksum(Path.Combine(_Servers.Folder, _App, "a.txt")), Items[0].Checksum);
			Assert.InRange(Items[0].Modified, DateTime.Now.AddMinutes(-2), DateTime.Now);

			// an unchanged item keeps the old checksum instead of being downloaded again
			Items[0].Checksum = "OLD";
			// Created is passed as the earlier manifest, and an item whose file matches keeps the
			// checksum recorded there.
			Manifest Again = Manifest.CreateManifest(_Install, "ftp://localhost/" + _App, Anonymous, Created);
			Assert.Equal("OLD", Again.Items.Single(i => i.Source.EndsWith("a.txt")).Checksum);
		}

		/// <summary>
		/// Writes a manifest for files already on the server, taking size and checksum from the
		/// served copy and dating each entry ten minutes back, stores it beside the app folder and
		/// returns its HTTP URL.
		/// </summary>
		string Serve(params string[] Names)
		{
			StringBuilder Lines = new StringBuilder();
			foreach(string Name in Names)
			{
				string Served = Path.Combine(_Servers.Folder, _App, Name);
				Lines.AppendLine(string.Join(",", Path.Combine(_Install, Name), "http://localhost/" + _App + "/" + Name, new FileInfo(Served).Length.ToString(),
					Dates.ConvertToString(DateTime.Now.AddMinutes(-10)), Checksum.ComputeChecksum(Served)));
			}
			_Servers.Write(_App + ".manifest", Lines.ToString());
			return "http://localhost/" + _App + ".manifest";
		}

		string Local(string Name, string Content)
		{
			string FileName = Path.Combine(_Install, Name);
			File.WriteAllText(FileName, Content);
			return FileName;
		}

		/// <summary>
		/// Drive is set up before ShowDialog, which blocks; the step waits until cmdCancel reads
		/// "Close", which marks a finished update, and clicks it so ShowDialog returns.
		/// </summary>
		static void UpdateUntilDone(string ManifestUrl, bool FullCheck)
		{
			dlgUpdate Dialog = new dlgUpdate("Demo", ManifestUrl, FullCheck);
			Drive(Form =>
			{
				Button Close = Find<Button>(Dialog, "cmdCancel");
				if(Close.Text != "Close")
					return false;
				Close.PerformClick();
				return true;
			});
			Dialog.ShowDialog();
		}

		[Fact]
		public void UpdateDownloadsMissingAndChangedFilesOnly()
		{
			_Servers.Write(_App + "/new.txt", "new");
			_Servers.Write(_App + "/grown.txt", "grown");
			_Servers.Write(_App + "/same.txt", "same");
			// new.txt is missing locally; grown.txt holds "old" (3 bytes against 5); same.txt
			// holds "SAME", the same 4 bytes as "same", so a quick check keeps it.
			string Url = Serve("new.txt", "grown.txt", "same.txt");
			Local("grown.txt", "old");
			Local("same.txt", "SAME");

			UpdateUntilDone(Url, false);

			Assert.Equal("new", File.ReadAllText(Path.Combine(_Install, "new.txt")));
			Assert.Equal("grown", File.ReadAllText(Path.Combine(_Install, "grown.txt")));
			Assert.Equal("SAME", File.ReadAllText(Path.Combine(_Install, "same.txt")));

			// a full check compares checksums too
			UpdateUntilDone(Url, true);
			// With the full check the checksum of "SAME" differs from the served file's, so it is
			// replaced.
			Assert.Equal("same", File.ReadAllText(Path.Combine(_Install, "same.txt")));
		}

		[Fact]
		public void AFailedUpdateShowsItsErrorAndNotDone()
		{
			// gone.txt is never written to the server, so this manifest is served but its one file
			// is not.
			_Servers.Write(_App + ".manifest", string.Join(",", Path.Combine(_Install, "gone.txt"), "http://localhost/" + _App + "/gone.txt", "4", Dates.ConvertToString(DateTime.Now), "ABC"));
			// a manifest that is not served, then one naming a file that is not
			foreach(string Url in new[] { "http://localhost/" + _App + "/none.manifest", "http://localhost/" + _App + ".manifest" })
			{
				dlgUpdate Dialog = new dlgUpdate("Demo", Url, false);
				DateTime Closed = DateTime.MaxValue;
				string Shown = null;
				// The first step waits for a form other than the dialog, the error's message box,
				// closes it and notes the time; the second waits 1.5 s after that before reading
				// lblCurrent and cancelling.
				Drive(Form =>
				{
					if(Form == Dialog)
						return false;
					Form.BeginInvoke((Action)Form.Close); // the error's message box
					Closed = DateTime.Now;
					return true;
				}, Form =>
				{
					if(DateTime.Now < Closed.AddSeconds(1.5))
						return false;
					Shown = Find<Label>(Dialog, "lblCurrent").Text;
					Find<Button>(Dialog, "cmdCancel").PerformClick();
					return true;
				});
				Dialog.ShowDialog();
				Assert.NotNull(Shown);
				// After either failure the current-file label must hold some text other than
				// "Done".
				Assert.NotEqual("Done", Shown);
			}
		}

		[Fact]
		public void CancelStopsTheUpdateBeforeTheRestIsWritten()
		{
			// 8 << 20 is 8,388,608 zero bytes, big enough that its download is still going when
			// Cancel is clicked.
			File.WriteAllBytes(Path.Combine(_Servers.Folder, _App, "large.bin"), new byte[8 << 20]);
			_Servers.Write(_App + "/small.txt", "small");
			string Url = Serve("large.bin", "small.txt");

			dlgUpdate Dialog = new dlgUpdate("Demo", Url, false);
			// the user cancels as soon as the dialog shows
			Dialog.Shown += (s, e) => Find<Button>(Dialog, "cmdCancel").PerformClick();
			Dialog.ShowDialog();
			// The pause gives any write still running time to land before the files are checked.
			System.Threading.Thread.Sleep(1000);

			string Large = Path.Combine(_Install, "large.bin");
			// large.bin is either absent or short of its full size, and small.txt, listed after
			// it, is never written.
			Assert.True(!File.Exists(Large) || new FileInfo(Large).Length < 8 << 20);
			Assert.False(File.Exists(Path.Combine(_Install, "small.txt")));
		}
	}
}
