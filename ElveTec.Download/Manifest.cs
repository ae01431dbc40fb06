/*
 * Builds, reads and writes a list of files for updating, one comma-separated line per file with
 * local path, source URL, size, modification time and SHA-256 checksum. CreateManifest walks a
 * remote FTP tree through recursive LIST requests and maps each file to an install path and an
 * http source. It copies checksums from an older manifest when size and time match, and downloads
 * only the remaining files to hash them. FromFile and SaveToFile share one DateTimeConverter, so a
 * written time reads back the same way. Local paths may hold placeholder tokens that ManifestItem
 * expands for the current user.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.ComponentModel;

namespace ElveTec.Download {
	public sealed class ManifestItem {
		private string _File;
		public string File { get { return _File; } set { _File = value; } }

		private string _Source;
		public string Source { get { return _Source; } set { _Source = value; } }

		private int _FileSize;
		public int FileSize { get { return _FileSize; } set { _FileSize = value; } }

		private DateTime _Modified;
		public DateTime Modified { get { return _Modified; } set { _Modified = value; } }

		private string _Checksum;
		public string Checksum { get { return _Checksum; } set { _Checksum = value; } }

		/// <summary>
		/// Each placeholder is swapped for a real folder, so "%APPDATA%\%PRODUCT%\x.dll" with
		/// product "P" becomes the user's roaming application data folder, then "\P\x.dll".
		/// </summary>
		public string GetLocalFileName(string ProductName) {
			return _File
				.Replace(Manifest.Product, ProductName)
				.Replace(Manifest.Desktop, Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory))
				.Replace(Manifest.MyDocuments, Environment.GetFolderPath(Environment.SpecialFolder.Personal))
				.Replace(Manifest.AppData, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
		}
	}
	public sealed class Manifest {
		/// <summary>
		/// Shared by FromFile and SaveToFile so that Modified is written and parsed the same way.
		/// </summary>
		private static DateTimeConverter Converter = new DateTimeConverter();

		public const string Desktop = "%DESKTOP%";
		public const string MyDocuments = "%MYDOCS%";
		public const string AppData = "%APPDATA%";
		public const string Product = "%PRODUCT%";

		private List<ManifestItem> _Items;

		public List<ManifestItem> Items { get { return _Items; } set { _Items = value; } }

		private Manifest() {
			_Items = new List<ManifestItem>();
		}

		/// <summary>
		/// Every line must split into exactly five fields on commas; any other count, a blank line
		/// included, throws and no partial manifest is returned.
		/// </summary>
		public static Manifest FromFile(string FileName) {
			Manifest Result = new Manifest();

			using(StreamReader R = File.OpenText(FileName)) {
				while(!R.EndOfStream) {
					string Line = R.ReadLine();
					string[] Parts = Line.Split(',');
					if(Parts.Length != 5) {
						throw new Exception("Error parsing manifest.");
					}

					ManifestItem Item = new ManifestItem();
					Item.File = Parts[0];
					Item.Source = Parts[1];
					Item.FileSize = int.Parse(Parts[2]);
					Item.Modified = (DateTime)Converter.ConvertFromString(Parts[3]);
					Item.Checksum = Parts[4];

					Result._Items.Add(Item);
				}
			}

			return Result;
		}

		/// <summary>
		/// The old manifest may be null, in which case every listed file is downloaded and hashed.
		/// </summary>
		public static Manifest CreateManifest(string InstallFolder, string RemoteFolder, NetworkCredential Credentials, Manifest OldManifest) {
			Manifest Result = new Manifest();

			ProcessDirectory(Result, new Uri(RemoteFolder), Credentials);
			foreach(ManifestItem Item in Result.Items) {
				Item.File = Item.Source.Replace(RemoteFolder, InstallFolder).Replace('/', Path.DirectorySeparatorChar);
				// The match below compares Source after this rewrite, so old manifests must also
				// hold http sources to reuse their checksums.
				Item.Source = Item.Source.Replace("ftp://", "http://");
			}

			// Items are removed from this copy rather than from Result.Items, which is being
			// enumerated and is returned whole.
			List<ManifestItem> New = new List<ManifestItem>(Result.Items);
			if(OldManifest != null) {
				foreach(ManifestItem NewItem in Result.Items) {
					foreach(ManifestItem OldItem in OldManifest.Items) {
						if(OldItem.Source == NewItem.Source) {
							if(OldItem.Modified == NewItem.Modified && OldItem.FileSize == NewItem.FileSize) {
								NewItem.Checksum = OldItem.Checksum;
								New.Remove(NewItem);
								Console.WriteLine("{0}: Copied Checksum", NewItem.File.Replace(InstallFolder, string.Empty));
							}
							// Only the first old item with the same Source is checked; if its time
							// or size differs, the file is hashed again.
							break;
						}
					}
				}
			}

			Console.WriteLine();
			Console.WriteLine("Downloading {0} files...", New.Count);
			foreach(ManifestItem Item in New) {
				ComputeChecksum(Item);
			}

			return Result;
		}

		/// <summary>
		/// Appends every regular file below DirectoryUri to Man, recursing into each subdirectory
		/// in listing order.
		/// </summary>
		private static void ProcessDirectory(Manifest Man, Uri DirectoryUri, NetworkCredential Credentials) {
			FtpWebRequest ListRequest = (FtpWebRequest)WebRequest.Create(DirectoryUri);
			ListRequest.Credentials = Credentials;
			ListRequest.Method = "LIST";

			Console.WriteLine("Processing: {0}", DirectoryUri);
			List<string> Listing = new List<string>();
			using(FtpWebResponse FtpResponse = (FtpWebResponse)ListRequest.GetResponse()) {
				using(StreamReader Reader = new StreamReader(FtpResponse.GetResponseStream())) {
					while(!Reader.EndOfStream) {
						Listing.Add(Reader.ReadLine());
					}
				}
			}

			foreach(string Line in Listing) {
				// The name is the ninth part and may itself hold spaces.
				string[] Components = Line.Split(new char[]{' '}, 9, StringSplitOptions.RemoveEmptyEntries);
				if(Components.Length != 9) {
					Console.WriteLine("Failed to parse FTP LIST Entry: {0}", Line);
				}
				else if(Components[0].StartsWith("d", StringComparison.CurrentCultureIgnoreCase)) {
					// Skipping "." and ".." keeps the recursion from revisiting the same or a
					// parent folder.
					if(Components[8] != "." && Components[8] != "..") {
						ProcessDirectory(Man, new Uri(DirectoryUri.AbsoluteUri + '/' + Components[8]), Credentials);
					}
				}
				else if(Components[0].StartsWith("-", StringComparison.CurrentCultureIgnoreCase)) {
					ManifestItem Item = new ManifestItem();
					Item.Source = Uri.UnescapeDataString(DirectoryUri.AbsoluteUri) + '/' + Components[8];
					Item.FileSize = int.Parse(Components[4]);

					// Fields 5 to 7 are month, day and either a year or a time of day.
					string DateString = string.Join(" ", Components, 5, 3);
					// A time of day carries no year, so the current one is put before it.
					if(Components[7].Contains(":")) {
						DateString = string.Format("{0} {1} {2} {3}", Components[5], Components[6], DateTime.Now.Year, Components[7]);
					}
					// The parsed value has no kind, so ToLocalTime treats it as UTC when
					// converting.
					Item.Modified = DateTime.Parse(DateString).ToLocalTime();
					// A time stands for the year only for recent files, so a date still to come is last year's.
					if(Components[7].Contains(":") && Item.Modified.Date > DateTime.Today) {
						Item.Modified = Item.Modified.AddYears(-1);
					}

					Man.Items.Add(Item);
				}
			}
		}

		/// <summary>
		/// Downloads the whole file into memory, sized from the listed FileSize, while "\r"
		/// overwrites one console progress line.
		/// </summary>
		private static void ComputeChecksum(ManifestItem Item) {
			using(WebClient client = new WebClient()) {
				using(Stream R = client.OpenRead(new Uri(Item.Source))) {
					using(MemoryStream W = new MemoryStream(Item.FileSize)) {
						int BytesRead = 0;
						int BytesTotal = 0;
						byte[] Buffer = new byte[8192];
						while((BytesRead = R.Read(Buffer, 0, Buffer.Length)) > 0) {
							W.Write(Buffer, 0, BytesRead);
							BytesTotal += BytesRead;
							Console.Write("\rDownloading {0}: {1} / {2}", Path.GetFileName(Item.File), BytesTotal, Item.FileSize);
						}
						// Rewinding is needed because the hash reads from the current position,
						// which is at the end after writing.
						W.Position = 0;
						Item.Checksum = Checksum.ComputeChecksum(W);
						Console.WriteLine();
					}
				}
			}
		}

		/// <summary>
		/// Writes the same five-field format that FromFile reads back.
		/// </summary>
		public void SaveToFile(string FileName) {
			using(StreamWriter W = File.CreateText(FileName)) {
				foreach(ManifestItem Item in _Items) {
					W.WriteLine(string.Join(",", new string[]{
						Item.File,
						Item.Source,
						Item.FileSize.ToString(),
						Converter.ConvertToString(Item.Modified),
						Item.Checksum}));
				}
			}
		}
	}
}
