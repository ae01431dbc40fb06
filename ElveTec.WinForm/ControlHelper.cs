/*
 * Turns ControlStyles on or off for any control by calling its protected SetStyle and UpdateStyles
 * through reflection, so outside code can change styles without subclassing. DoubleBuffer is a
 * preset that enables user painting with double buffering.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace ElveTec.WinForm
{
    public static class ControlHelper
    {

        public static void DoubleBuffer(Control Ctrl)
        {
            // AllPaintingInWmPaint and the buffering flags take effect only together with
            // UserPaint, which is why it is included.
            ControlStyles styles = ControlStyles.UserPaint |
                                   ControlStyles.AllPaintingInWmPaint |
                                   ControlStyles.DoubleBuffer |
                                   ControlStyles.OptimizedDoubleBuffer;
                                   

            SetStyles(Ctrl, styles);
        }

        public static void SetStyles(Control Ctrl, ControlStyles Styles)
        {
            Type type = Ctrl.GetType();

            // NonPublic lookup finds the protected members inherited from Control, and the exact
            // parameter types select the (ControlStyles, bool) overload.
            MethodInfo setStyle = type.GetMethod("SetStyle", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(ControlStyles), typeof(bool) }, null);
            MethodInfo updateStyles = type.GetMethod("UpdateStyles", BindingFlags.NonPublic | BindingFlags.Instance);

            // SetStyle only changes the flags; UpdateStyles applies them to the control's window.
            setStyle.Invoke(Ctrl, new object[] { Styles, true });
            updateStyles.Invoke(Ctrl, null);
        }

        public static void UnsetStyles(Control Ctrl, ControlStyles Styles)
        {
            Type type = Ctrl.GetType();

            MethodInfo setStyle = type.GetMethod("SetStyle", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(ControlStyles), typeof(bool) }, null);
            MethodInfo updateStyles = type.GetMethod("UpdateStyles", BindingFlags.NonPublic | BindingFlags.Instance);

            setStyle.Invoke(Ctrl, new object[] { Styles, false });
            updateStyles.Invoke(Ctrl, null);
        }

    }
}
