/*
 * A modal editor for a scale's communication settings, ticket header and footer text, advertising
 * lines and scale sections, all held in one ScaleConfiguration that is shared by every tab. The
 * constructor picks either the supplied configuration or a default one, builds three notebook tabs
 * and then fills the widgets through RefreshAll. The Refresh methods copy configuration values
 * into widgets, and AssignCommConfig and AssignComm2Config copy them back. These assigns run when
 * OK is pressed, before a send, and before each fetch from the scale. Section edits go straight
 * into the configuration's ListSections and are mirrored into a list copy that backs the grid.
 */
using System;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Scales;
using Newtonsoft.Json;

namespace XRest
{
	public class MaximaConfigUI : CommonFormUI
	{
		#region Objects

		/// <summary>
		/// Holds the general, header and footer, and sections tabs, in the order the Build methods
		/// add them.
		/// </summary>
		private NotebookXD notebook;
		private Label labelGateway;
		private ComboBox comboGateway;
		private Label labelIP;
		private EntryXD entryIP;
		private Label labelIPMask;
		private EntryXD entryIPMask;
		private Label labelTimeout;
		private EntryXD entryTimeout;
		private Label labelNumberOfScales;
		private EntryXD entryNumberOfScales;
		private Label labelInitialSection;
		private EntryXD entryInitialSection;
		private Label labelNumberOfSalesMan;
		private EntryXD entryNumberOfSalesMan;
		private CheckButton chkDeleteDocuments;
		private Label labelPriceDecimalPlaces;
		private EntryXD entryPriceDecimalPlaces;
		private Label labelBarcodeFormat;
		private ComboBoxEntry comboBarcodeFormat;
		private CheckButton chkResetOnClose;

		private Label labelFirstDescription;
		private Label labelSecondDescription;
		private Label labelThirdDescription;
		private XDctrButtonWT buttonDefaultCommConfig;
		
		private Label labelAHeader;
		private EntryXD entryAHeader1;
		private EntryXD entryAHeader2;
		private EntryXD entryAHeader3;
		private EntryXD entryAHeader4;
		private Label labelAHeader2;
		private EntryXD entryAFooter1;
		private EntryXD entryAFooter2;
		private XDctrButtonWT buttonGetFromScale1;
		
		private Label labelBHeader;
		private EntryXD entryBHeader1;
		private EntryXD entryBHeader2;
		private EntryXD entryBHeader3;
		private EntryXD entryBHeader4;
		private XDctrButtonWT buttonGetFromScale2;

		/// <summary>
		/// Copy of the configuration's ListSections that feeds the grid; it is rebuilt by
		/// RefreshSectionsConfig after every section add, edit or removal.
		/// </summary>
		private List<ScaleSection> _scaleSectionList;
		/// <summary>
		/// Grid listing the sections; its selected row decides which section the remove, configure
		/// and send buttons act on.
		/// </summary>
		private DataGridList<ScaleSection> datagridScaleSectionsList;
		private XDctrButtonWT buttonNewSection;
		private XDctrButtonWT buttonRemoveSection;
		private XDctrButtonWT buttonSectionConfiguration;
		private XDctrButtonWT buttonSectionConfigSend;

		/// <summary>
		/// The configuration edited by this form; widgets only reach it when one of the Assign
		/// methods runs.
		/// </summary>
		private ScaleConfiguration _scalesConfiguration;
		/// <summary>
		/// Supplies the driver id and scale guid used for external calls to the scale.
		/// </summary>
		private GenericScaleSettings _genericScaleSettings;
		private ConfigProvider _configProvider;

		#endregion

		#region Constructor

		/// <summary>
		/// Widgets must exist before RefreshAll writes into them, so the three Build calls come
		/// first; _scaleSectionList must be set before BuildSections, which hands it to the grid.
		/// </summary>
		public MaximaConfigUI(Window parent, ScaleConfiguration scalesConfiguration, GenericScaleSettings genericScaleSettings)
			: base(parent, 600, 600, "XRest.MaximaConfigUI", Language.Translate(41816))
		{
			Initialize(FormType.OkCancelForm, true);

			notebook = new NotebookXD();
			
			// A configuration without an IP counts as unset and is replaced with defaults, so a
			// caller's blank object is not edited in place.
			if (scalesConfiguration == null || (scalesConfiguration != null && string.IsNullOrWhiteSpace(scalesConfiguration.IP)))
			{
				InitializeScaleConfiguration();
			}
			else
			{
				_scalesConfiguration = scalesConfiguration;

				// The grid works on a copy, so reordering or rebuilding the grid list does not
				// touch ListSections directly.
				_scaleSectionList = new List<ScaleSection>(_scalesConfiguration.ListSections);
				if (_scaleSectionList == null)
				{
					_scaleSectionList = new List<ScaleSection>();
				}
			}
			// Stored after the configuration branch because only the scale fetch and send actions
			// use it.
			_genericScaleSettings = genericScaleSettings;

			BuildCommConfig();
			BuildPub();
			BuildSections();

			// Tabs are packed only after all three Build calls have added their pages.
			Content.PackStart(notebook);

			// Fills every tab from the chosen configuration, replacing the placeholder values that
			// BuildCommConfig and the default button may have set.
			RefreshAll();
		}

