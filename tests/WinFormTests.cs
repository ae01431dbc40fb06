/*
 * Exercises the ElveTec WinForm controls and helpers on real forms. Each test builds controls on a
 * 400 by 300 host form, drives the code under test through properties, clicks or raw window
 * messages, and checks positions, sizes, styles and text. xUnit makes a new instance per test, so
 * each test gets its own host form, disposed afterwards.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ElveTec.WinForm;
using ElveTec.Utility;
using ElveTec.WinForm.Picker;
using Xunit;
using static ElveTec.Tests.Ui;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElveTec.Tests
{
	public class WinFormTests : IDisposable
	{
		readonly Form _Form = new Form() { ClientSize = new Size(400, 300) };

		public void Dispose()
		{
			_Form.Dispose();
		}

		[Fact]
		public void ButtonToTabMapperSelectsTheClickedButtonsPageAndStylesTheOthers()
		{
			TabControl Tabs = new TabControl();
			TabPage First = new TabPage("1"), Second = new TabPage("2");
			Tabs.TabPages.AddRange(new[] { First, Second });
			Button A = new Button(), B = new Button();
			_Form.Controls.AddRange(new Control[] { Tabs, A, B });
			_Form.Show();

			// Adding the first mapping selects its page and marks its button flat; a click then
			// moves the selected colour and flat style to the clicked button.
			ButtonToTabMapper Mapper = new ButtonToTabMapper(Tabs);
			Mapper.Add(A, First);
			Mapper.Add(B, Second);
			Assert.Same(First, Tabs.SelectedTab);
			Assert.Equal(FlatStyle.Flat, A.FlatStyle);

			B.PerformClick();
			Assert.Same(Second, Tabs.SelectedTab);
			Assert.Equal(FlatStyle.Flat, B.FlatStyle);
			Assert.Equal(Mapper.BackColorSelected, B.BackColor);
			Assert.Equal(FlatStyle.Standard, A.FlatStyle);
			Assert.Equal(Mapper.BackColorUnSelected, A.BackColor);
			Assert.NotNull(Tabs.Region);
		}

		[Fact]
		public void CollapseAndExpandRestoreChildrenAndTheOrganizerRestacksTheControlBelow()
		{
			CollapsableGroupBox Box = new CollapsableGroupBox() { Location = new Point(10, 10), Size = new Size(200, 100) };
			Label Shown = new Label(), Hidden = new Label() { Visible = false };
			Box.Controls.AddRange(new Control[] { Shown, Hidden });
			Panel Below = new Panel() { Location = new Point(10, 200), Height = 40 };
			_Form.Controls.AddRange(new Control[] { Box, Below });
			_Form.Show();
			// Organize puts Below under the box, separated by both margins; with margins of 3
			// each, a box bottom of 110 puts Below's top at 116.
			CollapsableOrganizer Organizer = new CollapsableOrganizer(_Form);
			Organizer.Add(Box, Below);
			Organizer.SetBottom(Below);
			Organizer.Organize();
			Assert.Equal(Box.Bottom + Box.Margin.Bottom + Below.Margin.Top, Below.Top);

			// the frame's bottom edge is drawn inside the box
			using(Bitmap Image = new Bitmap(Box.Width, Box.Height))
			{
				// The middle column's last three rows are compared with the centre colour.
				Box.DrawToBitmap(Image, new Rectangle(Point.Empty, Box.Size));
				Color Back = Image.GetPixel(Box.Width / 2, Box.Height / 2);
				Assert.Contains(Enumerable.Range(Box.Height - 3, 3), y => Image.GetPixel(Box.Width / 2, y) != Back);
			}

			int Events = 0;
			Box.Collapsed += (s, e) => Events++;
			// Collapsing shrinks the box to 20 pixels and hides its children while FullHeight
			// keeps 100. Expanding restores the height and shows again only the children that were
			// visible before, and only one of the two changes raises Collapsed.
			Box.IsCollapsed = true;
			Assert.Equal(20, Box.Height);
			Assert.False(Shown.Visible);
			Assert.Equal(Box.Bottom + Box.Margin.Bottom + Below.Margin.Top, Below.Top);
			Assert.Equal(100, Box.FullHeight);

			Box.IsCollapsed = false;
			Assert.Equal(100, Box.Height);
			Assert.True(Shown.Visible);
			Assert.False(Hidden.Visible);
			Assert.Equal(Box.Bottom + Box.Margin.Bottom + Below.Margin.Top, Below.Top);
			Assert.Equal(1, Events);
		}

		/// <summary>
		/// Takes the text of the picker's first Label child as its shown description.
		/// </summary>
		static string Description(PickerBase Picker)
		{
			return Picker.Controls.OfType<Label>().First().Text;
		}

		[Fact]
		public void PickersDescribeTheirValue()
		{
			// A named colour shows its name; an unnamed one lists only red, green and blue, so the
			// alpha of 128 never appears.
			ColorPicker Color = new ColorPicker() { Value = System.Drawing.Color.Red };
			Assert.Equal("Red", Description(Color));
			Color.Value = System.Drawing.Color.FromArgb(128, 1, 2, 3);
			Assert.Equal("R:1, G:2, B:3", Description(Color));

			FontPicker Font = new FontPicker() { Value = new Font(FontFamily.GenericSansSerif, 12f) };
			Assert.Equal(string.Format("{0}, 12pt", Font.Value.Name), Description(Font));
			Font.Value = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold | FontStyle.Italic);
			Assert.Equal(string.Format("{0}, 10pt, Bold, Italic", Font.Value.Name), Description(Font));
		}

		[Fact]
		public void ResizeObjectScalesChildrenAndFontsFromTheOriginalSize()
		{
			Panel Target = new Panel() { Size = new Size(200, 100) };
			Button Child = new Button() { Location = new Point(10, 20), Size = new Size(50, 30), Font = new Font(FontFamily.GenericSansSerif, 10f) };
			Target.Controls.Add(Child);
			// The instance is not kept, so it must attach itself to Target; every scale is taken
			// from the sizes recorded here.
			new ResizeObject(Target);

			// Width doubles and height grows by 1.5. That turns (10,20) into (20,30) and 50x30
			// into 100x45, and the 10 pt font becomes 15 pt, matching the 1.5 factor.
			Target.Size = new Size(400, 150);
			Assert.Equal(new Point(20, 30), Child.Location);
			Assert.Equal(new Size(100, 45), Child.Size);
			Assert.Equal(15f, Child.Font.Size, 2);

			// no height, as a collapsed panel: the font keeps its last size
			Target.Size = new Size(200, 0);
			Assert.Equal(new Size(50, 0), Child.Size);

			Target.Size = new Size(200, 100);
			Assert.Equal(new Size(50, 30), Child.Size);
			Assert.Equal(10f, Child.Font.Size, 2);
		}

		[Fact]
		public void SplashScreenSizesToItsImageAndScaleOrToABarAlone()
		{
			// A 400x200 image at scale 1.5 gives a 600x300 picture. The bar takes its width 5
			// pixels below it, and the form adds 24 pixels of width and 12 below the bar.
			using(SplashScreen Splash = new SplashScreen(new Bitmap(400, 200), 1.5f))
			{
				PictureBox Picture = Splash.Controls.OfType<PictureBox>().Single();
				ProgressBar Bar = Splash.Controls.OfType<ProgressBar>().Single();
				Assert.Equal(new Size(600, 300), Picture.Size);
				Assert.Equal(600, Bar.Width);
				Assert.Equal(Picture.Bottom + 5, Bar.Top);
				Assert.Equal(624, Splash.Width);
				Assert.Equal(Bar.Bottom + 12, Splash.Height);
			}
			// Without an image the picture is hidden and the bar falls back to 300 pixels, still 5
			// below the picture's bottom.
			using(SplashScreen Splash = new SplashScreen(null, 1f))
			{
				PictureBox Picture = Splash.Controls.OfType<PictureBox>().Single();
				ProgressBar Bar = Splash.Controls.OfType<ProgressBar>().Single();
				Assert.False(Picture.Visible);
				Assert.Equal(300, Bar.Width);
				Assert.Equal(Picture.Bottom + 5, Bar.Top);
				Assert.Equal(324, Splash.Width);
			}
		}

		[Fact]
		public void ChildFormsAreCenteredAndSentToTheRightmostScreen()
		{
			_Form.Bounds = new Rectangle(100, 50, 400, 300);
			Form Child = new Form() { Size = new Size(200, 100) };
			// x = 100 + (400 - 200) / 2 = 200 and y = 50 + (300 - 100) / 2 = 150; the manual start
			// position keeps that location when the child is shown.
			ApplicationHelper.CenterChildFormOnParent(_Form, Child);
			Assert.Equal(FormStartPosition.Manual, Child.StartPosition);
			Assert.Equal(new Point(200, 150), Child.Location);

			// The child must fill the screen with the largest X, which with one monitor is the
			// primary screen.
			ApplicationHelper.SendToSecondScreen(Child);
			Rectangle Rightmost = Screen.AllScreens.OrderByDescending(s => s.Bounds.X).First().Bounds;
			Assert.Equal(Rightmost, Child.Bounds);
		}
	
		sealed class RightClickTree : TreeViewEx
		{
			public void Send(int Msg, Point At, int Buttons = 0)
			{
				// The point is packed as in a mouse message, with y in the high 16 bits and x in
				// the low ones; Buttons goes into wParam as the key state.
				Message M = Message.Create(Handle, Msg, (IntPtr)Buttons, (IntPtr)((At.Y << 16) | At.X));
				WndProc(ref M);
			}
		}

		[Fact]
		public void TreeViewExRightClickSelectsTheNodeUnderThePointerAndShowsTheMenu()
		{
			RightClickTree Tree = new RightClickTree() { Dock = DockStyle.Fill, ContextMenuStrip = new ContextMenuStrip() };
			Tree.ContextMenuStrip.Items.Add("Item");
			Tree.Nodes.AddRange(new[] { new TreeNode("One"), new TreeNode("Two") });
			_Form.Controls.Add(Tree);
			_Form.Show();
			bool Opened = false;
			Tree.ContextMenuStrip.Opened += (s, e) => Opened = true;
			Rectangle Two = Tree.Nodes[1].Bounds;
			Point OnTwo = new Point(Two.X + Two.Width / 2, Two.Y + Two.Height / 2);

			Assert.Same(Tree.Nodes[1], Tree.GetNodeAt(OnTwo));
			Assert.Null(Tree.GetNodeAt(new Point(Two.Right + 100, OnTwo.Y)));

			// 0x204 and 0x205 are the Win32 right-button down and up messages; together on the
			// node they select it and open the menu.
			Tree.Send(0x204, OnTwo);
			Tree.Send(0x205, OnTwo);
			Assert.Same(Tree.Nodes[1], Tree.SelectedNode);
			Assert.True(Opened);
			Tree.ContextMenuStrip.Close();

			// A move still marked with the right button but dispatched after its release starts no drag.
			bool Dragged = false;
			Tree.ItemDrag += (s, e) => Dragged = true;
			Tree.Send(0x204, OnTwo);
			Tree.Send(0x200, new Point(OnTwo.X, OnTwo.Y + 20), 2);
			Assert.False(Dragged);

			Tree.Send(0x204, new Point(Two.Right + 100, Tree.Height - 5));
			Assert.Null(Tree.SelectedNode);
		}

		[Fact]
		public void StringPathFitsItsRectangleAndControlHelperSetsAndClearsStyles()
		{
			using(Bitmap Image = new Bitmap(200, 100))
			using(Graphics G = Graphics.FromImage(Image))
			using(System.Drawing.Drawing2D.GraphicsPath Path = DrawingHelper.GetStringPath("Text", new Font(FontFamily.GenericSansSerif, 20f), G, new Rectangle(0, 0, 200, 100)))
			{
				// The path's centre must lie within 10 pixels of the rectangle's centre (100, 50).
				RectangleF Bounds = Path.GetBounds();
				Assert.True(Path.PointCount > 0);
				Assert.InRange(Bounds.X + Bounds.Width / 2, 90f, 110f);
				Assert.InRange(Bounds.Y + Bounds.Height / 2, 40f, 60f);
			}
			// the shared typographic format keeps its own alignment
			Assert.Equal(StringAlignment.Near, StringFormat.GenericTypographic.Alignment);

			Label Ctrl = new Label();
			// Control.GetStyle is protected, hence the reflection. It returns true only when every
			// passed flag is set, so the first check covers both styles.
			System.Reflection.MethodInfo GetStyle = typeof(Control).GetMethod("GetStyle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			ControlHelper.DoubleBuffer(Ctrl);
			Assert.True((bool)GetStyle.Invoke(Ctrl, new object[] { ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint }));
			ControlHelper.UnsetStyles(Ctrl, ControlStyles.UserPaint);
			Assert.False((bool)GetStyle.Invoke(Ctrl, new object[] { ControlStyles.UserPaint }));
		}

		[Fact]
		public void RunSingleInstanceShowsTheSplashAndLogsAndReportsAnUnhandledError()
		{
			// Paint throws only on its first run, so the error path runs once and later repaints
			// let the application continue.
			bool SplashShown = false, Thrown = false;
			_Form.Paint += (s, e) =>
			{
				if(!Thrown)
				{
					Thrown = true;
					throw new InvalidOperationException("broken handler");
				}
			};
			_Form.Load += (s, e) =>
			{
				ApplicationHelper.StartSplashScreen(_Form, new Bitmap(120, 60), 2f);
				SplashShown = Application.OpenForms.OfType<SplashScreen>().Any(f => f.Visible);
				ApplicationHelper.FinishSplashScreen();

			};
			Form Report = null;
			// This timer ticks inside the message loop that RunSingleInstance runs. The first
			// visible form other than the host and the splash is taken as the error report and
			// closed, and the next tick closes the host, ending the call.
			Timer User = new Timer() { Interval = 200 };
			User.Tick += (s, e) =>
			{
				// the user closes the error report, which neither aborts nor quits, then the form
				Form Top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
				if(Report == null && Top != null && Top != _Form && !(Top is SplashScreen))
				{
					Report = Top;
					Top.Close();
				}
				else if(Report != null)
				{
					User.Stop();
					_Form.Close();
				}
			};
			User.Start();

			ApplicationHelper.RunSingleInstance(_Form);

			Assert.True(SplashShown);
			// The splash may close after the loop ends, so messages are pumped for up to five
			// seconds until no splash remains.
			Assert.True(Until(() => !Application.OpenForms.OfType<SplashScreen>().Any()));
			Assert.Equal("Error", Report.Text);
			string Log = System.IO.File.ReadAllText(Logger.LogFile);
			Assert.Contains("Exception in Application.Run:", Log);
			Assert.Contains("broken handler", Log);
		}
	}
}
