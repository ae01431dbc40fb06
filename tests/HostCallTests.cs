/*
 * Checks that Windows host calls land in the log named by WINAPI_STUB_LOG, and that the Example
 * program's /U switch starts msiexec only when given a product code.
 */
using System;
using System.Diagnostics;
using System.IO;
using ElveTec.Library;
using ElveTec.WinForm;
using Xunit;

namespace ElveTec.Tests
{
	/// <summary>
	/// The Windows host calls reach the stand-ins in stubs/windows (test.sh puts them on
	/// LD_LIBRARY_PATH and PATH).
	/// </summary>
	public class HostCallTests
	{
		[Fact]
		public void CreateConsoleAndShowPropertiesReachTheHost()
		{
			string Log = Path.GetTempFileName();
			// The variable is set before the calls and cleared in finally, so later tests write no
			// log even if a call throws.
			Environment.SetEnvironmentVariable("WINAPI_STUB_LOG", Log);
			try
			{
				ApplicationHelper.CreateConsole();
				FileProperties.ShowProperties("/library/Scenes/evening.txt");
			}
			finally
			{
				Environment.SetEnvironmentVariable("WINAPI_STUB_LOG", null);
			}
			// The log must hold exactly these lines, in call order.
			Assert.Equal(new[] { "AttachConsole -1", "ShellExecuteEx properties", "  file /library/Scenes/evening.txt" }, File.ReadAllLines(Log));
			File.Delete(Log);
		}

		/// <summary>
		/// Runs the built Example.exe under mono and returns its standard output; the process must
		/// exit within 20 s, which it does not if it opens a form.
		/// </summary>
		static string RunExample(string Arguments)
		{
			ProcessStartInfo Info = new ProcessStartInfo("mono", Path.Combine(SerialDevice.Root, "Example", "bin", "Debug", "net48", "Example.exe") + " " + Arguments);
			Info.UseShellExecute = false;
			Info.RedirectStandardOutput = true;
			using(Process Example = Process.Start(Info))
			{
				string Output = Example.StandardOutput.ReadToEnd();
				Assert.True(Example.WaitForExit(20000), "a form was shown");
				return Output;
			}
		}

		[Fact]
		public void UninstallSwitchRunsMsiexecForAProductCodeAndOtherwiseOnlyQuits()
		{
			// The code is echoed in braces and lower case; a value that is not a GUID leads to no
			// msiexec call.
			Assert.Contains("msiexec /x {6f9619ff-8b86-d011-b42d-00c04fc964ff}", RunExample("controls /U=6F9619FF-8B86-D011-B42D-00C04FC964FF"));
			Assert.DoesNotContain("msiexec", RunExample("controls /u=not-a-guid"));
		}
	}
}
