/*
 * Accepts connections on a port, reads one request from each, and raises the matching event so the
 * host carries out the action. It then writes back one reply: OK, a macro list, or Error if
 * handling throws. Listening starts in the constructor and stops on Dispose or finalization.
 */
using System;
using System.Collections.Generic;
using ElveTec.Comm;
using System.Windows.Forms;

namespace DMXInterop
{
	public sealed class Listener
		: IDisposable
	{
		public const int DefaultPort = 17634;
		/// <summary>
		/// As a Func event with several handlers, only the last handler's list is returned.
		/// </summary>
		public event Func<IEnumerable<string>> RequestMacroList;
		public event Action<int> ActivateMacro;
		public event Action<int> DeactivateMacro;
		public event Action AllOff;
		public event Action Reset;

		TCPListener _Listener;
		public int Port
		{
			get
			{
				return _Listener.Port;
			}
		}

		public Listener()
			: this(DefaultPort)
		{
		}

		public Listener(int Port)
		{
			try
			{
				_Listener = new TCPListener(Port);
				_Listener.ConnectionReceived += new Action<TCPConnection>(_Listener_ConnectionReceived);
				_Listener.Start();
			}
			catch(Exception E)
			{
				// A startup failure is shown rather than rethrown, so the object is still created.
				MessageBox.Show(E.ToString());
			}
		}

		~Listener()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		void Dispose(bool Disposing)
		{
			// Nulling the field makes a second call, explicit or from the finalizer, do nothing.
			if(_Listener != null)
			{
				_Listener.Stop();
				_Listener = null;
			}
		}

		void _Listener_ConnectionReceived(TCPConnection Connection)
		{
			try
			{
				DMXInteropPacket Packet = DMXInteropPacket.FromPacket(Connection.ReadPacket());

				// A null packet gets no reply at all.
				if(Packet != null)
				{
					// OK is the default, so unknown opcodes, absent handlers and a null macro list
					// all still answer OK.
					DMXInteropPacket Response = new DMXPacketOK();
					switch(Packet.Opcode)
					{
						case PacketOpcode.MacroListRequest:
						{
							IEnumerable<string> Scenes = RaiseRequestMacroList();
							if(Scenes != null)
							{
								Response = new DMXPacketMacroResponse(Scenes);
							}
							break;
						}
						case PacketOpcode.ActivateRequest:
						{
							// The opcode decides the cast; if the opcode and class disagree, the
							// cast throws and Error is sent.
							DMXPacketActivateRequest Request = (DMXPacketActivateRequest)Packet;

							RaiseActivateMacro(Request.Scene);
							break;
						}
						case PacketOpcode.DeactivateRequest:
						{
							DMXPacketDeactivateRequest Request = (DMXPacketDeactivateRequest)Packet;

							RaiseDeactivateMacro(Request.Scene);
							break;
						}
						case PacketOpcode.AllOffRequest:
							RaiseAllOff();
							break;
						case PacketOpcode.ResetRequest:
							RaiseReset();
							break;
					}

					Connection.WritePacket(Response.ToPacket());
				}
			}
			catch(Exception E)
			{
				Connection.WritePacket(new DMXPacketError().ToPacket());
				Console.WriteLine(E);
			}
		}

		IEnumerable<string> RaiseRequestMacroList()
		{
			if(RequestMacroList != null)
			{
				return RequestMacroList();
			}
			return null;
		}

		void RaiseActivateMacro(int Macro)
		{
			if(ActivateMacro != null)
			{
				ActivateMacro(Macro);
			}
		}

		void RaiseDeactivateMacro(int Macro)
		{
			if(DeactivateMacro != null)
			{
				DeactivateMacro(Macro);
			}
		}

		void RaiseAllOff()
		{
			if(AllOff != null)
			{
				AllOff();
			}
		}

		void RaiseReset()
		{
			if(Reset != null)
			{
				Reset();
			}
		}
	}
}
