using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ElveTec.WinForm {
    /// <summary>
    /// Lets a right click select the node under the pointer, show the context menu and start a
    /// drag, without the stray selection a focus change would cause.
    /// </summary>
    public class TreeViewEx : TreeView {
        #region constants

        // Known constant message IDs
        private const int WM_SETFOCUS = 7;
        private const int WM_RBUTTONDOWN = 0x204;
        private const int WM_RBUTTONUP = 0x205;

        #endregion

        #region custom properties

        private System.Drawing.Point _MouseDown;
        private bool _CancelSelect;

        #endregion

        #region overriden methods

        /// <summary>
        /// A pending cancel blocks one selection and is then cleared.
        /// </summary>
        protected override void OnBeforeSelect(TreeViewCancelEventArgs e) {
            if (_CancelSelect) {
                _CancelSelect = false;
                e.Cancel = true;
            } else
                base.OnBeforeSelect(e);
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Right)
                _MouseDown = e.Location;

            // Reset the select cancellation
            _CancelSelect = false;

            // Clicking blank space clears the selection, since GetNodeAt gives null there.
            SelectedNode = GetNodeAt(e.Location);
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            // Show the context menu on right click
            if (e.Button == MouseButtons.Right && ContextMenuStrip != null)
                ContextMenuStrip.Show(this, e.Location);
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            // A right-button drag starts only once the pointer leaves the system drag box around
            // the press point, and only while the right button is still down (a queued move can
            // arrive after the release).
            if (e.Button == MouseButtons.Right && Control.MouseButtons == MouseButtons.Right && SelectedNode != null) {
                int Xdiff = Math.Abs(e.X - _MouseDown.X);
                int Ydiff = Math.Abs(e.Y - _MouseDown.Y);
                if ((Xdiff > SystemInformation.DragSize.Width) ||
                    (Ydiff > SystemInformation.DragSize.Height))
                    OnItemDrag(new ItemDragEventArgs(MouseButtons.Right, SelectedNode));
            }
        }
        #endregion

        // Gets the node the mouse is over
        public TreeNode GetNodeAt(Point Location) {
            TreeViewHitTestInfo Test = HitTest(Location);
            // Only hits on the node's image, label or expander count, not the empty row beside it.
            if (Test.Location
                == TreeViewHitTestLocations.Image ||
                Test.Location
                == TreeViewHitTestLocations.Label ||
                Test.Location
                == TreeViewHitTestLocations.PlusMinus)
                return Test.Node;
            return null;
        }

        #region wndproc

        protected override void WndProc(ref Message m) {
            switch (m.Msg) {
                // Cancel any select events if the focus shifted to this control
                case WM_SETFOCUS:
                    // The default handling of focus selects a node; the flag suppresses that one
                    // selection.
                    _CancelSelect = true; // Cancel Select events from now till end of user click
                    base.WndProc(ref m); // don't trash the rest of the focus events
                    break;
                case WM_RBUTTONDOWN: // Appliaction were notified right mouse button down
                    // Focus first so the focus message's cancel is spent before our own selection
                    // is made.
                    Focus(); // Set Focus
                    // Not passing the message to the base stops the native right-click handling.
                    OnMouseDown(GetArgs(m.LParam.ToInt32()));
                    break; // eat up message so the treeview doesn't go nuts and select control
                case WM_RBUTTONUP: // Notified right mouse up
                    OnMouseUp(GetArgs(m.LParam.ToInt32()));
                    break; // don't let the treeview see this message or it'll go nuts and select control
                // Pass along the other messages
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        private MouseEventArgs GetArgs(int LParam) {
            // Simulate Mouse Event
            return new MouseEventArgs(
                System.Windows.Forms.MouseButtons.Right, 1, (Int16)LParam, (Int16)(LParam >> 16), 0);
        }

        #endregion
    }
}
