/*
 * Checks that pointing Logger.LogFile into a nonexistent folder creates that folder at once. It
 * also checks that a message and an exception are appended as separate lines, with the exception's
 * text following its header line.
 */
using System;
using System.IO;
using ElveTec.Utility;
using Xunit;

namespace ElveTec.Tests
{
	public class LoggerTests
	{
		[Fact]
		public void LogMessageAndExceptionAppendToANewFolder()
		{
			string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Logger.LogFile = Path.Combine(Folder, "sub", "test.log");
			Assert.True(Directory.Exists(Path.Combine(Folder, "sub")));

			Logger.LogMessage("first {0}", 42);
			Logger.LogException("Method", new InvalidOperationException("went wrong"));

			string[] Lines = File.ReadAllLines(Logger.LogFile);
			Assert.EndsWith(": first 42", Lines[0]);
			Assert.EndsWith(": Exception in Method:", Lines[1]);
			Assert.Contains("System.InvalidOperationException: went wrong", Lines[2]);
			Directory.Delete(Folder, true);
		}
	}
}
