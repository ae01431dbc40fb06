/*
 * Shows a color as a bordered swatch label beside a text description, and lets the user choose
 * another color through a ColorDialog. The base change notification is raised only when the dialog
 * returns OK. Setting Value refreshes both the swatch and the text without notifying.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ElveTec.WinForm.Picker {
    public sealed class ColorPicker : PickerBase {
        // Local Data
        private Color _Color;
        private ColorDialog _Dialog;
        private Label _ColorLBL;

        // Public Properties
        public Color Value {
            get { return _Color; }
            set {
                _Color = value;
                UpdateColor();
            }
        }

        #region constructor

        public ColorPicker()
            : base() {
            // Local
            _Color = Control.DefaultBackColor;
            _Dialog = new ColorDialog();

            // Must run before UpdateColor, which writes to the swatch label created here.
            InitializeComponent();

            // Initialize
            UpdateColor();
        }

        #endregion

        #region methods

        private void InitializeComponent() {
            _ColorLBL = new Label();
            _ColorLBL.AutoSize = false;
            _ColorLBL.BorderStyle = BorderStyle.FixedSingle;
            _ColorLBL.Location = new Point(8, 3);
            _ColorLBL.BackColor = _Color;

            Controls.Add(_ColorLBL);

            _Description.Left += 30;
        }

        private void UpdateColor() {
            _ColorLBL.BackColor = _Color;

            // Known colors show their name; others show their components, so 255,128,0 reads
            // "R:255, G:128, B:0".
            if (_Color.IsKnownColor) {
                _Description.Text = _Color.Name;
            } else
                _Description.Text = string.Format("R:{0}, G:{1}, B:{2}", _Color.R, _Color.G, _Color.B);
        }

        protected override void Modify_Click(object sender, EventArgs e) {
            _Dialog.Color = _Color;

            if (_Dialog.ShowDialog() == DialogResult.OK) {
                _Color = _Dialog.Color;
                UpdateColor();
                RaiseValueChanged();
            }
        }
        #endregion

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);

            // Takes back the same 30 pixels the description was shifted right at creation; the
            // swatch keeps 3-pixel margins above and below.
            _Description.Width -= 30;
            _ColorLBL.Size = new Size(28, Height - 6);
        }
    }
}
