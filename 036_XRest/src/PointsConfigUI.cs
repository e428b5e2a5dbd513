/*
 * A modal, undecorated dialog lists the point-system configurations held in a PointSystemSettings
 * object and lets the user add, edit or delete entries or open a separate points-value dialog. The
 * constructor loads the settings through ConfigProvider, first saving a default set when none
 * exists, and then builds the widgets with the grid bound to ConfigList. New and Edit open
 * PointsConfigEditUI and reload the settings when that window is destroyed, while Delete removes
 * the entry itself and saves. Closing notifies the terminals and reloads the global point
 * configurations before the window is destroyed.
 */
using System;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

namespace XRest
{
	public class PointsConfigUI : Window
	{
		Window _parentWindow;
        int formWidth = ViewUtils.scale(800);
        int formHeight = ViewUtils.scaleHeight(600);
        Fixed fix;
        VBox mainVBox = null;
        Label labelTitle;
        DataGridList<PointsConfig> dataGridList;
        XDctrButtonWT buttonNew;
        XDctrButtonWT buttonEdit;
        XDctrButtonWT buttonDelete;
        XDctrButtonWT buttonPointsValue;
        XDctrButtonWT buttonExit;
        /// <summary>
        /// Shared by the grid, the refresh and deletion; the result of Get is never used, so loaded
        /// values are read back from this same instance.
        /// </summary>
        PointSystemSettings _pointsConfigSettings;
        ConfigProvider _configProvider;
        TerminalProvider terminalProvider = new TerminalProvider();

        public PointsConfigUI(Window parent) : base(WindowType.Toplevel)
        {
            _parentWindow = parent;
            _configProvider = new ConfigProvider();
            _pointsConfigSettings = new PointSystemSettings();
            // Saving a default set when nothing is stored gives the following Get something to
            // read.
            if (!_configProvider.ConfigExists(_pointsConfigSettings))
            {
                _pointsConfigSettings = new PointSystemSettings();
                _configProvider.Save(_pointsConfigSettings);
            }
            _configProvider.Get(_pointsConfigSettings);

            MyBuild();
        }
        void MyBuild()
        {
            Name = "XRest.PointsConfigUI";
            Title = Language.Translate(20480);
            TypeHint = Gdk.WindowTypeHint.Dialog;
            WindowPosition = WindowPosition.CenterOnParent;
            Modal = true;
            Decorated = false;
            BorderWidth = 3;
            Resizable = false;
            AllowGrow = false;
            TransientFor = _parentWindow;
            WidthRequest = formWidth;
            HeightRequest = formHeight;

            fix = new Fixed();

            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, formWidth, formHeight);
            this.Add(fix);

            mainVBox = new VBox();
            mainVBox.Spacing = 6;
            mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
            mainVBox.HeightRequest = formHeight;
            mainVBox.WidthRequest = formWidth;

            labelTitle = new Label(Title);
            SkinUtilsUI.Font.SetLabelFont(labelTitle, false, SkinUtilsUI.Font.FontSize.H1);
            mainVBox.PackStart(labelTitle, false, true, 6);

            // Each entry joins a translated header to a field name, an alignment and a width, for
            // example the Order column, right-aligned and 70 wide.
            string[] colDef_Header = {
				Language.Translate(31603)+ ",Order,right,70",
				Language.Translate(31629)+ ",Description,left,200",
				Language.Translate(31842)+ ",StartDateHolder,left,120",
				Language.Translate(31843)+ ",EndDateHolder,left,120",
				Language.Translate(38414)+ ",ActiveHolder,left,80",};

            dataGridList = new DataGridList<RalnoRa.Entities.PointsConfig>(_pointsConfigSettings.ConfigList, colDef_Header);
            mainVBox.PackStart(dataGridList, true, true, 6);

            HBox hBox14 = new HBox();

