/*
 * Keeps lists of hardware objects waiting for an FTDI device and binds each one through a single
 * background thread. AddVCPHardware and AddD2XXHardware queue an object and start the thread when
 * the first one arrives and no loop is running, while the Remove methods drop objects that are
 * still waiting. Once a second, the thread enumerates FTDI devices, skips those with flag bit 0x01
 * set, and offers each device first to the D2XX list by ID and description, then to the VCP list
 * by a serial handshake that returns a name and version. A bound object leaves its list, and the
 * thread ends when both lists are empty. One lock guards both lists and the running flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO.Ports;
using FTD2XX_NET;

namespace ElveTec.Hardware
{
    public delegate void SuperhetUSBHardwareDataEventHandler (object sender, SuperhetUSBHardwareDataArgs e);
    public delegate void MediaStarHardwareDataEventHandler (object sender, MediaStarHardwareDataArgs e);

    public enum MediaStarHardwareLEDState
    {
        Off = 0x04,
        Green = 0x01,
        Red = 0x02
    }

    internal static class HardwareConnectionManager
    {
        /// <summary>
        /// Probe bytes written to each candidate COM port; a matching device answers with a line
        /// that begins with the same text.
        /// </summary>
        private static byte[] VCPSendData = Encoding.ASCII.GetBytes ("CES");

        private const string VCPHardwareIDACK = "CES";
        private const char VCPHardwareIDToken = '|';

        /// <summary>
        /// A single FTDI instance that is used only by the connect thread for enumeration and for
        /// looking up COM ports.
        /// </summary>
        private static FTD2XX_NET.FTDI _FTDI = new FTD2XX_NET.FTDI ();
        /// <summary>
        /// Objects still waiting for a device; an entry is removed as soon as it binds, so nothing
        /// binds twice.
        /// </summary>
        private static List<VCPHardwareObject> _VCPBindList = new List<VCPHardwareObject> ();
        private static List<D2XXHardwareObject> _D2XXBindList = new List<D2XXHardwareObject> ();

        private static object _Lock = new object ();
        private static bool _ConnectLoopRunning = false;

        internal static void AddVCPHardware (VCPHardwareObject HW)
        {
            lock (_Lock)
            {
                _VCPBindList.Add (HW);
                // A thread starts only when this add makes the list non-empty and no loop is
                // running; otherwise the running loop will see the new entry on its next pass.
                if (_VCPBindList.Count == 1 && !_ConnectLoopRunning)
                    StartConnectThread ();
            }
        }

        internal static void AddD2XXHardware (D2XXHardwareObject HW)
        {
            lock (_Lock)
            {
                _D2XXBindList.Add (HW);
                if (_D2XXBindList.Count == 1 && !_ConnectLoopRunning)
                    StartConnectThread ();
            }
        }

        private static void StartConnectThread ()
        {
            // Set while the caller still holds the lock, so a concurrent add sees the loop as
            // running and does not start a second thread.
            _ConnectLoopRunning = true;
            Thread t = new Thread (ConnectThreadEntry);
            t.Name = "Hardware Connect Thread";
            t.IsBackground = true;
            t.Start (); 
        }

        internal static void RemoveVCPHardware (VCPHardwareObject HW)
        {
            lock (_Lock)
            {
                if (_VCPBindList.Contains (HW))
                    _VCPBindList.Remove (HW);
            }
        }

        internal static void RemoveD2XXHardware (D2XXHardwareObject HW)
        {
            lock (_Lock)
            {
                if (_D2XXBindList.Contains (HW))
                {
                    _D2XXBindList.Remove (HW);
                }
            }
        }

        private static void ConnectThreadEntry ()
        {
            // Each pass checks under the lock whether work remains, enumerates devices without the
            // lock, then takes the lock again to try binds, so Add and Remove calls wait only
            // during binding.
            while (true)
            {
                //Check if we're done with devices
                lock (_Lock)
                {
                    if (!AreDevicesRemaining ())
                    {
                        _ConnectLoopRunning = false;
                        break;
                    }
                }

                try
                {
                    //Get List of FTDI Devices
                    uint entries = 0;
                    // CheckFTResponse turns any non-OK status into an exception, which the catch
                    // below swallows before the one-second retry.
                    CheckFTResponse (_FTDI.GetNumberOfDevices (ref entries));

                    if (entries > 0)
                    {
                        FTDI.FT_DEVICE_INFO_NODE[] list = new FTDI.FT_DEVICE_INFO_NODE[entries];
                        CheckFTResponse (_FTDI.GetDeviceList (list));

                        lock (_Lock)
                        {
                            //Loop through each FTDI device and see connect it to a hardware object
                            for (UInt32 i = 0; i < entries; i++)
                            {
                                FTDI.FT_DEVICE_INFO_NODE node = list[i];
                                if ((node.Flags & 0x01) != 0x01) //Skip opened devices
                                {
                                    // A device that binds as D2XX is never probed as VCP; the loop
                                    // returns right after the last waiting object binds.
                                    if (_D2XXBindList.Count > 0 && TryConnectD2XX (node, i))
                                    {
                                        if (!AreDevicesRemaining ())
                                        {
                                            _ConnectLoopRunning = false;
                                            return;
                                        }
                                    }
                                    else if (_VCPBindList.Count > 0 && TryConnectVCP (node, i))
                                    {
                                        if (!AreDevicesRemaining ())
                                        {
                                            _ConnectLoopRunning = false;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch { /*Eat exceptions*/ }

                //Wait 1 second before trying again
                Thread.Sleep (1000);
            }
        }

        //This is called within lock
        private static bool TryConnectD2XX (FTDI.FT_DEVICE_INFO_NODE Node, UInt32 NodeIndex)
        {
            try
            {
                //Get current instance of requested hardware type
                D2XXHardwareObject HW = null;
                foreach (D2XXHardwareObject hw in _D2XXBindList)
                {
                    // The first waiting object whose ID and Description both equal the node's
                    // wins.
                    if (Node.ID == hw.ID && Node.Description == hw.Description)
                    {
                        HW = hw;
                        break;
                    }
                }

                // Only a successful TryBind removes the object; a failed bind leaves it waiting
                // for a later pass.
                if (HW != null && HW.TryBind (NodeIndex))
                {
                    _D2XXBindList.Remove (HW);
                    return true;
                }
            }
            catch { }

            return false;
        }

        //This is called within lock
        private static bool TryConnectVCP (FTDI.FT_DEVICE_INFO_NODE Node, UInt32 NodeIndex)
        {
            SerialPort SP = null;
            try
            {
                VCPHardwareObject HW = null;
                string PortName = String.Empty;

                //Get COM Port Name
                CheckFTResponse (_FTDI.OpenByIndex (NodeIndex));
                // The device is opened by index only to read its COM port name, and the handle is
                // closed before that port is opened by name.
                CheckFTResponse (_FTDI.GetCOMPort (out PortName));
                CheckFTResponse (_FTDI.Close ());

                if (String.IsNullOrEmpty (PortName))
                    return false;

                //Connect to COM Port
                SP = new SerialPort (PortName);
                SP.NewLine = "\r";
                // With NewLine set to carriage return, ReadLine waits for a reply ending in "\r";
                // a silent device times out after 100 ms, and the catch closes the port.
                SP.ReadTimeout = 100; //ms

                SP.Open ();
                SP.Write (VCPSendData, 0, VCPSendData.Length);
                string data = SP.ReadLine ();

                if (!String.IsNullOrEmpty (data) && data.StartsWith (VCPHardwareIDACK))
                {
                    // The expected reply has exactly three '|'-separated fields: the ack, a name
                    // that must equal a bound object's Name, and a parseable version. For
                    // example, "CES|X|1.1" gives name "X" and version 1.1.
                    string[] IDTokens = data.Split (VCPHardwareIDToken);
                    double Version = 0;
                    if (IDTokens.Length == 3 && double.TryParse (IDTokens[2], out Version))
                    {
                        //Get current instance of requested hardware type
                        foreach (VCPHardwareObject hw in _VCPBindList)
                        {
                            // string.Equals does an ordinal, case-sensitive comparison with the
                            // reply's name field.
                            if (hw.Name.Equals (IDTokens[1]))
                            {
                                HW = hw;
                                break;
                            }
                        }

                        // On success the open port goes to the bound object and is not closed
                        // here.
                        if (HW != null && HW.TryBind (SP, Version))
                        {
                            _VCPBindList.Remove (HW);
                            return true;
                        }
                    }
                }

                // Any reply that does not match is closed here so the port is free for the next
                // pass.
                SP.Close ();
            }
            catch
            {
                // This clears a D2XX handle left open when a failure happens between OpenByIndex
                // and Close; a failing Close here is thrown out to the connect loop's catch.
                if (_FTDI.IsOpen)
                    CheckFTResponse (_FTDI.Close ());
                if (SP != null && SP.IsOpen)
                    SP.Close ();
            }

            return false;
        }

        //This is called within lock
        private static bool AreDevicesRemaining ()
        {
            // Callers hold _Lock, and a true result keeps the connect loop alive.
            return _VCPBindList.Count != 0 ||
                _D2XXBindList.Count != 0;
        }

        private static void CheckFTResponse (FTDI.FT_STATUS Status)
        {
            if (Status != FTDI.FT_STATUS.FT_OK)
                throw new Exception (String.Format ("FTDI Error: {0}", Status));
        }
    }
}
