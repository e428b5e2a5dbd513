/*
 * Persists typed settings through ConfigProvider under a two-part key, a primary id and a
 * secondary id, each cut to at most 49 characters. It also keeps an optional in-memory copy keyed
 * as primary + "_" + secondary. Save overloads build the key, write through InsertUpdate, then add
 * or replace the Cache entry when GlobalVars.EnableConfigCache is on. Load overloads build the
 * same key and return the cached object on a hit; on a miss they read through provider.Get and
 * cache what came back. SecondaryIdMode picks the secondary id: the type name, a per-user layout
 * id or a per-terminal one. ConfigHelper<T> carries the ids and data and converts the data to and
 * from JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Newtonsoft.Json;

namespace RalnoRa.Framework
{
    public static class ConfigHelper
    {
		/// <summary>
		/// Shared by the Save, Load and Delete overloads, with each value holding (Id, SecondaryId,
		/// Data). Save and Load add or replace entries, Delete removes them, nothing expires them,
		/// and GetAll neither reads nor fills it. A Load hit returns the stored Data object itself,
		/// so for reference types a caller's changes to that object show up in later hits.
		/// </summary>
		public static Dictionary<string, System.Tuple<string, string, object>> Cache = new Dictionary<string, System.Tuple<string, string, object>>();
        #region Save
        /// <summary>
        /// The primary id is the type name, so Save&lt;Foo&gt;("Main", x) stores under Foo / Main
        /// with cache key "Foo_Main". The database write comes before the cache update, so if
        /// InsertUpdate throws, the cache keeps its earlier value.
        /// </summary>
        public static void Save<T>(string secondaryId, T data)
        {
            string id = typeof(T).Name;

            CheckIds(ref id, ref secondaryId);

            var config = new ConfigHelper<T>(id, secondaryId, data);
            var provider = new ConfigProvider();
            provider.InsertUpdate(config);
			if (GlobalVars.EnableConfigCache)
			{
				// Built from the ids after truncation, which makes it the same key the Load
				// overloads compute for these ids.
				string key = config.Id + "_" + config.SecondaryId;
				if (Cache.ContainsKey (key))
				{
					Cache [key] = new System.Tuple<string, string, object> (config.Id, config.SecondaryId, config.Data);
				}
				else
				{
					Cache.Add (key, new System.Tuple<string, string, object> (config.Id, config.SecondaryId, config.Data));
				}
			}
        }

        /// <summary>
        /// With SecondaryIdMode.Type both ids are the type name (Foo / Foo). Otherwise the switch
        /// picks the secondary id. User and any other mode give "LAYOUT_-1_" plus the current
        /// user's id, or "LAYOUT_-1_0" when no user is set. Terminal gives "LAYOUT_" plus
        /// IniFile.Terminal plus "_-1", so terminal 3 gives "LAYOUT_3_-1".
        /// </summary>
        public static void Save<T>(T data, SecondaryIdMode idMode)
        {
            string id = typeof(T).Name;

            CheckId(ref id);

            ConfigHelper<T> config = null;

            if (idMode.Equals(SecondaryIdMode.Type))
            {
                config = new ConfigHelper<T>(id, id, data);
            }
            else
            {
                string secondaryId = null;
                switch (idMode)
                {
                    case SecondaryIdMode.User:
                        secondaryId = "LAYOUT_-1_" + (SystemSettings.CurrentUser != null ? SystemSettings.CurrentUser.Id.ToString() : "0").ToString();
                        break;
                    case SecondaryIdMode.Terminal:
                        secondaryId = "LAYOUT_" + IniFile.Terminal.ToString() + "_-1";
                        break;
                    default:
                        secondaryId = "LAYOUT_-1_" + (SystemSettings.CurrentUser != null ? SystemSettings.CurrentUser.Id.ToString() : "0").ToString();
                        break;
                }

                // The layout id is built from runtime values, so it goes through the same
                // 49-character cut as every other id; otherwise Save and Load could derive
                // different keys.
                CheckId(ref secondaryId);
                config = new ConfigHelper<T>(id, secondaryId, data);
            }

            var provider = new ConfigProvider();

            provider.InsertUpdate(config);
			if (GlobalVars.EnableConfigCache)
			{
				string key = config.Id + "_" + config.SecondaryId;
				if (Cache.ContainsKey (key))
				{
					Cache [key] = new System.Tuple<string, string, object> (config.Id, config.SecondaryId, config.Data);
				}
				else
				{
					Cache.Add (key, new System.Tuple<string, string, object> (config.Id, config.SecondaryId, config.Data));
				}
			}
        }
        #endregion

        #region Save: Overlaoded functions
        /// <summary>
        /// Both ids come from the caller, so the cache key does not include T. With useCache false
        /// only the database is written, and any existing Cache entry for the key stays as it was.
        /// A later cached Load of that key then returns the object held before this call.
        /// </summary>
        public static void Save<T>(string id, string secondaryId, T data, bool useCache)
        {
            CheckIds(ref id, ref secondaryId);

            var config = new ConfigHelper<T>(id, secondaryId, data);
            var provider = new ConfigProvider();

            provider.InsertUpdate(config);
			if (useCache && GlobalVars.EnableConfigCache)
			{
				string key = config.Id + "_" + config.SecondaryId;
				if (Cache.ContainsKey (key))
				{
					Cache [key] = new System.Tuple<string, string, object> (config.Id, config.SecondaryId, config.Data);
				}
				else
				{
					Cache.Add (key, new System.Tuple<string, string, object> (config.Id, config.SecondaryId, config.Data));
				}
			}
        }

        /// <summary>
        /// Like the mode overload above but with an explicit primary id. In Type mode the secondary
        /// id becomes typeof(T).Name, so Save("Grid1", settings, Type) with settings of type
        /// GridSettings uses Grid1 / GridSettings.
        /// </summary>
        public static void Save<T>(string primaryId, T data, SecondaryIdMode idMode)
        {
            string id = primaryId;

            CheckId(ref id);

            ConfigHelper<T> config = null;

            if (idMode.Equals(SecondaryIdMode.Type))
            {
				string secondaryId = typeof(T).Name;
                CheckId(ref secondaryId);
                config = new ConfigHelper<T>(id, secondaryId, data);
            }
            else
            {
                string secondaryId = null;
                switch (idMode)
                {
                    case SecondaryIdMode.User:
                        secondaryId = "LAYOUT_-1_" + (SystemSettings.CurrentUser != null ? SystemSettings.CurrentUser.Id.ToString() : "0").ToString();
                        break;
                    case SecondaryIdMode.Terminal:
                        secondaryId = "LAYOUT_" + IniFile.Terminal.ToString() + "_-1";
                        break;
                    default:
                        secondaryId = "LAYOUT_-1_" + (SystemSettings.CurrentUser != null ? SystemSettings.CurrentUser.Id.ToString() : "0").ToString();
                        break;
                }

                CheckId(ref secondaryId);
                config = new ConfigHelper<T>(id, secondaryId, data);
            }

            var provider = new ConfigProvider();
            provider.InsertUpdate(config);
			if (GlobalVars.EnableConfigCache)
			{
				string key = config.Id + "_" + config.SecondaryId;
				if (Cache.ContainsKey (key))
				{
					Cache [key] = new System.Tuple<string, string, object> (config.Id, config.SecondaryId, config.Data);
				}
				else
				{
					Cache.Add (key, new System.Tuple<string, string, object> (config.Id, config.SecondaryId, config.Data));
				}
			}
        }
        #endregion

        #region SaveAsync
        /// <summary>
        /// Runs the matching Save on a BackgroundWorker thread and returns at once, so a Load right
        /// after may run before the write. The user or terminal part of the key is read when DoWork
        /// runs, not when this method is called. No RunWorkerCompleted handler is attached, so an
        /// exception from Save is not seen by the caller.
        /// </summary>
        public static void SaveAsync<T>(T data, SecondaryIdMode idMode)
        {
            System.ComponentModel.BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (a, b) =>
                {
                    Save<T>(data, idMode);
                };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Same as the overload above, with the explicit primary id captured by the lambda.
        /// </summary>
        public static void SaveAsync<T>(string primaryId, T data, SecondaryIdMode idMode)
        {
            System.ComponentModel.BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (a, b) =>
                {
                    Save<T>(primaryId, data, idMode);
                };
            bw.RunWorkerAsync();
        }
        #endregion

        #region Load
        /// <summary>
        /// The primary id is typeof(T).Name, and both ids are cut exactly as in
        /// Save&lt;T&gt;(secondaryId, data), so values written there are found here.
        /// </summary>
        public static T Load<T>(string secondaryId)
        {
            string primaryId = typeof(T).Name;

            CheckIds(ref primaryId, ref secondaryId);

            var requestConfig = new ConfigHelper<T>(primaryId, secondaryId);

			// Optional Caching
			string key = requestConfig.Id + "_" + requestConfig.SecondaryId;
			if (GlobalVars.EnableConfigCache && Cache.ContainsKey (key))
			{
				// A hit skips the database entirely. A value written to the store by code that
				// does not update Cache is not seen until this entry is replaced or removed.
				return (T)Cache [key].Item3;
			}

            var provider = new ConfigProvider();
            // Data is read from the request object after Get. If Get leaves Data unset, default(T)
            // is returned and, with caching on, that default is cached as well.
            provider.Get(requestConfig);

			// Optional Caching
			if (GlobalVars.EnableConfigCache && !Cache.ContainsKey (key))
			{
				// Add throws ArgumentException on a key that already exists, so the key is checked
				// again before adding.
				Cache.Add (key, new System.Tuple<string, string, object> (requestConfig.Id, requestConfig.SecondaryId, requestConfig.Data));
			}

            return requestConfig.Data;
        }

        /// <summary>
        /// Uses the same key rules as the Save mode overload. Load&lt;Foo&gt;(Type) reads Foo /
        /// Foo, and Load&lt;Foo&gt;(User) with user 12 reads Foo / LAYOUT_-1_12.
        /// </summary>
        public static T Load<T>(SecondaryIdMode idMode)
        {
            string primaryId = typeof(T).Name;

            CheckId(ref primaryId);

            ConfigHelper<T> requestConfig = null;

            if (idMode.Equals(SecondaryIdMode.Type))
            {
                requestConfig = new ConfigHelper<T>(primaryId, primaryId);
            }
            else
            {
                string secondaryId = null;
                switch (idMode)
                {
                    case SecondaryIdMode.User:
                        secondaryId = "LAYOUT_-1_" + (SystemSettings.CurrentUser != null ? SystemSettings.CurrentUser.Id.ToString() : "0").ToString();
                        break;
                    case SecondaryIdMode.Terminal:
                        secondaryId = "LAYOUT_" + IniFile.Terminal.ToString() + "_-1";
                        break;
                    default:
                        secondaryId = "LAYOUT_-1_" + (SystemSettings.CurrentUser != null ? SystemSettings.CurrentUser.Id.ToString() : "0").ToString();
                        break;
                }

                CheckId(ref secondaryId);
                requestConfig = new ConfigHelper<T>(primaryId, secondaryId);
            }

			// Optional Caching
			string key = requestConfig.Id + "_" + requestConfig.SecondaryId;
			if (GlobalVars.EnableConfigCache && Cache.ContainsKey (key))
			{
				return (T)Cache [key].Item3;
			}

            var provider = new ConfigProvider();
            provider.Get(requestConfig);

			// Optional Caching
			if (GlobalVars.EnableConfigCache && !Cache.ContainsKey (key))
			{
				Cache.Add (key, new System.Tuple<string, string, object> (requestConfig.Id, requestConfig.SecondaryId, requestConfig.Data));
			}

            return requestConfig.Data;
        }
        #endregion

        #region Load: Overloaded functions
        /// <summary>
        /// The key does not include T, so a cache entry stored under these ids with a different
        /// type makes the cast on a hit throw InvalidCastException. With useCache false the
        /// database is read and the cache is neither consulted nor filled.
        /// </summary>
        public static T Load<T>(string id, string secondaryId, bool useCache)
        {
            CheckIds(ref id, ref secondaryId);

            var requestConfig = new ConfigHelper<T>(id, secondaryId);

			// Optional Config Caching
			string key = requestConfig.Id + "_" + requestConfig.SecondaryId;
			if (useCache && GlobalVars.EnableConfigCache && Cache.ContainsKey (key))
			{
				return (T)Cache [key].Item3;
			}

            var provider = new ConfigProvider();
            provider.Get(requestConfig);

			// Optional Caching
			if (useCache && GlobalVars.EnableConfigCache && !Cache.ContainsKey (key))
			{
				Cache.Add (key, new System.Tuple<string, string, object> (requestConfig.Id, requestConfig.SecondaryId, requestConfig.Data));
			}

            return requestConfig.Data;
        }

        /// <summary>
        /// Secondary ids follow the same modes as Save, including the per-user fallback. User 12
        /// gives "LAYOUT_-1_12".
        /// </summary>
        public static T Load<T>(string primaryId, SecondaryIdMode idMode)
        {
            string id = primaryId;

            CheckId(ref id);

            ConfigHelper<T> requestConfig = null;

            // In Type mode the secondary id is typeof(T).Name. It matches Save<T>(primaryId, data,
            // Type) only when both calls use the same T.
            if (idMode.Equals(SecondaryIdMode.Type))
            {
                string secondaryId = typeof(T).Name;
                CheckId(ref secondaryId);
                requestConfig = new ConfigHelper<T>(id, secondaryId);
            }
            else
            {
                string secondaryId = null;
                switch (idMode)
                {
                    case SecondaryIdMode.User:
                        secondaryId = "LAYOUT_-1_" + (SystemSettings.CurrentUser != null ? SystemSettings.CurrentUser.Id.ToString() : "0").ToString();
                        break;
                    case SecondaryIdMode.Terminal:
                        secondaryId = "LAYOUT_" + IniFile.Terminal.ToString() + "_-1";
                        break;
                    default:
                        secondaryId = "LAYOUT_-1_" + (SystemSettings.CurrentUser != null ? SystemSettings.CurrentUser.Id.ToString() : "0").ToString();
                        break;
                }

                CheckId(ref secondaryId);
                requestConfig = new ConfigHelper<T>(id, secondaryId);
            }

			// Optional Caching
			string key = requestConfig.Id + "_" + requestConfig.SecondaryId;
			if (GlobalVars.EnableConfigCache && Cache.ContainsKey (key))
			{
				return (T)Cache [key].Item3;
			}

            var provider = new ConfigProvider();
            provider.Get(requestConfig);

			// Optional Caching
			if (GlobalVars.EnableConfigCache && !Cache.ContainsKey (key))
			{
				Cache.Add (key, new System.Tuple<string, string, object> (requestConfig.Id, requestConfig.SecondaryId, requestConfig.Data));
			}

            return requestConfig.Data;
        }
        #endregion

        #region CheckIds
        /// <summary>
        /// Truncates each id in place to its first 49 characters, so a 60-character name keeps
        /// characters 0 to 48. Ids that agree in those 49 characters share one storage key and one
        /// cache key. A null id throws NullReferenceException on Length.
        /// </summary>
        private static void CheckIds(ref string id, ref string secondaryId)
        {
            if (id.Length > 49)
            {
                id = id.Substring(0, 49);
            }

            if (secondaryId.Length > 49)
            {
                secondaryId = secondaryId.Substring(0, 49);
            }
        }

        /// <summary>
        /// Single-id form of CheckIds with the same 49-character limit and the same failure on
        /// null.
        /// </summary>
        private static void CheckId(ref string id)
        {
            if (id.Length > 49)
            {
                id = id.Substring(0, 49);
            }
        }
        #endregion

        /// <summary>
        /// A null or empty primaryId falls back to typeof(T).Name. The method returns the Data of
        /// each ConfigHelper&lt;T&gt; the provider yields for that primary id, straight from the
        /// provider, without touching Cache.
        /// </summary>
        public static List<T> GetAll<T>(string primaryId = null)
        {
            if (string.IsNullOrEmpty(primaryId))
            {
                primaryId = typeof(T).Name;
            }
            CheckId(ref primaryId); 
            return new ConfigProvider().GetAll<ConfigHelper<T>>(primaryId).Select(x => x.Data).ToList();
        }

        /// <summary>
        /// Deletes the entry typeof(T).Name / secondaryId. The Cache entry is dropped only when
        /// provider.Delete returns true, so a failed delete leaves any cached value in place.
        /// </summary>
        public static bool Delete<T>(string secondaryId)
        {
            CheckId(ref secondaryId);

            var config = new ConfigHelper<T>(typeof(T).Name, secondaryId);
            var provider = new ConfigProvider();
            bool returnValue = provider.Delete(config);

			// Supprimer du cache
			string key = config.Id + "_" + config.SecondaryId;
			if (returnValue && GlobalVars.EnableConfigCache && Cache.ContainsKey (key))
			{
				Cache.Remove (key);
			}
			return returnValue;
        }

        /// <summary>
        /// Builds the same keys as Load&lt;T&gt;(string, SecondaryIdMode), including the
        /// per-user fallback.
        /// </summary>
        public static bool Delete<T>(string primaryId, SecondaryIdMode idMode)
        {
            string id = primaryId;

            CheckId(ref id);

            ConfigHelper<T> config = null;

            if (idMode.Equals(SecondaryIdMode.Type))
            {
                string secondaryId = typeof(T).Name;
                CheckId(ref secondaryId);
                config = new ConfigHelper<T>(id, secondaryId);
            }
            else
            {
                string secondaryId = null;
                switch (idMode)
                {
                    case SecondaryIdMode.User:
                        secondaryId = "LAYOUT_-1_" + (SystemSettings.CurrentUser != null ? SystemSettings.CurrentUser.Id.ToString() : "0").ToString();
                        break;
                    case SecondaryIdMode.Terminal:
                        secondaryId = "LAYOUT_" + IniFile.Terminal.ToString() + "_-1";
                        break;
                    default:
                        secondaryId = "LAYOUT_-1_" + (SystemSettings.CurrentUser != null ? SystemSettings.CurrentUser.Id.ToString() : "0").ToString();
                        break;
                }

                CheckId(ref secondaryId);
                config = new ConfigHelper<T>(id, secondaryId);
            }

            var provider = new ConfigProvider();
            // As in the other Delete, the cache is touched only after the provider reports
            // success.
            bool returnValue = provider.Delete(config);

			// Supprimer du cache
			string key = config.Id + "_" + config.SecondaryId;
			if (returnValue && GlobalVars.EnableConfigCache && Cache.ContainsKey (key))
			{
				Cache.Remove (key);
			}

			return returnValue;
        }
    }

    /// <summary>
    /// IConfig carrier handed to ConfigProvider. Id and SecondaryId are fixed by the constructor
    /// and have no setters, while Data can be replaced through its property or by Deserialize.
    /// </summary>
    public class ConfigHelper<T> : IConfig
    {
        private string _id;
        private string _secondaryId;
        private T _data;

        /// <summary>
        /// Leaves both ids null and Data at default(T).
        /// </summary>
        public ConfigHelper()
        {
        }

        public ConfigHelper(string id, string secondaryId)
        {
            _id = id;
            _secondaryId = secondaryId;
        }

        public ConfigHelper(string id, string secondaryId, T data)
        {
            _id = id;
            _secondaryId = secondaryId;
            _data = data;
        }

        public T Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }
        public string Id
        {
            get
            {
                return _id;
            }
        }
        public string SecondaryId
        {
            get
            {
                return _secondaryId;
            }
        }

        /// <summary>
        /// Produces the Json.NET form of Data only; the ids are not part of the string.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(_data);
        }

        /// <summary>
        /// Replaces Data with the parsed value and returns true whenever it returns. For malformed
        /// JSON, JsonConvert throws instead of this method returning false.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            _data = JsonConvert.DeserializeObject<T>(objectString);
            return true;
        }
    }
}
