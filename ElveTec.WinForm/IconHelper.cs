using System;
using System.Drawing;

namespace ElveTec.WinForm
{
    /// <summary>
    /// Folder and file icons for image lists, drawn here as plain glyphs (as CollapsableGroupBox
    /// draws its toggle icons), so no shell is needed. Each file extension gets its own tint.
    /// </summary>
    public static class IconHelper
    {
        public enum IconSize
        {
            Small,
            Large
        }

        public enum FolderType
        {
            Open,
            Closed
        }

        private static int Pixels(IconSize Size)
        {
            return Size == IconSize.Small ? 16 : 32;
        }

        public static Bitmap GetFolderIcon(IconSize Size, FolderType Folder)
        {
            int s = Pixels(Size);
            Bitmap icon = new Bitmap(s, s);
            using (Graphics g = Graphics.FromImage(icon))
            {
                //tab and body
                Rectangle body = new Rectangle(0, s / 4, s - 1, s * 5 / 8);
                g.FillRectangle(Brushes.Goldenrod, 0, s / 8, s / 2, s / 4);
                g.FillRectangle(Brushes.Gold, body);
                g.DrawRectangle(Pens.DarkGoldenrod, body);

                //open flap
                if (Folder == FolderType.Open)
                {
                    Point[] flap = { new Point(s / 4, s / 2), new Point(s - 1, s / 2), new Point(s * 3 / 4, body.Bottom), new Point(0, body.Bottom) };
                    g.FillPolygon(Brushes.LightYellow, flap);
                    g.DrawPolygon(Pens.DarkGoldenrod, flap);
                }
            }

            return icon;
        }

        /// <summary>
        /// A page tinted by the file's extension; with LinkOverlay a small arrow marks a shortcut.
        /// </summary>
        public static Bitmap GetFileIcon(string FileName, IconSize Size, bool LinkOverlay)
        {
            int s = Pixels(Size);
            int hash = System.IO.Path.GetExtension(FileName).ToUpperInvariant().GetHashCode();
            Color tint = Color.FromArgb(160 + (hash & 0x5F), 160 + ((hash >> 8) & 0x5F), 160 + ((hash >> 16) & 0x5F));

            Bitmap icon = new Bitmap(s, s);
            using (Graphics g = Graphics.FromImage(icon))
            using (Brush page = new SolidBrush(tint))
            {
                //page with a folded corner
                Point[] outline = { new Point(s / 8, 0), new Point(s * 5 / 8, 0), new Point(s * 7 / 8, s / 4), new Point(s * 7 / 8, s - 1), new Point(s / 8, s - 1) };
                g.FillPolygon(page, outline);
                g.DrawPolygon(Pens.Black, outline);
                g.DrawLine(Pens.Black, s * 5 / 8, 0, s * 5 / 8, s / 4);
                g.DrawLine(Pens.Black, s * 5 / 8, s / 4, s * 7 / 8, s / 4);

                if (LinkOverlay)
                {
                    g.FillRectangle(Brushes.White, 0, s / 2, s / 2, s / 2 - 1);
                    g.DrawRectangle(Pens.Black, 0, s / 2, s / 2, s / 2 - 1);
                    g.DrawLine(Pens.Blue, s / 8, s - 3, s * 3 / 8, s / 2 + 2);
                }
            }

            return icon;
        }
    }
}
