/*
 * Builds command packets in which each payload byte is followed by 255 minus that byte, either for
 * two text rows or for a single output value.
 */
using System;
using System.Linq;
using System.Text;

namespace ElveTec.Hardware {
	public static class HardwareHelper {
		public const int OUTPUTS_ALLON = 255;
		public const int OUTPUTS_ALLOFF = 0;

		#region Build packets

		public static byte[] BuildLCDPacket(string Row1, string Row2) {
			// Each row is cut to 16 characters before ASCII encoding, and a null row throws.
			byte[] Arr1 = Encoding.ASCII.GetBytes(Row1.Substring(0, Math.Min(Row1.Length, 16)));
			byte[] Arr2 = Encoding.ASCII.GetBytes(Row2.Substring(0, Math.Min(Row2.Length, 16)));

			// The packet needs two bytes per character plus six fixed bytes. For example, "Hi" and
			// "" give 10 bytes: 0x9B, H, 255-H, i, 255-i, 0x0A, 0xF5, 0x0D, 0xF2, 0xC8.
			byte[] Arr = new byte[Arr1.Length * 2 + Arr2.Length * 2 + 6];
			int Ptr = 1;
			Arr[0] = 0x9B;

			for(int k = 0; k < Arr1.Length; k++) {
				Arr[Ptr] = Arr1[k];
				Arr[Ptr + 1] = (byte)(OUTPUTS_ALLON - Arr1[k]);
				Ptr += 2;
			}
			Arr[Ptr] = 0x0A;
			Arr[Ptr + 1] = (byte)(OUTPUTS_ALLON - 0x0A);
			Ptr += 2;

			for(int k = 0; k < Arr2.Length; k++) {
				Arr[Ptr] = Arr2[k];
				Arr[Ptr + 1] = (byte)(OUTPUTS_ALLON - Arr2[k]);
				Ptr += 2;
			}
			Arr[Ptr] = 0x0D;
			Arr[Ptr + 1] = (byte)(OUTPUTS_ALLON - 0x0D);
			Arr[Ptr + 2] = 0xC8;
			return Arr;
		}
		public static byte[] BuildOutputPacket(int Output, bool On) {
			int Data = Output;
			// The on flag sets the top bit. For example, output 3 switched on gives Data 0x83 and
			// the packet 0x32, 0x83, 0x7C.
			if(On)
				Data += 0x80;

			return BuildOutputPacket(Data);
		}
		public static byte[] BuildOutputPacket(int Data) {
			byte[] Arr = new byte[3];
			Arr[0] = 0x32;
			// The cast keeps only the low eight bits of Data, and the complement is computed from
			// that truncated byte.
			Arr[1] = (byte)Data;
			Arr[2] = (byte)(OUTPUTS_ALLON - Arr[1]);
			return Arr;
		}
		#endregion
	}
}
