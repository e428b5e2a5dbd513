/*
 * Holds a map from integer keys to consent question texts and exposes it as an IConfig item with
 * the fixed Id "ENTITYCONSENTMENTQUESTIONS" and an empty secondary id. It saves and loads itself
 * as JSON through Newtonsoft.Json. EntityConsentmentQuastionRelation is a plain record of an
 * entity key, consent path, agreed-questions value and date.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public class EntityConsentmentQuestion : IConfig
    {
        Dictionary<int, string> _questions=new Dictionary<int,string>();

        [JsonIgnore]
        string IConfig.Id
        {
            get { return "ENTITYCONSENTMENTQUESTIONS"; }
        }

        [JsonIgnore]
        string IConfig.SecondaryId
        {
            get { return ""; }
        }

        bool IConfig.Deserialize(string objectString)
        {
            try
            {
                // Deserializes into a new instance and copies its dictionary into this one. JSON
                // that yields null leaves the current questions and returns false, and a parse
                // error is logged and returns false.
                EntityConsentmentQuestion m = JsonConvert.DeserializeObject<EntityConsentmentQuestion>(objectString);
                if (m != null)
                {
                    this._questions = m.Questions;
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                Utils.Log.Write(ex);
                return false;
            }
        }

        string IConfig.Serialize()
        {
            string res = "";
            try
            {
                // Only the public Questions property is written, as a JSON object whose keys are
                // the integer ids in text form.
                res = JsonConvert.SerializeObject(this);
                return res;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                return res;
            }
        }

        public Dictionary<int, string> Questions {
            get
            {
                return this._questions;
            }

            set
            {
                this._questions=value;
            }
        }
    }

    public class EntityConsentmentQuastionRelation 
    {
        public string EntityKeyId { get; set; }
        public Utils.GDPRConsentPaths ConsentPath { get; set; }
        public int AgreedQuastions { get; set; }
        public DateTime AgreedDate { get; set; }
    }
}
