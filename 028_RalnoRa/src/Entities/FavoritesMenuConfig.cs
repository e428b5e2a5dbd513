/*
 * Stores one user's favourite menu buttons as a JSON-serializable configuration record. The
 * IConfig Id is always the fixed text FavoritesMenuConfig and SecondaryId is the user id as text,
 * so records are told apart by user. A new instance takes the logged-in user and an empty button
 * dictionary. Deserialize copies a parsed object's values into the existing instance, and MaxOrder
 * gives the highest button order for placing new buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Utils;
using RalnoRa.Framework;

namespace RalnoRa.Entities
{
    public class FavoritesMenuConfig : IConfig, IConfigExtended
    {
        #region Private Fields

        private int _userId;

        private string _description;

        private PermissionTypes _permissionType;
        
        private Dictionary<string, FavoriteMenu> _buttons;

        #endregion

        #region Constructors

        /// <summary>
        /// Construtor
        /// </summary>
        public FavoritesMenuConfig()
        {
            // Reads SystemSettings.CurrentUser, so a current user must be set. Json.NET also runs
            // this constructor when deserializing, before the stored values overwrite these
            // defaults.
            _userId = SystemSettings.CurrentUser.Id;

            _permissionType = PermissionTypes.CurrenUser;

            _buttons = new Dictionary<string, FavoriteMenu>();
        }

        #endregion

        #region Implements IConfig 

        public string Id
        {
            // Get-only, so JSON input cannot change it, and every instance reports the same id.
            get { return "FavoritesMenuConfig"; }
        }

        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        #endregion

        #region Implements IConfigExtended

        /// <summary>
        /// Property retrieves Id (from IConfig) as a String.
        /// </summary>
        /// <remarks>
        /// Does not permit value setting.
        /// </remarks>
        public string SecondaryId
        {
            get { return _userId.ToString(); }
        }

        /// <summary>
        /// Controls who has read permission for this configuration.
        /// </summary>
        public PermissionTypes PermissionType
        {
            get { return _permissionType; }
            set { _permissionType = value; }
        }

        # endregion

        #region Public Properties

        /// <summary>
        /// Keyed by string, and each value's Order gives its position; the orders need not be
        /// contiguous.
        /// </summary>
        public Dictionary<string, FavoriteMenu> Buttons
        {
            get { return _buttons; }
            set { _buttons = value; }
        }

        public int MaxOrder
        {
            get 
            {
                // Example: buttons with orders 2 and 5 give 5, so 6 is free. With no buttons the
                // result is 0 instead of the exception Max throws on an empty sequence.
                if (_buttons.Count > 0)
                {
                    return _buttons.Max(x => x.Value.Order);
                }

                return 0;
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Retrieves a JSON.Net string of this object
        /// </summary>
        /// <returns>A JSON.Net string version of this object</returns>
        public string Serialize()
        {
            if (this != null)
                return JsonConvert.SerializeObject(this);
            return string.Empty;
        }

        /// <summary>
        /// In-place deserializes a JSON.Net string.
        /// </summary>
        /// <returns>True if deserialized successfully, false otherwise.</returns>
        public bool Deserialize(string objectString)
        {
            FavoritesMenuConfig c = null;
            try
            {
                // Any parse failure is swallowed and reported as false, which leaves this instance
                // unchanged.
                c = JsonConvert.DeserializeObject<FavoritesMenuConfig>(objectString);
            }
            catch (Exception) { }

            if (c != null)
            {
                UserId = c.UserId;
                PermissionType = c.PermissionType;
                // The parsed object's button dictionary replaces the current one instead of being
                // merged into it.
                Buttons = c.Buttons;
                Description = c.Description;

                return true;
            }
            return false;
        }

        #endregion

    }
    
    public class FavoriteMenu
    {
        private int _order;

        private string _key;

        private string _caption;

        public FavoriteMenu(string key)
        {
            _key = key;
        }

        public int Order
        {
            get { return _order; }
            set { _order = value; }
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }
    }
}
