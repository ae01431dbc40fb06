using System;
using System.Net.Sockets;
using System.Threading;

namespace ElveTec.Comm
{
	/// <summary>
	/// One TCP connection that exchanges whole packets: each is sent as its length (4 bytes) and
	/// then its bytes, so the reader gets exactly the bytes that were written.
	/// </summary>
	public sealed class TCPConnection
	{
		public event EventHandler Connected;

		string _Location;
		int _Port;
		TcpClient _Client;

		public TCPConnection(int Port)
			: this("localhost", Port)
		{
		}

		public TCPConnection(string Location, int Port)
		{
			_Location = Location;
			_Port = Port;
		}

		internal TCPConnection(TcpClient Client)
		{
			_Client = Client;
		}

		/// <summary>
		/// The object handed to BeginConnect.
		/// </summary>
		public object State { get; private set; }

		/// <summary>
		/// Connects a new connection to the same place, holding State, on a background thread and
		/// raises Connected there with it as sender; a refused connection raises nothing.
		/// </summary>
		public void BeginConnect(object State)
		{
			TCPConnection Connection = new TCPConnection(_Location, _Port) { State = State, Connected = Connected };
			Thread Thd = new Thread(Connection.Connect);
			Thd.IsBackground = true;
			Thd.Start();
		}

		void Connect()
		{
			try
			{
				_Client = new TcpClient(_Location, _Port);
			}
			catch(SocketException)
			{
				return;
			}

			if(Connected != null)
			{
				Connected(this, EventArgs.Empty);
			}
		}

		public void WritePacket(byte[] Packet)
		{
			NetworkStream Stream = _Client.GetStream();
			Stream.Write(BitConverter.GetBytes(Packet.Length), 0, 4);
			Stream.Write(Packet, 0, Packet.Length);
		}

		/// <summary>
		/// Null when the other end closes before a whole packet arrives.
		/// </summary>
		public byte[] ReadPacket()
		{
			byte[] Length = ReadBytes(4);
			return Length == null ? null : ReadBytes(BitConverter.ToInt32(Length, 0));
		}

		byte[] ReadBytes(int Count)
		{
			byte[] Data = new byte[Count];
			NetworkStream Stream = _Client.GetStream();
			for(int Read = 0; Read < Count;)
			{
				int N = Stream.Read(Data, Read, Count - Read);
				if(N == 0)
				{
					return null;
				}
				Read += N;
			}
			return Data;
		}

		public void Close()
		{
			if(_Client != null)
			{
				_Client.Close();
			}
		}
	}
}
