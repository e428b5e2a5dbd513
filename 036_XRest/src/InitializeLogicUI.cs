/*
 * A modal, undecorated dialog lets the user pick a business model and then a demo database, and
 * returns the choice as a DemoDataBE. The lists come from DemoSetup.CurrentPackage when it is set,
 * and from DemoDataBO otherwise. The constructor, the business-change handler and the OK handler
 * each repeat this choice, so they must stay consistent. Callers use GetDemoData, which blocks
 * until the dialog closes. Changing the business combo rebuilds the data combo in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Widgets;

namespace XRest
{
	public class InitializeLogicUI:Dialog
	{
		private RalnoRa.Business.DemoDataBO _demoControl;
		private RalnoRa.Entities.DemoDataBE _demo;
		/// <summary>
		/// Business model display names, in combo order; without a package, a position here is also
		/// cast to a BusinessModel value.
		/// </summary>
		private List<string> _demoBusinessList;
		/// <summary>
		/// Demo names for the current business model, used only when no package is loaded.
		/// </summary>
		private List<string> _demoDatabases;
		private Fixed _backgroudFixed;
		private VBox vboxBack;
		private HBox _hButtonBox;
		private Label labelTitle;
		private Label labelTitle2;
		private ComboBox comboBusiness;
		private ComboBox comboTaxCountryRegion;
		private ComboBox comboData;
		private XDctrButtonWT buttonOk;

		public InitializeLogicUI (Window parent)
		{
			_backgroudFixed = new Fixed ();
			SkinUtilsUI.Background.SetFixedBackgroundColor (_backgroudFixed, 450, 280);
			vboxBack = new VBox ();
			_hButtonBox = new HBox ();

			Decorated = false;
			WindowPosition = Gtk.WindowPosition.CenterAlways;
			Modal = true;
			TypeHint = Gdk.WindowTypeHint.Dialog;
			TransientFor = parent;

			_demoControl = new DemoDataBO ();

			// A loaded package supplies its own business models by display name; otherwise the
			// business layer lists them.
			if (DemoSetup.CurrentPackage == null) {
				_demoBusinessList = _demoControl.GetAvaiableBusinessModels ();
			} else {
				_demoBusinessList = DemoSetup.CurrentPackage.AvailableBusinessModels
				.Select (businessModel => businessModel.UniqueDisplayName).ToList();
			}

			// The first matching branch wins, so the country-specific Pos cases must precede the
			// generic Pos case. Example: Pos with country code 34 and no brand gives the title
			// "XDComercio".
			if(RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Pos && RalnoRa.Utils.SolroMex.ClientCountryCode == 34)
			{
				this.Icon = ResourceManagerUtil.GetPixbuf("icon.xdpos.ico");
				this.Title = (Branding.CurrentBrand == null ? "XD" :
					Branding.CurrentBrand.ProductPrefix) + "Comercio";
			}
			else if(RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Pos && RalnoRa.Utils.SolroMex.ClientCountryCode == 55)
			{
				this.Icon = ResourceManagerUtil.GetPixbuf("icon.xdpos.ico");
				this.Title = (Branding.CurrentBrand == null ? "XD" :
					Branding.CurrentBrand.ProductPrefix) + "Pdv";
			}
			else if(RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Pos)
			{
				this.Icon = ResourceManagerUtil.GetPixbuf("icon.xdpos.ico");
				this.Title = (Branding.CurrentBrand == null ? "XD" :
					Branding.CurrentBrand.ProductPrefix) + "Pos";
			}
			else if(RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Disco)
			{
				this.Icon = ResourceManagerUtil.GetPixbuf("icon.nordemex.ico");
				this.Title = (Branding.CurrentBrand == null ? "XD" :
					Branding.CurrentBrand.ProductPrefix) + "Disco";
			}
			else if(RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Spa)
			{
				this.Icon = ResourceManagerUtil.GetPixbuf ("icon.xdspa.ico");
				this.Title = (Branding.CurrentBrand == null ? "XD" :
					Branding.CurrentBrand.ProductPrefix) + "Spa";
			}
			else
			{
				this.Icon = ResourceManagerUtil.GetPixbuf ("icon.xdrest.ico");
				this.Title = (Branding.CurrentBrand == null ? "XD" :
					Branding.CurrentBrand.ProductPrefix) + "Rest";
			}

			labelTitle = new Label (Language.Translate (13547));
			SkinUtilsUI.Font.SetLabelFont (labelTitle, true, SkinUtilsUI.Font.FontSize.H1);
			SkinUtilsUI.Font.SetLabelFontColor (labelTitle);
			_backgroudFixed.Put (labelTitle, 40, 30);

			//Choose Business Model
			comboBusiness = ComboBox.NewText ();
			// For 351 the combo is narrowed so it ends at x = 40 + 270 = 310, where the region
			// combo is placed.
			comboBusiness.WidthRequest = RalnoRa.Utils.SolroMex.ClientCountryCode == 351?270:350;
			comboBusiness.HeightRequest = 40;
			// Item order matters: the selected index is cast straight to TaxCountryRegion in the
			// OK handler.
			string[] comboTaxCountryRegionItems = {"PT", "PT-AC", "PT-MA"};
			comboTaxCountryRegion = new ComboBox(comboTaxCountryRegionItems);
			comboTaxCountryRegion.WidthRequest = 80;
			comboTaxCountryRegion.HeightRequest = 40;
			comboTaxCountryRegion.Visible = false;

			for (int i = 0; i < _demoBusinessList.Count; i++) {
				comboBusiness.AppendText (_demoBusinessList [i]);
			}
			comboBusiness.Sensitive = true;

			// The default selection depends on the country code only without a package, where
			// indexes are also BusinessModel values; with a package the first entry is always
			// selected.
			if (DemoSetup.CurrentPackage == null) {
				if (RalnoRa.Utils.SolroMex.ClientCountryCode == 351) {
					comboBusiness.Active = 1;
				} else if (RalnoRa.Utils.SolroMex.ClientCountryCode == 55) {
					comboBusiness.Active = 0;
				}else if( RalnoRa.Utils.SolroMex.ClientCountryCode == 34){
					comboBusiness.Active = 3;
				}else if( RalnoRa.Utils.SolroMex.ClientCountryCode == 244){
					comboBusiness.Active = 4;
				}else if( RalnoRa.Utils.SolroMex.ClientCountryCode == 39){
					comboBusiness.Active = 5;
				}else if( RalnoRa.Utils.SolroMex.ClientCountryCode == 44){
					comboBusiness.Active = 0;
				}else if( RalnoRa.Utils.SolroMex.ClientCountryCode == 258){
					comboBusiness.Active = 6;
				}else if(RalnoRa.Utils.SolroMex.ClientCountryCode == 33){
                    comboBusiness.Active = 7;
                } else {
					comboBusiness.Active = 0;
				}
			} else {
				comboBusiness.Active = 0;
			}
			_backgroudFixed.Put (comboBusiness, 40, 60);
			// The region combo is added to the layout only for 351; elsewhere it never appears,
			// even when the handler makes it visible.
			if (RalnoRa.Utils.SolroMex.ClientCountryCode == 351) {
          		_backgroudFixed.Put (comboTaxCountryRegion, 310, 60);
        	}

			//Choose Data
			labelTitle2 = new Label (Language.Translate (13548));
			SkinUtilsUI.Font.SetLabelFont (labelTitle2, true, SkinUtilsUI.Font.FontSize.H1);
			SkinUtilsUI.Font.SetLabelFontColor (labelTitle2);
			_backgroudFixed.Put (labelTitle2, 40, 110);
			comboData = new ComboBox();
			// Fills the data combo for the default business before the Changed handler is
			// attached. The empty comboData created just above gives the handler a widget to
			// destroy.
			OnComboBusinessChanged (null, null);

			//Buttons
			buttonOk = new XDctrButtonWT (RalnoRa.Utils.ButtonType.Ok);
			_backgroudFixed.Put (buttonOk, 40, 190);

			//Events
			comboBusiness.Changed += OnComboBusinessChanged;
			buttonOk.Clicked += OnButtonOkClicked;

			SetSizeRequest (450, 280);
			this.vboxBack.Add (this._hButtonBox);
			_backgroudFixed.Put (this.vboxBack, 5, 5);
			this.VBox.Add (this._backgroudFixed);
		}

		void OnButtonOkClicked (XDctrButtonWT button)
		{
			// _demo stays null unless OK is clicked, so closing the dialog any other way makes
			// GetDemoData return null.
			_demo = new DemoDataBE ();

			if (DemoSetup.CurrentPackage != null)
			{
				// Matched by display text, the same way the data list was built in
				// OnComboBusinessChanged.
				var selectedBusinessModel = DemoSetup.CurrentPackage.AvailableBusinessModels
				.FirstOrDefault (businessModel => businessModel.UniqueDisplayName == comboBusiness.ActiveText);

				// Takes the folder of the first demo that is visible for this business model and
				// program and whose display name equals the selected data text.
				string demoFolderName = DemoSetup.CurrentPackage.AvailableDemos.Where (demo => demo.BusinessModelVisibilityList
					.Contains (selectedBusinessModel.BusinessModel) && demo.ProgramVisibilityList.Contains (RalnoRa.Utils.SolroMex.XDProgram)
				&& demo.UniqueDisplayName == comboData.ActiveText).Select (businessModel => businessModel.FolderName).FirstOrDefault ();

				_demo.BusinessModelDemo = selectedBusinessModel.BusinessModel;
				_demo.XDProgram = RalnoRa.Utils.SolroMex.XDProgram;
				// In the package case a demo is identified by folder name, not by number.
				_demo.DemoNumber = 0;
				_demo.DemoName = demoFolderName;
				_demo.TaxCountryRegion = (RalnoRa.Utils.TaxCountryRegion)comboTaxCountryRegion.Active;
				}
				else
				{
				// Code 55 always uses business model 2, whatever is selected, matching the list
				// built for it in OnComboBusinessChanged.
				if(RalnoRa.Utils.SolroMex.ClientCountryCode == 55)
				{
					_demo.BusinessModelDemo = (RalnoRa.Utils.BusinessModel)2;
				}
				else
				{
					// The combo index is cast directly, so the business list order must match the
					// BusinessModel values.
					_demo.BusinessModelDemo = (RalnoRa.Utils.BusinessModel)comboBusiness.Active;
				}
				_demo.XDProgram = RalnoRa.Utils.SolroMex.XDProgram;
				// Without a package, the demo number is the position in the list from
				// GetAvaiableDemos.
				_demo.DemoNumber = comboData.Active;
				_demo.DemoName = comboData.ActiveText;
				_demo.TaxCountryRegion = (RalnoRa.Utils.TaxCountryRegion)comboTaxCountryRegion.Active;
			}
			// Destroying the dialog ends the Run loop in GetDemoData.
			Destroy ();
		}

		public DemoDataBE GetDemoData()
		{
			this.ShowAll ();
			// Blocks until OK destroys the dialog or it is otherwise closed.
			this.Run ();

			return _demo;
		}

		void OnComboBusinessChanged (object sender, EventArgs e)
		{
			string[] coBusinessItems = null;

			if (DemoSetup.CurrentPackage != null)
			{
				var selectedBusinessModel = DemoSetup.CurrentPackage.AvailableBusinessModels
				.FirstOrDefault (businessModel => businessModel.UniqueDisplayName == comboBusiness.ActiveText);

				if (selectedBusinessModel == null)
				{
					// Value 999 stands for no business model, so no demo matches it and the data
					// list comes out empty.
					selectedBusinessModel = new BusinessModelDescriptor () { BusinessModel = (BusinessModel)999, UniqueDisplayName = "None" };
				}

				coBusinessItems = DemoSetup.CurrentPackage.AvailableDemos.Where (demo => demo.BusinessModelVisibilityList
				.Contains (selectedBusinessModel.BusinessModel) 
				&& demo.ProgramVisibilityList.Contains (RalnoRa.Utils.SolroMex.XDProgram)).Select (businessModel => businessModel.UniqueDisplayName).ToArray ();
			}
			else
			{
				if(RalnoRa.Utils.SolroMex.ClientCountryCode == 55)
				{
					_demoDatabases = _demoControl.GetAvaiableDemos((BusinessModel)2);
				}
				else
				{
					_demoDatabases = _demoControl.GetAvaiableDemos((BusinessModel)comboBusiness.Active);
				}
				coBusinessItems = new string[_demoDatabases.Count];
				for (int i = 0; i < _demoDatabases.Count; i++) {
					coBusinessItems [i] = _demoDatabases [i];
				}
			}

			// The combo is replaced rather than cleared, and the new one is put at the same
			// position.
			comboData.Destroy ();
			comboData = new ComboBox (coBusinessItems);
			comboData.WidthRequest = 350;
			comboData.HeightRequest = 40;
			comboData.Sensitive = true;
			// Selects the last demo. An empty list gives -1, meaning no selection.
			comboData.Active = coBusinessItems.Length - 1;
			comboData.ShowAll ();
			_backgroudFixed.Put (comboData, 40, 140);
          	
			// Business index 1 shows the tax region combo and resets it to the first region on
			// every change.
			if (comboBusiness.Active == 1) {
				comboTaxCountryRegion.Active = 0;
				comboTaxCountryRegion.Visible = true;
			} else {
				comboTaxCountryRegion.Visible = false;
			}
		}
	}
}
