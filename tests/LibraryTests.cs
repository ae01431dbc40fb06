/*
 * Tests LibraryDialog, RegexFilter, Shell32 and TreeViewBrowser against a temporary library
 * holding readme.txt, notes.cfg, Scenes/evening.txt and an empty Sounds folder, made fresh for
 * each test. Dialog tests queue steps with Ui.Drive before the modal Show call and act on the
 * dialog's named controls. Browser tests host a DropBrowser on a shown form, act through its
 * context menu, drag-drop and label editing, and use Until to wait while the tree follows changes
 * on disk. TreeViewBrowserFS is checked by the Copied, Moved, Deleted and Replaced reports it
 * raises for those operations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ElveTec.Library;
using Xunit;
using static ElveTec.Tests.Ui;

namespace ElveTec.Tests
{
	public class LibraryTests : IDisposable
	{
		readonly string _Library = Path.Combine(Path.GetTempPath(), "library-" + Guid.NewGuid().ToString("N").Substring(0, 8));

		public LibraryTests()
		{
			Directory.CreateDirectory(Path.Combine(_Library, "Scenes"));
			Directory.CreateDirectory(Path.Combine(_Library, "Sounds"));
			File.WriteAllText(Path.Combine(_Library, "readme.txt"), "a");
			File.WriteAllText(Path.Combine(_Library, "notes.cfg"), "b");
			File.WriteAllText(Path.Combine(_Library, "Scenes", "evening.txt"), "c");
		}

		public void Dispose()
		{
			Directory.Delete(_Library, true);
		}

		/// <summary>
		/// Joins the library root with the given parts, so At("Scenes", "evening.txt") is the full
		/// path of that file.
		/// </summary>
		string At(params string[] Parts)
		{
			return Path.Combine(new[] { _Library }.Concat(Parts).ToArray());
		}

		LibraryDialog NewDialog()
		{
			// Relative makes FileName relative to Library, and *.txt is the first filter type.
			return new LibraryDialog() { Library = _Library, Filter = "Text (*.txt)|*.txt|All Files (*.*)|*.*", Relative = true };
		}

		[Fact]
		public void ShowOpenGivesTheChosenFileRelativeToTheLibrary()
		{
			Directory.CreateDirectory(At("Scenes", "Sub"));
			File.WriteAllText(At("Scenes", "Sub", "deep.txt"), "d");
			File.WriteAllText(At("Scenes", "Sub", "party.txt"), "e");
			LibraryDialog Dialog = NewDialog();
			Drive(Form =>
			{
				// A file is chosen by first selecting its folder in browseFolder, then the file in
				// browseFiles; accepting gives OK.
				Assert.True(Find<TreeViewBrowser>(Form, "browseFolder").SelectItem(At("Scenes", "Sub")));
				Assert.True(Find<TreeViewBrowser>(Form, "browseFiles").SelectItem(At("Scenes", "Sub", "deep.txt")));
				((Button)Form.AcceptButton).PerformClick();
				return true;
			});
			Assert.Equal(DialogResult.OK, Dialog.ShowOpen());
			Assert.Equal(Path.Combine("Scenes", "Sub", "deep.txt"), Dialog.FileName);

			// the same dialog again: its reloaded trees name no file, and Cancel gives Cancel
			string Name = null;
			Drive(Form => { Name = Find<TextBox>(Form, "txtFileName").Text; Find<Button>(Form, "cmdCancel").PerformClick(); return true; });
			Assert.Equal(DialogResult.Cancel, Dialog.ShowSave());
			Assert.Equal(string.Empty, Name);
		}

		[Fact]
		public void ShowSaveAddsTheTypesExtensionAndRefusesInvalidNames()
		{
			LibraryDialog Dialog = NewDialog();
			Form Shown = null;
			Drive(Form =>
			{
				Shown = Form;
				Find<TextBox>(Form, "txtFileName").Text = "bad" + Path.GetInvalidFileNameChars().Last() + "name";
				// clicked after this tick, so the timer goes on while the message is shown
				Form.BeginInvoke((Action)((Button)Form.AcceptButton).PerformClick);
				return true;
			},
			Form =>
			{
				// the message about invalid characters sits above the dialog
				if(Form == Shown)
					return false;
				Form.Close();
				return true;
			},
			Form =>
			{
				// After the message closes, the same dialog is still open, so the invalid name did
				// not close it.
				Assert.Same(Shown, Form);
				Find<TextBox>(Form, "txtFileName").Text = "plan";
				((Button)Form.AcceptButton).PerformClick();
				return true;
			});
			Assert.Equal(DialogResult.OK, Dialog.ShowSave());
			// "plan" takes .txt from the selected file type.
			Assert.Equal("plan.txt", Dialog.FileName);
		}

		[Fact]
		public void FilterRulesAndRegexFilter()
		{
			LibraryDialog Dialog = NewDialog();
			// A filter with an odd number of |-separated parts is refused, and an empty filter
			// falls back to All Files.
			Assert.Throws<ArgumentException>(() => Dialog.Filter = "Text|*.txt|All");
			Dialog.Filter = string.Empty;
			Assert.Equal("All Files (*.*)|*.*", Dialog.Filter);

			// Matching ignores case on both sides and is tied to the end of the name, so
			// "a.txt.bak" fails "*.txt".
			Assert.True(RegexFilter.IsMatch("Notes.TXT", new[] { "*.txt", "*.LOG" }));
			Assert.True(RegexFilter.IsMatch("a.log", "*.LOG"));
			Assert.False(RegexFilter.IsMatch("a.txt.bak", "*.txt"));
		}

		[Fact]
		public void Shell32MovesCopiesRenamesAndDeletes()
		{
			// Each step works on what the previous steps left on disk.
			string Readme = At("readme.txt"), Scenes = At("Scenes"), Sounds = At("Sounds");

			// nothing is moved onto itself or copied into itself
			Assert.Null(Shell32.Move(new[] { Readme }, _Library, false));
			Shell32.Copy(new[] { Scenes }, Scenes, false);
			Assert.Equal("a", File.ReadAllText(Readme));
			Assert.False(Directory.Exists(At("Scenes", "Scenes")));

			// With the third argument true and no name clash, the returned map of renamed items is
			// empty.
			Assert.Empty(Shell32.Copy(new[] { Readme, Scenes }, Sounds, true));
			Assert.True(File.Exists(At("Sounds", "readme.txt")));
			Assert.True(File.Exists(At("Sounds", "Scenes", "evening.txt")));

			Dictionary<string, string> Renamed = Shell32.Copy(new[] { Readme }, _Library, true);
			// Copying into the same folder with true gives a " - Copy" name, and the map links the
			// source to it.
			Assert.Equal(At("readme - Copy.txt"), Renamed[Readme]);
			Assert.True(File.Exists(At("readme - Copy.txt")));

			File.WriteAllText(At("Sounds", "readme.txt"), "old");
			// The move over an existing readme.txt with false returns null and replaces the "old"
			// content with "a".
			Assert.Null(Shell32.Move(new[] { Readme }, Sounds, false));
			Assert.False(File.Exists(Readme));
			Assert.Equal("a", File.ReadAllText(At("Sounds", "readme.txt")));

			// With an array of targets, each source is copied to the path at the same position,
			// under a new name.
			Shell32.Copy(new[] { At("notes.cfg"), At("Sounds", "readme.txt") }, new[] { At("one.cfg"), At("Scenes", "two.txt") }, false);
			Assert.Equal("b", File.ReadAllText(At("one.cfg")));
			Assert.Equal("a", File.ReadAllText(At("Scenes", "two.txt")));

			Shell32.Rename(Scenes, At("Rooms"));
			Assert.True(File.Exists(At("Rooms", "evening.txt")));
			Assert.False(Directory.Exists(Scenes));

			Shell32.Delete(At("Rooms"));
			Shell32.Delete(At("one.cfg"));
			Assert.False(Directory.Exists(At("Rooms")));
			Assert.False(File.Exists(At("one.cfg")));
		}

		/// <summary>
		/// Reaches protected parts of the browser: Drop calls OnDragDrop with a FileDrop of one
		/// path at a screen point 2 px inside the target node's bounds, so the target is chosen by
		/// where the node is drawn.
		/// </summary>
		sealed class DropBrowser : TreeViewBrowser
		{
			public void Drop(string Source, TreeNode Target, DragDropEffects Effect)
			{
				System.Drawing.Point At = PointToScreen(new System.Drawing.Point(Target.Bounds.X + 2, Target.Bounds.Y + 2));
				OnDragDrop(new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { Source }), 1, At.X, At.Y, Effect, Effect));
			}

			/// <summary>
			/// menuRename starts label editing, its edit box is the browser's only TextBox child,
			/// and EndEdit(false) commits the typed label.
			/// </summary>
			public void Rename(TreeNode Node, string Label)
			{
				Menu("menuRename", Node);
				Controls.OfType<TextBox>().Single().Text = Label;
				Node.EndEdit(false);
			}

			public TreeNode Node(string Text)
			{
				return Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == Text);
			}

			public string[] Names()
			{
				return Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
			}

			/// <summary>
			/// The menu acts on the node held in ContextMenuStrip.Tag; a null node makes New Folder
			/// create at the library root.
			/// </summary>
			public void Menu(string Item, TreeNode Node)
			{
				ContextMenuStrip.Tag = Node;
				ContextMenuStrip.Items[Item].PerformClick();
			}
		}

		DropBrowser ShowBrowser(Form Host)
		{
			// With ShowLibraryNode false the library's entries are the top-level nodes, so Names
			// lists them directly.
			DropBrowser Browser = new DropBrowser() { Dock = DockStyle.Fill, ShowFiles = true, ShowLibraryNode = false, ExpandFolders = true };
			Host.Controls.Add(Browser);
			Host.Show();
			Browser.Library = _Library;
			return Browser;
		}

		[Fact]
		public void BrowserListsTheLibraryAndFollowsChangesOnDisk()
		{
			using(Form Host = new Form())
			{
				DropBrowser Browser = ShowBrowser(Host);
				// Folders come before files, each group sorted by name.
				Assert.Equal(new[] { "Scenes", "Sounds", "notes.cfg", "readme.txt" }, Browser.Names());
				Assert.Equal(new[] { "evening.txt" }, Browser.Node("Scenes").Nodes.Cast<TreeNode>().Select(n => n.Text));
				// The filter hides notes.cfg but keeps every folder.
				Browser.Filters = new List<string>() { "*.txt" };
				Assert.Equal(new[] { "Scenes", "Sounds", "readme.txt" }, Browser.Names());

				File.WriteAllText(At("added.txt"), "n");
				// Until polls because the tree changes only when the file watcher reports; the
				// rename must move the entry to its sorted place.
				Assert.True(Until(() => Browser.Names().SequenceEqual(new[] { "Scenes", "Sounds", "added.txt", "readme.txt" })));
				File.Move(At("added.txt"), At("zrenamed.txt"));
				Assert.True(Until(() => Browser.Names().SequenceEqual(new[] { "Scenes", "Sounds", "readme.txt", "zrenamed.txt" })));
				File.Delete(At("zrenamed.txt"));
				Assert.True(Until(() => Browser.Names().SequenceEqual(new[] { "Scenes", "Sounds", "readme.txt" })));
			}
		}

		[Fact]
		public void BrowserMenuAndDropActOnDiskAndBrowserFSReportsThem()
		{
			using(Form Host = new Form())
			{
				DropBrowser Browser = ShowBrowser(Host);
				TreeViewBrowserFS Reporter = new TreeViewBrowserFS(Browser);
				List<string> Reports = new List<string>();
				// Cuts the library path and its separator, turning full paths into the relative
				// names used in the expected reports.
				Func<string, string> Rel = p => p.Substring(_Library.Length + 1);
				Reporter.Copied += d => Reports.AddRange(d.Select(p => "copied " + Rel(p.Key) + " > " + Rel(p.Value)));
				Reporter.Moved += d => Reports.AddRange(d.Select(p => "moved " + Rel(p.Key) + " > " + Rel(p.Value)));
				Reporter.Deleted += l => Reports.AddRange(l.Select(p => "deleted " + Rel(p)));
				Reporter.Replaced += l => Reports.AddRange(l.Select(p => "replaced " + Rel(p)));

				// Copy on a file node, then Paste on a folder node, copies the file into that
				// folder.
				Browser.Menu("menuCopy", Browser.Node("notes.cfg"));
				Browser.Menu("menuPaste", Browser.Node("Sounds"));
				Assert.Equal("b", File.ReadAllText(At("Sounds", "notes.cfg")));
				Assert.Equal(new[] { "copied notes.cfg > " + Path.Combine("Sounds", "notes.cfg") }, Reports);

				Browser.Menu("menuDuplicate", Browser.Node("readme.txt"));
				Assert.True(File.Exists(At("readme - Copy.txt")));
				Assert.Equal("copied readme.txt > readme - Copy.txt", Reports.Last());

				Browser.Menu("menuNewFolder", null);
				Assert.True(Directory.Exists(At("New Folder")));
				Assert.Contains("New Folder", Browser.Names());

				File.WriteAllText(At("Scenes", "readme.txt"), "old");
				Reports.Clear();
				Browser.Drop(At("readme.txt"), Browser.Node("Scenes"), DragDropEffects.Move);
				Assert.False(File.Exists(At("readme.txt")));
				Assert.Equal("a", File.ReadAllText(At("Scenes", "readme.txt")));
				// Dropping onto a folder that already holds readme.txt reports the replacement
				// before the move.
				Assert.Equal(new[] { "replaced " + Path.Combine("Scenes", "readme.txt"), "moved readme.txt > " + Path.Combine("Scenes", "readme.txt") }, Reports);

				// a renamed file keeps its extension (Mono's watcher tells a rename as a delete and
				// a create, so the reporter has no rename to match here)
				Browser.Rename(Browser.Node("notes.cfg"), "settings.txt");
				// The typed name's extension is not used, so "settings.txt" becomes settings.cfg.
				Assert.True(File.Exists(At("settings.cfg")));
				Assert.False(File.Exists(At("notes.cfg")));

				Reports.Clear();
				Browser.Menu("menuDelete", Browser.Node("readme - Copy.txt"));
				Assert.False(File.Exists(At("readme - Copy.txt")));
				Assert.Equal(new[] { "deleted readme - Copy.txt" }, Reports);

				// a folder's move is told by its own creation and by each file's (dropped once the
				// tree has followed the delete, so the drop point is where Sounds is drawn)
				Assert.True(Until(() => Browser.Node("readme - Copy.txt") == null));
				Reports.Clear();
				// Scenes is dropped onto Sounds; the reports must include the file inside it
				// moving with the folder.
				Browser.Drop(At("Scenes"), Browser.Node("Sounds"), DragDropEffects.Move);
				Assert.Equal("c", File.ReadAllText(At("Sounds", "Scenes", "evening.txt")));
				Assert.Contains("moved " + Path.Combine("Scenes", "evening.txt") + " > " + Path.Combine("Sounds", "Scenes", "evening.txt"), Reports);
			}
		}
	}
}
