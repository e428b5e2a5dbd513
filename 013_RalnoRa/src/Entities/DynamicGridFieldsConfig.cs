using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using RalnoRa.Framework;

namespace RalnoRa.Entities
{
    public class DynamicGridFieldsConfig : IConfig
    {
        private string _guid;
        private Type _entityType;
        private string _secondaryId;
        private List<DynamicGridField> _dynamicFields;

        public DynamicGridFieldsConfig()
        {
        }

        /// <summary>
        /// Without a dynamic report GUID the config is keyed by entity type alone. The secondary id
        /// stays null when no user is logged in.
        /// </summary>
        public DynamicGridFieldsConfig(Type entityType, string dynamicReportGuid = "")
        {
            _guid = dynamicReportGuid;
            _entityType = entityType;
            _dynamicFields = new List<DynamicGridField>();

            if (SystemSettings.CurrentUser is not null)
            {
                _secondaryId = SystemSettings.CurrentUser.Id.ToString();
            }
        }

        public string GetDynamicReportGuid()
        {
            return _guid;
        }

        public Type GetEntityType()
        {
            return _entityType;
        }

        /// <summary>
        /// Storage key built from the entity type name, for example "Customer" and "abc" give
        /// "DGF_Customer_abc", or "DGF_Customer" with no GUID. Needs an entity type, so the
        /// parameterless constructor alone cannot produce an Id.
        /// </summary>
        public string Id
        {
            get
            {
                if (!String.IsNullOrEmpty(_guid))
                {
                    return string.Format("DGF_{0}_{1}", _entityType.Name, _guid);
                }
                return string.Format("DGF_{0}", _entityType.Name);
            }
        }
        public string SecondaryId => _secondaryId;
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Only the field list is taken from the JSON. The GUID, entity type and secondary id of
        /// this instance are kept. Malformed or null input returns false and changes nothing.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            DynamicGridFieldsConfig tmpConfig;
            try
            {
                tmpConfig = JsonConvert.DeserializeObject<DynamicGridFieldsConfig>(objectString);
            }
            catch (Exception)
            {
                return false;
            }
            if (tmpConfig != null)
            {
                DynamicFields = tmpConfig.DynamicFields;
                return true;
            }
            return false;
        }

        public List<DynamicGridField> DynamicFields { get => _dynamicFields; set => _dynamicFields = value; }

        /// <summary>
        /// Duplicate field names collapse into one entry.
        /// </summary>
        public HashSet<string> GetFieldNames()
        {
            HashSet<string> ret = new HashSet<string>();
            foreach (var field in _dynamicFields)
            {
                ret.Add(field.Name);
            }
            return ret;
        }

        public void SetSecondaryId(string secondaryId)
        {
            _secondaryId = secondaryId;
        }
    }
}
