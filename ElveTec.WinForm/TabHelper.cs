using System.Drawing;
using System.Windows.Forms;
using ElveTec.Utility;

namespace ElveTec.WinForm {
    public static class TabHelper {
        #region methods

        /// <summary>
        /// Needs at least one page; an empty TabPages throws here.
        /// </summary>
        public static void HideTabs(TabControl TabContainer) {
            // Note: Total hack, clipping is not smooth

            // Use first tab as the guide for how big it should actually be
            TabPage P = TabContainer.TabPages[0];
            // The page rectangle leaves out the header strip, so clipping to it hides the tabs.
            Rectangle R = new Rectangle(P.Left, P.Top, P.Width, P.Height);
            // Clip everything outside of the rectangle
            TabContainer.Region = new Region(R);
        }
        #endregion
    }
}
