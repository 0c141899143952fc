// Stand-in for StedySoft.SenseSDK.DrawingCE, the SenseSDK's drawing helpers: screen resolution, the
// list colours, the paint interface of Sense forms, and (in SenseAPIs) the painting the list items share.
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Drawing;

namespace StedySoft.SenseSDK.DrawingCE
{
    public static class Resolution
    {
        /// <summary>True when the screen is at least VGA (480 pixels on its shorter side).</summary>
        public static bool ScreenIsVGA
        {
            get
            {
                Rectangle screen = Screen.PrimaryScreen.Bounds;
                return Math.Min(screen.Width, screen.Height) >= 480;
            }
        }
    }

    public static class SenseColors
    {
        public static Color List_Background
        {
            get { return Color.FromArgb(245, 245, 245); }
        }
    }

    /// <summary>A form whose painting Sense controls can call to draw behind themselves.</summary>
    public interface IPaintControl
    {
        void InvokePaint(PaintEventArgs e);
        void InvokePaintBackground(PaintEventArgs e);
    }
}

namespace StedySoft.SenseSDK.DrawingCE.SenseAPIs
{
    /// <summary>Painting shared by the list items.</summary>
    internal static class Painter
    {
        /// <summary>Draws an Image or a decoded IImage scaled into the box, keeping its aspect ratio.</summary>
        internal static void DrawThumbnail(Graphics g, object thumbnail, Rectangle box)
        {
            Image image = thumbnail as Image;
            if (thumbnail is DecodedImage)
            {
                image = ((DecodedImage)thumbnail).Bitmap;
            }
            if (image == null || image.Width == 0 || image.Height == 0)
            {
                return;
            }
            float scale = Math.Min((float)box.Width / image.Width, (float)box.Height / image.Height);
            int w = (int)(image.Width * scale);
            int h = (int)(image.Height * scale);
            g.DrawImage(image, box.X + (box.Width - w) / 2, box.Y + (box.Height - h) / 2, w, h);
        }

        /// <summary>Draws text in the box with the given horizontal alignment, cut with an ellipsis.</summary>
        internal static void DrawText(Graphics g, string text, Font font, Color color, Rectangle box, StringAlignment alignment)
        {
            using (StringFormat format = new StringFormat())
            using (SolidBrush brush = new SolidBrush(color))
            {
                format.Alignment = alignment;
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                g.DrawString(text ?? "", font, brush, box, format);
            }
        }
    }
}
