/*
 * Business-layer entry point for configuration records. Each method hands an IConfig or a type
 * argument to the static Db class and returns its result unchanged, except Save, which chooses
 * between insert and update itself.
 */
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class ConfigBO
    {
		public static ConfigBO _instance;
		private ConfigBO _config;

		#region Constructors

		public ConfigBO()
		{
		}
		
		public ConfigBO(ConfigBO config)
		{
			_config = config;
		}

		#endregion

		#region Class Methods

		public static ConfigBO GetInstance()
		{
			if (_instance == null)
				_instance = new ConfigBO();
			return _instance;
		}
		
		public ConfigBO Config
		{
			get { return _config; }
			set { _config = value; }
		}

		/// <summary>
		/// Checks for an existing record first, so one call covers both new and stored configs. It
		/// returns true only when the chosen Db call returned 0.
		/// </summary>
		public bool Save(IConfig config)
		{			
			int result;
    		if(Db.ConfigExists(config))
			{
				result = Db.ConfigUpdate(config);
			}
			else
			{
				result = Db.ConfigInsert(config);
			}

			return (result == 0); // Return True / False
		}

		#endregion

		#region Data Methods

		public int DbInsert(IConfig config)
		{			
			return Db.ConfigInsert(config);
		}

		public int DbUpdate(IConfig config)
		{			
			return Db.ConfigUpdate(config);
		}

		public int DbDelete(IConfig config)
		{			
			return Db.ConfigDelete(config);
		}

		public bool DbSelect(IConfig config)
		{			
			return Db.ConfigSelect(config);
		}

		public List<T> GetAll<T>() where T : IConfig, new()
		{
			// Passes null as the user filter; the overload below passes a UserBE instead.
			return Db.GetAll<T>(null);
		}

		public List<T> GetAll<T>(UserBE userToFilter) where T : IConfig, new()
		{
			return Db.GetAll<T>(userToFilter);
		}

        #endregion
    }
}
