/*
 * Runs a local FTP server and a local HTTP server as python3 child processes over one new
 * temporary folder, and the constructor returns only once each port accepts a TCP connection.
 * Files placed with Write can then be fetched by either protocol. Dispose kills and awaits both
 * processes, then deletes the folder with its contents.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ElveTec.Tests
{
	/// <summary>
	/// Debian's FTP server (pyftpdlib) on port 21 and Python's HTTP server on port 80 of this
	/// machine, both serving one temporary folder, as Manifest.CreateManifest expects.
	/// </summary>
	public sealed class LocalServers : IDisposable
	{
		/// <summary>
		/// Eight hex digits of a new GUID give each instance its own folder.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "served-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		readonly Process _Ftp, _Http;

		public LocalServers()
		{
			Directory.CreateDirectory(Folder);
			_Ftp = Start("-m pyftpdlib -i 127.0.0.1 -p 21 -d " + Folder, 21);
			_Http = Start("-m http.server 80 --bind 127.0.0.1 --directory " + Folder, 80);
		}

		static Process Start(string Arguments, int Port)
		{
			ProcessStartInfo Info = new ProcessStartInfo("/usr/bin/python3", Arguments);
			Info.UseShellExecute = false;
			Info.RedirectStandardError = true;
			Info.RedirectStandardOutput = true;
			Process Server = Process.Start(Info);
			Server.BeginErrorReadLine();
			Server.BeginOutputReadLine();
			// Up to 100 tries, 100 ms apart, so about ten seconds; a server that exits ends the
			// wait early and reaches the throw.
			for(int Try = 0; Try < 100 && !Server.HasExited; Try++, Thread.Sleep(100))
			{
				try
				{
					new TcpClient("127.0.0.1", Port).Close();
					return Server;
				}
				catch(SocketException) { }
			}
			throw new InvalidOperationException("server did not start (is the port in use?): " + Arguments);
		}

		public string Write(string Name, string Content)
		{
			string FileName = Path.Combine(Folder, Name);
			Directory.CreateDirectory(Path.GetDirectoryName(FileName));
			File.WriteAllText(FileName, Content);
			return FileName;
		}

		public void Dispose()
		{
			_Ftp.Kill();
			_Http.Kill();
			_Ftp.WaitForExit();
			_Http.WaitForExit();
			Directory.Delete(Folder, true);
		}
	}
}
