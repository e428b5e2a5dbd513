/*
 * A per-user label setting, holding a height and a visibility flag, converted to and from JSON
 * through IConfig. Id names the label, and SecondaryId ties the record to the current user.
 */
using Newtonsoft.Json;
using System;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    public class LabelInfoSettings : IConfig
    {
        private String _id;
        private double _height;
        private Boolean _visibility;

        public LabelInfoSettings()
        {

        }

        public LabelInfoSettings(String id)
        {
            _id = id;
        }

        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public Boolean Visibility
        {
            get { return _visibility; }
            set { _visibility = value; }
        }

        public String Id {
            get { return _id; }
        }

        public String SecondaryId {
            // This value is computed from the current user on every read, so it is not stored and
            // follows whoever is logged in.
            get { return SystemSettings.CurrentUser.Id.ToString();  }
        }

        public String Serialize()
        {
            return this == null ? "" : JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Only Height and Visibility are copied into this instance, and Id keeps its value. Null
        /// or malformed input throws inside the try and returns false, as does JSON that decodes to
        /// null.
        /// </summary>
        public Boolean Deserialize(String objectString)
        {
            try
            {
                LabelInfoSettings result = JsonConvert.DeserializeObject<LabelInfoSettings>(objectString);
                if (result != null)
                {
                    Height = result.Height;
                    Visibility = result.Visibility;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        public void SetId(String id)
        {
            _id = id;
        }
    }
}