		#endregion

		#region Properties

		/// <summary>
		/// The caller reads the edited configuration here after an Ok response; setting it does not
		/// update the widgets until a Refresh method runs.
		/// </summary>
		public ScaleConfiguration ScalesConfiguration
		{
			get { return _scalesConfiguration; }
			set { _scalesConfiguration = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds the general tab, with one row of label and input per setting and an action that
		/// loads default values.
		/// </summary>
		public void BuildCommConfig()
		{
			VBox vboxGeneral = new VBox();
			
			labelGateway = new Label(Language.Translate(41202));
			labelGateway.Xalign = 0f;
			labelGateway.WidthRequest = 150;
			// Entry order matters: index 0 is Unicast and index 1 is Multicast, and
			// RefreshCommConfig and AssignCommConfig both rely on that mapping.
			comboGateway = ComboBox.NewText();
			comboGateway.AppendText(Gateway.Unicast.ToString("F"));
			comboGateway.AppendText(Gateway.Multicast.ToString("F"));
			comboGateway.Active = 1;
			HBox hboxGateway = new HBox();
			hboxGateway.PackStart(labelGateway, false, false, 6);
			hboxGateway.PackStart(comboGateway, false, false, 6);
			vboxGeneral.PackStart(hboxGateway, false, false, 6);
			
			labelIP = new Label(Language.Translate(41203));
			labelIP.Xalign = 0f;
			labelIP.WidthRequest = 150;
			entryIP = new EntryXD();
			entryIP.Format = EntryXD.FormatType.Text;
			entryIP.HasFrame = true;
			HBox hboxIP = new HBox();
			hboxIP.PackStart(labelIP, false, false, 6);
			hboxIP.PackStart(entryIP, false, false, 6);
			vboxGeneral.PackStart(hboxIP, false, false, 6);
			
			labelIPMask = new Label(Language.Translate(41205));
			labelIPMask.Xalign = 0f;
			labelIPMask.WidthRequest = 150;
			entryIPMask = new EntryXD();
			entryIPMask.Format = EntryXD.FormatType.Text;
			entryIPMask.HasFrame = true;
			HBox hboxIPMask = new HBox();
			hboxIPMask.PackStart(labelIPMask, false, false, 6);
			hboxIPMask.PackStart(entryIPMask, false, false, 6);
			vboxGeneral.PackStart(hboxIPMask, false, false, 6);

			labelTimeout = new Label(Language.Translate(41207));
			labelTimeout.Xalign = 0f;
			labelTimeout.WidthRequest = 150;
			entryTimeout = new EntryXD();
			entryTimeout.Format = EntryXD.FormatType.Integer;
			entryTimeout.WidthRequest = 75;
			entryTimeout.HasFrame = true;
			HBox hboxCommAndScales = new HBox();
			hboxCommAndScales.PackStart(labelTimeout, false, false, 6);
			hboxCommAndScales.PackStart(entryTimeout, false, false, 6);
			vboxGeneral.PackStart(hboxCommAndScales, false, false, 6);

			labelNumberOfScales = new Label(Language.Translate(41208));
			labelNumberOfScales.Xalign = 0f;
			labelNumberOfScales.WidthRequest = 150;
			entryNumberOfScales = new EntryXD();
			entryNumberOfScales.Format = EntryXD.FormatType.Integer;
			entryNumberOfScales.WidthRequest = 75;
			entryNumberOfScales.HasFrame = true;
			
			labelInitialSection = new Label(Language.Translate(41209));
			labelInitialSection.Xalign = 0f;
			labelInitialSection.WidthRequest = 150;
			entryInitialSection = new EntryXD();
			entryInitialSection.Format = EntryXD.FormatType.Integer;
			entryInitialSection.WidthRequest = 75;
			entryInitialSection.HasFrame = true;
			
			HBox hboxCommAndScales2 = new HBox();
			hboxCommAndScales2.PackStart(labelNumberOfScales, false, false, 6);
			hboxCommAndScales2.PackStart(entryNumberOfScales, false, false, 6);
			hboxCommAndScales2.PackStart(labelInitialSection, false, false, 6);
			hboxCommAndScales2.PackStart(entryInitialSection, false, false, 6);
			vboxGeneral.PackStart(hboxCommAndScales2, false, false, 6);
			
			labelNumberOfSalesMan = new Label(Language.Translate(41210));
			labelNumberOfSalesMan.Xalign = 0f;
			labelNumberOfSalesMan.WidthRequest = 150;
			entryNumberOfSalesMan = new EntryXD();
			entryNumberOfSalesMan.Format = EntryXD.FormatType.Integer;
			entryNumberOfSalesMan.HasFrame = true;
			
			chkDeleteDocuments = new CheckButton(Language.Translate(41211));
			
			HBox hboxScalesAndDeleteDocs = new HBox();
			hboxScalesAndDeleteDocs.PackStart(labelNumberOfSalesMan, false, false, 6);
			hboxScalesAndDeleteDocs.PackStart(entryNumberOfSalesMan, false, false, 6);
			hboxScalesAndDeleteDocs.PackStart(chkDeleteDocuments, false, false, 27);
			vboxGeneral.PackStart(hboxScalesAndDeleteDocs, false, false, 6);

			labelPriceDecimalPlaces = new Label(Language.Translate(47362));
			labelPriceDecimalPlaces.Xalign = 0f;
			labelPriceDecimalPlaces.WidthRequest = 150;
			entryPriceDecimalPlaces = new EntryXD();
			entryPriceDecimalPlaces.Format = EntryXD.FormatType.Integer;
			entryPriceDecimalPlaces.WidthRequest = 75;
			entryPriceDecimalPlaces.HasFrame = true;
			HBox hboxPriceDecimalPlaces = new HBox();
			hboxPriceDecimalPlaces.PackStart(labelPriceDecimalPlaces, false, false, 6);
			hboxPriceDecimalPlaces.PackStart(entryPriceDecimalPlaces, false, false, 6);
			vboxGeneral.PackStart(hboxPriceDecimalPlaces, false, false, 6);

			labelBarcodeFormat = new Label(Language.Translate(41212));
			labelBarcodeFormat.Xalign = 0f;
			labelBarcodeFormat.WidthRequest = 150;
			// The combo has a single preset pattern but is editable, so any text typed in its
			// entry is saved as the barcode format.
			comboBarcodeFormat = new ComboBoxEntry(new String[] { "29900BBEEEEE" } );
			comboBarcodeFormat.Active = 0;

			chkResetOnClose = new CheckButton(Language.Translate(41216));

			HBox hboxBarcodeAndReset = new HBox();
			hboxBarcodeAndReset.PackStart(labelBarcodeFormat, false, false, 6);
			hboxBarcodeAndReset.PackStart(comboBarcodeFormat, false, false, 6);
			hboxBarcodeAndReset.PackStart(chkResetOnClose, false, false, 6);
			vboxGeneral.PackStart(hboxBarcodeAndReset, false, false, 6);

			HBox hbox1 = new HBox();
			Fixed fixed1 = new Fixed();
			fixed1.WidthRequest = 150;
			labelFirstDescription = new Label(Language.Translate(41213));
			labelFirstDescription.Xalign = 0f;
			hbox1.PackStart(fixed1, false, false, 6);
			hbox1.PackStart(labelFirstDescription, false, false, 6);
			vboxGeneral.PackStart(hbox1, false, false, 6);

			HBox hbox2 = new HBox();
			Fixed fixed2 = new Fixed();
			fixed2.WidthRequest = 150;
			labelSecondDescription = new Label(Language.Translate(41214));
			labelSecondDescription.Xalign = 0f;
			hbox2.PackStart(fixed2, false, false, 6);
			hbox2.PackStart(labelSecondDescription, false, false, 6);
			vboxGeneral.PackStart(hbox2, false, false, 6);

			HBox hbox3 = new HBox();
			Fixed fixed3 = new Fixed();
			fixed3.WidthRequest = 150;
			labelThirdDescription = new Label(Language.Translate(41215));
			labelThirdDescription.Xalign = 0f;
			hbox3.PackStart(fixed3, false, false, 6);
			hbox3.PackStart(labelThirdDescription, false, false, 6);
			vboxGeneral.PackStart(hbox3, false, false, 6);

			HBox hboxButtonSection = new HBox();
			Fixed fixed4 = new Fixed();
			fixed4.WidthRequest = 150;
			buttonDefaultCommConfig = new XDctrButtonWT(ButtonType.Accept);
			buttonDefaultCommConfig.Text = Language.Translate(42776);
			// Fills the general tab widgets with the same defaults that
			// InitializeScaleConfiguration puts into a new configuration; nothing reaches
			// _scalesConfiguration until an Assign method runs.
			buttonDefaultCommConfig.Clicked += delegate {
				// Asks for confirmation only when the saved configuration already has an IP; the
				// check reads the configuration, not the IP entry, so text typed but not yet saved
				// does not trigger the question.
				if (!string.IsNullOrEmpty(_scalesConfiguration.IP) && (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(42777)) == MessageDG.MessageResponse.No))
				{
					return;
				}

				comboGateway.Active = 1;
				entryIP.Text = "224.0.0.5";
				entryIPMask.Text = "255.255.255.0";
				entryTimeout.Text = (400).ToString();
				entryNumberOfScales.Text = (1).ToString();
				entryInitialSection.Text = (0).ToString();
				entryNumberOfSalesMan.Text = (23).ToString();
				comboBarcodeFormat.Entry.Text = "29900BBEEEEE";
				chkDeleteDocuments.Active = false;
				// This also clears reset-on-close, which InitializeScaleConfiguration does not
				// set.
				chkResetOnClose.Active = false;
				entryPriceDecimalPlaces.Text = (2).ToString();
			};
			hboxButtonSection.PackStart(fixed4, false, false, 6);
			hboxButtonSection.PackStart(buttonDefaultCommConfig, false, false, 6);
			vboxGeneral.PackStart(hboxButtonSection, false, false, 6);

			notebook.AddNewTab(Language.Translate(41855), null, vboxGeneral);
		}

		/// <summary>
		/// Closing asks first; answering No keeps the form open and leaves the configuration
		/// untouched.
		/// </summary>
		public override void FormButtonExit_Clicked(XDctrButtonWT button)
		{
			if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(42778)) == MessageDG.MessageResponse.No)
			{
				return;
			}
			Respond(ResponseType.Cancel);
			base.FormButtonExit_Clicked(button);
		}

