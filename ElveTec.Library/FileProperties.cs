/*
 * Opens the Windows shell Properties dialog for the given path by calling ShellExecuteEx with the
 * "properties" verb.
 */
using System;
using System.Runtime.InteropServices;

namespace ElveTec.Library
{
  public sealed class FileProperties
  {
    /// <summary>
    /// Sequential layout with Auto charset makes the marshaller pass these fields in this order and
    /// with the same string width as the ShellExecuteEx import below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct SHELLEXECUTEINFO
    {
      public int cbSize;
      public uint fMask;
      public IntPtr hwnd;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string lpVerb;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string lpFile;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string lpParameters;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string lpDirectory;
      public int nShow;
      public IntPtr hInstApp;
      public IntPtr lpIDList;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string lpClass;
      public IntPtr hkeyClass;
      public uint dwHotKey;
      public IntPtr hIcon;
      public IntPtr hProcess;
    }

    private const int SW_SHOW = 5;
    private const uint SEE_MASK_INVOKEIDLIST = 12;

    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    private extern static bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

    public static void ShowProperties(string FileName)
    {
      SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();

      // The shell reads cbSize to check which structure layout it was given, so it must be set
      // from the marshalled size before the call.
      info.cbSize = Marshal.SizeOf(info);
      info.lpVerb = "properties";
      info.lpFile = FileName;
      info.nShow = SW_SHOW;
      // Combined with the "properties" verb, this flag has the shell invoke the verb on the file's
      // item instead of launching the file.
      info.fMask = SEE_MASK_INVOKEIDLIST;
      ShellExecuteEx(ref info);
    }


  }
}
