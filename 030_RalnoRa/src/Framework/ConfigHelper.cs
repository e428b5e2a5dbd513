using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{/// <summary>
    /// Is used to load and save data on the name of the data-type e.g. Config&lt;string&gt;
    /// or to save data on types used in the Windows UI from the Preferences Editor.
    /// </summary>
    /// <remarks>
    /// <para>Normally the ConfigHelper is accessed static meaning you don't need to call the
    /// constructors. There are several Load and Save functions. If you Load or Save something with the same parameters but using different functions it is
    /// not guaranteed that this is the same data written to the database. You can use all 'idModes' with
    /// <see cref="ConfigHelper.Save&lt;T&gt;(string, T, SecondaryIdMode)"/> and get different results.
    /// @see Generic class GenericCollectionConfig&lt;T&gt; if you want to load and save collection. IdMode is always SecondaryIdMode.Type in that case.</para> 
    /// </remarks>
    public static class ConfigHelper
    {
        #region Save

        /// <summary>
        /// Saves some data of type T to data base using id which is similar to the
        /// Windows-PreferenceEditor. An example would be: "Series with ID=1332". Using this
        /// id in combination with <see cref="Load&lt;T&gt;(string)"/> will retireve the same data.
        /// The id you should use is the same as for Load.
        /// </summary>
        /// <remarks>If you use same secondaryId more than once data saved before will be overwritten</remarks>
        /// <param name="secondaryId">Secondary id of data to save on database</param>
        /// <param name="data">Data to save e.g. a customized diagram</param>
        /// <exception cref="Exception">Throws if save fails</exception>
        public static void Save<T>(string secondaryId, T data)
        {
            // typeof(T).Name has no namespace or generic arguments. List<int> and List<string>
            // both give "List`1", so such types share one primary id.
            string primaryId = typeof(T).Name;

            // Both ids are cut to 49 characters. A 60-character id is stored and cached under its
            // first 49, so ids that differ only after that point address the same record.
            CheckIds(ref primaryId, ref secondaryId);

            ConfigHelper<T> confighelper = new ConfigHelper<T>(primaryId, secondaryId, data);
            var configProvider = new ConfigProvider();
            // The database is written first. If InsertUpdate throws, the cache is left unchanged.
            configProvider.InsertUpdate(confighelper);

            // in Cash speichern
            if (GlobalVars.EnableConfigCache)
            {
                // The key is built from the truncated ids as Id + "_" + SecondaryId, matching the
                // key Load builds for the same arguments. An existing entry is replaced, so the
                // next cached Load returns this data.
                var key = confighelper.Id + "_" + confighelper.SecondaryId;
                if (Cache.ContainsKey(key))
                {
                    Cache[key] = new Tuple<string, string, object>(confighelper.Id, confighelper.SecondaryId, confighelper.Data);
                }
                else
                {
                    Cache.Add(key, new Tuple<string, string, object>(confighelper.Id, confighelper.SecondaryId, confighelper.Data));
                }
            }
        }

        /// <summary>Saves the one setting of its type (SecondaryIdMode.Type).</summary>
        public static void Save<T>(T data)
        {
            Save(data, SecondaryIdMode.Type);
        }

        /// <summary>
        /// Saves some data of type T with IdMode specified by caller.
        /// </summary>
        /// <param name="data">Data to save e.g. a customized diagram</param>
        /// <param name="idMode">Determines the sceondary id to use
        /// <para><b>User</b>Data depends on the user which is currently logged in</para>
        /// <para><b>Terminal</b>Data depends on the Terminal (ID in File: ralnora.ini)</para>
        /// <para><b>Type</b>Data is an individual data for all users/terminals, the data is saved ones and available for all all users/terminals</para>
        /// <para><b>Default</b>Data depends on the current user</para></param>
        /// <exception cref="Exception">Throws if save fails</exception>
        public static void Save<T>(T data, SecondaryIdMode idMode)
        {
            string primaryId = typeof(T).Name;
            CheckId(ref primaryId);

            ConfigHelper<T> confighelper;
            if (idMode.Equals(SecondaryIdMode.Type))
            {
                // Type mode uses the type name as both ids, so one record is shared by all users
                // and terminals.
                confighelper = new ConfigHelper<T>(primaryId, primaryId, data);
            }
            else
            {
                string secondaryId;
                switch (idMode)
                {
                    case SecondaryIdMode.User:
                        // User mode gives "LAYOUT_-1_<user id>", e.g. "LAYOUT_-1_17" for user 17.
                        // With no user logged in it is "LAYOUT_-1_0", shared by every session
                        // without a user.
                        secondaryId = "LAYOUT_" + "-1" + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString()).ToString();
                        break;
                    case SecondaryIdMode.XmlPerModule:
                        secondaryId = typeof(T).Name;
                        break;
                    case SecondaryIdMode.RoomPcAndUser:
                        secondaryId = "LAYOUT_" + IniFile.Terminal + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString());
                        break;
                    case SecondaryIdMode.Terminal:
                        // Terminal mode gives "LAYOUT_<terminal>_-1", e.g. "LAYOUT_4_-1", the same
                        // for every user on that terminal.
                        secondaryId = "LAYOUT_" + IniFile.Terminal + "_" + "-1";
                        break;
                    // Any other mode is keyed like User.
                    default:
                        secondaryId = "LAYOUT_" + "-1" + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString()).ToString();
                        break;
                }

                // The built id is truncated like any other.
                CheckId(ref secondaryId);

                confighelper = new ConfigHelper<T>(primaryId, secondaryId, data);
            }
            var configProvider = new ConfigProvider();
            configProvider.InsertUpdate(confighelper);

            // in Cash speichern
            if (GlobalVars.EnableConfigCache)
            {
                var key = confighelper.Id + "_" + confighelper.SecondaryId;
                if (Cache.ContainsKey(key))
                {
                    Cache[key] = new Tuple<string, string, object>(confighelper.Id, confighelper.SecondaryId, confighelper.Data);
                }
                else
                {
                    Cache.Add(key, new Tuple<string, string, object>(confighelper.Id, confighelper.SecondaryId, confighelper.Data));
                }
            }
        }

        /// <summary>
        /// Saves some data of type T to data base using id which is similar to the
        /// Windows-PreferenceEditor. An example would be: "Series with ID=1332". Using this
        /// id in combination with <see cref="Load&lt;T&gt;(string, string, bool)"/> will retireve the same data.
        /// The id you should use is the same as for Load.
        /// </summary>
        /// <param name="id">Id of data to save on database</param>
        /// <param name="secondaryId">Secondary id of data to save on database</param>
        /// <param name="data">Data to save e.g. a customized diagram</param>
        /// <param name="useCache">Use only for updating several config for performance reasons</param>
        /// <exception cref="Exception">Throws if save fails</exception>
        public static void Save<T>(string id, string secondaryId, T data, bool useCache)
        {
            CheckIds(ref id, ref secondaryId);

            ConfigHelper<T> confighelper = new ConfigHelper<T>(id, secondaryId, data);
            var configProvider = new ConfigProvider();
            configProvider.InsertUpdate(confighelper);

            // in Cash speichern
            if (useCache && GlobalVars.EnableConfigCache)
            {
                var key = confighelper.Id + "_" + confighelper.SecondaryId;
                if (Cache.ContainsKey(key))
                {
                    Cache[key] = new Tuple<string, string, object>(confighelper.Id, confighelper.SecondaryId, confighelper.Data);
                }
                else
                {
                    Cache.Add(key, new Tuple<string, string, object>(confighelper.Id, confighelper.SecondaryId, confighelper.Data));
                }
            }
        }

        /// <summary>
        /// Saves some data of type T to data base using id which is similar to the
        /// Windows-PreferenceEditor. An example would be: "Series with ID=1332". Using this
        /// id in combination with <see cref="Load&lt;T&gt;(string, SecondaryIdMode)"/> will retireve the same data.
        /// The id you should use is the same as for Load.
        /// </summary>
        /// <param name="primaryId">Id of data to save on database</param>
        /// <param name="data">Data to save e.g. a customized diagram</param>
        /// <param name="idMode">Determines the sceondary id to use
        /// <para><b>User</b>Data depends on the user which is currently logged in</para>
        /// <para><b>Terminal</b>Data depends on the Terminal (ID in File: ralnora.ini)</para>
        /// <para><b>Type</b>Data is an individual data for all users/terminals, the data is saved ones and available for all all users/terminals</para>
        /// <para><b>Default</b>Data depends both on current user and terminal</para></param>
        /// <exception cref="Exception">Throws if save fails</exception>
        public static void Save<T>(string primaryId, T data, SecondaryIdMode idMode)
        {
            string id = primaryId;
            CheckId(ref id);

            ConfigHelper<T> confighelper;
            if (idMode.Equals(SecondaryIdMode.Type))
            {
                // In Type mode here the primary id comes from the caller and the secondary id is
                // the type name.
                string secondaryId = typeof(T).Name;
                CheckId(ref secondaryId);
                confighelper = new ConfigHelper<T>(id, secondaryId, data);
            }
            else
            {
                string secondaryId;
                switch (idMode)
                {
                    case SecondaryIdMode.User:
                        secondaryId = "LAYOUT_" + "-1" + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString()).ToString();
                        break;
                    case SecondaryIdMode.XmlPerModule:
                        secondaryId = typeof(T).Name;
                        break;
                    case SecondaryIdMode.RoomPcAndUser:
                        secondaryId = "LAYOUT_" + IniFile.Terminal + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString());
                        break;
                    case SecondaryIdMode.Terminal:
                        secondaryId = "LAYOUT_" + IniFile.Terminal + "_" + "-1";
                        break;
                    default:
                        secondaryId = "LAYOUT_" + IniFile.Terminal.ToString() + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString()).ToString();
                        break;
                }

                CheckId(ref secondaryId);

                confighelper = new ConfigHelper<T>(id, secondaryId, data);
            }
            var configProvider = new ConfigProvider();
            configProvider.InsertUpdate(confighelper);

            // in Cash speichern
            if (GlobalVars.EnableConfigCache)
            {
                var key = confighelper.Id + "_" + confighelper.SecondaryId;
                if (Cache.ContainsKey(key))
                {
                    Cache[key] = new Tuple<string, string, object>(confighelper.Id, confighelper.SecondaryId, confighelper.Data);
                }
                else
                {
                    Cache.Add(key, new Tuple<string, string, object>(confighelper.Id, confighelper.SecondaryId, confighelper.Data));
                }
            }
        }

        public static void SaveAsync<T>(T data, SecondaryIdMode idMode)
        {
            // Returns before the save runs, and the save runs on a pool thread. The
            // BackgroundWorker catches any exception from Save, and with no RunWorkerCompleted
            // handler attached it reaches no caller.
            var bg = new BackgroundWorker();
            bg.DoWork += (x, y) => { Save<T>(data, idMode); };
            bg.RunWorkerAsync();
        }

        public static void SaveAsync<T>(string primaryId, T data, SecondaryIdMode idMode)
        {
            // Same behaviour as above, with a caller-given primary id.
            var bg = new BackgroundWorker();
            bg.DoWork += (x, y) => { Save<T>(primaryId, data, idMode); };
            bg.RunWorkerAsync();
        }

        #endregion

        #region Load

        /// <summary>
        /// Loads a specific data from the database which was stored together with an id, which is given
        /// as a parameter to this method.
        /// </summary>
        /// <param name="secondaryId">Secondary id which has been used for saving data before</param>
        /// <returns>Data stored to database for given id</returns>
        public static T Load<T>(string secondaryId)
        {
            // The primary id and truncation match Save<T>(string, T), so the same secondary id
            // finds the same record.
            string primaryId = typeof(T).Name;
            CheckIds(ref primaryId, ref secondaryId);

            ConfigHelper<T> ch = new ConfigHelper<T>(primaryId, secondaryId);

            // aus cache laden
            var key = ch.Id + "_" + ch.SecondaryId;
            // A cache hit returns without reading the database, so changes made in the database
            // outside this cache are not seen.
            if (GlobalVars.EnableConfigCache && Cache.ContainsKey(key))
            {
                return (T)Cache[key].Item3;
            }
            else
            {
                var configProvider = new ConfigProvider();
                configProvider.Get(ch);
                // The loaded result is cached as it is. Later loads of this key skip the database
                // until a Save or Delete here replaces or removes the entry.
                if (GlobalVars.EnableConfigCache && !Cache.ContainsKey(key))
                    Cache.Add(key, new Tuple<string, string, object>(ch.Id, ch.SecondaryId, ch.Data));
            }

            return ch.Data;
        }

        /// <summary>Loads the one setting of its type (SecondaryIdMode.Type), as Save(data) stores it.</summary>
        public static T Load<T>()
        {
            return Load<T>(SecondaryIdMode.Type);
        }

        /// <summary>
        /// Loads previosly saved data of type T depending on the IdMode selected by user.
        /// </summary>
        /// <param name="idMode">Determines the sceondary id to use
        /// <para><b>User</b>Data depends on the user which is currently logged in</para>
        /// <para><b>Terminal</b>Data depends on the Terminal (ID in File: ralnora.ini)</para>
        /// <para><b>Type</b>Data is an individual data for all users/terminals, the data is saved ones and available for all all users/terminals</para>
        /// <para><b>Default</b>Data depends on the current user</para></param>
        /// <returns>Data loaded from datbase</returns>
        public static T Load<T>(SecondaryIdMode idMode)
        {
            string primaryId = typeof(T).Name;
            CheckId(ref primaryId);

            ConfigHelper<T> ch;
            if (idMode.Equals(SecondaryIdMode.Type))
            {
                // Type mode reads the record written by Save<T>(T, SecondaryIdMode.Type), where
                // both ids are the type name.
                ch = new ConfigHelper<T>(primaryId, primaryId);
            }
            else
            {
                string secondaryId;
                switch (idMode)
                {
                    case SecondaryIdMode.User:
                        secondaryId = "LAYOUT_" + "-1" + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString()).ToString();
                        break;
                    case SecondaryIdMode.XmlPerModule:
                        secondaryId = typeof(T).Name;
                        break;
                    case SecondaryIdMode.RoomPcAndUser:
                        secondaryId = "LAYOUT_" + IniFile.Terminal + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString());
                        break;
                    case SecondaryIdMode.Terminal:
                        secondaryId = "LAYOUT_" + IniFile.Terminal + "_" + "-1";
                        break;
                    default:
                        secondaryId = "LAYOUT_" + "-1" + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString()).ToString();
                        break;
                }

                CheckId(ref secondaryId);

                ch = new ConfigHelper<T>(primaryId, secondaryId);
            }

            // aus cache laden
            var key = ch.Id + "_" + ch.SecondaryId;
            if (GlobalVars.EnableConfigCache && Cache.ContainsKey(key))
            {
                return (T)Cache[key].Item3;
            }
            else
            {
                var configProvider = new ConfigProvider();
                configProvider.Get(ch);
                if (GlobalVars.EnableConfigCache && !Cache.ContainsKey(key))
                    Cache.Add(key, new Tuple<string, string, object>(ch.Id, ch.SecondaryId, ch.Data));
            }

            return ch.Data;
        }

        /// <summary>
        /// As Load&lt;T&gt;(idMode); without useCache the data is read from the database again (the
        /// cached copies of T are dropped first).
        /// </summary>
        public static T Load<T>(SecondaryIdMode idMode, bool useCache)
        {
            if (!useCache)
            {
                string primaryId = typeof(T).Name;
                CheckId(ref primaryId);
                foreach (var key in Cache.Where(x => x.Value.Item1 == primaryId).Select(x => x.Key).ToList())
                    Cache.Remove(key);
            }
            return Load<T>(idMode);
        }

        /// <summary>
        /// Loads a specific data from the database which was stored together with an id, which is given
        /// as a parameter to this method.
        /// </summary>
        /// <param name="id">Id which has been used for saving data before</param>
        /// <param name="secondaryId">Secondary id which has been used for saving data before</param>
        /// <param name="useCache">Use only for updating several config for performance reasons</param>
        /// <returns>Data stored to database for given id</returns>
        public static T Load<T>(string id, string secondaryId, bool useCache)
        {
            CheckIds(ref id, ref secondaryId);

            ConfigHelper<T> ch = new ConfigHelper<T>(id, secondaryId);

            // aus cache laden
            var key = ch.Id + "_" + ch.SecondaryId;
            // With useCache false the read goes straight to the database and nothing is added to
            // the cache. An existing entry is not removed either.
            if (useCache && GlobalVars.EnableConfigCache && Cache.ContainsKey(key))
            {
                return (T)Cache[key].Item3;
            }
            else
            {
                var configProvider = new ConfigProvider();
                configProvider.Get(ch);
                if (useCache && GlobalVars.EnableConfigCache && !Cache.ContainsKey(key))
                    Cache.Add(key, new Tuple<string, string, object>(ch.Id, ch.SecondaryId, ch.Data));
            }

            return ch.Data;
        }

        /// <summary>
        /// Loads a specific data from the database which was stored together with an id, which is given
        /// as a parameter to this method.
        /// </summary>
        /// <param name="primaryId">Id which has been used for saving data before</param>
        /// <param name="idMode">Determines the sceondary id to use
        /// <para><b>User</b>Data depends on the user which is currently logged in</para>
        /// <para><b>Terminal</b>Data depends on the Terminal (ID in File: ralnora.ini)</para>
        /// <para><b>Type</b>Data is an individual data for all users/terminals, the data is saved ones and available for all all users/terminals</para>
        /// <para><b>Default</b>Data depends both on current user and terminal</para></param>
        /// <returns>Data stored to database for given id</returns>
        public static T Load<T>(string primaryId, SecondaryIdMode idMode)
        {
            string id = primaryId;
            CheckId(ref id);

            ConfigHelper<T> ch;
            if (idMode.Equals(SecondaryIdMode.Type))
            {
                // Pairs the caller's primary id with the type name, as Save<T>(string, T,
                // SecondaryIdMode) does in Type mode.
                string secondaryId = typeof(T).Name;
                CheckId(ref secondaryId);
                ch = new ConfigHelper<T>(id, secondaryId);
            }
            else
            {
                string secondaryId;
                switch (idMode)
                {
                    case SecondaryIdMode.User:
                        secondaryId = "LAYOUT_" + "-1" + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString()).ToString();
                        break;
                    case SecondaryIdMode.XmlPerModule:
                        secondaryId = typeof(T).Name;
                        break;
                    case SecondaryIdMode.RoomPcAndUser:
                        secondaryId = "LAYOUT_" + IniFile.Terminal + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString());
                        break;
                    case SecondaryIdMode.Terminal:
                        secondaryId = "LAYOUT_" + IniFile.Terminal + "_" + "-1";
                        break;
                    default:
                        // Terminal 4 and user 17 give "LAYOUT_4_17"; with no user logged in the
                        // user part is "0".
                        secondaryId = "LAYOUT_" + IniFile.Terminal.ToString() + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString()).ToString();
                        break;
                }

                CheckId(ref secondaryId);

                ch = new ConfigHelper<T>(id, secondaryId);
            }

            // aus cache laden
            var key = ch.Id + "_" + ch.SecondaryId;
            if (GlobalVars.EnableConfigCache && Cache.ContainsKey(key))
            {
                return (T)Cache[key].Item3;
            }
            else
            {
                var configProvider = new ConfigProvider();
                configProvider.Get(ch);
                if (GlobalVars.EnableConfigCache && !Cache.ContainsKey(key))
                    Cache.Add(key, new Tuple<string, string, object>(ch.Id, ch.SecondaryId, ch.Data));
            }

            return ch.Data;
        }

        /// <summary>
        /// Keeps at most 49 characters of each id; shorter ids pass unchanged. A null id throws
        /// NullReferenceException.
        /// </summary>
        private static void CheckIds(ref string id, ref string secondaryId)
        {
            if (id.Length > 49)
                id = id.Substring(0, 49);
            if (secondaryId.Length > 49)
                secondaryId = secondaryId.Substring(0, 49);
        }

        private static void CheckId(ref string id)
        {
            if (id.Length > 49)
                id = id.Substring(0, 49);
        }

        public static List<T> GetAll<T>(string primaryId = null)
        {
            // A null or empty primaryId falls back to the type name, truncated like the other ids.
            if (string.IsNullOrEmpty(primaryId)) primaryId = typeof(T).Name;
            CheckId(ref primaryId);
            var configProvider = new ConfigProvider();
            // Reads go straight to the database; the cache is neither used nor filled.
            return configProvider.GetAll<ConfigHelper<T>>(primaryId).Select(x => x.Data).ToList();
        }
        #endregion

        /// <summary>
        /// loescht den datensatz aus der db
        /// </summary>
        public static bool Delete<T>(string secondaryId)
        {
            CheckId(ref secondaryId);
            IConfig ch = new ConfigHelper<T>(typeof(T).Name, secondaryId);
            var configProvider = new ConfigProvider();
            // loeschen
            var result = configProvider.Delete(ch);

            var key = ch.Id + "_" + ch.SecondaryId;
            // The cache entry is removed only when the provider reports a delete. After a failed
            // delete, Load still returns the cached value.
            if (result && GlobalVars.EnableConfigCache)
            {
                if (Cache.ContainsKey(key))
                    Cache.Remove(key);
            }

            return result;
        }

        /// <summary>
        /// loescht den datensatz aus der db
        /// </summary>
        public static bool Delete<T>(string primaryId, SecondaryIdMode idMode)
        {
            string id = primaryId;
            CheckId(ref id);

            ConfigHelper<T> ch;
            if (idMode.Equals(SecondaryIdMode.Type))
            {
                string secondaryId = typeof(T).Name;
                CheckId(ref secondaryId);
                ch = new ConfigHelper<T>(id, secondaryId);
            }
            else
            {
                string secondaryId;
                switch (idMode)
                {
                    case SecondaryIdMode.User:
                        secondaryId = "LAYOUT_" + "-1" + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString()).ToString();
                        break;
                    case SecondaryIdMode.XmlPerModule:
                        secondaryId = typeof(T).Name;
                        break;
                    case SecondaryIdMode.RoomPcAndUser:
                        secondaryId = "LAYOUT_" + IniFile.Terminal + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString());
                        break;
                    case SecondaryIdMode.Terminal:
                        secondaryId = "LAYOUT_" + IniFile.Terminal + "_" + "-1";
                        break;
                    default:
                        // Terminal and user are combined as in the matching Load, e.g.
                        // "LAYOUT_4_17".
                        secondaryId = "LAYOUT_" + IniFile.Terminal.ToString() + "_" + (SystemSettings.CurrentUser == null ? "0" : SystemSettings.CurrentUser.Id.ToString()).ToString();
                        break;
                }

                CheckId(ref secondaryId);

                ch = new ConfigHelper<T>(id, secondaryId);
            }

            var configProvider = new ConfigProvider();
            // loeschen
            var result = configProvider.Delete(ch);

            // aus cache loeschen
            var key = ch.Id + "_" + ch.SecondaryId;
            // As above, the cache changes only after a reported delete, keyed by the truncated
            // ids.
            if (result && GlobalVars.EnableConfigCache)
            {
                if (Cache.ContainsKey(key))
                    Cache.Remove(key);
            }

            return result;
        }

        /// <summary>
        /// cache
        /// </summary>
        public static Dictionary<string, Tuple<string, string, object>> Cache = new Dictionary<string, Tuple<string, string, object>>();
    }
}
