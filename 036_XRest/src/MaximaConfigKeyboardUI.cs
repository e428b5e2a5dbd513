/*
 * Edits the PLU keys of a scale section's keyboard. The keyboard has one grid of rows × columns
 * buttons for each key level. The constructor creates a button for every key on every level. The
 * level combo decides which slice of buttons Refresh attaches to the table, in the order set by
 * the section's key orientation. Clicking a button adds a blank key entry to Section.KeyboardKeys
 * if none exists, then opens MaximaKeyConfigUI. When that form is destroyed, the grid is redrawn
 * so the labels show the changes.
 */
using System;
using System.Collections.Generic;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Utils;
using Gtk;

namespace XRest
{
    public class MaximaConfigKeyboardUI : CommonFormUI
    {
        #region Private classes

        private enum ContentType
        {
            Item = 0,
            User = 1
        }

        #endregion

        #region Public members

        public ScaleSection Section;
        
        #endregion

        #region Private members

        private List<XDctrButtonWT> listButtons;
        private Gtk.Table keyboardTable;
        private Dictionary<int, MaximaPLUKey> _dictionary;
        private ComboBox comboKeyLevel;
        /// <summary>
        /// Number of the first key; the button at index i stands for key i + _factor.
        /// </summary>
        private int _factor;
        private int _totalButtons;
        /// <summary>
        /// Buttons per level. Example: 3 rows × 4 columns gives 12, and with 2 levels _totalButtons
        /// is 24.
        /// </summary>
        private int _totalSectionButtons;

        #endregion
        
        #region Constructors

        public MaximaConfigKeyboardUI(Gtk.Window parent, ScaleSection section) 
            : base(parent, 1024, 768, "XRest.MaximaConfigSendUI", Language.Translate(41265))
        {
            Section = section;
            _factor = Section.ScaleKeyboardInitialKey;
            _totalSectionButtons = Section.ScaleKeyboardNumRows * Section.ScaleKeyboardNumColumns;
            _totalButtons = _totalSectionButtons * Section.ScaleKeyboardKeyLevels;

            Initialize(CommonFormUI.FormType.ExitOnlyForm, false);
            FormBuild();
            InitializeDictionary();
        }

        #endregion

        public void FormBuild()
        {
            // The table has room for one level only; buttons from other levels are created but
            // left unattached until their level is selected.
            keyboardTable = new Gtk.Table((uint)Section.ScaleKeyboardNumRows, (uint)Section.ScaleKeyboardNumColumns, true);

            // Cria buttons
            listButtons = new List<XDctrButtonWT>();
            XDctrButtonWT button = null;
            for (int i = 0; i < _totalButtons; i++)
            {
                button = new XDctrButtonWT(ButtonType.Button2);
                // Starting label, for example key 1 for index 0 when the initial key is 1. Refresh
                // replaces it.
                button.Text = (i + _factor).ToString();
                button.WidthRequest = 50;
                button.HeightRequest = 50;
                button.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonClicked);

                listButtons.Add(button);
            }
           
            // Colocando teclas
            Content.PackStart(keyboardTable, true, true, 6);

            // Coloca combo para escolha do nível da tecla
            HBox boxKeyLevel = new HBox();
            Label labelLevel = GetNewLabel( Language.Translate(41185), -1, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            boxKeyLevel.PackStart(new Fixed(), true, true, 6);
            boxKeyLevel.PackStart(labelLevel, false, false, 6);
            comboKeyLevel = GetNewCombo(-1,true);
            for(int i = 1; i <= Section.ScaleKeyboardKeyLevels; i++)
                comboKeyLevel.AppendText( i.ToString() );
            // Every level change detaches all buttons and attaches the selected level's slice.
            comboKeyLevel.Changed += delegate(object sender, EventArgs e)
            {
                Refresh();
            };
            // Setting Active from its unset state raises Changed, so this line draws the first
            // grid. The combo must have items before it.
            comboKeyLevel.Active = 0;
            boxKeyLevel.PackStart(comboKeyLevel, false, false, 6);
            boxKeyLevel.PackStart(new Fixed(), true, true, 6);
            Content.PackStart(boxKeyLevel, false, false, 6);
            
        }

        public void InitializeDictionary()
        {
            _dictionary = new Dictionary<int, MaximaPLUKey>();

            foreach (KeyValuePair<int, MaximaPLUKey> item in Section.KeyboardKeys)
            {
            }
        }

