/*
 * A modal picker lets the user choose a file to open, or a name to save, inside a library folder.
 * The left tree (browseFolder) stays rooted at the library and shows only folders. Choosing a
 * folder there re-roots the right-hand file list (browseFiles) at that folder. ShowOpen and
 * ShowSave store the mode and starting file, then call ShowDialog. Load labels the Select button,
 * rebuilds the type filters and queues selection of the starting file, and Select writes the
 * result to _FileName, relative to the library when Relative is set. RegexFilter turns wildcard
 * patterns into one case-insensitive regex, and Shell32 passes double-null-terminated path lists
 * to a ShellFileOperation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Linq;

namespace ElveTec.Library {
    /// <summary>
    /// Relative and FileName only store values, while Filter and Library also push their values
    /// into the controls.
    /// </summary>
    internal class dlgLibrary : Form {
        /// <summary>
        /// Set by ShowOpen or ShowSave and read by Load, cmdSelect_Click and txtFileName_KeyDown.
        /// Enter in the name box submits directly only in Save mode.
        /// </summary>
        private enum Mode {
            Open,
            Save
        }

        private IContainer components;
        private Label label1;
        private ComboBox cboFileType;
        private Button cmdCancel;
        private TextBox txtFileName;
        private Label label2;
        private Button cmdSelect;
        private ImageList imgListFolder;
        private ImageList imgListFile;
        private OpenFileDialog openFileDialog;
        private TreeViewBrowser browseFolder;
        private TreeViewBrowser browseFiles;

        /// <summary>
        /// Defaults to Open until a Show call sets it.
        /// </summary>
        private Mode _Mode;
        private bool _Relative;
        private string _Library;
        /// <summary>
        /// Holds the starting file before the dialog is shown, the highlighted file while it is
        /// open, and the result after OK. After Cancel it can still hold the last absolute path
        /// highlighted in the file list, because the selection handlers write it.
        /// </summary>
        private string _FileName;
        private string _Filter;
        /// <summary>
        /// Parallel to cboFileType.Items, so a combo index is also an index here. It stays null
        /// until InitializeFilters first runs, either from the Filter setter or from Load.
        /// </summary>
        private List<FilterContainer> _Filters;

        /// <summary>
        /// The default filter is only stored here; the combo box and patterns are built later, by
        /// the Filter setter or by Load.
        /// </summary>
        public dlgLibrary(string Library) {
            InitializeComponent();
            DialogResult = DialogResult.Cancel;
            _Library = Library;
            _Relative = true;
            _Filter = "All Files (*.*)|*.*";

            browseFolder.Library = _Library;
            browseFiles.Library = _Library;
        }

        #region Designer
        /// <summary>
        /// components owns the two image lists. The child controls are disposed by the base Form
        /// through its Controls collection.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// browseFolder shows folders only, expands them and shows the library node. browseFiles
        /// shows files without expanding folders and is the control that takes the type patterns.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(dlgLibrary));
            this.imgListFolder = new ImageList(this.components);
            this.label1 = new Label();
            this.imgListFile = new ImageList(this.components);
            this.cboFileType = new ComboBox();
            this.cmdCancel = new Button();
            this.txtFileName = new TextBox();
            this.label2 = new Label();
            this.cmdSelect = new Button();
            this.openFileDialog = new OpenFileDialog();
            this.browseFiles = new TreeViewBrowser();
            this.browseFolder = new TreeViewBrowser();
            this.SuspendLayout();
            // 
            // imgListFolder
            // 
            this.imgListFolder.ColorDepth = ColorDepth.Depth32Bit;
            this.imgListFolder.ImageSize = new Size(16, 16);
            this.imgListFolder.TransparentColor = Color.Transparent;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(179, 345);
            this.label1.Name = "label1";
            this.label1.Size = new Size(81, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Objects of type:";
            // 
            // imgListFile
            // 
            this.imgListFile.ColorDepth = ColorDepth.Depth32Bit;
            this.imgListFile.ImageSize = new Size(16, 16);
            this.imgListFile.TransparentColor = Color.Transparent;
            // 
            // cboFileType
            // 
            this.cboFileType.FormattingEnabled = true;
            this.cboFileType.Location = new Point(266, 342);
            this.cboFileType.Name = "cboFileType";
            this.cboFileType.Size = new Size(200, 21);
            this.cboFileType.TabIndex = 3;
            this.cboFileType.SelectedIndexChanged += new EventHandler(this.cboFileType_SelectedIndexChanged);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new Point(472, 342);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(75, 21);
            this.cmdCancel.TabIndex = 4;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new EventHandler(this.cmdCancel_Click);
            // 
            // txtFileName
            // 
            this.txtFileName.Location = new Point(266, 316);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.Size = new Size(200, 20);
            this.txtFileName.TabIndex = 5;
            this.txtFileName.KeyDown += new KeyEventHandler(this.txtFileName_KeyDown);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(179, 319);
            this.label2.Name = "label2";
            this.label2.Size = new Size(70, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Object name:";
            // 
            // cmdSelect
            // 
            this.cmdSelect.Location = new Point(472, 315);
            this.cmdSelect.Name = "cmdSelect";
            this.cmdSelect.Size = new Size(75, 21);
            this.cmdSelect.TabIndex = 7;
            this.cmdSelect.Text = "Select";
            this.cmdSelect.UseVisualStyleBackColor = true;
            this.cmdSelect.Click += new EventHandler(this.cmdSelect_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "All Files (*.*)|*.*";
            this.openFileDialog.Multiselect = true;
            // 
            // browseFiles
            // 
            this.browseFiles.AllowDrop = true;
            this.browseFiles.AutoRenameOnCopy = false;
            this.browseFiles.AutoRenameOnMove = false;
            this.browseFiles.ExpandFolders = false;
            this.browseFiles.Filters = (List<string>)resources.GetObject("browseFiles.Filters");
            this.browseFiles.HideSelection = false;
            this.browseFiles.ImageIndex = 0;
            this.browseFiles.ItemHeight = 17;
            this.browseFiles.Library = "";
            this.browseFiles.Location = new Point(182, 12);
            this.browseFiles.Name = "browseFiles";
            this.browseFiles.SelectedImageIndex = 0;
            this.browseFiles.ShowFiles = true;
            this.browseFiles.ShowLibraryNode = false;
            this.browseFiles.ShowLines = false;
            this.browseFiles.ShowRootLines = false;
            this.browseFiles.Size = new Size(365, 297);
            this.browseFiles.TabIndex = 12;
            this.browseFiles.DirectoryDoubleClicked += new Action<string>(this.browseFiles_DirectoryDoubleClicked);
            this.browseFiles.FileSelected += new Action<string>(this.browseFiles_FileSelected);
            this.browseFiles.FileDoubleClicked += new Action<string>(this.browseFiles_FileDoubleClicked);
            // 
            // browseFolder
            // 
            this.browseFolder.AllowDrop = true;
            this.browseFolder.AutoRenameOnCopy = false;
            this.browseFolder.AutoRenameOnMove = false;
            this.browseFolder.ExpandFolders = true;
            this.browseFolder.Filters = (List<string>)resources.GetObject("browseFolder.Filters");
            this.browseFolder.HideSelection = false;
            this.browseFolder.ImageIndex = 0;
            this.browseFolder.ItemHeight = 17;
            this.browseFolder.Library = "";
            this.browseFolder.Location = new Point(12, 12);
            this.browseFolder.Name = "browseFolder";
            this.browseFolder.SelectedImageIndex = 0;
            this.browseFolder.ShowFiles = false;
            this.browseFolder.ShowLibraryNode = true;
            this.browseFolder.ShowNodeToolTips = true;
            this.browseFolder.ShowRootLines = false;
            this.browseFolder.Size = new Size(161, 351);
            this.browseFolder.TabIndex = 11;
            this.browseFolder.DirectorySelected += new Action<string>(this.browseFolder_DirectorySelected);
            // 
            // dlgLibrary
            // 
            this.AcceptButton = this.cmdSelect;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(559, 375);
            this.Controls.Add(this.browseFiles);
            this.Controls.Add(this.browseFolder);
            this.Controls.Add(this.cmdSelect);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtFileName);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cboFileType);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "dlgLibrary";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Browser 2.0";
            this.TopMost = true;
            this.Load += new EventHandler(this.frmBrowser_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        public bool Relative {
            get { return _Relative; }
            set { _Relative = value; }
        }

        /// <summary>
        /// Read after ShowOpen or ShowSave returns OK to get the chosen path.
        /// </summary>
        public string FileName {
            get { return _FileName; }
            set { _FileName = value; }
        }

        public string Filter {
            get { return _Filter; }
            set {
                _Filter = value;
                // The combo box and pattern lists are rebuilt at once, so a malformed filter
                // throws here rather than when the dialog opens.
                InitializeFilters();
            }
        }

        public string Library {
            get { return _Library; }
            set {
                // Both trees are reassigned only on a real change, so setting the same library
                // again does not reset them.
                if (_Library != value) {
                    _Library = value;
                    browseFolder.Library = _Library;
                    browseFiles.Library = _Library;
                }
            }
        }

        private void frmBrowser_Load(object sender, EventArgs e) {
            // A null starting name gives an empty text box, because Path.GetFileName returns null
            // for null.
            txtFileName.Text = Path.GetFileName(_FileName);

            switch (_Mode) {
                case Mode.Save:
                    cmdSelect.Text = "Save";
                    break;

                case Mode.Open:
                    cmdSelect.Text = "Open";
                    break;
            }
            base.Show();

            // This runs on every Load, so a Filter changed between calls is applied, and the type
            // combo is reset to its first entry on each showing.
            InitializeFilters();

            // Selection is queued until after Load returns and the form is on screen, so the trees
            // are populated before SelectItem runs.
            BeginInvoke((Action)SelectFile);
        }

        private void SelectFile() {
            if (!string.IsNullOrEmpty(_FileName)) {
                // The folder is selected first because browseFiles only lists the selected folder.
                // The handlers are then called directly so browseFiles.Library and _FileName
                // follow the selection.
                if (browseFolder.SelectItem(Path.GetDirectoryName(_FileName))) {
                    browseFolder_DirectorySelected(browseFolder.SelectedPath);
                    if (browseFiles.SelectItem(Path.GetFileName(_FileName))) {
                        browseFiles_FileSelected(browseFiles.SelectedPath);
                    }
                }
            }
        }

        /// <summary>
        /// DialogResult is reset so that closing through Cancel or the title bar reports Cancel,
        /// even after an earlier call ended with OK.
        /// </summary>
        public DialogResult ShowOpen(string FileName) {
            // The mode is set before ShowDialog because the Load handler reads it to label the
            // Select button.
            _Mode = Mode.Open;
            // A null or empty name is allowed; SelectFile then selects nothing.
            _FileName = FileName;
            DialogResult = DialogResult.Cancel;
            return ShowDialog();
        }

        /// <summary>
        /// Same steps as ShowOpen. Only the mode differs, which changes the button text and the
        /// Select logic.
        /// </summary>
        public DialogResult ShowSave(string FileName) {
            _Mode = Mode.Save;
            _FileName = FileName;
            DialogResult = DialogResult.Cancel;
            return ShowDialog();
        }

        #region Filtering
        /// <summary>
        /// Patterns are stored upper-cased. For example, "Text|*.txt;*.log" gives Display "Text"
        /// and Extensions { "*.TXT", "*.LOG" }.
        /// </summary>
        private struct FilterContainer {
            public string Display;
            public List<string> Extensions;

            /// <summary>
            /// Upper-casing the patterns keeps them consistent. RegexFilter matches without regard
            /// to case anyway.
            /// </summary>
            public FilterContainer(string Display, string[] Extensions) {
                this.Display = Display;
                this.Extensions = new List<string>();
                foreach (string Ext in Extensions) {
                    this.Extensions.Add(Ext.ToUpper());
                }
            }
        }

        /// <summary>
        /// The filter is pairs of display text and ';'-separated patterns joined by '|'.
        /// "Images|*.png;*.jpg|All Files (*.*)|*.*" splits into 4 parts and gives 2 entries. An odd
        /// part count throws ArgumentException, and an empty filter falls back to All Files.
        /// </summary>
        private void InitializeFilters() {
            // The default is written back to the field, so the Filter getter returns it
            // afterwards.
            if (string.IsNullOrEmpty(_Filter)) {
                _Filter = "All Files (*.*)|*.*";
            }

            // A trailing separator adds a part. For example, "Text|*.txt|" splits into 3 parts and
            // throws.
            string[] Filters = _Filter.Split('|');
            if (Filters.Length % 2 != 0) {
                throw new ArgumentException("Invalid Filter");
            }

            // The throw above happens before this Clear, so a rejected filter leaves the previous
            // items and _Filters in place.
            cboFileType.Items.Clear();
            _Filters = new List<FilterContainer>();
            for (int x = 0; x < Filters.Length; x += 2) {
                cboFileType.Items.Add(Filters[x]);
                _Filters.Add(new FilterContainer(
                    Filters[x],
                    Filters[x + 1].Split(';')));
            }

            // _Filters must be filled before this line. After Clear the index is -1, so setting it
            // to 0 raises cboFileType_SelectedIndexChanged, which indexes _Filters.
            cboFileType.SelectedIndex = 0;

            // This collects the patterns of every type. For example, "Images|*.png;*.jpg|All Files
            // (*.*)|*.*" gives { "*.PNG", "*.JPG", "*.*" }.
            List<string> FileFilters = new List<string>();
            foreach (FilterContainer Filter in _Filters) {
                FileFilters.AddRange(Filter.Extensions);
            }
            browseFiles.Filters = FileFilters;
        }
        #endregion
        #region Handles
        /// <summary>
        /// The file list is re-rooted at the chosen folder. The guard skips reassigning it when
        /// that folder is already shown.
        /// </summary>
        private void browseFolder_DirectorySelected(string DirectoryName) {
            if (browseFiles.Library != DirectoryName) {
                browseFiles.Library = DirectoryName;
            }
        }

        /// <summary>
        /// Double-clicking a folder in the file list selects it in the folder tree. The bool
        /// returned by SelectItem is not checked here.
        /// </summary>
        private void browseFiles_DirectoryDoubleClicked(string DirectoryName) {
            browseFolder.SelectItem(DirectoryName);
        }

        /// <summary>
        /// In Open mode the Select handler reads browseFiles.SelectedPath, not the name passed in
        /// here.
        /// </summary>
        private void browseFiles_FileDoubleClicked(string FileName) {
            _FileName = FileName;
            txtFileName.Text = Path.GetFileName(FileName);
            // A double-click acts like pressing Select. The handler ignores its null sender and
            // args.
            cmdSelect_Click(null, null);
        }

        /// <summary>
        /// Only the bare file name goes into the text box, while _FileName keeps the full path.
        /// </summary>
        private void browseFiles_FileSelected(string FileName) {
            _FileName = FileName;
            txtFileName.Text = Path.GetFileName(FileName);
        }
        #endregion

        /// <summary>
        /// Select is also the form's AcceptButton, so Enter in the form reaches this handler as
        /// well.
        /// </summary>
        private void cmdSelect_Click(object sender, EventArgs e) {
            switch (_Mode) {
                case Mode.Open:
                    // Open mode uses the highlighted item, not the typed text. If that path is not
                    // an existing file, the dialog stays open.
                    string FullFileName = browseFiles.SelectedPath;
                    // File.Exists is false for a folder or for no selection, so in those cases
                    // Select does nothing.
                    if (File.Exists(FullFileName)) {
                        _FileName = FullFileName;
                        if (_Relative) {
                            // Relative paths come from browseFolder, which keeps the root library.
                            // browseFiles.Library is switched to whichever folder is shown.
                            _FileName = browseFolder.RelativeFromAbsolute(FullFileName);
                        }
                        // DialogResult is set before Close, so ShowDialog returns OK.
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                    break;

                case Mode.Save:
                    // GetInvalidFileNameChars includes the path separators, so a name that points
                    // into a subfolder is rejected. This check also runs before Path.Combine sees
                    // the text.
                    if (txtFileName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) != -1) {
                        MessageBox.Show("The filename contains invalid charachters!");
                        return;
                    }

                    // With an empty name nothing happens and the dialog stays open.
                    if (!string.IsNullOrEmpty(txtFileName.Text)) {
                        // The name is joined to the folder currently shown in the file list, not
                        // to the library root. For example, folder "Docs" and name "report" give
                        // "Docs\report".
                        string DestinationPath = Path.Combine(browseFiles.Library, txtFileName.Text);
                        // SelectedIndex is 0 or a user choice, because InitializeFilters selects
                        // the first entry.
                        FilterContainer Filter = _Filters[cboFileType.SelectedIndex];
                        // "report.TXT" against { "*.TXT" } builds \.(TXT)$, which matches, so no
                        // extension is added.
                        bool ExtensionMatch = RegexFilter.IsMatch(txtFileName.Text, Filter.Extensions);
                        if (!ExtensionMatch) {
                            // The first pattern of the chosen type is appended without its '*' and
                            // lower-cased. With "*.TXT", "report" becomes "report.txt".
                            DestinationPath += Filter.Extensions[0].Replace("*", string.Empty).ToLower();
                        }

                        // The overwrite check runs on the final path, after any extension has been
                        // appended.
                        if (File.Exists(DestinationPath)) {
                            if (MessageBox.Show(
                                "This file already exists, do you want to replace it?", 
                                "Replace", 
                                MessageBoxButtons.YesNo) == DialogResult.No) {
                                return;
                            }
                        }

                        // The full path is stored first. Relative conversion then replaces it when
                        // Relative is set.
                        _FileName = DestinationPath;
                        if (_Relative) {
                            _FileName = browseFolder.RelativeFromAbsolute(DestinationPath);
                        }

                        DialogResult = DialogResult.OK;
                        Close();
                    }
                    break;
            }
        }

        /// <summary>
        /// DialogResult is still Cancel from ShowOpen or ShowSave, so closing here returns Cancel.
        /// </summary>
        private void cmdCancel_Click(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// This handler runs for the user's choice and for the SelectedIndex = 0 set in
        /// InitializeFilters. It narrows the file list to that one type's patterns.
        /// </summary>
        private void cboFileType_SelectedIndexChanged(object sender, EventArgs e) {
            this.browseFiles.Filters = _Filters[cboFileType.SelectedIndex].Extensions;
        }

        /// <summary>
        /// In Open mode Enter here does not call the handler directly.
        /// </summary>
        private void txtFileName_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if (e.KeyCode == Keys.Return && _Mode == Mode.Save) {
                cmdSelect_Click(null,null);
            }
        }
    }

    /// <summary>
    /// Each pattern is reduced to the text after "*." and any remaining '*' becomes ".*". {
    /// "*.TXT", "*.LOG" } gives \.(TXT|LOG)$, which matches "notes.txt" because the match ignores
    /// case.
    /// </summary>
    public static class RegexFilter {
        /// <summary>
        /// The single pattern is wrapped in a one-element array and handled by the collection
        /// overload.
        /// </summary>
        public static bool IsMatch(string FileName, string Filter) {
            return IsMatch(FileName, new string[] { Filter });
        }

        /// <summary>
        /// Each pattern loses at most one leading '*' and one leading '.'. For example, "*.*"
        /// becomes "*" and then ".*", which gives \.(.*)$ and matches any name containing a dot. An
        /// empty collection gives \.()$, which matches only names ending in a dot.
        /// </summary>
        public static bool IsMatch(string FileName, ICollection<string> Filters) {
            string[] ProcessedFilters = Filters.
                Select(x => (x.StartsWith("*")) ? x.Substring(1, x.Length - 1) : x).
                Select(x => (x.StartsWith(".")) ? x.Substring(1, x.Length - 1) : x).
                Select(x => x.Replace("*", ".*")).ToArray();

            string Pattern = string.Format(@"\.({0})$", string.Join("|", ProcessedFilters));
            return Regex.IsMatch(FileName, Pattern, RegexOptions.IgnoreCase);
        }
    }

    #region Move and Copy
    /// <summary>
    /// The shell takes path lists that end in two null characters, hence the '\0' + '\0' suffixes
    /// on single paths.
    /// </summary>
    public static class Shell32 {
        /// <summary>
        /// The sources are joined into one null-separated list. The destination is a single folder,
        /// terminated as a one-entry list.
        /// </summary>
        public static Dictionary<string, string> Move(IEnumerable<string> SourcePaths, string DestinationFolder, bool Rename) {
            ShellFileOperation fo = new ShellFileOperation();
            fo.Operation = ShellFileOperation.FileOperations.FO_MOVE;
            fo.ProgressTitle = "Moving Files...";
            fo.Destination = DestinationFolder + '\0' + '\0';
            fo.Source = ShellFileOperation.StringArrayToMultiString(SourcePaths);

            // Without Rename, no collision flags are added and the returned map is whatever
            // ShellFileOperation.Renamed holds.
            if (Rename) {
                // FOF_WANTMAPPINGHANDLE asks the shell for the old-to-new name mapping of items
                // renamed on collision.
                fo.OperationFlags |=
                    ShellFileOperation.FileOperationFlags.FOF_RENAMEONCOLLISION |
                    ShellFileOperation.FileOperationFlags.FOF_WANTMAPPINGHANDLE;
            }

            fo.DoOperation();
            return fo.Renamed;
        }
        /// <summary>
        /// Same steps as Move, except that the operation is FO_COPY.
        /// </summary>
        public static Dictionary<string, string> Copy(IEnumerable<string> SourcePaths, string DestinationFolder, bool Rename) {
            ShellFileOperation fo = new ShellFileOperation();
            fo.Operation = ShellFileOperation.FileOperations.FO_COPY;
            fo.ProgressTitle = "Copying Files...";
            fo.Destination = DestinationFolder + '\0' + '\0';
            fo.Source = ShellFileOperation.StringArrayToMultiString(SourcePaths);

            if (Rename) {
                fo.OperationFlags |=
                    ShellFileOperation.FileOperationFlags.FOF_RENAMEONCOLLISION |
                    ShellFileOperation.FileOperationFlags.FOF_WANTMAPPINGHANDLE;
            }

            fo.DoOperation();
            return fo.Renamed;
        }

        /// <summary>
        /// Both sequences must list their paths in the same order, because entries are paired by
        /// position.
        /// </summary>
        public static Dictionary<string, string> Copy(IEnumerable<string> SourcePaths, IEnumerable<string> DestinationPaths, bool Rename) {
            ShellFileOperation fo = new ShellFileOperation();
            fo.Operation = ShellFileOperation.FileOperations.FO_COPY;
            fo.ProgressTitle = "Copying Files...";
            fo.Destination = ShellFileOperation.StringArrayToMultiString(DestinationPaths);
            fo.Source = ShellFileOperation.StringArrayToMultiString(SourcePaths);

            // With FOF_MULTIDESTFILES, each destination path pairs with the source at the same
            // position instead of naming one target folder.
            fo.OperationFlags |= ShellFileOperation.FileOperationFlags.FOF_MULTIDESTFILES;

            if (Rename) {
                fo.OperationFlags |=
                    ShellFileOperation.FileOperationFlags.FOF_RENAMEONCOLLISION |
                    ShellFileOperation.FileOperationFlags.FOF_WANTMAPPINGHANDLE;
            }

            fo.DoOperation();
            return fo.Renamed;
        }

        /// <summary>
        /// FOF_SILENT is set, so the shell shows no progress dialog for the rename.
        /// </summary>
        public static void Rename(string OldPath, string NewPath) {
            ShellFileOperation fo = new ShellFileOperation();
            fo.Operation = ShellFileOperation.FileOperations.FO_RENAME;
            fo.ProgressTitle = "Copying Files...";
            fo.Source = OldPath + '\0' + '\0';
            fo.Destination = NewPath + '\0' + '\0';
            fo.OperationFlags |= ShellFileOperation.FileOperationFlags.FOF_SILENT;
            fo.DoOperation();
        }

        /// <summary>
        /// The single path is terminated as a one-entry list. No operation flags are added here.
        /// </summary>
        public static void Delete(string Source) {
            ShellFileOperation fo = new ShellFileOperation();
            fo.Operation = ShellFileOperation.FileOperations.FO_DELETE;
            fo.ProgressTitle = "Deleting...";
            fo.Source = Source + '\0' + '\0';
            fo.DoOperation();
        }
    }
    #endregion
}
