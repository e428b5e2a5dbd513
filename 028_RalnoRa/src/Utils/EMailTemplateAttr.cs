/*
 * Declares property attributes that pick a cell template, by a string key such as "cell_list",
 * "cell_enum" or "cell_entityLink", and supply the parameters that template needs.
 * CellTemplateAttribute holds the shared settings: alignment, sort mode, null text and
 * sensitive-data parameters. Subclasses override DataTemplate, IsCellTemplate and Parameters. The
 * list and dictionary parameter classes store their items as plain objects and turn a stored key
 * back into display text by reflection in GetValue. Several list attributes read GlobalVars lists
 * in their constructors or field initializers, so those lists must be filled before the attributes
 * are created through reflection.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Data;

using RalnoRa.Entities;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RalnoRa.Utils
{
	#region Base classes

	/// <summary>
	/// Can be placed only on properties, at most once each; the derived attributes below share this
	/// usage.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public abstract class CellTemplateAttribute : Attribute
	{
		/// <summary>
		/// Null after the parameterless or bool constructor; set by the SensitiveDataParameters
		/// constructor and replaced by every MergeSensitiveData call.
		/// </summary>
		public SensitiveDataParameters SensitiveDataParameters { get; private set; }
		public CellTemplateAttribute() { }

		/// <summary>
		/// Sets the field that the base IsCellTemplate returns; subclasses that override
		/// IsCellTemplate keep their own flag and ignore this one.
		/// </summary>
		public CellTemplateAttribute(bool isCellTemplate)
		{
			_isCellTemplate = isCellTemplate;
		}

		public CellTemplateAttribute(SensitiveDataParameters sensitiveDataParameters)
		{
			SensitiveDataParameters = sensitiveDataParameters;
		}

		private bool _isCellTemplate = false;
		/// <summary>
		/// Only subclasses that do not override this use the base field; for example, EntityTypes,
		/// DocumentTypes, UnitOfSaleItem and PriceTables attributes go through
		/// ListCellTemplateAttribute's base(false) and so report false.
		/// </summary>
		public virtual bool IsCellTemplate
		{
			get
			{
				return _isCellTemplate;
			}			
		}

		/// <summary>
		/// Key of the template that renders the cell; enum-based attributes return null here when
		/// they are given a null enum type.
		/// </summary>
		public abstract string DataTemplate { get; }

		private ColumnHorizontalContentAlignment _horizontalContentAlignment = ColumnHorizontalContentAlignment.Default;
		private ColumnCustomSort.ColumnCustomSortMode _columnSortMode = ColumnCustomSort.ColumnCustomSortMode.Default;

		/// <summary>
		/// Base returns null. Subclasses return different shapes
		/// (EnumCellTemplateAttributeParameters, a list or dictionary parameters object, a bare
		/// Type, EntityLinkParameters), so a reader must know what each template key expects before
		/// casting.
		/// </summary>
		public virtual object Parameters
		{
			get
			{
				return null;
			}
		}

		public virtual ColumnCustomSort.ColumnCustomSortMode ColumnSortMode
		{
			get
			{
				return _columnSortMode;
			}
			set
			{
				_columnSortMode = value;
			}
		}

		public virtual ColumnHorizontalContentAlignment HorizontalContentAlignment
		{
			get
			{
				return _horizontalContentAlignment;
			}
			set
			{
				_horizontalContentAlignment = value;
			}
		}

		/// <summary>
		/// Stays null unless set, for example as a named argument in the attribute usage.
		/// </summary>
		private string _nullText = null;
		public string NullText
		{
			get
			{
				return _nullText;
			}
			set
			{
				_nullText = value;
			}
		}

		private bool _isSensitiveData = false;
		/// <summary>
		/// Combines this attribute's own sensitive-data settings with another attribute's. The
		/// argument wins for DataType and Property when it sets them, and IgnoreAsSensitive is true
		/// if either side sets it. Example: own (typeof(X), "A", false) merged with (null, "B",
		/// true) gives (typeof(X), "B", true). A fresh object is always stored, even when both
		/// sides are null, which gives (null, null, false).
		/// </summary>
		public void MergeSensitiveData(SensitiveDataCellTemplateAttribute sensitiveData)
		{
			Type dataType = null;
			string property = null;
			bool ignoreAsSensitive = false;

			if (SensitiveDataParameters != null)
			{
				if (SensitiveDataParameters.DataType != null)
					dataType = SensitiveDataParameters.DataType;
				if (!String.IsNullOrEmpty(SensitiveDataParameters.Property))
					property = SensitiveDataParameters.Property;
				if (SensitiveDataParameters.IgnoreAsSensitive)
					ignoreAsSensitive = true;
			}

			// When sensitiveData is given, its SensitiveDataParameters is dereferenced without a
			// check, so it must be non-null.
			if (sensitiveData != null)
			{
				if (sensitiveData.SensitiveDataParameters.DataType != null)
					dataType = sensitiveData.SensitiveDataParameters.DataType;
				if (!String.IsNullOrEmpty(sensitiveData.SensitiveDataParameters.Property))
					property = sensitiveData.SensitiveDataParameters.Property;
				if (sensitiveData.SensitiveDataParameters.IgnoreAsSensitive)
					ignoreAsSensitive = true;
			}

			this.SensitiveDataParameters = new SensitiveDataParameters(dataType, property, ignoreAsSensitive);
		}

		private bool _canViewData = true;
	}


	/// <summary>
	/// Every list attribute shares the "cell_list" key; the list itself and any finer template name
	/// travel in Parameters.
	/// </summary>
	public abstract class ListCellTemplateAttribute : CellTemplateAttribute
	{
		public ListCellTemplateAttribute() : base(false) { }
		public ListCellTemplateAttribute(bool IsCellTemplate) : base(IsCellTemplate) { }

		public override string DataTemplate
		{
			get
			{
				return "cell_list";
			}
		}
	}

	/// <summary>
	/// Dictionary-backed attributes share the "cell_dic" key and carry their entries in Parameters.
	/// </summary>
	public abstract class DictionaryCellTemplateAttribute : CellTemplateAttribute
	{
		protected DictionaryCellTemplateAttribute() { }

		public override string DataTemplate
		{
			get
			{
				return "cell_dic";
			}
		}
	}

	#endregion

	#region CellTemplate

	/// <summary>
	/// Fully caller-defined: key, flag and parameters all come from the constructor, and its own
	/// _isCellTemplate field shadows the base one.
	/// </summary>
	public class CustomCellTemplateAttribute : CellTemplateAttribute
	{
		private string _dataTemplate;
		private bool _isCellTemplate;
		private object _parameters;
		public CustomCellTemplateAttribute(string dataTemplate, bool isCellTemplate = false, object parameters = null)
		{
			_dataTemplate = dataTemplate;
			_isCellTemplate = isCellTemplate;
			_parameters = parameters;
		}
		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}
		public override bool IsCellTemplate
		{
			get
			{
				return _isCellTemplate;
			}
		}
		public override object Parameters
		{
			get
			{
				return _parameters;
			}
		}
	}

	#endregion

	#region Link Cell Templates | CELL_LINK

	/// <summary>
	/// Each link attribute in this region only replaces DataTemplate with a fixed key.
	/// </summary>
	public class UrlCellTemplateAttribute : LinkCellTemplateAttribute
	{
		private const string _dataTemplate = "cell_url";
		public UrlCellTemplateAttribute() { }
		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}
	}

	public class FacebookCellTemplateAttribute : LinkCellTemplateAttribute
	{
		private const string _dataTemplate = "cell_facebook";
		public FacebookCellTemplateAttribute() { }
		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}
	}

	public class LinkedInCellTemplateAttribute : LinkCellTemplateAttribute
	{
		private const string _dataTemplate = "cell_linkedin";
		public LinkedInCellTemplateAttribute() { }
		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}
	}

	public class SkypeCellTemplateAttribute : LinkCellTemplateAttribute
	{
		private const string _dataTemplate = "cell_skype";
		public SkypeCellTemplateAttribute() { }
		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}
	}

	public class MailToCellTemplateAttribute : LinkCellTemplateAttribute
	{
		private const string _dataTemplate = "cell_mailTo";
		public MailToCellTemplateAttribute() { }
		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}
	}


	/// <summary>
	/// Stores an EntityLinkParameters describing how to reach the linked record. Each constructor
	/// fills a different subset: a type and key field; a document type field and key field; a
	/// document type field with series and number fields; or a type with series and number fields.
	/// The members a given constructor does not name are not assigned by it.
	/// </summary>
	public class EntityLinkCellTemplateAttribute : LinkCellTemplateAttribute
	{
		private const string _dataTemplate = "cell_entityLink";
		private EntityLinkParameters _parameters;

		public EntityLinkCellTemplateAttribute(Type entityLinkType, string keyIdField = null)
		{
			_parameters = new EntityLinkParameters()
			{
				EntityLinkType = entityLinkType,
				KeyIdField = keyIdField
			};
		}

		public EntityLinkCellTemplateAttribute(string documentTypeField, DocTypeField documentFieldType, string keyIdField)
		{
			_parameters = new EntityLinkParameters()
			{
				DocumentTypeField = documentTypeField,
				KeyIdField = keyIdField,
				DocumentFieldType = documentFieldType
			};
		}

		public EntityLinkCellTemplateAttribute(string documentTypeField, DocTypeField documentFieldType, string serieIdField, string numberField)
		{
			_parameters = new EntityLinkParameters()
			{
				DocumentTypeField = documentTypeField,
				DocumentFieldType = documentFieldType,
				SerieIdField = serieIdField,
				NumberField = numberField
			};
		}

		public EntityLinkCellTemplateAttribute(Type entityLinkType, DocTypeField documentFieldType, string serieIdField, string numberField)
		{
			_parameters = new EntityLinkParameters()
			{
				EntityLinkType = entityLinkType,
				DocumentFieldType = documentFieldType,
				SerieIdField = serieIdField,
				NumberField = numberField
			};
		}

		/// <summary>
		/// Uses the caller's parameters object as is, for combinations the other constructors don't
		/// cover.
		/// </summary>
		public EntityLinkCellTemplateAttribute(EntityLinkParameters parameters)
		{
			_parameters = parameters;
		}

		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}

		public override object Parameters
		{
			get
			{
				return _parameters;
			}
		}
	}

	#endregion

	#region Enum Cell Template

	/// <summary>
	/// Read-only pair handed to the "cell_enum" template: the enum type, and whether the bound
	/// property holds the numeric value (PropertyIsInt) rather than the enum itself.
	/// </summary>
	public class EnumCellTemplateAttributeParameters
	{
		private Type _enum;
		public EnumCellTemplateAttributeParameters(Type myenum, bool propertyIsInt)
		{
			_enum = myenum;
			_propertyIsInt = propertyIsInt;
		}
		public Type Enum
		{
			get
			{
				return _enum;
			}
		}
		private bool _propertyIsInt;
		public bool PropertyIsInt
		{
			get
			{
				return _propertyIsInt;
			}
		}
	}

	public class EnumCellTemplateAttribute : CellTemplateAttribute
	{
		private EnumCellTemplateAttributeParameters _parameters;
		private bool _isCellTemplate;
		private string _dataTemplate = null;

		/// <summary>
		/// A null enum type leaves both DataTemplate and Parameters null; propertyIsInt defaults to
		/// true.
		/// </summary>
		public EnumCellTemplateAttribute(Type myenum, bool isCellTemplate = false, bool propertyIsInt = true)
		{
			if (myenum != null)
			{
				_dataTemplate = "cell_enum";
				_parameters = new EnumCellTemplateAttributeParameters(myenum, propertyIsInt);
			}
			_isCellTemplate = isCellTemplate;
		}

		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}
		public override bool IsCellTemplate
		{
			get
			{
				return _isCellTemplate;
			}
		}
		public override object Parameters
		{
			get
			{
				return _parameters;
			}
		}
	}
	#endregion

	#region Enum Object CellTemplate
	/// <summary>
	/// Unlike EnumCellTemplateAttribute, Parameters returns the enum Type itself with no wrapper,
	/// and isCellTemplate defaults to true.
	/// </summary>
	public class EnumObjectCellTemplateAttribute : CellTemplateAttribute
	{
		private Type _enum;
		private bool _isCellTemplate;
		private string _dataTemplate = null;
		public EnumObjectCellTemplateAttribute(Type myenum, bool isCellTemplate = true)
		{
			if (myenum != null)
			{
				_dataTemplate = "cell_enumObject";
				_enum = myenum;
			}
			_isCellTemplate = isCellTemplate;
		}
		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}
		public override bool IsCellTemplate
		{
			get
			{
				return _isCellTemplate;
			}
		}
		public override object Parameters
		{
			get
			{
				return _enum;
			}
		}
	}
	#endregion

	#region Enum BitWise Template
	public class EnumBitwiseCellTemplateAttribute : CellTemplateAttribute
	{
		private Type _enum;
		private bool _isCellTemplate;
		private string _dataTemplate = null;
		/// <summary>
		/// Same shape as EnumObjectCellTemplateAttribute, but with the "cell_enumBitwise" key and
		/// isCellTemplate defaulting to false.
		/// </summary>
		public EnumBitwiseCellTemplateAttribute(Type myenum, bool isCellTemplate = false)
		{
			if (myenum != null)
			{
				_dataTemplate = "cell_enumBitwise";
				_enum = myenum;
			}
			_isCellTemplate = isCellTemplate;
		}
		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}
		public override bool IsCellTemplate
		{
			get
			{
				return _isCellTemplate;
			}
		}
		public override object Parameters
		{
			get
			{
				return _enum;
			}
		}
	}

	#endregion
	#region List Cell Template

	public class ListCellTemplateAttributeParameters<T> : ListCellTemplateAttributeParameters
	{
		/// <summary>
		/// Copies the typed list into a List&lt;object&gt;; a null list gives an empty one. Value
		/// is fixed to "Id" and Display defaults to "Description". Example: three ItemUnitBE items
		/// give three boxed entries, with ValueProp as ItemUnitBE.Id.
		/// </summary>
		public ListCellTemplateAttributeParameters(List<T> list, string dataTemplate = null, string display = "Description")
		{
			List<object> objList = new List<object>();
			if (list != null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					objList.Add(list[i]);
				}
			}

			List = objList;
			// Type must be set before Display and Value, because their setters call
			// _type.GetProperty and would throw on a null type.
			Type = typeof(T);

			Display = display;
			Value = "Id";
			DataTemplate = dataTemplate;
		}
	}

	/// <summary>
	/// Non-generic base, so attributes can hold parameters for any item type; the generic subclass
	/// does the filling.
	/// </summary>
	public abstract class ListCellTemplateAttributeParameters
	{
		protected ListCellTemplateAttributeParameters()
		{

		}
		#region Properties
		private bool _matchByObject;
		public bool MatchByObject
		{
			get { return _matchByObject; }
			set { _matchByObject = value; }
		}

		private Type _type;
		public Type Type
		{
			get { return _type; }
			set { _type = value; }
		}

		private List<object> _list;
		public List<object> List
		{
			get { return _list; }
			set { _list = value; }
		}

        public string DataTemplate { get; set; }

		private string _value;
		public string Value
		{
			get { return _value; }
			set
			{
				_value = value;
				// Resolves the PropertyInfo once per assignment; GetProperty returns null when
				// there is no such public property, and GetValue then fails into its catch.
				_valueProp = _type.GetProperty(_value);
			}
		}

		private PropertyInfo _valueProp;
		public PropertyInfo ValueProp
		{
			get { return _valueProp; }
		}

		private string _display;
		public string Display
		{
			get { return _display; }
			set
			{
				_display = value;
				// Reassigning Display, as the object initializers further down do, re-resolves
				// DisplayProp against the same Type.
				_displayProp = _type.GetProperty(_display);
			}
		}

		private PropertyInfo _displayProp;
		public PropertyInfo DisplayProp
		{
			get { return _displayProp; }
		}



		/// <summary>
		/// Turns a stored key into display text. It converts valueId to the Value property's type,
		/// finds the single item whose Value equals it, and returns that item's Display value as a
		/// string. Example: valueId "3" with an int Id converts to 3, and an item with Id 3 and
		/// Description "Box" gives "Box". No match or a null display gives "", while any exception
		/// gives null.
		/// </summary>
		public string GetValue(object valueId)
		{
			try
			{
				// A null valueId converts to null for reference types, which gives ""; for value
				// types it throws and gives null. Unconvertible text such as "abc" for an int also
				// gives null.
				object convertedValue = Convert.ChangeType(valueId, _valueProp.PropertyType);
				string ret = string.Empty;
				if (convertedValue != null)
				{
					// SingleOrDefault throws when two items share the key, and the lambda throws
					// on an item whose Value is null; both cases end in the catch.
					object obj = _list.SingleOrDefault(x => _valueProp.GetValue(x, null).Equals(convertedValue));
					if (obj != null)
					{
						var val = _displayProp.GetValue(obj, null);
						if (val != null)
							ret = val.ToString();
					}
				}
				return ret;
			}
			catch (Exception)
			{
				return null;
			}
		}

		#endregion
		
	}

	#region Concrete Implementation of ListCellParameters

	#region Custom ListCellTemplate

	/// <summary>
	/// Keeps the "cell_list" key from the base class; any finer template name has to come from the
	/// supplied parameters' DataTemplate.
	/// </summary>
	public class CustomListCellTemplateAttribute : ListCellTemplateAttribute
	{
		private ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters;
		private bool _isCellTemplate;
		public CustomListCellTemplateAttribute(ListCellTemplateAttributeParameters listCellTemplateAttributeParameters, bool isCellTemplate = false)
		{
			_listCellTemplateAttributeParameters = listCellTemplateAttributeParameters;
			_isCellTemplate = isCellTemplate;
		}
		public override bool IsCellTemplate
		{
			get
			{
				return _isCellTemplate;
			}
		}
		public override object Parameters
		{
			get
			{
				return _listCellTemplateAttributeParameters;
			}
		}
	}

	#endregion

	#region EntityType CellTemplate

	public class EntityTypesCellTemplateAttribute : ListCellTemplateAttribute
	{
		/// <summary>
		/// The field initializer runs for every instance, so each attribute instance calls
		/// EntityTypesProvider.GetAll again.
		/// </summary>
		ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<EntityTypes>(new EntityTypesProvider().GetAll(), null);
		public EntityTypesCellTemplateAttribute() { }
		public override object Parameters
		{
			get
			{
				return _listCellTemplateAttributeParameters;
			}
		}
	}
	#endregion

	#region PaymentType Cell Template

	#endregion

	#region PaymentModes
	#endregion

	#region Region
	#endregion

	#region Salesmans
	#endregion

	#region DocumentSeries

	#endregion

	#region DocumentTypes

	public class DocumentTypesCellTemplateAttribute : ListCellTemplateAttribute
	{
		/// <summary>
		/// With the flag set, keeps only Sales document types whose invoice type the helper echoes
		/// back and puts a placeholder at the top. Otherwise the whole global list is passed in,
		/// which the parameters constructor copies into a new object list.
		/// </summary>
		public DocumentTypesCellTemplateAttribute(bool forCovenantsAgreement_docTypesAllowedToConvert = false)
		{
			if (forCovenantsAgreement_docTypesAllowedToConvert) {
				// The equality holds when IsInvoiceTypeAllowedToConvert returns the code
				// unchanged, which it does for the codes in its list.
				var list = GlobalVars.GlobalListXConfigDocumentsTypes.FindAll(x => x.DocumentType == (int)EDocumentType.Sales && x.InvoiceType == IsInvoiceTypeAllowedToConvert(x.InvoiceType));
				// The placeholder has Id 0 and a translated description, so a value of 0 resolves
				// to that text through GetValue.
				list.Insert(0, new XConfigDocumentsTypesBE() { Id = 0, Description = Localization.Language.Translate(32258) });

				_listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<XConfigDocumentsTypesBE>(list, "cell_documentsTypes");
			}
			else {
				_listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<XConfigDocumentsTypesBE>(GlobalVars.GlobalListXConfigDocumentsTypes, "cell_documentsTypes");
			}
		}
		
		ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters;
		public override object Parameters
		{
			get
			{
				return _listCellTemplateAttributeParameters;
			}
		}

		/// <summary>
		/// Returns the code itself when it is in the list and null otherwise; callers compare the
		/// result with the original code.
		/// </summary>
		private string IsInvoiceTypeAllowedToConvert(string invoiceType)
		{
			switch (invoiceType) {
				case "GT":
				case "GR":
				case "GA":
				case "GC":
				case "GD":
				case "NE":
				case "FPF":
				case "DI":
				case "ORC":
					return invoiceType;
				default:
					break;
			}
			return null;
		}
	}
	#endregion

	#region BarcodeType
	#endregion
	#region Family

	#endregion

	#region Currency
	#endregion

	#region UnitOfSaleItem
	public class UnitOfSaleItemCellTemplateAttribute : ListCellTemplateAttribute
	{
		/// <summary>
		/// Built in a field initializer from GlobalVars.GlobalListItemUnit, so that list must be
		/// loaded before the attribute is instantiated.
		/// </summary>
		ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<ItemUnitBE>(GlobalVars.GlobalListItemUnit, "cell_unitOfSaleItem");

		public UnitOfSaleItemCellTemplateAttribute() { }
		public override object Parameters
		{
			get
			{
				return _listCellTemplateAttributeParameters;
			}
		}
	}
	#endregion

	#region AccountType
	
	#endregion

	#region BalanceType


	#endregion

	#region AccountHeading
	public class AccountHeadingCellTemplateAttribute : ListCellTemplateAttribute
	{
		ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters;
		private bool _isCellTemplate;

		/// <summary>
		/// The object initializer runs after the constructor has set Display to "Description", so
		/// it replaces it with "Name" and DisplayProp is re-resolved on AccountHeadingBE.
		/// </summary>
		public AccountHeadingCellTemplateAttribute()
		{
			_listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<AccountHeadingBE>(GlobalVars.GlobalListAccountHeading, "cell_accountHeading")
			{
				Display = "Name"
			};
		}

		/// <summary>
		/// Lets a usage supply its own parameters and flag in place of the global account heading
		/// list.
		/// </summary>
		public AccountHeadingCellTemplateAttribute(ListCellTemplateAttributeParameters listCellTemplateAttributeParameters, bool isCellTemplate = false)
		{
			_listCellTemplateAttributeParameters = listCellTemplateAttributeParameters;
			_isCellTemplate = isCellTemplate;
		}
		public override bool IsCellTemplate
		{
			get
			{
				return _isCellTemplate;
			}
		}
		public override object Parameters
		{
			get
			{
				return _listCellTemplateAttributeParameters;
			}
		}
	}
	#endregion

	#region AccountCategory
	public class AccountCategoryCellTemplateAttribute : ListCellTemplateAttribute
	{
		ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters;
		private bool _isCellTemplate;

		public AccountCategoryCellTemplateAttribute()
		{
			// Same pattern as the account heading attribute: the global account categories list,
			// shown by "Name".
			_listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<AccountCategoriesBE>(GlobalVars.GlobalListAccountCategories, "cell_accountCategory")
			{
				Display = "Name"
			};
		}

		public AccountCategoryCellTemplateAttribute(ListCellTemplateAttributeParameters listCellTemplateAttributeParameters, bool isCellTemplate = false)
		{
			_listCellTemplateAttributeParameters = listCellTemplateAttributeParameters;
			_isCellTemplate = isCellTemplate;
		}
		public override bool IsCellTemplate
		{
			get
			{
				return _isCellTemplate;
			}
		}
		public override object Parameters
		{
			get
			{
				return _listCellTemplateAttributeParameters;
			}
		}
	}
	#endregion


	#region BusinessAccount


	#endregion


	#region Warehouse
	#endregion
	#region PriceTables
	public class PriceTablesCellTemplateAttribute : ListCellTemplateAttribute
	{
		/// <summary>
		/// Uses the defaults: a null DataTemplate in the parameters and "Description" as the
		/// display property of PriceTable.
		/// </summary>
		ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<PriceTable>(GlobalVars.GlobalListPriceTablesHeaders);

		public PriceTablesCellTemplateAttribute() { }
		public override object Parameters
		{
			get
			{
				return _listCellTemplateAttributeParameters;
			}
		}
	}
	#endregion

	#endregion


	#endregion

	#region Dictionary Cell Template

	#region DictionaryCellTemplateAttributeParameters

	public class DictionaryCellTemplateAttributeParameters<K, V> : DictionaryCellTemplateAttributeParameters
	{
		private Dictionary<K, V> _dictionary;

		/// <summary>
		/// The dictionary must be non-null, because its Keys are read straight away. Pairs are
		/// copied by index from the Keys and Values lists, whose orders match for a Dictionary.
		/// KeyType and ValueType are set before Display, because the Display setter reflects on
		/// ValueType. The typed dictionary is also kept in Dictionary.
		/// </summary>
		public DictionaryCellTemplateAttributeParameters(Dictionary<K, V> dic, string dataTemplate)
			: base()
		{
			_dictionary = dic;

			var dictionaryDefault = new Dictionary<object, object>();
			var keys = dic.Keys.ToList();
			var values = dic.Values.ToList();
			for (int i = 0; i < dic.Count; i++)
			{
				dictionaryDefault.Add(keys[i], values[i]);
			}

			Dic = dictionaryDefault;
			KeyType = typeof(K);
			ValueType = typeof(V);

			Display = "Description";
			DataTemplate = dataTemplate;
		}

		public Dictionary<K, V> Dictionary
		{
			get { return _dictionary; }
		}
	}

	/// <summary>
	/// Non-generic holder, so dictionary attributes can expose parameters without knowing K and V.
	/// </summary>
	public class DictionaryCellTemplateAttributeParameters
	{
		#region Properties
		private Type _keyType;
		public Type KeyType
		{
			get { return _keyType; }
			set { _keyType = value; }
		}

		private Type _valueType;
		public Type ValueType
		{
			get { return _valueType; }
			set { _valueType = value; }
		}

		private Dictionary<object, object> _dic;
		public Dictionary<object, object> Dic
		{
			get { return _dic; }
			set { _dic = value; }
		}

		public string DataTemplate { get; set; }

		private string _display;
		public string Display
		{
			get
			{
				return _display;
			}
			set
			{
				_display = value;
				// Looks the property up on ValueType, so ValueType must be set first; for value
				// types without that property, DisplayProp is null.
				_displayProp = _valueType.GetProperty(_display);
			}
		}

		private PropertyInfo _displayProp;
		#endregion

		#region Helper methods
		/// <summary>
		/// Converts valueId to KeyType so that the boxed key matches the object-keyed dictionary's
		/// entries by Equals. Example: an int 5 with a long KeyType becomes a boxed long 5 and
		/// finds a long key. A missing key gives "", and any exception gives null.
		/// </summary>
		public string GetValue(object valueId)
		{
			try
			{
				string ret = string.Empty;
				var convertedValue = Convert.ChangeType(valueId, _keyType);
				object val = null;
				if (convertedValue != null && _dic.TryGetValue(convertedValue, out val) && val != null)
				{
					// String and int values are returned as they are, with no reflection; any
					// other value type goes through DisplayProp, and a null DisplayProp throws
					// into the catch.
					if (val.GetType() == typeof(string) || val.GetType() == typeof(int))
						ret = val.ToString();
					else
					{
						var obj = _displayProp.GetValue(val, null);
						if (obj != null)
							ret = obj.ToString();
					}
				}
				return ret;
			}
			catch (Exception)
			{
				return null;
			}

		} 
		#endregion
	}

	#endregion

	#region Concrete Implementation of DictionaryCellParameters

	#region CustomDic

	public class CustomDicCellTemplateAttribute : DictionaryCellTemplateAttribute
	{
		private DictionaryCellTemplateAttributeParameters _dictionaryCellTemplateAttributeParameters;
		private bool _isCellTemplate;
		/// <summary>
		/// Unlike CustomListCellTemplateAttribute, isCellTemplate defaults to true here.
		/// </summary>
		public CustomDicCellTemplateAttribute(DictionaryCellTemplateAttributeParameters listCellTemplateAttributeParameters, bool isCellTemplate = true)
		{
			_dictionaryCellTemplateAttributeParameters = listCellTemplateAttributeParameters;
			_isCellTemplate = isCellTemplate;
		}
		public override bool IsCellTemplate
		{
			get
			{
				return _isCellTemplate;
			}
		}
		public override object Parameters
		{
			get
			{
				return _dictionaryCellTemplateAttributeParameters;
			}
		}
	}

	#endregion

	#region Countries

	public class CountriesCellTemplateAttribute : DictionaryCellTemplateAttribute
	{
		/// <summary>
		/// Maps strings to strings from Localization.GetISO31661Alpha2. "Description" does not
		/// resolve on string, which does not matter because GetValue returns string values
		/// directly.
		/// </summary>
		DictionaryCellTemplateAttributeParameters _dictionaryCellTemplateAttributeParameters = new DictionaryCellTemplateAttributeParameters<string, string>(Localization.GetISO31661Alpha2(), "cell_countries");

		/// <summary>
		/// Always reports false, whatever any constructor argument might suggest.
		/// </summary>
		public override bool IsCellTemplate
		{
			get
			{
				return false;
			}
		}
		public override object Parameters
		{
			get
			{
				return _dictionaryCellTemplateAttributeParameters;
			}
		}
	}
	#endregion

	#endregion

	#endregion


	#region QuantityCell

	/// <summary>
	/// Carries the name of the field that holds the currency, and whether the amount is a price;
	/// they default to null and false.
	/// </summary>
	public class AmountCellTemplateParameters
	{
		private string _currencyField = null;
		private bool _isPrice = false;

		public string CurrencyField
		{
			get { return _currencyField; }
			set { _currencyField = value; }
		}
		public bool IsPrice
		{
			get { return _isPrice; }
			set { _isPrice = value; }
		}
	}


	#endregion

	#region ObjectCell

	/// <summary>
	/// Holds the name of the property to display for an object value; it is fixed at construction
	/// and read-only afterwards.
	/// </summary>
	public class ObjectDisplayPropertyParameters
	{
		private string _propName;
		public ObjectDisplayPropertyParameters(string propName)
		{
			_propName = propName;
		}

		public string PropName
		{
			get
			{
				return _propName;
			}
		}
	} 

	#endregion
}
