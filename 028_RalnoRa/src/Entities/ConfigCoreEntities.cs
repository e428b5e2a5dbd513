namespace RalnoRa.Entities
{
    using System;
    using RalnoRa.Utils;

    /// <summary>
    /// interface IConfig. System object configuration.
    /// </summary>
    public interface IConfig
    {
        /// <summary>
        /// String with configuration record Id
        /// </summary>
        /// <value> 
        /// String with configuration record Id 
        /// </value>
        string Id
        {
            // Id and SecondaryId together locate the stored configuration record.
            get;
        }

        /// <summary>
        /// String with configuration record Secondary Id
        /// </summary>
        /// <value> 
        /// String with configuration record Secondary Id 
        /// </value>
        string SecondaryId
        {
            get;
        }

        /// <summary>
        /// Method invoked to serialize object configuration  
        /// </summary>
        /// <returns>String with the serialized structure</returns>
        /// <example>
        ///     string tmpSerializedConfig = currentConfig.Serialize();
        /// </example>
        string Serialize();


        /// <summary>
        /// Method invoked to deserialize object configuration
        /// Structure will load with the deserialized configurations 
        /// </summary>
        /// <param name="objectString">String with serialized structure</param>
        /// <returns>Returns if Object was properly deserilalized </returns>
        bool Deserialize(string objectString);

    }

    /// <summary>
    /// interface IConfigExtended. System object configuration with extended features.
    /// </summary>
    public interface IConfigExtended : IConfig 
    {
          /// <summary>
        /// Description of the configuration  
        /// </summary>
        /// <value> 
        /// String with configuration description
        /// </value>
        string Description
        {
            get;
            // Description, permission type and user id are writable so the stored record can be
            // edited by owner.
            set;
        }

        
        /// <summary>
        /// Type of user permission that exists 
        /// </summary>
        /// <value> 
        /// value in PermissionType enumeration 
        /// </value>
        PermissionTypes PermissionType
        {
            get;
            set;
        }

          /// <summary>
        /// Id of user or role 
        /// </summary>
        /// <value> 
        /// int with user id or role id
        /// </value>
        int UserId
        {
            get;
            // Holds either a user id or a role id, depending on PermissionType.
            set;
        }
    }
}
