using System;
using ElveTec.Comm;

namespace DMXInterop
{
	public sealed class ClientResponseEventArgs
		: EventArgs
	{
		public readonly DMXInteropPacket Packet;

		public ClientResponseEventArgs(DMXInteropPacket Packet)
		{
			this.Packet = Packet;
		}
	}

	public sealed class Client
	{
		public event EventHandler<ClientResponseEventArgs> Response;

		TCPConnection	_Client;
		DMXInteropPacket	_Packet;

		public Client()
		{
			_Client = new TCPConnection(Listener.DefaultPort);
			_Client.Connected += new EventHandler(_Client_Connected);
		}

		public Client(string Location, int Port)
		{
			_Client = new TCPConnection(Location, Port);
			_Client.Connected += new EventHandler(_Client_Connected);
		}

		public void Dispose()
		{
			Response = null;
		}

		//^ TCPConnection
		void _Client_Connected(object sender, EventArgs e)
		{
			TCPConnection Connection = (TCPConnection)sender;
			DMXInteropPacket Response = null;
			try
			{
				Connection.WritePacket(((DMXInteropPacket)Connection.State).ToPacket());

				Response = DMXInteropPacket.FromPacket(Connection.ReadPacket());
			}
			catch(Exception E)
			{
				Console.WriteLine(E);
			}
			finally
			{
				Connection.Close();
			}

			if(Response != null)
			{
				RaiseResponse(Response);
			}
		}

		public void GetMacroList()
		{
			_Packet = new DMXPacketMacroRequest();

			_Client.BeginConnect(_Packet);
		}

		public void ActivateMacro(int Macro)
		{
			_Packet = new DMXPacketActivateRequest(Macro);

			_Client.BeginConnect(_Packet);
		}

		public void DeactivateMacro(int Macro)
		{
			_Packet = new DMXPacketDeactivateRequest(Macro);

			_Client.BeginConnect(_Packet);
		}

		public void AllOff()
		{
			_Packet = new DMXPacketAllOffRequest();

			_Client.BeginConnect(_Packet);
		}

		public void Reset()
		{
			_Packet = new DMXPacketResetRequest();

			_Client.BeginConnect(_Packet);
		}

		void RaiseResponse(DMXInteropPacket Packet)
		{
			if(Response != null)
			{
				Response(this, new ClientResponseEventArgs(Packet));
			}
		}
	}
}