        /// <summary>
        /// Refreshes the UI
        /// </summary>
        public void Refresh()
        {
            // Each level shows just its own keys, one grid's worth of buttons starting at that
            // level's first key.
            int initial = comboKeyLevel.Active * _totalSectionButtons;
            // Example with 12 buttons per level: level index 1 gives initial 12 and final 23.
            int final = initial + _totalSectionButtons - 1;
            int increment = 1;

            // For bottom-to-top orientations the range is walked backwards: 23 down to 12, so the
            // last key of the level lands in the top-left cell.
            if (Section.ScaleKeyboardKeyOrientation == KeyOrientation.HorizontalBottomToTop ||
                Section.ScaleKeyboardKeyOrientation == KeyOrientation.VerticalBottomToTop)
            {
                int num = initial;
                initial = final;
                final = num;
                increment = -1;
            }
            
            // remove botões já adicionados
            for (int i = 0; i < listButtons.Count; i++)
            {
                // Every button is detached, not just the current level's, so buttons from a
                // previously shown level do not stay in the table.
                keyboardTable.Remove(listButtons[i]);

                //configura os labels dos botões
                if (Section.KeyboardKeys.ContainsKey( i + Section.ScaleKeyboardInitialKey) &&
                    !string.IsNullOrEmpty(Section.KeyboardKeys[i + Section.ScaleKeyboardInitialKey].Plu))
                {
                    listButtons[i].LabelBackground = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut2;
                    listButtons[i].Text = GetButtonDescription(i + Section.ScaleKeyboardInitialKey, Section.KeyboardKeys[i + Section.ScaleKeyboardInitialKey]);
                }
                else
                {
                    listButtons[i].LabelBackground = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;
                    listButtons[i].Text = (i + Section.ScaleKeyboardInitialKey).ToString();
                }
            }

            // Coloca botões na grade do teclado
            uint col = 0;
            uint row = 0;
            // One loop handles both directions: it counts up to final when increment is 1 and down
            // to final when increment is -1.
            for (int i = initial; increment > 0 ? i <= final : i >= final; i += increment)
            {
                keyboardTable.Attach(listButtons[i], col, col + 1, row, row + 1);
                
                // Vertical orientations fill a column top to bottom before moving right. With 3
                // rows, the fourth button goes to row 0, column 1.
                if (Section.ScaleKeyboardKeyOrientation == KeyOrientation.Vertical ||
                        Section.ScaleKeyboardKeyOrientation == KeyOrientation.VerticalBottomToTop)
                {
                    row++;
                    if (row >= Section.ScaleKeyboardNumRows)
                    {
                        row = 0;
                        col++;
                    }
                    if (col >= Section.ScaleKeyboardNumColumns)
                        col = 0;
                }
                else
                {
                    // Horizontal orientations fill a row left to right before moving down. With 4
                    // columns, the fifth button goes to row 1, column 0.
                    col++;
                    if (col >= Section.ScaleKeyboardNumColumns)
                    {
                        col = 0;
                        row++;
                    }
                    if (row >= Section.ScaleKeyboardNumRows)
                        row = 0;
                }
            }
        }

        /// <summary>
        /// Generates the text to be displayed at the key
        /// </summary>
        /// <param name="number">Key number</param>
        /// <param name="key">Key configuration, if any</param>
        /// <returns>String with key text</returns>
        public string GetButtonDescription(int number, MaximaPLUKey key)
        {
            // Result is the key number alone, or the number with a second line added. For KeyType
            // "0" with Plu "123" and Description "Salt", key 5 gives "5\n123-Salt". For KeyType
            // "1", only the description is added. Any other type, or a null key, shows just the
            // number.
            string desc = number.ToString();
            if (key == null)
                return desc;

            if (key.KeyType == "0")
            {
                return desc + "\n" + key.Plu + "-" + key.Description;
            }
            else if (key.KeyType == "1")
            {
                return desc + "\n" + key.Description;
            }
            return desc;
        }

        private void OnButtonClicked(XDctrButtonWT button)
        {
            // The key number comes from the button's position in listButtons, the inverse of the
            // labelling in Refresh.
            int key = listButtons.IndexOf(button) + Section.ScaleKeyboardInitialKey;

            if (!Section.KeyboardKeys.ContainsKey(key))
            {
                // A missing key is created with type "0" and empty text, and is stored in the
                // section before the form opens. The form therefore receives the instance held in
                // KeyboardKeys.
                MaximaPLUKey mkey = new MaximaPLUKey()
                {
                    KeyType = "0",
                    Description = string.Empty,
                    Plu = string.Empty,
                    Key = key.ToString(),
                    Section = Section.SectionNumber.ToString()
                };
                Section.KeyboardKeys.Add(key, mkey);
            }

            MaximaKeyConfigUI newform = new MaximaKeyConfigUI(this, Section, Section.KeyboardKeys[key]);
            // Redraw after the child form closes, so a newly assigned PLU shows up on its button.
            newform.Destroyed += delegate(object sender, EventArgs e)
            {
                Refresh();
            };
            newform.ShowAll();
        }
    }
}