            buttonNew = new XDctrButtonWT(ButtonType.Button);
            buttonNew.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonNewClicked);
            hBox14.PackStart(buttonNew, false, false, 6);
            buttonEdit = new XDctrButtonWT(ButtonType.EditButton);
            // Edit and Delete both act on the selected document, so they stay disabled until a row
            // is activated.
            buttonEdit.Sensitive = false;
            buttonEdit.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonEditClicked);
            hBox14.PackStart(buttonEdit, false, false, 6);
            buttonDelete = new XDctrButtonWT(ButtonType.DeleteButton);
            buttonDelete.Sensitive = false;
            buttonDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonDeleteClicked);
            hBox14.PackStart(buttonDelete, false, false, 6);
            buttonPointsValue = new XDctrButtonWT(ButtonType.EditButton);
            buttonPointsValue.Text = Language.Translate(40112);
            buttonPointsValue.ButtonClicked += OnButtonPointsValueClicked;
			hBox14.PackStart(buttonPointsValue, false, false, 6);

            // This empty Fixed expands to take the spare width, which pushes the exit button to
            // the right-hand end of the row.
            Fixed fixed1 = new Fixed();
            hBox14.PackStart(fixed1, true, false, 6);
            buttonExit = new XDctrButtonWT(ButtonType.CancelButton);
            buttonExit.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonExitClicked);
            hBox14.PackStart(buttonExit, false, false, 6);

            mainVBox.PackStart(hBox14, false, false, 6);

            fix.Put(mainVBox, 0, 0);

			// EVENTS //
			dataGridList.RowActivated += new RowActivatedHandler(OnDataGridListRowActivated);
		}

		void OnDataGridListRowActivated(object o, RowActivatedArgs args)
		{
			// A SelectedRow of -1 means no row is selected, so both buttons are disabled again.
			if(dataGridList.SelectedRow > -1){
				buttonEdit.Sensitive = true;
				buttonDelete.Sensitive  = true;
			} else{
				buttonEdit.Sensitive = false;
				buttonDelete.Sensitive  = false;
			}
		}

		void OnButtonPointsValueClicked(object sender, EventArgs args)
		{
			PointsConfigDiscountUI pointsConfigDiscountUI = new PointsConfigDiscountUI(this);
			pointsConfigDiscountUI.ShowAll();
		}

		/// <summary>
		/// Rereads the stored settings and rebinds the grid, then disables Edit and Delete because
		/// the earlier selection may no longer match the new list.
		/// </summary>
		void RefreshGrid()
		{
			_configProvider.Get(_pointsConfigSettings);
			dataGridList.ModifyList(_pointsConfigSettings.ConfigList);
			
			buttonEdit.Sensitive = false;
			buttonDelete.Sensitive = false;
		}

        void OnButtonExitClicked(XDctrButtonWT button)
		{
			// Before closing, other terminals are told the configuration changed, the global point
			// configurations are reloaded, and an existing points manager, if any, rechecks its
			// list.
			terminalProvider.NotifyTerminals_Configuration();
			GlobalVars.LoadPointConfigs();
			if(LR_Business.InvoiceGeneration.InvoicingHelper.PointsManager != null)
				LR_Business.InvoiceGeneration.InvoicingHelper.PointsManager.CheckConfigList();

            Destroy();
        }

        void OnButtonNewClicked(XDctrButtonWT button)
        {
            PointsConfigEditUI pointsConfigEditUI = new PointsConfigEditUI(this, null);
            // The grid is reloaded from the stored settings only once the editor window is
            // destroyed, whatever the editor did.
            pointsConfigEditUI.Destroyed += delegate { RefreshGrid(); };
            pointsConfigEditUI.ShowAll();
        }

        void OnButtonEditClicked(XDctrButtonWT button)
        {
            PointsConfig _doc = dataGridList.GetSelectedDocument();
            if(_doc != null) {
                PointsConfigEditUI pointsConfigEditUI = new PointsConfigEditUI(this, _doc);
                pointsConfigEditUI.Destroyed += delegate { RefreshGrid(); };
                pointsConfigEditUI.ShowAll();
            } else {
				// With no selected document, the buttons are disabled again so a stale state
				// cannot be reused.
				buttonEdit.Sensitive = false;
				buttonDelete.Sensitive = false;
			}
        }

        void OnButtonDeleteClicked(XDctrButtonWT button)
		{
			PointsConfig _doc = dataGridList.GetSelectedDocument();
			if(_doc != null) {
                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(40113) + "\n\n" + _doc.Order.ToString() + " - " + _doc.Description) == MessageDG.MessageResponse.Yes) {
                    // Matching by Id rather than by reference finds the stored entry; with Ids 3,
                    // 5 and 7 and a selected Id of 5, index 1 is removed and the loop stops. Only
                    // the first match goes, and the list is saved even when no Id matches.
                    for(int i = 0; i < _pointsConfigSettings.ConfigList.Count; i++) {
                        if(_doc.Id == _pointsConfigSettings.ConfigList[i].Id) {
                            _pointsConfigSettings.ConfigList.RemoveAt(i);
                            break;
                        }
                    }
                    _configProvider.Save(_pointsConfigSettings);
                    // The refresh rereads the settings just saved, so the grid shows what is
                    // stored, not only the edited list.
                    RefreshGrid();
                }
			}
			else{
				buttonEdit.Sensitive = false;
				buttonDelete.Sensitive = false;
			}
		} 
	}
}
