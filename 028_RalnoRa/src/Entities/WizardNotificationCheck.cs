/*
 * Stores a single flag, SaftNotification, as a config object identified by a fixed Id and by
 * IniFile.Terminal as text for SecondaryId. Serialize writes the object to JSON with Json.NET, and
 * Deserialize reads such JSON back, copying only the flag onto this instance.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class WizardNotificationCheck : IConfig
    {
        public WizardNotificationCheck()
        {
        }

        public bool SaftNotification
        {
            get;
            set;
        }

        #region IConfig implementation
        
        public string Id
        {
            get
            { 
                return "WIZARDNOTIFICATIONCHECK";
            }
        } 
        
        public string SecondaryId 
        {
            get
            {
                return IniFile.Terminal.ToString ();
            }
        }
        
        /// <summary>
        /// Returns false when the text is not valid JSON or deserializes to null, such as the
        /// literal null; in both cases the current flag stays unchanged.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            WizardNotificationCheck confg = null;
            
            try
            {
                confg = JsonConvert.DeserializeObject<WizardNotificationCheck>(objectString);
            }
            catch(Exception)
            {
                return false;
            }
                        
            if(confg != null)
            {
            	SaftNotification = confg.SaftNotification;
            	return true;
            }
             
            return(false);
        }
        
        /// <summary>
        /// Json.NET also writes the public get-only Id and SecondaryId into the output; when
        /// reading back they have no setter and are not applied.
        /// </summary>
        public string Serialize()
        {
            if(this != null)
            {
                return JsonConvert.SerializeObject(this);
            }
            return "";
        }
        
        #endregion
    }

}
