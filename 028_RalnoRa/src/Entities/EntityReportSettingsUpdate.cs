using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The JSON settings object for the reports shown to a user. Id and SecondaryId have no public
    /// setters and are assigned only through SetId and SetSecondaryId.
    /// </summary>
    public class EntityReportSettingsUpdate : IConfig
    {
        #region Fields
        private string _id;
        private string _secondaryId;
        /// <summary>
        /// Starts empty, so Serialize writes an empty array rather than null when no reports have
        /// been added.
        /// </summary>
        private List<EntityReport> _entityReports = new List<EntityReport>(); 
        #endregion

        #region Constructors
         ///<summary>
         ///Initializes a new instance of the EntityReportSettingsUpdate class
         ///</summary>
        public EntityReportSettingsUpdate()
        {

        } 
        #endregion

        #region Properties
		/// <summary>
		/// Gets or sets the list with reports on the DB configuration
		/// </summary>
        public List<EntityReport> EntityReports
        {
            get { return _entityReports; }
            set { _entityReports = value; }
        }
        public string Id
        {
	        // Json.NET does not restore get-only properties, so Deserialize never changes Id or
	        // SecondaryId.
	        get { return _id;}
	        
        }
        public string SecondaryId
        {
	        get { return _secondaryId;}
	       
        }
        #endregion

        #region Public Methods
        public string Serialize()
        {
            // Create a string that holds the settings
            if (this != null)
            {
                // this is never null inside an instance method, so the String.Empty branch is
                // never reached.
                return Newtonsoft.Json.JsonConvert.SerializeObject(this);
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Deserializes a string into the layout object
        /// </summary>
        /// <param name="objectString">The serialized layout string</param>
        /// <returns>True if the layout was loaded, false otherwise</returns>
        public bool Deserialize(String objectString)
        {
            // create a new layout object with the default values
            EntityReportSettingsUpdate layout = null;

            // Any parse failure is logged and reported as false, and the current EntityReports is
            // left unchanged.
            try
            {
                // get the layout from the string
                layout = Newtonsoft.Json.JsonConvert.DeserializeObject<EntityReportSettingsUpdate>(objectString);

                // check if the layout is valid
                if (layout != null && layout.EntityReports != null)
                {
                    // Only the report list is copied from the parsed object; Id and SecondaryId
                    // keep the values they had before.
                    EntityReports = layout.EntityReports;
                    return true;
                }
                else
                {
                    // Input such as "null" or JSON whose EntityReports is null returns false
                    // without changing the current state.
                    return false;
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                return false;
            }
        }

        public void SetId(string  id)
        {
		    _id = id;
        }

        public void SetSecondaryId(string secondaryId)
        {
            _secondaryId = secondaryId;	
        }
        #endregion
    }
}
