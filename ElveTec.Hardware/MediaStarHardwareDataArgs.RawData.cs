/*
 * Event arguments that carry the raw byte array handed to a MediaStar data event, stored without
 * copying.
 */
using System;
using ElveTec.Utility;
using System.IO.Ports;

namespace ElveTec.Hardware
{
    public partial class MediaStarHardwareDataArgs : EventArgs
    {
        public readonly byte[] Data;

        public MediaStarHardwareDataArgs (byte[] Data)
        {
            this.Data = Data;
        }
    }
}
