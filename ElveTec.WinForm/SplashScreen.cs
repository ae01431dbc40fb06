/*
 * A borderless, topmost, screen-centered splash window that shows an optional image above a
 * marquee progress bar. The constructor sizes the picture box to the image scaled by the given
 * factor. With no image, it hides the picture box and uses a 300-pixel width. It then places the
 * progress bar below and sizes the form around both with 12-pixel margins. Because the form has no
 * border, OnPaint draws its own two-pixel frame.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ElveTec.WinForm
{
    /// <summary>
    /// Simple Splash Screen
    /// </summary>
    public class SplashScreen : System.Windows.Forms.Form
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ProgressBar progScroll;
        private System.Windows.Forms.PictureBox picContainer;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.progScroll = new System.Windows.Forms.ProgressBar();
            this.picContainer = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picContainer)).BeginInit();
            this.SuspendLayout();
            // 
            // progScroll
            // 
            this.progScroll.BackColor = System.Drawing.Color.White;
            this.progScroll.Location = new System.Drawing.Point(12, 279);
            this.progScroll.MarqueeAnimationSpeed = 50;
            this.progScroll.Name = "progScroll";
            this.progScroll.Size = new System.Drawing.Size(566, 23);
            this.progScroll.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progScroll.TabIndex = 0;
            // 
            // picContainer
            // 
            this.picContainer.BackColor = System.Drawing.Color.White;
            this.picContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.picContainer.Location = new System.Drawing.Point(12, 12);
            this.picContainer.Name = "picContainer";
            this.picContainer.Size = new System.Drawing.Size(566, 261);
            this.picContainer.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picContainer.TabIndex = 1;
            this.picContainer.TabStop = false;
            // 
            // SplashScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.SteelBlue;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(590, 314);
            this.Controls.Add(this.picContainer);
            this.Controls.Add(this.progScroll);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SplashScreen";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.picContainer)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        public SplashScreen(Image SplashImage, float Scale)
        {
            InitializeComponent();

            // Setup controls
            if (SplashImage != null)
            {
                // Example: a 400x200 image at Scale 1.5 gives a 600x300 box, so the bar is 600
                // wide at Top 317 and the form is 624 by 352; the int cast truncates fractions.
                this.picContainer.Width = (int)(SplashImage.Width * Scale);
                this.picContainer.Height = (int)(SplashImage.Height * Scale);
                this.picContainer.Image = SplashImage;
            }
            else
            {
                this.picContainer.Width = 300;
                this.picContainer.Height = 0;
                // Zero height plus Top moved up 5 puts Bottom at 7, so the bar lands at 12,
                // matching the top margin; the form is then 324 by 47.
                this.picContainer.Top -= 5;
                this.picContainer.Visible = false;
            }
            this.progScroll.Width = this.picContainer.Width;
            this.progScroll.Top = this.picContainer.Bottom + 5;

            // Setup self
            this.Width = this.picContainer.Width + 24;
            this.Height = this.progScroll.Bottom + 12;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The four black lines trace the form's outer edge, and the four gray lines sit one
            // pixel inside it.
            e.Graphics.DrawLine(System.Drawing.Pens.Black, new Point(0, 0), new Point(0, Height - 1));
            e.Graphics.DrawLine(System.Drawing.Pens.Black, new Point(0, 0), new Point(Width - 1, 0));
            e.Graphics.DrawLine(System.Drawing.Pens.Black, new Point(Width - 1, Height - 1), new Point(0, Height - 1));
            e.Graphics.DrawLine(System.Drawing.Pens.Black, new Point(Width - 1, Height - 1), new Point(Width - 1, 0));
            e.Graphics.DrawLine(System.Drawing.Pens.Gray, new Point(1, 1), new Point(1, Height - 2));
            e.Graphics.DrawLine(System.Drawing.Pens.Gray, new Point(1, 1), new Point(Width - 2, 1));
            e.Graphics.DrawLine(System.Drawing.Pens.Gray, new Point(Width - 2, Height - 2), new Point(1, Height - 2));
            e.Graphics.DrawLine(System.Drawing.Pens.Gray, new Point(Width - 2, Height - 2), new Point(Width - 2, 1));
        }
    }
}
