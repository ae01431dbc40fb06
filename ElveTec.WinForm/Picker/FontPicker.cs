/*
 * Describes the current font as text and lets the user pick another through a FontDialog. The base
 * change notification is raised only when the dialog returns OK; setting Value refreshes the text
 * without notifying.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ElveTec.WinForm.Picker {
    public sealed class FontPicker : PickerBase {
        #region palette

        // Local Members
        private Font _Font;
        private FontDialog _Dialog;

        // Public Properties
        public Font Value {
            get { return _Font; }
            set {
                _Font = value;
                UpdateFont();
            }
        }

        #endregion

        #region constructor

        public FontPicker()
            : base() {

            // Local
            _Font = Control.DefaultFont;
            _Dialog = new FontDialog();

            // Initialize
            UpdateFont();
        }

        #endregion

        #region methods

        private void UpdateFont() {
            _Description.Text = string.Format("{0}, {1}pt", _Font.Name, _Font.SizeInPoints);

            // Regular adds nothing; other styles append their flag names, so a 9pt bold italic
            // font reads "<name>, 9pt, Bold, Italic".
            if (_Font.Style != FontStyle.Regular)
                _Description.Text += string.Format(", {0}", _Font.Style);
        }

        protected override void Modify_Click(object sender, EventArgs e) {
            // Seeding the dialog opens it on the current font; on Cancel the value is kept.
            _Dialog.Font = _Font;

            if (_Dialog.ShowDialog() == DialogResult.OK) {
                _Font = _Dialog.Font;
                UpdateFont();
                RaiseValueChanged();
            }
        }

        #endregion

    }
}
