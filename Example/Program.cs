/*
 * Runs one demonstration picked by the first command-line word: Main dispatches to one static
 * method per library (controls, settings serialization, logging, the DMX listener and client,
 * hardware binding, the library dialog, manifests and updates), and each method builds its
 * objects, wires their events to Console output and drives them once. The methods share no state.
 * Each can be run alone, but an event handler must be attached before the call that can raise it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using DMXInterop;
using ElveTec.Download;
using ElveTec.Hardware;
using ElveTec.Library;
using ElveTec.Serialization;
using ElveTec.Utility;
using ElveTec.WinForm;
using ElveTec.WinForm.Picker;

namespace Example
{
	/// <summary>
	/// One short use of each library: Example.exe PART [args].
	/// </summary>
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			// A missing first word becomes the empty string, which no case matches, so it falls
			// through to the usage text.
			switch(args.Length > 0 ? args[0] : string.Empty)
			{
				case "controls": Controls(); return 0;
				// Each case reads its arguments at the positions the usage line gives them; only
				// the optional ones are checked against args.Length.
				case "cess": Cess(args[1]); return 0;
				// Every word after the file name becomes the message: "log a.txt hello world"
				// gives "hello world", and "log a.txt" alone gives a count of 0 and an empty
				// message.
				case "log": Log(args[1], string.Join(" ", args, 2, args.Length - 2)); return 0;
				case "dmx": Dmx(); return 0;
				case "hardware": Hardware(); return 0;
				case "library": Library(args[1]); return 0;
				// A fifth word is the old manifest; without one, null reaches CreateManifest,
				// which then passes a null Manifest on.
				case "manifest": CreateManifest(args[1], args[2], args[3], args.Length > 4 ? args[4] : null); return 0;
				// Only the exact word "full" turns the third flag on; any other fourth word leaves
				// it false.
				case "update": new dlgUpdate(args[1], args[2], args.Length > 3 && args[3] == "full").ShowDialog(); return 0;
			}
			Console.WriteLine("Example.exe controls | cess FILE | log FILE MESSAGE... | dmx | hardware | library FOLDER\n  | manifest INSTALLFOLDER FTPFOLDER OUTFILE [OLDMANIFEST] | update PRODUCT MANIFESTURL [full]");
			// A known part returns 0; an unknown or missing part prints the usage and returns 1.
			return 1;
		}

		#region controls
		static void Controls()
		{
			ApplicationHelper.CreateConsole();
			Form Main = new Form() { Text = "ElveTec controls", ClientSize = new Size(560, 400) };

			TabControl Tabs = new TabControl() { Location = new Point(120, 12), Size = new Size(428, 150) };
			TabPage Pickers = new TabPage("Pickers"), Tree = new TabPage("Tree");
			Tabs.TabPages.Add(Pickers);
			Tabs.TabPages.Add(Tree);
			Button PickersButton = new Button() { Text = "Pickers", Location = new Point(12, 12), Size = new Size(100, 30) };
			Button TreeButton = new Button() { Text = "Tree", Location = new Point(12, 48), Size = new Size(100, 30) };
			Main.Controls.AddRange(new Control[] { Tabs, PickersButton, TreeButton });
			Main.Shown += (s, e) =>
			{
				// the mapper hides the tab headers by the first page's bounds, which Mono sets only once the form is shown
				ButtonToTabMapper Mapper = new ButtonToTabMapper(Tabs);
				// Each button is paired with the tab page it selects.
				Mapper.Add(PickersButton, Pickers);
				Mapper.Add(TreeButton, Tree);
			};

			// The local variable named Color hides the System.Drawing.Color type in this method,
			// so the type is written out in full here and in the splash handler below.
			ColorPicker Color = new ColorPicker() { Location = new Point(12, 12), Size = new Size(250, 24), Value = System.Drawing.Color.SteelBlue };
			FontPicker Font = new FontPicker() { Location = new Point(12, 48), Size = new Size(250, 24) };
			Color.ValueChanged += (s, e) => Console.WriteLine("Color: {0}", Color.Value);
			Font.ValueChanged += (s, e) => Console.WriteLine("Font: {0}", Font.Value);
			Pickers.Controls.AddRange(new Control[] { Color, Font });

			// A new ContextMenuStrip is needed because the Items.Add call below would otherwise
			// have no strip to add to.
			TreeViewEx TreeView = new TreeViewEx() { Dock = DockStyle.Fill, ContextMenuStrip = new ContextMenuStrip() };
			// Nodes.Add returns the node it creates, so Kitchen and Lounge end up as children of
			// Rooms.
			TreeView.Nodes.Add("Rooms").Nodes.AddRange(new[] { new TreeNode("Kitchen"), new TreeNode("Lounge") });
			TreeView.ExpandAll();
			// With nothing selected, SelectedNode is null and the line prints "Node: " with
			// nothing after it.
			TreeView.ContextMenuStrip.Items.Add("Print", null, (s, e) => Console.WriteLine("Node: {0}", TreeView.SelectedNode));
			Tree.Controls.Add(TreeView);

			CollapsableGroupBox Top = new CollapsableGroupBox() { Text = "Lights", Location = new Point(12, 4), Size = new Size(536, 60) };
			CollapsableGroupBox Middle = new CollapsableGroupBox() { Text = "Scenes", Left = 12, Size = new Size(536, 60) };
			Top.Controls.Add(new CheckBox() { Text = "Porch", Location = new Point(12, 24) });
			Middle.Controls.Add(new CheckBox() { Text = "Evening", Location = new Point(12, 24) });
			Panel Banner = new Panel() { Size = new Size(536, 60), Left = 12 };
			Banner.Paint += (s, e) =>
			{
				// The path is filled before it is drawn, so the black outline stays on top of the
				// fill.
				using(GraphicsPath Path = DrawingHelper.GetStringPath("ElveTec", new Font(FontFamily.GenericSansSerif, 28, FontStyle.Bold), e.Graphics, Banner.ClientRectangle))
				{
					e.Graphics.FillPath(Brushes.SteelBlue, Path);
					e.Graphics.DrawPath(Pens.Black, Path);
				}
			};
			Button ChildButton = new Button() { Text = "Child form", Location = new Point(280, 12), Size = new Size(100, 30) };
			ChildButton.Click += (s, e) =>
			{
				Form Child = new Form() { Text = "Child", Size = new Size(200, 120) };
				// Centering is done before Show(Main), which also makes Main the child's owner.
				ApplicationHelper.CenterChildFormOnParent(Main, Child);
				Child.Show(Main);
			};
			Pickers.Controls.Add(ChildButton);
			// Stack starts at y 166, just below the tabs (12 + 150 = 162), and its height of 234
			// reaches the form's 400-pixel client bottom.
			Panel Stack = new Panel() { Location = new Point(0, 166), Size = new Size(560, 234) };
			Stack.Controls.AddRange(new Control[] { Top, Middle, Banner });
			Main.Controls.Add(Stack);

			// The pairs chain Top to Middle and Middle to Banner, and Banner is marked as the
			// bottom, all before Organize is called once.
			CollapsableOrganizer Organizer = new CollapsableOrganizer(Stack);
			Organizer.Add(Top, Middle);
			Organizer.Add(Middle, Banner);
			Organizer.SetBottom(Banner);
			Organizer.Organize();
			new ResizeObject(Main);

			Main.Load += (s, e) =>
			{
				Bitmap Splash = new Bitmap(300, 100);
				using(Graphics G = Graphics.FromImage(Splash))
				{
					G.Clear(System.Drawing.Color.White);
					G.DrawString("Loading...", Main.Font, Brushes.Black, 10, 40);
				}
				ApplicationHelper.StartSplashScreen(Main, Splash);
				ApplicationHelper.FinishSplashScreen();
			};
			// Called last, once every control, handler and organizer has been set up.
			ApplicationHelper.RunSingleInstance(Main);
		}
		#endregion

		#region cess
		/// <summary>
		/// The second name is an alternative root: the tests load a House saved under its second
		/// name, "Home".
		/// </summary>
		[CESSBaseName("Settings", "HouseSettings")]
		sealed class Settings : CESSBase
		{
			public enum Modes { Away, Home, Night }

			[CESSSerializable]
			public sealed class Place
			{
				[CESSName("Name")] public string Name;
				[CESSName("Left")] public int Left;
			}

			[CESSName("Title")] public string Title = "Untitled";
			[CESSName("Mode")] public Modes Mode;
			[CESSName("Accent")] public Color Accent = Color.Black;
			[CESSName("Window")] public Place Window = new Place();
			/// <summary>
			/// The size given to CESSArraySize matches the array created here; the tests show that
			/// loading an array field without this attribute throws a CESSException naming it.
			/// </summary>
			[CESSName("Presets"), CESSArraySize(4)] public int[] Presets = new int[4];
			[CESSName("Recent")] public List<string> Recent = new List<string>();
		}

		[CESSBaseName("Other")]
		sealed class Other : CESSBase
		{
		}

		static void Cess(string FileName)
		{
			// An existing file is loaded first so that, if it fails as a settings file (for
			// example with a different root element), the method returns before Save overwrites
			// it.
			if(System.IO.File.Exists(FileName))
			{
				try
				{
					new Settings().Load(FileName);
				}
				catch(CESSException E)
				{
					Console.WriteLine("CESSException: {0}", E.Message);
					return;
				}
			}

			Settings Saved = new Settings() { Title = "House", Mode = Settings.Modes.Night, Accent = Color.FromArgb(10, 20, 30) };
			Saved.Window.Name = "Main";
			Saved.Window.Left = 120;
			// Only slot 2 is set, so Presets prints as 0,0,7,0 after the round trip.
			Saved.Presets[2] = 7;
			Saved.Recent.AddRange(new[] { "kitchen.cfg", "lounge.cfg" });
			Saved.Save(FileName);

			Settings Loaded = new Settings();
			Loaded.Load(FileName);
			Console.WriteLine("Title={0} Mode={1} Accent={2} Window={3},{4} Presets={5} Recent={6}",
				Loaded.Title, Loaded.Mode, Loaded.Accent, Loaded.Window.Name, Loaded.Window.Left,
				string.Join(",", Loaded.Presets), string.Join(",", Loaded.Recent));
		}
		#endregion

		static void Log(string FileName, string Message)
		{
			Logger.LogFile = FileName;
			Logger.LogMessage(Message);
			try
			{
				// Throwing and catching gives E a stack trace, which a newly constructed exception
				// would not have.
				throw new InvalidOperationException("example failure");
			}
			catch(Exception E)
			{
				Logger.LogException("Log", E);
			}
			Console.WriteLine("Logged to {0}", Logger.LogFile);
		}

		static void Dmx()
		{
			using(Listener Server = new Listener())
			{
				Server.RequestMacroList += () => new[] { "Evening", "Party", "Movie" };
				Server.ActivateMacro += Macro => Console.WriteLine("Listener: activate {0}", Macro);
				Server.DeactivateMacro += Macro => Console.WriteLine("Listener: deactivate {0}", Macro);
				Server.AllOff += () => Console.WriteLine("Listener: all off");
				Server.Reset += () => Console.WriteLine("Listener: reset");

				Client Sender = new Client();
				// An AutoResetEvent resets after releasing one waiter, so each request waits for
				// its own Response, and a missing reply delays the next request by 5 seconds at
				// most.
				AutoResetEvent Answered = new AutoResetEvent(false);
				Sender.Response += (s, e) =>
				{
					// The as cast gives null for every packet except a macro response, so only
					// that kind prints its SceneList.
					DMXPacketMacroResponse List = e.Packet as DMXPacketMacroResponse;
					Console.WriteLine("Client: {0}{1}", e.Packet.Opcode, List == null ? string.Empty : " " + string.Join(", ", List.SceneList));
					Answered.Set();
				};
				foreach(Action Request in new Action[] { Sender.GetMacroList, () => Sender.ActivateMacro(2), () => Sender.DeactivateMacro(2), Sender.AllOff, Sender.Reset })
				{
					Request();
					Answered.WaitOne(5000);
				}
			}
		}

		#region hardware
		/// <summary>
		/// Keeps a MediaStar receiver bound, rebinding whenever it drops.
		/// </summary>
		sealed class Remote : HardwareObjectManager<MediaStarHardware>
		{
			protected override void BindToHardware()
			{
				// The handlers are attached to _Hardware after the base call, so they go on
				// whichever instance it leaves there.
				base.BindToHardware();
				_Hardware.DataReceived += (s, e) => Console.WriteLine("DataReceived: remote {0}, keypad {1}", e.Remote, e.Keypad);
				_Hardware.RFComplete += (s, e) => Console.WriteLine("RFComplete");
			}

			protected override void _Hardware_Connected(object sender, EventArgs e)
			{
				base._Hardware_Connected(sender, e);
				// The LED and RF commands are sent from the Connected handler, after the base
				// handler, and not at bind time.
				_Hardware.ChangeLED(MediaStarHardwareLEDState.Green);
				_Hardware.SendRF(new byte[] { 0x10, 0x20, 0x30 }, 2);
			}
		}

		static void Hardware()
		{
			Remote Receiver = new Remote();
			// The version is printed only when bound; an unbind prints just "BoundChanged: False".
			Receiver.BoundChanged += (s, e) => Console.WriteLine("BoundChanged: {0}{1}", e.Bound, e.Bound ? ", version " + Receiver.Version : string.Empty);
			Console.WriteLine("Waiting for a MediaStar receiver; Enter quits.");
			// Main blocks here until Enter, which keeps the process alive while Receiver reports
			// through its handlers.
			Console.ReadLine();
		}
		#endregion

		static void Library(string Folder)
		{
			LibraryDialog Dialog = new LibraryDialog();
			Dialog.Library = Folder;
			Dialog.Filter = "Text (*.txt)|*.txt|All Files (*.*)|*.*";
			Dialog.Relative = true;
			// Arguments are evaluated left to right, so FileName is read after ShowOpen returns;
			// the same dialog is then reused for ShowSave.
			Console.WriteLine("ShowOpen: {0} {1}", Dialog.ShowOpen(), Dialog.FileName);
			Console.WriteLine("ShowSave: {0} {1}", Dialog.ShowSave(), Dialog.FileName);
		}

		static void CreateManifest(string InstallFolder, string RemoteFolder, string OutFile, string OldManifest)
		{
			Manifest Old = OldManifest == null ? null : Manifest.FromFile(OldManifest);
			Manifest.CreateManifest(InstallFolder, RemoteFolder, new System.Net.NetworkCredential("anonymous", "example@localhost"), Old).SaveToFile(OutFile);
			Console.WriteLine("Saved {0}", OutFile);
		}
	}
}
