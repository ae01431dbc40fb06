using System;
using System.Linq;
using System.Windows.Forms;

namespace ElveTec.Tests
{
	/// <summary>
	/// Acts on shown forms the way a user would.
	/// </summary>
	static class Ui
	{
		public static T Find<T>(Form Dialog, string Name) where T : Control
		{
			return (T)Dialog.Controls.Find(Name, true)[0];
		}

		/// <summary>
		/// Runs each step against the topmost open form from a timer, moving on when a step
		/// returns true; start it before the dialog is shown.
		/// </summary>
		public static void Drive(params Func<Form, bool>[] Steps)
		{
			int Step = 0;
			Timer Clock = new Timer() { Interval = 200 };
			Clock.Tick += (s, e) =>
			{
				Form Top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
				try
				{
					if(Step < Steps.Length && Top != null && Steps[Step](Top))
						Step++;
				}
				catch
				{
					// a failed step closes the dialog, so the test goes on to fail
					Step = Steps.Length;
					Top.Close();
				}
				if(Step == Steps.Length)
					Clock.Stop();
			};
			Clock.Start();
		}

		/// <summary>
		/// Pumps messages until the condition holds, for at most the given seconds.
		/// </summary>
		public static bool Until(Func<bool> Condition, int Seconds = 5)
		{
			for(DateTime End = DateTime.Now.AddSeconds(Seconds); DateTime.Now < End; System.Threading.Thread.Sleep(20))
			{
				Application.DoEvents();
				if(Condition())
					return true;
			}
			return false;
		}
	}
}
