/*
 * Holds the settings for an FTP repository and stores them as JSON text with Newtonsoft.Json. Its
 * Id is a fixed string and SecondaryId is empty, so every instance carries the same identity.
 * Deserialize parses the text into a temporary instance and copies its properties onto this one,
 * so the object is filled in place.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalnoRa.Entities {
    public class FTPRepositoryConfig : IConfig
    {
        public string Id
        {
            // Constant key shared by every instance of this configuration.
            get { return "FtpRepositoryConfig"; }
        }

        public string SecondaryId
        {
            get { return ""; }
        }
		public bool Active { get; set;}
        public string ServerAddress { get; set; }
		public string ServerUser { get; set;}
		public string ServerPassword { get; set;}
        public bool IncludeSales { get; set; }
        public bool IncludePurchases { get; set; }
        public bool IncludeReceipts { get; set; }
        public bool MaintainDocumentHistory { get; set; }
        public bool GroupDocumentsByKeyId { get; set; }
        public bool SaveDocumentAsPDF { get; set; }
        public bool SaveDocumentAsJSON { get; set; }
        public bool SaveDatabaseBackup { get; set; }
        public bool ConfigIncludedByDocumentType { get; set; }
        public List<int> IncludedDocumentTypeIdList { get; set; } //Lista de tipo de documentos a associar à configuração

        /// <summary>
        /// SaveDocumentAsPDF starts true and the list starts empty; the other flags start false.
        /// </summary>
        public FTPRepositoryConfig()
        {
            SaveDocumentAsPDF = true;
            IncludedDocumentTypeIdList = new List<int>();
        }


        public bool Deserialize(string objectString)
        {
            FTPRepositoryConfig em = null;
            try
            {
                // Text that cannot be parsed returns false and leaves every property unchanged.
                em = Newtonsoft.Json.JsonConvert.DeserializeObject<FTPRepositoryConfig>(objectString);
            }
            catch (Exception)
            {
                return false;
            }
            // Because the temporary instance is built through the constructor, properties absent
            // from the JSON keep its defaults. Example: "{}" yields SaveDocumentAsPDF true and the
            // other flags false.
            if (em != null)
            {
                Active    = em.Active;
			    IncludePurchases        = em.IncludePurchases;
			    IncludeReceipts        = em.IncludeReceipts;
			    IncludeSales          = em.IncludeSales;
			    MaintainDocumentHistory         = em.MaintainDocumentHistory;
				ServerAddress                = em.ServerAddress;
				ServerPassword                = em.ServerPassword;
				ServerUser                = em.ServerUser;                
                GroupDocumentsByKeyId      = em.GroupDocumentsByKeyId;
                SaveDocumentAsPDF = em.SaveDocumentAsPDF;
                SaveDocumentAsJSON = em.SaveDocumentAsJSON;
                SaveDatabaseBackup = em.SaveDatabaseBackup;
                ConfigIncludedByDocumentType = em.ConfigIncludedByDocumentType;
                // Takes the parsed instance's list object as it is, without copying its elements.
                IncludedDocumentTypeIdList      = em.IncludedDocumentTypeIdList;
                return true;
            }
            else
                return false;
        }


        public string Serialize()
        {
            if (this != null)
            {
                // Writes every public property, including the read-only Id and SecondaryId.
                return Newtonsoft.Json.JsonConvert.SerializeObject(this);
            }
            else
                return "";
        }
    }
}
