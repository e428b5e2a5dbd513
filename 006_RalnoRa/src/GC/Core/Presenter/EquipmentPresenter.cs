/*
 * Manages equipment records for the screens and for tabular import, keeping the shared
 * GlobalVars.GlobalListEquipment collection in step with what EquipmentProvider stores. Reads and
 * lookups are served from that in-memory collection. Save and Delete go to the provider first and
 * change the collection only after the provider reports success. Import runs in two steps:
 * GetFields offers the fields a user can map, then, once Config holds the mapped fields,
 * GetColumns and Parse turn each DataRow into a new or existing Equipment ready for Validate and
 * Save. Find, GetDescription and GetKeyAndDescription serve lookup controls through IEntityLookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Presenter
{
	public class EquipmentPresenter : PresenterBase<Equipment>, ISwiftImport, IEntityLookup<Equipment, int>
	{
		private EquipmentProvider _provider = new EquipmentProvider();

		/// <summary>
		/// Optional filter set by the second constructor. When it is null or empty, GetEntityList
		/// returns every equipment; otherwise it returns only those whose EntityKeyId matches
		/// exactly.
		/// </summary>
		private string _entityKeyId;

		private EntityModelPresenter _modelPresenter;

		private EquipmentBrandPresenter _presenterBrand = new EquipmentBrandPresenter();

		private EquipmentModelPresenter _presenterModel = new EquipmentModelPresenter();

		/// <summary>
		/// Exposes the shared global collection itself, not a copy, so every holder of this
		/// property sees the additions and removals made by Save and Delete.
		/// </summary>
		public ObservableCollection<Equipment> EquipmentList => GlobalVars.GlobalListEquipment;

		/// <summary>
		/// Created on first use, since only Parse needs it, to apply a default entity model to
		/// newly imported equipment.
		/// </summary>
		private EntityModelPresenter ModelPresenter
		{
			get
			{
				if (_modelPresenter == null)
				{
					_modelPresenter = new EntityModelPresenter();
				}
				return _modelPresenter;
			}
		}

		public EquipmentPresenter()
		{
		}

		public EquipmentPresenter(string entityKeyId)
		{
			this._entityKeyId = entityKeyId;
		}

		/// <summary>
		/// Both branches convert id to int with Convert.ChangeType, so a string key must hold a
		/// number: "12" finds the equipment with Id 12, while "abc" throws a FormatException. Any
		/// other key type returns null without searching.
		/// </summary>
		public override Equipment GetEntity<K>(K id)
		{
			if (((object)id) is int)
			{
				return GlobalVars.GlobalListEquipment.FirstOrDefault((Equipment x) => x.Id == (int)Convert.ChangeType(id, typeof(int)));
			}
			if (((object)id) is string)
			{
				return GlobalVars.GlobalListEquipment.FirstOrDefault((Equipment x) => x.Id == (int)Convert.ChangeType(id, typeof(int)));
			}
			return null;
		}

		/// <summary>
		/// ToList returns a copy, so adding to or removing from the result leaves the global
		/// collection unchanged. The LoadFullData flag is not used.
		/// </summary>
		public override List<Equipment> GetEntityList(bool LoadFullData = false)
		{
			if (string.IsNullOrEmpty(_entityKeyId))
			{
				return GlobalVars.GlobalListEquipment.ToList();
			}
			return GlobalVars.GlobalListEquipment.Where((Equipment x) => x.EntityKeyId == _entityKeyId).ToList();
		}

		/// <summary>
		/// When the provider save fails, this returns false and touches neither the collection nor
		/// the brand and model.
		/// </summary>
		public override bool Save(Equipment value, bool isNew)
		{
			if (_provider.Save(value, isNew))
			{
				// A brand or model flagged Temporary is saved as a new record only after the
				// equipment itself has been stored.
				if (value.Brand.Temporary)
				{
					_presenterBrand.Save(value.Brand, isNew: true);
				}
				if (value.Model.Temporary)
				{
					_presenterModel.Save(value.Model, isNew: true);
				}
				if (isNew)
				{
					GlobalVars.GlobalListEquipment.Add(value);
					DataOperationsManager.OnCreate(value);
				}
				else
				{
					// For an update, the cached entry with the same Id is replaced by the passed
					// object at the same index, so list order is kept. OnUpdate is raised even
					// when no cached entry is found.
					Equipment equipment = GlobalVars.GlobalListEquipment.FirstOrDefault((Equipment x) => x.Id == value.Id);
					if (equipment != null)
					{
						int num = GlobalVars.GlobalListEquipment.IndexOf(equipment);
						if (num > -1)
						{
							GlobalVars.GlobalListEquipment.Remove(equipment);
							GlobalVars.GlobalListEquipment.Insert(num, value);
						}
					}
					DataOperationsManager.OnUpdate(value);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The confirmation prompt appears only when the user preference asks for it; with the
		/// preference off, the delete goes ahead at once. Answering No returns false with no
		/// further message.
		/// </summary>
		public override bool Delete(Equipment value)
		{
			MessageResult messageResult = MessageResult.None;
			if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
			{
				messageResult = MessageDispatcher.Show(Language.Translate(41701), Language.Translate(41692), MessageButton.YesNo, MessageImage.Question);
			}
			if (messageResult == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
			{
				if (_provider.Delete(value))
				{
					// Both the thumbnail and the full picture are removed only when a thumbnail id
					// is set; PictureId is not checked on its own.
					if (!object.Equals(value.ThumbId, Guid.Empty))
					{
						PictureResourceManager pictureResourceManager = new PictureResourceManager();
						pictureResourceManager.Delete(value.ThumbId);
						pictureResourceManager.Delete(value.PictureId);
					}
					// The cache entry is found by Id rather than by reference, so passing a copy
					// of the entity still removes the cached one.
					Equipment equipment = GlobalVars.GlobalListEquipment.FirstOrDefault((Equipment x) => x.Id == value.Id);
					if (equipment != null)
					{
						GlobalVars.GlobalListEquipment.Remove(equipment);
					}
					DataOperationsManager.OnDelete(value);
					MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(41702));
					return true;
				}
				// A provider failure shows an error message and then falls through to return
				// false.
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36153), Language.Translate(36155));
			}
			return false;
		}

		/// <summary>
		/// Always loads the plain list, whatever LoadFullData is passed.
		/// </summary>
		public override IList GetAll(bool LoadFullData = false)
		{
			return GetEntityList(LoadFullData: false);
		}

		/// <summary>
		/// Casts directly, so a value that is not an Equipment throws InvalidCastException.
		/// </summary>
		public override bool Save(object value, bool isNew)
		{
			return Save((Equipment)value, isNew);
		}

		public override bool Delete(object value)
		{
			return Delete((Equipment)value);
		}

		/// <summary>
		/// Searches only the in-memory collection and returns null when no Id matches.
		/// </summary>
		public Equipment Get(int id)
		{
			return GlobalVars.GlobalListEquipment.FirstOrDefault((Equipment x) => x.Id == id);
		}

		public int GetNextFreeId()
		{
			return _provider.GetNextFreeId();
		}

		public Type ModelType => typeof(Equipment);

		public PresenterBase Presenter => this;

		public SwiftImportConfig Config { get; set; }

		public SwiftImportDataSource Source { get; set; }

		/// <summary>
		/// Collects errors instead of throwing. A non-Equipment object adds one translated message,
		/// and so does a blank Description. Success is set only when the error list stays empty.
		/// </summary>
		public FunctionResponse Validate(object obj)
		{
			FunctionResponse functionResponse = new FunctionResponse();
			if (obj is Equipment)
			{
				if (string.IsNullOrWhiteSpace(((Equipment)obj).Description))
				{
					functionResponse.ErrorList.Add(Language.Translate(41703));
				}
			}
			else
			{
				functionResponse.ErrorList.Add(Language.Translate(41651));
			}
			if (functionResponse.ErrorList.Count == 0)
			{
				functionResponse.Success = true;
			}
			return functionResponse;
		}

		/// <summary>
		/// Starts from the fields derived from the Equipment type and adds three string fields for
		/// the type, brand and model keys. Parse reads these by the exact same FieldName values.
		/// Their empty DataHeader marks them as not yet mapped to a source column.
		/// </summary>
		public List<ImportDataField> GetFields()
		{
			return new List<ImportDataField>(RalnoRa.Utils.Extensions.GetSwiftImportFields(typeof(Equipment), true, true))
			{
				new ImportDataField
				{
					Caption = Language.Translate(41704),
					DataType = typeof(string),
					FieldName = "EquipmentTypeId",
					DataHeader = string.Empty
				},
				new ImportDataField
				{
					Caption = Language.Translate(41705),
					DataType = typeof(string),
					FieldName = "EquipmentBrandId",
					DataHeader = string.Empty
				},
				new ImportDataField
				{
					Caption = Language.Translate(41706),
					DataType = typeof(string),
					FieldName = "EquipmentModelId",
					DataHeader = string.Empty
				}
			};
		}

		/// <summary>
		/// Requires Config to be set. Builds one grid column per mapped field, in Config.Fields
		/// order, skipping fields with no DataHeader. VisibleIndex is the running count, so three
		/// mapped fields get indexes 0, 1 and 2.
		/// </summary>
		public ObservableCollection<Column> GetColumns()
		{
			ObservableCollection<Column> observableCollection = new ObservableCollection<Column>();
			List<ImportDataField> fields = Config.Fields;
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(Equipment));
			for (int i = 0; i < fields.Count; i++)
			{
				if (string.IsNullOrEmpty(fields[i].DataHeader))
				{
					continue;
				}
				// The descriptor lookup ignores case, but GetProperty is case sensitive. A
				// FieldName that differs from the property name only in case therefore gets the
				// plain editable column built from the descriptor.
				PropertyDescriptor propertyDescriptor = properties.Find(fields[i].FieldName, ignoreCase: true);
				if (propertyDescriptor != null)
				{
					PropertyInfo property = propertyDescriptor.ComponentType.GetProperty(fields[i].FieldName);
					if (property != null)
					{
						Column column = property.GetColumn();
						// A property for which GetColumn yields null is left out of the grid.
						if (column != null)
						{
							column.VisibleIndex = observableCollection.Count;
							observableCollection.Add(column);
						}
					}
					else
					{
						Column column2 = new Column
						{
							Editable = true,
							FieldName = propertyDescriptor.Name,
							FieldCaption = propertyDescriptor.Name,
							PropertyType = propertyDescriptor.PropertyType,
							Width = 100.0,
							VisibleIndex = observableCollection.Count
						};
						observableCollection.Add(column2);
					}
				}
			}
			return observableCollection;
		}

		/// <summary>
		/// Requires Config to be set. Reads the id and the three key columns as text, leaving each
		/// empty when its header is missing. A non-zero id found in the global collection reuses
		/// that object and sets isNew to false; an empty, zero or unknown id gives a fresh
		/// Equipment.
		/// </summary>
		public object Parse(DataRow tableRow, out bool isNew)
		{
			isNew = true;
			int id = 0;
			string text = string.Empty;
			string text2 = string.Empty;
			string text3 = string.Empty;
			string text4 = string.Empty;
			List<ImportDataField> fields = Config.Fields;
			ImportDataField importDataField = fields.FirstOrDefault((ImportDataField x) => x.FieldName.Equals("id", StringComparison.InvariantCultureIgnoreCase));
			ImportDataField importDataField2 = fields.FirstOrDefault((ImportDataField x) => x.FieldName.Equals("EquipmentTypeId", StringComparison.InvariantCultureIgnoreCase));
			ImportDataField importDataField3 = fields.FirstOrDefault((ImportDataField x) => x.FieldName.Equals("EquipmentBrandId", StringComparison.InvariantCultureIgnoreCase));
			ImportDataField importDataField4 = fields.FirstOrDefault((ImportDataField x) => x.FieldName.Equals("EquipmentModelId", StringComparison.InvariantCultureIgnoreCase));
			if (importDataField != null && tableRow.Table.Columns.Contains(importDataField.DataHeader))
			{
				text = tableRow[importDataField.DataHeader].ToString();
			}
			if (importDataField2 != null && importDataField2.DataHeader != null && tableRow.Table.Columns.Contains(importDataField2.DataHeader))
			{
				text2 = tableRow[importDataField2.DataHeader].ToString();
			}
			if (importDataField3 != null && importDataField3.DataHeader != null && tableRow.Table.Columns.Contains(importDataField3.DataHeader))
			{
				text3 = tableRow[importDataField3.DataHeader].ToString();
			}
			if (importDataField4 != null && importDataField4.DataHeader != null && tableRow.Table.Columns.Contains(importDataField4.DataHeader))
			{
				text4 = tableRow[importDataField4.DataHeader].ToString();
			}
			if (!string.IsNullOrWhiteSpace(text))
			{
				// int.Parse throws FormatException on non-numeric text such as "A7", which aborts
				// this row.
				id = int.Parse(text);
			}
			Equipment equipment = null;
			if (id != 0)
			{
				equipment = GlobalVars.GlobalListEquipment.FirstOrDefault((Equipment x) => x.Id == id);
			}
			isNew = (equipment == null);
			// Only new equipment gets the default entity model for its type. It is applied before
			// the row values, so the row can override the defaults.
			if (isNew)
			{
				equipment = new Equipment();
				EntityModel defaultModel = ModelPresenter.GetDefaultModel(equipment.GetType());
				if (defaultModel != null)
				{
					equipment = ModelPresenter.ApplyEntityModel(defaultModel, equipment);
				}
			}
			// Row values are written into the object in place, so for existing equipment the
			// cached instance itself is changed before any Save.
			SwiftImportApplyViewModel.SetValues(typeof(Equipment), tableRow, fields, equipment);
			// Type keeps its object and only its key changes. Brand and Model are replaced by new
			// objects holding just the key text, which is an empty string when that column was not
			// mapped.
			equipment.Type.KeyId = text2;
			equipment.Brand = new EquipmentBrand
			{
				KeyId = text3
			};
			equipment.Model = new EquipmentModel
			{
				KeyId = text4
			};
			return equipment;
		}

		public bool ShowMessages => true;

		/// <summary>
		/// The parent argument is ignored.
		/// </summary>
		public Equipment Find(object parent, string searchString, out int id, out string description)
		{
			return Find(searchString, out id, out description);
		}

		/// <summary>
		/// Uses an empty Equipment as the search template. When nothing is found, id stays 0,
		/// description stays empty and null is returned.
		/// </summary>
		public Equipment Find(string searchString, out int id, out string description)
		{
			id = 0;
			description = "";
			Equipment equipment = new Equipment();
			equipment = Search.FindEntity<Equipment>(this, equipment, searchString, false, false, false);
			if (equipment != null)
			{
				id = equipment.Id;
				description = equipment.Description;
			}
			return equipment;
		}

		/// <summary>
		/// Searches only the supplied list instead of the global collection; the outputs follow the
		/// same rules as the other overloads.
		/// </summary>
		public Equipment Find(object parent, List<Equipment> list, string searchString, out int id, out string description)
		{
			id = 0;
			description = "";
			Equipment equipment = new Equipment();
			equipment = Search.FindEntity(list, equipment, searchString, false, null);
			if (equipment != null)
			{
				id = equipment.Id;
				description = equipment.Description;
			}
			return equipment;
		}

		/// <summary>
		/// Goes through GetEntity&lt;int&gt;, so it reads the cached collection. Returns an empty
		/// string and a null Entity when the Id is unknown. EntityKeyId is never changed, even
		/// though it is passed by ref.
		/// </summary>
		public string GetDescription(ref int EntityKeyId, out Equipment Entity)
		{
			Equipment entity = GetEntity(EntityKeyId);
			Entity = entity;
			if (entity != null)
			{
				return entity.Description;
			}
			return string.Empty;
		}

		public void GetKeyAndDescription(Equipment value, out int keyId, out string Description)
		{
			// A null value yields key 0 and an empty description instead of throwing.
			keyId = ((value != null) ? value.Id : 0);
			Description = ((value != null) ? value.Description : string.Empty);
		}
	}
}
