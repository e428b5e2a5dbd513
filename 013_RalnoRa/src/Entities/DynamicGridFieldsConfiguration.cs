/*
 * Holds one grid's field setup for an entity type, optionally tied to a report guid, and saves it
 * as JSON through the IConfig members. When a user is signed in, the constructor sets the
 * secondary key to that user's id. Deserialize reads a whole saved object but keeps only its field
 * list. The receiving instance's type, guid and secondary key stay as constructed.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class DynamicGridFieldsConfiguration : IConfig
    {
        private string _guid;
        private Type _entityType;
        private string _secondaryId;
        private List<DynamicGridFieldConfiguration> _dynamicFields;

        /// <summary>
        /// Leaves every field null, including the field list; the JSON deserializer can use it to
        /// build the temporary copy in Deserialize.
        /// </summary>
        public DynamicGridFieldsConfiguration()
        {
        }

        public DynamicGridFieldsConfiguration(Type entityType, string dynamicReportGuid = "")
        {
            _guid = dynamicReportGuid;
            _entityType = entityType;
            _dynamicFields = new List<DynamicGridFieldConfiguration>();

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
        /// For an entity type named Order and report guid r1 the key is DGF_Order_r1. With a null
        /// or empty guid it is just DGF_Order, so all grids of one type without a guid share a key.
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
        /// Returns false and leaves the list untouched when the text is not valid JSON or
        /// deserializes to null.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            DynamicGridFieldsConfiguration tmpConfig;
            try
            {
                tmpConfig = JsonConvert.DeserializeObject<DynamicGridFieldsConfiguration>(objectString);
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

        public List<DynamicGridFieldConfiguration> DynamicFields { get => _dynamicFields; set => _dynamicFields = value; }

        /// <summary>
        /// Names shared by several fields appear once.
        /// </summary>
        public HashSet<string> GetFieldNames()
        {
            HashSet<string> ret = new HashSet<string>();
            foreach (var field in _dynamicFields)
            {
                ret.Add(field.DynamicField.Name);
            }
            return ret;
        }

        /// <summary>A new field of this grid, seen by its author only until it is given to others.</summary>
        public DynamicGridFieldConfiguration NewDynamicGridFieldConfiguration()
        {
            // ConfigId ties the new field to this grid's key, and UserId falls back to 0 when no
            // user is signed in.
            return new DynamicGridFieldConfiguration
            {
                ConfigId = Id,
                PermissionType = PermissionTypes.CurrenUser,
                UserId = SystemSettings.CurrentUser?.Id ?? 0
            };
        }

        /// <summary>
        /// Replaces the user id the constructor took.
        /// </summary>
        public void SetSecondaryId(string secondaryId)
        {
            _secondaryId = secondaryId;
        }
    }
}
