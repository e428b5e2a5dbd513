/*
 * Supplies the extra-field metadata for the company-info entity: the entity type, one fixed key
 * and the Company registry type, while every property-filter member returns an empty string or
 * null. Assigning the table list, directly or through SetExtraTables, splits it into tables that
 * allow several registries and tables that do not, and builds one ExtendableExtraFieldsViewModel
 * per single table, keyed by table name. ExtObj is copied into each view model when that view
 * model is built, so it has to be set before the tables are assigned for the view models to see
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
	public class CompanyInfoExtraFieldsData : BindableBase, IEntityExtraFieldData
	{
        public string BaseViewId => string.Empty;

        public Type EntityType => typeof(Entities.CompanyInfo);

        public bool LinkToEntityType => true;

        public string EntityTableName => string.Empty;

        /// <summary>
        /// A fresh array holding the one fixed key is built on every read.
        /// </summary>
        public string[] EntityKeysValues => new string[] { "COMPANYINFO" };

        public ExtraFieldRegistryType RegistryType => ExtraFieldRegistryType.Company;

        private List<EntityExtraField> _extraFields;
        public List<EntityExtraField> ExtraFields
        {
            get { return _extraFields; }
            set { this._extraFields = value; }
        }

        private List<ExtraFieldsTable> _allExtraTables;
        public List<ExtraFieldsTable> ExtraFieldsTables
        {
			get { return _allExtraTables; }
            // Every assignment runs ProcessExtraTables, and a null assignment leaves the split
            // lists and view models as they were.
            set { this._allExtraTables = value; ProcessExtraTables(); }
		}

        private List<ExtraFieldsTable> _singleExtraTables;
		public List<ExtraFieldsTable> SingleExtraTables
		{
            get { return _singleExtraTables; }
		}

        private List<ExtraFieldsTable> _multipleExtraTables;
        public List<ExtraFieldsTable> MultipleExtraTables
		{
            get { return _multipleExtraTables; }
		}

        public bool AllowPropertyFilter => false;

        public Type PropertyType => null;

        public string PropertyPath => string.Empty;

        public Type PropertyValueType => null;

        public string PropertyDescription => string.Empty;

        public string PropertyValueMember => string.Empty;

        public string PropertyDisplayMember => string.Empty;

        public object CurrentPropertyValue => null;

        public IEnumerable<object> AllowedPropertyValues => null;

        private ExtendableObject _extObj = null;
        public ExtendableObject ExtObj
        {
            get { return this._extObj; }
            set
            {
                this._extObj = value;
            }
        }

        private Dictionary<string, ExtraFieldsViewModel> _extraFieldsViewModels =
			new Dictionary<string, ExtraFieldsViewModel>();
        public Dictionary<string, ExtraFieldsViewModel> ExtraFieldsViewModels
        {
            get { return this._extraFieldsViewModels; }
            set { this._extraFieldsViewModels = value; }
        }

        private void ProcessExtraTables()
        {
            if (this._allExtraTables != null)
            {
                this._singleExtraTables = new List<ExtraFieldsTable>();
                this._multipleExtraTables = new List<ExtraFieldsTable>();

                foreach (ExtraFieldsTable extraTable in this._allExtraTables)
				{
                    if (extraTable.AllowMultipleRegistries)
					{
                        this._multipleExtraTables.Add(extraTable);
                    }
                    else
					{
                        this._singleExtraTables.Add(extraTable);
                    }
                }

                // The dictionary is replaced rather than cleared, so anything still holding the
                // old dictionary keeps the old view models; Dictionary.Add throws if two single
                // tables share a Name.
                this._extraFieldsViewModels = new Dictionary<string, ExtraFieldsViewModel>();
                // Only tables that do not allow multiple registries get a view model; for example,
                // tables A (single) and B (multiple) give a dictionary with the single key A.
                foreach (var extraTable in this._singleExtraTables)
                {
                    var tableFieldsVM = new ExtendableExtraFieldsViewModel(this, extraTable);
                    tableFieldsVM.ExtObject = this._extObj;
                    this._extraFieldsViewModels.Add(extraTable.Name, tableFieldsVM);
                }

                this.RaisePropertyChanged("SingleExtraTables");
            }
        }

        public void SetExtraTables(List<ExtraFieldsTable> extraTables)
        {
			if (extraTables != null)
			{
                // Copies the list so the caller's list is not reordered. OrderBy is stable, so
                // tables with equal Order keep their input order. The list is assigned through the
                // property, so the split lists and view models are rebuilt here.
                this.ExtraFieldsTables = new List<ExtraFieldsTable>(extraTables.OrderBy(x => x.Order));
            }
			else
			{
                // A null list is stored without processing, so SingleExtraTables,
                // MultipleExtraTables and ExtraFieldsViewModels keep whatever the last non-null
                // list produced.
                this._allExtraTables = extraTables;
            }
		}
    }
}
