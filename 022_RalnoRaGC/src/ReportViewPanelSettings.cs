/*
 * Keeps a report view panel's settings string as a per-user config entry. Id names the panel and
 * SecondaryId ties it to the current user. Serialize and Deserialize round-trip the object through
 * JSON.
 */
using System;
using RalnoRa.Entities;
using Newtonsoft.Json;


namespace RalnoRa.GC
{
    public class ReportViewPanelSettings : IConfig
    {
        private string _id;

        private string _settings;


        public ReportViewPanelSettings() { }

        public ReportViewPanelSettings(string id)
        {
            this._id = id;
        }

        public string Settings
        {
            get
            {
                return this._settings;
            }
            set
            {
                this._settings = value;
            }
        }

        public string Id
        {
            get
            {
                return this._id;
            }
        }

        /// <summary>
        /// Read on each access, so it follows whoever is the current user at that moment.
        /// </summary>
        public string SecondaryId
        {
            get
            {
                // 用户独立
                return Framework.SystemSettings.CurrentUser.Id.ToString(); ;
            }
        }

        public string Serialize()
        {
            if (this != null)
                return JsonConvert.SerializeObject(this);
            return "";
        }

        /// <summary>
        /// Only Settings is copied back, and Id keeps its constructor value. Returns false, leaving
        /// Settings unchanged, when the JSON fails to parse or yields null.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            ReportViewPanelSettings viewPanelSettings;
            try
            {
                viewPanelSettings = JsonConvert.DeserializeObject<ReportViewPanelSettings>(objectString);
            }
            catch (Exception ex)
            {
                return false;
            }

            if (viewPanelSettings != null)
            {
                this.Settings = viewPanelSettings.Settings;
                return true;
            }
            return false;
        }
    }
}