		/// <summary>
		/// Saving copies both groups of widget values into the configuration before responding Ok,
		/// so the caller reads up-to-date values through ScalesConfiguration.
		/// </summary>
		public override void FormButtonOK_Clicked(XDctrButtonWT button)
		{
			// Validation failure leaves the form open and nothing assigned.
			if (!CanSave())
			{
				return;
			}
			AssignCommConfig();
			AssignComm2Config();
			Respond(ResponseType.Ok);
			Destroy();
		}

		/// <summary>
		/// Only price decimal places are checked, and the allowed range is 0 to 5 inclusive; for
		/// example 6 shows the warning and blocks saving.
		/// </summary>
		private bool CanSave()
		{
			if (entryPriceDecimalPlaces.GetInteger() < 0 || entryPriceDecimalPlaces.GetInteger() > 5)
			{
				MessageDG.ShowExclamation(this, Language.Translate(41905), Language.Translate(47363));
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Builds the header and footer tab: ticket header and footer entries in the left column,
		/// advertising lines in the right, each column with its own fetch button.
		/// </summary>
		public void BuildPub()
		{
			int entryWidth = 200;
			HBox hbox = new HBox();

			#region column1

			VBox column1 = new VBox();
			Label labelA = new Label(Language.Translate(41217));
			labelA.Xalign = 0.5f;
			column1.PackStart(labelA, false, false, 6);
			
			labelAHeader = new Label(Language.Translate(41218));
			labelAHeader.Xalign = 0f;
			column1.PackStart(labelAHeader, false, false, 6);

			entryAHeader1 = new EntryXD();
			entryAHeader1.WidthRequest = entryWidth;
			// Every header, footer and advertising entry is capped at 24 characters.
			entryAHeader1.MaxLength = 24;
			entryAHeader1.HasFrame = true;
			column1.PackStart(entryAHeader1, false, false, 6);
			
			entryAHeader2 = new EntryXD();
			entryAHeader2.WidthRequest = entryWidth;
			entryAHeader2.MaxLength = 24;
			entryAHeader2.HasFrame = true;
			column1.PackStart(entryAHeader2, false, false, 6);
			
			entryAHeader3 = new EntryXD();
			entryAHeader3.WidthRequest = entryWidth;
			entryAHeader3.MaxLength = 24;
			entryAHeader3.HasFrame = true;
			column1.PackStart(entryAHeader3, false, false, 6);
			
			entryAHeader4 = new EntryXD();
			entryAHeader4.WidthRequest = entryWidth;
			entryAHeader4.MaxLength = 24;
			entryAHeader4.HasFrame = true;
			column1.PackStart(entryAHeader4, false, false, 6);
			
			labelAHeader2 = new Label(Language.Translate(41219));
			labelAHeader2.Xalign = 0f;
			column1.PackStart(labelAHeader2, false, false, 6);
			
			entryAFooter1 = new EntryXD();
			entryAFooter1.WidthRequest = entryWidth;
			entryAFooter1.MaxLength = 24;
			entryAFooter1.HasFrame = true;
			column1.PackStart(entryAFooter1, false, false, 6);
			
			entryAFooter2 = new EntryXD();
			entryAFooter2.WidthRequest = entryWidth;
			entryAFooter2.MaxLength = 24;
			entryAFooter2.HasFrame = true;
			column1.PackStart(entryAFooter2, false, false, 6);

			buttonGetFromScale1 = new XDctrButtonWT(ButtonType.Accept);
			buttonGetFromScale1.Text = Language.Translate(41220);
			buttonGetFromScale1.WidthRequest = 60;
			// Fetching takes place in the background; see ButtonGetFromScale1_Clicked.
			buttonGetFromScale1.Clicked += ButtonGetFromScale1_Clicked;
			column1.PackStart(new Fixed(), false, false, 6);
			column1.PackStart(buttonGetFromScale1, false, false, 6);
			column1.PackStart(new Fixed(), false, false, 6);
			#endregion

			#region column2
			VBox column2 = new VBox();
			Label labelB = new Label(Language.Translate(41221));
			labelB.Xalign = 0.5f;
			column2.PackStart(labelB, false, false, 6);
			
			labelBHeader = new Label(Language.Translate(41222));
			labelBHeader.Xalign = 0f;
			column2.PackStart(labelBHeader, false, false, 6);

			entryBHeader1 = new EntryXD();
			entryBHeader1.WidthRequest = entryWidth;
			entryBHeader1.MaxLength = 24;
			entryBHeader1.HasFrame = true;
			column2.PackStart(entryBHeader1, false, false, 6);
			
			entryBHeader2 = new EntryXD();
			entryBHeader2.WidthRequest = entryWidth;
			entryBHeader2.MaxLength = 24;
			entryBHeader2.HasFrame = true;
			column2.PackStart(entryBHeader2, false, false, 6);
			
			entryBHeader3 = new EntryXD();
			entryBHeader3.WidthRequest = entryWidth;
			entryBHeader3.MaxLength = 24;
			entryBHeader3.HasFrame = true;
			column2.PackStart(entryBHeader3, false, false, 6);
			
			entryBHeader4 = new EntryXD();
			entryBHeader4.WidthRequest = entryWidth;
			entryBHeader4.MaxLength = 24;
			entryBHeader4.HasFrame = true;
			column2.PackStart(entryBHeader4, false, false, 6);

			buttonGetFromScale2 = new XDctrButtonWT(ButtonType.Accept);
			buttonGetFromScale2.Text = Language.Translate(41220);
			buttonGetFromScale2.WidthRequest = 60;
			buttonGetFromScale2.Clicked += ButtonGetFromScale2_Clicked;
			column2.PackStart(new Fixed(), false, false, 6);
			column2.PackStart(buttonGetFromScale2, false, false, 6);
			column2.PackStart(new Fixed(), false, false, 6);
			#endregion

			hbox.PackStart(column1, true, false, 6);
			hbox.PackStart(column2, true, false, 6);

			notebook.AddNewTab(Language.Translate(14496), null, hbox);
		}

		/// <summary>
		/// Builds the sections tab: a grid of sections and buttons to add, remove, edit and send
		/// them.
		/// </summary>
		public void BuildSections()
		{
			HBox hbox = new HBox();
			// The column spec names the ScaleSectionDescriptionHolder member, which the remove
			// prompt also shows.
			datagridScaleSectionsList = new DataGridList<ScaleSection>(_scaleSectionList,
				new String[]{Language.Translate(70) + ",ScaleSectionDescriptionHolder,left,100"});
			hbox.PackStart(datagridScaleSectionsList, true, true, 6);

			VBox vbox = new VBox();
			buttonNewSection = new XDctrButtonWT(ButtonType.Ellipsis);
			buttonNewSection.Text = Language.Translate(30945);
			buttonNewSection.HeightRequest = 50;
			// Creates a section with a new number and preset defaults, lets the user edit it, and
			// adds it only if the section window was not canceled.
			buttonNewSection.Clicked += delegate {
				// Guards against a configuration cleared through the ScalesConfiguration setter.
				if (_scalesConfiguration == null)
				{
					InitializeScaleConfiguration();
				}
				var newSection = new ScaleSection();
				// Numbers grow from the current maximum, so gaps left by removed sections are not
				// reused; for example sections 0, 1 and 4 give a new section number 5.
				if (_scalesConfiguration.ListSections.Count == 0)
				{
					newSection.SectionNumber = 0;
				}
				else
				{
					newSection.SectionNumber = _scalesConfiguration.ListSections.Max(o => o.SectionNumber) + 1;
				}
				newSection.PlusLimit = 200;
				newSection.NumberOfIngredientsCharacters = 240;
				newSection.UsedPrice = 1;
				newSection.OfferPrice = 0;
				newSection.DeleteLogs = false;
				newSection.SendTicketHeaderConfiguration = true;
				newSection.SendAdvertisingConfiguration = true;
				newSection.SendBarcodeConfiguration = true;
				newSection.SendTaxesTable = true;
				newSection.SendFamiliesTable = true;
				newSection.SendSellersTable = true;
				newSection.SendItemsTable = true;
				newSection.SendItemIngredients = true;
				newSection.SendTableKeysItem = true;
				newSection.ScaleKeyboardNumColumns = 8;
				newSection.ScaleKeyboardNumRows = 8;
				newSection.ScaleKeyboardInitialKey = 1;
				newSection.ScaleKeyboardKeyLevels = 2;
				newSection.ScaleKeyboardKeyOrientation = KeyOrientation.Horizontal;

				// A new section has no item groups, so the full tree is passed with an empty
				// selection list.
				List<ItemGroupBE> itemGroupTree = ItemGroupBO.GetInstance().GetFullItemGroupTree();
				List<ItemGroupBE> auxGroupList = new List<ItemGroupBE>();

				MaximaConfigSectionUI window = new MaximaConfigSectionUI(this, newSection, itemGroupTree, auxGroupList);
				window.ShowAll();
				// The result is applied when the section window is destroyed; a canceled window
				// leaves ListSections unchanged.
				window.Destroyed += (o, s) => {
					if (!window.UserCanceled)
					{
						_scalesConfiguration.ListSections.Add(window.Section);
						RefreshSectionsConfig();
					}
				};
			};
			vbox.PackStart(buttonNewSection, false, false, 6);

			buttonRemoveSection = new XDctrButtonWT(ButtonType.Ellipsis);
			buttonRemoveSection.Text = Language.Translate(2016);
			buttonRemoveSection.HeightRequest = 50;
			// Removes the selected section from ListSections after a Yes answer; with no row
			// selected nothing happens.
			buttonRemoveSection.Clicked += delegate {
				ScaleSection selectedScaleSection = datagridScaleSectionsList.GetSelectedDocument();
				if (selectedScaleSection == null)
				{
					return;
				}
				if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, 
					string.Format(Language.Translate(42779), selectedScaleSection.ScaleSectionDescriptionHolder)) == MessageDG.MessageResponse.Yes)
				{
					// Removal goes through ListSections; the refresh then rebuilds the grid copy
					// from it.
					_scalesConfiguration.ListSections.Remove(selectedScaleSection);
					RefreshSectionsConfig();
				}
			};
			vbox.PackStart(buttonRemoveSection, false, false, 6);

			buttonSectionConfiguration = new XDctrButtonWT(ButtonType.Ellipsis);
			buttonSectionConfiguration.Text = Language.Translate(41228);
			buttonSectionConfiguration.HeightRequest = 50;
			// Opens the selected section for editing, first splitting the item group tree by the
			// groups the section already has.
			buttonSectionConfiguration.Clicked += delegate {
				ScaleSection selectedScaleSection = datagridScaleSectionsList.GetSelectedDocument();
				if (selectedScaleSection == null)
				{
					return;
				}
				List<ItemGroupBE> itemGroupTree = ItemGroupBO.GetInstance().GetFullItemGroupTree();
				List<ItemGroupBE> auxGroupList = new List<ItemGroupBE>();

				try
				{
					// Each item-group key stored on the section is passed, together with the full
					// tree and the selection list, to ExchangeFullTreeList.
					foreach (var pair in selectedScaleSection.ItemGroups)
					{
						ItemGroupBO.GetInstance().ExchangeFullTreeList(pair.Key, itemGroupTree, auxGroupList);
					}
				}
				catch (Exception ex)
				{
					// If any key fails, the user can either reset the section's groups and start
					// from a fresh tree and an empty selection, or abort the edit.
					Log.Write(ex);
					if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, 
						Language.Translate(42780)) == MessageDG.MessageResponse.Yes)
					{
						itemGroupTree = ItemGroupBO.GetInstance().GetFullItemGroupTree();
						auxGroupList = new List<ItemGroupBE>();

						// This clears the section's saved groups even if the edit window is later
						// canceled.
						selectedScaleSection.ItemGroups = new Dictionary<int, string>();
					}
					else
					{
						return;
					}
				}
				// The changed section is matched back by SectionNumber, so the editor must not
				// renumber a section for the replacement to find it.
				MaximaConfigSectionUI window = new MaximaConfigSectionUI(this, selectedScaleSection, itemGroupTree, auxGroupList);
				window.Destroyed += (o, s) => {
					if (!window.UserCanceled)
					{
						// Only the first section with a matching number is replaced; if none
						// matches, ListSections is left unchanged.
						for (int i = 0; i < _scalesConfiguration.ListSections.Count; i++)
						{
							if(_scalesConfiguration.ListSections[i].SectionNumber == window.Section.SectionNumber)
							{
								_scalesConfiguration.ListSections[i] = window.Section;
								break;
							}
						}
						RefreshSectionsConfig();
					}
				};
				window.ShowAll();
			};
			vbox.PackStart(buttonSectionConfiguration, false, false, 6);

			buttonSectionConfigSend = new XDctrButtonWT(ButtonType.Ellipsis);
			buttonSectionConfigSend.Text = Language.Translate(41434);
			buttonSectionConfigSend.HeightRequest = 50;
			// Sends the configuration to the scale for the selected grid row.
			buttonSectionConfigSend.Clicked += delegate {
				// Copies every tab's current widget values into the configuration first, so the
				// send window gets unsaved edits as well.
				AssignCommConfig();	
				AssignComm2Config();
				MaximaConfigSendUI window = new MaximaConfigSendUI(this, _scalesConfiguration,
				_genericScaleSettings, datagridScaleSectionsList.SelectedRow);
				window.ShowAll();
			};
			vbox.PackStart(buttonSectionConfigSend, false, false, 6);

			hbox.PackStart(vbox, false, false, 6);
			notebook.AddNewTab(Language.Translate(42781), null, hbox);

		}

		/// <summary>
		/// Replaces the configuration with a new one holding defaults, and rebuilds the grid copy
		/// from its sections.
		/// </summary>
		public void InitializeScaleConfiguration()
		{
			_scalesConfiguration = new ScaleConfiguration();
			_scalesConfiguration.Gateway = Gateway.Multicast;
			
			// These values match the ones the default button writes into the widgets.
			_scalesConfiguration.IP = "224.0.0.5";
			_scalesConfiguration.IPMask = "255.255.255.0";
			_scalesConfiguration.Timeout = 400;
			_scalesConfiguration.NumberOfScales = 1;
			_scalesConfiguration.InitialSection = 0;
			_scalesConfiguration.NumberOfSellers = 23;
			_scalesConfiguration.DeleteReadTickets = false;
			
			_scalesConfiguration.BarcodeFormat = "29900BBEEEEE";
			_scalesConfiguration.PriceDecimalPlaces = 2;
			
			_scaleSectionList = new List<ScaleSection>(_scalesConfiguration.ListSections);
			if (_scaleSectionList == null)
			{
				_scaleSectionList = new List<ScaleSection>();
			}
		}
		
		/// <summary>
		/// Order does not matter here, because each Refresh method fills a separate set of widgets
		/// from the same configuration.
		/// </summary>
		public void RefreshAll()
		{
			RefreshCommConfig();
			RefreshTicketPubConfig();
			RefreshScalePubConfig();
			RefreshSectionsConfig();
		}

		/// <summary>
		/// Writes the general tab values from the configuration into its widgets, creating defaults
		/// first if the configuration is null.
		/// </summary>
		public void RefreshCommConfig()
		{
			if (_scalesConfiguration == null)
			{
				InitializeScaleConfiguration();
			}
			// Any gateway other than Multicast selects index 0, Unicast.
			if (_scalesConfiguration.Gateway == Gateway.Multicast)
			{
				comboGateway.Active = 1;
			}
			else
			{
				comboGateway.Active = 0;
			}
			entryIP.Text = _scalesConfiguration.IP;
			entryIPMask.Text = _scalesConfiguration.IPMask;
			entryTimeout.Text = _scalesConfiguration.Timeout.ToString();
			entryNumberOfScales.Text = _scalesConfiguration.NumberOfScales.ToString();
			entryInitialSection.Text = _scalesConfiguration.InitialSection.ToString();
			entryNumberOfSalesMan.Text = _scalesConfiguration.NumberOfSellers.ToString();
			
			comboBarcodeFormat.Entry.Text = _scalesConfiguration.BarcodeFormat;
			chkDeleteDocuments.Active = _scalesConfiguration.DeleteReadTickets;
			chkResetOnClose.Active = _scalesConfiguration.ResetOnClose;
			entryPriceDecimalPlaces.Text = _scalesConfiguration.PriceDecimalPlaces.ToString();
		}

		/// <summary>
		/// Writes the ticket header and footer texts into the left column; the fetch from the scale
		/// also calls it after a successful read.
		/// </summary>
		public void RefreshTicketPubConfig()
		{
			if (_scalesConfiguration == null)
			{
				InitializeScaleConfiguration();
			}
			entryAHeader1.Text = _scalesConfiguration.TicketHeader1;
			entryAHeader2.Text = _scalesConfiguration.TicketHeader2;
			entryAHeader3.Text = _scalesConfiguration.TicketHeader3;
			entryAHeader4.Text = _scalesConfiguration.TicketHeader4;
			
			entryAFooter1.Text = _scalesConfiguration.TicketFooter1;
			entryAFooter2.Text = _scalesConfiguration.TicketFooter2;
		}

		/// <summary>
		/// Writes the four advertising lines into the right column; the advertising fetch also
		/// calls it.
		/// </summary>
		public void RefreshScalePubConfig()
		{
			if (_scalesConfiguration == null)
			{
				InitializeScaleConfiguration();
			}
			entryBHeader1.Text = _scalesConfiguration.AdvertisingLine1;
			entryBHeader2.Text = _scalesConfiguration.AdvertisingLine2;
			entryBHeader3.Text = _scalesConfiguration.AdvertisingLine3;
			entryBHeader4.Text = _scalesConfiguration.AdvertisingLine4;
		}	
		
		/// <summary>
		/// Rebuilds the grid copy from ListSections and rebinds the grid, so any change to
		/// ListSections shows only after this runs.
		/// </summary>
		public void RefreshSectionsConfig()
		{
			if (_scalesConfiguration == null)
			{
				InitializeScaleConfiguration();
			}
			// A new copy is taken each time, which keeps the grid's list separate from
			// ListSections.
			_scaleSectionList = new List<ScaleSection>(_scalesConfiguration.ListSections);
			if (_scaleSectionList == null)
			{
				_scaleSectionList = new List<ScaleSection>();
			}
			datagridScaleSectionsList.ModifyList(_scaleSectionList);
			datagridScaleSectionsList.ReConnectData();
		}

		/// <summary>
		/// Reads the general tab widgets back into the configuration; integer fields go through
		/// GetInteger.
		/// </summary>
		public void AssignCommConfig()
		{
			// Any index other than 1, including no selection, is saved as Unicast.
			if (comboGateway.Active == 1)
			{
				_scalesConfiguration.Gateway = Gateway.Multicast;
			}
			else
			{
				_scalesConfiguration.Gateway = Gateway.Unicast; //Ethernet
			}
			_scalesConfiguration.IP = entryIP.Text;
			_scalesConfiguration.IPMask = entryIPMask.Text;
			_scalesConfiguration.Timeout = entryTimeout.GetInteger();
			_scalesConfiguration.NumberOfScales = entryNumberOfScales.GetInteger();
			_scalesConfiguration.InitialSection = entryInitialSection.GetInteger();
			_scalesConfiguration.NumberOfSellers = entryNumberOfSalesMan.GetInteger();
			_scalesConfiguration.BarcodeFormat = comboBarcodeFormat.Entry.Text;
			_scalesConfiguration.DeleteReadTickets = chkDeleteDocuments.Active;
			_scalesConfiguration.ResetOnClose = chkResetOnClose.Active;
			_scalesConfiguration.PriceDecimalPlaces = entryPriceDecimalPlaces.GetInteger();
			// ListSections is replaced by a new collection built from the grid copy, which matches
			// ListSections as of the last RefreshSectionsConfig.
			_scalesConfiguration.ListSections = new ObservableCollection<ScaleSection>(_scaleSectionList);
		}

		/// <summary>
		/// Reads the header, footer and advertising entries back into the configuration.
		/// </summary>
		public void AssignComm2Config()
		{
			_scalesConfiguration.TicketHeader1 = entryAHeader1.Text;
			_scalesConfiguration.TicketHeader2 = entryAHeader2.Text;
			_scalesConfiguration.TicketHeader3 = entryAHeader3.Text;
			_scalesConfiguration.TicketHeader4 = entryAHeader4.Text;
			
			_scalesConfiguration.TicketFooter1 = entryAFooter1.Text;
			_scalesConfiguration.TicketFooter2 = entryAFooter2.Text;
			
			_scalesConfiguration.AdvertisingLine1 = entryBHeader1.Text;
			_scalesConfiguration.AdvertisingLine2 = entryBHeader2.Text;
			_scalesConfiguration.AdvertisingLine3 = entryBHeader3.Text;
			_scalesConfiguration.AdvertisingLine4 = entryBHeader4.Text;
		}
		
		/// <summary>
		/// Reads the ticket header and footer from the scale without blocking the UI, then shows
		/// them in the left column.
		/// </summary>
		void ButtonGetFromScale1_Clicked(XDctrButtonWT button)
		{
			// Saves the general tab values into the configuration before the external call.
			AssignCommConfig();
			// The token source returned with the waiting dialog is canceled and disposed when the
			// work finishes.
			CancellationTokenSource token = MessageDispatcher.ShowWaitingDialog(Language.Translate(45729), true);
			BackgroundWorker bw = new BackgroundWorker();
			FunctionResponse<ScaleResponse> response = new FunctionResponse<ScaleResponse>();
			// The external call runs on the worker thread; its result is handed to the completion
			// handler through the captured response variable.
			bw.DoWork += (a, b) =>
			{
				var genericScaleManager = new GenericScaleManager();
				response = genericScaleManager.ExecuteExternaly(_genericScaleSettings.IdDriver, _genericScaleSettings.ScaleGuid,
				 "MaximaGetHeaderAndFooter", "", ExecutionType.Function);
			};
			// This runs after DoWork, so response already holds the external call's result here.
			bw.RunWorkerCompleted += (a, b) =>
			{
				bw.Dispose();
				if (token != null)
				{
					token.Cancel();
					token.Dispose();
				}
				if (response.Success)
				{
					var maximaHeader = JsonConvert.DeserializeObject<MaximaHeader>(response.ResponseData.Data);
					_scalesConfiguration.TicketHeader1 = maximaHeader.HeaderTopLine1;
					_scalesConfiguration.TicketHeader2 = maximaHeader.HeaderTopLine2;
					_scalesConfiguration.TicketHeader3 = maximaHeader.HeaderTopLine3;
					_scalesConfiguration.TicketHeader4 = maximaHeader.HeaderTopLine4;
					
					_scalesConfiguration.TicketFooter1 = maximaHeader.HeaderBottomLine1;
					_scalesConfiguration.TicketFooter2 = maximaHeader.HeaderBottomLine2;
					// Written to the configuration first and then refreshed, so unsaved edits in
					// the left column entries are overwritten.
					RefreshTicketPubConfig();
					MessageDispatcher.ViewMessage(Language.Translate(41836), Language.Translate(41837));
				}
				else
				{
					// On failure the configuration and the entries are left as they were.
					response.ShowErrorMessage(true, false);
				}
			};
			bw.RunWorkerAsync();
		}
		
		/// <summary>
		/// Same background pattern as ButtonGetFromScale1_Clicked, but it requests the advertising
		/// lines and fills the right column.
		/// </summary>
		void ButtonGetFromScale2_Clicked(XDctrButtonWT button)
		{
			AssignCommConfig();
			CancellationTokenSource token = MessageDispatcher.ShowWaitingDialog(Language.Translate(45729), true);
			BackgroundWorker bw = new BackgroundWorker();
			FunctionResponse<ScaleResponse> response = new FunctionResponse<ScaleResponse>();
			bw.DoWork += (a, b) =>
			{
				var genericScaleManager = new GenericScaleManager();
				response = genericScaleManager.ExecuteExternaly(_genericScaleSettings.IdDriver, _genericScaleSettings.ScaleGuid,
				 "MaximaGetAdvertising", "", ExecutionType.Function);
			};
			bw.RunWorkerCompleted += (a, b) =>
			{
				bw.Dispose();
				if (token != null)
				{
					token.Cancel();
					token.Dispose();
				}
				if (response.Success)
				{
					// The JSON holds four advertising lines, which replace the configuration's
					// advertising lines one for one.
					var maximaAdvertising = JsonConvert.DeserializeObject<MaximaAdvertising>(response.ResponseData.Data);
					_scalesConfiguration.AdvertisingLine1 = maximaAdvertising.AdvertisingLine1;
					_scalesConfiguration.AdvertisingLine2 = maximaAdvertising.AdvertisingLine2;
					_scalesConfiguration.AdvertisingLine3 = maximaAdvertising.AdvertisingLine3;
					_scalesConfiguration.AdvertisingLine4 = maximaAdvertising.AdvertisingLine4;
					// Overwrites any unsaved edits in the right column entries with the values
					// read from the scale.
					RefreshScalePubConfig();
					MessageDispatcher.ViewMessage(Language.Translate(41840), Language.Translate(41837));
				}
				else
				{
					response.ShowErrorMessage(true, false);
				}
			};
			bw.RunWorkerAsync();
		}
		#endregion
	}
}
