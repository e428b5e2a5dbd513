using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using RalnoRa.Utils;

namespace XRest
{
    public static partial class Function
    {
        /// <summary>
        /// The images read from disk, by path, for the program's lifetime (MainWindow.PixbufDictionary is
        /// this dictionary).
        /// </summary>
        public static readonly Dictionary<string, Gdk.Pixbuf> PixbufCache = new Dictionary<string, Gdk.Pixbuf>();

        /// <summary>The combo thumbnails, by path (MainWindow.ThumbDictionary is this dictionary).</summary>
        public static readonly Dictionary<string, Gdk.Pixbuf> ThumbCache = new Dictionary<string, Gdk.Pixbuf>();

        public static Gdk.Pixbuf GetPixbufFromDictionary(string imageName)
        {
            try
            {
                Gdk.Pixbuf img = null;

                // Images are cached by path for the program's lifetime, and files removed later
                // still resolve from the cache.
                if (PixbufCache.ContainsKey(imageName))
                {
                    PixbufCache.TryGetValue(imageName, out img);
                }
                else
                {
                    if (!File.Exists(imageName))
                    {
                        Log.Write("O caminho " + imageName + " não contém uma imagem.");
                        return null;
                    }

                    img = new Gdk.Pixbuf(imageName);

                    if (img != null)
                    {
                        PixbufCache.Add(imageName, img);
                    }
                }

                return img;
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }


        public static Gdk.Pixbuf GetPixbufFromDictionary(string imageName, int width, int height)
        {
            try
            {
                Gdk.Pixbuf img = null;

                // The cached pixbuf is always the original size. Scaling makes a new copy on each
                // call and is skipped when either dimension is not positive.
                if (PixbufCache.ContainsKey(imageName))
                {
                    PixbufCache.TryGetValue(imageName, out img);
                    if (img != null)
                    {
                        if (width > 0 && height > 0)
                        {
                            if (width != img.Width || height != img.Height)
                            {
                                img = img.ScaleSimple(width, height, Gdk.InterpType.Hyper);
                            }
                        }
                        return img;
                    }
                    else
                        return null;
                }
                else
                {
                    if (!File.Exists(imageName))
                    {
                        Log.Write("O caminho " + imageName + " não contém uma imagem.");
                        return null;
                    }

                    img = new Gdk.Pixbuf(imageName);

                    if (img != null)
                    {
                        // The unscaled image goes into the cache before scaling, so later calls
                        // with other sizes scale from the original.
                        PixbufCache.Add(imageName, img);

                        if (width > 0 && height > 0)
                        {
                            img = img.ScaleSimple(width, height, Gdk.InterpType.Hyper);
                        }

                        return img;
                    }
                    else
                        return null;
                }
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }


        public static Gdk.Pixbuf GetThumbForCombo(string imageName)
        {
            try
            {
                Gdk.Pixbuf thumb = null;

                // A cached null entry returns null without retrying the file.
                if (ThumbCache.ContainsKey(imageName))
                    {
                    ThumbCache.TryGetValue(imageName, out thumb);
                    if (thumb != null)
                        {
                        //Thumb está sendo mantido em memória para povoar próxima imagem na lista
                        return thumb;
                    }
                    else
                        return null;
                } else {
                    // When the thumbnail file is missing it is generated from the full image in
                    // the matching source folder. A thumbnail path in any other folder returns
                    // null.
                    if (!File.Exists (imageName)) {
						
                        // The folder part keeps its trailing separator, so the Constant paths
                        // compared against it must end in one as well.
                        String pathThumb = imageName.Substring(0, imageName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                        String newPathImg = "";

                        if (pathThumb == Constant.PathStyleImageColorThumbs) {
                            newPathImg = Constant.PathStyleImageColor + imageName.Substring(imageName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                            if (!File.Exists(newPathImg)) {
                                Log.Write("O caminho " + newPathImg + " não contém uma imagem.");
                                return null;
                            }

                            using(Gdk.Pixbuf img = new Gdk.Pixbuf(newPathImg))
                            {
                                thumb = img;
                                // Source images larger than 500 on either side are shrunk to fit
                                // 500x500 by PictureResize and written back over the original as
                                // PNG. This changes the stored file permanently.
                                if (thumb.Width > 500 || thumb.Height > 500) {
                                    Gdk.Size size = PictureResize(new Gdk.Size(thumb.Width, thumb.Height), new Gdk.Size(500, 500));

                                    File.Delete(newPathImg);

                                    thumb = thumb.ScaleSimple(size.Width, size.Height, Gdk.InterpType.Hyper);
                                    thumb.Save(newPathImg, "png");
                                }

                                // The thumbnail is saved at the 35-unit scaled size and then
                                // reloaded from disk, so the cached pixbuf matches the saved file.
                                thumb = thumb.ScaleSimple(ViewUtils.scale(35), ViewUtils.scaleHeight(35), Gdk.InterpType.Hyper);
                                thumb.Save(imageName, "png");
                                thumb = new Gdk.Pixbuf(imageName);
                                ThumbCache.Add(imageName, thumb);
                                return thumb;
                            }
                        } else {
                            if (pathThumb == Constant.PathStyleImageIconThumbs) {
                                newPathImg = Constant.PathStyleImageIcon + imageName.Substring(imageName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                if (!File.Exists(newPathImg)) {
                                    Log.Write("O caminho " + newPathImg + " não contém uma imagem.");
                                    return null;
                                }

                                using(Gdk.Pixbuf img = new Gdk.Pixbuf(newPathImg))
                                {
                                    thumb = img;
                                    // Same shrinking of oversized sources as for colour images,
                                    // applied to icons.
                                    if (thumb.Width > 500 || thumb.Height > 500) {
                                        Gdk.Size size = PictureResize(new Gdk.Size(thumb.Width, thumb.Height), new Gdk.Size(500, 500));

                                        File.Delete(newPathImg);

                                        thumb = thumb.ScaleSimple(size.Width, size.Height, Gdk.InterpType.Hyper);
                                        thumb.Save(newPathImg, "png");
                                    }

                                    thumb = thumb.ScaleSimple(ViewUtils.scale(35), ViewUtils.scaleHeight(35), Gdk.InterpType.Hyper);
                                    thumb.Save(imageName, "png");
                                    thumb = new Gdk.Pixbuf(imageName);
                                    ThumbCache.Add(imageName, thumb);
                                    return thumb;
                                }
                            } else {
                                if (pathThumb == Constant.PathUserButtonThumbs) {
                                    newPathImg = Constant.PathUserButtons + imageName.Substring(imageName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                    if (!File.Exists(newPathImg)) {
                                        Log.Write("O caminho " + newPathImg + " não contém uma imagem.");
                                        return null;
                                    }

                                    using(Gdk.Pixbuf img = new Gdk.Pixbuf(newPathImg))
                                    {
                                        thumb = img;
                                        // Same shrinking of oversized sources, applied to user
                                        // button images.
                                        if (thumb.Width > 500 || thumb.Height > 500) {
                                            Gdk.Size size = PictureResize(new Gdk.Size(thumb.Width, thumb.Height), new Gdk.Size(500, 500));

                                            File.Delete(newPathImg);

                                            thumb = thumb.ScaleSimple(size.Width, size.Height, Gdk.InterpType.Hyper);
                                            thumb.Save(newPathImg, "png");
                                        }

                                        thumb = thumb.ScaleSimple(ViewUtils.scale(35), ViewUtils.scaleHeight(35), Gdk.InterpType.Hyper);
                                        thumb.Save(imageName, "png");
                                        thumb = new Gdk.Pixbuf(imageName);
                                        ThumbCache.Add(imageName, thumb);
                                        return thumb;
                                    }
                                } else {
                                    if (pathThumb == Constant.PathUserItemThumbs) {
                                        newPathImg = Constant.PathUserItems + imageName.Substring(imageName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                        if (!File.Exists(newPathImg)) {
                                            Log.Write("O caminho " + newPathImg + " não contém uma imagem.");
                                            return null;
                                        }

                                        using(Gdk.Pixbuf img = new Gdk.Pixbuf(newPathImg))
                                        {
                                            thumb = img;
                                            // Same shrinking of oversized sources, applied to user
                                            // item images.
                                            if (thumb.Width > 500 || thumb.Height > 500) {
                                                Gdk.Size size = PictureResize(new Gdk.Size(thumb.Width, thumb.Height), new Gdk.Size(500, 500));

                                                File.Delete(newPathImg);

                                                thumb = thumb.ScaleSimple(size.Width, size.Height, Gdk.InterpType.Hyper);
                                                thumb.Save(newPathImg, "png");
                                            }

                                            thumb = thumb.ScaleSimple(ViewUtils.scale(35), ViewUtils.scaleHeight(35), Gdk.InterpType.Hyper);
                                            thumb.Save(imageName, "png");
                                            thumb = new Gdk.Pixbuf(imageName);
                                            ThumbCache.Add(imageName, thumb);
                                            return thumb;
                                        }
                                    } else
                                        return null;
                                }
                            }
                        }
                    } else {
                        // An existing thumbnail file is loaded and cached as it is, without
                        // resizing.
                        thumb = new Gdk.Pixbuf(imageName);
                        ThumbCache.Add(imageName, thumb);
                        return thumb;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }


        public static decimal MeasureStringWidth(string str, string font, int fontSize)
        {
            int size = 0;
            Font fnt = new Font(font, fontSize);
            var bitmap = new Bitmap(1, 1);

            using (Graphics gfx = Graphics.FromImage(bitmap))
            {
                // The width is cut to whole units, and the Font and Bitmap are never disposed.
                size = (int)gfx.MeasureString(str, fnt).Width;
            }
            return size;
        }
    }
}
