using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The order of the point of sale's commands (XDRetailCommandsConfigView): the first ones are
    /// the screen's quick buttons. One setting for the installation.
    /// </summary>
    public class XDRetailCommandsConfig : IConfig
    {
        public string Id => "XDRetailCommandsConfig";

        public string SecondaryId => string.Empty;

        public ObservableCollection<XDRetailCommands> ListCommands { get; set; } = new ObservableCollection<XDRetailCommands>();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>False, keeping the order, for text that is no such setting.</summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                XDRetailCommandsConfig stored = JsonConvert.DeserializeObject<XDRetailCommandsConfig>(objectString);
                if (stored?.ListCommands == null)
                    return false;
                ListCommands = stored.ListCommands;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
