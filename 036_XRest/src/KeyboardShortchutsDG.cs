/*
 * Shows a modal dialog for editing the terminal's keyboard shortcuts. It keeps them in an
 * in-memory dictionary keyed by key combination, and persists that dictionary through
 * ConfigProvider as a TerminalKeyboardShortcut. On opening it loads the saved shortcuts, then
 * folds in any legacy function-button XML file and renames that file to ".Old" so the import runs
 * only once. Add and Delete change only the in-memory dictionary and redraw the grid. Nothing
 * reaches the configuration until Save, which also asks KeyboardMapper to refresh before the
 * dialog closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Gdk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Utils.IniFile;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace XRest
{
    public class KeyboardShortchutsDG : Gtk.Window
    {
        private Fixed fxdMain;
        /// <summary>
        /// Window size; the background painting and the main VBox reuse these same values.
        /// </summary>
        private int winWidth = 620;
        private int winHeight = 530;

        /// <summary>
        /// Shortcuts keyed by their Keys string, so each key combination maps to one command; the
        /// grid is always rebuilt from its Values.
        /// </summary>
        private Dictionary<string, KeyboardShortcutBE> commandList;
        private VBox vBoxMain = null;
        /// <summary>
        /// Owner window, shown again after a successful save.
        /// </summary>
        private Gtk.Window mainWindow = null;
        private DataGridList<KeyboardShortcutBE> keyboardShortcutsDGL;
        private ConfigProvider _configProvider;

        /// <summary>
        /// The call order matters: _configProvider must exist before InitializeUI, and InitializeUI
        /// must run before ConvertXmlToDb. It replaces commandList with the saved set and creates
        /// the grid that ConvertXmlToDb refreshes. AddCrudButtons needs the vBoxMain that
        /// InitializeUI creates.
        /// </summary>
        public KeyboardShortchutsDG(Gtk.Window mainWindow) : base(Gtk.WindowType.Toplevel)
        {
            TransientFor = mainWindow;
            // MyBuild, called next, sets TypeHint to Dialog, so this Utility value does not last.
            TypeHint = WindowTypeHint.Utility;
            this.MyBuild();            
            this.mainWindow = mainWindow;
            WidthRequest = winWidth;
            HeightRequest = winHeight;
            Modal = true;

            DeleteEvent += new DeleteEventHandler(OnDeleteEvent);

            SkinUtilsUI.Background.SetFixedBackgroundColor(this.fxdMain, winWidth, winHeight);

            _configProvider = new ConfigProvider();

            InitializeUI();
            ConvertXmlToDb();

            AddCrudButtons();

            this.ShowAll();
        }
                
        /// <summary>
        /// Imports shortcuts from the legacy XML into commandList and saves the merged result.
        /// Entries already loaded from configuration win, because a key already present is never
        /// overwritten.
        /// </summary>
        private void ConvertXmlToDb()
        {
            if (commandList == null)
                commandList = new Dictionary<string, KeyboardShortcutBE>();

            List<XmlComboBoxBE> listXml = null;

            // The keyboard-only file is used only in KeyboardOnly mode and only if it exists;
            // otherwise the standard file is tried. The chosen file is renamed to ".Old",
            // replacing any earlier ".Old", before parsing. A file that yields no entries is still
            // consumed.
            if(TerminalConfiguration.KeyboardOnly && File.Exists(Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD_ONLY.xml"))
            {
                listXml = XmlComboBoxBO.GetInstance().LoadXml("POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD_ONLY.xml");

                if (File.Exists(Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD_ONLY.xml.Old"))
                    File.Delete(Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD_ONLY.xml.Old");

                File.Move(Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD_ONLY.xml", Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD_ONLY.xml.Old");
            }
            else if(File.Exists(Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD.xml"))
            {
                listXml = XmlComboBoxBO.GetInstance().LoadXml("POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD.xml");

                if (File.Exists(Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD.xml.Old"))
                    File.Delete(Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD.xml.Old");

                File.Move(Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD.xml", Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD.xml.Old");
            }

            // With no legacy file, the grid keeps what InitializeUI loaded and nothing is saved.
            if (listXml == null)
                return;

            // Entries whose KeyBoardCommand is blank after trimming have no shortcut and are
            // dropped.
            listXml = listXml.Where(o => !o.KeyBoardCommand.Trim().Equals("")).ToList();

            if (listXml.Count <= 0)
                return;

            for (int i = 0; i < listXml.Count; i++)
            {
                XmlComboBoxBE xml = listXml[i];

                // Commands containing "_N", or listed in ParameterExceptionList, may hold several
                // '|'-separated bindings. The bindings are expanded only when the first segment
                // has at least two characters.
                if (xml.Content.Contains("_N") || CommandReceiver.ParameterExceptionList.Any(x => x == xml.Content))
                {
                    string[] array = xml.KeyBoardCommand.Split(new char[] { '|' });
                    if (array != null && array[0].Length >= 2)
                    {
                        for (int j = 0; j < array.Length; j++)
                        {
                            if (!string.IsNullOrEmpty(array[j]))
                            {
                                XmlComboBoxBE xmlComboBoxBE2 = xml.Clone();
                                // A binding of "key" becomes one entry with no parameters. A
                                // binding of "param,key" puts the second part into Keys and the
                                // first into Parameters. For example, "5,F5|7,F6" yields Keys "F5"
                                // with Parameters "5", and Keys "F6" with Parameters "7". Any
                                // parts after the second are ignored.
                                string[] array3 = array[j].Split(new char[] { ',' });
                                if (array3.Length == 1)
                                {
                                    xmlComboBoxBE2.KeyBoardCommand = array3[0];

                                    KeyboardShortcutBE be = new KeyboardShortcutBE();
                                    be.CommandName = xml.Content;
                                    be.Keys = array3[0];
                                    be.Password = xml.KeyboardShortcutPassword;

                                    if (!commandList.ContainsKey(be.Keys))
                                        commandList.Add(be.Keys, be);
                                }
                                else
                                {
                                    xmlComboBoxBE2.KeyBoardCommand = array3[0] + "," + array3[1];

                                    KeyboardShortcutBE be = new KeyboardShortcutBE();
                                    be.CommandName = xml.Content;
                                    be.Keys = array3[1];
                                    be.Parameters = array3[0];
                                    be.Password = xml.KeyboardShortcutPassword;

                                    if (!commandList.ContainsKey(be.Keys))
                                        commandList.Add(be.Keys, be);
                                }
                            }
                        }
                    }
                }
                else
                {                    
                    // A plain command uses its whole KeyBoardCommand string as the key.
                    KeyboardShortcutBE be = new KeyboardShortcutBE();
                    be.CommandName = xml.Content;
                    be.Keys = xml.KeyBoardCommand;
                    be.Password = xml.KeyboardShortcutPassword;

                    if (!commandList.ContainsKey(be.Keys))
                        commandList.Add(be.Keys, be);
                }
            }

            try
            {
                TerminalKeyboardShortcut kb = new TerminalKeyboardShortcut();
                _configProvider.Get(kb);
                // If configuration already holds a shortcut set, it is overwritten with Save(kb,
                // false). Otherwise a fresh object is saved with true as the second argument.
                if (kb.KeyboardShortcuts != null)
                {
                    kb.KeyboardShortcuts = commandList;
                    _configProvider.Save(kb, false);
                }
                else
                {
                    kb = new TerminalKeyboardShortcut();
                    kb.KeyboardShortcuts = commandList;
                    _configProvider.Save(kb, true);
                }
            }
            catch(Exception ex1)
            {
                // When saving fails, the ".Old" file is renamed back so the import is attempted
                // again next time. The error is logged and the dialog still opens with the merged
                // list.
                if (TerminalConfiguration.KeyboardOnly && File.Exists(Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD_ONLY.xml.Old"))
                    File.Move(Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD_ONLY.xml.Old", Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD_ONLY.xml");
                else if (File.Exists(Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD.xml.Old"))
                    File.Move(Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD.xml.Old", Constant.PathXml + "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD.xml");

                Log.Write("Error copying KeuboardShortcuts to DB");
                Log.Write(ex1);
            }

            keyboardShortcutsDGL.ModifyList(commandList.Values.ToList());         
        }

        /// <summary>
        /// Sets up the bare, centred, fixed-size dialog and its Fixed container. The background
        /// colour is painted on that container and InitializeUI places the main VBox in it.
        /// </summary>
        protected virtual void MyBuild()
        {
            this.Title = Language.Translate(4112);
            Decorated = false;
            TypeHint = WindowTypeHint.Dialog;
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.Resizable = false;
            this.AllowGrow = false;

            this.fxdMain = new Fixed();
            this.fxdMain.HasWindow = false;
            this.Add(fxdMain);
        }

        /// <summary>
        /// Also called directly with null arguments by the Cancel and Save paths to close the
        /// dialog.
        /// </summary>
        protected void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            this.Destroy();
        }
        
        /// <summary>
        /// Lays out Add at the left; the expanding empty Fixed pushes Delete, Cancel and Save to
        /// the right. The row is packed into vBoxMain under the grid.
        /// </summary>
        public void AddCrudButtons()
        {            
            XDctrButtonWT btnSave = new XDctrButtonWT(ButtonType.Ok);
            btnSave.Text = Language.Translate(10533);
            XDctrButtonWT btnDelete = new XDctrButtonWT(ButtonType.Cancel);
            btnDelete.Text = Language.Translate(10534);    
            XDctrButtonWT btnAddNew = new XDctrButtonWT(ButtonType.FormAdd);
            XDctrButtonWT btnCancel = new XDctrButtonWT(ButtonType.Close);
            
            btnSave.HeightRequest = 50;      
            btnAddNew.HeightRequest = 50;          
            btnDelete.HeightRequest = 50;            
            btnCancel.HeightRequest = 50;

            btnDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonDeleteClickEventHandler);
            btnSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonSaveClickEventHandler);
            btnCancel.Clicked += delegate { OnDeleteEvent(this, null); };
            btnAddNew.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleAddNewShortcut);

            HBox hboxActions = new HBox(false, 6);
                        
            hboxActions.PackStart(btnAddNew, false, false, 0);
            hboxActions.PackStart(new Fixed(), true, true, 0);            
            hboxActions.PackStart(btnDelete, false, false, 0);            
            hboxActions.PackStart(btnCancel, false, false, 0);
            hboxActions.PackStart(btnSave, false, false, 0);            
            vBoxMain.PackStart(hboxActions, false, false, 0);
        }
        
        /// <summary>
        /// Writes the whole commandList to configuration, using the same existing-or-new pattern as
        /// the import.
        /// </summary>
        protected void OnButtonSaveClickEventHandler(XDctrButtonWT button)
        {
            try
            {
                TerminalKeyboardShortcut kb = new TerminalKeyboardShortcut();
                _configProvider.Get(kb);
                if (kb.KeyboardShortcuts != null)
                {
                    kb.KeyboardShortcuts = commandList;
                    _configProvider.Save(kb, false);
                }
                else
                {
                    kb = new TerminalKeyboardShortcut();
                    kb.KeyboardShortcuts = commandList;
                    _configProvider.Save(kb, true);
                }
            }
            catch(Exception ex1)
            {
                Log.Write(ex1);
                return;
            }

            // Errors while saving are logged and the window stays open with the edits kept.
            this.mainWindow.ShowAll();

            // The owner is shown again and the mapper refreshed only after a successful save; the
            // dialog then closes.
            KeyboardMapper.RefreshComandList();

            OnDeleteEvent(this, null);
        }
        
        /// <summary>
        /// Removes the selected shortcut by its Keys from the in-memory list only; it stays in
        /// configuration unless Save is pressed. A SelectedRow of -1 means nothing is selected and
        /// nothing happens.
        /// </summary>
        protected void OnButtonDeleteClickEventHandler(XDctrButtonWT button)
        {
            if(keyboardShortcutsDGL.SelectedRow != -1)
            {
                KeyboardShortcutBE be = keyboardShortcutsDGL.GetSelectedDocument();
                if (be != null)
                {
                    commandList.Remove(be.Keys);
                }

                keyboardShortcutsDGL.ModifyList(commandList.Values.ToList());
            }
        }

        protected void HandleAddNewShortcut(object sender)
        {
            // commandList is passed by reference, so the add dialog edits it directly. The grid is
            // redrawn from it once that dialog is destroyed, and the change is not persisted until
            // Save.
            AddKeyboardShortcutUI addKeyboardShortcutUI = new AddKeyboardShortcutUI(this, ref commandList);
            addKeyboardShortcutUI.ShowAll();
            addKeyboardShortcutUI.Destroyed += new EventHandler((object a, EventArgs b) =>
            {
                keyboardShortcutsDGL.ModifyList(commandList.Values.ToList());
            });
        }
        
        /// <summary>
        /// Builds the grid and main VBox, then loads the saved shortcut set, falling back to an
        /// empty dictionary. It replaces any earlier commandList, so it must run before the XML
        /// import.
        /// </summary>
        public void InitializeUI()
        {
            try
            {                
                // Each column spec is "caption,PropertyName", binding a translated header to a
                // KeyboardShortcutBE property. The grid starts empty and is filled by ModifyList
                // below.
                this.keyboardShortcutsDGL = new DataGridList<KeyboardShortcutBE>(new List<KeyboardShortcutBE>(), new string[] {
                    Language.Translate(10531) + ",CommandCaption", 
                    Language.Translate(10532) + ",Keys",
                    Language.Translate(12241) + ",Parameters",
                    Language.Translate(66) + ",PasswordLabel" });
                this.keyboardShortcutsDGL.Sw.Name = "ScroolBarLarge2";
                this.keyboardShortcutsDGL.SetSelectedRowColor(new Color(0, 0, 0));
                this.keyboardShortcutsDGL.SetTextFont("Bold " + 11.ToString());
                this.keyboardShortcutsDGL.SetTextMargin(30);
                this.keyboardShortcutsDGL.SelectedRow = 0;
                this.keyboardShortcutsDGL.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);                
                
                this.vBoxMain = new VBox(false, 6);
                this.vBoxMain.BorderWidth = 15;
                this.vBoxMain.WidthRequest = winWidth;
                this.vBoxMain.HeightRequest = winHeight;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            TerminalKeyboardShortcut terminalKeyboardShortcut = new TerminalKeyboardShortcut();
            _configProvider.Get(terminalKeyboardShortcut);
            this.commandList = new Dictionary<string, KeyboardShortcutBE>();
            if (terminalKeyboardShortcut.KeyboardShortcuts != null)
                this.commandList = terminalKeyboardShortcut.KeyboardShortcuts;

            keyboardShortcutsDGL.ModifyList(commandList.Values.ToList());
            
            Label lblTitleTable = new Label(Language.Translate(10530));
            SkinUtilsUI.Font.SetLabelFont(lblTitleTable, true, SkinUtilsUI.Font.FontSize.H1);
            lblTitleTable.Xalign = 0;
            lblTitleTable.SetPadding(0, 10);
            this.vBoxMain.PackStart(lblTitleTable, false, false, 0);

            // The grid is packed to expand and fill the VBox; the action row added later stays at
            // its natural height.
            this.vBoxMain.PackStart(keyboardShortcutsDGL, true, true, 0);
            fxdMain.Put(vBoxMain, 0, 0);
        }
    }
}
