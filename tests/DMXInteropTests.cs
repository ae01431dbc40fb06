/*
 * Runs a DMX interop Listener and Client against each other over a loopback TCP port. Each test
 * wires handlers onto the listener's events, sends requests through the client and checks the
 * packet that comes back through the client's Response event. Ask makes this one request and one
 * answer at a time. The last test calls FromPacket directly with a null packet and with a
 * serialized object that is not a packet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using DMXInterop;
using Xunit;

namespace ElveTec.Tests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets its own port, listener, client
	/// and _Heard list, and Dispose shuts that listener down afterwards.
	/// </summary>
	public class DMXInteropTests : IDisposable
	{
		readonly Listener _Listener;
		readonly Client _Client;
		/// <summary>
		/// Records what the listener handlers were called with, so the order and content of
		/// requests can be compared after the answers arrive.
		/// </summary>
		readonly List<string> _Heard = new List<string>();

		public DMXInteropTests()
		{
			// Port 0 lets the system pick a free port; the probe is stopped at once so the
			// Listener can bind the same number.
			TcpListener Probe = new TcpListener(IPAddress.Loopback, 0);
			Probe.Start();
			int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
			Probe.Stop();

			_Listener = new Listener(Port);
			_Client = new Client("localhost", Port);
		}

		public void Dispose()
		{
			_Listener.Dispose();
		}

		/// <summary>
		/// The handler is attached before the request goes out so a fast answer is not missed, and
		/// removed afterwards so a later Ask does not see it; no answer within 5000 ms fails the
		/// test.
		/// </summary>
		DMXInteropPacket Ask(Action Request)
		{
			DMXInteropPacket Answer = null;
			ManualResetEvent Done = new ManualResetEvent(false);
			EventHandler<ClientResponseEventArgs> Handler = (s, e) => { Answer = e.Packet; Done.Set(); };
			_Client.Response += Handler;
			Request();
			Assert.True(Done.WaitOne(5000), "no response");
			_Client.Response -= Handler;
			return Answer;
		}

		[Fact]
		public void EachRequestReachesItsHandlerAndIsAnswered()
		{
			_Listener.RequestMacroList += () => new[] { "Evening", "Party" };
			_Listener.ActivateMacro += m => _Heard.Add("on " + m);
			_Listener.DeactivateMacro += m => _Heard.Add("off " + m);
			_Listener.AllOff += () => _Heard.Add("all off");
			_Listener.Reset += () => _Heard.Add("reset");

			DMXPacketMacroResponse List = Assert.IsType<DMXPacketMacroResponse>(Ask(_Client.GetMacroList));
			Assert.Equal(PacketOpcode.MacroListResponse, List.Opcode);
			Assert.Equal(new[] { "Evening", "Party" }, List.SceneList);

			// Each Ask waits for its answer before the next request, so _Heard fills in request
			// order, for example ActivateMacro(3) arrives as "on 3".
			Assert.Equal(PacketOpcode.OK, Ask(() => _Client.ActivateMacro(3)).Opcode);
			Assert.Equal(PacketOpcode.OK, Ask(() => _Client.DeactivateMacro(4)).Opcode);
			Assert.Equal(PacketOpcode.OK, Ask(_Client.AllOff).Opcode);
			Assert.Equal(PacketOpcode.OK, Ask(_Client.Reset).Opcode);
			Assert.Equal(new[] { "on 3", "off 4", "all off", "reset" }, _Heard);
		}

		[Fact]
		public void TwoRequestsInQuickSuccessionAreEachSentOnce()
		{
			// Both requests go out without waiting, so the countdown needs two Response events,
			// and _Heard is sorted because the order of arrival is not fixed.
			CountdownEvent Answered = new CountdownEvent(2);
			_Listener.ActivateMacro += m => { lock(_Heard) _Heard.Add("on " + m); };
			_Client.Response += (s, e) => Answered.Signal();

			_Client.ActivateMacro(1);
			_Client.ActivateMacro(2);
			Assert.True(Answered.Wait(5000), "no response");
			_Heard.Sort();
			Assert.Equal(new[] { "on 1", "on 2" }, _Heard);
		}

		[Fact]
		public void MissingMacroListHandlerAnswersOkAndAThrowingHandlerAnswersError()
		{
			// No RequestMacroList handler is attached here, and the listener answers OK instead of
			// a macro list.
			Assert.Equal(PacketOpcode.OK, Ask(_Client.GetMacroList).Opcode);

			_Listener.ActivateMacro += m => { throw new InvalidOperationException("no such macro"); };
			Assert.Equal(PacketOpcode.Error, Ask(() => _Client.ActivateMacro(9)).Opcode);
		}

		[Fact]
		public void FromPacketRefusesTypesOutsideThePacketSetAndGivesNullForNull()
		{
			Assert.Null(DMXInteropPacket.FromPacket(null));

			// A Uri serialized with BinaryFormatter is a well-formed stream of a type outside the
			// packet set, so FromPacket must throw rather than return it.
			MemoryStream Stream = new MemoryStream();
			new BinaryFormatter().Serialize(Stream, new Uri("http://localhost/"));
			Assert.Throws<SerializationException>(() => DMXInteropPacket.FromPacket(Stream.ToArray()));
		}
	}
}
