/*
 * Starts a WinForms application as a single instance guarded by a named mutex, installs handlers
 * that log unhandled exceptions and report them in a message box, and shows a splash screen on a
 * thread-pool thread. The static _ResetEvent links the splash screen to the rest: each start
 * method creates a fresh event, FinishSplashScreen sets it, and both exception handlers set it
 * too, so a failure during start-up still ends the splash loop. An uninstall switch on the command
 * line is checked before anything else. Smaller helpers attach a console and place forms on
 * screen.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Diagnostics;
using ElveTec.Utility;
using System.IO;

namespace ElveTec.WinForm
{
    public static class ApplicationHelper
    {

        #region "Private"

        /// <summary>
        /// Signals the splash-screen loop to stop; it stays null until a start method runs, which
        /// is why the exception handlers test it first.
        /// </summary>
        static ManualResetEvent _ResetEvent;

        /// <summary>
        /// Brings another process's window to the front; RunSingleInstance uses it on the copy that
        /// is already running.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int SetForegroundWindow(int hWnd);

        #endregion

        public static void RunSingleInstance(Form MainForm)
        {
            // When the command line carries an uninstall switch the application does not run at
            // all, whether or not msiexec was launched.
            if (CheckForUninstall())
            {
                return;
            }

            //only work on one instance at a time
            string mutexName = string.Format("{0} Instance Mutex", Application.ProductName);
            Mutex instanceMutex = new Mutex(false, mutexName);

            // Waits up to 10 ms for ownership; a second copy fails here while the first holds the
            // mutex for the whole of Application.Run.
            if (instanceMutex.WaitOne(10, false))
            {
                // Log file sits next to the executable.
                Logger.LogFile = Path.Combine(Application.StartupPath, Logger.LogFileName);

                try
                {
                    // Both handlers are attached before Application.Run so exceptions raised from
                    // the message loop reach them.
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                    Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

                    // Blocks until the main form closes.
                    Application.Run(MainForm);
                }
                finally
                {
                    // Released in finally so the mutex is freed even when Run throws; a mutex is
                    // owned by a thread, so this must run on the thread that acquired it.
                    instanceMutex.ReleaseMutex();
                }
            }
            else
            {
                MessageBox.Show(string.Format("Another instance of {0} is already open.", Application.ProductName), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);

                // Looks up the running instance by a process name equal to the product name; the
                // list holds this process too, so the instance is the other one.
                Process[] procs = Array.FindAll(Process.GetProcessesByName(Application.ProductName), p => p.Id != Process.GetCurrentProcess().Id);
                // Only the first other match is brought forward; its MainWindowHandle is zero if
                // that process has no main window.
                if(procs.Length > 0)
                    SetForegroundWindow(procs[0].MainWindowHandle.ToInt32());
            }
        }

        /// <summary>
        /// Scans the arguments for "/u=&lt;product code&gt;", comparing the switch name
        /// case-insensitively and taking the text after the first '='. For "/U={…}" with a valid
        /// GUID it starts msiexec with "/x {guid}" in braced form.
        /// </summary>
        private static bool CheckForUninstall()
        {
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                string[] parts = arg.Split('=');

                // A bare "/u" with no '=' splits into one part and is skipped.
                if (parts[0].ToLower() == "/u" && parts.Length >= 2)
                {
                    string guid = parts[1];
                    string system32Path = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    string msiexecPath = Path.Combine(system32Path, "msiexec.exe");

                    Guid productCode;
                    if (Guid.TryParse(guid, out productCode))
                    {
                        ProcessStartInfo info = new ProcessStartInfo(msiexecPath, "/x " + productCode.ToString("B"));
                        Process.Start(info);
                    }

                    // Returns true even when the value is not a GUID, so the caller still exits
                    // without running.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// If logging itself throws, the message box shows the logging failure rather than the
        /// original exception.
        /// </summary>
        private static void LogException(Exception OriginalException)
        {
            try
            {
                Logger.LogException("Application.Run", OriginalException);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{1} could not log error.{0}{0}Description: {2}{0}{0}Source:{0}{3}", Environment.NewLine, Application.ProductName, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Runs for exceptions no other code caught, on any thread. Logging, releasing the splash
        /// loop and the dialog each sit in their own try, so one failing step does not stop the
        /// next.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            LogException(ex);

            try
            {
                if (_ResetEvent != null)
                {
                    _ResetEvent.Set();
                }
            }
            catch { }

            try
            {
                string message = string.Format("{3} has encountered an error and needs to close.{0}{0}Type: {1}{0}Description: {2}{0}{0}Source:{0}{4}", Environment.NewLine, ex.GetType().Name, ex.Message, Application.ProductName, ex.StackTrace);
                MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch { }
        }

        /// <summary>
        /// Handles exceptions from the UI thread. Abort exits the application; Retry and Ignore
        /// both leave it running. If the dialog itself fails, the application exits.
        /// </summary>
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            LogException(e.Exception);

            try
            {
                if (_ResetEvent != null)
                {
                    _ResetEvent.Set();
                }
            }
            catch { }

            try
            {
                string message = string.Format("{3} has encountered an error and needs to close.{0}{0}Type: {1}{0}Description: {2}{0}{0}Source:{0}{4}", Environment.NewLine, e.Exception.GetType().Name, e.Exception.Message, Application.ProductName, e.Exception.StackTrace);
                if (DialogResult.Abort == MessageBox.Show(message, "Error", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error))
                {
                    Application.Exit();
                }
            }
            catch
            {
                Application.Exit();
            }
        }

        public static void StartSplashScreen(Form Parent, Image SplashImage)
        {
            StartSplashScreen(Parent, SplashImage, 1f);
        }

        /// <summary>
        /// Hides the parent, starts the splash on a pool thread, waits one second, then shows and
        /// activates the parent. The splash stays up until FinishSplashScreen or an exception
        /// handler sets the event.
        /// </summary>
        public static void StartSplashScreen(Form Parent, Image SplashImage, float Scale)
        {
            Parent.Hide();

            // Each call replaces any earlier event, so a later FinishSplashScreen only stops the
            // newest splash.
            _ResetEvent = new ManualResetEvent(false);

            ThreadPool.QueueUserWorkItem(delegate
            {
                using (Form splashScreen = new SplashScreen(SplashImage, Scale))
                {
                    splashScreen.Show();
                    splashScreen.Refresh();

                    // WaitOne(0) polls without blocking while DoEvents keeps the splash painted;
                    // the loop spins until the event is set.
                    while (!_ResetEvent.WaitOne(0))
                    {
                        Application.DoEvents();
                    }

                    splashScreen.Close();
                }
            });

            //let the splash screen start
            Thread.Sleep(1000);

            //show parent form
            Parent.Show();
            Parent.Activate();
        }

        /// <summary>
        /// Same splash loop with no image and no parent form to hide or show.
        /// </summary>
        public static void StartNonApplicationSplashScreen()
        {
            _ResetEvent = new ManualResetEvent(false);

            ThreadPool.QueueUserWorkItem(delegate
            {
                using (Form splashScreen = new SplashScreen(null, 1f))
                {
                    splashScreen.Show();
                    splashScreen.Refresh();

                    while (!_ResetEvent.WaitOne(0))
                    {
                        Application.DoEvents();
                    }

                    splashScreen.Close();
                }
            });
        }

        /// <summary>
        /// Must follow one of the start methods, because _ResetEvent is null until then.
        /// </summary>
        public static void FinishSplashScreen()
        {
            _ResetEvent.Set();
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool AttachConsole(int dwProcessId);

        /// <summary>
        /// -1 attaches to the parent process's console; the return value is ignored, so a failure
        /// passes silently.
        /// </summary>
        public static void CreateConsole()
        {
            AttachConsole(-1);
        }

        /// <summary>
        /// Centres the child over the parent using integer division: a parent at Left 100 and Width
        /// 800 with a child of Width 200 gives 100 + 400 − 100 = 400.
        /// </summary>
        public static void CenterChildFormOnParent(Form Parent, Form Child)
        {
            //position above parent
            Child.StartPosition = FormStartPosition.Manual;
            Child.Left = Parent.Left + Parent.Width/2-Child.Width/2;
            Child.Top = Parent.Top + Parent.Height / 2 - Child.Height / 2;
        }

        /// <summary>
        /// Picks the screen whose bounds start furthest right and sizes the form to fill it. With
        /// screens at X 0 and 1920 the form fills the one at 1920; with one screen it stays there.
        /// Ties keep the earlier screen because the test is strict.
        /// </summary>
        public static void SendToSecondScreen(Form Frm)
        {
            Screen start = Screen.AllScreens[0];

            foreach (Screen s in Screen.AllScreens)
            {
                if (s.Bounds.X > start.Bounds.X)
                {
                    start = s;
                }
            }

            Frm.Bounds = start.Bounds;
        }

    }
}
