/*
 * Builds the mobile user list from the global employee list, copying contact details, the password
 * and permission flags, and attaching a base64 JPEG picture for each employee. A null employee
 * list yields an empty list. Save, Update, Delete and ReloadList throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    public class MobileUserSynchronizer : InMemoryOperationProvider
    {
        private byte[] ImageToByteArray(Image imageIn)
        {
            // Re-encodes the given image as JPEG into memory, whatever its source format, and
            // returns the encoded bytes.
            MemoryStream ms = new MemoryStream();
            imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            return ms.ToArray();
        }

        /// <summary>
        /// Picks either the employee's stored picture or the embedded default avatar. Any exception
        /// along the way, such as a missing picture, an unreadable stream or a missing resource,
        /// turns into an empty string, so one bad image does not stop the rest of the user list.
        /// </summary>
        private string ImageToBase64(UserBE user)
        {
            string imageAsBase64;
            try
            {
                // The branch is chosen by ThumbId, but the picture loaded below is fetched by
                // PictureId.
                if (!Object.Equals(user.ThumbId, Guid.Empty))
                {
                    PictureResourceManager picMan = new PictureResourceManager();
                    // The stored picture is passed through ResizeImage with 300, 300, 0, 0 before
                    // encoding. The default avatar below is encoded without resizing.
                    Image img = new Bitmap(picMan.GetImageStream(user.PictureId)).ResizeImage(300, 300, 0, 0);
                    imageAsBase64 = Convert.ToBase64String(ImageToByteArray(img));
                }
                else
                {
                    // Falls back to the avatar embedded as a resource under the given name.
                    Bitmap bmp = new Bitmap(Resources.ResourceManager.GetStream("Images.login.avatarPre.jpg", "RalnoRa.Resources"));
                    imageAsBase64 = Convert.ToBase64String(ImageToByteArray(bmp));
                }
            }
            catch (Exception)
            {
                imageAsBase64 = string.Empty;
            }
            return imageAsBase64;
        }

        public void Delete(object entity)
        {
            throw new System.NotSupportedException();
        }

        public IEnumerable GetList()
        {
            if (GlobalVars.GlobalListEmployee != null)
            {
                // The List constructor enumerates the Select once, so ImageToBase64 runs once per
                // employee per GetList call. That cost grows with the number of employees and the
                // size of their pictures.
                return new List<MobileUser>(
                        GlobalVars.GlobalListEmployee.Select(c => new MobileUser
                        {
                            Id = c.Id,
                            Name = c.Name,
                            Password = c.Password,
                            Phone = c.Phone,
                            MobilePhone = c.MobilePhone,
                            IsSupervisor = c.Supervisor,
                            CanCloseAccount = c.CloseAccount,
                            CanMakeDiscounts = c.Discount,
                            CanTransfer = c.Transfers,
                            CanMakePartialPayments = c.PartialPayments,
                            Image = ImageToBase64(c)
                        })
                    ).ToList();
            }
            else
            {
                return new List<MobileUser>();
            }
        }

        public void ReloadList()
        {
            throw new System.NotSupportedException();
        }

        public void Save(object entity)
        {
            throw new System.NotSupportedException();
        }

        public void Update(object entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
