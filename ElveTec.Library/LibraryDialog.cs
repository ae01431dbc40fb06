/*
 * Wraps one dlgLibrary form in a Component so it can be configured like a standard dialog. Each
 * property reads and writes straight through to that form, and the show methods forward to its
 * ShowOpen and ShowSave.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace ElveTec.Library {
    public sealed class LibraryDialog : Component {

        /// <summary>
        /// Created once per component, so values set here carry over between successive show calls.
        /// </summary>
        private dlgLibrary _Dialog;

        public LibraryDialog() {
            _Dialog = new dlgLibrary(string.Empty);
        }

        public string FileName {
            get { return _Dialog.FileName; }
            set { _Dialog.FileName = value; }
        }

        public bool Relative { 
            get { return _Dialog.Relative; }
            set { _Dialog.Relative = value; }
        }

        public string Filter {
            get { return _Dialog.Filter; }
            set { _Dialog.Filter = value; }
        }

        public string Title {
            // Title is stored as the form's Text rather than a separate field.
            get { return _Dialog.Text; }
            set { _Dialog.Text = value; }
        }

        public string Library {
            get { return _Dialog.Library; }
            set { _Dialog.Library = value; }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // The wrapped form is released only on the explicit dispose path.
                _Dialog.Dispose();
            }
            base.Dispose(disposing);
        }

        public DialogResult ShowOpen() {
            // Passes null as the file name to the form.
            return ShowOpen(null);
        }

        public DialogResult ShowOpen(string FileName) {
            return _Dialog.ShowOpen(FileName);
        }

        public DialogResult ShowSave() {
            return ShowSave(null);
        }

        public DialogResult ShowSave(string FileName) {
            return _Dialog.ShowSave(FileName);
        }
    }
}
