using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace ElveTec.WinForm {
    public static class DrawingHelper {
        // Make a string path that can be manipulated, draw one of them for outlining.
        public static GraphicsPath GetStringPath(string S, Font F, Graphics G, Rectangle R) {
            return GetStringPath(S, F, G, R, StringAlignment.Center, StringAlignment.Center);
        }

        /// <summary>
        /// Builds the text as a path so it can be filled and outlined separately.
        /// </summary>
        public static GraphicsPath GetStringPath(string S, Font F, Graphics G,
                                    Rectangle R, StringAlignment Vertical, StringAlignment Horizontal) {
            // Make sure it has content
            S = S ?? string.Empty;

            // Lookup fonts, and dpi information
            float EmSize = (G.DpiY * F.SizeInPoints) / 72;

            // GenericTypographic drops the extra padding, so the path matches the glyphs tightly; a
            // copy is changed below, so the shared format keeps its own settings.
            StringFormat SF = new StringFormat(StringFormat.GenericTypographic);

            // Ignore the auto fitting when computing the drawing position
            SF.FormatFlags = StringFormatFlags.NoClip;

            // Set the incoming settings
            SF.LineAlignment = Vertical;
            SF.Alignment = Horizontal;

            GraphicsPath GP = new GraphicsPath();
            // Build it
            GP.AddString(S, F.FontFamily, (Int32)F.Style, (int)EmSize, R, SF);
            SF.Dispose();
            return GP;
        }
    }
}
