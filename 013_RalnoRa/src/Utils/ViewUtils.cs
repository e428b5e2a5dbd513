using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Screen-size scaling of the touch screens' measures, which are given for a 1024x768 screen
    /// (the program sets the real screen size at start), and picture thumbnails.
    /// </summary>
    public static class ViewUtils
    {
        public const int BaseWidth = 1024;
        public const int BaseHeight = 768;

        /// <summary>Width of the screen in use, in pixels.</summary>
        public static int ScreenWidth { get; set; } = BaseWidth;

        public static int ScreenHeight { get; set; } = BaseHeight;

        /// <summary>Largest side of a thumbnail, in pixels.</summary>
        public const int ThumbnailSize = 128;

        /// <summary>How much wider the screen in use is than the base one (0 when it is the base width).</summary>
        public static double scaleSizeWidth
        {
            get { return (double)ScreenWidth / BaseWidth - 1; }
        }

        /// <summary>How much taller the screen in use is than the base one (0 when it is the base height).</summary>
        public static double scaleSizeHeight
        {
            get { return (double)ScreenHeight / BaseHeight - 1; }
        }

        /// <summary>A horizontal measure for the screen in use (also as <c>value.scale()</c>).</summary>
        public static int scale(this int value)
        {
            return (int)Math.Round(value * (double)ScreenWidth / BaseWidth);
        }

        /// <summary>A vertical measure for the screen in use.</summary>
        public static int scaleHeight(this int value)
        {
            return (int)Math.Round(value * (double)ScreenHeight / BaseHeight);
        }

        public static int Scale(this int value)
        {
            return scale(value);
        }

        public static int ScaleHeight(this int value)
        {
            return scaleHeight(value);
        }

        /// <summary>A horizontal measure of the screen in use back in base (1024 wide) pixels.</summary>
        public static int scaleBase(int value)
        {
            return (int)Math.Round(value * (double)BaseWidth / ScreenWidth);
        }

        /// <summary>A vertical measure of the screen in use back in base (768 high) pixels.</summary>
        public static int scaleBaseHeight(int value)
        {
            return (int)Math.Round(value * (double)BaseHeight / ScreenHeight);
        }

        /// <summary>
        /// The picture shrunk (never enlarged) to fit <see cref="ThumbnailSize"/>, keeping its
        /// proportions, as a PNG resource.
        /// </summary>
        public static Resource<byte[]> CreateThumbnailFromBitmap(Bitmap picture)
        {
            double ratio = Math.Min(1.0, (double)ThumbnailSize / Math.Max(picture.Width, picture.Height));
            int width = Math.Max(1, (int)Math.Round(picture.Width * ratio));
            int height = Math.Max(1, (int)Math.Round(picture.Height * ratio));

            using (var thumbnail = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(thumbnail))
            using (var stream = new MemoryStream())
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(picture, 0, 0, width, height);
                thumbnail.Save(stream, ImageFormat.Png);
                return new Resource<byte[]> { Id = Guid.Empty, Content = stream.ToArray() };
            }
        }
    }
}
