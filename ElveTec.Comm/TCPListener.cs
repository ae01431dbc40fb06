using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ElveTec.Comm
{
	/// <summary>
	/// Accepts TCP connections in the background and hands each to ConnectionReceived on a pool
	/// thread; the connection is closed once the handler returns.
	/// </summary>
	public sealed class TCPListener
	{
		public event Action<TCPConnection> ConnectionReceived;

		TcpListener _Listener;
		public int Port
		{
			get
			{
				return ((IPEndPoint)_Listener.LocalEndpoint).Port;
			}
		}

		public TCPListener(int Port)
		{
			_Listener = new TcpListener(IPAddress.Any, Port);
		}

		public void Start()
		{
			_Listener.Start();

			Thread Thd = new Thread(AcceptLoop);
			Thd.Name = "TCP Listener";
			Thd.IsBackground = true;
			Thd.Start();
		}

		public void Stop()
		{
			_Listener.Stop();
		}

		void AcceptLoop()
		{
			try
			{
				while(true)
				{
					TCPConnection Connection = new TCPConnection(_Listener.AcceptTcpClient());
					ThreadPool.QueueUserWorkItem(delegate { Serve(Connection); });
				}
			}
			catch(SocketException) { /* Stop ends the wait */ }
			catch(ObjectDisposedException) { }
		}

		void Serve(TCPConnection Connection)
		{
			try
			{
				if(ConnectionReceived != null)
				{
					ConnectionReceived(Connection);
				}
			}
			catch(IOException) { /* the other end went away */ }
			finally
			{
				Connection.Close();
			}
		}
	}
}
