/*
 * Edits one scale section's PLU limit and price table, and opens sub-dialogs for its item groups
 * and its keyboard. FormBuild lays out the widgets and fills the price combo; Refresh then loads
 * the section's current values into them. The combo's position is turned into a price table id
 * through dicPriceLines. OK runs Validate and then Apply. Any exception they raise is shown in a
 * message box, and the dialog stays open. UserCanceled becomes false only when both succeed.
 */
using System;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace XRest
{
    public class MaximaConfigSectionUI : CommonFormUI
    {
        #region Public members

        public ScaleSection Section;
        public List<ItemGroupBE> OriginItemGroupsList;
        public List<ItemGroupBE> UsedItemGroupsList;
        
        #endregion

        #region Private members

        private Label labelLimitPLU;
        private EntryXD entryLimitPLU;
        private Label labelSectionPrice;
        private ComboBox comboSectionPrice;
        private XDctrButtonWT buttonItemGroups;
        private XDctrButtonWT buttonSectionKeyboard;
        
        /// <summary>
        /// Starts true and is cleared only on a successful OK, so closing the dialog any other way
        /// reports a cancel.
        /// </summary>
        public bool UserCanceled = true;


        /// <summary>
        /// Combo position → price table Id, filled in the same order as the combo's items.
        /// </summary>
        private Dictionary<int, int> dicPriceLines = new Dictionary<int, int>();
        #endregion

        #region Constructors

        public MaximaConfigSectionUI(Gtk.Window parent, ScaleSection section, List<ItemGroupBE> originList, List<ItemGroupBE> destinationList )
            : base(parent, 420, 380, "XRest.MaximaConfigSectionUI", Language.Translate(41228))
        {
            Section = section;
            OriginItemGroupsList = originList;
            UsedItemGroupsList = destinationList;

            Initialize(CommonFormUI.FormType.OkCancelForm, true);
            FormBuild();
            Refresh();
        }

        #endregion

        #region Form builder
        /// <summary>
        /// Builds the form UI
        /// </summary>
        public void FormBuild()
        {
            HBox boxLimitPLU = new HBox();

            labelLimitPLU = new Label( Language.Translate(41230));
            labelLimitPLU.Xalign = 0;
            labelLimitPLU.WidthRequest = 120;
            SkinUtilsUI.Font.SetLabelFont(labelLimitPLU, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            entryLimitPLU = new EntryXD();
            entryLimitPLU.Format = EntryXD.FormatType.Integer;
            entryLimitPLU.WidthRequest = 50;

            boxLimitPLU.PackStart(labelLimitPLU, false, false, 6);
            boxLimitPLU.PackStart(entryLimitPLU, false, false, 6);

            Content.PackStart(boxLimitPLU, false, false, 6);

            //Section Price

           HBox boxSectionPrice = new HBox();
 
            labelSectionPrice = new Label(Language.Translate(41236));
            labelSectionPrice.Xalign = 0;
            labelSectionPrice.WidthRequest = 120;
            SkinUtilsUI.Font.SetLabelFont(labelSectionPrice, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            comboSectionPrice = ComboBox.NewText();
            comboSectionPrice.WidthRequest = 200;

            // Each price table adds one combo line and one dictionary entry; index i in both
            // refers to the same table.
            PriceTableManager prcTableManager = new PriceTableManager();
            List<PriceTable> data = prcTableManager.GetAllPriceTableHeadersList(false);
            dicPriceLines = new Dictionary<int, int>();
            for (int i = 0; i < data.Count; i++)
            {
                comboSectionPrice.AppendText(data[i].Description);
                dicPriceLines.Add(i, data[i].Id);
            }
           
            boxSectionPrice.PackStart(labelSectionPrice, false, false, 6);
            boxSectionPrice.PackStart(comboSectionPrice, false, false, 6);

            Content.PackStart(boxSectionPrice, false, false, 6);

            // Fixed space
            Content.PackStart(new Fixed(), true, true, 6);

            // Item Group button
            buttonItemGroups = new XDctrButtonWT(ButtonType.Button2);
            buttonItemGroups.HeightRequest = 50;
            buttonItemGroups.Text = Language.Translate(42762);
            
            buttonItemGroups.Clicked += delegate(XDctrButtonWT button)
            {
                // The sub-dialog gets this section and both shared lists. Its OK rewrites
                // Section.ItemGroups directly, even if this dialog is later cancelled.
                MaximaConfigItemGroupsUI itemGroupsForm = new MaximaConfigItemGroupsUI(this, Section, OriginItemGroupsList, UsedItemGroupsList);

                itemGroupsForm.ShowAll();
            };
            Content.PackStart(buttonItemGroups, false, false, 6);

            // Section Keyboard button
            buttonSectionKeyboard = new XDctrButtonWT( ButtonType.Button2);
            buttonSectionKeyboard.HeightRequest = 50;
            buttonSectionKeyboard.Text = Language.Translate(41254);
            
            buttonSectionKeyboard.Clicked += delegate(XDctrButtonWT button)
            {
                MaximaKeyboardOptionConfigUI keyboard = new MaximaKeyboardOptionConfigUI(this, Section);
                keyboard.ShowAll();
            };
            Content.PackStart(buttonSectionKeyboard, false, false, 6);

            FormButtonOK.Clicked += delegate(XDctrButtonWT button)
            {
                // Validate runs first, so Apply only sees a PLU limit that parses as an integer
                // and a selected price line.
                try
                {
                    Validate();
                    Apply();
                    UserCanceled = false;
                    Destroy();
                }
                catch (Exception ex)
                {
                    // The exception's message comes from Validate or Apply, and the dialog stays
                    // open for correction.
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, ex.Message);
                }
            };
        }
        #endregion

        /// <summary>
        /// Refreshes the UI
        /// </summary>
        public void Refresh()
        {
            entryLimitPLU.Text = Section.PlusLimit.ToString();

            // A price of 0 or less is changed to 1 on the section itself, even before the user
            // confirms.
            if (Section.UsedPrice <= 0)
                Section.UsedPrice = 1;

            // Selects the combo line whose table Id equals UsedPrice. If no table matches, the
            // combo stays unselected and Validate will reject OK.
            foreach (KeyValuePair<int, int> item in dicPriceLines)
            {
                if (item.Value ==Section.UsedPrice)
                {
                    comboSectionPrice.Active = item.Key;
                }
            }
        }

        /// <summary>
        /// Validates the entry fields
        /// </summary>
        public void Validate()
        {
            int limitPLU = 0;

            // Text that is not a number becomes -1, so it fails with the same message as a
            // negative value; "0" is accepted.
            if (!int.TryParse(entryLimitPLU.Text, out limitPLU))
                limitPLU = -1;

            if (limitPLU < 0)
                throw new Exception(Language.Translate(42766));

            // An Active value of -1 means no price line is selected.
            if (comboSectionPrice.Active < 0)
                throw new Exception(Language.Translate(42768));
        }

        /// <summary>
        /// Applyies the user changes in the section
        /// </summary>
        public void Apply()
        {
            // The text already parsed as an integer in Validate.
            Section.PlusLimit = Convert.ToInt32(entryLimitPLU.Text);
            //erro quando nao selecionou nenhum item
            if (comboSectionPrice.Active <= 0)
                comboSectionPrice.Active = 0;

            // Turns the combo position into a table Id; for example, the third line (Active 2)
            // gives the Id of the third price table loaded.
            Section.UsedPrice = dicPriceLines[comboSectionPrice.Active];
        }
    }
}
