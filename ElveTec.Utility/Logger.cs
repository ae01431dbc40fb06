using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace ElveTec.Utility
{
	/// <summary>
	/// Logging
	/// </summary>
	public static class Logger
	{
		/// <summary>
		/// Default logfile name.
		/// </summary>
		public const string LogFileName = "LogFile.log";

		/// <summary>
		/// This is where all log messages will be written.
		/// </summary>
		private static string _LogFile = LogFileName;

		/// <summary>
		/// This is where all log messages will be written.
		/// </summary>
		public static string LogFile
		{
			get { return _LogFile; }
			set { _LogFile = value; CheckLogFilePath(); }
		}

		/// <summary>
		/// Used to ensure that the log folder exists.
		/// </summary>
		private static void CheckLogFilePath()
		{
			// A bare file name such as the default gives an empty folder, so nothing is created
			// and the log goes to the current directory.
			string folder = Path.GetDirectoryName(_LogFile);
			if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
		}

		/// <summary>
		/// Used to restrict access to the log.
		/// </summary>
		private static object _Lock = new object();

		#region LogException
		/// <summary>
		/// Logs errors
		/// </summary>
		/// <param name="MethodName">Method name - use MethodBase.GetCurrentMethod().Name</param>
		/// <param name="EX">Exception</param>
		public static void LogException(string MethodName, Exception EX)
		{
			// {1} is the newline, which puts the exception text on its own lines.
			LogMessage("Exception in {0}:{1}{2}{1}", MethodName, Environment.NewLine, EX);
		}
		#endregion

		#region LogMessage
		/// <summary>
		/// Builds up the message and appends it to the log file.
		/// </summary>
		/// <param name="msg">Format string</param>
		/// <param name="args">Arguments</param>
		public static void LogMessage(string msg, params object[] args)
		{
			// Only writers in this process are serialized, so lines from concurrent calls are not
			// interleaved.
			lock (_Lock)
			{
				// A malformed format string throws here, before the file is opened.
				string LogMsg = string.Format(msg, args);
				StreamWriter log = File.AppendText(_LogFile);
				log.WriteLine("{0}: {1}", DateTime.Now, LogMsg);
				log.Close(); log.Dispose();
			}
		}
		#endregion
	}
}
