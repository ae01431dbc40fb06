/*
 * Defines the messages exchanged by Client and Listener and turns them to and from bytes with
 * BinaryFormatter. Each subclass sets its opcode in its constructor and may carry a payload. The
 * shared formatter uses PacketBinder, so decoding binds only packet types, the opcode enum and the
 * string types it lists, and anything else throws SerializationException. Receivers switch on
 * Opcode and then cast to the matching subclass.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

namespace DMXInterop
{
	public enum PacketOpcode
		: byte
	{
		Error = 0,
		OK = 1,
		MacroListRequest = 2,
		MacroListResponse = 3,
		ActivateRequest = 4,
		ActivateResponse = 5,
		DeactivateRequest = 6,
		DeactivateResponse = 7,
		AllOffRequest = 8,
		AllOffResponse = 9,
		ResetRequest = 10,
		ResetResponse = 11
	}

	sealed class PacketBinder
		: SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			// throwOnError is false, so an unknown type name gives null and ends in the
			// SerializationException below rather than a type-load error.
			Type Result = Type.GetType(typeName + ", " + assemblyName, false);

			// A new payload field of another class type must be allowed here, or every packet
			// carrying it fails to decode.
			if(Result == null
				|| !(typeof(DMXInteropPacket).IsAssignableFrom(Result)
					|| Result == typeof(PacketOpcode)
					|| Result == typeof(List<string>)
					|| Result == typeof(string[])
					|| Result == typeof(string)))
			{
				throw new SerializationException("Unexpected type in packet: " + typeName);
			}

			return Result;
		}
	}

	[Serializable]
	public class DMXInteropPacket
	{
		/// <summary>
		/// One formatter with the binder is shared by every packet, for both encoding and decoding.
		/// </summary>
		[NonSerialized]
		protected static BinaryFormatter _Formatter = new BinaryFormatter() { Binder = new PacketBinder() };

		/// <summary>
		/// Only subclass constructors set this, so a plain DMXInteropPacket keeps the default 0,
		/// which is Error.
		/// </summary>
		protected PacketOpcode _Opcode;
		public PacketOpcode Opcode
		{
			get
			{
				return _Opcode;
			}
		}

		public byte[] ToPacket()
		{
			using(MemoryStream PacketStream = new MemoryStream())
			{
				// The runtime type is written, so the subclass and its payload fields travel with
				// the opcode.
				_Formatter.Serialize(PacketStream, this);

				return PacketStream.ToArray();
			}
		}

		/// <summary>
		/// A null input gives null, which both ends treat as no packet; malformed or disallowed
		/// data throws instead.
		/// </summary>
		public static DMXInteropPacket FromPacket(byte[] Packet)
		{
			if(Packet != null)
			{
				using(MemoryStream PacketStream = new MemoryStream(Packet))
				{
					return(DMXInteropPacket)_Formatter.Deserialize(PacketStream);
				}
			}
			return null;
		}
	}

	[Serializable]
	public sealed class DMXPacketError
		: DMXInteropPacket
	{
		public DMXPacketError()
			: base()
		{
			_Opcode = PacketOpcode.Error;
		}
	}

	[Serializable]
	public sealed class DMXPacketOK
		: DMXInteropPacket
	{
		public DMXPacketOK()
			: base()
		{
			_Opcode = PacketOpcode.OK;
		}
	}

	[Serializable]
	public sealed class DMXPacketMacroRequest
		: DMXInteropPacket
	{
		public DMXPacketMacroRequest()
			: base()
		{
			_Opcode = PacketOpcode.MacroListRequest;
		}
	}

	[Serializable]
	public sealed class DMXPacketMacroResponse
		: DMXInteropPacket
	{
		private List<string> _SceneList;
		public List<string> SceneList
		{
			get
			{
				return _SceneList;
			}
			set
			{
				_SceneList = value;
			}
		}

		public DMXPacketMacroResponse(IEnumerable<string> Scenes)
			: base()
		{
			_Opcode = PacketOpcode.MacroListResponse;
			// The scenes are copied into a new list, so a null sequence throws
			// ArgumentNullException.
			_SceneList = new List<string>(Scenes);
		}
	}

	[Serializable]
	public sealed class DMXPacketActivateRequest
		: DMXInteropPacket
	{
		private int _Scene;
		public int Scene
		{
			get
			{
				return _Scene;
			}
		}

		/// <summary>
		/// Scene holds the macro number passed to Client.ActivateMacro.
		/// </summary>
		public DMXPacketActivateRequest(int Scene)
			: base()
		{
			_Scene = Scene;
			_Opcode = PacketOpcode.ActivateRequest;
		}
	}

	[Serializable]
	public sealed class DMXPacketDeactivateRequest
		: DMXInteropPacket
	{
		private int _Scene;
		public int Scene
		{
			get
			{
				return _Scene;
			}
		}

		public DMXPacketDeactivateRequest(int Scene)
			: base()
		{
			_Scene = Scene;
			_Opcode = PacketOpcode.DeactivateRequest;
		}
	}

	[Serializable]
	public sealed class DMXPacketAllOffRequest
		: DMXInteropPacket
	{
		public DMXPacketAllOffRequest()
			: base()
		{
			_Opcode = PacketOpcode.AllOffRequest;
		}
	}

	[Serializable]
	public sealed class DMXPacketResetRequest
		: DMXInteropPacket
	{
		public DMXPacketResetRequest()
			: base()
		{
			_Opcode = PacketOpcode.ResetRequest;
		}
	}
}
