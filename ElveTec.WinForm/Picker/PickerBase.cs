/*
 * A base control for pickers: a sunken white box showing a description label with a "..." button
 * at its right edge. Clicking the button or double-clicking the control calls the virtual
 * Modify_Click, which subclasses override to change the value and then call RaiseValueChanged to
 * notify ValueChanged subscribers. OnResize lays out the button and label from the current size. A
 * nested designer adds the label's text baseline as a snap line, so the picker can be aligned with
 * other text in the designer.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using System.ComponentModel.Design;

namespace ElveTec.WinForm.Picker
{
    [ Designer(typeof(PickerBaseDesigner)) ]
    [ DefaultEvent("ValueChanged") ]
    public abstract class PickerBase : ContainerControl
    {
        #region Public Events

        public event EventHandler ValueChanged;
        #endregion

        protected Button _Modify;
        protected Label _Description;

        public PickerBase()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Repaints the whole control on each resize, so the border and white fill are redrawn
            // at the new size and not only in newly exposed areas.
            SetStyle(ControlStyles.ResizeRedraw, true);
            UpdateStyles();
        }

    
        #region Windows Form Designer generated code
    
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            _Modify = new Button();
            _Modify.Text = "...";
            _Modify.Click += new EventHandler(Modify_Click);
            ControlHelper.UnsetStyles(_Modify, ControlStyles.Selectable);
            Controls.Add(_Modify);

            _Description = new Label();
            _Description.AutoSize = false;
            _Description.Location = new Point(8, 2);
            _Description.TextAlign = ContentAlignment.MiddleLeft;
            _Description.BackColor = Color.White;
            Controls.Add(_Description);
        }
        #endregion

        protected virtual void Modify_Click(object sender, EventArgs e)
        {
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Example: with Height 24 the button is 34 by 20 at x = Width-36, y = 2, and the label
            // is Width-44 wide; starting at x = 8, the label ends exactly at the button's left
            // edge.
            _Modify.Size = new Size((Height * 3) / 2 - 2, Height - 4);
            _Modify.Location = new Point(Width - _Modify.Width - 2, 2);
            _Description.Size = new Size(Width - _Modify.Width - 10, Height - 4);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken, Border3DSide.All);
            // Fills only inside the 2-pixel sunken border drawn just before, so the border stays
            // visible.
            e.Graphics.FillRectangle(Brushes.White, new Rectangle(2, 2, Width - 4, Height - 4));
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            // Passes null sender and null args, so overrides must not rely on either.
            Modify_Click(null, null);
        }

        protected void RaiseValueChanged()
        {   // will raise the change event passing the owner (User Control) as an argument
            // The delegate is null when nothing has subscribed.
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }


        private class PickerBaseDesigner : ControlDesigner
        {
            public override IList SnapLines
            {
                get
                {
                    // Get the normal snap lines
                    IList Lines = base.SnapLines;

                    // Retrieve the host control
                    PickerBase cntrl = Control as PickerBase;
                    if (cntrl == null)
                        return Lines;

                    // Use the designer for the label
                    IDesigner D = TypeDescriptor.CreateDesigner(cntrl._Description, typeof(IDesigner));
                    if (D == null)
                        return Lines;

                    // Retrieve the label's snap lines
                    D.Initialize(cntrl._Description);
                    using (D)
                    {
                        if (!(D is ControlDesigner))
                            return Lines;

                        foreach (SnapLine S in ((ControlDesigner)D).SnapLines)
                        {
                            if (S.SnapLineType == SnapLineType.Baseline)
                            {
                                // Converts the label's baseline into the picker's coordinates by
                                // adding the label's Top (2); only the first baseline found is
                                // added.
                                Lines.Add(new SnapLine(SnapLineType.Baseline, S.Offset + cntrl._Description.Top, S.Filter, S.Priority));
                                break;
                            }
                        }
                    }

                    return Lines;
                }
            }
        }
    }
}
