/*
 * A WinForms tree control that mirrors one library folder on disk and acts as a small file browser
 * over it. Reload and ExpandPath build nodes from the disk, and a FileSystemWatcher keeps them
 * current by marshalling its events to the UI thread through Create, Delete and Rename.
 * Context-menu commands, the Delete key, label editing and drag-and-drop all go through the Shell*
 * wrappers, each of which raises a Begin event, calls Shell32 and then raises an End event. The
 * image index tells node kinds apart throughout: 0 is a closed folder, 1 an open folder, and
 * anything above 1 is a file whose icon GetIconIndex added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using ElveTec.WinForm;

namespace ElveTec.Library
{
	public class TreeViewBrowser : TreeViewEx
	{
		/// <summary>
		/// Kept as a string so EndsWith and StartsWith can test for the separator; the code relies
		/// on the library path ending with it.
		/// </summary>
		static string DirectorySeperator = new string(Path.DirectorySeparatorChar, 1);

		/// <summary>
		/// The public selection and double-click events pass the node's full path as stored in its
		/// Tag.
		/// </summary>
		public event Action<string> DirectorySelected;
		public event Action<string> DirectoryDoubleClicked;

		public event Action<string> FileSelected;
		public event Action<string> FileDoubleClicked;

		/// <summary>
		/// The Begin events fire before a Shell32 call and the End events after it, so listeners
		/// can bracket the watcher events that the operation causes.
		/// </summary>
		internal event Action<IEnumerable<string>, string> BeginMove;
		internal event Action<Dictionary<string, string>> EndMove;

		internal event Action<IEnumerable<string>, string> BeginCopy;
		internal event Action<Dictionary<string, string>> EndCopy;

		internal event Action<string> BeginDelete;
		internal event Action EndDelete;

		internal event Action<string, string> BeginRename;
		internal event Action EndRename;

		/// <summary>
		/// These fire on the watcher's own thread, before the tree update is queued to the UI
		/// thread.
		/// </summary>
		internal event Action<FileSystemEventArgs> FSCreated;
		internal event Action<FileSystemEventArgs> FSDeleted;
		internal event Action<RenamedEventArgs> FSRenamed;

		/// <summary>
		/// Maps an upper-cased extension to its icon's index in ImageList, so each extension's icon
		/// is fetched only once.
		/// </summary>
		Dictionary<string, int> _ExtensionLookup;
		/// <summary>
		/// The selection saved when a drag first enters the control, put back by OnDragLeave.
		/// </summary>
		TreeNode _LastNode;
		/// <summary>
		/// Set while a drag hovers over the tree; OnAfterSelect raises no events while it is set,
		/// because the hover keeps moving the selection.
		/// </summary>
		bool _DragDrop;
		FileSystemWatcher _FSWatcher;
		string _Library;
		bool _ShowFiles;
		bool _ShowLibraryNode;
		bool _ExpandFolders;
		bool _AutoRenameOnMove;
		bool _AutoRenameOnCopy;
		/// <summary>
		/// The root "Library" node when ShowLibraryNode is set, otherwise null; FindNode starts its
		/// search below it.
		/// </summary>
		TreeNode _LibraryNode;

		List<string> _Filters;

		[Localizable(true)]
		public string Library
		{
			get
			{
				return _Library;
			}
			set
			{
				// CreateFSWatcher runs before Reload because it appends the trailing separator
				// that the path helpers expect.
				_Library = value;
				CreateFSWatcher();
				Reload();
			}
		}

		[Localizable(true)]
		public bool ShowFiles
		{
			get
			{
				return _ShowFiles;
			}
			set
			{
				// The watcher is rebuilt so that file-name changes are watched only while files
				// are shown.
				_ShowFiles = value;
				CreateFSWatcher();
				Reload();
			}
		}

		[Localizable(true)]
		public bool ShowLibraryNode
		{
			get
			{
				return _ShowLibraryNode;
			}
			set
			{
				// Only the tree layout changes here; the watcher's settings do not depend on this
				// flag.
				_ShowLibraryNode = value;
				Reload();
			}
		}

		[Localizable(true)]
		public bool ExpandFolders
		{
			get
			{
				return _ExpandFolders;
			}
			set
			{
				// Also decides whether the watcher includes subdirectories.
				_ExpandFolders = value;
				CreateFSWatcher();
				Reload();
			}
		}

		[Localizable(true)]
		public bool AutoRenameOnMove
		{
			get
			{
				return _AutoRenameOnMove;
			}
			set
			{
				_AutoRenameOnMove = value;
			}
		}

		[Localizable(true)]
		public bool AutoRenameOnCopy
		{
			get
			{
				return _AutoRenameOnCopy;
			}
			set
			{
				_AutoRenameOnCopy = value;
			}
		}


		[Localizable(true)]
		public List<string> Filters
		{
			get
			{
				return _Filters;
			}
			set
			{
				// The watcher needs no rebuild because WatchedFileName reads _Filters on every
				// event.
				_Filters = value;
				Reload();
			}
		}

		public string SelectedPath
		{
			get
			{
				// With no selection, AbsolutePathFromNode returns the library path itself.
				return AbsolutePathFromNode(SelectedNode);
			}
		}

		public TreeViewBrowser()
		{
			// Called first so ImageList exists; the two folder icons added next therefore take
			// indexes 0 (closed) and 1 (open).
			InitializeComponent();

			_ShowLibraryNode = true;
			_ExtensionLookup = new Dictionary<string, int>();
			
			_Filters = new List<string>();
			_Filters.Add("*.*");

			ImageList.Images.Add(IconHelper.GetFolderIcon(IconHelper.IconSize.Small, IconHelper.FolderType.Closed));
			ImageList.Images.Add(IconHelper.GetFolderIcon(IconHelper.IconSize.Small, IconHelper.FolderType.Open));

			AllowDrop = true;
			HideSelection = false;
			_AutoRenameOnMove = false;

			// This call returns early because the control has no Parent yet; OnVisibleChanged
			// loads the tree once it is shown.
			Reload();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			if (Visible)
			{
				Reload();
			}
		}

		#region FileSystemWatcher
		private void CreateFSWatcher()
		{
			// Each property change replaces the watcher, so the old one is disposed first and
			// stops raising events.
			if (_FSWatcher != null)
			{
				_FSWatcher.Dispose();
			}

			// No watcher is made in design mode, or while the library is unset or missing; in
			// those cases _FSWatcher keeps the disposed instance.
			if (LicenseManager.UsageMode == LicenseUsageMode.Runtime &&
				!string.IsNullOrEmpty(_Library) &&
				Directory.Exists(_Library))
			{
				// Changes the stored Library value itself. For example "C:\Lib" becomes "C:\Lib\",
				// the form that RelativeFromAbsolute and menuNewFolder_Click compare against.
				if (!_Library.EndsWith(DirectorySeperator))
				{
					_Library += DirectorySeperator;
				}

				_FSWatcher = new FileSystemWatcher(_Library);
				_FSWatcher.NotifyFilter = NotifyFilters.DirectoryName;
				if (_ShowFiles)
				{
					_FSWatcher.NotifyFilter |= NotifyFilters.FileName;
				}
				_FSWatcher.IncludeSubdirectories = _ExpandFolders;

				_FSWatcher.Created += new FileSystemEventHandler(_FSWatcher_Created);
				_FSWatcher.Deleted += new FileSystemEventHandler(_FSWatcher_Deleted);
				_FSWatcher.Renamed += new RenamedEventHandler(_FSWatcher_Renamed);

				_FSWatcher.EnableRaisingEvents = true;
			}
		}

		void _FSWatcher_Renamed(object sender, RenamedEventArgs e)
		{
			// Watcher events arrive on a worker thread and can arrive after the control has gone
			// away.
			if (IsDisposed || Disposing)
			{
				return;
			}

			if (!WatchedFileName(e.Name))
			{
				return;
			}

			if (FSRenamed != null)
			{
				FSRenamed(e);
			}

			// BeginInvoke needs a window handle; the tree update is queued to the UI thread and
			// does not wait for it.
			if (IsHandleCreated)
			{
				BeginInvoke(new Action<string, string>(Rename), e.OldFullPath, e.FullPath);
			}
		}

		void _FSWatcher_Deleted(object sender, FileSystemEventArgs e)
		{
			if (IsDisposed || Disposing)
			{
				return;
			}

			if (!WatchedFileName(e.Name))
			{
				return;
			}

			if (FSDeleted != null)
			{
				FSDeleted(e);
			}

			if (IsHandleCreated)
			{
				BeginInvoke(new Action<string>(Delete), e.FullPath);
			}
		}

		void _FSWatcher_Created(object sender, FileSystemEventArgs e)
		{
			if (IsDisposed || Disposing)
			{
				return;
			}

			if (!WatchedFileName(e.Name))
			{
				return;
			}

			if (FSCreated != null)
			{
				FSCreated(e);
			}

			if (IsHandleCreated)
			{
				BeginInvoke(new Func<string, TreeNode>(Create), e.FullPath);
			}
		}

		/// <summary>
		/// Names without an extension, which covers folders, always pass; other names are checked
		/// against _Filters by RegexFilter.
		/// </summary>
		private bool WatchedFileName(string FileName)
		{
			if (string.IsNullOrEmpty(Path.GetExtension(FileName)))
			{
				return true;
			}
			return RegexFilter.IsMatch(FileName, _Filters);
		}
		#endregion

		public bool ContainsAbsolute(string Absolute)
		{
			// A plain prefix test against the library path, which ends with a separator once the
			// watcher has been created.
			return Absolute.StartsWith(_Library);
		}

		/// <summary>
		/// Drops the trailing separator from the library path and strips it from the absolute path.
		/// With library "C:\Lib\", "C:\Lib\A\b.txt" becomes "\A\b.txt" and then "A\b.txt".
		/// </summary>
		public string RelativeFromAbsolute(string Absolute)
		{
			string lib = _Library.Remove(_Library.Length - 1);
			string rel = Absolute.Replace(lib, string.Empty);
			if (rel.StartsWith(DirectorySeperator))
			{
				rel = rel.Remove(0, 1);
			}
			return rel;
		}

		/// <summary>
		/// When no node matches, the selection is cleared and false is returned.
		/// </summary>
		public bool SelectItem(string ItemPath)
		{
			if ((SelectedNode = FindNode(ItemPath)) != null)
			{
				return true;
			}
			
			return false;
		}

		#region Loading and Reseting
		public void Reload()
		{
			// With no selection, clearing raises no AfterSelect for a removed node (Mono does).
			SelectedNode = null;
			Nodes.Clear();

			// An empty tree is left when the control is hidden, has no parent, or the library
			// folder is missing.
			if (!Visible || Parent == null || string.IsNullOrEmpty(_Library) || !System.IO.Directory.Exists(_Library))
			{
				return;
			}

			if (_ShowLibraryNode)
			{
				// The root node uses the open-folder icon and has the library path as its Tag;
				// OnBeforeCollapse keeps it expanded.
				_LibraryNode = new TreeNode("Library", 1, 1);
				_LibraryNode.Tag = _Library;
				ExpandPath(_Library, _LibraryNode.Nodes, _ExpandFolders);
				Nodes.Add(_LibraryNode);
				_LibraryNode.Expand();
			}
			else
			{
				_LibraryNode = null;
				ExpandPath(_Library, Nodes, _ExpandFolders);
			}
			
			Invalidate();
		}

		/// <summary>
		/// Folders come first, sorted, then files, sorted, which is the same order InsertNode
		/// keeps. With PopulateFolders set, each folder gets one more level loaded so it shows an
		/// expand button; deeper levels are loaded by OnAfterExpand.
		/// </summary>
		private void ExpandPath(string DirectoryPath, TreeNodeCollection NodeCollection, bool PopulateFolders)
		{
			NodeCollection.Clear();

			List<string> directories = new List<string>(System.IO.Directory.GetDirectories(DirectoryPath));
			directories.Sort();
			foreach (string directory in directories)
			{
				string name = Path.GetFileName(directory);
				TreeNode item = new TreeNode(name, 0, 0);
				item.Tag = directory;
				NodeCollection.Add(item);
				if (PopulateFolders)
				{
					this.ExpandPath(directory, item.Nodes, false);
				}
			}
			if (_ShowFiles)
			{
				List<string> files = new List<string>();
				foreach (string filter in _Filters)
				{
					// Each filter is turned into a GetFiles search pattern, and the results of all
					// filters are merged before sorting.
					files.AddRange(Directory.GetFiles(DirectoryPath, "*" + filter));
				}
				files.Sort();
				foreach (string file in files)
				{
					string name = Path.GetFileName(file);
					int icon = GetIconIndex(file);
					TreeNode item = new TreeNode(name, icon, icon);
					item.Tag = file;
					NodeCollection.Add(item);
				}
			}
		}

		public int GetIconIndex(string FileName)
		{
			// The cache key ignores case, so "a.TXT" and "b.txt" share one entry and both show the
			// icon taken from whichever file was seen first.
			string ext = Path.GetExtension(FileName).ToUpper();
			if (_ExtensionLookup.ContainsKey(ext))
			{
				return _ExtensionLookup[ext];
			}

			// New icons are appended, so file indexes start at 2, after the two folder icons.
			ImageList.Images.Add(IconHelper.GetFileIcon(FileName, IconHelper.IconSize.Small, false));
			_ExtensionLookup.Add(ext, ImageList.Images.Count - 1);
			return ImageList.Images.Count - 1;
		}
		#endregion

		#region TreeControlEvents
		protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
		{
			base.OnBeforeCollapse(e);

			// Selecting the collapsing node keeps the selection from ending up on a hidden child.
			SelectedNode = e.Node;

			if (_ShowLibraryNode && e.Node == _LibraryNode)
			{
				e.Cancel = true;
			}
		}

		protected override void OnAfterCollapse(TreeViewEventArgs e)
		{
			base.OnAfterCollapse(e);
			// Collapse and expand switch between the closed (0) and open (1) folder icons; only
			// folders have children to collapse or expand.
			e.Node.ImageIndex = 0;
			e.Node.SelectedImageIndex = 0;
		}

		protected override void OnAfterExpand(TreeViewEventArgs e)
		{
			base.OnAfterExpand(e);
			e.Node.ImageIndex = 1;
			e.Node.SelectedImageIndex = 1;

			// Loads the children of the newly shown folders, so that they in turn show an expand
			// button.
			if (_ExpandFolders)
			{
				foreach (TreeNode folderNode in e.Node.Nodes)
				{
					if (folderNode.Nodes.Count == 0 && folderNode.ImageIndex == 0 || folderNode.ImageIndex == 1)
					{
						ExpandPath(folderNode.Tag as string, folderNode.Nodes, false);
					}
				}
			}
		}

		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect(e);

			if (!_DragDrop)
			{
				// An image index above 1 marks a file; 0 and 1 mark folders.
				if (e.Node.ImageIndex > 1)
				{
					RaiseFileSelected(e.Node.Tag as string);
				}
				else
				{
					RaiseDirectorySelected(e.Node.Tag as string);
				}
			}
		}

		protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
		{
			// Editing is switched back off after each edit; menuRename_Click turns it on only for
			// its own edit.
			LabelEdit = false;
			// The typed label is never applied to the node. The node's text changes only when the
			// watcher reports the rename and Rename runs.
			e.CancelEdit = true;

			if (!string.IsNullOrEmpty(e.Label) &&
				e.Label != e.Node.Text)
			{
				string oldName = e.Node.Tag as string;
				if (e.Node.ImageIndex == 0 || e.Node.ImageIndex == 1)
				{
					string newName = Path.Combine(Path.GetDirectoryName(oldName), e.Label);
					ShellRename(oldName, newName);
				}
				else
				{
					// A file keeps its old extension whatever the user types: typing "report.doc"
					// on "a.txt" gives "report.txt".
					string filename = Path.GetFileNameWithoutExtension(e.Label) + Path.GetExtension(e.Node.Text);
					string newName = Path.Combine(Path.GetDirectoryName(oldName), filename);
					ShellRename(oldName, newName);
				}
			}
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);

			if (SelectedNode != null)
			{
				if (SelectedNode.ImageIndex > 1)
				{
					RaiseFileDoubleClicked(SelectedNode.Tag as string);
				}
				else
				{
					RaiseDirectoryDoubleClicked(SelectedNode.Tag as string);
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				// The menu commands act on the node stored in the menu's Tag, which is the
				// selection at the time of the right-click.
				contextMenuStrip.Tag = SelectedNode;
			}
			// With no selection, listeners are told the library folder is current.
			if (SelectedNode == null)
			{
				RaiseDirectorySelected(_Library);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			if (e.KeyCode == Keys.Delete && SelectedNode != null)
			{
				// The Delete key reuses the menu's delete path by setting the same Tag it reads.
				contextMenuStrip.Tag = SelectedNode;
				menuDelete_Click(null, null);
			}
		}
		#endregion

		#region Create and Delete
		private TreeNode Create(string PathName)
		{
			//Ignoring parent creation...
			if (_Library.StartsWith(PathName))
			{
				return null;
			}

			TreeNode node = FindNode(PathName);
			// A node that already exists is left alone; this makes the watcher's Create a no-op
			// after menuNewFolder_Click has already added the node.
			if (node != null)
			{
				return null;
			}

			TreeNodeCollection collection = FindParentCollection(PathName);
			// A folder the tree has not loaded yet shows the item once it is loaded.
			if (collection == null)
			{
				return null;
			}

			// A new node starts as a closed folder and gets a file icon only when a file exists at
			// that path.
			TreeNode item = new TreeNode(Path.GetFileName(PathName), 0, 0);
			item.Tag = PathName;

			if (System.IO.File.Exists(PathName))
			{
				item.ImageIndex = GetIconIndex(PathName);
				item.SelectedImageIndex = item.ImageIndex;
			}
		
			InsertNode(collection, item);

			// The folder's own children are loaded on a later UI-thread turn, after the node has
			// been inserted.
			if (_ExpandFolders && item != null && item.ImageIndex < 2 && item.Nodes.Count == 0)
			{
				BeginInvoke(new Action<string, TreeNodeCollection, bool>(ExpandPath), item.Tag as string, item.Nodes, false);
			}

			return item;
		}

		private void Delete(string PathName)
		{
			// If Ignored in Create (Parent node), not found in FindNode
			TreeNode node = FindNode(PathName);
			if (node != null)
			{
				// Before a selected folder is removed, the selection moves to its parent, or for a
				// top-level folder listeners are told the library is current, so selection events
				// point at an existing folder.
				if (node == SelectedNode &&
					(node.ImageIndex == 0 ||
					node.ImageIndex == 1))
				{
					if (node.Parent != null)
					{
						SelectedNode = node.Parent;
					}
					else
					{
						RaiseDirectorySelected(_Library);
					}
					node.Remove();
				}
				else
				{
					node.Remove();
				}
			}
		}

		private void Rename(string OldPathName, string NewPathName)
		{
			// If renamed outside the class library, search by path
			if (Path.GetDirectoryName(OldPathName) == Path.GetDirectoryName(NewPathName)) // If it's a pure rename (in the same folder).
			{
				TreeNode node = FindNode(OldPathName);

				if (node != null)
				{
					node.Text = Path.GetFileName(NewPathName);
					node.Tag = NewPathName;

					if (SelectedNode == node)
					{
						// Raises the selection events again so listeners get the new path.
						OnAfterSelect(new TreeViewEventArgs(node));
					}

					TreeNodeCollection parentCollection = FindParentCollection(NewPathName);
					// The node is removed and inserted again so that it moves to its new sorted
					// place.
					node.Remove();
					InsertNode(parentCollection, node);
				}
			}
			else
			{
				Delete(OldPathName);
				Create(NewPathName);
			}
		}


		private TreeNode FindNode(string Path)
		{
			// For example "C:\Lib\A\b.txt" becomes ["A", "b.txt"], and these parts are matched one
			// level at a time from the root collection.
			string relPath = RelativeFromAbsolute(Path);
			// Relative paths are split on backslash and on this system's directory separator.
			string[] pathParts = relPath.Split('\\', System.IO.Path.DirectorySeparatorChar);

			TreeNodeCollection rootCollection = (_LibraryNode != null ? _LibraryNode.Nodes : Nodes);

			return FindNodeRecursion(rootCollection, pathParts, 0);
		}

		private TreeNodeCollection FindParentCollection(string PathName)
		{
			// The parent folder is found from the path's directory; an empty relative path means
			// the parent is the root collection.
			string relPath = RelativeFromAbsolute(Path.GetDirectoryName(PathName));
			TreeNodeCollection rootCollection = (_LibraryNode != null ? _LibraryNode.Nodes : Nodes);

			if (string.IsNullOrEmpty(relPath))
			{
				return rootCollection;
			}

			TreeNode node = FindNode(relPath);
			if (node == null)
			{
				return null;
			}
			return node.Nodes;
		}

		private TreeNode FindNodeRecursion(TreeNodeCollection Collection, string[] Names, int Level)
		{
			// Names are compared exactly, including case, against node Text. The search stops at
			// the first node with a matching name at each level.
			string name = Names[Level];
			foreach (TreeNode node in Collection)
			{
				if (node.Text == name)
				{
					if (Level == Names.Length - 1)
					{
						return node;
					}
					return FindNodeRecursion(node.Nodes, Names, Level + 1);
				}
			}
			return null;
		}


		/// <summary>
		/// Folders, closed (index 0) or open (index 1), are kept first in name order, then files in
		/// name order.
		/// </summary>
		private void InsertNode(TreeNodeCollection Collection, TreeNode Node)
		{
			// Example: a folder "B" goes into [A(folder), C(folder), x.txt] at index 1. A file
			// "y.txt" goes after all folders and before the first file whose name sorts after it.
			int insertIndex = 0;
			if (Node.ImageIndex == 0 || Node.ImageIndex == 1)
			{
				// The loop runs to Count inclusive, so appending at the end is the fallback when
				// no earlier stopping point is found.
				for (int i = 0; i <= Collection.Count; i++)
				{
					insertIndex = i;
					if (i == Collection.Count)
					{
						break;
					}
					TreeNode checkNode = Collection[i];

					if (checkNode.ImageIndex != 0 && checkNode.ImageIndex != 1)
					{
						break;
					}
					if (Node.Text.CompareTo(checkNode.Text) < 0)
					{
						break;
					}
				}
			}
			else
			{
				for (int i = 0; i <= Collection.Count; i++)
				{
					insertIndex = i;
					if (i == Collection.Count)
					{
						break;
					}
					TreeNode checkNode = Collection[i];
					
					if (checkNode.ImageIndex != 0 && checkNode.ImageIndex != 1 &&
						Node.Text.CompareTo(checkNode.Text) < 0)
					{
						break;
					}
				}
			}
			Collection.Insert(insertIndex, Node);
		}
		#endregion

		#region Context Menu
		private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			// Hide items that do not exist when clicking on empty space
			if (contextMenuStrip.Tag == null ||
				contextMenuStrip.Tag == _LibraryNode)
			{
				menuOpen.Visible = false;
				menuSeparator1.Visible = false;
				menuCut.Visible = false;
				menuCopy.Visible = false;
				menuSeparator2.Visible = false;
				menuDelete.Visible = false;
				menuRename.Visible = false;
				menuSeparator3.Visible = false;
				menuDuplicate.Visible = false;
				menuSeparator4.Visible = false;
			}
			else
			{
				menuOpen.Visible = true;
				menuSeparator1.Visible = true;
				menuCut.Visible = true;
				menuCopy.Visible = true;
				menuSeparator2.Visible = true;
				menuDelete.Visible = true;
				menuRename.Visible = true;
				menuSeparator3.Visible = true;
				menuDuplicate.Visible = true;
				menuSeparator4.Visible = true;
			}

			// Paste is shown only when the clipboard holds a file drop list, whatever node was
			// clicked.
			if (Clipboard.ContainsFileDropList())
			{
				menuPaste.Visible = true;
				menuSeparator3.Visible = true;
			}
			else
			{
				menuPaste.Visible = false;
			}
		}

		private void menuOpen_Click(object sender, EventArgs e)
		{
			OnDoubleClick(EventArgs.Empty);
		}

		private void menuCut_Click(object sender, EventArgs e)
		{
			TreeNode node = (TreeNode)contextMenuStrip.Tag;
			string path = node.Tag as string;
			string[] files = { path };
			IDataObject dataObject = new DataObject(DataFormats.FileDrop, files);

			// menuPaste_Click reads only the first byte of this stream; a value of 2 there leads
			// it to move.
			MemoryStream memStream = new MemoryStream(new byte[] { 2, 0, 0, 0 });
			dataObject.SetData("Preferred DropEffect", memStream);

			Clipboard.SetDataObject(dataObject);
		}

		private void menuCopy_Click(object sender, EventArgs e)
		{
			TreeNode node = (TreeNode)contextMenuStrip.Tag;
			string path = node.Tag as string;
			string[] files = { path };
			IDataObject dataObject = new DataObject(DataFormats.FileDrop, files);

			MemoryStream memStream = new MemoryStream(new byte[] { 5, 0, 0, 0 });
			dataObject.SetData("Preferred DropEffect", memStream);

			Clipboard.SetDataObject(dataObject);
		}
		
		private void menuPaste_Click(object sender, EventArgs e)
		{
			// The target is the clicked folder, the folder that holds a clicked file, or the
			// library when no node was clicked.
			TreeNode node = (TreeNode)contextMenuStrip.Tag;
			string absPath = AbsolutePathFromNode(node);
			if ((node != null) && (node.ImageIndex > 1)) // file
			{
				absPath = Path.GetDirectoryName(absPath);
			}

			IDataObject dataObject = Clipboard.GetDataObject();
			string[] files = (string[])dataObject.GetData(DataFormats.FileDrop);
			MemoryStream memStream = (MemoryStream)dataObject.GetData("Preferred DropEffect", true);
			int dropMode = memStream.ReadByte();

			// After a cut-and-paste the clipboard is cleared, so the moved item cannot be pasted a
			// second time; after a copy it stays for more pastes.
			if (dropMode == 2)
			{
				ShellMove(files, absPath);
				Clipboard.Clear();
			}
			else
			{
				ShellCopy(files, absPath);
			}
		}

		private void menuDelete_Click(object sender, EventArgs e)
		{
			TreeNode node = (TreeNode)contextMenuStrip.Tag;
			string src = node.Tag as string;
			ShellDelete(src);
		}

		private void menuRename_Click(object sender, EventArgs e)
		{
			TreeNode node = (TreeNode)contextMenuStrip.Tag;
			LabelEdit = true;
			node.BeginEdit();
		}

		private void menuDuplicate_Click(object sender, EventArgs e)
		{
			TreeNode node = (TreeNode)contextMenuStrip.Tag;
			string folder = Path.GetDirectoryName(node.Tag as string);
			// Copies into the item's own folder with auto-rename forced on, so the copy gets a new
			// name instead of replacing the item.
			ShellDuplicate(new string[] { node.Tag as string }, folder);
		}

		private void menuNewFolder_Click(object sender, EventArgs e)
		{
			TreeNode node = (TreeNode)contextMenuStrip.Tag;
			string parentPath = AbsolutePathFromNode(node);
			if ((node != null) && (node.ImageIndex > 1)) // file
			{
				parentPath = Path.GetDirectoryName(parentPath);
			}
			string newFolder = Path.Combine(parentPath, "New Folder");
			// Each name clash appends another "(1)", so the third new folder is "New
			// Folder(1)(1)".
			while (Directory.Exists(newFolder))
			{
				newFolder += "(1)";
			}
			Directory.CreateDirectory(newFolder);
			// The node is added here only where the tree shows that level, at the library root or
			// with ExpandFolders set.
			if (parentPath + DirectorySeperator == _Library || ExpandFolders)
			{
				Create(newFolder);
				SelectItem(newFolder);
			}
			RaiseDirectorySelected(newFolder);
		}

		private void menuProperties_Click(object sender, EventArgs e)
		{
			TreeNode node = (TreeNode)contextMenuStrip.Tag;
			string path = AbsolutePathFromNode(node);
			FileProperties.ShowProperties(path);
		}
		#endregion

		#region Drag and Drop
		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			base.OnItemDrag(e);
			TreeNode node = (TreeNode)e.Item;
			// RaiseBeginMove is called with an empty destination because the drop target is not
			// yet known.
			string[] source = { node.Tag as string };
			DataObject dataObject = new DataObject(DataFormats.FileDrop, source);
			RaiseBeginMove(source, string.Empty);
			if (e.Button == MouseButtons.Left)
			{
				// DoDragDrop blocks until the drag ends, so the End event queued below runs after
				// the drop has been handled.
				DoDragDrop(dataObject, DragDropEffects.Move);
			}
			else if (e.Button == MouseButtons.Right)
			{
				DoDragDrop(dataObject, DragDropEffects.Move | DragDropEffects.Copy);
			}
			// The null is wrapped in an array so that it reaches RaiseEndMove as its one argument
			// instead of standing in for the whole argument list.
			BeginInvoke(new Action<Dictionary<string, string>>(RaiseEndMove), new object[] { null });
		}

		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			base.OnDragEnter(drgevent);
			Focus();
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);

			// On the first DragOver the selection is saved and events are held back; after that,
			// the node under the pointer is selected as a drop highlight.
			if (!_DragDrop)
			{
				_DragDrop = true;
				_LastNode = SelectedNode;
			}

			Point p = PointToClient(new Point(e.X, e.Y));
			SelectedNode = GetNodeAt(p);

			if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
			{
				// KeyState bit 2 is the right mouse button and bit 1 the left; a right drag offers
				// both effects and ends in the move or copy menu. Where KeyState carries no button
				// (Mono), the buttons come from Control.MouseButtons (Left >> 20 is 1, Right 2).
				int keyState = (e.KeyState & 3) != 0 ? e.KeyState : (int)Control.MouseButtons >> 20;
				if ((keyState & 2) == 2)
				{
					e.Effect = DragDropEffects.Move | DragDropEffects.Copy;
				}
				else if ((keyState & 1) == 1)
				{
					e.Effect = DragDropEffects.Move;
				}
			}
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			base.OnDragDrop(e);

			if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
			{
				// A right-button drag ends with a Move or Copy menu; the drag arguments are kept
				// in its Tag for the menu handlers.
				if (e.Effect == (DragDropEffects.Move | DragDropEffects.Copy))
				{
					contextMenuStripDragDrop.Tag = e;
					contextMenuStripDragDrop.Show(e.X, e.Y);
					return;
				}

				Point p = PointToClient(new Point(e.X, e.Y));
				TreeNode node = GetNodeAt(p);
				string receiver = AbsolutePathFromNode(node);
				if ((node != null) && (node.ImageIndex > 1)) // file
				{
					receiver = Path.GetDirectoryName(receiver);
				}
				string[] sources = (string[])e.Data.GetData(DataFormats.FileDrop);

				if (e.Effect == DragDropEffects.Move)
				{
					// A left-button move between different path roots, such as two drives, is done
					// as a copy.
					if (Path.GetPathRoot(sources[0]) != Path.GetPathRoot(receiver))
					{
						ShellCopy(sources, receiver);
					}
					else
					{
						ShellMove(sources, receiver);
					}
				}

				// With _DragDrop cleared, the selection events are raised for the drop target, or
				// for the library when nothing is selected.
				_DragDrop = false;
				if (SelectedNode != null)
				{
					OnAfterSelect(new TreeViewEventArgs(node));
				}
				else if (_ShowLibraryNode)
				{
					SelectedNode = _LibraryNode;
				}
				else
				{
					RaiseDirectorySelected(_Library);
				}
			}
		}

		protected override void OnDragLeave(EventArgs e)
		{
			_DragDrop = false;
			// Clearing the selection first makes restoring _LastNode a real change, so its
			// selection events fire again now that _DragDrop is false.
			SelectedNode = null;
			SelectedNode = _LastNode;
		}

		private void contextMenuStripDragDrop_Opening(object sender, CancelEventArgs e)
		{
			DragEventArgs de = (DragEventArgs)contextMenuStripDragDrop.Tag;
			Point p = PointToClient(new Point(de.X, de.Y));
			TreeNode node = GetNodeAt(p);
			string receiver = AbsolutePathFromNode(node);
			string[] sources = (string[])de.Data.GetData(DataFormats.FileDrop);

			// Bolds the action a left-button drop would take: Move on the same root, Copy across
			// roots.
			if (Path.GetPathRoot(sources[0]) == Path.GetPathRoot(receiver))
			{
				menuDragDropMove.Font = new Font(menuDragDropMove.Font, FontStyle.Bold);
				menuDragDropCopy.Font = new Font(menuDragDropCopy.Font, FontStyle.Regular);
			}
			else
			{
				menuDragDropMove.Font = new Font(menuDragDropMove.Font, FontStyle.Regular);
				menuDragDropCopy.Font = new Font(menuDragDropCopy.Font, FontStyle.Bold);
			}
		}

		private void contextMenuStripDragDrop_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			// Cancel has no click handler; when the menu closes with _DragDrop still set, the
			// selection from before the drag is restored.
			if (_DragDrop)
			{
				OnDragLeave(EventArgs.Empty);
			}
		}

		private void menuDragDropCopy_Click(object sender, EventArgs e)
		{
			DragEventArgs de = (DragEventArgs)contextMenuStripDragDrop.Tag;
			Point p = PointToClient(new Point(de.X, de.Y));
			TreeNode node = GetNodeAt(p);
			string receiver = AbsolutePathFromNode(node);
			if ((node != null) && (node.ImageIndex > 1)) // file
			{
				receiver = Path.GetDirectoryName(receiver);
			}
			string[] sources = (string[])de.Data.GetData(DataFormats.FileDrop);

			ShellCopy(sources, receiver);

			// The drop target stays selected; Copy and Move differ only in the shell call.
			SelectedNode = node;
			_DragDrop = false;
		}

		private void menuDragDropMove_Click(object sender, EventArgs e)
		{
			DragEventArgs de = (DragEventArgs)contextMenuStripDragDrop.Tag;
			Point p = PointToClient(new Point(de.X, de.Y));
			TreeNode node = GetNodeAt(p);
			string receiver = AbsolutePathFromNode(node);
			if ((node != null) && (node.ImageIndex > 1)) // file
			{
				receiver = Path.GetDirectoryName(receiver);
			}
			string[] sources = (string[])de.Data.GetData(DataFormats.FileDrop);

			ShellMove(sources, receiver);

			SelectedNode = node;
			_DragDrop = false;
		}
		#endregion

		#region Path Util
		private string RelativePathFromNode(TreeNode Node)
		{
			if (Node != null)
			{
				if (_ShowLibraryNode)
				{
					// FullPath joins node texts with a backslash, so skipping the first part drops
					// the "Library" root: "Library\A\b.txt" gives "A\b.txt".
					string[] names = Node.FullPath.Split('\\');
					return string.Join("\\", names, 1, names.Length - 1); //Skip root
				}
				return Node.FullPath;
			}
			return string.Empty;
		}

		private string AbsolutePathFromNode(TreeNode Node)
		{
			// For a null node the relative part is empty, so the result is the library path with
			// its trailing separator removed: "C:\Lib\" gives "C:\Lib".
			string relPath = Path.Combine(_Library, RelativePathFromNode(Node));
			
			if (relPath.EndsWith(DirectorySeperator))
			{
				relPath = relPath.Remove(relPath.Length - 1);
			}
			return relPath;
		}
		#endregion

		#region SHFileOperation
		private void ShellMove(IEnumerable<string> SourcePaths, string DestinationFolder)
		{
			RaiseBeginMove(SourcePaths, DestinationFolder);

			// The dictionary returned by Shell32 is passed on unchanged to the End event
			// listeners.
			Dictionary<string, string> renamed = Shell32.Move(SourcePaths, DestinationFolder, _AutoRenameOnMove);

			RaiseEndMove(renamed);
		}

		private void ShellCopy(IEnumerable<string> SourcePaths, string DestinationFolder)
		{
			RaiseBeginCopy(SourcePaths, DestinationFolder);

			Dictionary<string, string> renamed = Shell32.Copy(SourcePaths, DestinationFolder, _AutoRenameOnCopy);

			RaiseEndCopy(renamed);
		}

		private void ShellDuplicate(IEnumerable<string> SourcePaths, string DestinationFolder)
		{
			RaiseBeginCopy(SourcePaths, DestinationFolder);

			// Same as ShellCopy, except that auto-rename is always on whatever AutoRenameOnCopy
			// says.
			Dictionary<string, string> renamed = Shell32.Copy(SourcePaths, DestinationFolder, true);

			RaiseEndCopy(renamed);
		}

		private void ShellRename(string OldPath, string NewPath)
		{
			RaiseBeginRename(OldPath, NewPath);

			Shell32.Rename(OldPath, NewPath);

			RaiseEndRename();
		}
		
		private void ShellDelete(string Source)
		{
			RaiseBeginDelete(Source);

			Shell32.Delete(Source);

			RaiseEndDelete();
		}
		#endregion

		#region Event Raising
		/// <summary>
		/// Each Raise method checks the event for subscribers before invoking it.
		/// </summary>
		private void RaiseDirectorySelected(string DirectoryName)
		{
			if (DirectorySelected != null)
			{
				DirectorySelected(DirectoryName);
			}
		}

		private void RaiseDirectoryDoubleClicked(string DirectoryName)
		{
			if (DirectoryDoubleClicked != null)
			{
				DirectoryDoubleClicked(DirectoryName);
			}
		}

		private void RaiseFileSelected(string FileName)
		{
			if (FileSelected != null)
			{
				FileSelected(FileName);
			}
		}

		private void RaiseFileDoubleClicked(string FileName)
		{
			if (FileDoubleClicked != null)
			{
				FileDoubleClicked(FileName);
			}
		}

		private void RaiseBeginMove(IEnumerable<string> Source, string Destination)
		{
			if (BeginMove != null)
			{
				BeginMove(Source, Destination);
			}
		}

		private void RaiseEndMove(Dictionary<string, string> Renamed)
		{
			if (EndMove != null)
			{
				EndMove(Renamed);
			}
		}

		private void RaiseBeginCopy(IEnumerable<string> Source, string Destination)
		{
			if (BeginCopy != null)
			{
				BeginCopy(Source, Destination);
			}
		}

		private void RaiseEndCopy(Dictionary<string, string> Renamed)
		{
			if (EndCopy != null)
			{
				EndCopy(Renamed);
			}
		}

		private void RaiseBeginRename(string OldName, string NewName)
		{
			if (BeginRename != null)
			{
				BeginRename(OldName, NewName);
			}
		}

		private void RaiseEndRename()
		{
			if (EndRename != null)
			{
				EndRename();
			}
		}

		private void RaiseBeginDelete(string Source)
		{
			if (BeginDelete != null)
			{
				BeginDelete(Source);
			}
		}

		private void RaiseEndDelete()
		{
			if (EndDelete != null)
			{
				EndDelete();
			}
		}
		#endregion 

		#region Designer
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem menuOpen;
		private System.Windows.Forms.ToolStripSeparator menuSeparator1;
		private System.Windows.Forms.ToolStripMenuItem menuCut;
		private System.Windows.Forms.ToolStripMenuItem menuCopy;
		private System.Windows.Forms.ToolStripSeparator menuSeparator2;
		private System.Windows.Forms.ToolStripMenuItem menuDelete;
		private System.Windows.Forms.ToolStripMenuItem menuRename;
		private System.Windows.Forms.ToolStripSeparator menuSeparator3;
		private System.Windows.Forms.ToolStripMenuItem menuProperties;
		private System.Windows.Forms.ToolStripMenuItem menuPaste;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripDragDrop;
		private System.Windows.Forms.ToolStripMenuItem menuDragDropMove;
		private System.Windows.Forms.ToolStripMenuItem menuDragDropCopy;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem menuDragDropCancel;
		private System.Windows.Forms.ToolStripMenuItem menuNewFolder;
		private System.Windows.Forms.ToolStripSeparator menuSeparator4;
		private System.Windows.Forms.ToolStripMenuItem menuDuplicate;
		private System.Windows.Forms.ToolStripSeparator menuSeparator5;

		private System.Windows.Forms.ImageList imageList;

		/// <summary>
		/// Builds the item menu, the Move/Copy/Cancel menu shown after a right-button drop, and a
		/// 16x16 32-bit image list that holds the folder and file icons.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.menuCut = new System.Windows.Forms.ToolStripMenuItem();
			this.menuCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.menuPaste = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.menuDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.menuRename = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.menuDuplicate = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.menuNewFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.menuProperties = new System.Windows.Forms.ToolStripMenuItem();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.contextMenuStripDragDrop = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuDragDropMove = new System.Windows.Forms.ToolStripMenuItem();
			this.menuDragDropCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.menuDragDropCancel = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip.SuspendLayout();
			this.contextMenuStripDragDrop.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuOpen,
            this.menuSeparator1,
            this.menuCut,
            this.menuCopy,
            this.menuPaste,
            this.menuSeparator2,
            this.menuDelete,
            this.menuRename,
            this.menuSeparator3,
            this.menuDuplicate,
            this.menuSeparator4,
            this.menuNewFolder,
            this.menuSeparator5,
            this.menuProperties});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(140, 232);
			this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
			// 
			// menuOpen
			// 
			this.menuOpen.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.menuOpen.Name = "menuOpen";
			this.menuOpen.Size = new System.Drawing.Size(139, 22);
			this.menuOpen.Text = "Open";
			this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
			// 
			// menuSeparator1
			// 
			this.menuSeparator1.Name = "menuSeparator1";
			this.menuSeparator1.Size = new System.Drawing.Size(136, 6);
			// 
			// menuCut
			// 
			this.menuCut.Name = "menuCut";
			this.menuCut.Size = new System.Drawing.Size(139, 22);
			this.menuCut.Text = "Cut";
			this.menuCut.Click += new System.EventHandler(this.menuCut_Click);
			// 
			// menuCopy
			// 
			this.menuCopy.Name = "menuCopy";
			this.menuCopy.Size = new System.Drawing.Size(139, 22);
			this.menuCopy.Text = "Copy";
			this.menuCopy.Click += new System.EventHandler(this.menuCopy_Click);
			// 
			// menuPaste
			// 
			this.menuPaste.Name = "menuPaste";
			this.menuPaste.Size = new System.Drawing.Size(139, 22);
			this.menuPaste.Text = "Paste";
			this.menuPaste.Click += new System.EventHandler(this.menuPaste_Click);
			// 
			// menuSeparator2
			// 
			this.menuSeparator2.Name = "menuSeparator2";
			this.menuSeparator2.Size = new System.Drawing.Size(136, 6);
			// 
			// menuDelete
			// 
			this.menuDelete.Name = "menuDelete";
			this.menuDelete.Size = new System.Drawing.Size(139, 22);
			this.menuDelete.Text = "Delete";
			this.menuDelete.Click += new System.EventHandler(this.menuDelete_Click);
			// 
			// menuRename
			// 
			this.menuRename.Name = "menuRename";
			this.menuRename.Size = new System.Drawing.Size(139, 22);
			this.menuRename.Text = "Rename";
			this.menuRename.Click += new System.EventHandler(this.menuRename_Click);
			// 
			// menuSeparator3
			// 
			this.menuSeparator3.Name = "menuSeparator3";
			this.menuSeparator3.Size = new System.Drawing.Size(136, 6);
			// 
			// menuDuplicate
			// 
			this.menuDuplicate.Name = "menuDuplicate";
			this.menuDuplicate.Size = new System.Drawing.Size(139, 22);
			this.menuDuplicate.Text = "Duplicate";
			this.menuDuplicate.Click += new System.EventHandler(this.menuDuplicate_Click);
			// 
			// menuSeparator4
			// 
			this.menuSeparator4.Name = "menuSeparator4";
			this.menuSeparator4.Size = new System.Drawing.Size(136, 6);
			// 
			// menuNewFolder
			// 
			this.menuNewFolder.Name = "menuNewFolder";
			this.menuNewFolder.Size = new System.Drawing.Size(139, 22);
			this.menuNewFolder.Text = "New Folder";
			this.menuNewFolder.Click += new System.EventHandler(this.menuNewFolder_Click);
			// 
			// menuSeparator5
			// 
			this.menuSeparator5.Name = "menuSeparator5";
			this.menuSeparator5.Size = new System.Drawing.Size(136, 6);
			// 
			// menuProperties
			// 
			this.menuProperties.Name = "menuProperties";
			this.menuProperties.Size = new System.Drawing.Size(139, 22);
			this.menuProperties.Text = "Properties";
			this.menuProperties.Click += new System.EventHandler(this.menuProperties_Click);
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// contextMenuStripDragDrop
			// 
			this.contextMenuStripDragDrop.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuDragDropMove,
            this.menuDragDropCopy,
            this.toolStripSeparator1,
            this.menuDragDropCancel});
			this.contextMenuStripDragDrop.Name = "contextMenuStripDragDrop";
			this.contextMenuStripDragDrop.Size = new System.Drawing.Size(118, 76);
			this.contextMenuStripDragDrop.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.contextMenuStripDragDrop_Closed);
			this.contextMenuStripDragDrop.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripDragDrop_Opening);
			// 
			// menuDragDropMove
			// 
			this.menuDragDropMove.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.menuDragDropMove.Name = "menuDragDropMove";
			this.menuDragDropMove.Size = new System.Drawing.Size(117, 22);
			this.menuDragDropMove.Text = "Move";
			this.menuDragDropMove.Click += new System.EventHandler(this.menuDragDropMove_Click);
			// 
			// menuDragDropCopy
			// 
			this.menuDragDropCopy.Name = "menuDragDropCopy";
			this.menuDragDropCopy.Size = new System.Drawing.Size(117, 22);
			this.menuDragDropCopy.Text = "Copy";
			this.menuDragDropCopy.Click += new System.EventHandler(this.menuDragDropCopy_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(114, 6);
			// 
			// menuDragDropCancel
			// 
			this.menuDragDropCancel.Name = "menuDragDropCancel";
			this.menuDragDropCancel.Size = new System.Drawing.Size(117, 22);
			this.menuDragDropCancel.Text = "Cancel";
			// 
			// TreeViewBrowser
			// 
			this.ContextMenuStrip = this.contextMenuStrip;
			this.ImageIndex = 0;
			this.ImageList = this.imageList;
			this.LineColor = System.Drawing.Color.Black;
			this.SelectedImageIndex = 0;
			this.contextMenuStrip.ResumeLayout(false);
			this.contextMenuStripDragDrop.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
