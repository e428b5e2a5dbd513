/*
 * Stores and loads pictures as byte-array resources through DatabaseResourceManager. Reads go from
 * GetBitmap to GetImageStream to Get<byte[]>, and a missing or failing resource becomes null. Each
 * write encodes the bitmap into a MemoryStream: PNG in the SavePicture overloads and JPEG in the
 * UpdatePicture overloads. The bytes are wrapped in a Resource<byte[]> stamped with the configured
 * manager version and saved, and then the static DatabaseResourceManager.Result is read to turn a
 * failed save into an exception. The global SaveOriginalPicToDatabase setting decides whether the
 * full picture, a thumbnail built by ViewUtils, or both are stored.
 */
using System;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Drawing;

using RalnoRa.Entities;
using RalnoRa.Utils;


namespace RalnoRa.Business
{
    /// <summary>
    /// Instances hold no state of their own, and every save method creates its own
    /// DatabaseResourceManager for its writes.
    /// </summary>
    public class PictureResourceManager : DatabaseResourceManager
    {
        public PictureResourceManager()
            : base()
        {

        }

        /// <summary>
        /// Returns a bitmap that no longer depends on the stream. GDI+ needs the source stream to
        /// stay open for a bitmap built from it, so the decoded image is copied into a new Bitmap
        /// before the using blocks dispose both the decoded image and s. Returns null when no
        /// content is stored or when decoding throws.
        /// </summary>
        public static System.Drawing.Bitmap GetBitmap(Guid id)
        {
            using (MemoryStream s = PictureResourceManager.GetImageStream(id))
            {
                try
                {
                    if (s != null)
                    {
                        using (Bitmap decoded = new Bitmap(s))
                        {
                            return new Bitmap(decoded);
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Fetches the raw bytes for id and wraps them in a stream positioned at 0, which the
        /// caller must dispose. Null means that nothing is stored or that an exception occurred,
        /// which is logged first.
        /// </summary>
        public static MemoryStream GetImageStream(Guid id)
        {
            try
            {
                DatabaseResourceManager resourceManager = new DatabaseResourceManager();

                byte[] imageContent = resourceManager.Get<byte[]>(id);

                if (imageContent == null)
                {
                    return null;
                }

                MemoryStream ms = new MemoryStream(imageContent);
                return ms;
            }
            catch (Exception x)
            {
                Log.Write(x);
                return null;
            }
        }

        /// <summary>
        /// Encodes the bitmap as PNG and saves it under the given id, returning the id that Save
        /// reports. Only the full picture is written: no thumbnail is made and
        /// SaveOriginalPicToDatabase is not checked.
        /// </summary>
        public Guid SavePicture(Guid guid, Bitmap bitmapPicture, Boolean ForceSaveOriginal = false)
        {
            DatabaseResourceManager resourceManager = new DatabaseResourceManager();

            Guid result = guid;

            byte[] imageContent;

            using (MemoryStream memStream = new MemoryStream())
            {
                // save image as PNG
                ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
                int i = 0;

                // Linear search for the PNG encoder; after the break, i keeps the matching index,
                // which selects codecs[i] for the Save call below.
                for (i = 0; i < codecs.Length; i++)
                {
                    if (codecs[i].MimeType == "image/png")
                    {
                        break;
                    }
                }

                EncoderParameter parameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)80);
                EncoderParameters parameters = new EncoderParameters(1);

                parameters.Param[0] = parameter;

                bitmapPicture.Save(memStream, codecs[i], parameters);

                // ToArray copies the whole buffer regardless of where Save left the stream
                // position.
                imageContent = memStream.ToArray();

                Resource<byte[]> original = new Resource<byte[]>();
                original.Id = guid;
                original.Content = imageContent;
                original.ManagerVersion = GlobalVars.GlobalResourceManagerConfiguration.ResourceManagerVersion;

                result = resourceManager.Save<byte[]>(original, true);

                // Result is static, so this reads the outcome that the save above left in shared
                // state. MySqlFileSize gets its own message about the database size limit, and any
                // other non-success gets a generic database error.
                if (DatabaseResourceManager.Result != DatabaseResourceManager.ResultCode.Success)
                {
                    if (DatabaseResourceManager.Result == DatabaseResourceManager.ResultCode.MySqlFileSize)
                    {
                        throw new Exception("Não foi possivel guardar a imagem do cliente na base de dados pois esta tem um tamanho superior ao limite (16MB por padrão). Se desejar, pode modificar o ficheiro de configuração do MySQL para aceitar tamanhos superiores.");
                    }
                    else
                    {
                        throw new Exception("Não foi possivel guardar a imagem do cliente pois ocorreu um erro da base de dados");
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Saves a new picture and returns {originalId, thumbnailId}. With
        /// SaveOriginalPicToDatabase on, the original is saved, and the thumbnail is saved only if
        /// that save returned a non-empty id. With the setting off and ForceSaveOriginal false,
        /// only the thumbnail is saved and its id fills both slots, e.g. {T, T}. With the setting
        /// off and ForceSaveOriginal true, both are saved and the two ids differ.
        /// </summary>
        public Guid[] SavePicture(Bitmap bitmapPicture, Boolean ForceSaveOriginal = false)
        {
            DatabaseResourceManager resourceManager = new DatabaseResourceManager();

            Guid originalId = Guid.Empty;
            Guid thumbnailId = Guid.Empty;

            byte[] imageContent;

            using (MemoryStream memStream = new MemoryStream())
            {
                // save image as PNG
                ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
                int i = 0;

                for (i = 0; i < codecs.Length; i++)
                {
                    if (codecs[i].MimeType == "image/png")
                    {
                        break;
                    }
                }

                EncoderParameter parameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)80);
                EncoderParameters parameters = new EncoderParameters(1);

                parameters.Param[0] = parameter;

                bitmapPicture.Save(memStream, codecs[i], parameters);

                imageContent = memStream.ToArray();

                Resource<byte[]> original = new Resource<byte[]>();
                // Both new resources start with Guid.Empty and take their stored ids from the
                // values that Save returns.
                original.Id = Guid.Empty;
                original.Content = imageContent;
                original.ManagerVersion = GlobalVars.GlobalResourceManagerConfiguration.ResourceManagerVersion;

                if (GlobalVars.GlobalXConfigBE.DbResourceConfig.SaveOriginalPicToDatabase || ForceSaveOriginal)
                {
                    originalId = resourceManager.Save<byte[]>(original, true);
                }

                // The thumbnail arrives from ViewUtils with its content already set; only its id
                // and version are filled in here.
                Resource<byte[]> thumbnail = ViewUtils.CreateThumbnailFromBitmap(bitmapPicture);
                thumbnail.Id = Guid.Empty;
                thumbnail.ManagerVersion = GlobalVars.GlobalResourceManagerConfiguration.ResourceManagerVersion;

                // When the setting requires the original but its save returned an empty id, the
                // thumbnail is skipped, so in that mode no thumbnail is stored without its
                // original.
                if (originalId != Guid.Empty || !GlobalVars.GlobalXConfigBE.DbResourceConfig.SaveOriginalPicToDatabase)
                {
                    thumbnailId = resourceManager.Save<byte[]>(thumbnail, true);
                }

                // Checked once after both saves, from the shared static Result.
                if (DatabaseResourceManager.Result != DatabaseResourceManager.ResultCode.Success)
                {
                    if (DatabaseResourceManager.Result == DatabaseResourceManager.ResultCode.MySqlFileSize)
                    {
                        throw new Exception("Não foi possivel guardar a imagem do cliente na base de dados pois esta tem um tamanho superior ao limite (16MB por padrão). Se desejar, pode modificar o ficheiro de configuração do MySQL para aceitar tamanhos superiores.");
                    }
                    else
                    {
                        throw new Exception("Não foi possivel guardar a imagem do cliente pois ocorreu um erro da base de dados");
                    }
                }

                // When only the thumbnail was stored, its id also serves as the picture id, so the
                // caller gets a usable id in both slots.
                if (originalId == Guid.Empty && !GlobalVars.GlobalXConfigBE.DbResourceConfig.SaveOriginalPicToDatabase)
                {
                    originalId = thumbnailId;
                }
            }

            return new Guid[] { originalId, thumbnailId };
        }

        /// <summary>
        /// Rewrites an existing picture and thumbnail as JPEG under the ids given, passing false to
        /// Save where the new-picture paths pass true. The full picture is rewritten only when
        /// SaveOriginalPicToDatabase is on. The thumbnail is rewritten when pictureId is non-empty
        /// or that setting is off; for example, with the setting off only the resource under
        /// thumbnailId changes.
        /// </summary>
        public void UpdatePicture(Guid pictureId, Guid thumbnailId, Bitmap bitmapPicture)
        {
            DatabaseResourceManager resourceManager = new DatabaseResourceManager();

            Guid originalId = pictureId;
            Guid originalThumbnailId = thumbnailId;

            byte[] imageContent;

            using (MemoryStream memStream = new MemoryStream())
            {
                // save image as JPEG
                ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
                int i = 0;

                for (i = 0; i < codecs.Length; i++)
                {
                    if (codecs[i].MimeType == "image/jpeg")
                    {
                        break;
                    }
                }

                EncoderParameter parameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)80);
                EncoderParameters parameters = new EncoderParameters(1);

                parameters.Param[0] = parameter;

                bitmapPicture.Save(memStream, codecs[i], parameters);

                imageContent = memStream.ToArray();

                Resource<byte[]> original = new Resource<byte[]>();
                original.Id = originalId;
                original.Content = imageContent;
                original.ManagerVersion = GlobalVars.GlobalResourceManagerConfiguration.ResourceManagerVersion;

                if (GlobalVars.GlobalXConfigBE.DbResourceConfig.SaveOriginalPicToDatabase)
                {
                    resourceManager.Save<byte[]>(original, false);
                }

                // The thumbnail is always regenerated from the new bitmap, even when the condition
                // below ends up skipping its save.
                Resource<byte[]> thumbnail = ViewUtils.CreateThumbnailFromBitmap(bitmapPicture);
                thumbnail.Id = thumbnailId;
                thumbnail.ManagerVersion = GlobalVars.GlobalResourceManagerConfiguration.ResourceManagerVersion;

                if (originalId != Guid.Empty || !GlobalVars.GlobalXConfigBE.DbResourceConfig.SaveOriginalPicToDatabase)
                {
                    resourceManager.Save<byte[]>(thumbnail, false);
                }

                // Same static-Result check as in the save paths, run once after both possible
                // writes.
                if (DatabaseResourceManager.Result != DatabaseResourceManager.ResultCode.Success)
                {
                    if (DatabaseResourceManager.Result == DatabaseResourceManager.ResultCode.MySqlFileSize)
                    {
                        throw new Exception("Não foi possivel guardar a imagem do cliente na base de dados pois esta tem um tamanho superior ao limite (16MB por padrão). Se desejar, pode modificar o ficheiro de configuração do MySQL para aceitar tamanhos superiores.");
                    }
                    else
                    {
                        throw new Exception("Não foi possivel guardar a imagem do cliente pois ocorreu um erro da base de dados");
                    }
                }

                if (originalId == Guid.Empty && !GlobalVars.GlobalXConfigBE.DbResourceConfig.SaveOriginalPicToDatabase)
                {
                    originalId = thumbnailId;
                }

            }


        }

        /// <summary>
        /// Rewrites only the picture under pictureId as JPEG; no thumbnail is touched and
        /// SaveOriginalPicToDatabase is not checked.
        /// </summary>
        public void UpdatePicture(Guid pictureId, Bitmap bitmapPicture)
        {
            DatabaseResourceManager resourceManager = new DatabaseResourceManager();

            Guid originalId = pictureId;

            byte[] imageContent;

            using (MemoryStream memStream = new MemoryStream())
            {
                // save image as JPEG
                ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
                int i = 0;

                for (i = 0; i < codecs.Length; i++)
                {
                    if (codecs[i].MimeType == "image/jpeg")
                    {
                        break;
                    }
                }

                EncoderParameter parameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)80);
                EncoderParameters parameters = new EncoderParameters(1);

                parameters.Param[0] = parameter;

                bitmapPicture.Save(memStream, codecs[i], parameters);

                // An encoding that produced no bytes leaves the stored resource unchanged and
                // throws nothing.
                if (memStream.Length == 0)
                {
                    return;
                }

                imageContent = memStream.ToArray();

                Resource<byte[]> original = new Resource<byte[]>();
                original.Id = originalId;
                original.Content = imageContent;
                original.ManagerVersion = GlobalVars.GlobalResourceManagerConfiguration.ResourceManagerVersion;

                resourceManager.Save<byte[]>(original, false);

                if (DatabaseResourceManager.Result != DatabaseResourceManager.ResultCode.Success)
                {
                    if (DatabaseResourceManager.Result == DatabaseResourceManager.ResultCode.MySqlFileSize)
                    {
                        throw new Exception("Não foi possivel guardar a imagem do cliente na base de dados pois esta tem um tamanho superior ao limite (16MB por padrão). Se desejar, pode modificar o ficheiro de configuração do MySQL para aceitar tamanhos superiores.");
                    }
                    else
                    {
                        throw new Exception("Não foi possivel guardar a imagem do cliente pois ocorreu um erro da base de dados");
                    }
                }

            }


        }
    }
}
