/*
 * Holds the wizard step where production order settings are chosen. It wraps the settings object
 * passed to the constructor and returns that same object as the wizard result. It also offers a
 * filtered list of document series and a shared warehouse presenter for binding. On load it
 * refreshes the descriptions of three warehouse selectors. Going back is always allowed, but going
 * forward is refused with a warning while no document series is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.Validation;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Entities;
using RalnoRa.UI;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Lógica de interacción para ProductionOrdersFromNEsettingsWizardSlide.xaml
    /// </summary>
    public partial class ProductionOrdersFromNEsettingsWizardSlide : UserControl, IWizardSlide
    {
        ProductionOrdersFromNEsettingsWizardObject _obj;
        WarehousePresenter _warehousePresenter;

        public ProductionOrdersFromNEsettingsWizardSlide(ProductionOrdersFromNEsettingsWizardObject obj)
        {
            _obj = obj;

            // The slide takes its identifier from the settings object, so both report the same
            // KeyId.
            KeyId = _obj.KeyId;

            InitializeComponent();
        }
        public ProductionOrdersFromNEsettingsWizardObject Obj { get { return _obj; } }

        public List<XConfigDocumentsSeriesBE> DocumentSeries
        {
            get
            {
                // Inactive series are dropped. When offline, only series whose Id is in the
                // terminal's offline list remain; when online, every active series is kept. Each
                // read builds a new list.
                return GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => !x.Inactive && (GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(x.Id) : true)).ToList();
            }
        }

        public WarehousePresenter WarehousePresenter
        {
            get
            {
                // The presenter is created on first access and reused afterwards.
                if (_warehousePresenter == null)
                {
                    _warehousePresenter = new WarehousePresenter();
                }

                return _warehousePresenter;
            }
        }

        #region Interfaz IWizardSlide

        public event System.EventHandler RequestPreviousSlide;

        public event System.EventHandler RequestNextSlide;

        public event System.EventHandler RequestFinishWizard;

        public event System.EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText
        {
            get
            {
                return null;
            }
        }

        public object Result
        {
            get
            {
                // Returns the same instance the slide was built with, so edits made on this slide
                // reach the wizard directly.
                return _obj;
            }
        }

        public List<Button> ExtraButtons
        {
            get
            {
                return null;
            }
        }

        public void SlideLoaded()
        {
            uiMaterialWarehouse.SetEntityDescription();
            uiProductionWarehouse.SetEntityDescription();
            uiFinalWarehouse.SetEntityDescription();
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public bool CanNavigateNextSlide()
        {
            bool result = true;

            // A missing series shows an exclamation box and blocks moving to the next slide.
            if (_obj.DocumentSerie == null)
            {
                MessageBox.Show(Language.Translate(44682), Language.Translate(32275), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                result = false;
            }

            return result;
        }

        #endregion
    }
}
