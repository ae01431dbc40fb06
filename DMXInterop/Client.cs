/*
 * Sends one request to a Listener per connection and reports the reply through the Response event.
 * Each public request method starts a connect with a new request packet. Once connected, the
 * handler writes that packet, reads one reply, closes the connection, and raises Response only if
 * a reply was decoded. Any error during the exchange is written to the console, and then no event
 * is raised.
 */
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

		public Client()
		{
			// Only the port is given here, Listener.DefaultPort (17634); the host is left to
			// TCPConnection.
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
			// Only the subscribers are dropped; the TCPConnection is not touched.
			Response = null;
		}

		//^ TCPConnection
		void _Client_Connected(object sender, EventArgs e)
		{
			TCPConnection Connection = (TCPConnection)sender;
			DMXInteropPacket ResponsePacket = null;
			try
			{
				// State is cast to DMXInteropPacket, so this depends on the object given to
				// BeginConnect arriving as State. Any other State type throws, is logged, and no
				// Response follows.
				Connection.WritePacket(((DMXInteropPacket)Connection.State).ToPacket());

				ResponsePacket = DMXInteropPacket.FromPacket(Connection.ReadPacket());
			}
			catch(Exception E)
			{
				Console.WriteLine(E);
			}
			finally
			{
				// The connection is closed whether or not the exchange worked, so each request
				// uses its own connection.
				Connection.Close();
			}

			if(ResponsePacket != null)
			{
				RaiseResponse(ResponsePacket);
			}
		}

		public void GetMacroList()
		{
			_Client.BeginConnect(new DMXPacketMacroRequest());
		}

		public void ActivateMacro(int Macro)
		{
			_Client.BeginConnect(new DMXPacketActivateRequest(Macro));
		}

		public void DeactivateMacro(int Macro)
		{
			_Client.BeginConnect(new DMXPacketDeactivateRequest(Macro));
		}

		public void AllOff()
		{
			_Client.BeginConnect(new DMXPacketAllOffRequest());
		}

		public void Reset()
		{
			_Client.BeginConnect(new DMXPacketResetRequest());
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
