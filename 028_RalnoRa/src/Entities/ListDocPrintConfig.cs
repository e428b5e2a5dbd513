/*
 * Stores a list of DocPrintConfig as a config under the fixed Id "ListDocPrintConfig" plus a
 * secondary id, and serializes the whole object to and from JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
	public class ListDocPrintConfig : IConfig
	{
		private List<DocPrintConfig> _listPrintConfig;
		private string _secundaryId;

		public List<DocPrintConfig> ListPrintConfig {
			get {
				return _listPrintConfig;
			}
			set {
				_listPrintConfig = value;
			}
		}

		public ListDocPrintConfig ()
		{
			_listPrintConfig = new List<DocPrintConfig> ();
		}

		public void SetSecundaryId(string secundaryId)
		{
			_secundaryId = secundaryId;
		}

		#region IConfig

		public string Id {
			get {
				return "ListDocPrintConfig";
			}
		}

		public string SecondaryId {
			get {
				return _secundaryId;
			}
		}

		public string Serialize ()
		{
			if (this != null)
			{
				return JsonConvert.SerializeObject (this);
			}
			return "";
		}

		/// <summary>
		/// The parsed values are copied into this instance. Invalid JSON returns false and leaves
		/// the current state as it was. A null list becomes an empty one. A null SecondaryId keeps
		/// the current value.
		/// </summary>
		public bool Deserialize (string objectString)
		{
			ListDocPrintConfig config;
			try
			{
				config = JsonConvert.DeserializeObject<ListDocPrintConfig>(objectString);
			}
			catch (System.Exception)
			{
				return false;
			}
			
			if (config != null)
			{
				if (config.ListPrintConfig != null)
				{
					ListPrintConfig = config.ListPrintConfig;
				}
				else
				{
					ListPrintConfig = new List<DocPrintConfig> ();
				}

				if (config.SecondaryId != null)
				{
					_secundaryId = config.SecondaryId;
				}
				
				return true;
			}
			
			return false;
		}

		#endregion
	}
}
