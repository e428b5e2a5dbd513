/*
 * Stores and loads pictures as PNG byte arrays through the inherited Get and Save calls of
 * DatabaseResourceManager, converting between Bitmap objects and those bytes. Reads go from
 * GetImageStream to GetBitmap, and ClonePicture goes through both. The save and update methods
 * share one sequence: pick the PNG encoder, encode into a MemoryStream, wrap the bytes in a
 * Resource<byte[]> stamped with the global ResourceManagerVersion, call Save, then read the
 * inherited Result. The two-bitmap variants also build a thumbnail with
 * ViewUtils.CreateThumbnailFromBitmap. The SaveOriginalPicToDatabase setting decides whether the
 * full-size picture is written at all.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace RalnoRa.Business
{
    public class PictureResourceManager : DatabaseResourceManager
    {
        public PictureResourceManager() : base() { }

        public PictureResourceManager(DbUniversal context) : base(context) { }

        /// <summary>
        /// Returns null both when no bytes are stored under the id and when decoding throws. A GDI+
        /// Bitmap built from a stream needs that stream for its whole lifetime, so the decoded
        /// image is copied into a new Bitmap. The copy stays valid after the using blocks dispose
        /// the stream and the decoded image.
        /// </summary>
        public Bitmap GetBitmap(Guid id)
        {
            try
            {
                using (MemoryStream ms = GetImageStream(id))
                {
                    if (ms == null) return null;
                    using (Bitmap decoded = new Bitmap(ms))
                    {
                        return new Bitmap(decoded);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it. A missing resource gives null
        /// without logging, while an exception is logged and also gives null.
        /// </summary>
        public MemoryStream GetImageStream(Guid id)
        {
            try
            {
                byte[] buffer = this.Get<byte[]>(id);
                if (buffer == null) return null;
                MemoryStream ms = new MemoryStream(buffer);
                return ms;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Decodes and re-encodes the picture rather than copying the stored bytes. Returns
        /// Guid.Empty when the source cannot be loaded, otherwise the freshly generated id, not the
        /// id Save hands back.
        /// </summary>
        public Guid ClonePicture(Guid pictureId)
        {
            Bitmap b = GetBitmap(pictureId);
            if (b == null) return Guid.Empty;            
            Guid guid = Guid.NewGuid();
            this.SavePicture(guid, b);
            return guid;
        }

        /// <summary>
        /// Writes the picture under the caller's id. The returned value is the id reported by Save,
        /// which may differ from the argument.
        /// </summary>
        public Guid SavePicture(Guid guid, Bitmap bitmapPicture)
        {
            Guid g = guid;
            byte[] content;
            
            using (MemoryStream ms = new MemoryStream())
            {
                ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
                EncoderParameters encoderParameters;
                int j;
                encoderParameters = new EncoderParameters(1);
                // After the loop, j is the index of the first encoder whose MIME type is PNG.
                for (j = 0; j < info.Length; j++)
                    if (info[j].MimeType == "image/png") break;
                encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 80L);
                bitmapPicture.Save(ms, info[j], encoderParameters);
                content = ms.ToArray();
                Resource<byte[]> resource = new Resource<byte[]>
                {
                    Id = guid,
                    Content = content,
                    ManagerVersion = GlobalVars.GlobalResourceManagerConfiguration.ResourceManagerVersion
                };
                g = this.Save<byte[]>(resource, true);

                // Result is read after the save. Any non-success code becomes an exception
                // carrying a translated message. Unknown and any unlisted code share the last
                // message.
                switch (Result)
                {
                    case ResultCode.Success:
                        break;
                    case ResultCode.MySqlFileSize:
                        throw new Exception(Language.Translate(41015));
                    case ResultCode.MySqlGeneric:
                        throw new Exception(Language.Translate(41016));
                    case ResultCode.Unknown:
                    default:
                        throw new Exception(Language.Translate(41017));
                }

                return g;
            }

        }

        /// <summary>
        /// Returns {picture id, thumbnail id}. With SaveOriginalPicToDatabase false and no force,
        /// only the thumbnail is written, and the result is {t, t}. With the setting true, or when
        /// forced, the original is written first. If its Save yields Guid.Empty while the setting
        /// is true, the thumbnail is skipped and {Empty, Empty} comes back.
        /// </summary>
        public Guid[] SavePicture(Bitmap bitmapPicture, bool ForceSaveOriginal = false)
        {
            Guid g = Guid.Empty;
            Guid t = Guid.Empty;

            byte[] content;
            using (MemoryStream ms = new MemoryStream())
            {
                ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
                EncoderParameters encoderParameters;
                int j;
                encoderParameters = new EncoderParameters(1);
                for (j = 0; j < info.Length; j++)
                    if (info[j].MimeType == "image/png") break;
                encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 80L);

                bitmapPicture.Save(ms, info[j], encoderParameters);
                content = ms.ToArray();
                
                // Id is left empty, so the id kept is the one Save returns.
                Resource<byte[]> resource = new Resource<byte[]>
                {
                    Id = System.Guid.Empty,
                    Content = content,
                    ManagerVersion = GlobalVars.GlobalResourceManagerConfiguration.ResourceManagerVersion
                };

                if (GlobalVars.GlobalXConfigBE.DbResourceConfig.SaveOriginalPicToDatabase || ForceSaveOriginal)
                {
                    g = this.Save<byte[]>(resource, true);
                }

                Resource<byte[]> thumbResource = ViewUtils.CreateThumbnailFromBitmap(bitmapPicture);
                thumbResource.Id = System.Guid.Empty;
                thumbResource.ManagerVersion = GlobalVars.GlobalResourceManagerConfiguration.ResourceManagerVersion;

                // Under the setting, the thumbnail is written only when the original got an id.
                // Without the setting, the thumbnail is always written.
                if (g != Guid.Empty || !GlobalVars.GlobalXConfigBE.DbResourceConfig.SaveOriginalPicToDatabase)
                {
                    t = this.Save<byte[]>(thumbResource, true);
                }

                // Checked once, after both possible saves.
                switch (Result)
                {
                    case ResultCode.Success:
                        break;
                    case ResultCode.MySqlFileSize:
                        throw new Exception(Language.Translate(41074));
                    case ResultCode.MySqlGeneric:
                        throw new Exception(Language.Translate(41077));
                    case ResultCode.Unknown:
                    default:
                        throw new Exception(Language.Translate(41079));
                }

                // Without stored originals, callers still get a usable picture id, which points at
                // the thumbnail.
                if (g == Guid.Empty && !GlobalVars.GlobalXConfigBE.DbResourceConfig.SaveOriginalPicToDatabase)
                {
                    g = t;
                }

                return new Guid[] { g, t };
            }
        }

        /// <summary>
        /// Overwrites existing resources in place using the given ids. The original is rewritten
        /// only when SaveOriginalPicToDatabase is set. The thumbnail is regenerated from the new
        /// bitmap and written when pictureId is non-empty or the setting is off.
        /// </summary>
        public void UpdatePicture(Guid pictureId, Guid thumbnailId, Bitmap bitmapPicture)
        {
            Guid g = pictureId;
            Guid t = thumbnailId;
            byte[] content;
            using (MemoryStream ms = new MemoryStream())
            {
                ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
                EncoderParameters encoderParameters;
                int j;
                encoderParameters = new EncoderParameters(1);
                for (j = 0; j < info.Length; j++)
                    if (info[j].MimeType == "image/png") break;
                encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 80L);

                bitmapPicture.Save(ms, info[j], encoderParameters);
                content = ms.ToArray();
                Resource<byte[]> resource = new Resource<byte[]>
                {
                    Id = g,
                    Content = content,
                    ManagerVersion = GlobalVars.GlobalResourceManagerConfiguration.ResourceManagerVersion
                };
                if (GlobalVars.GlobalXConfigBE.DbResourceConfig.SaveOriginalPicToDatabase)
                {
                    this.Save<byte[]>(resource, false);
                }

                Resource<byte[]> thumbResource = ViewUtils.CreateThumbnailFromBitmap(bitmapPicture);
                thumbResource.Id = t;
                thumbResource.ManagerVersion = GlobalVars.GlobalResourceManagerConfiguration.ResourceManagerVersion;

                if (g != Guid.Empty || !GlobalVars.GlobalXConfigBE.DbResourceConfig.SaveOriginalPicToDatabase)
                {
                    this.Save<byte[]>(thumbResource, false);
                }

                switch (Result)
                {
                    case ResultCode.Success:
                        break;
                    case ResultCode.MySqlFileSize:
                        throw new Exception(Language.Translate(41084));
                    case ResultCode.MySqlGeneric:
                        throw new Exception(Language.Translate(41085));
                    case ResultCode.Unknown:
                    default:
                        throw new Exception(Language.Translate(41086));
                }

            }
        }

        /// <summary>
        /// Updates only the resource under pictureId. No thumbnail is regenerated.
        /// </summary>
        public void UpdatePicture(Guid pictureId, Bitmap bitmapPicture)
        {
            Guid g = pictureId;
            byte[] content;
            MemoryStream ms = new MemoryStream();
            ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
            EncoderParameters encoderParameters;
            int j;
            encoderParameters = new EncoderParameters(1);
            for (j = 0; j < info.Length; j++)
                if (info[j].MimeType == "image/png") break;
            encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 80L);

            bitmapPicture.Save(ms, info[j], encoderParameters);
            
            // An empty encoding returns silently, before Save and before any Result check.
            if (ms.Length == 0) return;
            
            content = ms.ToArray();
            Resource<byte[]> resource = new Resource<byte[]>
            {
                Id = g,
                Content = content,
                ManagerVersion = GlobalVars.GlobalResourceManagerConfiguration.ResourceManagerVersion
            };
            this.Save<byte[]>(resource, false);

            switch (Result)
            {
                case ResultCode.Success:
                    break;
                case ResultCode.MySqlFileSize:
                    throw new Exception(Language.Translate(41092));
                case ResultCode.MySqlGeneric:
                    throw new Exception(Language.Translate(41093));
                case ResultCode.Unknown:
                default:
                    throw new Exception(Language.Translate(41095));
            }


        }
     }


}
