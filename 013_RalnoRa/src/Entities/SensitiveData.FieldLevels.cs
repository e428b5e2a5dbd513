using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public partial class SensitiveData
    {
        /// <summary>
        /// Settings of a type whose candidate fields were already worked out by the caller; the
        /// saved levels are then loaded and trimmed to those fields.
        /// </summary>
        public SensitiveData(Type type, string[] allProps, Dictionary<string, string> allPropsWithDescription)
        {
            _type = type;
            _allProps = allProps ?? new string[0];
            _allPropsWithDescription = allPropsWithDescription ?? new Dictionary<string, string>();
            LoadSavedData();
            VerifyLoadedData();
        }

        /// <summary>
        /// The type has fields whose levels are set one by one (the GDPR screen lists only these).
        /// </summary>
        public bool ByField
        {
            get { return _allProps != null && _allProps.Length > 0; }
        }

        /// <summary>
        /// The field has a sensitivity level set.
        /// </summary>
        public bool IsSensitiveData(string prop)
        {
            return GetSensitiveLevel(prop) > 0;
        }
    }
}
