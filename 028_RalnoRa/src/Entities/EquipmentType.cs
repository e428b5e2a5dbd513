/*
 * Represents an equipment type with default accessories and default tasks, mapped to the
 * EquipmentTypes table through public ISimpleObject members. Fill reads accessories as a JSON
 * array of strings and reads tasks as JSON objects whose KeyIds are matched against every task
 * from SimpleObjectProvider. GetValue writes both back in the same shapes, so the two methods must
 * change together.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using RalnoRa.Utils;
using System.ComponentModel;
using RalnoRa.Business;
using Newtonsoft.Json;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
	[ClassTranslation(37517)]
	public class EquipmentType : ISimpleObject
	{
		#region Class Variables

		private ObservableCollection<Accessory> _defaultAccessories = new ObservableCollection<Accessory>();
		private ObservableCollection<InterventionTask> _defaulttasks = new ObservableCollection<InterventionTask>();

		private string _keyId;
		private string _description;
		private string[] _fields;
		private string[] _primaryKeys;

		#endregion

		#region Constructors

		public EquipmentType()
		{

		}
		#endregion Constructors

		#region Properties

		[ColumnWidth(75)]
		[DisplayNameLocalized(37415)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string KeyId
		{
			get { return _keyId; }
			set { _keyId = value; }
		}

		[DisplayNameLocalized(37416)]
		[ColumnWidth(200)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public ObservableCollection<Accessory> DefaultAccessories
		{
			get { return _defaultAccessories; }
			set { _defaultAccessories = value; }
		}

		public ObservableCollection<InterventionTask> DefaultTasks
		{
			get { return _defaulttasks; }
			set { _defaulttasks = value; }
		}


		#endregion

		#region ISimpleObject Implementation

		public string TableName
		{
			get { return "EquipmentTypes"; }
		}

		public string[] FieldList
		{
			get
			{
				// Built once per instance and then returned as the same array each time, so a
				// caller that changes an element also changes later reads.
				if (_fields == null)
					_fields = new[] { "KeyId", "Description", "DefaultAccessories","DefaultTasks" };
				return _fields;
			}
		}

		public string[] PrimaryKeys
		{
			get
			{
				if (_primaryKeys == null)
					_primaryKeys = new[] { "KeyId" };
				return _primaryKeys;
			}
		}

		/// <summary>
		/// Expects a non-null row that contains all four columns. DBNull columns and empty JSON
		/// arrays leave the current values as they are.
		/// </summary>
		public void Fill(DataRow dr)
		{
			if (!dr.IsNull("KeyId")) _keyId = dr["KeyId"].ToString();
			if (!dr.IsNull("Description")) _description = dr["Description"].ToString();
			if (!dr.IsNull("DefaultAccessories"))
			{
				var acc = JsonConvert.DeserializeObject<IEnumerable<string>>(dr["DefaultAccessories"].ToString());
				if (acc != null && acc.Count() > 0)
				{
					// Each string goes through Accessory's explicit conversion from string; for
					// example, ["Charger","Case"] gives two accessories in that order.
					_defaultAccessories = new ObservableCollection<Accessory>(acc.Select(x => { return (Accessory)x; }));
				}
			}

			if (!dr.IsNull("DefaultTasks"))
			{
				var defaulttask = JsonConvert.DeserializeObject<IEnumerable<InterventionTask>>(dr["DefaultTasks"].ToString());

				// The full task list is fetched whenever the column is non-null, even if the
				// stored list turns out to be empty.
				var STaskProvider = new SimpleObjectProvider<InterventionTask>();
				var allTasks = STaskProvider.GetAll();
				if (defaulttask != null && defaulttask.Count() > 0)
				{
					_defaulttasks = new ObservableCollection<InterventionTask>();
					foreach (var dt in defaulttask)
					{
						foreach (var at in allTasks)
						{
							if(dt.KeyId == at.KeyId)
							_defaulttasks.Add(JsonConvert.DeserializeObject<InterventionTask>(JsonConvert.SerializeObject(at)));
						}
					}
				}
			}
		}

		public object GetValue(string field)
		{
			switch (field.ToUpper())
			{
				case "KEYID": return this._keyId;
				case "DESCRIPTION": return this._description;
				// Only descriptions are written for accessories, matching the string array that
				// Fill reads, while tasks are written whole.
				case "DEFAULTACCESSORIES": return JsonConvert.SerializeObject(_defaultAccessories.Select(x => x.Description));
				case "DEFAULTTASKS": return JsonConvert.SerializeObject(_defaulttasks);
			}
			return null;
		}

		#endregion

	}
}
