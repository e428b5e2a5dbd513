/*
 * Stores which payment-terminal driver a terminal uses, as JSON keyed by Id and by the terminal
 * number.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class TpaMachineConfig : IConfig
    {
        /// <summary>
        /// Defaults to the terminal from IniFile, so SecondaryId matches the local terminal unless
        /// loaded data says otherwise.
        /// </summary>
        public int Terminal { get; set; } = Utils.IniFile.Terminal;
        public string SelectedDriver { get; set; } = "DummyTpaMachine";
        public string Id => "TpaMachineConfig";
        public string SecondaryId => Terminal.ToString();

        public string Serialize() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Bad JSON is logged and returns false, and a null result also returns false. In both
        /// cases the driver and terminal stay unchanged.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            TpaMachineConfig model;
            try
            {
                model = JsonConvert.DeserializeObject<TpaMachineConfig>(objectString);
            }
            catch (System.Exception e)
            {
                Utils.Log.Write(e);
                return false;
            }
            if (model == null)
            {
                return false;
            }

            SelectedDriver = model.SelectedDriver;
            Terminal = model.Terminal;

            return true;
        }
    }
}
