/*
 * Holds one selectable external certification as an IConfig item, giving a "number - description"
 * display string and JSON round-tripping in which loading restores only the Selected flag.
 */
using System;
using RalnoRa.Entities;

namespace RalnoRa.GC.Core.ViewModel
{
    public class ExternalCertificationSelection : IConfig
    {
        public bool Selected { get; set; }

        public int CertificationNumber { get; set; }

        public string Description { get; set; }

        public string DescriptionHolder
        {
            get
            {
                return $"{CertificationNumber} - {Description}";
            }
        }
        public string Id => "ExternalCertificationSelection";

        /// <summary>
        /// For example, CertificationNumber 12 gives "12".
        /// </summary>
        public string SecondaryId => CertificationNumber.ToString();


        public bool Deserialize(string objectString)
        {
            try
            {
                var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<ExternalCertificationSelection>(objectString);
                // Only Selected is copied back, so CertificationNumber and Description keep their
                // current values; malformed JSON or a null result throws and returns false.
                Selected = obj.Selected;
                return true;
            }
            catch { return false; }
        }

        public string Serialize()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
