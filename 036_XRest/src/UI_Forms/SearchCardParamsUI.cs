/*
 * Builds a modal OK/Cancel form that collects search filters for cards and opens the result window
 * with them. The filters are a date/time range, a first and last series, a semicolon-separated
 * item list, and first/last ranges typed as digits. The series combo boxes are filled as "Id-Name"
 * strings, and only the Id part is read back on OK. The search button runs an item picker and
 * appends its choice to the item list. On OK every value is copied into a SearchCardParameters,
 * this form is destroyed and FilteredCardUI is opened with it.
 */
using System;
using System.Linq;
using Gtk;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.UI_Forms
{
    public class SearchCardParamsUI : CommonFormUI
    {
        /// <summary>
        /// Read only by LoadSeriesData, which calls GetAll once while the form is built.
        /// </summary>
        readonly SeriesDiscountProvider _seriesDiscount = new SeriesDiscountProvider();

        EntryXD _entryBarInitial, _entryBarFinal, _entryEmployeeInitial,
                _entryEmployeeFinal, _entryCardInitial, _entryCardFinal, _entryItems;
        ComboBoxXD _cmbSerieInitial, _cmbSerieFinal;
        XDctrDateAndTimePickerWT _initialTime, _finalTime;

        /// <summary>
        /// Build runs last, after Initialize and positioning, because it packs into the base form's
        /// Content and hooks FormButtonOK.
        /// </summary>
        public SearchCardParamsUI(Window parentForm) : base(parentForm, 804, 427, string.Empty, Language.Translate(046876))
        {
            Initialize(FormType.OkCancelForm, true);
            WindowPosition = WindowPosition.CenterAlways;
            Build();
        }

        void Build()
        {
            var label11 = new Label(Language.Translate(44234));
            SkinUtilsUI.Font.SetLabelFont(label11, false, SkinUtilsUI.Font.FontSize.H3);
            label11.Xalign = 0.0f;

            var label12 = new Label(Language.Translate(44235));
            SkinUtilsUI.Font.SetLabelFont(label12, false, SkinUtilsUI.Font.FontSize.H3);
            label12.Xalign = 0.0f;

            var label1Serie = new Label(Language.Translate(041155) + " Ini.:");
            SkinUtilsUI.Font.SetLabelFont(label1Serie, false, SkinUtilsUI.Font.FontSize.H3);
            label1Serie.Xalign = 0.0f;

            var label2Serie = new Label(Language.Translate(041155) + " Fin.:");
            SkinUtilsUI.Font.SetLabelFont(label2Serie, false, SkinUtilsUI.Font.FontSize.H3);
            label2Serie.Xalign = 0.0f;

            var label3 = new Label(Language.Translate(035100) + " Ini.:");
            SkinUtilsUI.Font.SetLabelFont(label3, false, SkinUtilsUI.Font.FontSize.H3);
            label3.Xalign = 0.0f;

            var label4 = new Label(Language.Translate(035100) + " Fin.:");
            SkinUtilsUI.Font.SetLabelFont(label4, false, SkinUtilsUI.Font.FontSize.H3);
            label4.Xalign = 0.0f;

            var label5 = new Label("Emp. Ini.:");
            SkinUtilsUI.Font.SetLabelFont(label5, false, SkinUtilsUI.Font.FontSize.H3);
            label5.Xalign = 0.0f;

            var label6 = new Label("Emp. Fin.:");
            SkinUtilsUI.Font.SetLabelFont(label6, false, SkinUtilsUI.Font.FontSize.H3);
            label6.Xalign = 0.0f;

            var label7 = new Label(Language.Translate(012271) + " Ini.:");
            SkinUtilsUI.Font.SetLabelFont(label7, false, SkinUtilsUI.Font.FontSize.H3);
            label7.Xalign = 0.0f;

            var label8 = new Label(Language.Translate(012271) + " Fin.:");
            SkinUtilsUI.Font.SetLabelFont(label8, false, SkinUtilsUI.Font.FontSize.H3);
            label8.Xalign = 0.0f;

            // The six range entries are capped at 4 characters and, through ValidateNumericEntry,
            // kept to digits, so each holds an empty string or up to four digits such as "0042".
            _entryBarInitial = new EntryXD { MaxLength = 4 };
            _entryBarInitial.SetSizeRequest(150, 30);
            _entryBarFinal = new EntryXD { MaxLength = 4 };
            _entryBarFinal.SetSizeRequest(150, 30);
            _entryItems = new EntryXD { MaxLength = 100 };
            _entryItems.SetSizeRequest(300, 30);
            _entryEmployeeInitial = new EntryXD { MaxLength = 4 };
            _entryEmployeeInitial.SetSizeRequest(150, 30);
            _entryEmployeeFinal = new EntryXD { MaxLength = 4 };
            _entryEmployeeFinal.SetSizeRequest(150, 30);
            
            // HasEntry is false, so a series can only be picked from the list that LoadSeriesData
            // supplies, never typed.
            _cmbSerieInitial = new ComboBoxXD { HasEntry = false, WidthRequest = 200 };
            _cmbSerieFinal = new ComboBoxXD { HasEntry = false, WidthRequest = 200 };

            _entryCardInitial = new EntryXD { MaxLength = 4 };
            _entryCardInitial.SetSizeRequest(150, 30);
            _entryCardFinal = new EntryXD { MaxLength = 4 };
            _entryCardFinal.SetSizeRequest(150, 30);

            // Not a field: it is only needed here to hook OnCLickBtnSearch.
            var btnSearch = new XDctrButtonWT(ButtonType.WhiteButton)
            {
                Text = Language.Translate(034683),
                FontSize = 8,
                HeightRequest = 35
            };
            // Start of the current month at midnight: on the 17th, AddDays(1 - 17) moves back 16
            // days to the 1st.
            _initialTime = new XDctrDateAndTimePickerWT { Value = DateTime.Today.AddDays(1 - DateTime.Today.Day) };
            // For 17 March 14:30 this gives 17 April 14:30, then minus 17 days, 31 March 14:30;
            // unlike the start value it keeps the time of day.
            _finalTime = new XDctrDateAndTimePickerWT { Value = DateTime.Now.AddMonths(1).AddDays(-DateTime.Now.Day) };

            // Six rows of label/widget/label/widget, except row 2, where the search button sits in
            // column 0 and the item entry spans columns 1 to 4.
            var table = new Table(6, 4, false);
            AttachWidget(table, label11, 0, 1, 0, 1);
            AttachWidget(table, _initialTime, 1, 2, 0, 1);
            AttachWidget(table, label12, 2, 3, 0, 1);
            AttachWidget(table, _finalTime, 3, 4, 0, 1);
            AttachWidget(table, label1Serie, 0, 1, 1, 2);
            AttachWidget(table, _cmbSerieInitial, 1, 2, 1, 2);
            AttachWidget(table, label2Serie, 2, 3, 1, 2);
            AttachWidget(table, _cmbSerieFinal, 3, 4, 1, 2);
            AttachWidget(table, btnSearch, 0, 1, 2, 3);
            AttachWidget(table, _entryItems, 1, 4, 2, 3);
            AttachWidget(table, label3, 0, 1, 3, 4);
            AttachWidget(table, _entryBarInitial, 1, 2, 3, 4);
            AttachWidget(table, label4, 2, 3, 3, 4);
            AttachWidget(table, _entryBarFinal, 3, 4, 3, 4);
            AttachWidget(table, label5, 0, 1, 4, 5);
            AttachWidget(table, _entryEmployeeInitial, 1, 2, 4, 5);
            AttachWidget(table, label6, 2, 3, 4, 5);
            AttachWidget(table, _entryEmployeeFinal, 3, 4, 4, 5);
            AttachWidget(table, label7, 0, 1, 5, 6);
            AttachWidget(table, _entryCardInitial, 1, 2, 5, 6);
            AttachWidget(table, label8, 2, 3, 5, 6);
            AttachWidget(table, _entryCardFinal, 3, 4, 5, 6);

            var mainVBox = new VBox(false, 5);
            mainVBox.PackStart(table, true, true, 10);
            // Must follow the creation of both combo boxes, since it fills them.
            LoadSeriesData();

            // The item entry is left out because it holds semicolon-separated item codes, which
            // the digit filter would strip.
            var entries = new[] { _entryBarInitial, _entryBarFinal, _entryEmployeeInitial, 
                                  _entryEmployeeFinal, _entryCardInitial, _entryCardFinal 
            };

            foreach (var entry in entries)
            {
                entry.Changed += ValidateNumericEntry;
            }

            btnSearch.ButtonClicked += OnCLickBtnSearch;
            FormButtonOK.ButtonClicked += OnClickBtnOk;

            Content.PackStart(mainVBox, false, false, 6);
            ShowAll();
        }

        /// <summary>
        /// Returns the text before the first hyphen, so "12-Main-Hall" gives "12"; text with no
        /// hyphen gives an empty string.
        /// </summary>
        string GetIdCombobox(string description)
        {
            int pos = description.IndexOf("-");
            if (pos == -1) { return string.Empty; }
            return description.Substring(0, pos);
        }

        /// <summary>
        /// Entry texts are passed through raw, so an empty range field becomes an empty string in
        /// the parameters.
        /// </summary>
        protected virtual void OnClickBtnOk(object sender, EventArgs args)
        { 
            var searchCardParameters = new SearchCardParameters
            {
                InitialTime     = _initialTime.Value,
                FinalTime       = _finalTime.Value,
                InitialUser     = _entryEmployeeInitial.Text,
                FinalUser       = _entryEmployeeFinal.Text,
                InitialSerie    = GetIdCombobox(_cmbSerieInitial.ActiveText),
                FinalSerie      = GetIdCombobox(_cmbSerieFinal.ActiveText),
                InitialCard     = _entryCardInitial.Text,
                FinalCard       = _entryCardFinal.Text,
                InitialBar      = _entryBarInitial.Text,
                FinalBar        = _entryBarFinal.Text,
                Item            = CreateItemList()
            };

            // The values are already copied into searchCardParameters, so destroying the form
            // before opening the result window loses nothing.
            Destroy();
            new FilteredCardUI(searchCardParameters);
        }

        void LoadSeriesData()
        {
            // The "Id-Name" format must stay in step with GetIdCombobox, which takes everything
            // before the first hyphen as the Id.
            var series = _seriesDiscount.GetAll()
                                        .Select(x => $"{x.Id}-{x.Name}")
                                        .ToArray();

            _cmbSerieInitial.ModifyList(series);
            _cmbSerieFinal.ModifyList(series);
        }
        
        void AttachWidget(Table table, Widget widget, uint left, uint right, uint top, uint bottom)
        {
            // Cells grow and fill horizontally but shrink vertically, with 5 pixels of padding on
            // each side.
            table.Attach(widget, left, right, top, bottom, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 5, 5);
        }
        
        /// <summary>
        /// SelectItem returns the chosen item as a string, and an empty string means nothing was
        /// chosen, so the list is left as it was.
        /// </summary>
        protected virtual void OnCLickBtnSearch(object sender, EventArgs args)
        {
            var itemSearchUi = new ItemSearchUI(this, "", false, false);
            var item = itemSearchUi.SelectItem();
            // Shows this form's widgets again once the picker has returned.
            ShowAll();

            if (item != string.Empty)
            {
                AddItemsTxt(item);
            }
        }
        
        /// <summary>
        /// Normalises the item entry: "A; ;B ;" splits to "A", " ", "B ", ""; trimming and dropping
        /// empties gives "A;B".
        /// </summary>
        string CreateItemList()
        {
            string txtItems = _entryItems.Text;
            var listItems = txtItems.Split(';')
                                    .Select(i => i.Trim())
                                    .Where(i => !string.IsNullOrEmpty(i));

            return string.Join(";", listItems);
        }
        
        /// <summary>
        /// Skips an item that already matches an existing part exactly, and adds a separator only
        /// when text is already present: "A" plus "B" gives "A;B", and "A;B" plus "A" is unchanged.
        /// </summary>
        void AddItemsTxt(string temp)
        {
            if (!_entryItems.Text.Split(';').Contains(temp))
            {
                if (!string.IsNullOrEmpty(_entryItems.Text)) _entryItems.Text += ";";
                _entryItems.Text += temp;
            }
        }

        /// <summary>
        /// Strips every non-digit, so "12a3" becomes "123" and the cursor moves to the end.
        /// </summary>
        void ValidateNumericEntry(object sender, EventArgs args)
        {
            var entry = sender as EntryXD;
            if (entry == null) return;

            string currentText = entry.Text;
            string filteredText = new string(currentText.Where(char.IsDigit).ToArray());

            // Setting entry.Text below raises Changed again, and this early return ends that
            // second call, because the text is then all digits.
            if (currentText == filteredText) return;

            entry.Text = filteredText;
            entry.Position = filteredText.Length;
        }
    }
}
