/*
 * Tests hardware objects against SerialDevice, a test device that is made available through
 * SerialDevice.List, answers the connection handshake with the reply string passed to its
 * constructor, takes bytes through Send and reports what the host wrote through Next. MediaStar
 * and SuperhetUSB objects are bound, fed bytes and checked through the events they raise. Further
 * tests cover the manager rebinding after an unplug, handshakes that must be refused, D2XX
 * matching by id and description, and the byte layout built by HardwareHelper.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using ElveTec.Hardware;
using Xunit;

namespace ElveTec.Tests
{
	public class HardwareTests
	{
		/// <summary>
		/// The event starts set when the object is already Bound, so a bind that finished before
		/// the handler was attached does not make the wait time out.
		/// </summary>
		static void WaitBound(HardwareObject Hardware)
		{
			ManualResetEvent Connected = new ManualResetEvent(Hardware.Bound);
			Hardware.Connected += (s, e) => Connected.Set();
			Assert.True(Connected.WaitOne(10000), "not bound");
		}

		/// <summary>
		/// Binds a MediaStar on the device and records what it raises.
		/// </summary>
		static BlockingCollection<string> BindMediaStar(SerialDevice Device, MediaStarHardware Hardware)
		{
			SerialDevice.List(Device.Entry(0x6001, "MediaStar"));
			BlockingCollection<string> Events = new BlockingCollection<string>();
			Hardware.DataReceived += (s, e) => Events.Add(string.Format("data {0} {1}", e.Remote, e.Keypad));
			Hardware.RFComplete += (s, e) => Events.Add("rf");
			Hardware.Disposing += (s, e) => Events.Add("disposing");
			Hardware.Bind();
			WaitBound(Hardware);
			return Events;
		}

		/// <summary>
		/// Takes one event per expected string, each within 5 s, so both content and order must
		/// match.
		/// </summary>
		static void Expect(BlockingCollection<string> Events, params string[] Expected)
		{
			string Event;
			foreach(string One in Expected)
			{
				Assert.True(Events.TryTake(out Event, 5000));
				Assert.Equal(One, Event);
			}
		}

		[Fact]
		public void MediaStarBindsOverVcpDecodesVersion11AndSendsLedAndRf()
		{
			using(SerialDevice Device = new SerialDevice("MediaStar", "CES|MediaStar|1.1"))
			using(MediaStarHardware Hardware = new MediaStarHardware())
			{
				BlockingCollection<string> Events = BindMediaStar(Device, Hardware);
				// The version comes from the third field of the handshake reply, "1.1" here.
				Assert.Equal(1.1, Hardware.Version);

				Device.Send(201, 150, 5, 0, 255, 233);
				Expect(Events, "data 1 0", "data 0 5", "rf", "data 33 0");

				Hardware.ChangeLED(MediaStarHardwareLEDState.Red);
				// ChangeLED(Red) writes one byte, which the device reports as 2.
				Assert.Equal("received: 2", Device.Next());
				Hardware.SendRF(new byte[] { 7, 8 }, 3);
				// SendRF writes 32, then its second argument 3, then the payload length 2, then
				// the payload bytes 7 and 8.
				Assert.Equal("received: 32 3 2 7 8", Device.Next());
				// Sending raises no events; only Dispose adds "disposing".
				Assert.Empty(Events);
				Hardware.Dispose();
				Expect(Events, "disposing");
			}
		}

		[Fact]
		public void MediaStarVersion10DecodesFramesAndABadFrameDisposesIt()
		{
			using(SerialDevice Device = new SerialDevice("MediaStar", "CES|MediaStar|1.0"))
			using(MediaStarHardware Hardware = new MediaStarHardware())
			{
				BlockingCollection<string> Events = BindMediaStar(Device, Hardware);
				Assert.Equal(1.0, Hardware.Version);

				Device.Send(3, 4, 10, 0, 0, 20, 1, 2, 99);
				// With version 1.0 the first frames decode to a data event and an RF event, then
				// the bad frame makes the object dispose itself and lose Bound.
				Expect(Events, "data 3 4", "rf", "disposing");
				Assert.False(Hardware.Bound);
			}
		}

		[Fact]
		public void SuperhetUsbBindsAndDecodesRemoteCodes()
		{
			using(SerialDevice Device = new SerialDevice("SuperhetUSB", "CES|SuperhetUSB|2.0"))
			using(SuperhetUSBHardware Hardware = new SuperhetUSBHardware())
			{
				SerialDevice.List(Device.Entry(0x6001, "SuperhetUSB"));
				BlockingCollection<int> Remotes = new BlockingCollection<int>();
				Hardware.DataReceived += (s, e) => Remotes.Add(e.Remote);
				Hardware.Bind();
				WaitBound(Hardware);

				Device.Send(7, 205, 200, 250);
				int Remote;
				Assert.True(Remotes.TryTake(out Remote, 5000));
				// Four bytes yield two remote codes, 5 and 50, in that order.
				Assert.Equal(5, Remote);
				Assert.True(Remotes.TryTake(out Remote, 5000));
				Assert.Equal(50, Remote);
			}
		}

		/// <summary>
		/// Release detaches the manager's own Disposing handler before disposing the hardware, so
		/// the manager does not treat this disposal as a dropped device.
		/// </summary>
		sealed class Receiver : HardwareObjectManager<SuperhetUSBHardware>
		{
			public void Release()
			{
				_Hardware.Disposing -= _Hardware_Disposing;
				_Hardware.Dispose();
			}
		}

		[Fact]
		public void ManagerReportsBindingAndRebindsAfterTheDeviceDrops()
		{
			BlockingCollection<bool> Changes = new BlockingCollection<bool>();
			SerialDevice Device = new SerialDevice("SuperhetUSB", "CES|SuperhetUSB|2.0");
			SerialDevice.List(Device.Entry(0x6001, "SuperhetUSB"));
			// No Bind call is made; the manager binds by itself and reports it through
			// BoundChanged within 10 s.
			Receiver Manager = new Receiver();
			Manager.BoundChanged += (s, e) => Changes.Add(e.Bound);
			bool Bound;
			try
			{
				Assert.True(Changes.TryTake(out Bound, 10000) && Bound);
				Assert.True(Manager.Bound);
				Assert.Equal(2.0, Manager.Version);

				// Unplugging must raise BoundChanged(false); listing a new device afterwards must
				// raise BoundChanged(true) without any help from the test.
				Device.Unplug();
				Assert.True(Changes.TryTake(out Bound, 10000));
				Assert.False(Bound);

				Device = new SerialDevice("SuperhetUSB", "CES|SuperhetUSB|2.0");
				SerialDevice.List(Device.Entry(0x6001, "SuperhetUSB"));
				Assert.True(Changes.TryTake(out Bound, 10000) && Bound);
				Assert.True(Manager.Bound);
			}
			finally
			{
				Manager.Release();
				// Device is whichever device was created last, so the replacement device is the
				// one disposed when the test gets that far.
				Device.Dispose();
			}
		}

		/// <summary>
		/// The replies carry a different middle field, lack the third field, or carry a different
		/// first field; none raises an event, so a fixed sleep is used before checking Bound.
		/// </summary>
		[Theory]
		[InlineData("CES|Other|1.1")]
		[InlineData("CES|MediaStar")]
		[InlineData("XYZ|MediaStar|1.1")]
		public void HandshakesThatDoNotMatchLeaveTheObjectUnbound(string Reply)
		{
			using(SerialDevice Device = new SerialDevice("MediaStar", Reply))
			using(MediaStarHardware Hardware = new MediaStarHardware())
			{
				SerialDevice.List(Device.Entry(0x6001, "MediaStar"));
				Hardware.Bind();
				Thread.Sleep(2500);
				Assert.False(Hardware.Bound);
			}
		}

		sealed class Dimmer : D2XXHardwareObject
		{
			public Dimmer(string Description) : base(0x6010, Description) { }
		}

		[Fact]
		public void D2xxDeviceBindsByIdAndDescription()
		{
			// Only the third entry matches both id 0x6010 and description "Dimmer"; the first has
			// the id with another description and the second the description with another id, and
			// none names "Absent".
			SerialDevice.List("0x6010:Other", "0x6011:Dimmer", "0x6010:Dimmer");
			using(Dimmer Missing = new Dimmer("Absent"))
			using(Dimmer Found = new Dimmer("Dimmer"))
			{
				Missing.Bind();
				Found.Bind();
				WaitBound(Found);
				Thread.Sleep(1500);
				Assert.False(Missing.Bound);
			}
		}

		[Fact]
		public void HardwareHelperBuildsLcdAndOutputPackets()
		{
			// The 17-character first line is cut to 16: byte 0 is 0x9B, then each character and
			// 255 minus it, so 'P' (the 16th) sits at 1 + 15 * 2 = 31 and 'Q' is dropped; 1 + 32 +
			// 7 gives 40 bytes.
			byte[] Lcd = HardwareHelper.BuildLCDPacket("ABCDEFGHIJKLMNOPQ", "z");
			Assert.Equal(16 * 2 + 2 + 6, Lcd.Length);
			Assert.Equal(new byte[] { 0x9B, (byte)'A', 255 - 'A' }, new[] { Lcd[0], Lcd[1], Lcd[2] });
			Assert.Equal((byte)'P', Lcd[31]);
			// The second line follows the pair 0x0A, 0xF5 and ends with 0x0D, 0xF2, each control
			// byte also followed by 255 minus itself.
			Assert.Equal(new byte[] { 0x0A, 0xF5, (byte)'z', 255 - 'z', 0x0D, 0xF2, 0xC8 }, new[] { Lcd[33], Lcd[34], Lcd[35], Lcd[36], Lcd[37], Lcd[38], Lcd[39] });

			// Output 3 switched on sets the top bit, 0x80 | 3 = 0x83, then 255 - 0x83 = 0x7C; off
			// gives 0x03 and 0xFC.
			Assert.Equal(new byte[] { 0x32, 0x83, 0x7C }, HardwareHelper.BuildOutputPacket(3, true));
			Assert.Equal(new byte[] { 0x32, 0x03, 0xFC }, HardwareHelper.BuildOutputPacket(3, false));
		}
	}
}
