/*
 * Starts the process at stubs/serial/start for one device, passing a fresh port path and its
 * reply, and queues each printed line so Next can wait for it. The constructor returns only once
 * the first line is "ready". Tests write bytes with Send, list the port in FTDI_DEVICES by passing
 * Entry strings to List, and end the device with Unplug, which Dispose calls while the process
 * still runs.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

namespace ElveTec.Tests
{
	/// <summary>
	/// Runs the serial device stand-in (stubs/serial/start) and lists it for the FTDI stand-in.
	/// </summary>
	sealed class SerialDevice : IDisposable
	{
		public static string Root = FindRoot();
		readonly Process _Process;
		readonly BlockingCollection<string> _Lines = new BlockingCollection<string>();
		public readonly string Port;

		static string FindRoot()
		{
			string Dir = AppDomain.CurrentDomain.BaseDirectory;
			while(!Directory.Exists(Path.Combine(Dir, "stubs")))
				Dir = Path.GetDirectoryName(Dir);
			return Dir;
		}

		public SerialDevice(string Name, string Reply)
		{
			// A new eight-character folder per device keeps ports of devices with the same Name
			// apart.
			Port = Path.Combine(Path.GetTempPath(), "elvetec-" + Guid.NewGuid().ToString("N").Substring(0, 8), Name);
			ProcessStartInfo Info = new ProcessStartInfo(Path.Combine(Root, "stubs", "serial", "start"), string.Format("{0} \"{1}\"", Port, Reply));
			Info.UseShellExecute = false;
			Info.RedirectStandardInput = true;
			Info.RedirectStandardOutput = true;
			_Process = Process.Start(Info);
			_Process.OutputDataReceived += (s, e) => { if(e.Data != null) _Lines.Add(e.Data); };
			_Process.BeginOutputReadLine();
			if(Next() != "ready")
				throw new InvalidOperationException("device stand-in did not start");
		}

		/// <summary>
		/// Lists these devices, and only these, in the FTDI stand-in.
		/// </summary>
		public static void List(params string[] Entries)
		{
			Environment.SetEnvironmentVariable("FTDI_DEVICES", string.Join(";", Entries));
		}

		public string Entry(uint ID, string Description)
		{
			// The ID is written in decimal, which the FTDI device list parses because it has no
			// "0x".
			return string.Format("{0}:{1}:{2}", ID, Description, Port);
		}

		public void Send(params int[] Bytes)
		{
			// One line per call, e.g. Send(67, 69) writes "67 69".
			_Process.StandardInput.WriteLine(string.Join(" ", Bytes));
			_Process.StandardInput.Flush();
		}

		/// <summary>
		/// The next line the device printed, or null after five seconds.
		/// </summary>
		public string Next()
		{
			string Line;
			return _Lines.TryTake(out Line, 5000) ? Line : null;
		}

		public void Unplug()
		{
			_Process.StandardInput.Close();
			_Process.WaitForExit(5000);
		}

		public void Dispose()
		{
			if(!_Process.HasExited)
				Unplug();
		}
	}
}
