/*
 * Records which update packs are configured for one terminal. It is stored through IConfig as JSON
 * under the fixed Id "DownloadPackConfig", with the terminal number as SecondaryId. Deserialize
 * copies both properties from a parsed copy.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities.UpdatePack
{
    /// <summary>
    /// Classe de configurações de cada terminal
    /// </summary>
    public class DownloadPackConfig : IConfig
    {
        #region Propriedades

        /// <summary>
        /// Read from IniFile.Terminal at construction, so JSON that lacks Terminal still yields the
        /// local terminal on load.
        /// </summary>
        public int Terminal { get; set; } = IniFile.Terminal;

        public Dictionary<int, bool> ConfiguredPacks { get; set; } = new Dictionary<int, bool>();

        #endregion

        #region Métodos - Implementações IConfig

        public string Id
        {
            get
            {
                return "DownloadPackConfig";
            }
        }
        public string SecondaryId
        {
            get
            {
                return Terminal.ToString();
            }
        }

        public string Serialize ()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns false after logging when the JSON is invalid, and also false when it parses to
        /// null. In both cases this instance keeps its current values.
        /// </summary>
        public bool Deserialize (string objectString)
        {
            DownloadPackConfig obj;
            try
            {
                obj = JsonConvert.DeserializeObject<DownloadPackConfig>(objectString);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Console.WriteLine(ex.Message);
                return false;
            }
            if (obj == null)
            {
                return false;
            }
            this.ConfiguredPacks = obj.ConfiguredPacks;
            this.Terminal = obj.Terminal;
            return true;
        }
        #endregion
    }
}
