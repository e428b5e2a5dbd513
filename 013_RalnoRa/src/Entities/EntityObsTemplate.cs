using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One of the three remark templates of the customer history screen: a button that adds the
    /// template's text (its variables filled, see EntityObsTemplateManager) to a customer's
    /// remarks. One configuration record each (Id "EntityObsTemplate", the slot 1 to 3 as the
    /// secondary id).
    /// </summary>
    public class EntityObsTemplate : IConfig
    {
        /// <summary>The slot, 1 to 3 (the button it is on).</summary>
        public int Number { get; set; } = 1;

        /// <summary>The button is shown.</summary>
        public bool UseTemplate { get; set; }

        /// <summary>The button's caption.</summary>
        public string ButtonDescription { get; set; }

        /// <summary>The text added, with variables such as [DATE] or [?question].</summary>
        public string TemplateString { get; set; }

        [JsonIgnore]
        public string Id => "EntityObsTemplate";

        [JsonIgnore]
        public string SecondaryId => Number.ToString();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                if (string.IsNullOrEmpty(objectString))
                    return false;
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
