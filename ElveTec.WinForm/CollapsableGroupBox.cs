/*
 * A GroupBox that draws its own frame, caption and a small plus/minus toggle, and collapses to a
 * 20-pixel strip with its children hidden. Clicking the toggle or setting IsCollapsed calls
 * Collapse or Expand. These save or restore each child's Visible state, change Height and raise
 * Collapsed or Expanded; OnMove raises Moved. _FullHeight holds the expanded height and OnResize
 * updates it only while expanded, so shrinking to the strip does not overwrite it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace ElveTec.WinForm
{

    public class CollapsableGroupBox : GroupBox
    {

        #region "Properties"

        /// <summary>
        /// The toggle ends at y 13, so a 20-pixel strip still shows it and the caption.
        /// </summary>
        private const int CollapsedHeight = 20;

        /// <summary>
        /// Icons are built on first use and shared by every instance.
        /// </summary>
        private static Bitmap _PlusIcon;
        private static Bitmap PlusIcon
        {
            get
            {
                if (_PlusIcon == null)
                {
                    _PlusIcon = GeneratePlusIcon();
                }
                return _PlusIcon;
            }
        }
        private static Bitmap _MinusIcon;
        private static Bitmap MinusIcon
        {
            get
            {
                if (_MinusIcon == null)
                {
                    _MinusIcon = GenerateMinusIcon();
                }
                return _MinusIcon;
            }
        }

        #endregion

        #region "Events"

        public event EventHandler Collapsed;
        public event EventHandler Expanded;
        public event EventHandler Moved;

        #endregion

        #region "Dynamic Properties"

        /// <summary>
        /// Setting the state the box already has does nothing, because Collapse and Expand check
        /// the flag.
        /// </summary>
        [Localizable(true)]
        public bool IsCollapsed
        {
            get { return _Collapsed; }
            set
            {
                if (value)
                {
                    Collapse();
                }
                else
                {
                    Expand();
                }
            }
        }

        /// <summary>
        /// Changing this only takes effect on the next Expand. While the box is expanded, OnResize
        /// overwrites it with the real Height.
        /// </summary>
        [Localizable(true)]
        public int FullHeight
        {
            get { return _FullHeight; }
            set { _FullHeight = value; }
        }

        #endregion

        public CollapsableGroupBox()
        {
            // Starting expanded height until the first resize records the real one.
            _FullHeight = this.DefaultSize.Height;
        }

        #region "Collapse Control"

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // The whole client area is repainted, so the background is cleared first.
            g.Clear(this.BackColor);

            // The frame is drawn 6 pixels lower, and 6 pixels shorter, so its top edge runs through
            // the middle of the caption rather than above it and its bottom edge stays in view.
            Rectangle frameRectangle = new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y + 6, this.ClientRectangle.Width, this.ClientRectangle.Height - 6);

            GroupBoxRenderer.DrawGroupBox(g, frameRectangle, this.Enabled ? GroupBoxState.Normal : GroupBoxState.Disabled);

            if (!string.IsNullOrEmpty(this.Text))
            {
                // The caption starts past the toggle: with X 0 it is 0 + 11 + 10 = 21, and text 50
                // pixels wide gives an endPoint of 75.
                int startPoint = frameRectangle.X + _ToggleButton.Width + 10;
                int textWidth = (int)g.MeasureString(this.Text, this.Font).Width;
                int endPoint = startPoint + textWidth + 4;

                // A 3-pixel line in the back colour erases the frame's top edge behind the
                // caption.
                using (Pen p = new Pen(this.BackColor, 3))
                {
                    g.DrawLine(p, startPoint, frameRectangle.Y, endPoint, frameRectangle.Y);
                }

                using (Brush b = new SolidBrush(this.ForeColor))
                {
                    // Drawn at y 0, so the text straddles the frame's top edge at y 6.
                    g.DrawString(this.Text, this.Font, b, startPoint + 2, 0);
                }
            }

            // Plus shows while collapsed, meaning a click will expand.
            if (IsCollapsed)
            {
                g.DrawImage(PlusIcon, _ToggleButton);
            }
            else
            {
                g.DrawImage(MinusIcon, _ToggleButton);
            }
        }

        private static Bitmap GenerateMinusIcon()
        {
            // 11 by 11 to match _ToggleButton; the box runs from 1 to 9 and the bar sits on row 5.
            Bitmap minus = new Bitmap(11, 11);
            using (Graphics g = Graphics.FromImage(minus))
            {
                g.Clear(Color.White);

                //box
                g.DrawLine(Pens.Black, 1, 1, 9, 1);
                g.DrawLine(Pens.Black, 1, 1, 1, 9);
                g.DrawLine(Pens.Black, 1, 9, 9, 9);
                g.DrawLine(Pens.Black, 9, 1, 9, 9);

                //minus
                g.DrawLine(Pens.Black, 3, 5, 7, 5);
            }

            return minus;
        }

        /// <summary>
        /// The minus icon with a vertical bar added at column 5.
        /// </summary>
        private static Bitmap GeneratePlusIcon()
        {
            Bitmap plus = new Bitmap(11, 11);
            using (Graphics g = Graphics.FromImage(plus))
            {
                g.Clear(Color.White);

                //box
                g.DrawLine(Pens.Black, 1, 1, 9, 1);
                g.DrawLine(Pens.Black, 1, 1, 1, 9);
                g.DrawLine(Pens.Black, 1, 9, 9, 9);
                g.DrawLine(Pens.Black, 9, 1, 9, 9);

                //minus
                g.DrawLine(Pens.Black, 3, 5, 7, 5);

                //plus
                g.DrawLine(Pens.Black, 5, 3, 5, 7);
            }

            return plus;
        }

        /// <summary>
        /// Both the draw position and the click target, in client coordinates, shared by all
        /// instances.
        /// </summary>
        static Rectangle _ToggleButton = new Rectangle(5, 2, 11, 11);

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Relies on Collapse setting _Collapsed before changing Height, so the shrink to
            // CollapsedHeight is not recorded.
            if (!_Collapsed)
            {
                _FullHeight = this.Height;
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            // Clicks on the toggle are not passed to the base class, so the MouseClick event is
            // not raised for them.
            if (_ToggleButton.Contains(e.Location))
            {
                if (_Collapsed)
                {
                    Expand();
                }
                else
                {
                    Collapse();
                }
            }
            else
            {
                base.OnMouseClick(e);
            }
        }

        /// <summary>
        /// The flag is set before Height changes so OnResize keeps _FullHeight.
        /// </summary>
        public void Collapse()
        {
            if (!_Collapsed)
            {
                _Collapsed = true;

                // A new lookup is made on each collapse, holding each child's visibility as it was
                // before hiding.
                _VisibleLookup = new Dictionary<Control, bool>();

                foreach (Control ctrl in Controls)
                {
                    _VisibleLookup.Add(ctrl, ctrl.Visible);
                    ctrl.Visible = false;
                }

                this.Height = CollapsedHeight;

                RaiseCollapsed();
            }
        }

        public void Expand()
        {
            if (_Collapsed)
            {
                _Collapsed = false;

                foreach (Control ctrl in Controls)
                {
                    // Every child present now must have been present at the last Collapse; the
                    // indexer throws KeyNotFoundException for any other.
                    ctrl.Visible = _VisibleLookup[ctrl];
                }

                // The flag is already false, so the resulting OnResize records the same height
                // again.
                this.Height = _FullHeight;

                RaiseExpanded();
            }
        }

        private Dictionary<Control, bool> _VisibleLookup;

        #endregion

        private int _FullHeight;
        private bool _Collapsed;

        /// <summary>
        /// Raised after the base call so handlers see the new Bottom.
        /// </summary>
        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            RaiseMoved();
        }

        private void RaiseCollapsed()
        {
            if (Collapsed != null)
            {
                Collapsed(this, EventArgs.Empty);
            }
        }

        private void RaiseExpanded()
        {
            if (Expanded != null)
            {
                Expanded(this, EventArgs.Empty);
            }
        }

        private void RaiseMoved()
        {
            if(Moved != null)
            {
                Moved(this, EventArgs.Empty);
            }
        }

    }
}
