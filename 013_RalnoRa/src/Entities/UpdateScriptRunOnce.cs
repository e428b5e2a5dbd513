/*
 * An IConfig entry with a fixed Id, an empty SecondaryId and one flag, read and written as JSON.
 * Deserialize copies the flag from the parsed object. It returns false and leaves the flag
 * unchanged when the text parses to null or throws.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    public class UpdateScriptRunOnce : IConfig
    {
        public string Id => "UPDATESCRIPTRUNONCE";

        public string SecondaryId => String.Empty;

        public bool UpdateWorkingDocuments_1_04 { get; set; }

        public UpdateScriptRunOnce() {}

        public bool Deserialize(string objectString)
        {
            try
            {
                UpdateScriptRunOnce obj = JsonConvert.DeserializeObject<UpdateScriptRunOnce>(objectString);
                if (obj != null)
                {
                    // Only this flag is copied, so any added property needs its own line here.
                    this.UpdateWorkingDocuments_1_04 = obj.UpdateWorkingDocuments_1_04;
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string Serialize()
        {
            if (this != null)
                return JsonConvert.SerializeObject(this);

            return "";
        }
    }
}
