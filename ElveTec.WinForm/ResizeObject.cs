using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ElveTec.WinForm {
    /// <summary>
    /// Scales every child of a control in proportion to the control's size at construction;
    /// controls added later are not in the lookup and would throw on resize.
    /// </summary>
    public class ResizeObject {
        // Local members
        private class ControlData {
            #region Palatte
            private Size _OrigSize;
            private Point _OrigPoint;
            private Font _OrigFont;
            public Size OrigSize { get { return _OrigSize; } }
            public Point OrigPoint { get { return _OrigPoint; } }
            public Font OrigFont { get { return _OrigFont; } }
            #endregion

            #region Constructor
            public ControlData(Control Ctrl) {
                // Sizes, points and the cloned font are the baseline every later scale starts
                // from, so rounding never builds up over repeated resizes.
                _OrigSize = new Size(Ctrl.Size.Width, Ctrl.Size.Height);
                _OrigPoint = new Point(Ctrl.Location.X, Ctrl.Location.Y);
                // Note: Get a copy of the orginal font, otherwise we are just holding a
                // reference to what gets resized later.
                _OrigFont = (Font)Ctrl.Font.Clone();
            }
            #endregion
        }

        private Control _Target;
        private Dictionary<Control, ControlData> _Lookup;
        private double _DiffWidth;
        private double _DiffHeight;

        #region constructor
        public ResizeObject(Control Target) {

            _Lookup = new Dictionary<Control, ControlData>();
            _Target = Target;
            _DiffWidth = 1;
            _DiffHeight = 1;

            // Store orginal data
            AddControl(Target);

            // Get notified
            Target.Resize += new EventHandler(Target_Resize);
        }

        private void AddControl(Control Ctrl) {
            // Add throws on a duplicate, so a control can be recorded only once.
            _Lookup.Add(Ctrl, new ControlData(Ctrl));

            foreach (Control C in Ctrl.Controls) {
                AddControl(C);
            }
        }
        #endregion

        private void Target_Resize(object sender, EventArgs e) {
            
            _Target.SuspendLayout();

            // Compute resize values
            _DiffWidth = (double)_Target.Width / _Lookup[_Target].OrigSize.Width;
            _DiffHeight = (double)_Target.Height / _Lookup[_Target].OrigSize.Height;
            
            ResizeControl(_Target);

            _Target.ResumeLayout();
        }

        private void ResizeControl(Control Ctrl) {
            // skip the target control
            if (Ctrl != _Target) {
                // Get control's original info
                ControlData Data = _Lookup[Ctrl];

                // Truncating to int may shrink by up to one pixel at each step.
                Ctrl.Size = new Size((int)(Data.OrigSize.Width * _DiffWidth),
                                     (int)(Data.OrigSize.Height * _DiffHeight));

                Ctrl.Location = new Point((int)(Data.OrigPoint.X * _DiffWidth),
                                            (int)(Data.OrigPoint.Y * _DiffHeight));

                // Fonts follow the vertical ratio only, so a wider window does not enlarge text; with
                // no height left the font keeps its size, as a font can't be sized 0.
                if (_DiffHeight > 0)
                    Ctrl.Font = new Font(Data.OrigFont.FontFamily,
                                         (float)(Data.OrigFont.Size * _DiffHeight), Data.OrigFont.Style);
            }
            // Process children
            foreach (Control C in Ctrl.Controls) {
                ResizeControl(C);
            }
        }
    }
}
