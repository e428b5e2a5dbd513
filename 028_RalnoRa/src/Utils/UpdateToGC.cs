/*
 * Persists a run marker as an IConfig record with the fixed pair Id "UPDATETOGC" and SecondaryId
 * "FILLTOTALS": a HasRun flag and a Runs count. Serialize writes both values as JSON with
 * Json.NET, and Deserialize reads them back onto this instance.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class UpdateToGC : IConfig
    {
        private bool _hasRun;
        private int _runs;

        public UpdateToGC()
        {
        }

        public bool HasRun
        {
            get { return _hasRun; }
            set { _hasRun = value; }
        }

        public int Runs
        {
            get { return _runs; }
            set { _runs = value; }
        }

        #region interface IConfig

        public string Id
        {
            get { return "UPDATETOGC"; }
        }

        public string SecondaryId
        {
            get { return "FILLTOTALS"; }
        }

        public string Serialize()
        {
            if (this != null)
            {
                return JsonConvert.SerializeObject(this);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns false and keeps the current HasRun and Runs when the text is not valid JSON or
        /// parses to null. Properties missing from the JSON arrive as false and 0 and overwrite the
        /// current values.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            UpdateToGC obj;
            try
            {
                obj = JsonConvert.DeserializeObject<UpdateToGC>(objectString);
            }
            catch (Exception)
            {
                return false;
            }
            if (obj != null)
            {
                HasRun = obj.HasRun;
                Runs = obj.Runs;
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
