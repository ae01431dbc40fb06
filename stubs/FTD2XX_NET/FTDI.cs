// STAND-IN for FTDI's managed D2XX wrapper (FTD2XX_NET), which no registry serves and whose USB
// devices can't be had here. Only the members ElveTec.Hardware calls. Its devices are the ones the
// run configures in the environment variable FTDI_DEVICES, entries separated by ';', each
// "ID:Description[:serial port path]" with a hex or decimal ID, e.g.
//   FTDI_DEVICES="0x6001:MediaStar:/tmp/elvetec/MediaStar"
// An entry with a port is listed only while that path exists (the device is plugged in); an entry
// without one is a D2XX-only device. Nothing configured means no device is found.
using System;
using System.Collections.Generic;
using System.IO;

namespace FTD2XX_NET
{
	public class FTDI
	{
		public enum FT_STATUS
		{
			FT_OK,
			FT_DEVICE_NOT_FOUND,
			FT_DEVICE_NOT_OPENED,
			FT_INVALID_PARAMETER
		}

		public class FT_DEVICE_INFO_NODE
		{
			public uint Flags;
			public uint ID;
			public string Description;
			internal string Port;
		}

		/// <summary>Devices opened through any FTDI object, by description; they carry flag 0x01.</summary>
		static readonly HashSet<string> _Opened = new HashSet<string>();

		FT_DEVICE_INFO_NODE _Open;

		public bool IsOpen
		{
			get { return _Open != null; }
		}

		static List<FT_DEVICE_INFO_NODE> Devices()
		{
			List<FT_DEVICE_INFO_NODE> Result = new List<FT_DEVICE_INFO_NODE>();
			string Config = Environment.GetEnvironmentVariable("FTDI_DEVICES") ?? string.Empty;
			foreach(string Entry in Config.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] Fields = Entry.Split(new[] { ':' }, 3);
				FT_DEVICE_INFO_NODE Node = new FT_DEVICE_INFO_NODE();
				Node.ID = Fields[0].StartsWith("0x") ? Convert.ToUInt32(Fields[0], 16) : uint.Parse(Fields[0]);
				Node.Description = Fields.Length > 1 ? Fields[1] : string.Empty;
				Node.Port = Fields.Length > 2 ? Fields[2] : null;
				if(Node.Port != null && !File.Exists(Node.Port))
					continue;
				lock(_Opened)
					Node.Flags = _Opened.Contains(Node.Description) ? 1u : 0u;
				Result.Add(Node);
			}
			return Result;
		}

		public FT_STATUS GetNumberOfDevices(ref uint Count)
		{
			Count = (uint)Devices().Count;
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] List)
		{
			List<FT_DEVICE_INFO_NODE> Found = Devices();
			if(List.Length < Found.Count)
				return FT_STATUS.FT_INVALID_PARAMETER;
			Found.CopyTo(List);
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS OpenByIndex(uint Index)
		{
			List<FT_DEVICE_INFO_NODE> Found = Devices();
			if(Index >= Found.Count || Found[(int)Index].Flags != 0)
				return FT_STATUS.FT_DEVICE_NOT_FOUND;
			_Open = Found[(int)Index];
			lock(_Opened)
				_Opened.Add(_Open.Description);
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS GetCOMPort(out string PortName)
		{
			PortName = _Open == null ? null : _Open.Port;
			return _Open == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
		}

		public FT_STATUS Close()
		{
			if(_Open == null)
				return FT_STATUS.FT_DEVICE_NOT_OPENED;
			lock(_Opened)
				_Opened.Remove(_Open.Description);
			_Open = null;
			return FT_STATUS.FT_OK;
		}
	}
}
