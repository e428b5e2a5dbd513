/*
 * Holds the settings for synchronising with a Sage database: connection details, default client
 * and supplier codes, sync interval and last sync time, per-kind sync switches, and three lookup
 * maps from XD codes to Sage codes. It has a fixed Id of "SAGECONFIG" and an empty SecondaryId.
 * Serialize writes the object as JSON with Newtonsoft.Json. Deserialize parses JSON into a
 * temporary instance and copies every settable property onto this one, so code already holding
 * this instance sees the loaded values. PropertiesEqual tells whether two configs hold the same
 * settings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class SageConfigBE : IConfig
    {
        /// <summary>
        /// Starts with empty maps rather than null, so a freshly created config can be filled or
        /// looked up without null checks.
        /// </summary>
        public SageConfigBE()
        {
            XDToSageDocumentTypes = new Dictionary<string, string>();
            XDToSageSeries = new Dictionary<int, string>();
            XDToSageTaxes = new Dictionary<int, int>();
        }

        public string Id
        {
            get { return "SAGECONFIG"; }
        }

        public string SecondaryId
        {
            get { return ""; }
        }

        public Dictionary<int, string> XDToSageSeries { set; get; }

        public Dictionary<int, int> XDToSageTaxes { set; get; }

        public Dictionary<string, string> XDToSageDocumentTypes { set; get; }

        public string DbUser { set; get; }

        public string DbPassword { set; get; }

        public string DbName { set; get; }

        public string DbServer { set; get; }

        public int SageGeneralClient { set; get; }

        public int SageGeneralSupplier { set; get; }

        public DateTime LastSync { set; get; }

        public int SyncInterval { set; get; }

        public bool Active { set; get; }

        public int DbType { set; get; }

        public bool SyncFamilies { set; get; }

        public bool SyncItems { set; get; }

        public bool SyncClients { set; get; }

        public bool SyncUsers { set; get; }

        public bool SyncCovenants { get; set; }

        public bool SyncEntityAddresses { get; set; }

        public string Serialize()
        {
            if (this != null)
                return JsonConvert.SerializeObject(this);
            else
                return "";
        }

        /// <summary>
        /// Returns false and leaves this object untouched when the text is not valid JSON or parses
        /// to null. On success it returns true.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            SageConfigBE result;

            try
            {
                result = JsonConvert.DeserializeObject<SageConfigBE>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            // Each of the nineteen settable properties is copied below. A property added to the
            // class must also be added here, or its value is lost on load. The maps are taken over
            // by reference from the parsed object.
            if (result != null)
            {
                this.DbName = result.DbName;
                this.DbPassword = result.DbPassword;
                this.DbServer = result.DbServer;
                this.DbUser = result.DbUser;
                this.LastSync = result.LastSync;
                this.SageGeneralClient = result.SageGeneralClient;
                this.SageGeneralSupplier = result.SageGeneralSupplier;
                this.XDToSageSeries = result.XDToSageSeries;
                this.XDToSageDocumentTypes = result.XDToSageDocumentTypes;
                this.XDToSageTaxes = result.XDToSageTaxes;
                this.SyncInterval = result.SyncInterval;
                this.Active = result.Active;
                this.DbType = result.DbType;
                this.SyncFamilies = result.SyncFamilies;
                this.SyncItems = result.SyncItems;
                this.SyncClients = result.SyncClients;
                this.SyncUsers = result.SyncUsers;
                this.SyncCovenants = result.SyncCovenants;
                this.SyncEntityAddresses = result.SyncEntityAddresses;
                return true;
            }

            return false;
        }

        public SageConfigBE Clone()
        {
            SageConfigBE entity = new SageConfigBE();

            // MemberwiseClone makes a shallow copy, so the clone and the original share the same
            // three dictionaries. An entry changed through one is seen through the other.
            entity = (SageConfigBE)this.MemberwiseClone();

            return entity;
        }

        /// <summary>
        /// Compares every public property by its ToString text, and the maps by their entries. It throws ArgumentException when
        /// the types differ, and a NullReferenceException when comparisonObject is null.
        /// </summary>
        public bool PropertiesEqual(object comparisonObject)
        {
            Type myModelType = GetType();
            Type comparisonObjectType = comparisonObject.GetType();

            if (myModelType == comparisonObjectType)
            {
                PropertyInfo[] pi = myModelType.GetProperties();

                foreach (PropertyInfo p in pi)
                {
                    // Two nulls count as equal. Exactly one null counts as unequal.
                    if (myModelType.GetProperty(p.Name).GetValue(this, null) == null && comparisonObjectType.GetProperty(p.Name).GetValue(comparisonObject, null) == null)
                        continue;

                    if (myModelType.GetProperty(p.Name).GetValue(this, null) == null || comparisonObjectType.GetProperty(p.Name).GetValue(comparisonObject, null) == null)
                        return false;

                    // Values are compared as text. LastSync is turned into a string by
                    // DateTime.ToString, which shows no fractions of a second, so two times that
                    // differ only in milliseconds compare equal. Id and SecondaryId are constants
                    // and always match.
                    if (!(ValueText(myModelType.GetProperty(p.Name).GetValue(this, null)) == ValueText(comparisonObjectType.GetProperty(p.Name).GetValue(comparisonObject, null))))
                        return false;
                }
            }
            else
                throw new ArgumentException("Comparison object must be of the same type.", "comparisonObject");

            return true;
        }

        /// <summary>
        /// Gives a text form for comparison. A value that is not a dictionary uses its ToString. A
        /// dictionary becomes its entries, each written as JSON key, colon, JSON value, then sorted
        /// ordinally and joined with commas. So {2:"A",1:"B"} and {1:"B",2:"A"} both give
        /// 1:"B",2:"A", and insertion order does not matter.
        /// </summary>
        private static string ValueText(object value)
        {
            System.Collections.IDictionary map = value as System.Collections.IDictionary;
            if (map == null)
                return value.ToString();
            List<string> entries = new List<string>();
            foreach (System.Collections.DictionaryEntry entry in map)
                entries.Add(JsonConvert.SerializeObject(entry.Key) + ":" + JsonConvert.SerializeObject(entry.Value));
            entries.Sort(StringComparer.Ordinal);
            return string.Join(",", entries.ToArray());
        }
    }
}
