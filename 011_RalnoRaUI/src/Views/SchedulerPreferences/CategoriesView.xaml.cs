/*
 * Edits the scheduler's eleven appointment labels as grid rows of SchedulerCrmCategoriesBE, each
 * of which can be linked to a CRM category. The constructor forces the row list to exactly 11
 * entries, rebuilding it from the original labels when needed, and builds CrmCategories with a -1
 * entry ahead of the global CRM list. Turning the CRM link off stores every row's CrmId and sets
 * each one to -1, and turning it back on writes the stored ids back. Rows are changed in place, so
 * RefreshList runs afterwards to make the bound grid redraw.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using DevExpress.Xpf.Scheduler;

namespace RalnoRa.UI.Views.SchedulerPreferences
{
    public partial class CategoriesView : UserControl
    {
        #region Constructor(s)

        private ObservableCollection<SchedulerCrmCategoriesBE> _list;
        private AppointmentLabelCollection _labels;
        private AppointmentLabelCollection _original;
        private List<CRM_TaskBE> _crmCategories;
        private List<int> _tmpCrmCategories;
        /// <summary>
        /// A throwaway row used only by RefreshList, which adds it and removes it again, so it
        /// never stays in _list.
        /// </summary>
        SchedulerCrmCategoriesBE _item = new SchedulerCrmCategoriesBE();
        string _error;

        public CategoriesView( AppointmentLabelCollection labels, ObservableCollection<SchedulerCrmCategoriesBE> list, AppointmentLabelCollection original )
        {
            _labels = labels;
            _list = list;
            _original = original;

            // Every index loop in this class runs over 0..10, so the list must hold exactly 11
            // rows. When the caller passes a list of another size, that same collection is cleared
            // and refilled from the original labels.
            if (_list == null || _list.Count != 11)
            {
                if (_list == null)
                    _list = new ObservableCollection<SchedulerCrmCategoriesBE>();
                ResetListToDefault( _original );
            }

            if (GlobalVars.GlobalCrmCategoryList == null || GlobalVars.GlobalCrmCategoryList.Count < 1)
                GlobalVars.LoadCrmCategories();

            // The Id -1 entry matches CrmId -1, the value rows receive when they are reset or
            // unlinked.
            _crmCategories = new List<CRM_TaskBE> { new CRM_TaskBE { Id = -1, Name = Language.Translate(37016) } };
            _crmCategories.AddRange(GlobalVars.GlobalCrmCategoryList);

            InitializeComponent();
            if (GlobalVars.XDSpa)
                RestoreDefault.Height = 28;
            // The configuration value is passed as sender. Only a bool is acted on; any other
            // value leaves the column as the XAML set it.
            UpdateCrmLinkRequest( GlobalVars.GlobalXConfigBE.OtherConfigurations.SchedulerCrmLink, new EventArgs() );
        }

        #endregion

        #region Properties

        public ObservableCollection<SchedulerCrmCategoriesBE> List
        {
            get
            {
                return _list;
            }
            set
            {
                _list = value;
            }
        }

        public List<CRM_TaskBE> CrmCategories
        {
            get
            {
                return _crmCategories;
            }
        }

        public string Error
        {
            get
            {
                return _error;
            }
        }

        #endregion

        #region Events

        public void UpdateCrmLinkRequest(object sender, EventArgs e)
        {
            if (sender is bool)
            {
                var isActive = (bool)sender;

                if (isActive)
                {
                    CrmLink_Checked();
                }
                else
                {
                    CrmLink_Unchecked();
                }

                CrmLink.Visible = isActive;
            }
        }

        private void CrmLink_Checked()
        {
            CrmLink.Visible = true;

            // Stored ids exist only after an earlier uncheck, so on the first check the rows keep
            // their current CrmId. Example: an uncheck stores [4, -1, 7, ...], and the next check
            // writes 4, -1 and 7 back to rows 0, 1 and 2.
            if ( _tmpCrmCategories != null && _tmpCrmCategories.Count == 11 )
            {
                for ( int i = 0; i < 11; i++ )
                {
                    _list[ i ].CrmId = _tmpCrmCategories[ i ];
                }
            }

            RefreshList();
        }

        private void CrmLink_Unchecked()
        {
            CrmLink.Visible = false;

            // The snapshot is taken before the ids are cleared, so that a later check can restore
            // the links.
            _tmpCrmCategories = new List<int> ( from x in _list select x.CrmId );
            for ( int i = 0; i < 11; i++ )
            {
                _list[ i ].CrmId = -1;
            }

            RefreshList();
        }

        private void RestoreDefault_Click(object sender, RoutedEventArgs e)
        {
            ResetListToDefault( _original );
        }

        #endregion

        #region Functions

        /// <summary>
        /// The list must hold at least 11 labels. Each row takes the label's index as its
        /// SchedulerId and the string form of its color. The snapshot in _tmpCrmCategories is left
        /// as it is, so a later check still restores the older ids.
        /// </summary>
        private void ResetListToDefault( AppointmentLabelCollection list )
        {
            _list.Clear();
            for (int i = 0; i < 11; i++)
            {
                _list.Add( new SchedulerCrmCategoriesBE
                {
                    SchedulerId = i,
                    Color = list[ i ].Color.ToString(),
                    DisplayName = list[ i ].DisplayName,
                    CrmId = -1
                } );
            }
        }

        /// <summary>
        /// Workaround to refresh the data of the grid
        /// </summary>
        private void RefreshList()
        {
            // Adding and then removing raises two CollectionChanged events on the
            // ObservableCollection. These make the bound grid re-read the rows whose properties
            // were changed in place.
            _list.Add( _item );
            _list.Remove( _item );
        }
        #endregion

        #region Validations

        private void DisplayName_Validate(object sender, GridCellValidationEventArgs e)
        {
            // A null value, or one whose text is empty, is rejected as critical, and the message
            // is also kept in _error for the Error property.
            if (e.Value == null || string.IsNullOrEmpty(e.Value.ToString()))
            {
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = _error = Language.Translate(43041);
                e.IsValid = false;
            }
        }

        #endregion
    }
}
