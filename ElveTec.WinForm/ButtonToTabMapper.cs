using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ElveTec.WinForm {
    /// <summary>
    /// Makes plain buttons act as tab headers: clicking one shows its page and marks it pressed
    /// while all others look normal.
    /// </summary>
    public sealed class ButtonToTabMapper {
        #region Local Members

        private Dictionary<Button, TabPage> _Lookup;
        private TabControl _Container;
        private int _BorderSize;
        private Color _BackColorSelected;
        private Color _BackColorUnSelected;

        public int BorderSize { get { return _BorderSize; } set { _BorderSize = value; } }
        public Color BackColorSelected { get { return _BackColorSelected; } set { _BackColorSelected = value; } }
        public Color BackColorUnSelected { get { return _BackColorUnSelected; } set { _BackColorUnSelected = value; } }

        #endregion

        #region constructor

        public ButtonToTabMapper(TabControl Container) {
            _Container = Container;
            _Lookup = new Dictionary<Button, TabPage>();
            _BorderSize = 2;
            // Names of system colours, so the look follows the Windows theme.
            _BackColorSelected = Color.FromName("ButtonShadow");
            _BackColorUnSelected = Color.FromName("Control");

            // Hiding the tabs needs a page already in the container.
            TabHelper.HideTabs(Container);

            // The clip region is fixed in size, so it is rebuilt whenever the container resizes.
            Container.Resize += new EventHandler(Container_Resize);
        }

        private void Container_Resize(object sender, EventArgs e) {
            TabControl Ctrl = (TabControl)sender;
            TabHelper.HideTabs(Ctrl);
        }
        #endregion

        #region methods

        public void Add(Button Btn, TabPage Tab) {
            // Throws if the same button is added twice.
            _Lookup.Add(Btn, Tab);
            // Wire the buttn's click event so we can call the data structure and update all the tabs
            Btn.Click += new EventHandler(Btn_Click);
            // Only takes effect while the button is flat, i.e. when selected.
            Btn.FlatAppearance.BorderSize = _BorderSize;
            
            // Auto Select the first one, so we don't have to call it from user code
            if (_Lookup.Count == 1)
                Btn_Click(Btn, null);
        }

        /// <summary>
        /// Every button is restyled on each click, so exactly one looks pressed.
        /// </summary>
        private void Btn_Click(object sender, EventArgs e) {
            // Loop over all the stored controls
            foreach (var Pair in _Lookup) {
                // If the one we are currently iterating, was the one that was clicked
                // Note: We know this because the user gives their own reference tot he actial square button and the tabpage
                if (sender == Pair.Key) {
                    // Setup a dark press down state.
                    Pair.Key.FlatStyle = FlatStyle.Flat;
                    Pair.Key.BackColor = _BackColorSelected;
                    // Show this tabs controls
                    _Container.SelectedTab = Pair.Value;
                } else {
                    // Setup system default button look
                    Pair.Key.FlatStyle = FlatStyle.Standard;
                    Pair.Key.BackColor = _BackColorUnSelected;
                }
            }
        }
        #endregion
    }

}
