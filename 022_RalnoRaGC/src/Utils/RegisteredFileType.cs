/*
 * Turns a file extension into a WPF ImageSource using the icon the shell's system image list gives
 * for it, and caches the result per extension. Icons are looked up by a made-up file name built
 * from the extension. Each icon is converted from a GDI+ bitmap through a GDI handle into a
 * BitmapSource. loadJumbo and the two resize helpers produce framed 256x256 or 200x200 bitmaps
 * from the same image list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RalnoRa.GC.Utils
{
    public static class RegisteredFileType
    {
        private const string DirectoryName = "ExtensionFileIcons";

        /// <summary>
        /// Created on first use; keys are the extension exactly as passed, so ".PDF" and ".pdf" get
        /// separate entries even though both do the same lookup.
        /// </summary>
        static Dictionary<string, ImageSource> DIC_ICONS;

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public static ImageSource GetIconByExtension(string extension)
        {
            if (DIC_ICONS == null)
            {
                DIC_ICONS = new Dictionary<string, ImageSource>();
            }

            if (!DIC_ICONS.ContainsKey(extension))
            {
                DIC_ICONS.Add(extension, GetIcon(extension));
            }

            return DIC_ICONS[extension];

        }

        private static ImageSource GetIcon(string extension)
        {
            // Example: ".PDF" becomes the lookup name "aaa.pdf"; a null extension throws here.
            return loadExtraLarge("aaa" + extension.ToLower());
        }

        private static Dictionary<string, ImageSource> iconDic = new Dictionary<string, ImageSource>();

        // The system image list used to look up the icons
        private static SysImageList _imgList = new SysImageList(SysImageListSize.extraLargeIcons);

        private static BitmapSource loadExtraLarge(string lookup)
        {
            _imgList.ImageListSize = SysImageListSize.extraLargeIcons;
            return loadBitmap(_imgList.Icon(_imgList.IconIndex(lookup, false)).ToBitmap());
        }

        private static BitmapSource loadBitmap(System.Drawing.Bitmap source)
        {
            // GetHbitmap creates a GDI bitmap handle that garbage collection does not free; the
            // finally releases it with DeleteObject once the BitmapSource has been created, even
            // if creation throws.
            IntPtr hBitmap = source.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Returns a 256x256 bitmap. On OS major version 6 or higher it asks for the jumbo list,
        /// otherwise for extra-large icons.
        /// </summary>
        private static System.Drawing.Bitmap loadJumbo(string lookup)
        {
            _imgList.ImageListSize = isVistaUp() ? SysImageListSize.jumbo : SysImageListSize.extraLargeIcons;
            System.Drawing.Icon icon = _imgList.Icon(_imgList.IconIndex(lookup, false));
            var retVal = icon.ToBitmap();
            icon.Dispose();
            var blank = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            // Smaller results are scaled up to fill a 256x256 canvas. Example: 48x48 scales by
            // 256/48 to 256x256 at (0, 0), since the spacing is 0.
            if (retVal.Width < 256)
            {
                retVal = resizeImage(retVal, new System.Drawing.Size(256, 256), 0);
            }
            else if ((retVal.GetPixel(100, 100) == blank) &&
                (retVal.GetPixel(200, 200) == blank) &&
                (retVal.GetPixel(200, 200) == blank))
            {
                // When the sampled pixels are fully transparent, the icon is fetched again from
                // the large-icon list and drawn at a fixed size in a 200x200 framed canvas.
                _imgList.ImageListSize = SysImageListSize.largeIcons;
                retVal = resizeJumbo(_imgList.Icon(_imgList.IconIndex(lookup)).ToBitmap(), new System.Drawing.Size(200, 200), 5);
            }
            return retVal;
        }

        /// <summary>
        /// Compares only the major OS version number.
        /// </summary>
        public static bool isVistaUp()
        {
            return Environment.OSVersion.Version.Major >= 6;
        }

        /// <summary>
        /// 在不拉伸原图的情况下重新绘制图片
        /// </summary>
        /// <param name="imgToResize">要重绘的原始图片</param>
        /// <param name="size">将原始图片绘制到指定的图片中</param>
        /// <param name="spacing">重绘的图片与原始大小之间的间隔</param>
        /// <returns>重绘之后的图片</returns>
        private static System.Drawing.Bitmap resizeImage(System.Drawing.Bitmap imgToResize, System.Drawing.Size size, int spacing)
        {
            int sourceWidth = imgToResize.Width;  //传入的图片实际宽度
            int sourceHeight = imgToResize.Height; //传入的图片实际高度

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;
            //获取按照比例压缩的宽度和高度
            nPercentW = ((float)size.Width / (float)sourceWidth);
            nPercentH = ((float)size.Height / (float)sourceHeight);
            // Takes the smaller ratio so the whole image fits in both dimensions while keeping its
            // aspect ratio.
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
            }
            else
            {
                nPercent = nPercentW;
            }

            //实际绘制的宽度和高度
            int destWidth = (int)((sourceWidth * nPercent) - spacing * 4);
            int destHeight = (int)((sourceHeight * nPercent) - spacing * 4);

            //绘制的X Y坐标
            int destX = (size.Width - destWidth) / 2;
            int destY = (size.Height - destHeight) / 2;

            System.Drawing.Bitmap imgTarget = new System.Drawing.Bitmap(size.Width, size.Height);
            System.Drawing.Graphics gTarget = System.Drawing.Graphics.FromImage(imgTarget);
            gTarget.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High; //高精度绘制

            //各边的阴影效果
            gTarget.DrawLines(System.Drawing.Pens.Silver, new System.Drawing.PointF[]
            {
                new System.Drawing.PointF((float)(destX - spacing),(float)(destY+destHeight+spacing)),
                new System.Drawing.PointF((float)(destX - spacing),(float)(destY - spacing)),
                new System.Drawing.PointF((float)(destX+destWidth+spacing),(float)(destY - spacing))
            });
            gTarget.DrawLines(System.Drawing.Pens.Gray, new System.Drawing.PointF[]
            {
                new System.Drawing.PointF((float)(destX+destWidth+spacing),(float)(destY - spacing)),
                new System.Drawing.PointF((float)(destX+destWidth+spacing),(float)(destY+destHeight+spacing)),
                new System.Drawing.PointF((float)(destX - spacing),(float)(destY+destHeight+spacing))
            });

            //绘制图片
            gTarget.DrawImage(imgToResize, destX, destY, destWidth, destHeight);
            gTarget.Dispose();

            return imgTarget;
        }

        /// <summary>
        /// 将原始图片以固定大小居中绘制到指定的图片中
        /// </summary>
        /// <param name="imgToResize">要重绘的原始图片</param>
        /// <param name="size">将原始图片绘制到指定的图片中</param>
        /// <param name="spacing">阴影边框与图片边缘之间的间隔</param>
        /// <returns>重绘之后的图片</returns>
        private static System.Drawing.Bitmap resizeJumbo(System.Drawing.Bitmap imgToResize, System.Drawing.Size size, int spacing)
        {
            int sourceWidth = imgToResize.Width;  //传入的图片实际宽度
            int sourceHeight = imgToResize.Height; //传入的图片实际高度

            float nPercentW = 0f;
            float nPercentH = 0f;
            //获取按照比例压缩的宽度和高度
            nPercentW = ((float)size.Width / (float)sourceWidth);
            nPercentH = ((float)size.Height / (float)sourceHeight);

            //实际绘制的宽度和高度
            var destWidth = (int)(80);
            var destHeight = (int)(80);

            //绘制的X Y坐标
            int destX = (size.Width - destWidth) / 2;
            int destY = (size.Height - destHeight) / 2;

            System.Drawing.Bitmap imgTarget = new System.Drawing.Bitmap(size.Width, size.Height);
            System.Drawing.Graphics gTarget = System.Drawing.Graphics.FromImage(imgTarget);
            gTarget.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High; //高精度绘制

            //各边的阴影效果
            gTarget.DrawLines(System.Drawing.Pens.Silver, new System.Drawing.PointF[]
            {
                new System.Drawing.PointF((float)spacing,(float)(size.Height - spacing)),
                new System.Drawing.PointF((float)spacing,(float)spacing),
                new System.Drawing.PointF((float)(size.Width-spacing),(float)spacing)
            });
            gTarget.DrawLines(System.Drawing.Pens.Gray, new System.Drawing.PointF[]
            {
                new System.Drawing.PointF((float)(size.Width-spacing),(float)spacing),
                new System.Drawing.PointF((float)(size.Width-spacing),(float)(size.Height-spacing)),
                new System.Drawing.PointF((float)spacing,(float)(size.Height-spacing))
            });

            //绘制图片
            gTarget.DrawImage(imgToResize, destX, destY, destWidth, destHeight);
            gTarget.Dispose();

            return imgTarget;
        }
    }
}
