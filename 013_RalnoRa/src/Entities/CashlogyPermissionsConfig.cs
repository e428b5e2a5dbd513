using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.PosDevices;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Which Cashlogy operations each user (by employee number) sees. Stored as JSON in Config
    /// under "CashlogyPermissions".
    /// </summary>
    public class CashlogyPermissionsConfig : IConfig
    {
        public Dictionary<int, CashlogyPermissions> UserPermissions { get; set; } = new Dictionary<int, CashlogyPermissions>();

        public string Id { get { return "CashlogyPermissions"; } }

        public string SecondaryId { get { return ""; } }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                UserPermissions = new Dictionary<int, CashlogyPermissions>();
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
